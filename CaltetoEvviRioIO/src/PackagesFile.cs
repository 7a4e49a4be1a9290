/*
 * Reads the installed-package list: a read-only file of 35-byte ASCII records, each split into
 * prefix, title and icon. The static constructor registers the three field descriptions. The base
 * class finds them through the public static DataFields property. Each time the base class
 * positions on a record, GetRecordImpl fills three byte buffers, and the string properties decode
 * and trim them when read. GetPackagesAsHashTable walks the records from the first and maps each
 * upper-cased prefix to its title. Writing is refused by both the indexer setter and
 * SetRecordImpl.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// The installed packages, {root}/Programs/MANPACKS.SMT.
    /// Record (35 bytes): PackagePrefix 3, PackageTitle 20, PackageIcon 12
    /// (the icon file, relative to the portfolio); ASCII, space padded.
    /// </summary>
    public class PackagesFile : RandomAccessFileBase
    {
        enum FieldPositions : int
        {
            PackagePrefix,
            PackageTitle,
            PackageIcon
        }
        const int MAX_PACKAGE_PREFIX = 3;
        const int MAX_PACKAGE_TITLE = 20;
        const int MAX_PACKAGE_ICON = 12;

        /// <summary>
        /// 3 + 20 + 12 = 35 bytes. The base class turns record n into offset (n-1)*35 and divides
        /// the file length by 35 for the record count, so a trailing partial record is never
        /// counted.
        /// </summary>
        const int REC_LENGTH = MAX_PACKAGE_PREFIX + MAX_PACKAGE_TITLE + MAX_PACKAGE_ICON;
        public const string PACKAGES_FILENAME = "MANPACKS.SMT";

        /// <summary>
        /// Filled once by the static constructor before any instance exists. The base class
        /// constructor reads it back through DataFields by reflection, so every instance's _Fields
        /// is this same collection.
        /// </summary>
        static CaltetoDataFields _RecordFields = null;

        public static CaltetoDataFields DataFields
        {
            get
            {
                return PackagesFile._RecordFields;
            }
        }

        static PackagesFile()
        {
            // i numbers the fields 0, 1, 2 in the same order as FieldPositions, so each field's
            // ordinal equals the index the indexer accepts for it.
            byte i = 0;
            _RecordFields = new CaltetoDataFields();
            _RecordFields.Add(FieldPositions.PackagePrefix.ToString(),
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"), FieldPositions.PackagePrefix.ToString(), MAX_PACKAGE_PREFIX, MAX_PACKAGE_PREFIX, i++));
            _RecordFields.Add(FieldPositions.PackageTitle.ToString(),
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"), FieldPositions.PackageTitle.ToString(), MAX_PACKAGE_TITLE, MAX_PACKAGE_TITLE, i++));
            _RecordFields.Add(FieldPositions.PackageIcon.ToString(),
                new CaltetoDataFields.CaltetoDataField(Type.GetType("System.String"), FieldPositions.PackageIcon.ToString(), MAX_PACKAGE_ICON, MAX_PACKAGE_ICON, i++));
        }

        private byte[] _PackagePrefix = null;
        private byte[] _PackageTitle = null;
        private byte[] _PackageIcon = null;

        /// <summary>
        /// Opens MANPACKS.SMT by its full path.
        /// </summary>
        public PackagesFile(string FileName)
            : base(FileName, PackagesFile.REC_LENGTH, FileMode.Open, FileAccess.Read)
        {
            // Gives the buffers their full lengths so the properties return empty strings instead
            // of failing before the first record is read.
            ZeroRecord();
        }

        /// <summary>
        /// The packages installed under a data root: the upper case prefix gives the title.
        /// </summary>
        public static Hashtable GetPackagesAsHashTable(string RootFolder)
        {
            Hashtable Packages = new Hashtable();
            // The file is opened with FileMode.Open and read access, so a missing
            // {RootFolder}/Programs/MANPACKS.SMT throws rather than being created.
            using (PackagesFile PF = new PackagesFile(Path.Combine(Path.Combine(RootFolder, "Programs"), PACKAGES_FILENAME)))
            {
                // On a fresh instance ReadNextRecord starts at record 1, and it returns false once
                // past RecordCount, so an empty file gives an empty table.
                while (PF.ReadNextRecord())
                {
                    // Keys are upper-cased, so records with prefixes "abc" and "ABC" share one
                    // entry and the later record's title replaces the earlier one.
                    Packages[PF.PackagePrefix.ToUpper()] = PF.PackageTitle;
                }
            }
            return Packages;
        }

        public override object this[uint index]
        {
            get
            {
                // Valid indexes run from 0 to the field count less one; with three fields, 3 and
                // above throw.
                if (index > _Fields.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index", index,
                        string.Format("Indexer must be between 1 and {0}.", _Fields.Count));
                }
                // Index 0 gives the prefix and 1 the title; any other index that passed the range
                // check, which with three fields is 2, gives the icon.
                switch ((FieldPositions)index)
                {
                    case FieldPositions.PackagePrefix:
                        return this.PackagePrefix;
                    case FieldPositions.PackageTitle:
                        return this.PackageTitle;
                    default:
                        return this.PackageIcon;
                }
            }
            set
            {
                throw new NotSupportedException(string.Format("The {0} is read only", PACKAGES_FILENAME));
            }
        }

        public string PackagePrefix
        {
            // NULs become spaces before Trim, so a NUL-padded "AB\0" and a space-padded "AB " both
            // read as "AB".
            get { return ASCIIEncoding.ASCII.GetString(_PackagePrefix).Replace('\0', ' ').Trim(); }
        }

        public string PackageTitle
        {
            get { return ASCIIEncoding.ASCII.GetString(_PackageTitle).Replace('\0', ' ').Trim(); }
        }

        public string PackageIcon
        {
            get { return ASCIIEncoding.ASCII.GetString(_PackageIcon).Replace('\0', ' ').Trim(); }
        }

        protected override void ZeroRecord()
        {
            _PackagePrefix = new byte[MAX_PACKAGE_PREFIX];
            _PackageTitle = new byte[MAX_PACKAGE_TITLE];
            _PackageIcon = new byte[MAX_PACKAGE_ICON];
        }

        protected override void GetRecordImpl()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Reads the fields in file order from the current stream position, which the base
                // class has set to the record's start. The base class only calls this for records
                // within RecordCount, so each read gets its full length.
                _PackagePrefix = _Reader.ReadBytes(MAX_PACKAGE_PREFIX);
                _PackageTitle = _Reader.ReadBytes(MAX_PACKAGE_TITLE);
                _PackageIcon = _Reader.ReadBytes(MAX_PACKAGE_ICON);
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        protected override void SetRecordImpl()
        {
            throw new NotSupportedException(string.Format("The {0} is read only", PACKAGES_FILENAME));
        }
    }
}
