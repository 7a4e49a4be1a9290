using System;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// One books of a portfolio as the backup, restore and copy dialogs handle it:
    /// its manbooks.smt record, where it came from, and the package it belongs to.
    /// </summary>
    public class BooksFileRecord
    {
        private readonly string _BooksShortTitle;
        private readonly string _PackagePrefix;
        private readonly string _BooksSuffix;
        private string _PackageTitle = string.Empty;
        private string _Comment = string.Empty;

        public BooksFileRecord(string BooksShortTitle, string PackagePrefix, string Office, string Owner,
            string Manger, char Ignore, int RefreshVersion, byte MenuRefresh, string FileName,
            long RecordPosition, string BooksSuffix)
        {
            _BooksShortTitle = BooksShortTitle;
            _PackagePrefix = PackagePrefix;
            _BooksSuffix = BooksSuffix;
        }

        public BooksFileRecord(string BooksShortTitle, string PackagePrefix, string Office, string Owner,
            string Manger, char Ignore, int RefreshVersion, byte MenuRefresh, string FileName,
            long RecordPosition, string BooksSuffix, string Comment)
            : this(BooksShortTitle, PackagePrefix, Office, Owner, Manger, Ignore, RefreshVersion,
                MenuRefresh, FileName, RecordPosition, BooksSuffix)
        {
            _Comment = Comment;
        }

        public string BooksShortTitle
        {
            get { return _BooksShortTitle; }
        }

        public string PackagePrefix
        {
            get { return _PackagePrefix; }
        }

        public string BooksSuffix
        {
            get { return _BooksSuffix; }
        }

        public string PackageTitle
        {
            get { return _PackageTitle; }
            set { _PackageTitle = value; }
        }

        /// <summary>
        /// The comment written into the books' backup zip.
        /// </summary>
        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }
    }
}
