/*
 * Reads and writes fixed-length 46-byte records of four ASCII text fields in the smupdate.smt
 * file, or in an in-memory copy of a zip stream. A static constructor registers the field
 * descriptions once for all instances. GetRecordImpl and SetRecordImpl move the raw byte arrays to
 * and from the base class reader and writer in a fixed order. The string properties and the uint
 * indexer convert between those arrays and trimmed strings.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
  /// <summary>
  /// Provides read and write access to the SMUPDATE.SMT File 
  /// ( PDS User Maintenance File )
  /// </summary>
  /// <remarks>
  /// Elements : Required Length
  /// Suffix : 3 bytes
  /// PackagePrefix : 3 bytes
  /// ShortTitle : 20 bytes
  /// PackageTitle : 20 bytes
  /// </remarks>
  public class SMUpdate : RandomAccessFileBase
  {
    #region Access

    #region Private Fields

    /// <summary>
    /// Each array is sized by its constant, and these sizes decide how many bytes GetRecordImpl
    /// reads per field.
    /// </summary>
    private byte[] _Suffix=new byte[MAX_SUFFIX];
    private byte[] _PackagePrefix=new byte[MAX_PACKAGE_PREFIX];
    private byte[] _ShortTitle=new byte[MAX_SHORT_TITLE];
    private byte[] _PackageTitle=new byte[MAX_PACKAGE_TITLE];
    
    #endregion

    #region Public Fields

    /// <summary>
    /// The enum values double as indexer positions and as indexes into FieldNames, so the two must
    /// keep the same order.
    /// </summary>
    private enum FieldPositions
    { Suffix=0, PackagePrefix, ShortTitle, PackageTitle }

    private static readonly string[] FieldNames = { "Suffix", "PackagePrefix", "ShortTitle", "PackageTitle" };
    private static CaltetoDataFields _RecordFields = null; 
    
    #endregion

    #region Properties

    public static CaltetoDataFields DataFields
    {
      get	{ return _RecordFields; }
    }

    public override Object this[uint index]
    {
      get
      {
        Object R=null;

        // Any index past the last field throws, so only 0 to 3 reach the switch.
        if ( index > _Fields.Count - 1 )
          throw new ArgumentOutOfRangeException("index", index, string.Format("Indexer must be between 1 and {0}.", _Fields.Count));
        
        switch ( index )
        {
          case (uint) FieldPositions.Suffix:
            R=Suffix;
            break;
          case (uint) FieldPositions.PackagePrefix:
            R=PackagePrefix;
            break;
          case (uint) FieldPositions.ShortTitle:
            R=ShortTitle;
            break;
          case (uint) FieldPositions.PackageTitle:
            R=PackageTitle;
            break;
        }

        return R;
      }
      set
      {
        if ( index > _Fields.Count - 1 )
          throw new ArgumentOutOfRangeException("index", index, string.Format("Indexer must be between 1 and {0}.", _Fields.Count));
        
        // The setter casts value to string, so any other type throws InvalidCastException before a
        // field changes.
        switch ( index )
        {
          case (uint) FieldPositions.Suffix:
            Suffix=(string) value;
            break;
          case (uint) FieldPositions.PackagePrefix:
            PackagePrefix=(string) value;
            break;
          case (uint) FieldPositions.ShortTitle:
            ShortTitle=(string) value;
            break;
          case (uint) FieldPositions.PackageTitle:
            PackageTitle=(string) value;
            break;
        }
      }
    }

    public string Suffix
    {
      // Null padding becomes spaces and is then trimmed, so the bytes 'A','B',0 read back as "AB".
      get	{ return System.Text.Encoding.ASCII.GetString(_Suffix).Replace('\0', ' ').Trim(); }
      set	
      { 
        // A fresh zeroed array clears bytes left over from a longer previous value before the new
        // text is copied in.
        _Suffix=new byte[_Suffix.Length];
        // At most the array length in characters is encoded, so "ABCDE" stores "ABC" and "AB"
        // stores 'A','B',0. A null value throws NullReferenceException, and ASCII encoding writes
        // non-ASCII characters as '?'.
        Encoding.ASCII.GetBytes(value, 0, (value.Length < _Suffix.Length ? value.Length : _Suffix.Length ), _Suffix, 0);
      }
    }
    public string PackagePrefix
    {
      get	{ return System.Text.Encoding.ASCII.GetString(_PackagePrefix).Replace('\0', ' ').Trim(); }
      set	
      { 
        _PackagePrefix=new byte[_PackagePrefix.Length];
        Encoding.ASCII.GetBytes(value, 0, (value.Length < _PackagePrefix.Length ? value.Length : _PackagePrefix.Length ), _PackagePrefix, 0);
      }
    }
    public string ShortTitle
    {
      get	{ return System.Text.Encoding.ASCII.GetString(_ShortTitle).Replace('\0', ' ').Trim(); }
      set	
      { 
        _ShortTitle=new byte[_ShortTitle.Length];
        Encoding.ASCII.GetBytes(value, 0, (value.Length < _ShortTitle.Length ? value.Length : _ShortTitle.Length ), _ShortTitle, 0);
      }
    }
    public string PackageTitle
    {
      get	{ return System.Text.Encoding.ASCII.GetString(_PackageTitle).Replace('\0', ' ').Trim(); }
      set	{ 
        _PackageTitle=new byte[_PackageTitle.Length];
        Encoding.ASCII.GetBytes(value, 0, (value.Length < _PackageTitle.Length ? value.Length : _PackageTitle.Length ), _PackageTitle, 0);
      }
    }
    #endregion

    #region Methods
    
    public void ZeroFile()
    {
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // Setting the length to 0 truncates the stream and removes every record.
        _BaseStream.SetLength(0);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
    }

    #endregion

    #endregion

    #region Methods

    #region Construction

    static SMUpdate()
    {
      // Position is post-incremented, so the four fields get ordinals 0 to 3 in the same order
      // GetRecordImpl reads them.
      byte Position=0;

      _RecordFields=new CaltetoDataFields();
      _RecordFields.Add(FieldNames[(int)FieldPositions.Suffix], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.String"), FieldNames[(int)FieldPositions.Suffix], MAX_SUFFIX, MAX_SUFFIX, Position++));
      _RecordFields.Add(FieldNames[(int)FieldPositions.PackagePrefix], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.String"), FieldNames[(int)FieldPositions.PackagePrefix], MAX_PACKAGE_PREFIX, MAX_PACKAGE_PREFIX, Position++));
      _RecordFields.Add(FieldNames[(int)FieldPositions.ShortTitle], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.String"), FieldNames[(int)FieldPositions.ShortTitle], MAX_SHORT_TITLE, MAX_SHORT_TITLE, Position++));
      _RecordFields.Add(FieldNames[(int)FieldPositions.PackageTitle], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.String"), FieldNames[(int)FieldPositions.PackageTitle], MAX_PACKAGE_TITLE, MAX_PACKAGE_TITLE, Position++));
    }

    /// <summary>
    /// Opens the file in the given folder with FileMode.Open, so a missing file throws instead of
    /// being created.
    /// </summary>
    public SMUpdate(string FilePath) : base(Path.Combine(FilePath, SMUPDATE_FILENAME), REC_LENGTH, FileMode.Open)
    {
    }

    /// <summary>
    /// Constructor that initializes an instance of the SMUpdate object from a zip stream.
    /// </summary>
    /// <param name="Zip">A zip stream contain the contents of a SMUPDATE.SMT file</param>
    public SMUpdate(Stream Zip)
    {
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // This constructor does not chain to a base constructor with the record length, so it sets
        // _RecordLength itself.
        _RecordLength=REC_LENGTH;

        MemoryStream WorkingCopy=new MemoryStream();
        // CopyTo reads from the zip stream's current position to its end, so everything before
        // that position is left out of the copy.
        Zip.CopyTo(WorkingCopy);

        // The buffered bytes are wrapped in a new MemoryStream, which starts at position 0 for
        // reading.
        _BaseStream=new MemoryStream(WorkingCopy.ToArray());
        _Reader=new BinaryReader(_BaseStream);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
    }

    #endregion
    
    #region Destruction
    
		#endregion

    #region Reading and Writing

    /// <summary>
    /// Restores every array to its full constant size, since the setters and GetRecordImpl size
    /// their work from the current array lengths.
    /// </summary>
    protected override void ZeroRecord()
		{
      _Suffix=new byte[MAX_SUFFIX];
      _PackagePrefix=new byte[MAX_PACKAGE_PREFIX];
      _ShortTitle=new byte[MAX_SHORT_TITLE];
      _PackageTitle=new byte[MAX_PACKAGE_TITLE];		}

   	protected override void GetRecordImpl()
		{
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // The fields are read in declaration order, 3+3+20+20 bytes, which matches REC_LENGTH of
        // 46.
        _Suffix=_Reader.ReadBytes(_Suffix.Length);
        _PackagePrefix=_Reader.ReadBytes(_PackagePrefix.Length);
        _ShortTitle=_Reader.ReadBytes(_ShortTitle.Length);
        _PackageTitle=_Reader.ReadBytes(_PackageTitle.Length);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
		}

		protected override void SetRecordImpl()
		{
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // Writes the raw arrays, null padding included, so each record stays exactly 46 bytes when
        // all four arrays have their full lengths.
        _Writer.Write(_Suffix);
        _Writer.Write(_PackagePrefix);
        _Writer.Write(_ShortTitle);
        _Writer.Write(_PackageTitle);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
		}

    #endregion

    #region Data Constants

    private const int MAX_SUFFIX = 3;
    private const int MAX_PACKAGE_PREFIX = 3;
    private const int MAX_SHORT_TITLE = 20;
    private const int MAX_PACKAGE_TITLE = 20;
    public const string SMUPDATE_FILENAME="smupdate.smt";
    /// <summary>
    /// Works out to 3+3+20+20 = 46 bytes and is passed to the base class as the record size.
    /// </summary>
    private const int REC_LENGTH = MAX_SUFFIX + MAX_PACKAGE_PREFIX + MAX_SHORT_TITLE + MAX_PACKAGE_TITLE;
    
    #endregion

    #endregion
  }
}
