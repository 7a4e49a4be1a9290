/*
 * Modal progress form whose worker thread copies the selected books' files into the trainer
 * folder. ThreadProc first creates the folder if needed and copies manbooks.smt. It then marks
 * each book's lock record in the destination as occupied, moves existing copies aside to ".sav"
 * while listing the source files, and copies those files. On failure the ".sav" files are moved
 * back, and any that remain are deleted at the end. Lock records gathered in _LockedBooks stay
 * marked until the form is disposed. All control updates go through OnDialogThread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Admin
{
	public class frmRefreshTrainerProgress : frmBackupRestoreProgressBase
	{
		// Required designer variable.
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Manlock records marked 'A' by LockBooksToCopy; they are released in Dispose, not when
		/// copying ends.
		/// </summary>
		private ArrayList _LockedBooks = null;
		private DirectoryInfo _CopyToFolder = null;
		/// <summary>
		/// Maps each destination file's original full path to its FileInfo, which MoveTo has
		/// repointed to the ".sav" file.
		/// </summary>
		private Hashtable _Moved = null;
		/// <summary>
		/// Source files gathered by RenameExistingBookFiles and copied by CopyBookFiles.
		/// </summary>
		private ArrayList _FilesToCopy = null;


		public frmRefreshTrainerProgress(DirectoryInfo BooksCopyToFolder, Hashtable BooksToProcess, string BooksFolder, string DataFolderTitle):base(BooksToProcess, BooksFolder, DataFolderTitle)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_CopyToFolder = BooksCopyToFolder;
				_LockedBooks = new ArrayList ();
				InitializeComponent();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		public frmRefreshTrainerProgress() : base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
				if (_LockedBooks != null)
				{
					foreach (object oLock in _LockedBooks)
					{
						// Each record is blanked and written back; errors are swallowed so the
						// remaining locks still get released.
						Manlock lk = (Manlock)oLock;
						try
						{
							lk.LockDateTime = string.Empty;
							lk.LockedBy = string.Empty;
							lk.Occupied = ' ';
							lk.WriteRecord();
						}
						catch(Exception)
						{

						}

						try
						{
							lk.Dispose();
						}
						catch (Exception)
						{

						}
						lk = null;
					}
					this._LockedBooks.Clear();
					this._LockedBooks = null;
				}
				if (_Moved != null)
				{
					_Moved.Clear();
					_Moved = null;
				}
				if (_FilesToCopy != null)
				{
					_FilesToCopy.Clear();
					_FilesToCopy = null;
				}
			}
			base.Dispose( disposing );
		}

		protected override void ThreadProc()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Locks are taken before any destination file is moved, so a book that is in use
				// stops the run with nothing changed yet.
				PrepareCopyToFolder();
				LockBooksToCopy();
				RenameExistingBooksToCopy();		
				CopyBookFiles();
				OnDialogThread(delegate { this.DialogResult = DialogResult.OK; });
			}
			catch (Exception excp)
			{
				ReportError(excp);
				// RecoverFiles sets _Moved to null, so the RemoveSavedBookFiles call in the
				// finally block does nothing after a failure; on success it deletes the ".sav"
				// files.
				RecoverFiles();
			}
			finally
			{
				RemoveSavedBookFiles();
				try
				{
					// Closing happens only while the dialog is still modal, and errors are ignored
					// because the form may already be gone.
					OnDialogThread(delegate { if (Modal) Close(); });
				}
				catch (Exception)
				{}
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void RemoveSavedBookFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this._Moved != null)
				{
					IDictionaryEnumerator itor = this._Moved.GetEnumerator();
					while (itor.MoveNext()==true)
					{
						FileInfo fiSav = (FileInfo)itor.Value;
						string strOriginal = (string)itor.Key;
						try
						{
							if (fiSav.Exists)
							{
								fiSav.Delete();
							}
						}
						catch(Exception excp)
						{
							// A failed delete is only traced, so a leftover ".sav" file does not
							// fail a copy that succeeded.
							CaltetoDiag.TraceWarning (string.Format("Error occured while removing original trainer file {0}, reason :-\n{1}",strOriginal, excp.Message));
						}
					}
					this._Moved.Clear();
					this._Moved=null;
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#region Implementation

		private void PrepareCopyToFolder()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this._CopyToFolder.Exists != true)
					this._CopyToFolder.Create();

				// manbooks.smt is overwritten directly and is not recorded in _Moved, so
				// RecoverFiles does not touch it.
				File.Copy(Path.Combine(_BooksFolder.FullName, "manbooks.smt"), Path.Combine(_CopyToFolder.FullName, "manbooks.smt"), true);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}		
		}

		private void CopyBookFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				OnDialogThread(delegate { lblBooksProgress.Text = "Copying..."; });
				OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { pbFileProgress.Maximum = _FilesToCopy.Count; });
				foreach (FileInfo fi in _FilesToCopy)
				{
					OnDialogThread(delegate { lblFilesProgress.Text = fi.Name; });
					// CopyTo without overwrite throws if the target exists, which is why existing
					// copies were moved aside first.
					fi.CopyTo(Path.Combine(this._CopyToFolder.FullName, fi.Name));
					OnDialogThread(delegate { pbFileProgress.Value += 1; });
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}

		}

		private void RenameExistingBooksToCopy()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_Moved = new Hashtable (100);
				_FilesToCopy = new ArrayList (100);
				OnDialogThread(delegate { this.pbBooksProgress.Maximum = _BooksToProcess.Count; });
				OnDialogThread(delegate { this.pbBooksProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { this.lblBooksProgress.Text = string.Empty; });
				// Abort is disabled here, before any destination file is renamed.
				OnDialogThread(delegate { this.cmdAbort.Enabled = false; });
				ArrayList Packages = new ArrayList (_BooksToProcess.Count);
				foreach (BooksFileRecord bfr in  _BooksToProcess.Values)
				{
					// Prefixes are deduplicated, so a package shared by several books is listed
					// only once; for prefixes A, A, B the package masks run for A and B. A repeat
					// would list its files twice, and the second CopyTo would throw.
					if (Packages.Contains(bfr.PackagePrefix)!=true)
					{
						Packages.Add (bfr.PackagePrefix);
					}
					OnDialogThread(delegate { lblBooksProgress.Text = "Refreshing " + bfr.BooksShortTitle; });
					RenameExistingBookFiles(BOOKS_MASK + bfr.BooksSuffix);
					OnDialogThread(delegate { pbBooksProgress.Value+=1; });
				}
				foreach (string strPack in Packages)
				{
					RenameExistingBookFiles (strPack + PACKAGE_MASK);
				}

				foreach (string strPack in Packages)
				{
					RenameExistingBookFiles (strPack + PACKAGE_000_MASK);
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}		
		}

		/// <summary>
		/// Each source file matching the mask is queued for copying; if a file of the same name is
		/// in the destination, it is renamed to that name plus ".sav" and recorded in _Moved.
		/// </summary>
		private void RenameExistingBookFiles(string FileMask)
		{
			CaltetoDiag.ProgTraceEnter();
			FileInfo[] fis = null;
			try
			{
				fis = GetFiles(_BooksFolder, FileMask);
				OnDialogThread(delegate { this.pbFileProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { this.pbFileProgress.Maximum = fis.Length; });
				foreach(FileInfo fi in fis)
				{
                    OnDialogThread(delegate { lblFilesProgress.Text = "Preparing " + fi.Name; });
					FileInfo fiOriginal = new FileInfo (Path.Combine (_CopyToFolder.FullName, fi.Name));
					if (fiOriginal.Exists == true)
					{
						string strFile = fiOriginal.FullName;
						fiOriginal.MoveTo(strFile + ".sav");
						_Moved.Add (strFile, fiOriginal);
					}
					_FilesToCopy.Add (fi);
					OnDialogThread(delegate { this.pbFileProgress.Value += 1; });
				}
			}
			finally
			{
				fis = null;
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void ProcessManLockFile()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (File.Exists (Path.Combine (this._CopyToFolder.FullName, "manlock.smt"))!=true)
				{
					string strOut = string.Empty;
					// The new file is filled with spaces to the length of the source manlock.smt,
					// so every record position exists and its Occupied field is neither 'A' nor
					// 'D'.
					strOut = strOut.PadRight((int)(new FileInfo (Path.Combine (_BooksFolder.FullName, "manlock.smt"))).Length, ' ');
					//Create a new file in the destination directory
					FileStream fsManlock = File.Open(Path.Combine (_CopyToFolder.FullName, "manlock.smt"), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
					try
					{
						StreamWriter sw=new StreamWriter(fsManlock);
						try
						{
							sw.Write(strOut);
							sw.Flush();
						}
						finally
						{
							// Closing the writer also closes fsManlock.
							sw.Close();
							sw=null;
						}
					}
					finally
					{
						strOut = null;
						fsManlock = null;
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void LockBooksToCopy()
		{
			CaltetoDiag.ProgTraceEnter();
			Manlock booksLock = null;
			try
			{
				//Create manlock.smt in destination directory in case of Refresh Trainer was clicked for the first time
				ProcessManLockFile();

				OnDialogThread(delegate { this.pbBooksProgress.Maximum = _BooksToProcess.Count; });
				OnDialogThread(delegate { this.pbBooksProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { this.lblBooksProgress.Text = string.Empty; });
				foreach (BooksFileRecord bfr in  _BooksToProcess.Values)
				{
					OnDialogThread(delegate { lblBooksProgress.Text = "Locking " + bfr.BooksShortTitle; });
					booksLock = new Manlock (_CopyToFolder.FullName);
					try
					{
						// The record position is the book suffix read as base 36, e.g. "1A" gives
						// 1*36+10 = 46.
						booksLock.RecordPosition = Base36.FromBase36(bfr.BooksSuffix);
						booksLock.LockRecord();
						// 'A' or 'D' means the book is in use in the destination; the exception
						// ends ThreadProc before any file is moved.
						if (booksLock.Occupied == 'A' || booksLock.Occupied == 'D')
						{
							throw new CaltetoBooksInUseException (bfr.BooksShortTitle, _CopyToFolder.FullName, booksLock.LockedBy);
						}
						booksLock.Occupied = 'A';
						booksLock.LockedBy = CaltetoDiag.ThisUser;
						booksLock.LockDateTime = Manlock.ToDosDate();
						booksLock.WriteRecord();
						this._LockedBooks.Add (booksLock);
						OnDialogThread(delegate { pbBooksProgress.Value += 1; });
					}
					catch(Exception)
					{
						// The lock is disposed and nulled so the finally block skips UnlockRecord;
						// locks taken for earlier books stay in _LockedBooks until Dispose.
						booksLock.Dispose();
						booksLock = null;
						throw;
					}
					finally
					{
						if (booksLock != null)
						{
							try
							{
								// Only the record-level lock is released here; the 'A' mark
								// written above stays until Dispose.
								booksLock.UnlockRecord();
							}
							catch (Exception)
							{}
						}
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		/// <summary>
		/// For each saved file, any new file at the original path is deleted and the ".sav" file is
		/// moved back under that name. Failures are counted and reported in a single warning.
		/// </summary>
		private void RecoverFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this._Moved != null)
				{
					int err = 0;
					IDictionaryEnumerator itor = this._Moved.GetEnumerator();
					while (itor.MoveNext()==true)
					{
						FileInfo fiSav = (FileInfo)itor.Value;
						string strOriginal = (string)itor.Key;
						try
						{
							FileInfo f = new FileInfo (strOriginal);
							if (f.Exists == true)
								f.Delete();
							fiSav.MoveTo (Path.Combine (fiSav.Directory.FullName, f.Name));
						}
						catch(Exception excp)
						{
							CaltetoDiag.TraceError (string.Format("Could not move (restore) saved training file {0}, reason :-\n{1}", fiSav.FullName, excp.Message));
							err++;
						}
					}
					if (err>0)
					{
						ShowMessage (	
							this, 
							string.Format (ResourcesStrings.GetString("RESTORE_TRAINER_UNEXPECTED_ERROR_TEXT"), err, this._CopyToFolder.FullName),
							ResourcesStrings.GetString("RESTORE_TRAINER_FAILED_CAPTION"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning
							);
					}
					this._Moved.Clear();
					this._Moved=null;
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmRefreshTrainerProgress));
			this.SuspendLayout();
			// 
			// picCopy
			// 
			this.picCopy.Location = new System.Drawing.Point(128, 0);
			this.picCopy.Name = "picCopy";
			// 
			// pbBooksProgress
			// 
			this.pbBooksProgress.Location = new System.Drawing.Point(128, 60);
			this.pbBooksProgress.Name = "pbBooksProgress";
			this.pbBooksProgress.Size = new System.Drawing.Size(274, 16);
			// 
			// lblBooksProgress
			// 
			this.lblBooksProgress.Location = new System.Drawing.Point(128, 76);
			this.lblBooksProgress.Name = "lblBooksProgress";
			this.lblBooksProgress.Size = new System.Drawing.Size(274, 16);
			// 
			// lblFilesProgress
			// 
			this.lblFilesProgress.Location = new System.Drawing.Point(128, 108);
			this.lblFilesProgress.Name = "lblFilesProgress";
			this.lblFilesProgress.Size = new System.Drawing.Size(274, 16);
			// 
			// pbFileProgress
			// 
			this.pbFileProgress.Location = new System.Drawing.Point(128, 92);
			this.pbFileProgress.Name = "pbFileProgress";
			this.pbFileProgress.Size = new System.Drawing.Size(274, 16);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(128, 154);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// cmdAbort
			// 
			this.cmdAbort.Name = "cmdAbort";
			// 
			// frmRefreshTrainerProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 154);
			this.Name = "frmRefreshTrainerProgress";
			this.Text = "Copying...";
			this.ResumeLayout(false);

		}
		#endregion

	

	}
}
