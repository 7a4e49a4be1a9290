using System;
using System.IO;
using System.Reflection;

using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
	/// <summary>
	/// Base of the fixed-length record files shared with the DOS packages.
	/// Records are numbered from 1: record n starts at (n-1) * record length.
	/// Strings are ASCII, padded with spaces or NULs; numbers are little-endian.
	/// A subclass reads and writes one record at the stream position in
	/// GetRecordImpl and SetRecordImpl, and blanks its fields in ZeroRecord.
	/// </summary>
	public abstract class RandomAccessFileBase : IDisposable
	{
		protected Stream				_BaseStream = null;
		protected BinaryReader			_Reader = null;
		protected BinaryWriter			_Writer = null;
		protected int					_RecordLength = 0;
		protected bool					_Existed = false;
		protected CaltetoDataFields		_Fields = null;
		protected readonly string		_FileName = string.Empty;

		private long					_RecordPosition = 0;
		private bool					_Loaded = false;
		private long					_LockedPosition = 0;

		protected RandomAccessFileBase()
		{
			_Fields = SubclassDataFields();
		}

		protected RandomAccessFileBase(string FileName, int RecordLength, FileMode Mode)
			: this(FileName, RecordLength, Mode, FileAccess.ReadWrite)
		{
		}

		protected RandomAccessFileBase(string FileName, int RecordLength, FileMode Mode, FileAccess Access)
		{
			_Fields = SubclassDataFields();
			_FileName = FileName;
			_RecordLength = RecordLength;
			_Existed = File.Exists(FileName);
			_BaseStream = new FileStream(FileName, Mode, Access, FileShare.ReadWrite);
			_Reader = new BinaryReader(_BaseStream);
			if (_BaseStream.CanWrite)
			{
				_Writer = new BinaryWriter(_BaseStream);
			}
		}

		private CaltetoDataFields SubclassDataFields()
		{
			PropertyInfo DataFieldsProperty = GetType().GetProperty("DataFields",
				BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			return DataFieldsProperty == null ? null : (CaltetoDataFields)DataFieldsProperty.GetValue(null, null);
		}

		public abstract object this[uint index] { get; set; }

		protected abstract void ZeroRecord();

		protected abstract void GetRecordImpl();

		protected abstract void SetRecordImpl();

		/// <summary>
		/// The current record, from 1. Setting it loads that record, or a blank one past
		/// the end of the file, and leaves the stream at its start.
		/// </summary>
		public long RecordPosition
		{
			get
			{
				return _RecordPosition;
			}
			set
			{
				_RecordPosition = value;
				_Loaded = true;
				_BaseStream.Position = RecordStart;
				if (value <= RecordCount)
				{
					GetRecordImpl();
					_BaseStream.Position = RecordStart;
				}
				else
				{
					ZeroRecord();
				}
			}
		}

		public long RecordCount
		{
			get
			{
				return _BaseStream.Length / _RecordLength;
			}
		}

		private long RecordStart
		{
			get
			{
				return (_RecordPosition - 1) * _RecordLength;
			}
		}

		public void ReadCurrentRecord()
		{
			RecordPosition = _RecordPosition;
		}

		public bool ReadNextRecord()
		{
			long Next = _Loaded ? _RecordPosition + 1 : 1;
			if (Next > RecordCount)
			{
				return false;
			}
			RecordPosition = Next;
			return true;
		}

		public void MoveFirst()
		{
			RecordPosition = 1;
		}

		/// <summary>
		/// Writes the record at the stream position, flushes it for the other users of
		/// the file, and returns to the record's start.
		/// </summary>
		public void WriteRecord()
		{
			long Start = _BaseStream.Position;
			_RecordPosition = Start / _RecordLength + 1;
			_Loaded = true;
			SetRecordImpl();
			_Writer.Flush();
			_BaseStream.Position = Start;
		}

		public void LockRecord()
		{
			try
			{
				((FileStream)_BaseStream).Lock(RecordStart, _RecordLength);
				_LockedPosition = _RecordPosition;
			}
			catch (Exception Error)
			{
				throw new CaltetoObtainFileLockException(_FileName, Error);
			}
		}

		public void UnlockRecord()
		{
			if (_LockedPosition != 0)
			{
				((FileStream)_BaseStream).Unlock((_LockedPosition - 1) * _RecordLength, _RecordLength);
				_LockedPosition = 0;
			}
		}

		public void SetNumberOfRecords(uint Records)
		{
			_BaseStream.SetLength((long)Records * _RecordLength);
		}

		protected void InitializeRecords(int Records)
		{
			ZeroRecord();
			_BaseStream.Position = 0;
			for (int i = 0; i < Records; i++)
			{
				SetRecordImpl();
			}
			_Writer.Flush();
			_BaseStream.Position = 0;
		}

		public void Close()
		{
			if (_BaseStream != null)
			{
				_BaseStream.Close();
			}
		}

		public virtual void Dispose()
		{
			Close();
		}
	}
}
