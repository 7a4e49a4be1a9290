using System;
using System.IO;
using System.Text;
using Calteto.EvviRio.Admin;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
    public class PrintersFile : RandomAccessFileBase
    {
        #region local
        // values for Default, Narrow, Reset
        public const char LAYOUT_PORTRAIT = 'P';
        public const char LAYOUT_LANDSCAPE = 'L';

        public const char NARROW        = 'N';
        public const char WIDE          = 'W';

        public const char DEFUALT       = 'Y';
        public const char NOT_DEFAULT   = 'N';

        public const int MIN_PAGE_LENGTH    = 40;
        public const int MAX_PAGE_LENGTH    = 70;

        // the length in bytes of the physical record on disk -- exclusive
        // of any padding to word-align on the disk
        private const int	REC_LENGTH			= 50;
        public const int    MAX_PRINTER_NAME    = 25;
        public const int    MAX_PRINTER_TITLE   = 20;

        // the physical elements of a record; the Core table format is followed:
        // a fixed length string is padded with original default Ascii space characters (32)
        // number fields are represented numerically as the standard datatype
        // dates are represented as YYYYMMDD - with original default Ascii space characters for missing date
        private byte[]  _PrinterName = null;
        private byte[]  _PrinterTitle = null;
        private byte    _Layout = 0;
        private ushort  _PageLength = 0;
        private byte    _Narrow = 0;
        private byte    _Default = 0;

        /// <summary>
        /// Because enum types are difficult to reference, let alone convert to a 
        /// string representation, we define our own enum, just for our fieldnames.
        /// </summary>
        private enum FieldPositions : int
        {
            PrinterTitle
            ,PrinterName
            ,Layout
            ,PageLength
            ,Narrow
            ,Default
        }

        // supplied for use by the indexer
        // even though it is only necessary to define the bytestream
        // this array is created to directly reflect and therefore document
        // the physical order of the individual elements comprising a record on disk
        // NOTE: ONLY used as consts - no instance variables - i.e. can be static 
        private static readonly string[] FieldNames =
        {
            FieldPositions.PrinterTitle.ToString()
            ,FieldPositions.PrinterName.ToString()
            ,FieldPositions.Layout.ToString()
            ,FieldPositions.PageLength.ToString()
            ,FieldPositions.Narrow.ToString()
            ,FieldPositions.Default.ToString()
        };

        // custodian object associated with the FieldNames array;
        // typed fields are necessary to know what to render,
        // and how to arrange the bits and bytes for display and data handling
        // STATIC: used only as consts - no instance variables
        private static CaltetoDataFields _RecordFields = null;

        static PrintersFile()
        {
            _RecordFields = null;
            byte myIndex = 0;
            _RecordFields = new CaltetoDataFields();

            // PrinterTitle field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.PrinterTitle],  // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.String"),          // DataType
                    FieldNames[(int) FieldPositions.PrinterTitle],  // FieldName
                    MAX_PRINTER_TITLE,                      // Width
                    MAX_PRINTER_TITLE,                      // Physical Size
                    myIndex++));                            // Position

            // PrinterName field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.PrinterName],  // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.String"),          // DataType
                    FieldNames[(int)FieldPositions.PrinterName],  // FieldName
                    MAX_PRINTER_NAME,                   // Width
                    MAX_PRINTER_NAME,                   // Physical Size
                    myIndex++));                        // Position

            // Layout field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.Layout],     // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Char"),            // DataType
                    FieldNames[(int)FieldPositions.Layout],     // FieldName
                    1,                                      // Width
                    1,                                      // Physical Size
                    myIndex++));                            // Position

            // Narrow field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.Narrow],     // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Char"),            // DataType
                    FieldNames[(int)FieldPositions.Narrow],     // FieldName
                    1,                                      // Width
                    1,                                      // Physical Size
                    myIndex++));                            // Position
            
            // Default field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.Default],    // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Char"),            // DataType
                    FieldNames[(int)FieldPositions.Default],    // FieldName
                    1,                                      // Width
                    1,                                      // Physical Size
                    myIndex++));                            // Position
            
            // PageLength field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.PageLength], // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.UInt16"),          // DataType
                    FieldNames[(int)FieldPositions.PageLength], // FieldName
                    2,                                      // Width
                    2,                                      // Physical Size
                    myIndex++));                            // Position
        }

        public static CaltetoDataFields DataFields
        {
            get { return _RecordFields; }
        }

        #endregion // local

        #region public


        // just a path and file name
        public static readonly string PRINTERS_FILE_NAME =
            Path.Combine(TheApp.UserAppRootFolderForDOS,"SMTPRINT.SMT");


        // inherited from RandomAccessFileBase
        public override object this[uint index]
        {
            get
            {
                object field = null;
                if (index > _Fields.Count - 1)
                    throw new ArgumentOutOfRangeException("index",
                        index, 
                        string.Format("Indexer must be between 1 and {0}.",_Fields.Count));

                switch ((FieldPositions)index)
                {
                    case FieldPositions.Default:
                        field = this.Default;
                        break;
                    case FieldPositions.Layout:
                        field = this.Layout;
                        break;
                    case FieldPositions.Narrow:
                        field = this.Narrow;
                        break;
                    case FieldPositions.PageLength:
                        field = this.PageLength;
                        break;
                    case FieldPositions.PrinterName:
                        field = this.PrinterName;
                        break;
                    case FieldPositions.PrinterTitle:
                        field = this.PrinterTitle;
                        break;
                }
				
                return field;
            }

            set
            {
                if (index > _Fields.Count - 1) // index :>= 0 - 'us unsigned
                    throw new ArgumentOutOfRangeException("index",
                        index, 
                        string.Format("Indexer must be between 1 and {0}.",_Fields.Count));

                switch ((FieldPositions)index)
                {
                    case FieldPositions.Default:
                        this.Default = (char)value;
                        break;
                    case FieldPositions.Layout:
                        this.Layout = (char)value;
                        break;
                    case FieldPositions.Narrow:
                        this.Narrow = (char)value;
                        break;
                    case FieldPositions.PageLength:
                        this.PageLength = (ushort)value;
                        break;
                    case FieldPositions.PrinterName:
                        this.PrinterName = (string)value;
                        break;
                    case FieldPositions.PrinterTitle:
                        this.PrinterTitle = (string)value;
                        break;
                }
	
            }
        }

        public string PrinterName
        {
            get
            {
                return Encoding.ASCII.GetString(this._PrinterName).Replace('\0',' ').Trim();
            }

            set
            {
                _PrinterName = new byte[_PrinterName.Length];
                Encoding.ASCII.GetBytes(value,
                    0,
                    value.Length < this._PrinterName.Length ? value.Length : this._PrinterName.Length,
                    this._PrinterName,
                    0);
            }
        }

        public string PrinterTitle
        {
            get
            {
                return Encoding.ASCII.GetString(this._PrinterTitle).Replace('\0',' ').Trim();
            }
            set
            {
                this._PrinterTitle = new byte[this._PrinterTitle.Length];
                Encoding.ASCII.GetBytes(value,
                    0,
                    value.Length < this._PrinterTitle.Length ? value.Length : this._PrinterTitle.Length,
                    this._PrinterTitle,
                    0);
            }
        }

        public char Layout
        {
            get
            {
                return Convert.ToChar(this._Layout);
            }
            set
            {
                this._Layout = Convert.ToByte(value);
            }
        }

        public char Narrow
        {
            get
            {
                return Convert.ToChar(this._Narrow);
            }
            set
            {
                this._Narrow = Convert.ToByte(value);
            }
        }

        public  char Default
        {
            get
            {
                return Convert.ToChar(this._Default);
            }
            set
            {
                this._Default = Convert.ToByte(value);
            }
        }

        public ushort PageLength
        {
            get
            {
                return this._PageLength;
            }
            set
            {
                this._PageLength = value;
            }
        }

        /** Appends an empty record to the end of the file. Used when the user
         * wants to add a record in the middle of the file (Add printer)
         * This method ignores the possibility that the record length is not the
         * same as the previously placed value. 
         * 
         * WARNING: Does NOT Dispose of file or stream!
         */
        public void AppendRecord()
        {
            this._BaseStream.Position = this._BaseStream.Length;
            this.WriteRecord();
        }

        public void ZeroFile()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                this._BaseStream.SetLength(0);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        #endregion // public

        #region protected

        // inherited from RandomAccessFileBase
        protected override void ZeroRecord()
        {
            this._PrinterTitle  = new byte[MAX_PRINTER_TITLE];
            this._PrinterName   = new byte[MAX_PRINTER_NAME];
            this._Layout        = 0;
            this._PageLength    = 0;
            this._Narrow        = 0;
            this._Default       = 0;
        }

        // inherited from RandomAccessFileBase
        protected override void GetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                this._PrinterTitle  = _Reader.ReadBytes(this._PrinterTitle.Length);
                this._PrinterName   = _Reader.ReadBytes(this._PrinterName.Length);
                this._Layout        = _Reader.ReadByte();
                this._PageLength    = _Reader.ReadUInt16();
                this._Narrow        = _Reader.ReadByte();
                this._Default       = _Reader.ReadByte();
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        // inherited from RandomAccessFileBase
        protected override void SetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                _Writer.Write(this._PrinterTitle);
                _Writer.Write(this._PrinterName);
                _Writer.Write(this._Layout);
                _Writer.Write(this._PageLength);
                _Writer.Write(this._Narrow);
                _Writer.Write(this._Default);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        #endregion // protected

        #region ctor

        // inherited from RandomAccessFileBase
        public PrintersFile()
            : base(
            PRINTERS_FILE_NAME,	// the full path to the target file on disk
            REC_LENGTH,		// the 'not-well-known' "record" length -- MUST account for relative byte positions to effect record delimitations
            File.Exists(PRINTERS_FILE_NAME) ? FileMode.Open : FileMode.Create)
        {
            // bring the object to a known state
            this.ZeroRecord();
        }

        #endregion // ctor
    }
}
