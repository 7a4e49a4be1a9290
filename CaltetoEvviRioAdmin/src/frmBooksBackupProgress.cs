/*
 * Builds one zip archive per book record in a temporary folder, then moves the archives to a
 * backup folder, with progress shown on the dialog. ThreadProc runs on a worker thread and sends
 * every control update through OnDialogThread; for each book it gathers the matching files, zips a
 * temporary copy of the book's dtit file whose backup fields have been stamped, and records that
 * copy so it can be written back later. After all books are zipped, TransferBackupsToMedia checks
 * free space and moves the zips, calling RemovePreviousBackupFiles after each move when that
 * option is set. On failure, the temporary zips are deleted and the error is reported; the stamped
 * dtit copies are written back only on success.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Specialized;
using ICSharpCode.SharpZipLib.Zip;
using Calteto.Diagnostics;
using Calteto.EvviRio.GUI;
using Calteto.EvviRio.IO;
using SysIO = System.IO;
using SysCol = System.Collections;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Zips book files and transfers the archives to the backup location
	/// </summary>
	public class frmBooksBackupProgress : frmBackupRestoreProgressBase
	{
		#region Member vars
		private System.ComponentModel.Container components = null;
		private DirectoryInfo _BackupFolder = null;
		private bool _RemovePreviousBackups;
		#endregion

		/// <summary>
		/// Sorts file names
		/// </summary>
		private class SortedFileInfoComparer : IComparer
		{
			#region IComparer Members

			/// <summary>
			/// Orders FileInfo objects by full path, ignoring case. If either argument is not a
			/// FileInfo, the resulting exception is traced and -99 is returned in place of a real
			/// comparison.
			/// </summary>
			public int Compare(object x, object y)
			{
				int retVal = -99;
				try
				{
					CaltetoDiag.TraceInfo(string.Format("IComparer.Compare called with {0} and {1}.",(x as FileInfo).FullName, (y as FileInfo).FullName));
					//Sort in a case insensitive way...
					retVal = string.Compare((x as FileInfo).FullName, (y as FileInfo).FullName,true);
					CaltetoDiag.TraceInfo(string.Format("Compare = {0}", retVal));
				}
				catch (Exception e)
				{
					CaltetoDiag.TraceError(e);
				}
				return retVal;
			}
			#endregion
		}
		#region ThreadProc

		/// <summary>
		/// Sets DialogResult to OK on success or Abort on failure. The finally block reads that
		/// value to decide whether the stamped dtit copies replace the originals, so the OK
		/// assignment must come after TransferBackupsToMedia.
		/// </summary>
		protected override void ThreadProc()
		{
			CaltetoDiag.ProgTraceEnter();
			SysCol.ArrayList zippedFiles = null;
			SysCol.ArrayList createdZips = null;
			SysCol.Hashtable tits2restore = null;
			FileInfo currentFile = null, titInfo = null;

			try
			{
				this.Cursor= System.Windows.Forms.Cursors.WaitCursor;
				currentFile = null;
				titInfo = null;
				OnDialogThread(delegate { pbBooksProgress.Value = PROGRESS_START; });

				zippedFiles = new SysCol.ArrayList(50); // next to be zipped
				createdZips = new SysCol.ArrayList(_BooksToProcess.Count);

				//tits to be restored new date/version/program
				tits2restore = new SysCol.Hashtable(_BooksToProcess.Count); 

				foreach (BooksFileRecord BFR in _BooksToProcess.Values)
				{
					FileInfo zipFile = null;
					ZipOutputStream zipOut = null;
					try
					{
						// The archive name is PackagePrefix + BooksSuffix + DOS date + ".zip" in
						// the temp folder. RemovePreviousBackupFiles later relies on the first six
						// characters of this name.
						zipFile = new FileInfo(Path.Combine(WinAPI.GetTempPath(), BFR.PackagePrefix + BFR.BooksSuffix + Manlock.ToDosDate() + ".zip"));
						// The zip is recorded before its stream is created, so the error cleanup
						// can also delete a half-written archive.
						createdZips.Add(zipFile);//keep track of zips created if we have to undo we will have to clean them up!
						zipOut = new ZipOutputStream(File.Create(zipFile.FullName));
					}
					finally
					{
						zipFile = null;
					}

					try
					{
						//add file to archive comment and  compress best
						zipOut.SetComment(BFR.Comment);
						zipOut.SetLevel(9); 
						OnDialogThread(delegate { lblBooksProgress.Text = BFR.BooksShortTitle; });

						// Collects the book file, the package files and the "000" package files
						// that match the masks in _BooksFolder. The list was cleared at the end of
						// the previous book, so it holds only this book's files.
						zippedFiles.AddRange(GetFiles(_BooksFolder, BOOKS_MASK + BFR.BooksSuffix));					
						zippedFiles.AddRange(GetFiles(_BooksFolder, BFR.PackagePrefix + PACKAGE_MASK));
						zippedFiles.AddRange(GetFiles(_BooksFolder, BFR.PackagePrefix + PACKAGE_000_MASK));

						string fileList = string.Empty;
						foreach (FileInfo fi in zippedFiles)
						{
							try
							{
								fileList += fi.FullName;
							}
							catch(Exception ex)
							{
								fileList += ex.Message;
							}
							fileList += Environment.NewLine;
						}

						CaltetoDiag.TraceAlways("Will back up these files"+Environment.NewLine+fileList	);

						//tit seprate incase of rogue specVersion values, set back up values.
						titInfo = new FileInfo(Path.Combine(_BooksFolder.FullName, BFR.PackagePrefix + "dtit." + BFR.BooksSuffix)); 

						if (titInfo.Exists)
						{
							//should be last in list anyway, but just iterate and remove in case more dtits gets added later.(for some reason?)
							bool removed = false;
							foreach(FileInfo fi in zippedFiles)
							{
								if (string.Compare(titInfo.FullName, fi.FullName, true)==0)
								{
									zippedFiles.Remove(fi);
									removed = true;
									break;
								}
							}

							System.Diagnostics.Trace.WriteLineIf(!removed, string.Format("TitFile {0} not found in collection", titInfo.FullName));

							//copy tit to temp for amending and adding back to zipped members
							currentFile = titInfo.CopyTo(Path.Combine(WinAPI.GetTempPath(), titInfo.Name), true);

							CaltetoTIT Bookstit = null;
							int retry = FIRST_RETRY;
							// Writes the backup date, backup version and program name into record
							// 1 of the temp copy. Failures are retried at once with no wait; after
							// the counter passes MAX_RETRIES, the exception goes up to the outer
							// catch and the whole backup fails.
							while (true)
							{
								try 
								{
									Bookstit = new CaltetoTIT(currentFile.FullName);
									Bookstit.RecordPosition = 1;
									Bookstit.BackupDateTime = Manlock.ToDosDate();
									Bookstit.BackupVersion = frmBackupRestoreBase.BACKUP_VERSION;
									Bookstit.BackupProgram = Application.ProductName;//backup program
									Bookstit.WriteRecord();
									break;

								}
								catch (Exception e)
								{
									if (retry++ > MAX_RETRIES)
									{
										CaltetoDiag.TraceError(string.Format("Max retry [{0}] reach while trying to set tit data for {1}.\n last error was {2}.", retry, currentFile.FullName, e.Message));
										throw;
									}
								}
								finally
								{
									if (null != Bookstit)
									{
										Bookstit.Dispose();
										Bookstit = null;
									}
								}
							}

							// Only when a dtit exists is the stamped copy appended, followed by
							// MANPACKS.SMT if that file is present.
							zippedFiles.Add(currentFile);//add tit to last item.
							//add manpacks.smt control file
							FileInfo packageManagerFile = new FileInfo(Path.Combine(_BooksFolder.FullName, "MANPACKS.SMT"));
							if (packageManagerFile.Exists)
							{
								zippedFiles.Add(packageManagerFile);
							}
						}

						// A books folder with the ".lkp" extension does not get manbooks.smt
						// added. Any other folder adds it when the file exists.
						if (string.Compare(_BooksFolder.Extension, ".lkp", true)!=0)//lockless includes own copy of SMT file.
						{
							//Get main SMT File
							string smtFileName = Path.Combine(_BooksFolder.FullName, "manbooks.smt");
							if (System.IO.File.Exists(smtFileName))
							{
								zippedFiles.Add(new FileInfo(smtFileName));
							}
						}

						OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
						OnDialogThread(delegate { pbFileProgress.Maximum = zippedFiles.Count; });

						// Each file is read whole into memory and stored under its bare name with
						// no folder path. The entry keeps the file's last write time.
						foreach(FileInfo fi in zippedFiles)
						{
							OnDialogThread(delegate { lblFilesProgress.Text = fi.Name; });
							FileStream srcStream = fi.OpenRead();
							try
							{
								byte[] buffer = new byte[srcStream.Length];
								srcStream.Read(buffer, 0, buffer.Length);
								ZipEntry entry = new ZipEntry(fi.Name);
								entry.DateTime = fi.LastWriteTime;
								zipOut.PutNextEntry(entry);
								zipOut.Write(buffer, 0, buffer.Length);
							}
							finally
							{
								srcStream.Close();
								srcStream = null;
							}
							OnDialogThread(delegate { pbFileProgress.Value += 1; });
						}

						// Finish completes the archive. The temp dtit copy is recorded for
						// restoring only after this succeeds; it maps the copy to the original
						// file.
						zipOut.Finish();
						if (null != currentFile)
						{
							tits2restore.Add(currentFile, titInfo);
						}

					}
					finally
					{
						currentFile = null;
						titInfo = null;
						zipOut.Close();
						zipOut = null;
					}
					
					OnDialogThread(delegate { pbBooksProgress.Value += 1; });

					// Clearing the list here keeps one book's files out of the next book's
					// archive.
					zippedFiles.Clear();
				}

				// All archives are built before any is moved, so a zipping failure leaves nothing
				// written at the backup location.
				TransferBackupsToMedia(createdZips);
				OnDialogThread(delegate { DialogResult = DialogResult.OK; });

			}
			catch (Exception e)
			{
				//remove zips in temp folder on error
				try
				{
					// Deletes every tracked zip that still exists. A failed delete is only traced,
					// so the original exception is still reported below.
					foreach(FileInfo fi in createdZips)
					{
						if (fi.Exists)
						{
							try
							{
								fi.Delete();
							}
							catch (Exception error)
							{
								Calteto.Diagnostics.CaltetoDiag.TraceWarning(string.Format("Could not remove {0}, reason {1} after backup failure", fi.FullName, error.Message));
							}
						}
					}
				}
				catch (Exception error)
				{
					Calteto.Diagnostics.CaltetoDiag.TraceWarning(string.Format("Could not attempt to remove files after backup failure, reason {0}", error.Message));
				}

				// A thread abort is shown as a user cancellation message instead of an error. An
				// access-denied error is wrapped in the backup-location exception so it gets that
				// exception's title and warning icon.
				if (e is System.Threading.ThreadAbortException)
				{
					ShowMessage(this, ResourcesStrings.GetString("BACKUP_ABORTED_BY_USER_TEXT"), ResourcesStrings.GetString("BACKUP_ABORTED_BY_USER_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (e is System.UnauthorizedAccessException)
				{
					ReportError(new CaltetoBackupLocationAccessDeniedException(e as System.UnauthorizedAccessException));
				}
				else
				{
					
					ReportError(e);
				}
				OnDialogThread(delegate { DialogResult = DialogResult.Abort; });
			}

			finally
			{
				// reset book tits so it doesn't look boxed as restored
				try
				{
					// For each stamped dtit copy, the copy is written over the original book dtit
					// only if the backup ended with OK, and the temp copy is deleted in either
					// case. Failures are traced and retried after RETRY_WAIT; once the counter
					// passes MAX_RETRIES, that entry is left as it is.
					if (null != tits2restore && tits2restore.Count > 0)
					{
						foreach(DictionaryEntry de in tits2restore)
						{
							FileInfo zippedfile = de.Key as FileInfo;
							FileInfo book = de.Value as FileInfo;
							int retry = FIRST_RETRY;
							while (true)
							{
								try
								{
									if (DialogResult == DialogResult.OK)
										zippedfile.CopyTo(book.FullName, true);
									zippedfile.Delete();
									break;
								}
								catch (System.Exception error)
								{
									Calteto.Diagnostics.CaltetoDiag.TraceError(string.Format("Unable to move {0} back to {1}. Reason:-\n{2}", zippedfile.FullName,book.Directory.FullName, error.Message));
									if (retry++ > MAX_RETRIES)
									{
										break;
									}
									System.Threading.Thread.Sleep(RETRY_WAIT);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					CaltetoDiag.TraceError(e);
				}
				finally
				{
					// Runs even if the restore loop throws, so the collections are always emptied.
					if (null != tits2restore)
					{
						tits2restore.Clear();
						tits2restore = null;
					}
					if (null != zippedFiles)
					{
						zippedFiles.Clear();
						zippedFiles = null;
					}
					if (null != createdZips)
					{
						createdZips.Clear();
						createdZips = null;
					}
				}
			}
			// Runs after success and after a handled failure: the cursor is reset, and the dialog
			// closes itself when shown modally.
			OnDialogThread(delegate { Cursor = System.Windows.Forms.Cursors.Default; });
			OnDialogThread(delegate { if (Modal) this.Close(); });
			CaltetoDiag.ProgTraceLeave();
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// scan the media folder for previous backups matching title month and year and remove
		/// </summary>
		/// <param name="CurrentZipFileName"></param>
		private void RemovePreviousBackupFiles(string CurrentZipFileName)
		{
			// Reads the first six characters of the zip name as a 3-character package prefix
			// followed by a 3-character books suffix, as ThreadProc builds them. For example,
			// "ABCXYZ....zip" gives the mask "ABCXYZ*.zip" and the dtit name "ABCdtit.XYZ". A name
			// shorter than six characters throws; the error is traced and nothing is removed.
			CaltetoDiag.ProgTraceEnter();
			
			FileInfo[] zipFiles = null;
			StringCollection deleteFilesList = new StringCollection();

			string zipFilePrefix = string.Empty;
			string titFile = string.Empty;
			string zipFileMask = string.Empty;

			try
			{
				zipFilePrefix = CurrentZipFileName.Substring(0,6);
				zipFileMask = zipFilePrefix + "*.zip";
				titFile = zipFilePrefix.Substring(0,3) + "dtit." + zipFilePrefix.Substring(3,3);
				zipFiles = _BackupFolder.GetFiles(zipFileMask);

				// The mask also matches the zip just moved in, so a count of one means there is no
				// older archive.
				if (zipFiles.Length > 1) //only 1, current, so nothing previous to delete
				{
					// Reads the dtit in the books folder to get the title, month and year that an
					// older archive must match.
					using (CaltetoTIT currentTit = new CaltetoTIT(Path.Combine(_BooksFolder.FullName, titFile)))
					{
						foreach(FileInfo file in zipFiles)
						{
							if (string.Compare(file.Name, CurrentZipFileName, true) != 0) // not current
							{
								ZipFile zip = null;
								try
								{
									zip = new ZipFile(file.FullName);
									//get dtit entry
									ZipEntry dtitEntry = zip.GetEntry(titFile);
									// Reads only the first REC_LENGTH bytes of the archived dtit,
									// which is its first record. Archives with no dtit entry, or
									// that cannot be read, are kept; the problem is traced.
									if (null != dtitEntry)
									{
										using(BinaryReader zipRdr = new BinaryReader(zip.GetInputStream(dtitEntry)))
										{
											byte[] titRecord = new byte[CaltetoTIT.REC_LENGTH];
											zipRdr.Read(titRecord, 0, CaltetoTIT.REC_LENGTH);
											using(MemoryStream ms = new MemoryStream(titRecord))
											{
												using(CaltetoTIT previous = new CaltetoTIT(ms))
												{
													// An older archive is removed only when its title
													// (ignoring case), month and year all match the
													// current book.
													if (string.Compare(currentTit.BooksTitle, previous.BooksTitle,true)==0
														&& previous.BooksMonth == currentTit.BooksMonth
														&& previous.BooksYear == currentTit.BooksYear)
													{
														deleteFilesList.Add(file.FullName);		
													}
												}
											}
										}
									}
								}
								catch (Exception e)
								{
									CaltetoDiag.TraceWarning(string.Format("Could not setup old back up file, {0}, for removal, reason :- {1}", file.FullName, e.Message));
								}
								finally
								{
									if (zip != null)
									{
										zip.Close();
									}
									zip = null;
								}
							}
						}
					}
				}

				if (deleteFilesList.Count > 0)
				{
					foreach(string sourceName in deleteFilesList)
					{
						CaltetoDiag.TraceInfo(string.Format("Attempting to remove to recycle bin old back up {0}", sourceName));
						// Files are moved to the recycle bin, not deleted, so they can still be
						// recovered.
						WinAPI.MoveFileToRecycleBin(sourceName);
					}
				}

			}
			catch (Exception e)
			{
				Calteto.Diagnostics.CaltetoDiag.TraceError(e);
			}

			
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Abort is disabled first, because some archives may already be moved once transfer
		/// starts. The space needed is the sum of the zip sizes; for example, zips of 40 MB and 30
		/// MB need 70 MB.
		/// </summary>
		private void TransferBackupsToMedia(SysCol.ArrayList ZippedFiles)
		{
			CaltetoDiag.ProgTraceEnter();
			long totalSpaceNeeded = 0;
			long freeSpaceAvailable = 0;
			long totalSpace=0, totalFreeSpace=0;

			try
			{
				OnDialogThread(delegate { cmdAbort.Enabled = false; });//can't now...

				OnDialogThread(delegate { lblBooksProgress.Text = "Transferring...."; });
				OnDialogThread(delegate { pbFileProgress.Maximum = ZippedFiles.Count; });
				OnDialogThread(delegate { lblFilesProgress.Text = string.Empty; });

				foreach (FileInfo fi in ZippedFiles)
				{
					totalSpaceNeeded += fi.Length;
				}

				do
				{
					// Free space is measured again on every pass. If there is too little, Retry
					// loops to measure again and Cancel throws CaltetoBackupNoSpaceException,
					// which ThreadProc reports as an error.
					Calteto.EvviRio.IO.DriveInfo.GetDiskFreeSpaceEx(_BackupFolder.FullName, ref freeSpaceAvailable, ref totalSpace, ref totalFreeSpace);					
					if (freeSpaceAvailable < totalSpaceNeeded)
					{
						if (ShowMessage(this, 
							string.Format(ResourcesStrings.GetString("BACKUP_NOT_ENOUGH_SPACE_TEXT"), _BackupFolder.FullName, freeSpaceAvailable, totalSpaceNeeded), 
							ResourcesStrings.GetString("BACKUP_NOT_ENOUGH_SPACE_CAPTION"),
							MessageBoxButtons.RetryCancel, 
							MessageBoxIcon.Warning) == DialogResult.Cancel)
						{
							throw new CaltetoBackupNoSpaceException(_BackupFolder.FullName, totalSpaceNeeded, freeSpaceAvailable);
						}
					}
					else //keep trying until free space, succeed, user cancels or excepts!
					{
						// With enough space, every zip is moved, and the old backups are cleaned
						// after each move when that option is on. On an IOException the user may
						// retry, which restarts the loop from the first zip, or cancel, which
						// throws CaltetoGeneralIOException. Other exceptions pass straight to
						// ThreadProc.
						while(true) //keep trying?
						{
							OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
							try
							{
								foreach (FileInfo fi in ZippedFiles)
								{
									OnDialogThread(delegate { lblFilesProgress.Text = string.Concat("Saving ", fi.Name); });
									fi.MoveTo(Path.Combine(_BackupFolder.FullName, fi.Name));
									if (_RemovePreviousBackups)
									{
										RemovePreviousBackupFiles(fi.Name);
									}
									OnDialogThread(delegate { pbFileProgress.Value += 1; });
								}
								break;
							}
							catch(System.IO.IOException e)
							{
								if (ShowMessage(
									this, string.Format(ResourcesStrings.GetString("BACKUP_MEDIA_WRITE_ERROR_TEXT"), _BackupFolder.FullName, e.Message), 
									ResourcesStrings.GetString("BACKUP_MEDIA_WRITE_ERROR_CAPTION"), 
									MessageBoxButtons.RetryCancel, 
									MessageBoxIcon.Question) == DialogResult.Cancel)
								{
									throw new CaltetoGeneralIOException(e);
								}
							}
						}
					}

				}while(freeSpaceAvailable < totalSpaceNeeded);
			}
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
		}
		#endregion

		#region Construction/Destruction
		/// <summary>
		/// The book set, books folder and title go to the base dialog. The backup folder and the
		/// remove-previous flag are kept here for the transfer step.
		/// </summary>
		public frmBooksBackupProgress(System.IO.DirectoryInfo BackupFolder, Hashtable BooksToProcess, string BooksFolder, string DataFolderTitle, bool RemovePreviousBackups) : 
			base(BooksToProcess, BooksFolder,DataFolderTitle)
		{
			_RemovePreviousBackups = RemovePreviousBackups;
			_BackupFolder = BackupFolder;
			InitializeComponent();
		}

		/// <summary>
		/// Builds only the controls; _BackupFolder stays null.
		/// </summary>
		private frmBooksBackupProgress():base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBooksBackupProgress));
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
			// 
			// cmdAbort
			// 
			this.cmdAbort.Name = "cmdAbort";
			// 
			// frmBooksBackupProgress
			// 
			this.Name = "frmBooksBackupProgress";
			this.ResumeLayout(false);

		}
		#endregion
	}

	/// <summary>
	/// happens when user doesn't have acces rights to back up location.
	/// </summary>
	public class CaltetoBackupLocationAccessDeniedException : EvviRioExceptionBase
	{
		/// <summary>
		/// The message template is loaded once for the type. It is formatted with the inner
		/// exception's message as {0}.
		/// </summary>
		private static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoBackupLocationAccessDeniedException_ERROR_TEXT");

		public override string Title
		{
			get
			{
				return ResourcesStrings.GetString("CaltetoBackupLocationAccessDeniedException_ERROR_TITLE");
			}
		}
		public override MessageBoxIcon Severity
		{
			get
			{
				return MessageBoxIcon.Warning;
			}
		}

		internal CaltetoBackupLocationAccessDeniedException(System.UnauthorizedAccessException Inner) : base(string.Format(MESSAGE, Inner.Message), Inner)
		{;}

	}

	/// <summary>
	/// happens when the destanation folder can't accept the files to bve backe up in one go
	/// </summary>
	public class CaltetoBackupNoSpaceException : EvviRioExceptionBase
	{
		/// <summary>
		/// The template takes the location as {0}, the space required as {1} and the space
		/// available as {2}.
		/// </summary>
		private static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoBackupNoSpaceException_ERROR_TEXT");
		/// <summary>
		/// These values are kept as public fields so a caller can read them without parsing the
		/// formatted message.
		/// </summary>
		public readonly string Location;
		public readonly long SpaceRequried;
		public readonly long SpaceAvailable;

		public override string Title
		{
			get
			{
				return ResourcesStrings.GetString("CaltetoBackupNoSpaceException_ERROR_TITLE");
			}
		}
		public override MessageBoxIcon Severity
		{
			get
			{
				return MessageBoxIcon.Warning;
			}
		}

		internal CaltetoBackupNoSpaceException(string Location, long SpaceRequired, long SpaceAvailable):base(string.Format(MESSAGE, Location, SpaceRequired, SpaceAvailable))
		{
			this.Location = Location;
			this.SpaceAvailable = SpaceAvailable;
			this.SpaceRequried = SpaceRequired;
		}
	}
}
