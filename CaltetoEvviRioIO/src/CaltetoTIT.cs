/*
 * Reads and writes the single fixed 122-byte record of a DTIT file, either from a file on disk or
 * from a caller-supplied stream. The static constructor builds a shared field catalogue in
 * enumeration order. Each instance keeps its fields as raw byte arrays or integers, which the
 * string properties decode and encode as space-trimmed ASCII. GetRecordImpl and SetRecordImpl move
 * all eight parts, filler included, through the base class's reader and writer in one fixed order.
 * Both constructors force the stream to exactly one record and position on record 1. TITFileRecord
 * is a read-only snapshot of the decoded values, with two extra free-text slots and a date
 * formatter.
 */
using System;
using System.Text;
using System.IO;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// Class providing access to EvviRio DTIT files.
    /// </summary>
    public class CaltetoTIT : RandomAccessFileBase
    {
        public const string MIDDLE_FILE_NAME_PART = "dtit.";

        /// <summary>
        /// Zero-based positions of the seven catalogued fields. The values are both indexer
        /// arguments and indexes into FieldNames, so reordering them means reordering FieldNames,
        /// the static constructor and both indexer switches too.
        /// </summary>
        enum FieldPositions : int
        {                
            BooksTitle,
            BooksYear,
            BooksMonth,
            Spare,
            BackupDateTime,
            BackupProgram,
            BackupVersion
        }
        const int MAX_BOOKS_TITLE = 50;
        const int MAX_SPARE = 4;
        const int MAX_DATETIME = 18;
        const int MAX_BACKUP_PROGRAM = 26;
        /// <summary>
        /// Trailing padding bytes. They are read and written with the record but are neither in the
        /// field catalogue nor reachable through the indexer.
        /// </summary>
        const int MAX_FILLER_LENGTH = 16;

        /// <summary>
        /// Sum of the on-disk parts in read order: 50 title + 2 year + 2 month + 4 spare + 18
        /// date-time + 26 program + 4 version + 16 filler = 122.
        /// </summary>
        public const int REC_LENGTH = 122;

        /// <summary>
        /// Looked up by casting a FieldPositions value to int, so the entry order must follow the
        /// enumeration.
        /// </summary>
        static readonly string[] FieldNames =
            new string[]
            {
                "BooksTitle",
                "BooksYear",
                "BooksMonth",
                "Spare",
                "BackupDateTime",
                "BackupProgram",
                "BackupVersion"
            };

        /// <summary>
        /// Shared by every instance and filled once by the static constructor before the class is
        /// first used.
        /// </summary>
        static CaltetoDataFields _RecordFields = null;
        /// <summary>
        /// See base class description.
        /// </summary>
        public static CaltetoDataFields DataFields
        {
            get
            {
                return CaltetoTIT._RecordFields;
            }
        }
        static CaltetoTIT()
        {
            // Running ordinal passed to each field and post-incremented, so the fields get 0
            // through 6 in the order they are added below, matching FieldPositions.
            byte i = 0;
            _RecordFields = new CaltetoDataFields();
            // Fields are added in FieldPositions order, and each one is keyed and named by the
            // same FieldNames entry.
            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.BooksTitle],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.BooksTitle],
                    CaltetoTIT.MAX_BOOKS_TITLE,
                    CaltetoTIT.MAX_BOOKS_TITLE,
                    i++));

            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.BooksYear],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.UInt16"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.BooksYear],
                    sizeof(UInt16),
                    sizeof(UInt16) * 2,
                    i++));

            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.BooksMonth],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.UInt16"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.BooksMonth],
                    sizeof(UInt16),
                    sizeof(UInt16),
                    i++));

            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.Spare],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.Spare],
                    CaltetoTIT.MAX_SPARE,
                    CaltetoTIT.MAX_SPARE,
                    i++));

            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.BackupDateTime],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.BackupDateTime],
                    CaltetoTIT.MAX_DATETIME,
                    CaltetoTIT.MAX_DATETIME,
                    i++));

            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.BackupProgram],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.BackupProgram],
                    CaltetoTIT.MAX_BACKUP_PROGRAM,
                    CaltetoTIT.MAX_BACKUP_PROGRAM,
                    i++));

            _RecordFields.Add(CaltetoTIT.FieldNames[(int)FieldPositions.BackupVersion],
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"),
                    CaltetoTIT.FieldNames[(int)FieldPositions.BackupVersion],
                    sizeof(UInt32),
                    sizeof(UInt32) + 1,
                    i++));
        }
        /// <summary>
        /// Sets the length of the given stream to the record length of .tit file.
        /// </summary>
        /// <param name="TitFile">Binary stream</param>
        /// <returns>Record length</returns>
        private static int SetTitFileLength(FileStream TitFile)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Truncates a longer stream or extends a shorter one to one record. A stream that
                // is already 122 bytes long is left untouched, and the record length is returned
                // either way.
                if (TitFile.Length != CaltetoTIT.REC_LENGTH)
                {
                    TitFile.SetLength(CaltetoTIT.REC_LENGTH);
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
            return CaltetoTIT.REC_LENGTH;
        }

        /// <summary>
        /// Sets the length of the given file to the record length of .tit file.
        /// </summary>
        /// <param name="TitFile">Fully qualified file name</param>
        /// <returns>Record length</returns>
        private static int SetTitFileLength(string TitFile)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // OpenOrCreate turns a missing file into an empty one that is then grown to 122
                // bytes. The using block releases the handle before this method returns.
                using (FileStream f = File.Open(TitFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    CaltetoTIT.SetTitFileLength(f);
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
            return CaltetoTIT.REC_LENGTH;
        }

        /// <summary>
        /// Builds a new snapshot on every read from the decoded, trimmed property values. The
        /// filler is not carried over, and later changes to this object do not reach an earlier
        /// snapshot.
        /// </summary>
        public TITFileRecord CurrentRecordStruct
        {
            get
            {
                return new TITFileRecord(this.BooksTitle, this.BooksYear, this.BooksMonth,
                    this.Spare, this.BackupDateTime, this.BackupProgram, this.BackupVersion);
            }
        }

        /// <summary>
        /// Gets or sets books title
        /// </summary>
        public string BooksTitle
        {
            get
            {
                // Decodes all 50 bytes as ASCII, turns NUL padding into spaces and trims. A title
                // stored as "ABC" therefore comes back as "ABC" rather than with 47 NULs, and
                // leading or trailing spaces in the stored text are dropped as well.
                return ASCIIEncoding.ASCII.GetString(_BooksTitle).Replace('\0', ' ').Trim();
            }
            set
            {
                // A fresh zeroed buffer keeps bytes of an earlier, longer value from surviving.
                // Only the first 50 characters are encoded, non-ASCII characters become '?', and a
                // null value throws because its Length is read.
                _BooksTitle = new byte[CaltetoTIT.MAX_BOOKS_TITLE];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _BooksTitle.Length ? value.Length : _BooksTitle.Length,
                    _BooksTitle, 0);
            }
        }
        /// <summary>
        /// Gets or sets books year
        /// </summary>
        public UInt16 BooksYear
        {
            get
            {
                return _BooksYear;
            }
            set
            {
                _BooksYear = value;
            }
        }
        /// <summary>
        /// Gets or sets books month
        /// </summary>
        public UInt16 BooksMonth
        {
            get
            {
                return _BooksMonth;
            }
            set
            {
                _BooksMonth = value;
            }
        }
        /// <summary>
        /// Gets or sets spare
        /// </summary>
        public string Spare
        {
            get
            {
                // Same decoding as BooksTitle, over the 4 spare bytes.
                return ASCIIEncoding.ASCII.GetString(_Spare).Replace('\0', ' ').Trim();
            }
            set
            {
                // Same truncation rule as BooksTitle: "ABCDEF" is stored as "ABCD".
                _Spare = new byte[CaltetoTIT.MAX_SPARE];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _Spare.Length ? value.Length : _Spare.Length,
                    _Spare, 0);
            }
        }
        /// <summary>
        /// Gets or sets backup date and time
        /// </summary>
        public string BackupDateTime
        {
            get
            {
                // Returns the trimmed raw text; BackupDateTimeString is what turns it into a
                // readable date.
                return ASCIIEncoding.ASCII.GetString(_BackupDateTime).Replace('\0', ' ').Trim();
            }
            set
            {
                // Keeps at most 18 characters, zero-padding the rest.
                _BackupDateTime = new byte[CaltetoTIT.MAX_DATETIME];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _BackupDateTime.Length ? value.Length : _BackupDateTime.Length,
                    _BackupDateTime, 0);
            }
        }

        /// <summary>
        /// Gets or sets backup program version
        /// </summary>
        public UInt32 BackupVersion
        {
            get
            {
                return _BackupVersion;
            }
            set
            {
                _BackupVersion = value;
            }
        }
        /// <summary>
        /// Gets or sets backup program
        /// </summary>
        public string BackupProgram
        {
            get
            {
                // Same decoding as BooksTitle, over 26 bytes.
                return ASCIIEncoding.ASCII.GetString(_BackupProgram).Replace('\0', ' ').Trim();
            }
            set
            {
                // Keeps at most 26 characters; anything longer is cut off.
                _BackupProgram = new byte[CaltetoTIT.MAX_BACKUP_PROGRAM];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _BackupProgram.Length ? value.Length : _BackupProgram.Length,
                    _BackupProgram, 0);
            }
        }
        /// <summary>
        /// Gets or sets filler
        /// </summary>
        public string Filler
        {
            get
            {
                // Same decoding as the other text fields, over the 16 filler bytes.
                return ASCIIEncoding.ASCII.GetString(_Filler).Replace('\0', ' ').Trim();
            }
            set
            {
                // Keeps at most 16 characters.
                _Filler = new byte[CaltetoTIT.MAX_FILLER_LENGTH];
                ASCIIEncoding.ASCII.GetBytes(value,
                    0, value.Length < _Filler.Length ? value.Length : _Filler.Length,
                    _Filler, 0);
            }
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

                // Accepts 0 through Count - 1 of the base class's field collection, and larger
                // values throw. A value that passes the check but matches no FieldPositions member
                // falls to the default case and yields null.
                if (index > _Fields.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index", index,
                        string.Format("Indexer must be between 1 and {0}.",
                            _Fields.Count));
                }
                switch ((CaltetoTIT.FieldPositions)index)
                {
                    case CaltetoTIT.FieldPositions.BooksTitle:
                        field = this.BooksTitle;
                        break;
                    case CaltetoTIT.FieldPositions.BooksYear:
                        field = this.BooksYear;
                        break;
                    case CaltetoTIT.FieldPositions.BooksMonth:
                        field = this.BooksMonth;
                        break;
                    case CaltetoTIT.FieldPositions.Spare:
                        field = this.Spare;
                        break;
                    case CaltetoTIT.FieldPositions.BackupDateTime:
                        field = this.BackupDateTime;
                        break;
                    case CaltetoTIT.FieldPositions.BackupProgram:
                        field = this.BackupProgram;
                        break;
                    case CaltetoTIT.FieldPositions.BackupVersion:
                        field = this.BackupVersion;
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
                // Each cast unboxes, so the boxed value must be exactly the property's type. A
                // boxed int for BooksYear, for example, throws InvalidCastException instead of
                // being converted.
                switch ((CaltetoTIT.FieldPositions)index)
                {
                    case CaltetoTIT.FieldPositions.BooksTitle:
                        this.BooksTitle = (string)value;
                        break;
                    case CaltetoTIT.FieldPositions.BooksYear:
                        this.BooksYear = (UInt16)value;
                        break;
                    case CaltetoTIT.FieldPositions.BooksMonth:
                        this.BooksMonth = (UInt16)value;
                        break;
                    case CaltetoTIT.FieldPositions.Spare:
                        this.Spare = (string)value;
                        break;
                    case CaltetoTIT.FieldPositions.BackupDateTime:
                        this.BackupDateTime = (string)value;
                        break;
                    case CaltetoTIT.FieldPositions.BackupProgram:
                        this.BackupProgram = (string)value;
                        break;
                    case CaltetoTIT.FieldPositions.BackupVersion:
                        this.BackupVersion = (UInt32)value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the length of the base stream to regular length of .tit file
        /// </summary>
        public void SetFileLength()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Truncates or extends the underlying stream to one record without first checking
                // its current length.
                this._BaseStream.SetLength(REC_LENGTH);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        public readonly string FileFullName;
        private byte[] _BooksTitle = new byte[CaltetoTIT.MAX_BOOKS_TITLE];
        private UInt16 _BooksYear = 0;
        private UInt16 _BooksMonth = 0;
        private byte[] _Spare = new byte[CaltetoTIT.MAX_SPARE];
        private byte[] _BackupDateTime = new byte[CaltetoTIT.MAX_DATETIME];
        private byte[] _BackupProgram = new byte[CaltetoTIT.MAX_BACKUP_PROGRAM];
        private UInt32 _BackupVersion = 0;
        private byte[] _Filler = new byte[CaltetoTIT.MAX_FILLER_LENGTH];

        /// <summary>
        /// Constructor is opening .tit file, setting its regular length and positioning on the first record.
        /// </summary>
        /// <param name="FileFullName">Fully qualified .tit file name</param>
        public CaltetoTIT(string FileFullName)
            : base(FileFullName,
                   CaltetoTIT.SetTitFileLength(FileFullName),
                   FileMode.OpenOrCreate)
        {
            // By this point SetTitFileLength has already created or resized the file to 122 bytes,
            // because it runs as an argument to the base constructor.
            this.FileFullName = FileFullName;
            this.RecordPosition = 1;
        }
        /// <summary>
        /// Constructor is opening .tit file from zip stream and positioning on the first record.
        /// </summary>
        /// <param name="Zip">ZIP stream containing .tit file</param>
        public CaltetoTIT(Stream Zip)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Supplies what the file-name constructor hands to the base class: the record
                // length and the stream, which is read through a new BinaryReader.
                this._RecordLength = REC_LENGTH;
                this._BaseStream = Zip;
                this._Reader = new BinaryReader(Zip);
                // Reading Length and calling SetLength need a seekable stream, and resizing also
                // needs a writable one. Otherwise the stream throws NotSupportedException.
                if (this._BaseStream.Length != CaltetoTIT.REC_LENGTH)
                {
                    CaltetoDiag.TraceInfo(
                        string.Format(
                            "Setting tit file length read from zip stream from {0} to {1}", 
                            this._BaseStream.Length, CaltetoTIT.REC_LENGTH)); 
                    this._BaseStream.SetLength(CaltetoTIT.REC_LENGTH);
                }
                this.RecordPosition = 1;
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        /// <summary>
        /// See base class description.
        /// </summary>
        protected override void ZeroRecord()
        {
            // Full-size, zero-filled arrays, so the string getters return empty strings and a
            // following write still emits exactly 122 bytes.
            this._BooksTitle = new byte[CaltetoTIT.MAX_BOOKS_TITLE];
            this._BooksYear = 0;
            this._BooksMonth = 0;
            this._Spare = new byte[CaltetoTIT.MAX_SPARE];
            this._BackupDateTime = new byte[CaltetoTIT.MAX_DATETIME];
            this._BackupProgram = new byte[CaltetoTIT.MAX_BACKUP_PROGRAM];
            this._BackupVersion = 0;
            this._Filler = new byte[CaltetoTIT.MAX_FILLER_LENGTH];
        }
        /// <summary>
        /// See base class description.
        /// </summary>
        protected override void GetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Reads in the exact on-disk order. Each array's current length decides how many
                // bytes are taken, so full-size arrays must be in place. Near the end of the
                // stream ReadBytes returns fewer bytes, while the integer reads throw
                // EndOfStreamException. Integers are read little-endian.
                this._BooksTitle = _Reader.ReadBytes(_BooksTitle.Length);
                this._BooksYear = _Reader.ReadUInt16();
                this._BooksMonth = _Reader.ReadUInt16();
                this._Spare = _Reader.ReadBytes(this._Spare.Length);
                this._BackupDateTime = _Reader.ReadBytes(this._BackupDateTime.Length);
                this._BackupProgram = _Reader.ReadBytes(this._BackupProgram.Length);
                this._BackupVersion = _Reader.ReadUInt32();
                this._Filler = _Reader.ReadBytes(this._Filler.Length);
            }
            finally
            {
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
                // Writes the parts in the same order GetRecordImpl reads them. Swapping any two
                // lines would shift every following field on disk.
                _Writer.Write(this._BooksTitle);
                _Writer.Write(this._BooksYear);
                _Writer.Write(this._BooksMonth);
                _Writer.Write(this._Spare);
                _Writer.Write(this._BackupDateTime);
                _Writer.Write(this._BackupProgram);
                _Writer.Write(this._BackupVersion);
                _Writer.Write(this._Filler);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }
        /// <summary>
        /// Class for holding more convenient representation of .tit file.
        /// </summary>
        public class TITFileRecord
        {
            /// <summary>
            /// Copies of the decoded values taken when the snapshot was built; they cannot change
            /// afterwards.
            /// </summary>
            public readonly string BooksTitle;
            public readonly UInt16 BooksYear;
            public readonly UInt16 BooksMonth;
            public readonly string Spare;
            public readonly string BackupDateTime;
            public readonly string BackupProgram;
            public readonly UInt32 BackupVersion;
            /// <summary>
            /// Not stored in the file. Both start empty and change only through their properties.
            /// </summary>
            private string _Comment;
            private string _BooksSuffix;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="BooksTitle"></param>
            /// <param name="BooksYear"></param>
            /// <param name="BooksMonth"></param>
            /// <param name="Spare"></param>
            /// <param name="BackupDateTime"></param>
            /// <param name="BackupProgram"></param>
            /// <param name="BackupVersion"></param>
            internal TITFileRecord(string BooksTitle,
                                   UInt16 BooksYear,
                                   UInt16 BooksMonth,
                                   string Spare,
                                   string BackupDateTime,
                                   string BackupProgram,
                                   UInt32 BackupVersion)
            {
                this._Comment = string.Empty;
                this._BooksSuffix = string.Empty;
                this.BackupDateTime = BackupDateTime;
                this.BackupProgram = BackupProgram;
                this.BackupVersion = BackupVersion;
                this.BooksMonth = BooksMonth;
                this.BooksTitle = BooksTitle;
                this.BooksYear = BooksYear;
                this.Spare = Spare;
            }
            /// <summary>
            /// Stores the suffix of EvviRio Month files
            /// </summary>
            public string BooksSuffix
            {
                get
                {
                    return _BooksSuffix;
                }
                set
                {
                    _BooksSuffix = value;
                }
            }
            /// <summary>
            /// Gets or sets internal comment
            /// </summary>
            public string Comment
            {
                get
                {
                    return _Comment;
                }
                set
                {
                    _Comment = value;
                }
            }
            /// <summary>
            /// Converts BackupDateTime private raw string to human readable date and time string.
            /// </summary>
            /// <returns></returns>
            public string BackupDateTimeString()
            {
                int Day = 0;
                int Month = 0;
                int Year = 0;
                int Hour = 0;
                int Minute = 0;
                int Second = 0;
                string sResult = string.Empty;

                try
                {
                    // Expects digit pairs DDMMYYhhmm followed by seconds. For example,
                    // "150307142530" gives day 15, month 3 and year 2000 + 07 = 2007, at 14:25:30.
                    // The two-digit year always lands in 2000 to 2099.
                    Day = int.Parse(BackupDateTime.Substring(0, 2));
                    Month = int.Parse(BackupDateTime.Substring(2, 2));
                    Year = 2000 + int.Parse(BackupDateTime.Substring(4, 2));
                    Hour = int.Parse(BackupDateTime.Substring(6, 2));
                    Minute = int.Parse(BackupDateTime.Substring(8, 2));
                    // Takes everything from position 10 on, so exactly two trailing digits are
                    // expected; the getter has already trimmed the padding.
                    Second = int.Parse(BackupDateTime.Substring(10));
                    DateTime dt = new DateTime(Year, Month, Day, Hour, Minute, Second, 0);
                    // Formatted with the current culture's short date and short time patterns.
                    sResult = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                }
                catch (Exception x)
                {
                    // Any failure is logged and the raw stored text is returned instead. Examples
                    // are a string shorter than 12 characters, non-digit text or an impossible
                    // date such as month 13.
                    CaltetoDiag.TraceError(x);
                    sResult = BackupDateTime;
                }
                return sResult;
            }
        }
    }
}
