using System;
using System.IO;
using System.Text;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
	/// <summary>
	/// Summary description for Manlock.
    /// "Implements a 80-byte RandomAccess file"
	/// </summary>
	public class Manlock : RandomAccessFileBase
	{
		#region local

        // "values for occupied"
        // "this app uses, sets and deletes these values"
		public const char OCCUPIED_BY_DOS		= 'D';
		public const char OCCUPIED_BY_CALTETO		= 'A';
		public const char NOT_OCCUPIED			= ' ';

        // "used to indicate that file is locked by other Dos process"
		public const char LOCKED_BY_DOS			= '1';
        // "whether this particular instance of manlock holds exclusive access"
        // "application may allow or disallow according to duration"
        public const char EXCLUSIVE             = '1';
        public const char NOT_EXCLUSIVE         = '0';


		// --------------------------------------------------------------------
		// lock file info
		// --------------------------------------------------------------------
		// the full path and filenbame of the  .. file
		public const string LOCK_FILENAME = "manlock.smt"; 

		// the length in bytes of the physical record on disk -- exclusive
		// of any padding to word-align on the disk
		private const int	REC_LENGTH			= 80;

        // "number of bytes allocating for field name 'LockBy'"
		private const int	MAX_LOCKED_BY		        = 64;
        // "number of bytes allocating for field name 'LockDateTime'"
        // "recording of date and time when the file is locked"
		private const int	MAX_LOCKED_BY_DATE	= 12;

		// the physical elements of a record; the Core table format is followed:
		// a fixed length string is padded with original default Ascii space characters (32)
		// number fields are represented numerically as the standard datatype
		// dates are represented as YYYYMMDD - with original default Ascii space characters for missing date
		private byte	_Occupied = 0;
		private byte []	_LockedBy = null;
		private byte [] _LockDateTime = null;
		private byte	_LockedByDos  = 0;
		private byte	_Exclusive	  = 0;
		private byte	_Spare = 0;

        /// <summary>
        /// Because enum types are difficult to reference, let alone convert to a 
        /// string representation, we define our own enum, just for our fieldnames.
        /// </summary>
        private enum FieldPositions : int
        {
            Occupied
            ,LockedBy
            ,LockDateTime
            ,Exclusive
            ,LockedByDos
            ,Spare
        }
        
        // supplied for use by the indexer
		// even though it is only necessary to define the bytestream
		// this array is created to directly reflect and therefore document
		// the physical order of the individual elements comprising a record on disk
		// NOTE: ONLY used as consts - no instance variables - i.e. can be static 
		private static readonly string[] FieldNames =
			{
				FieldPositions.Occupied.ToString()
                ,FieldPositions.LockedBy.ToString()
                ,FieldPositions.LockDateTime.ToString()
                ,FieldPositions.Exclusive.ToString()
                ,FieldPositions.LockedByDos.ToString()
                ,FieldPositions.Spare.ToString()
			};

		// custodian object associated with the FieldNames array;
		// typed fields are necessary to know what to render,
		// and how to arrange the bits and bytes for display and data handling
		// STATIC: used only as consts - no instance variables
        private static CaltetoDataFields _RecordFields = null;

		static Manlock()
		{
			byte myIndex = 0;
            _RecordFields = new CaltetoDataFields();

            
            // "create an observable object containing metadata for each"
            // "field in 'physical order'"

            // Occupied field
			_RecordFields.Add(  
                FieldNames[(int)FieldPositions.Occupied],  // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Char"),            // DataType
                    FieldNames[(int)FieldPositions.Occupied],   // FieldName
                    1,                                      // Width
                    1,                                      // Physical Size
                    myIndex++));                            // Position

            // LockedBy field              
            _RecordFields.Add(                              
                FieldNames[(int)FieldPositions.LockedBy],       // field name
                new CaltetoDataFields.CaltetoDataField(               // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.String"),              // DataType
                    FieldNames[(int)FieldPositions.LockedBy],       // FieldName
                    MAX_LOCKED_BY,                              // Width
                    MAX_LOCKED_BY,                              // Physical Size
                    myIndex++));                                // Position

            // LockDateTime field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.LockDateTime],   // field name
                new CaltetoDataFields.CaltetoDataField(               // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.String"),              // DataType
                    FieldNames[(int)FieldPositions.LockDateTime],   // FieldName
                    MAX_LOCKED_BY_DATE,                         // Width
                    MAX_LOCKED_BY_DATE,                         // Physical Size
                    myIndex++));                                // Position

            // Exclusive field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.Exclusive],      // field name
                new CaltetoDataFields.CaltetoDataField(               // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Char"),                // DataType
                    FieldNames[(int)FieldPositions.Exclusive],      // FieldName
                    1,                                          // Width
                    1,                                          // Physical Size
                    myIndex++));                                // Position


            // LockedByDos field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.LockedByDos],    // field name
                new CaltetoDataFields.CaltetoDataField(               // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Char"),                // DataType
                    FieldNames[(int)FieldPositions.LockedByDos],    // FieldName
                    1,                                          // Width
                    1,                                          // Physical Size
                    myIndex++));                                // Position

            // Spare field
            _RecordFields.Add(
                FieldNames[(int)FieldPositions.Spare],          // field name
                new CaltetoDataFields.CaltetoDataField(               // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Byte"),                // DataType
                    FieldNames[(int)FieldPositions.Spare],          // FieldName
                    1,                                          // Width
                    1,                                          // Physical Size
                    myIndex++));                                // Position
		}

		public static CaltetoDataFields DataFields
		{
            get { return _RecordFields; }
		}

		#endregion // local

		#region public

		/// <summary>
		/// This class and the base class it is derived from both rely on an array describing
		/// the individual fields and their associated datatypes.
		/// Moved string []_FieldName array from RandomAccessFileBase into this class
		/// where it is needed - it became confusing when it was in the base class.
		/// </summary>
		/// <param name="LockFilePath">pathname as string</param>
		public Manlock(string LockFilePath)
			: base(
			System.IO.Path.Combine(LockFilePath,LOCK_FILENAME),	// the full path to the target file on disk
			REC_LENGTH,		// the 'not-well-known' "record" length -- MUST account for relative byte positions to effect record delimitations
            File.Exists( Path.Combine(LockFilePath,LOCK_FILENAME) ) ? FileMode.Open : FileMode.Create)
		{
			this.ZeroRecord();

			if (! this._Existed)
                InitializeRecords(2000); // file of 2000 records
		}

		/// <summary>
		/// This class maintains an indexer to directly address the individual record fields.
		/// </summary>
		/// <param name="index">
		/// The position of the field within the record.  This value MUST be within the set of the
		/// FieldNames assigned within this instance.
		/// </param>
		// inherited from RandomAccessFileBase
		public override object this[uint index] // de-facto note -- ONLY positive ints allowed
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
                    case FieldPositions.Exclusive:
						field = this.Exclusive;
						break;
                    case FieldPositions.LockDateTime:
						field = this.LockDateTime;
						break;
                    case FieldPositions.LockedBy:
						field = this.LockedBy;
						break;
                    case FieldPositions.LockedByDos:
						field = this.LockedByDos;
						break;
                    case FieldPositions.Occupied:
						field = this.Occupied;
						break;
				    case FieldPositions.Spare:
						field = this.Spare;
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
                    case FieldPositions.Exclusive:
						this.Exclusive = (char)value;
						break;
                    case FieldPositions.LockDateTime:
						this.LockDateTime = (string)value;
						break;
                    case FieldPositions.LockedBy:
						this.LockedBy = (string)value;
						break;
                    case FieldPositions.LockedByDos:
						this.LockedByDos = (char)value;
						break;
                    case FieldPositions.Occupied:
						this.Occupied = (char)value;
						break;
                    case FieldPositions.Spare:
						this.Spare = (byte)value;
						break;
        		}
	
			}
		}

		//
		// Begin specific assessors
		//
        public char LockedByDos
		{
			get
			{
				return Convert.ToChar(this._LockedByDos);
			}
			set
			{
				this._LockedByDos = Convert.ToByte(value);
			}
		}

        public char Exclusive
		{
			get
			{
				return Convert.ToChar(this._Exclusive);
			}
			set
			{
				this._Exclusive = Convert.ToByte(value);
			}
		}

        public char Occupied
		{
			get
			{
				return Convert.ToChar(this._Occupied);
			}
			set
			{
				this._Occupied = Convert.ToByte(value);
			}
		}

        public string LockedBy
        {
            get
            {
                return Encoding.ASCII.GetString(this._LockedBy).Replace('\0',' ').Trim();
            }

            set
            {
                this._LockedBy = new byte[this._LockedBy.Length];
                Encoding.ASCII.GetBytes(value,
                    0,
                    value.Length,
                    this._LockedBy,
                    0);
            }
        }

        public string LockDateTime
        {
            get
            {
                return Encoding.ASCII.GetString(this._LockDateTime).Replace('\0',' ').Trim();
            }

            set
            {
                this._LockDateTime = new byte[this._LockDateTime.Length];
                Encoding.ASCII.GetBytes(value,
                    0,
                    value.Length,
                    this._LockDateTime,
                    0);
            }
        }

		public byte Spare
		{
			get
			{
				return this._Spare;
			}
			set
			{
				this._Spare = value;
			}
		}

		// "convert a date into a dos length string."
		// "DDMMYYHHMMSS"
		public static DateTime FromDosDate(string DosDate)
		{
			DateTime Date=System.DateTime.Now;
			try
			{
				Date = new DateTime(Int32.Parse(System.DateTime.Now.Year.ToString().Substring(0,2)+DosDate.Substring(4,2)),Int32.Parse(DosDate.Substring(2,2)),Int32.Parse(DosDate.Substring(0,2)),Int32.Parse(DosDate.Substring(6,2)),Int32.Parse(DosDate.Substring(8,2)),Int32.Parse(DosDate.Substring(10,2)));
			}
			catch (System.Exception)
			{
			}
			return Date;
		}

		public static string ToDosDate(DateTime Date)
		{
			return Date.Day.ToString().PadLeft(2,'0'	)
				+Date.Month.ToString().PadLeft(2,'0')
				+Date.Year.ToString().Substring(2,2)
				+Date.Hour.ToString().PadLeft(2,'0')
				+Date.Minute.ToString().PadLeft(2,'0')
				+Date.Second.ToString().PadLeft(2,'0');
		}

		public static string ToDosDate()
		{
			return ToDosDate(System.DateTime.Now);
		}


		/// <summary>
		/// Resets all the fields in this instance to a known default state.
		/// </summary>
		// inherited from RandomAccessFileBase
		protected override void ZeroRecord()
		{
			this._Occupied     = new byte();
			this._LockedBy     = new byte[MAX_LOCKED_BY];
			this._LockDateTime = new byte[MAX_LOCKED_BY_DATE];
			this._LockedByDos  = new byte(); 
			this._Exclusive    = new byte();
			this._Spare        = new byte();
		}

		/// <summary>
		/// This method "GETS" the record bytes from the disk stream.
		/// Read the BYTES (8 bit chars) as they appear on the disk (defined by _RecordFields array).
		/// then, GetData instance these into our instance variables.
		/// </summary>
		protected override void GetRecordImpl()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this._Occupied     = _Reader.ReadByte();
				this._LockedBy     = _Reader.ReadBytes(this._LockedBy.Length);
				this._LockDateTime = _Reader.ReadBytes(this._LockDateTime.Length);
				this._Exclusive    = _Reader.ReadByte();
				this._LockedByDos  = _Reader.ReadByte();
				this._Spare        = _Reader.ReadByte();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		// inherited from RandomAccessFileBase
		/// <summary>
		/// This methods "SETS" the record on the disk stream.
		/// Write the BYTES (8 bit chars) as they appear on the disk (defined by _RecordFields array).
		/// </summary>
		protected override void SetRecordImpl()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_Writer.Write(this._Occupied);
				_Writer.Write(this._LockedBy    );
				_Writer.Write(this._LockDateTime);
				_Writer.Write(this._Exclusive   );
				_Writer.Write(this._LockedByDos );
				_Writer.Write(this._Spare       );
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		// inherited from RandomAccessFileBase
		// hide explicitly
		public void Dispose()
		{
			base.Dispose();
		}

		#endregion // public
    }
}
