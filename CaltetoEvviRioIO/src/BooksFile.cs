using System;
using System.IO;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// The manbooks.smt file opened by its full path: a ManBooks that also
    /// remembers which file it was opened from.
    /// </summary>
    public class BooksFile : ManBooks
    {
        private readonly string _BooksFileName;

        /// <summary>
        /// Opens the manbooks.smt file given by its full path.
        /// </summary>
        /// <param name="FileName">Full path of the manbooks.smt file</param>
        public BooksFile(string FileName)
            : base(Path.GetDirectoryName(FileName))
        {
            _BooksFileName = FileName;
        }

        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        public string FileName
        {
            get
            {
                return _BooksFileName;
            }
        }
    }
}
