#region using

using System;
using System.IO;
using System.Text;
using Calteto.Diagnostics;

#endregion

namespace Calteto.EvviRio.IO
{
	/// <summary>
	/// Summary description for CaltetoSec.
	/// </summary>
	public class CaltetoSec : RandomAccessFileBase
	{
		#region local

		// --------------------------------------------------------------------
		// security file info
		// --------------------------------------------------------------------
		public const string SEC_FILENAME = "Evvirio.sec";

		// the length in bytes of the physical record on disk -- exclusive
		// of any padding to word-align on the disk
		private const int	REC_LENGTH			= 32;

		// maximum length of user definable group names
		private const int	MAX_GROUPNAME_LENGTH				= 30;


		// the physical elements of a record; the Core table format is followed:
		// a fixed length string is padded with original default Ascii space characters (32)
		// number fields are represented numerically as the standard datatype
		// dates are represented as YYYYMMDD - with original default Ascii space characters for missing date
		private byte [] _GroupName = null;
		private byte    _Order = 0;
		private byte	_Status = 0;

        /// <summary>
        /// Because enum types are difficult to reference, let alone convert to a 
        /// string representation, we define our own enum, just for our fieldnames.
        /// </summary>
        private enum FieldPositions : int
        {
            GroupName
            ,Order
            ,Status
        }

		// supplied for use by the indexer
		// even though it is only necessary to define the bytestream
		// this array is created to directly reflect and therefore document
		// the physical order of the individual elements comprising a record on disk
		// NOTE: ONLY used as consts - no instance variables - i.e. can be static 
		private static readonly string[] FieldNames =
			{
                FieldPositions.GroupName.ToString()
                ,FieldPositions.Order.ToString()
				,FieldPositions.Status.ToString()
			};

		// custodian object associated with the FieldNames array;
		// typed fields are necessary to know what to render,
		// and how to arrange the bits and bytes for display and data handling
		// STATIC: used only as consts - no instance variables
        private static CaltetoDataFields _RecordFields = null;

		static CaltetoSec()
		{
			byte myIndex = 0;
            _RecordFields = new CaltetoDataFields();
            
            // GroupName field
            _RecordFields.Add( //[BuGl00315]
                FieldNames[(int)FieldPositions.GroupName],  // field name
                new CaltetoDataFields.CaltetoDataField(           // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.String"),          // DataType
                    FieldNames[(int)FieldPositions.GroupName],  // FieldName
                    MAX_GROUPNAME_LENGTH,                   // Width
                    MAX_GROUPNAME_LENGTH,                   // Physical Size
                    myIndex++));                            // Position

            // Order field
            _RecordFields.Add(                          //[BuGl00315]
                FieldNames[(int)FieldPositions.Order],  // field name
                new CaltetoDataFields.CaltetoDataField(       // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Byte"),        // DataType
                    FieldNames[(int)FieldPositions.Order],  // FieldName
                    1,                                  // Width
                    1,                                  // Physical Size    
                    myIndex++));                        // Position

            // Status field
            _RecordFields.Add(                          //[BuGl00315]
                FieldNames[(int)FieldPositions.Status],  // field name
                new CaltetoDataFields.CaltetoDataField(       // CaltetoDataField to be saved in _RecordFields
                    Type.GetType("System.Byte"),        // DataType
                    FieldNames[(int)FieldPositions.Status],  // FieldName
                    1,                                  // Width
                    1,                                  // Physical Size
                    myIndex++));                        // Position
		}

		public static CaltetoDataFields DataFields
		{
            get { return _RecordFields; }
		}

		#endregion

		#region public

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
                    case FieldPositions.GroupName:
						field = this.GroupName;
						break;
                    case FieldPositions.Order:
						field = this.Order;
						break;
                    case FieldPositions.Status:
						field = this.Status;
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
                    case FieldPositions.GroupName:
						this.GroupName = (string)value;
						break;
                    case FieldPositions.Order:
						this.Order = (byte)value;
						break;
                    case FieldPositions.Status:
						this.Status = (byte)value;
						break;
				}
	
			}
		}

        public string GroupName
        {
            get
            {
                return Encoding.ASCII.GetString(this._GroupName).Replace('\0',' ').Trim();
            }

            set
            {
                this._GroupName = new byte[this._GroupName.Length];
                Encoding.ASCII.GetBytes(value,
                    0,
                    value.Length < this._GroupName.Length ? value.Length : this._GroupName.Length,
                    this._GroupName,
                    0);
            }
        }

        public byte Order
        {
            get
            {
                return this._Order;
            }
            set
            {
                this._Order = value;
            }
        }

		public byte Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				this._Status = value;
			}
		}

		// inherited from RandomAccessFileBase
		protected override void ZeroRecord()
		{
			this._GroupName = new byte[MAX_GROUPNAME_LENGTH];
			this._Order  = 0;
            this._Status = 0;
		}

		protected override void GetRecordImpl()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
                _GroupName = _Reader.ReadBytes(this._GroupName.Length);
                _Order = _Reader.ReadByte();
                _Status = _Reader.ReadByte();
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
                _Writer.Write(this._GroupName);
                _Writer.Write(this._Order);
                _Writer.Write(this._Status);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		//
		//-- ctor ---------------------------------------------------------
		//
		//        
		/// <summary>
		/// We need only the FilePath to set up the underlying file.
		/// </summary>
		/// <param name="FilePath">Location of the file on disk</param>
		public CaltetoSec(string FilePath)
			: base(
			Path.Combine(FilePath,CaltetoSec.SEC_FILENAME),	// the full path to the target file on disk
			REC_LENGTH,		// the 'not-well-known' "record" length -- MUST account for relative byte positions to effect record delimitations
			FileMode.OpenOrCreate)
		{
			this.ZeroRecord();
		}

		// inherited from RandomAccessFileBase
		// hide explicitly
		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion 
    }
}
