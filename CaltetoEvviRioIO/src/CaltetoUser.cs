///////////////////////////////////////////////////////////////////////////////
///  Wrapper that processes records from an calteto-usr.sec file ( not avail- //
/// able in API format ) into formats compatable with readable by the rest //
/// of the EvviRioWin prpjects system.                                     //
///////////////////////////////////////////////////////////////////////////////

using System;
using System.IO;
using System.Text;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
  /// <remarks>
	/// The following example opens the calteto-usr.sec file in the given folder for read only access.
  /// <code>
  ///		CaltetoUser user=new CaltetoUser(@"c:\Program Files\CALTETO360");
  /// </code>
  ///
	/// For static access to the fields, use the following
  /// <code>
  ///		CaltetoDataFields.CaltetoDataField field=CaltetoUser.DataFields["UserName"];
  /// </code>
	///
	/// For dynamically accessing the fields from a record - See example
  /// <code>
  /// for (int i=0; i<Users.Count; i++)
  /// {
  ///   Users.RecordPosition=i;
  ///   for ( int x=0; x<Users.Fields.Count; x++ )
  ///   sb.AppendFormat("Field {0}:{1}  ", Users.DataFields[x].FieldName, Users[(uint)x]);
  ///   Console.WriteLine(sb.ToString().TrimEnd());
  ///   sb.Length=0;
  /// }
  /// </code>
  ///
  /// Elements : Required Length
  /// UserName : 60 bytes
  /// GroupLevel : 2 bytes
  /// UserType : 1 bytes
  /// Total : 63 bytes
  /// </remarks>
  public class CaltetoUser : RandomAccessFileBase
  {
    #region Access

    #region Fields
    
    public const string FILE_NAME="calteto-usr.sec";

    private byte[] _Username=null;
    private ushort _GroupLevel=0;
    private byte _UserType=0;
    
    private const int REC_LENGTH = MAX_USERNAME_LENGTH + sizeof(ushort) + 1;
    private const int MAX_USERNAME_LENGTH = 60;
    
		#endregion

    #region Public Fields

    private enum FieldPositions
    { UserName=0, GroupLevel, UserType }

    private static readonly string[] FieldNames = { "UserName", "GroupLevel", "UserType" };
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

        if ( index > _Fields.Count - 1 )
          throw new ArgumentOutOfRangeException("index", index, string.Format("Indexer must be between 1 and {0}.", _Fields.Count));
        
        switch ( index )
        {
          case (uint) FieldPositions.UserName:
            R=_Username;
            break;
          case (uint) FieldPositions.GroupLevel:
            R=_GroupLevel;
            break;
          case (uint) FieldPositions.UserType:
            R=UserType;
            break;
        }

        return R;
      }
      set
      {
        throw new NotSupportedException( string.Format( "The {0} is read only", FILE_NAME ) );
      }
    }

    public string Username
    {
      get
      {
        byte len=_Username[MAX_USERNAME_LENGTH-1];
        StringBuilder sb=new StringBuilder( _Username.Length );
        for ( byte i=0; i < len; i++ )
        {
          sb.Append((char)(_Username[i]+65-(i+1)-(32*_Username[i+len])));
        }
        
        return sb.ToString();
      }
    }
    
    public ushort GroupLevel
    {
      get { return _GroupLevel; }
    }
    
    public char UserType
    {
      get	{ return Convert.ToChar(_UserType); }
    }

    #endregion
	
    #region Methods
    #region Construction

    static CaltetoUser()
    {
      byte Position=0;

      _RecordFields=new CaltetoDataFields();
      _RecordFields.Add(FieldNames[(int)FieldPositions.UserName], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.String"), FieldNames[(int)FieldPositions.UserName], MAX_USERNAME_LENGTH, MAX_USERNAME_LENGTH, Position++));
      _RecordFields.Add(FieldNames[(int)FieldPositions.GroupLevel], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.UInt16"), FieldNames[(int)FieldPositions.GroupLevel], 2, 6, Position++));
      _RecordFields.Add(FieldNames[(int)FieldPositions.UserType], new CaltetoDataFields.CaltetoDataField(System.Type.GetType("System.Char"), FieldNames[(int)FieldPositions.UserType], 2, 1, Position++));
    }

    public CaltetoUser( string FilePath ) : base( Path.Combine( FilePath, FILE_NAME ), REC_LENGTH, FileMode.Open, FileAccess.Read )  // Open readonly
    {
      ZeroRecord();
    }

    #endregion
    
    #region Destruction
    
    public override void Dispose()
    {
      base.Dispose ();
    }
    
		#endregion

    #region Reading and Writing
    
    protected override void ZeroRecord()
		{
      _Username = new byte[MAX_USERNAME_LENGTH];
      _GroupLevel = 0;
      _UserType = 0;
		}

   	protected override void GetRecordImpl()
		{
      CaltetoDiag.ProgTraceEnter();
      try
      {
        _Username=_Reader.ReadBytes(_Username.Length);
        _GroupLevel=_Reader.ReadUInt16();
        _UserType=_Reader.ReadByte();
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
        _Writer.Write(_Username);
        _Writer.Write(_GroupLevel);
        _Writer.Write(_UserType);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
		}

    #endregion
    
    #endregion

    #endregion
  }
}
