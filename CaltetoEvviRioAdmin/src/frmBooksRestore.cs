/*
 * Restores a backup zip of a set of books, either over the one set checked in the list or into a
 * newly chosen folder. The Overwrite and New Portfolio buttons both call Restore, which first
 * calls SelectLocation. SelectLocation has the user pick a folder and then a zip file, and when a
 * set is checked it validates the zip's dtit file through ProcessTITFile and CompareTITFiles.
 * Restore then runs frmBooksRestoreProgress on the zip held in _RestoreFile. That zip stays open
 * between calls and is closed when it is replaced or when the form is disposed. The ItemCheck
 * override keeps at most one set checked and keeps the two buttons mutually exclusive.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Text.RegularExpressions;
using System.IO;
using Calteto.EvviRio.IO;

using Calteto;
using Calteto.Diagnostics;

using ICSharpCode.SharpZipLib.Zip;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Interface to restore the a previous backup of a set of EvviRioager books
	/// (either an existing set or a new folder)
	/// </summary>
	public class frmBooksRestore: frmBackupRestoreBase
	{
		/// <summary>
		/// Used as the window caption and as the caption of every prompt in this form.
		/// </summary>
		public static readonly string Operation = "Restore";

		/// <summary>
		/// Exception class for selected restore source file having different month/titles to the current myindex setting
		/// </summary>
		public class CaltetoRestoreTitFileTitleMonthException: EvviRioExceptionBase
		{
			/// <summary>
			/// Formatted with six arguments: the restore title, month name and year, then the
			/// current title, month name and year.
			/// </summary>
			private static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoRestoreTitFileTitleMonthException_ERROR_TEXT");

			/// <summary>
			/// Initiate an CaltetoRestoreTitFileTitleMonthException exception
			/// </summary>
			/// <param name="RestoreTitTitle"></param>
			/// <param name="RestoreTitMonth"></param>
			/// <param name="RestoreTitYear"></param>
			/// <param name="CurrentTitTitle"></param>
			/// <param name="CurrentTitMonth"></param>
			/// <param name="CurrentTitYear"></param>
			internal CaltetoRestoreTitFileTitleMonthException(string RestoreTitTitle
				, ushort RestoreTitMonth, ushort RestoreTitYear
				, string CurrentTitTitle, ushort CurrentTitMonth, ushort CurrentTitYear
				): base(string.Format(MESSAGE
				, RestoreTitTitle, ToMonthText(RestoreTitMonth), RestoreTitYear
				, CurrentTitTitle, ToMonthText(CurrentTitMonth), CurrentTitYear))
			{
				// The raw values are kept so a handler can inspect them, since the message only
				// carries the formatted text.
				this.CurrentTitTitle = CurrentTitTitle;
				this.CurrentTitMonth = CurrentTitMonth;
				this.CurrentTitYear = CurrentTitYear;
				this.RestoreTitYear = RestoreTitYear;
				this.RestoreTitMonth = RestoreTitMonth;
				this.RestoreTitTitle = RestoreTitTitle;
			}

			/// <summary>
			/// Turns a month number into its name in the current culture, so 3 gives "March" under
			/// an English culture. Any value outside 1 to 12, such as 0, is returned as digits,
			/// because the DateTime constructor would throw for it.
			/// </summary>
			private static string ToMonthText(ushort Month)
			{
				string Result = Month.ToString();
				if (Month > 0 && Month < 13)
				{
					Result = new System.DateTime(1, Month, 1).ToString("MMMM");
				}
				return Result;
			}

			/// <summary>
			/// Uses the same caption as the invalid-file warning that Restore shows.
			/// </summary>
			public override string Title
			{
				get {return ResourcesStrings.GetString("SELECTED_RESTORE_FILE_NOT_VALID_CAPTION");}
			}

			public readonly string CurrentTitTitle;
			public readonly ushort CurrentTitMonth;
			public readonly ushort CurrentTitYear;
			public readonly string RestoreTitTitle;
			public readonly ushort RestoreTitMonth;
			public readonly ushort RestoreTitYear;
		}

		/// <summary>
		/// Create a frmBooksRestore interface to manage the restore operation
		/// for a name ADM folder
		/// </summary>
		/// <param name="RootDataSpec"></param>
		public frmBooksRestore(DirectoryInfo RootDataSpec)
			: this(new BooksFileRecord[] {}, new DirectoryInfo(RootDataSpec.FullName)
			, "New Books", RootDataSpec, string.Empty)
		{
		}

		/// <summary>
		/// Create a frmBooksRestore interface,t o manage the restore operation
		/// for the specified set of books, as folder BooksFolder
		/// </summary>
		/// <param name="DataFolderTitle">Display name of selected books for lblDataFolder</param>
		/// <param name="RootDataSpec">Path to root portfolio (where manbooks.lkp/smt lives)</param>
		/// <param name="BooksFolder">Folder containing the set of books</param>	
		/// <param name="DefaultBooks">List of valid books for new ADM folder</param>
		/// <param name="Books">list of Books</param>
		public frmBooksRestore(BooksFileRecord[] Books, DirectoryInfo BooksFolder
			, string DataFolderTitle, DirectoryInfo RootDataSpec, string DefaultBooks)
			: base(Books, BooksFolder, DataFolderTitle, RootDataSpec, DefaultBooks)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				InitializeComponent();
				this.Text = Operation;
				lblSelectedLocation.Text = string.Empty;
				// Only one of the two buttons is usable at a time: Overwrite needs a checked set,
				// while New Portfolio applies when none is checked.
				cmdNewRestore.Enabled = !cmdOK.Enabled;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Only builds the controls and sets no books or folders; being private, no other class can
		/// create the form this way.
		/// </summary>
		private frmBooksRestore()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Did a restore to the set of books actually occur
		/// </summary>
		public bool RestoredOccured
		{
			get {return _RestoreOccured;}
		}

		private System.Windows.Forms.Button cmdNewRestore;
		/// <summary>
		/// Set only after the progress dialog returns OK.
		/// </summary>
		private bool _RestoreOccured = false;
		/// <summary>
		/// The zip chosen by SelectLocation, kept open so Restore can hand it to the progress form.
		/// It is closed when a new zip replaces it or when the form is disposed.
		/// </summary>
		private ZipFile _RestoreFile = null;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set while the check handler is unchecking other items, because each of those changes
		/// raises ItemCheck again.
		/// </summary>
		private bool InProc = false;

		protected override string Action {get {return "Restore";}}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				// Close the RestoreFile object if its open

				if (_RestoreFile != null)
				{
					// Releases the handle on the backup zip file.
					_RestoreFile.Close();
					_RestoreFile = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBooksRestore));
			this.cmdNewRestore = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Name = "panel1";
			// 
			// lblDataFolderTitle
			// 
			this.lblDataFolderTitle.Name = "lblDataFolderTitle";
			// 
			// cmdCancel
			// 
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Text = "&Cancel";
			// 
			// lblActionDescription
			// 
			this.lblActionDescription.Name = "lblActionDescription";
			this.lblActionDescription.Text = "Restore Process for :-";
			// 
			// picAction
			// 
			this.picAction.Image = ((System.Drawing.Bitmap)(resources.GetObject("picAction.Image")));
			this.picAction.Name = "picAction";
			this.picAction.Size = new System.Drawing.Size(43, 42);
			// 
			// cmdOK
			// 
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Text = "&Overwrite";
			this.FormToolTip.SetToolTip(this.cmdOK, "Restore over the selected, existing set of books");
			this.cmdOK.Click += new System.EventHandler(this.OnOverWriteClick);
			// 
			// lblSelectedLocation
			// 
			this.lblSelectedLocation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSelectedLocation.Name = "lblSelectedLocation";
			this.lblSelectedLocation.Text = "None Selected";
			// 
			// lvBooks
			// 
			this.lvBooks.HideSelection = false;
			this.lvBooks.MultiSelect = false;
			this.lvBooks.Name = "lvBooks";
			this.FormToolTip.SetToolTip(this.lvBooks, "Select the set of books you wish to restore");
			// 
			// label1
			// 
			this.label1.Name = "label1";
			this.label1.Text = "From";
			// 
			// IL
			// 
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			// 
			// cmdNewRestore
			// 
			this.cmdNewRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdNewRestore.Location = new System.Drawing.Point(72, 248);
			this.cmdNewRestore.Name = "cmdNewRestore";
			this.cmdNewRestore.Size = new System.Drawing.Size(88, 24);
			this.cmdNewRestore.TabIndex = 4;
			this.cmdNewRestore.Text = "&New Portfolio";
			this.FormToolTip.SetToolTip(this.cmdNewRestore, "Restore to a new location");
			this.cmdNewRestore.Click += new System.EventHandler(this.OnRestoreNew);
			// 
			// frmBooksRestore
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 273);
			this.Controls.Add(this.cmdNewRestore);
			this.KeyPreview = true;
			this.Name = "frmBooksRestore";
			this.Text = "Restore Books";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyDown);
			this.Load += new System.EventHandler(this.frmBooksRestore_Load);
			this.Controls.SetChildIndex(this.cmdNewRestore, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.cmdOK, 0);
			this.Controls.SetChildIndex(this.cmdCancel, 0);
			this.Controls.SetChildIndex(this.lvBooks, 0);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		protected override string OperationText { get {return "Restored";}}

		/// <summary>
		/// Override ItemCheck to only allow only one item to be ckecked
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnBooksUpdateItemCheck(object sender, ItemCheckEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Only the outermost call clears the other checks. Nested calls, raised by setting
				// LI.Checked below, skip the loop, which prevents recursion.
				if (!InProc)
				{
				    InProc=true;

					// Clear any checked items and change their fore colour to gray

				    foreach (ListViewItem LI in lvBooks.CheckedItems)
				    {
					    LI.Selected=false;
					    LI.Checked=false;
					    // Grey marks a set that was unchecked by this rule rather than by the
					    // user.
					    LI.ForeColor=System.Drawing.SystemColors.GrayText;
				    }
				    InProc=false;
				}

				// Restore the fore colour to black for anything unchecked

				SetItemFocus(e.Index);

				base.OnBooksUpdateItemCheck(sender, e);

				// Only allow the OK button to be enabled if an item is currently being checked

				if (e.NewValue == CheckState.Checked)
				{
					cmdOK.Enabled = true;
				}
				else
				{
					// ItemCheck fires before the state changes, so CheckedItems still counts the
					// item being unchecked. With one checked item, 1 - 1 = 0, which disables OK.
					cmdOK.Enabled = ((lvBooks.CheckedItems.Count-1) > 0);
				}
				// cmdNewRestore is only created in InitializeComponent, so this guards any call
				// made before that.
				if (cmdNewRestore != null)
				{
					cmdNewRestore.Enabled = !cmdOK.Enabled;
				}
				// The label names the set that was just clicked, whether it was checked or
				// unchecked.
				lblDataFolderTitle.Text = lvBooks.Items[e.Index].SubItems[COLUMN_BOOKS_TITLE].Text + " in :-";
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Process a restoration of a backedup set of EvviRioager books
		/// </summary>
		/// <returns></returns>
		private bool Restore()
		{
			// Returns true only when a zip was chosen and the progress dialog finished with OK.
			CaltetoDiag.ProgTraceEnter();
			frmBooksRestoreProgress  frmProgress = null;

			bool Result = false;
			try
			{
				if (SelectLocation() == DialogResult.OK)
				{
					// With a checked set, the prefix, suffix and short title come from that set's
					// record.
					if (lvBooks.CheckedItems.Count > 0)
					{
						BooksFileRecord SelectedBooksRecord = (BooksFileRecord)lvBooks.CheckedItems[0].Tag;
						frmProgress = new frmBooksRestoreProgress( _RestoreFile, _BooksFolder.FullName
							, lvBooks.CheckedItems[0].SubItems[COLUMN_BOOKS_TITLE].Text, SelectedBooksRecord.PackagePrefix
							, SelectedBooksRecord.BooksSuffix, SelectedBooksRecord.BooksShortTitle);
					}
					else
					{
						// With no checked set, the prefix and suffix come from the first zip entry
						// matching the dtit pattern. For example, "abcdtit.xyz" gives prefix "abc"
						// and suffix "xyz".
						ZipEntry TitFile = null;
						Regex TitMatcher = new Regex(@"\w\w\wdtit.\w\w\w", RegexOptions.IgnoreCase);
						foreach (ZipEntry Entry in _RestoreFile)
						{
							if (TitMatcher.IsMatch(Entry.Name))
							{
								TitFile = Entry;
								break;
							}
						}
						if (TitFile != null)
						{
							frmProgress = new frmBooksRestoreProgress( _RestoreFile, _BooksFolder.FullName
							, "Testing...", TitFile.Name.Substring(0, 3), TitFile.Name.Substring(TitFile.Name.Length - 3), "Restore Books");
						}
					}

					// A null form here means no checked set and no matching entry, so the zip is
					// reported as not valid.
					if (frmProgress != null)
					{
						DialogResult ProcessResult = frmProgress.ShowDialog(this);

						// Ensure the worker thread is completely stopped before we touch the zip file handle else an Access Violation
						// will occur

						frmProgress.WaitForWorkerToEnd();
						
						// _Completed and _RestoreOccured are only set on OK, so a cancelled or
						// failed run leaves them unchanged.
						if (ProcessResult == DialogResult.OK)
						{
							lblSelectedLocation.Text = _RestoreFile.Name;
							_Completed = true;
							_RestoreOccured = true;
							Result=true;
						}
					}
					else
					{
						MessageBox.Show(this, string.Format(ResourcesStrings.GetString("SELECTED_RESTORE_FILE_NOT_VALID_TEXT"), _RestoreFile.Name)
							, ResourcesStrings.GetString("SELECTED_RESTORE_FILE_NOT_VALID_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
			catch (Exception InnerE)
			{
				CaltetoDiag.ProcessTopLevelError (InnerE);
			}
			finally
			{
				if (frmProgress != null)
				{
					// Disposing in finally releases the progress form even if an error occurs
					// after it was created.
					frmProgress.Dispose();
					frmProgress = null;
				}
			}
			CaltetoDiag.ProgTraceLeave();
			return Result;
		}
		/// <summary>
		/// The value FindEntry returns when the name is not in the zip.
		/// </summary>
		private const int FILE_NOT_IN_ZIP = -1;

		private void OnOverWriteClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			// Nothing happens unless a set is checked and the user confirms the overwrite.
			if (lvBooks.CheckedItems.Count > 0 && MessageBox.Show(this
				, string.Format(ResourcesStrings.GetString("PROMPT_RESTORE_TEXT"), lvBooks.CheckedItems[0].SubItems[COLUMN_BOOKS_TITLE].Text)
				, Operation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				if (Restore())
				{
					// The default button is No. Yes clears the check and _Completed so the form
					// stays open for another restore; No closes the form.
					if (MessageBox.Show(this
						, string.Format(ResourcesStrings.GetString("PROMPT_RESTORE_ANOTHER_SET_TEXT"), _BooksFolder.FullName)
						, Operation, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					{
						// Unchecking raises ItemCheck again, which updates the OK and New
						// Portfolio buttons.
						lvBooks.CheckedItems[0].Checked = false;
						lblSelectedLocation.Text = string.Empty;
						_Completed = false; 
					}
					else
					{
						base.Close();
					}
				}
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Compare the given month/title of the given TIT file in the backup with the
		/// same information in the set of books to insure that we're not overriding a current set
		/// with a previous years version.
		/// </summary>
		/// <param name="TitFile"></param>
		/// <param name="SelectedRestoreZipFile"></param>
		/// <param name="ZipYear"></param>
		/// <param name="CurrentYear"></param>
		private void CompareTITFiles(string TitFile, ZipFile SelectedRestoreZipFile, ref ushort ZipYear, ref ushort CurrentYear)
		{
			// Copies the zip's dtit entry to a temp file in 1024-byte chunks and opens it next to
			// the existing file in the books folder. It throws
			// CaltetoRestoreTitFileTitleMonthException when the title or month differ. Otherwise
			// it returns both years through the ref parameters and leaves the year decision to the
			// caller.
			CaltetoDiag.ProgTraceEnter();

			BinaryWriter RestoredTitStream = null;
			BinaryReader ZipTitStream = null;

			string TempTitFile = WinAPI.GetTempFileName();
			try
			{
				ZipEntry Entry=SelectedRestoreZipFile.GetEntry(TitFile);

				// FileMode.Truncate throws if the file does not already exist.
				RestoredTitStream = new BinaryWriter(File.Open(TempTitFile, FileMode.Truncate, FileAccess.ReadWrite));
				ZipTitStream=new BinaryReader(SelectedRestoreZipFile.GetInputStream(Entry));

				byte[] bytarray = new byte[1024];
				while(true)
				{
					int sizeRead=ZipTitStream.Read(bytarray,0,bytarray.Length);
					if (sizeRead<=0) break;
					RestoredTitStream.Write(bytarray, 0, sizeRead);
				}

				// The restored copy is read through the writer's underlying stream, which is still
				// open here.
				using (CaltetoTIT RestoredTitFile = new CaltetoTIT(RestoredTitStream.BaseStream)
					, CurrentTitFile = new CaltetoTIT(Path.Combine(_BooksFolder.FullName, TitFile)))
				{
					// Both files are read from record 1.
					RestoredTitFile.RecordPosition = 1;
					CurrentTitFile.RecordPosition = 1;
					// The titles are compared without regard to case, the months exactly; the
					// years are deliberately left out of this test.
					if (RestoredTitFile.BooksTitle.ToUpper() != CurrentTitFile.BooksTitle.ToUpper()
						|| RestoredTitFile.BooksMonth != CurrentTitFile.BooksMonth)
					{
						throw new CaltetoRestoreTitFileTitleMonthException(RestoredTitFile.BooksTitle
							, RestoredTitFile.BooksMonth, RestoredTitFile.BooksYear
							, CurrentTitFile.BooksTitle, CurrentTitFile.BooksMonth, CurrentTitFile.BooksYear);
					}
					else
					{
						ZipYear = RestoredTitFile.BooksYear;
						CurrentYear = CurrentTitFile.BooksYear;
					}
				}
			}
			finally
			{
				if (RestoredTitStream != null)
				{
					RestoredTitStream.Close();
					RestoredTitStream = null;
				}

				if (ZipTitStream != null)
				{
					ZipTitStream.Close();
					ZipTitStream = null;
				}

				// A failed delete of the temp file is ignored so that it does not hide the real
				// result.
				if (File.Exists(TempTitFile))
				{
					try
					{
						File.Delete(TempTitFile);
					}
					catch (Exception) {}
				}

				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Check TIT Details
		/// </summary>
		/// <param name="SelectedRestoreZipFile"></param>
		private bool ProcessTITFile(ZipFile SelectedRestoreZipFile)
		{
			// Returns true when the zip contains the set's dtit file and either no current dtit
			// file exists, or title and month match and the years are equal or the user accepts
			// the difference. Any exception, including the title/month mismatch, is shown as an
			// invalid-zip warning and gives false.
			bool Result = false;
			try
			{
				BooksFileRecord SelectedBooksRecord = (BooksFileRecord)lvBooks.CheckedItems[0].Tag;

				// For example, prefix "abc" and suffix "xyz" give "abcdtit.xyz".
				string TitFile = SelectedBooksRecord.PackagePrefix + "dtit." + SelectedBooksRecord.BooksSuffix;
				// The lookup ignores case.
				if ( SelectedRestoreZipFile.FindEntry(TitFile, true) != FILE_NOT_IN_ZIP)
				{
					// If there is no current dtit file, there is nothing to compare, so the
					// restore is allowed.
					if (!File.Exists(Path.Combine(_BooksFolder.FullName, TitFile)))
					{
						Result = true;
					}
					else
					{
						ushort ZipYear = 0;
						ushort CurrentYear = 0;
						CompareTITFiles(TitFile, SelectedRestoreZipFile, ref ZipYear, ref CurrentYear);
						// The year prompt defaults to No, so a restore across years needs an
						// explicit Yes.
						if (CurrentYear == ZipYear || MessageBox.Show(this
							, string.Format(ResourcesStrings.GetString("RESTORE_YEAR_DIFFERENT_TEXT"), ZipYear, CurrentYear)
							, Operation, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
						{
							Result = true;
						}
					}
				}
				else
				{
					MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_INVALID_BACKUP_TITFILE_TEXT")
						, SelectedRestoreZipFile.Name, TitFile), Operation
						, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			catch (Exception E)
			{
				MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_ZIP_FILE_INVALID_TEXT")
					, SelectedRestoreZipFile.Name, E.Message), Operation
					, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return Result;
		}

		/// <summary>
		/// Use the standard FolderBrowserDialog and the backup file selector to get the name of the ZIP file to restore from
		/// </summary>
		/// <returns></returns>
		private DialogResult SelectLocation()
		{
			// Returns Abort when the folder browser is cancelled, validation fails or an error
			// occurs. It returns Cancel when the file selector is cancelled, and OK only once
			// _RestoreFile has been replaced.
			CaltetoDiag.ProgTraceEnter();
			DialogResult SelectBackupResult = DialogResult.Abort;
			ZipFile SelectedRestoreZipFile=null;
			try
			{
				using(FolderBrowserDialog BackupPath = new FolderBrowserDialog())
				{			
					// The browser starts at the last backup path the application recorded.
					BackupPath.SelectedPath = TheApp.LastBackupPathSelected;
					BackupPath.ShowNewFolderButton = false;
					BackupPath.Description = "Browse for backup source to restore";
					if (BackupPath.ShowDialog(this) == DialogResult.OK)
					{
						frmSelectBackupFile frmFileSel = null;
						// With no checked set, the selector lists backups unfiltered; otherwise
						// they are filtered by the set's prefix and suffix.
						if (lvBooks.CheckedItems.Count == 0)
						{
							frmFileSel = new frmSelectBackupFile(BackupPath.SelectedPath);
						}
						else
						{
							BooksFileRecord Record = (BooksFileRecord)lvBooks.CheckedItems[0].Tag;
							frmFileSel = new frmSelectBackupFile(BackupPath.SelectedPath, Record.PackagePrefix
								, lvBooks.CheckedItems[0].SubItems[COLUMN_BOOKS_SUFFIX].Text);
						}
						using (frmFileSel)
						{
							if (frmFileSel.ShowDialog(this) == DialogResult.OK)
							{
								SelectedRestoreZipFile = new ZipFile(frmFileSel.SelectedZipFile);
								// No dtit validation is done when no set is checked, as in the New
								// Portfolio path.
								if (lvBooks.CheckedItems.Count == 0 || ProcessTITFile(SelectedRestoreZipFile))
								{
									SelectBackupResult = DialogResult.OK;
									lblSelectedLocation.Text = frmFileSel.SelectedZipFile;
									// The previously held zip is closed before the new one is
									// adopted.
									if (_RestoreFile != null)
									{
										_RestoreFile.Close();
									}
									_RestoreFile = SelectedRestoreZipFile;
								}
							}
							else
							{
								SelectBackupResult = DialogResult.Cancel;
							}
						}
					}
				}
			}
			catch (Exception Ex)
			{
				CaltetoDiag.ProcessTopLevelError(Ex);
			}
			finally
			{
				// A zip opened here but not adopted, for example after failed validation, is
				// closed so its handle is not leaked.
				if (SelectedRestoreZipFile != null && SelectedRestoreZipFile != _RestoreFile)
				{
					try
					{
						SelectedRestoreZipFile.Close();
					}
					catch (Exception) {}
					SelectedRestoreZipFile = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
			return SelectBackupResult;
		}

		private void OnFormKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			// Trap ctrl+o as the browse for source button

			if (e.Control && e.KeyCode == Keys.O)
			{
				// Ctrl+O only selects and validates a source; its result is ignored and no restore
				// runs.
				SelectLocation();
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnRestoreNew(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// The previous folder is kept so it can be put back if the restore fails.
				DirectoryInfo PreviousFolder = _BooksFolder;
				using (frmNewRestoreFolder cntrlNewRestore = new frmNewRestoreFolder(PreviousFolder))
				{			
					if (cntrlNewRestore.ShowDialog() == DialogResult.OK)
					{
						// Restore writes to _BooksFolder, so it is pointed at the new folder
						// first.
						_BooksFolder = cntrlNewRestore.SelectedFolder;
						if (Restore())
						{
							// If manbooks.smt is absent, the new folder still needs converting, so
							// instructions containing the folder path are shown.
							if (_BooksFolder.GetFiles("manbooks.smt").Length == 0)
							{
								string NewPortmsg = string.Format("The new portfolio may not be used until it has been converted for" 
									+ " use under EvviRioager as follows:" + Environment.NewLine
									+ "1.    " + @"Note the Portfolio Short Name: {0}" + Environment.NewLine
									+ "2.    Select Admin & Security [Menu 5] to 'Convert a Portfolio for EvviRioager Use'" + Environment.NewLine
									+ "3.    Select File | Portfolio Availability in Evvirioager to make available the new portfolio." 
									+ Environment.NewLine + Environment.NewLine
									+ "(These notes have been copied to the Windows clipboard)", _BooksFolder.FullName);
								// Passing true keeps the text on the clipboard after the
								// application exits.
								Clipboard.SetDataObject(NewPortmsg, true);
								MessageBox.Show(this, NewPortmsg, "Restore to New Portfolio");
							} 
							else
							{
								MessageBox.Show(this, ResourcesStrings.GetString("RESTORE_FOLDER_NOW_AVAILABLE_TEXT")
									, Operation, MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
							DialogResult = DialogResult.OK;
							Close();
						}
						else
						{
							try
							{
								// The new folder is removed only if it exists and contains no
								// files. Delete(false) is not recursive, and any failure is
								// ignored.
								if (_BooksFolder.Exists && _BooksFolder.GetFiles().Length == 0)
								{
									_BooksFolder.Delete(false);
								}
							}
							catch (Exception) {}
							_BooksFolder = PreviousFolder;
						}
					}
				}
			}
			catch (Exception Ex)
			{
				CaltetoDiag.ProcessTopLevelError(Ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void frmBooksRestore_Load(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// This overrides the constructor's setting. New Portfolio is enabled when the
				// books folder is the root data folder (compared without regard to case) or has
				// the extension ".lkp".
				cmdNewRestore.Enabled = (string.Compare(_BooksFolder.FullName, _RootDataSpec.FullName, true) == 0)
					|| (_BooksFolder.Extension.ToLower() == ".lkp");
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
	}
}
