/*
 * Reads and writes fixed-length 44-byte records of manbooks.smt through the RandomAccessFileBase
 * machinery, holding one record at a time in private byte fields. GetRecordImpl fills those fields
 * from _Reader and SetRecordImpl writes them back through _Writer in the same order, so the two
 * must stay in step with REC_LENGTH. The typed properties decode the raw bytes as trimmed ASCII or
 * numbers and encode new values back into them, and the uint indexer gives the same access by
 * field position. A static CaltetoDataFields table, built once and shared by every instance,
 * describes each field's name, type, width and position.
 */
using System;
using System.Text;
using System.IO;

using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// Class providing access to EvviRio Manbooks.smt file.
    /// </summary>
    public class ManBooks : RandomAccessFileBase
    {
        /// <summary>
        /// The values 0 to 7 index FieldNames, label the field definitions and drive the indexer
        /// switches, so their order must stay the same as the order of the fields in a record.
        /// </summary>
        enum FieldPositions : int
        {
            BooksShortTitle,
            PackagePrefix,
            Office,
            Owner,
            Manger,
            Ignore,
            RefreshVersion,
            MenuRefresh
        }
        const int MAX_BOOKS_SHORT_TITLE = 20;
        const int MAX_PACKAGE_PREFIX = 3;
        const int MAX_OFFICE = 5;
        const int MAX_OWNER = 5;
        const int MAX_MANAGER = 5;

        /// <summary>
        /// 20 + 3 + 5 + 5 + 5 for the text fields, plus 1 (Ignore), 4 (RefreshVersion) and 1
        /// (MenuRefresh), gives 44; this must equal the bytes SetRecordImpl writes.
        /// </summary>
        const int REC_LENGTH = 44;
        public const string MANBOOKS_FILENAME = "manbooks.smt";

        /// <summary>
        /// Spelled exactly as the FieldPositions members, including "Manger", because both name
        /// each field's entry in the data field table.
        /// </summary>
        static readonly string[] FieldNames =
            new string[]
            {
                "BooksShortTitle",
                "PackagePrefix",
                "Office",
                "Owner",
                "Manger",
                "Ignore",
                "RefreshVersion",
                "MenuRefresh"
            };

        /// <summary>
        /// Static, so the single field table is built once and shared by all ManBooks instances.
        /// </summary>
        static CaltetoDataFields _RecordFields = null;
        /// <summary>
        /// See base class description.
        /// </summary>
        public static CaltetoDataFields DataFields
        { 
            get 
            { 
                return ManBooks._RecordFields; 
            } 
        }
        static ManBooks()
        {
            // The post-increment gives the fields positions 0 to 7 in the order they are added,
            // matching FieldPositions.
            byte i = 0;
            _RecordFields = new CaltetoDataFields();
            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.BooksShortTitle],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    ManBooks.FieldNames[(int)FieldPositions.BooksShortTitle],
                    ManBooks.MAX_BOOKS_SHORT_TITLE,
                    ManBooks.MAX_BOOKS_SHORT_TITLE,
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.PackagePrefix],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    ManBooks.FieldNames[(int)FieldPositions.PackagePrefix],
                    ManBooks.MAX_PACKAGE_PREFIX,
                    ManBooks.MAX_PACKAGE_PREFIX,
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.Office],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    ManBooks.FieldNames[(int)FieldPositions.Office],
                    ManBooks.MAX_OFFICE,
                    ManBooks.MAX_OFFICE,
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.Owner],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    ManBooks.FieldNames[(int)FieldPositions.Owner],
                    ManBooks.MAX_OWNER,
                    ManBooks.MAX_OWNER,
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.Manger],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    ManBooks.FieldNames[(int)FieldPositions.Manger],
                    ManBooks.MAX_MANAGER,
                    ManBooks.MAX_MANAGER,
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.Ignore],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.Byte"),
                    ManBooks.FieldNames[(int)FieldPositions.Ignore],
                    sizeof(byte),
                    sizeof(byte),
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.RefreshVersion],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.Int32"),
                    ManBooks.FieldNames[(int)FieldPositions.RefreshVersion],
                    sizeof(int),
                    sizeof(int) + 1,
                    i++));

            _RecordFields.Add(ManBooks.FieldNames[(int)FieldPositions.MenuRefresh],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.Byte"),
                    ManBooks.FieldNames[(int)FieldPositions.MenuRefresh],
                    sizeof(byte),
                    sizeof(byte),
                    i++));
        }

        /// <summary>
        /// See base class description.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override object this[uint index]
        { 
            get 
            {
                object field = null;

                // Rejects positions past the last field before the enum cast, so the switch below
                // only sees defined positions while _Fields holds the eight fields.
                if (index > _Fields.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index", index,
                        string.Format("Indexer must be between 1 and {0}.",
                            _Fields.Count));
                }
                switch ((ManBooks.FieldPositions)index)
                {
                    case ManBooks.FieldPositions.BooksShortTitle:
                        field = this.BooksShortTitle;
                        break;
                    // Values come back boxed with their property types: char for Ignore, int for
                    // RefreshVersion, byte for MenuRefresh, string for the rest.
                    case ManBooks.FieldPositions.Ignore:
                        field = this.Ignore;
                        break;
                    case ManBooks.FieldPositions.Manger:
                        field = this.Manger;
                        break;
                    case ManBooks.FieldPositions.MenuRefresh:
                        field = this.MenuRefresh;
                        break;
                    case ManBooks.FieldPositions.Office:
                        field = this.Office;
                        break;
                    case ManBooks.FieldPositions.Owner:
                        field = this.Owner;
                        break;
                    case ManBooks.FieldPositions.PackagePrefix:
                        field = this.PackagePrefix;
                        break;
                    case ManBooks.FieldPositions.RefreshVersion:
                        field = this.RefreshVersion;
                        break;
                    default:
                        break;
                }
                return field; 
            } 
            set 
            {
                if (index > _Fields.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index", index,
                        string.Format("Indexer must be between 1 and {0}.",
                            _Fields.Count));
                }
                switch ((ManBooks.FieldPositions)index)
                {
                    case ManBooks.FieldPositions.BooksShortTitle:
                        this.BooksShortTitle = (string)value;
                        break;
                    case ManBooks.FieldPositions.Ignore:
                        // Convert.ToChar accepts a boxed char or a numeric value, so Ignore can be
                        // set either way.
                        this.Ignore = Convert.ToChar(value);
                        break;
                    case ManBooks.FieldPositions.Manger:
                        this.Manger = (string)value;
                        break;
                    case ManBooks.FieldPositions.MenuRefresh:
                        // An unboxing cast needs a boxed byte exactly; a boxed int here throws
                        // InvalidCastException.
                        this.MenuRefresh = (byte)value;
                        break;
                    case ManBooks.FieldPositions.Office:
                        this.Office = (string)value;
                        break;
                    case ManBooks.FieldPositions.Owner:
                        this.Owner = (string)value;
                        break;
                    case ManBooks.FieldPositions.PackagePrefix:
                        this.PackagePrefix = (string)value;
                        break;
                    case ManBooks.FieldPositions.RefreshVersion:
                        // Likewise needs a boxed int; a boxed long or short throws
                        // InvalidCastException.
                        this.RefreshVersion = (int)value;
                        break;
                    default:
                        break;
                }
            } 
        }

        /// <summary>
        /// Gets or sets the abbreviated name of the Accounting books
        /// that reflects in the manager's title.
        /// </summary>
        public string BooksShortTitle
        {
            get
            {
                // NUL padding becomes spaces and is trimmed away, so a zero-filled field reads as
                // an empty string.
                return ASCIIEncoding.ASCII.GetString(_BooksShortTitle).Replace('\0', ' ').Trim();
            }
            set
            {
                // A fresh zero-filled array of the current width drops the old contents, so a
                // shorter value leaves zeros behind it rather than the end of the previous title.
                _BooksShortTitle = new byte[_BooksShortTitle.Length];
                // Copies at most the field width; for example "ABCDEFGHIJKLMNOPQRSTUV" (22
                // characters) keeps only the first 20, and a null value throws on value.Length.
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _BooksShortTitle.Length ? value.Length : _BooksShortTitle.Length,
                    _BooksShortTitle, 0);
            }
        }
        /// <summary>
        /// Gets or sets the mandatory prefix of EvviRio related files.
        /// </summary>
        public string PackagePrefix
        {
            get
            {
                return ASCIIEncoding.ASCII.GetString(_PackagePrefix).Replace('\0', ' ').Trim();
            }
            set
            {
                // With a width of 3, setting "ABCDE" stores "ABC" and setting "AB" stores "AB"
                // followed by one zero byte.
                _PackagePrefix = new byte[_PackagePrefix.Length];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _PackagePrefix.Length ? value.Length : _PackagePrefix.Length,
                    _PackagePrefix, 0);
            }
        }
        /// <summary>
        /// Gets or sets the Office that reflects in the manager's title.
        /// </summary>
        public string Office
        {
            get
            {
                return ASCIIEncoding.ASCII.GetString(_Office).Replace('\0', ' ').Trim();
            }
            set
            {
                _Office = new byte[_Office.Length];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _Office.Length ? value.Length : _Office.Length,
                    _Office, 0);
            }
        }
        /// <summary>
        /// Gets or sets the Owner(s) that reflects in the manager's title.
        /// </summary>
        public string Owner
        {
            get
            {
                return ASCIIEncoding.ASCII.GetString(_Owner).Replace('\0', ' ').Trim();
            }
            set
            {
                _Owner = new byte[_Owner.Length];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _Owner.Length ? value.Length : _Owner.Length,
                    _Owner, 0);
            }
        }
        /// <summary>
        /// Gets or sets the Manager that reflects in the manager's title.
        /// </summary>
        public string Manger
        {
            get
            {
                return ASCIIEncoding.ASCII.GetString(_Manger).Replace('\0', ' ').Trim();
            }
            set
            {
                _Manger = new byte[_Manger.Length];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _Manger.Length ? value.Length : _Manger.Length,
                    _Manger, 0);
            }
        }
        /// <summary>
        /// Gets or sets if EvviRio manager should be refreshed.
        /// </summary>
        public char Ignore
        {
            get
            {
                // The byte is read as a character code, so the stored byte 89 reads back as 'Y'.
                return Convert.ToChar(_Ignore);
            }
            set
            {
                // Convert.ToByte throws OverflowException for a character above code 255, since
                // the field holds one byte.
                _Ignore = Convert.ToByte(value);
            }
        }
        /// <summary>
        /// Gets or sets the version number of this file. This is used to trigger a reload of EvviRio manager.
        /// </summary>
        public int RefreshVersion
        {
            get
            {
                return _RefreshVersion;
            }
            set
            {
                _RefreshVersion = value;
            }
        }
        /// <summary>
        /// Gets or sets if menu should be reloaded in the manager.
        /// </summary>
        public byte MenuRefresh
        {
            get
            {
                return _MenuRefresh;
            }
            set
            {
                _MenuRefresh = value;
            }
        }

        /// <summary>
        /// Declared in record order; their lengths set how many bytes GetRecordImpl reads for each
        /// text field.
        /// </summary>
        private byte[] _BooksShortTitle = new byte[ManBooks.MAX_BOOKS_SHORT_TITLE];
        private byte[] _PackagePrefix = new byte[ManBooks.MAX_PACKAGE_PREFIX];

        private byte[] _Office = new byte[ManBooks.MAX_OFFICE];
        private byte[] _Owner = new byte[ManBooks.MAX_OWNER];
        private byte[] _Manger = new byte[ManBooks.MAX_MANAGER];
        private byte _Ignore = 0;
        /// <summary>
        /// Int32 keeps the field at four bytes in the record whatever int means elsewhere.
        /// </summary>
        private Int32 _RefreshVersion = 0;
        private byte _MenuRefresh = 0;

        /// <summary>
        /// Constructor is opening Manbooks.smt file with read/write access.
        /// </summary>
        /// <param name="FilePath">Defines the directory containing EvviRio data files</param>
        public ManBooks(string FilePath)
            : base(Path.Combine(FilePath, ManBooks.MANBOOKS_FILENAME), ManBooks.REC_LENGTH, FileMode.OpenOrCreate)
        {
        }

        /// <summary>
        /// See base class description.
        /// </summary>
        protected override void ZeroRecord()
        {
            // Allocates full-width arrays again, so the text setters and reads work at their
            // declared widths even after a read that returned fewer bytes.
            this._BooksShortTitle = new byte[ManBooks.MAX_BOOKS_SHORT_TITLE];
            this._PackagePrefix = new byte[ManBooks.MAX_PACKAGE_PREFIX];
            this._Office = new byte[ManBooks.MAX_OFFICE];
            this._Owner = new byte[ManBooks.MAX_OWNER];
            this._Manger = new byte[ManBooks.MAX_MANAGER];
            this._Ignore = 0;
            this._RefreshVersion = 0;
            this._MenuRefresh = 0;
        }
        /// <summary>
        /// See base class description.
        /// </summary>
        protected override void GetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Each ReadBytes uses the array's current length as the width, so the field order
                // here must match SetRecordImpl exactly or every later field shifts.
                this._BooksShortTitle = _Reader.ReadBytes(this._BooksShortTitle.Length);
                this._PackagePrefix = _Reader.ReadBytes(this._PackagePrefix.Length);

                this._Office = _Reader.ReadBytes(this._Office.Length);
                this._Owner = _Reader.ReadBytes(this._Owner.Length);
                this._Manger = _Reader.ReadBytes(this._Manger.Length);
                // ReadByte throws EndOfStreamException when the record is cut short at the end of
                // the file.
                this._Ignore = _Reader.ReadByte();
                // BinaryReader reads the four bytes little-endian, the same order BinaryWriter
                // writes them in SetRecordImpl.
                this._RefreshVersion = _Reader.ReadInt32();
                this._MenuRefresh = _Reader.ReadByte();
            }
            finally
            {
                // The finally logs the trace exit even when a read throws.
                CaltetoDiag.ProgTraceLeave();
            }
        }
        /// <summary>
        /// See base class description.
        /// </summary>
        protected override void SetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Writing a byte array writes only its bytes with no length prefix, which keeps
                // the record at its fixed width.
                _Writer.Write(this._BooksShortTitle);
                _Writer.Write(this._PackagePrefix);

                _Writer.Write(this._Office);
                _Writer.Write(this._Owner);
                _Writer.Write(this._Manger);
                _Writer.Write(this._Ignore);
                // Writes four bytes, filling bytes 39 to 42 of the record after the 38 bytes of
                // text and the Ignore byte.
                _Writer.Write(_RefreshVersion);
                _Writer.Write(this._MenuRefresh);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }
        /// <summary>
        /// Appends new record to the end of file.
        /// </summary>
        public void AppendRecord()
        {
            // Moving the stream to its end first makes WriteRecord add the record after the last
            // one instead of overwriting the current one.
            this._BaseStream.Position = this._BaseStream.Length;
            this.WriteRecord();
        }
        /// <summary>
        /// Sets the length of the base stream to 0
        /// </summary>
        public void ZeroFile()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Cuts the file to zero length, removing every record at once.
                this._BaseStream.SetLength(0);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }
    }
}
