/*
 * Shows a dialog listing the zip archives in one folder that hold a readable TIT record, and
 * returns the full path of the one the user checks and accepts. The constructor scans the folder
 * first. It opens each archive, copies the first entry whose name matches the TIT pattern to a
 * temporary file and reads that file's first record. Archives that fail are skipped, and if none
 * remain, construction throws. The collected records, keyed by full path, then fill one list row
 * each, with rows from another package struck out. Check handling keeps a single row checked and
 * drives the Select button, whose handler checks the package again before setting SelectedZipFile
 * and closing with OK.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

using Calteto.Diagnostics;

using Calteto.EvviRio.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Lets the user select a valid backup zip file from a backup folder.
	/// </summary>
	public class frmSelectBackupFile : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ColumnHeader chTitle;
		private System.Windows.Forms.ColumnHeader chYearMonth;
        private System.Windows.Forms.ColumnHeader chBackupDateTime;
        private System.Windows.Forms.ColumnHeader chComment;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblSelectBackupLocation;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.ListView lvValidBackupDetails;
        private System.Windows.Forms.ColumnHeader chBooksSuffix;
        private System.Windows.Forms.ColumnHeader chPackage;


        DirectoryInfo _BackupLocation = null;
        FileInfo[] _ZipFiles = null;
        /// <summary>
        /// Maps each accepted archive's full path to its TIT record; the table is only created when
        /// the folder holds at least one zip file, and its entries become the list rows and their
        /// Tag values.
        /// </summary>
        Hashtable _ValidZipFiles = null;
        /// <summary>
        /// Stays empty until Select succeeds, so a cancelled dialog returns an empty string from
        /// SelectedZipFile.
        /// </summary>
        string _SelectedZipFile = string.Empty;
        /// <summary>
        /// An empty suffix accepts every valid archive; otherwise only archives whose TIT entry
        /// name ends in this suffix are kept.
        /// </summary>
        private readonly string _BooksSuffix;
        /// <summary>
        /// Compared case-insensitively with the first three characters of each archive's file name;
        /// an empty value turns that check off.
        /// </summary>
        private readonly string _PackagePrefix;

        #region Public members

        public string SelectedZipFile { get{ return _SelectedZipFile;}}
        #endregion

        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        #region Construction, Destruction, Initialization
        /// <summary>
        /// Scanning comes before InitializeComponent, so a folder with no usable backups throws
        /// CaltetoNoBackupFilesException before any control exists, and the exception reaches the
        /// caller. PopulateListView must follow InitializeComponent because it fills the list view
        /// created there.
        /// </summary>
        public frmSelectBackupFile(string BackupLocation, string PackagePrefix, string BooksSuffix)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
                _BooksSuffix = BooksSuffix;
                _PackagePrefix = PackagePrefix;
                _BackupLocation = new DirectoryInfo(BackupLocation);

                CollectZipFiles();

                InitializeComponent();

                PopulateListView();
                lblSelectBackupLocation.Text = BackupLocation;
            }
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

        /// <summary>
        /// Passing an empty suffix and prefix lists every valid archive and strikes none out.
        /// </summary>
        public frmSelectBackupFile(string BackupLocation) : this(BackupLocation, string.Empty, string.Empty)
        {
        }



        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				// Guarded because the table is only created when the folder held at least one zip
				// file.
				if(_ValidZipFiles != null)
                {
                    _ValidZipFiles.Clear();
                    _ValidZipFiles = null;
                }

                _ZipFiles = null;
                _BackupLocation = null;
            }
			base.Dispose( disposing );
		}
        #endregion


		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSelectBackupFile));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lvValidBackupDetails = new System.Windows.Forms.ListView();
			this.chBooksSuffix = new System.Windows.Forms.ColumnHeader();
			this.chTitle = new System.Windows.Forms.ColumnHeader();
			this.chYearMonth = new System.Windows.Forms.ColumnHeader();
			this.chBackupDateTime = new System.Windows.Forms.ColumnHeader();
			this.chComment = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.lblSelectBackupLocation = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.chPackage = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.LightGoldenrodYellow;
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(640, 56);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// lvValidBackupDetails
			// 
			this.lvValidBackupDetails.CheckBoxes = true;
			this.lvValidBackupDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									this.chBooksSuffix,
																									this.chTitle,
																									this.chYearMonth,
																									this.chBackupDateTime,
																									this.chComment,
																									this.chPackage});
			this.lvValidBackupDetails.Dock = System.Windows.Forms.DockStyle.Top;
			this.lvValidBackupDetails.FullRowSelect = true;
			this.lvValidBackupDetails.GridLines = true;
			this.lvValidBackupDetails.Location = new System.Drawing.Point(0, 56);
			this.lvValidBackupDetails.MultiSelect = false;
			this.lvValidBackupDetails.Name = "lvValidBackupDetails";
			this.lvValidBackupDetails.Size = new System.Drawing.Size(640, 184);
			this.lvValidBackupDetails.TabIndex = 1;
			this.lvValidBackupDetails.View = System.Windows.Forms.View.Details;
			this.lvValidBackupDetails.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemChecked);
			// 
			// chBooksSuffix
			// 
			this.chBooksSuffix.Text = "";
			this.chBooksSuffix.Width = 51;
			// 
			// chTitle
			// 
			this.chTitle.Text = "Books Title";
			this.chTitle.Width = 148;
			// 
			// chYearMonth
			// 
			this.chYearMonth.Text = "Month/Year";
			this.chYearMonth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chYearMonth.Width = 70;
			// 
			// chBackupDateTime
			// 
			this.chBackupDateTime.Text = "Backup Date";
			this.chBackupDateTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chBackupDateTime.Width = 100;
			// 
			// chComment
			// 
			this.chComment.Text = "Comment";
			this.chComment.Width = 180;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Window;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.label1.Location = new System.Drawing.Point(64, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(252, 22);
			this.label1.TabIndex = 4;
			this.label1.Text = "Valid backup files contained in :-";
			this.label1.UseMnemonic = false;
			// 
			// lblSelectBackupLocation
			// 
			this.lblSelectBackupLocation.AutoSize = true;
			this.lblSelectBackupLocation.BackColor = System.Drawing.SystemColors.Window;
			this.lblSelectBackupLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSelectBackupLocation.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.lblSelectBackupLocation.Location = new System.Drawing.Point(64, 26);
			this.lblSelectBackupLocation.Name = "lblSelectBackupLocation";
			this.lblSelectBackupLocation.Size = new System.Drawing.Size(24, 20);
			this.lblSelectBackupLocation.TabIndex = 5;
			this.lblSelectBackupLocation.Text = "***";
			this.lblSelectBackupLocation.UseMnemonic = false;
			// 
			// cmdOK
			// 
			this.cmdOK.Enabled = false;
			this.cmdOK.Location = new System.Drawing.Point(0, 248);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(64, 24);
			this.cmdOK.TabIndex = 6;
			this.cmdOK.Text = "Select";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(568, 248);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(64, 24);
			this.cmdCancel.TabIndex = 7;
			this.cmdCancel.Text = "Cancel";
			// 
			// chPackage
			// 
			this.chPackage.Text = "Package";
			this.chPackage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chPackage.Width = 57;
			// 
			// frmSelectBackupFile
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 273);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.lblSelectBackupLocation);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lvValidBackupDetails);
			this.Controls.Add(this.pictureBox1);
			this.Name = "frmSelectBackupFile";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Backup File";
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// WinForms raises ItemCheck before the check state changes, so Items[e.Index].Checked
        /// still holds the old state here. Other checked rows are unchecked first, and each of
        /// those raises this handler again; then the clicked row is selected.
        /// </summary>
        private void OnItemChecked(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Make sure that no more than one item 
                // can be check.
                cmdOK.Enabled = false;
                foreach (ListViewItem item in lvValidBackupDetails.CheckedItems)
                {
                    if (item != lvValidBackupDetails.Items[e.Index] ) // is check item
                    {   
                        item.Selected = false;
                        item.Checked = false;
                    }
                }
                lvValidBackupDetails.Items[e.Index].Selected = true;
                bool oKStatus = false;
                // An old state of unchecked means the row is about to become checked, which alone
                // enables Select; a row being unchecked leaves Select enabled only while some
                // other row is still checked.
                if(!lvValidBackupDetails.Items[e.Index].Checked) oKStatus = true;
                else
                {
                    foreach( ListViewItem item in lvValidBackupDetails.CheckedItems)
                    {
                        if( item.Checked && item != lvValidBackupDetails.Items[e.Index] )
                        {
                            oKStatus = true;
                            break;
                        }
                    }
                }
                cmdOK.Enabled = oKStatus;
            }
            catch (Exception ex)
            {
                CaltetoDiag.ProcessTopLevelError(ex);
            }
        }

        #region Excpetion classes

        /// <summary>
        /// Raised by CollectZipFiles when no archive survives validation and the suffix filter; the
        /// message fills the folder path into a resource format string and is shown with a warning
        /// icon.
        /// </summary>
        internal class CaltetoNoBackupFilesException : EvviRioExceptionBase
        {
            private static readonly string ERROR_TEXT = ResourcesStrings.GetString("CaltetoNoBackupFilesException_ERROR_TEXT");

            internal CaltetoNoBackupFilesException(string BackupFolder) :
                base(string.Format(ERROR_TEXT, BackupFolder))
            {
                this.BackupFolder = new DirectoryInfo( BackupFolder );
            }

            public readonly DirectoryInfo BackupFolder;
            public override MessageBoxIcon Severity
            {
                get{return MessageBoxIcon.Warning;}
            }

            public override string Title
            {
                get { return ResourcesStrings.GetString("CaltetoNoBackupFilesException_ERROR_TITLE"); }
            }
        }
        #endregion

        /// <summary>
        /// Searches only the top level of the folder. Each archive passing IsZipFileValid is kept
        /// when the suffix filter is empty or equals the record's suffix; with suffix md2, an
        /// archive whose TIT entry is UXBdtit.mi2 is dropped.
        /// </summary>
        private void CollectZipFiles()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                _ZipFiles = _BackupLocation.GetFiles("*.zip");
                
                if (_ZipFiles.Length > 0)
                {
                    _ValidZipFiles = new Hashtable( _ZipFiles.Length );

                    CaltetoTIT.TITFileRecord Rec;
                    foreach (FileInfo BackupFile in _ZipFiles)
                    {
                        if (IsZipFileValid(BackupFile, out Rec))
                        {
                            if( _BooksSuffix == string.Empty || Rec.BooksSuffix == _BooksSuffix)
                            _ValidZipFiles.Add(BackupFile.FullName, Rec); 
                        }
                    }
                }
                // A null table means GetFiles found no zip files at all; a zero count means none
                // passed validation and the filter.
                if (_ValidZipFiles == null || _ValidZipFiles.Count == 0)
                {
                    throw new CaltetoNoBackupFilesException(_BackupLocation.FullName);
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        /// <summary>
        /// Returns true with a filled Rec only when an entry matching the TIT pattern is found and
        /// its first record is read. Any exception, such as from an unreadable archive, is traced
        /// and yields false, so the caller just skips that file.
        /// </summary>
        private bool IsZipFileValid(FileInfo ZipFileToCheck, out CaltetoTIT.TITFileRecord Rec)
        {
            CaltetoDiag.ProgTraceEnter();

            bool rVal = false;

            CaltetoTIT TIT = null;
            ZipFile CaltetoZipFile = null;

            // temp file details;
            string tmpFileName = null;

            Rec = null;
            try
            {
                CaltetoZipFile = new ZipFile(ZipFileToCheck.FullName);
                // Regex used to find tit files such as UXBdtit.md2, UXBdtit.mi2 & UXBdtit.mx2
                Regex rxTitFile = new Regex(@"\w\w\wdtit.\w\w\w",RegexOptions.IgnoreCase);
                foreach (ZipEntry titEntry in CaltetoZipFile )
                {
                    if (rxTitFile.IsMatch(titEntry.Name))
                    {
                        // First need to write extracted entry to a temporary file
                        // so I can open it as a RandomAccessFileBase.
                        tmpFileName = Calteto.Diagnostics.WinAPI.GetTempFileName();

                        BinaryWriter outWtr = null;
                        BinaryReader zipRdr = null;
                        try
                        {
                            // FileMode.Truncate throws if the file is missing, so this relies on
                            // GetTempFileName having already created the temporary file.
                            outWtr = new BinaryWriter(File.Open(tmpFileName, FileMode.Truncate,
                                FileAccess.ReadWrite));
                            zipRdr = new BinaryReader(CaltetoZipFile.GetInputStream(titEntry));
                            byte[] buff = new byte[1000];
                            int btsRead = 0;
                            // Copies the entry in 1000-byte chunks until Read returns 0 at the end
                            // of the entry stream.
                            while ((btsRead = zipRdr.Read(buff, 0, buff.Length)) > 0)
                            {
                                outWtr.Write(buff, 0, btsRead);
                            }

                            // now write TIT record to Rec if successfully load CaltetoTIT from stream
                            TIT = new CaltetoTIT(outWtr.BaseStream);
                            try
                            {
                                // The row shown for the archive comes from record 1 alone.
                                TIT.RecordPosition = 1;
                                TIT.ReadCurrentRecord();

                                Rec = TIT.CurrentRecordStruct;
                                // The comment is the archive-level zip comment, not a value read
                                // from the TIT file.
                                Rec.Comment = CaltetoZipFile.ZipFileComment;
                                // The suffix is the last three characters of the entry name, so
                                // UXBdtit.md2 gives md2; CollectZipFiles filters on it.
                                Rec.BooksSuffix = titEntry.Name.Substring(titEntry.Name.Length - 3);
                                rVal = true;
                            }
                            finally
                            {
                                TIT.Dispose();
                                TIT = null;
                            }
                            // Stops at the first matching entry, so later TIT entries in the same
                            // archive are never read.
                            break;
                        }
                        finally
                        {
                            #region final cleanup section for IsZipFileValid

                            // Both streams are closed before the delete so the temporary file is
                            // no longer held open; a failed delete leaves the file behind without
                            // changing the result.
                            if (outWtr != null)
                            {
                                outWtr.Close();
                                outWtr = null;
                            }
                            if (zipRdr != null)
                            {
                                zipRdr.Close();
                                zipRdr = null;
                            }
                            if (File.Exists(tmpFileName))
                            {
                                try
                                {
                                    File.Delete(tmpFileName);
                                }
                                catch (Exception)
                                {
                                    // failure to remove the temporary file is ignored.
                                }
                            }

                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CaltetoDiag.TraceError(ex);
            }
            finally
            {
                // The archive is closed on every path, including after a traced exception, so it
                // is not left open while the next one is checked.
                if (CaltetoZipFile != null)
                {
                    CaltetoZipFile.Close();
                    CaltetoZipFile = null;
                }
            }
            
            CaltetoDiag.ProgTraceLeave();
            return rVal;
        }

        /// <summary>
        /// Adds one row per table entry in the Hashtable's enumeration order, which is not sorted.
        /// Sub-items are created up front for every column so that indexes 0 to 5 exist before they
        /// are set.
        /// </summary>
        private void PopulateListView()
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                IDictionaryEnumerator itor = _ValidZipFiles.GetEnumerator();

                while (itor.MoveNext())
                {
                    CaltetoTIT.TITFileRecord Rec = (CaltetoTIT.TITFileRecord)itor.Value;

                    ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[lvValidBackupDetails.Columns.Count];
                    for (int I = 0; I < subItems.Length; I++)
                    {
                        subItems[I] = new ListViewItem.ListViewSubItem();
                    }

                    // DirectoryInfo.Name of a file path yields the file name, so the package
                    // column holds its first three characters; ABC_backup.zip gives ABC.
                    string packagePrefix = new DirectoryInfo((string)itor.Key).Name.Substring(0, 3);

                    ListViewItem item = new ListViewItem(subItems, 0);
                    item.SubItems[0].Text = Rec.BooksSuffix;
                    item.SubItems[1].Text = Rec.BooksTitle;
                    // Month and year are joined without padding, so month 3 shows as 3, a slash
                    // and the year.
                    item.SubItems[2].Text = Rec.BooksMonth.ToString() + "/" + Rec.BooksYear.ToString();
                    item.SubItems[3].Text = Rec.BackupDateTimeString();
                    item.SubItems[4].Text = Rec.Comment;
                    item.SubItems[5].Text = packagePrefix;
                    // The full path kept in Tag is what OnOKClick returns through SelectedZipFile.
                    item.Tag = itor.Key;

                    // Rows from another package stay checkable but are struck through and grayed;
                    // OnOKClick refuses them.
                    if(_PackagePrefix != string.Empty && string.Compare(packagePrefix, _PackagePrefix, true) != 0)
                    {
                        item.Font = new Font(item.Font, FontStyle.Strikeout);
                        item.ForeColor = SystemColors.GrayText;
                    }
                    lvValidBackupDetails.Items.Add(item);
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        /// <summary>
        /// Nothing happens when no row is checked. On a package mismatch, the
        /// CaltetoPackageMismatchException is handed to ProcessTopLevelError, which leaves the
        /// dialog open and SelectedZipFile unchanged. Otherwise the checked row's path is stored
        /// and the dialog closes with OK.
        /// </summary>
        private void OnOKClick(object sender, System.EventArgs e)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                if (lvValidBackupDetails.CheckedItems.Count > 0)
                {
                    if(_PackagePrefix != string.Empty && string.Compare( lvValidBackupDetails.CheckedItems[0].SubItems[5].Text, _PackagePrefix, true) != 0)
                    {
                       throw new CaltetoPackageMismatchException((string)lvValidBackupDetails.CheckedItems[0].Tag, _PackagePrefix, lvValidBackupDetails.CheckedItems[0].SubItems[5].Text);
                    }
                    _SelectedZipFile = (string)lvValidBackupDetails.CheckedItems[0].Tag;
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            catch(Exception ex )
            {
                CaltetoDiag.ProcessTopLevelError( ex );
            }
            CaltetoDiag.ProgTraceLeave();
        }
	}
}
