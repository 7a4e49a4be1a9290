/*
 * Unpacks a zip archive of books into a private temporary folder, then installs each requested
 * book from there into the books folder and writes its record in the ManBooks file. ThreadProc
 * runs the two steps in order: UnZipFiles fills the temporary folder, and CopyFilesToPortfolio
 * reads from it, so the order cannot be swapped. Progress bars and labels are changed only through
 * OnDialogThread. A failure while extracting aborts the whole run, while a failure on one book is
 * counted, reported, and skipped. The temporary folder lives from construction until Dispose.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Calteto.Diagnostics;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Admin
{
    public class frmAddNewBooksProgress : frmBackupRestoreProgressBase
    {
        #region Private Fields

        private readonly string _ZipFileName;
        /// <summary>
        /// Incremented once for each book whose copy or record write throws; extraction errors
        /// never reach it.
        /// </summary>
        private int _FailedCount = 0;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Created in the constructor, filled by UnZipFiles, read by CopyFilesToPortfolio and
        /// deleted with its contents in Dispose.
        /// </summary>
        private DirectoryInfo _Temp = null;
        #endregion

        #region Constructors & Destructor

        public frmAddNewBooksProgress(Hashtable BooksToProcess,
                                      string BooksFolder, 
                                      string DataFolderTitle,
                                      string ZipFileName) 
            : base(BooksToProcess, BooksFolder, DataFolderTitle)
        {
            _ZipFileName = ZipFileName;
            // A GUID name keeps each run's extraction apart from other runs and other temp files.
            _Temp = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            _Temp.Create();

            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null) 
                    components.Dispose();
                // A failed delete is only traced, so Dispose never throws because of the temp
                // folder. Setting the field to null makes a second Dispose skip this block.
                if (_Temp != null &&
                    _Temp.Exists)
                {
                    try
                    {
                        _Temp.Delete(true);
                    }
                    catch (Exception e)
                    {
                        CaltetoDiag.TraceWarning(string.Format("Could not remove temp folder {0}, reason {1}", _Temp.FullName, e.Message));
                    }
                    _Temp = null;
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmAddNewBooksProgress));
            this.SuspendLayout();
            // 
            // picCopy
            // 
            this.picCopy.Name = "picCopy";
            // 
            // pbBooksProgress
            // 
            this.pbBooksProgress.Name = "pbBooksProgress";
            // 
            // lblBooksProgress
            // 
            this.lblBooksProgress.Name = "lblBooksProgress";
            // 
            // lblFilesProgress
            // 
            this.lblFilesProgress.Name = "lblFilesProgress";
            // 
            // pbFileProgress
            // 
            this.pbFileProgress.Name = "pbFileProgress";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // cmdAbort
            // 
            this.cmdAbort.Location = new System.Drawing.Point(346, 155);
            this.cmdAbort.Name = "cmdAbort";
            // 
            // frmAddNewBooksProgress
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(402, 170);
            this.Name = "frmAddNewBooksProgress";
            this.Text = "Add New Books Progress";
            this.ResumeLayout(false);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Number of books that could not be added; it stays zero when the whole run aborts during
        /// extraction.
        /// </summary>
        public int FailedCount
        {
            get { return _FailedCount; }
        }
        #endregion

        #region Private Methods

        private string GetTempEntryPath(string entryName)
        {
            // The root gets a trailing separator so that a sibling folder whose name merely starts
            // with the same text cannot pass the prefix check. For example, with root "C:\T\abc\",
            // the entry "..\x" resolves to "C:\T\x". That path does not start with the root, so an
            // IOException is thrown. It propagates out of UnZipFiles and aborts the run.
            string root = Path.GetFullPath(_Temp.FullName);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException(string.Format("Archive entry {0} lies outside the extraction folder", entryName));
            return target;
        }

        private void UnZipFiles()
        {
            CaltetoDiag.ProgTraceEnter();
            ZipFile zf = null;

            try
            {

                // The maximum equals the number of books; CopyFilesToPortfolio adds one tick per
                // book.
                OnDialogThread(delegate { pbBooksProgress.Maximum = _BooksToProcess.Count; });
                OnDialogThread(delegate { pbBooksProgress.Value = PROGRESS_START; });
                zf = new ZipFile(_ZipFileName);
                OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
                OnDialogThread(delegate { pbFileProgress.Maximum = zf.Size; }); // may not be accurate, but its the best we have
                // Every entry is written into the temp folder under its own name before any book
                // is processed.
                foreach (ZipEntry ze in zf)
                {
                    FileStream fs = null;
                    Stream zis = null;

                    // One tick per entry, which matches the maximum set from zf.Size.
                    OnDialogThread(delegate { pbFileProgress.Value += 1; });
                    OnDialogThread(delegate { lblFilesProgress.Text = ze.Name; });

                    try
                    {
                        // Copies in 1024-byte chunks until Read returns 0 at the end of the entry.
                        byte[] buf = new byte[1024];
                        zis = zf.GetInputStream(ze);
                        fs = new FileStream(GetTempEntryPath(ze.Name), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                        int len;
                        while ((len = zis.Read(buf, 0, 1024)) > 0)
                        {
                            fs.Write(buf, 0, len);
                        }
                    }
                    finally
                    {
                        // Both streams are closed even if this entry fails. The exception still
                        // propagates and ends the loop, so later entries are not extracted.
                        if (zis != null)
                        {
                            zis.Close();
                            zis = null;
                        }
                        if (fs != null)
                        {
                            fs.Close();
                            fs = null;
                        }
                    }
                }
            }
            finally
            {
                // The archive is closed on success and on failure.
                if (zf != null)
                    zf.Close();
                CaltetoDiag.ProgTraceLeave();
            }
        }

        private void CopyFilesToPortfolio()
        {
            CaltetoDiag.ProgTraceEnter();

            try
            {
                // Hashtable enumeration has no defined order, so books are not processed in key
                // order.
                IDictionaryEnumerator di = _BooksToProcess.GetEnumerator();
                using (ManBooks mb = new ManBooks(_BooksFolder.FullName))
                {
                    while (di.MoveNext())
                    {
                        BooksToAdd bta = (BooksToAdd)di.Value;

                        try
                        {
                            // The table key is decoded by Base36.FromBase36 and used as the record
                            // number in ManBooks.
                            uint recordNumber = ((uint)Base36.FromBase36((string)di.Key));
                            if (mb.RecordCount < recordNumber)
                            {
                                // Increase the file size on disk to accommodate
                                // this record number
                                mb.SetNumberOfRecords(recordNumber);
                            }

                            // One tick per book, counting towards the maximum set in UnZipFiles.
                            OnDialogThread(delegate { pbBooksProgress.Value += 1; });
                            OnDialogThread(delegate { lblBooksProgress.Text = string.Format("{0} {1}", di.Key, bta.ShortTitle); });
                            // First copy the files to the install directoy.

                            FileInfo[] files = GetFiles(_Temp, BOOKS_MASK + (string)di.Key);
                            OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
                            OnDialogThread(delegate { pbFileProgress.Maximum = files.Length; });
                            foreach (FileInfo fi in files)
                            {
                                OnDialogThread(delegate { pbFileProgress.Value += 1; });
                                OnDialogThread(delegate { lblFilesProgress.Text = fi.Name; });
                                // Existing files of the same name in the books folder are
                                // overwritten.
                                fi.CopyTo(Path.Combine(_BooksFolder.FullName, fi.Name), true);
                            }
                            // The record is positioned and written only after every file has been
                            // copied, so a failed copy leaves the record unwritten.
                            mb.RecordPosition = recordNumber;

                            mb.PackagePrefix = (string)di.Key;
                            mb.BooksShortTitle = bta.ShortTitle;
                            mb.Ignore = 'N';
                            mb.Manger = string.Empty;
                            mb.MenuRefresh = 0;
                            mb.Office = string.Empty;
                            mb.Owner = string.Empty;
                            mb.RefreshVersion = 0;
                            mb.PackagePrefix = bta.PackagePrefix;
                            mb.WriteRecord();
                        }
                        catch (Exception ex)
                        {
                            // Catching here confines the failure to this book: it is counted,
                            // traced and shown to the user, and the loop continues with the next
                            // book.
                            _FailedCount++;
                            CaltetoDiag.TraceError(ex);
                            ShowMessage(this, string.Format("Could not add Books for {0} - {1} Package {2}, Reason:-\n{3}", bta.BooksSuffix, bta.ShortTitle, bta.PackagePrefix, ex.Message),
                                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Extraction must finish before copying because CopyFilesToPortfolio reads from the temp
        /// folder. Any exception from either step ends up here and sets the result to Abort;
        /// per-book errors are caught earlier and still leave the result OK.
        /// </summary>
        protected override void ThreadProc()
        {
            CaltetoDiag.ProgTraceEnter();

            try
            {
                UnZipFiles();
                CopyFilesToPortfolio();
                OnDialogThread(delegate { DialogResult = DialogResult.OK; });
            }
            catch (Exception e)
            {
                ReportError(e);
                OnDialogThread(delegate { DialogResult = DialogResult.Abort; });
            }
            // Runs on both paths, but closes the form only when it is shown modally.
            OnDialogThread(delegate { if (Modal) Close(); });
            CaltetoDiag.ProgTraceLeave();
        }
        #endregion
    }
}
