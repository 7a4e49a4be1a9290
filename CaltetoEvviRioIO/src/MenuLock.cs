/*
 * Reads and writes smtmenu.smt as 63-byte records through RandomAccessFileBase, keeping the
 * current record in two byte arrays. Setters pad or cut text to the field width, getters decode
 * ASCII and trim, and GetRecordImpl and SetRecordImpl move the two arrays in the same order. A
 * static field table, built once and shared by every instance, names the two fields and their
 * widths.
 */
using System;
using System.IO;
using System.Text;

using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// The menu each session runs, smtmenu.smt: record n belongs to session n.
    /// The package's own session fills it; the manager blanks it when the session ends.
    /// Record (63 bytes): Suffix 3 (the books), Menu 60; ASCII, space padded.
    /// </summary>
    public class MenuLock : RandomAccessFileBase
    {
        enum FieldPositions : int
        {
            Suffix,
            Menu
        }
        const int MAX_SUFFIX = 3;
        const int MAX_MENU = 60;

        /// <summary>
        /// 3 + 60 = 63 bytes, which must equal what SetRecordImpl writes.
        /// </summary>
        const int REC_LENGTH = MAX_SUFFIX + MAX_MENU;
        public const string MENULOCK_FILENAME = "smtmenu.smt";

        static CaltetoDataFields _RecordFields = null;

        public static CaltetoDataFields DataFields
        {
            get
            {
                return MenuLock._RecordFields;
            }
        }

        static MenuLock()
        {
            byte i = 0;
            _RecordFields = new CaltetoDataFields();
            // Field names come from the enum's own member names, "Suffix" and "Menu", and the
            // post-increment numbers them 0 and 1.
            _RecordFields.Add(FieldPositions.Suffix.ToString(),
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"), FieldPositions.Suffix.ToString(), MAX_SUFFIX, MAX_SUFFIX, i++));
            _RecordFields.Add(FieldPositions.Menu.ToString(),
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"), FieldPositions.Menu.ToString(), MAX_MENU, MAX_MENU, i++));
        }

        private byte[] _Suffix = null;
        private byte[] _Menu = null;

        /// <summary>
        /// Opens smtmenu.smt in the given folder.
        /// </summary>
        public MenuLock(string FilePath)
            : base(Path.Combine(FilePath, MenuLock.MENULOCK_FILENAME), MenuLock.REC_LENGTH, FileMode.OpenOrCreate)
        {
            // Both arrays start null, so without this call a getter before the first read would
            // pass null to GetString and throw.
            ZeroRecord();
        }

        public override object this[uint index]
        {
            get
            {
                if (index > _Fields.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index", index,
                        string.Format("Indexer must be between 1 and {0}.", _Fields.Count));
                }
                // Any position that passes the check and is not Suffix reads Menu.
                return (FieldPositions)index == FieldPositions.Suffix ? this.Suffix : this.Menu;
            }
            set
            {
                if (index > _Fields.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index", index,
                        string.Format("Indexer must be between 1 and {0}.", _Fields.Count));
                }
                if ((FieldPositions)index == FieldPositions.Suffix)
                {
                    this.Suffix = (string)value;
                }
                else
                {
                    this.Menu = (string)value;
                }
            }
        }

        public string Suffix
        {
            get { return ASCIIEncoding.ASCII.GetString(_Suffix).Replace('\0', ' ').Trim(); }
            set { _Suffix = Padded(value, MAX_SUFFIX); }
        }

        public string Menu
        {
            get { return ASCIIEncoding.ASCII.GetString(_Menu).Replace('\0', ' ').Trim(); }
            set { _Menu = Padded(value, MAX_MENU); }
        }

        private static byte[] Padded(string Value, int Width)
        {
            // Pads with spaces and then cuts to width, so the result is always exactly Width
            // bytes: "7" becomes "7  " and "ABCDE" becomes "ABC"; a null value throws.
            return ASCIIEncoding.ASCII.GetBytes(Value.PadRight(Width).Substring(0, Width));
        }

        protected override void ZeroRecord()
        {
            // Zero bytes rather than spaces, which the getters still read back as empty strings.
            _Suffix = new byte[MAX_SUFFIX];
            _Menu = new byte[MAX_MENU];
        }

        protected override void GetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Reads the suffix before the menu, in the same order SetRecordImpl writes them.
                _Suffix = _Reader.ReadBytes(MAX_SUFFIX);
                _Menu = _Reader.ReadBytes(MAX_MENU);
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
                _Writer.Write(_Suffix);
                _Writer.Write(_Menu);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }
    }
}
