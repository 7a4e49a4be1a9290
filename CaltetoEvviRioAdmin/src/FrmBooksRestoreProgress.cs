/*
 * Restores one books entry from a single zip archive in ThreadProc, the overridden worker routine
 * of the progress base form. All entries are extracted into a hidden temp folder named by a new
 * GUID, and the files to restore are chosen from there. The current books files are copied into a
 * timestamped recovery subfolder, then the chosen files are copied over the books folder and one
 * manbooks.smt record is merged. The fields carry this state between steps, so
 * ExtractZippedFilesToTemp must run before SaveCopy and the copy loop. After a failure the
 * recovery copies are copied back, and the temp folder is removed on every path.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

using Calteto.Diagnostics;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Admin
{
	public class frmBooksRestoreProgress : frmBackupRestoreProgressBase
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// These three values are kept from the constructor: the prefix and suffix are joined with
		/// the base masks to select files, and _BooksSuffix also picks the manbooks.smt record.
		/// </summary>
		string _PackagePrefix = null;
		string _BooksSuffix = null;
		string _BooksShortTitle = null;
		ZipFile _ZipFile = null;

		/// <summary>
		/// Created by ExtractZippedFilesToTemp and deleted recursively by
		/// RemoveExtractZippedFilesFromTemp.
		/// </summary>
		DirectoryInfo _TempExtractLocation = null;
		/// <summary>
		/// Stays null until SaveCopy runs, so RecoverDataFiles and RemoveRecoveryFiles do nothing
		/// if the save step was never reached.
		/// </summary>
		DirectoryInfo _RecoveryFolder = null;
		/// <summary>
		/// Built by ExtractZippedFilesToTemp and copied into the books folder by the loop in
		/// ThreadProc.
		/// </summary>
		ArrayList _FilesToRestore = null;
		
		/// <summary>
		/// The base form receives a one-entry table keyed by the archive name instead of the
		/// archive itself.
		/// </summary>
		public frmBooksRestoreProgress(
			ZipFile ZipFileToProcess,
			string BooksFolder, string DataFolderTitle,
			string PackagePrefix, string BooksSuffix, string BooksShortTitle
		)
			:base(MakeHashTable(ZipFileToProcess), BooksFolder, DataFolderTitle)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_PackagePrefix = PackagePrefix;
				_BooksSuffix = BooksSuffix;
				_BooksShortTitle = BooksShortTitle;
				_ZipFile = ZipFileToProcess;

				InitializeComponent();
				Refresh();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Static because it runs in the base constructor call, before the instance fields are set.
		/// </summary>
		static Hashtable MakeHashTable(ZipFile RestoreFile)
		{
			Hashtable HashTable = new Hashtable(1);
			HashTable.Add(RestoreFile.Name, RestoreFile);
			return HashTable;
		}

		void ExtractFileFromZip(ZipEntry FileToExtract)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				int RetryCount = FIRST_RETRY;
				BinaryWriter FileW = null;
				BinaryReader ZipR = null;

				// The trailing separator makes the prefix test fail for a sibling folder whose
				// name merely starts with the same characters, such as "abc" against "abcd".
				string ExtractRoot = Path.GetFullPath(_TempExtractLocation.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				// GetFullPath collapses ".." segments, so an entry named "..\x" resolves outside
				// the root and is rejected below.
				string ExtractToFilePath = Path.GetFullPath(Path.Combine(ExtractRoot, FileToExtract.Name));

				if(!ExtractToFilePath.StartsWith(ExtractRoot, StringComparison.OrdinalIgnoreCase))
				{
					throw new InvalidDataException(string.Format(
						"Entry {0} in {1} does not resolve to a location inside {2}.",
						FileToExtract.Name,
						_ZipFile.Name,
						_TempExtractLocation.FullName
					));
				}

				// Each failure to open, read or write is traced and retried after RETRY_WAIT. The
				// counter is compared before it is incremented, so the exception is rethrown once
				// the counter has passed MAX_RETRIES.
				while(true)
				{
					try
					{
						// A partial file left by a failed attempt is removed, because
						// FileMode.CreateNew throws if the file exists.
						if(File.Exists(ExtractToFilePath))
						{
							File.Delete(ExtractToFilePath);
						}

						FileW = new BinaryWriter(File.Open(ExtractToFilePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None));
						ZipR = new BinaryReader(_ZipFile.GetInputStream(FileToExtract));

						// Copies in 1 MB blocks until Read returns zero or less.
						byte[] Data = new byte[1024*1024];
						while(true)
						{
							int Count = ZipR.Read(Data, 0, Data.Length);
							if(Count <=0)
							{
								break;
							}
							FileW.Write(Data, 0, Count);
						}
						break;
					}
					catch(Exception ex)
					{
						if(RetryCount++ > MAX_RETRIES)
						{
							// propagate exception up if retry count reached
							throw;
						}
						CaltetoDiag.TraceError(string.Format(
							"{0}\n occured while attempting to extact {1} from {2}.\nRetrying...", 
							ex.Message,
							FileToExtract.Name,
							_ZipFile.Name
						));
						Thread.Sleep(RETRY_WAIT);
					}
					finally
					{
						// Both streams are closed and nulled after every attempt, so the next
						// attempt opens fresh ones.
						if(FileW != null)
						{
							FileW.Close();
							FileW = null;
						}
						if(ZipR != null)
						{
							ZipR.Close();
							ZipR = null;
						}
					}
				}

				// rebuild the last write time.
				try
				{
					// The entry's stored timestamp is reapplied. A failure here is only traced and
					// does not fail the extraction.
					File.SetLastWriteTime(ExtractToFilePath, FileToExtract.DateTime);
				}
				catch (Exception ex)
				{
					CaltetoDiag.TraceError(string.Format("Could not set Last Write Time on restore file {0}, reason {1}", ExtractToFilePath, ex.Message));
				}
                
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Copies every file in the recovery folder back over the books folder. Failures are
		/// collected per file name and reported together in one message instead of stopping the
		/// loop.
		/// </summary>
		void RecoverDataFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			Hashtable RestoreErrors=null;
			try
			{
				RestoreErrors = new Hashtable();

				//	Copy back data from _RecoveryFolder if it exists
				if(_RecoveryFolder != null && _RecoveryFolder.Exists)
				{
					foreach(FileInfo Fi in _RecoveryFolder.GetFiles())
					{
						try
						{
							Fi.CopyTo(Path.Combine(_BooksFolder.FullName, Fi.Name), true);
						}
						catch(Exception ex)
						{
							RestoreErrors.Add(Fi.Name, ex);
						}
					}
				}

				//	Report errors if any occurred
				if(RestoreErrors.Count>0)
				{
					try
					{
						StringBuilder ErrorBuffer = new StringBuilder(
							string.Format(ResourcesStrings.GetString("RESTORE_FILES_NOT_RECOVERED_PART_ONE_TEXT"), RestoreErrors.Count)
						);
						ErrorBuffer.Append(Environment.NewLine);
						foreach(DictionaryEntry Dde in RestoreErrors)
						{
							ErrorBuffer.AppendFormat("{0}\n\t{1}\n", Dde.Key.ToString(), ((Exception)Dde.Value).Message);
						}
						ErrorBuffer.Append(ResourcesStrings.GetString("RESTORE_FILES_NOT_RECOVERED_PART_TWO_TEXT"));
						ShowMessage(
							this
							, ErrorBuffer.ToString()
							, ResourcesStrings.GetString("RESTORE_FILES_NOT_RECOVERED_CAPTION")
							, MessageBoxButtons.OK
							, MessageBoxIcon.Error
						);
					}
					catch(Exception ex)
					{
						// Errors while building or showing the message are reported, not rethrown,
						// because this method runs inside the failure handler of ThreadProc.
						ReportError(ex);
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Called only after a successful restore. A delete failure is traced and leaves the
		/// recovery folder in place.
		/// </summary>
		void RemoveRecoveryFiles()
		{
			CaltetoDiag.ProgTraceEnter();

			if(_RecoveryFolder != null && _RecoveryFolder.Exists)
			{
				try
				{
					_RecoveryFolder.Delete(true);
				}
				catch(Exception ex)
				{
					CaltetoDiag.TraceError(string.Format(
						"Unable to remove temp location {0} after restore, reason: -\n{1}", 
						_RecoveryFolder.FullName,
						ex.Message
					));
				}
			}

			CaltetoDiag.ProgTraceLeave();
		}

		void SaveCopy()
		{
			CaltetoDiag.ProgTraceEnter();
			string RecoveryFolderName = string.Empty;
			ArrayList RecoveryFiles = null;

			try
			{
				// Colons are replaced because ':' is not allowed in Windows file names.
				RecoveryFolderName = DateTime.Now.ToLongDateString()+" "+DateTime.Now.ToLongTimeString().Replace(':', '_');

				_RecoveryFolder = _BooksFolder.CreateSubdirectory(RecoveryFolderName);
				RecoveryFiles = new ArrayList(100);

				// Saves this books entry's files and both package file sets, the same groups that
				// ExtractZippedFilesToTemp can restore.
				RecoveryFiles.AddRange(GetFiles(_BooksFolder, BOOKS_MASK+_BooksSuffix));
				RecoveryFiles.AddRange(GetFiles(_BooksFolder, _PackagePrefix+PACKAGE_MASK));
				RecoveryFiles.AddRange(GetFiles(_BooksFolder, _PackagePrefix+PACKAGE_000_MASK));
		
				OnDialogThread(delegate { pbFileProgress.Maximum = RecoveryFiles.Count; });
				OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });

				foreach(FileInfo Fi in RecoveryFiles)
				{
					
					OnDialogThread(delegate { lblFilesProgress.Text = Fi.Name; });
					
					// No overwrite is needed, because the recovery subfolder was just created.
					Fi.CopyTo(Path.Combine(_RecoveryFolder.FullName, Fi.Name));

					//	Update progress bar
					OnDialogThread(delegate { pbFileProgress.Value += 1; });
				}

			}
			catch (Exception ex)
			{
				// Any failure is wrapped and propagates to ThreadProc, whose failure handler then
				// copies back whatever files were already saved.
				throw new CaltetoGeneralIOException(ex, "Books Restore");					
			}
			finally
			{
				// The label and progress bar are reset whether the copy succeeded or not.
				OnDialogThread(delegate { lblFilesProgress.Text = string.Empty; });
				OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
				if (RecoveryFiles != null)
				{
					RecoveryFiles.Clear();
					RecoveryFiles = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		void ExtractZippedFilesToTemp()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// create the temp extract folder.
				_TempExtractLocation = new DirectoryInfo(
					Path.Combine(WinAPI.GetTempPath(), Guid.NewGuid().ToString())
				);
				_TempExtractLocation.Create();
				// The hidden attribute is added on top of the folder's existing attributes.
				_TempExtractLocation.Attributes |= FileAttributes.Hidden;

				while (true)
				{
					try
					{
						OnDialogThread(delegate { lblBooksProgress.Text = "Extracting...."; });
						OnDialogThread(delegate { lblBooksProgress.Text = _ZipFile.Name; });
						OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
						// In SharpZipLib, ZipFile.Size is the entry count, so the bar advances by
						// one per extracted entry.
						OnDialogThread(delegate { pbFileProgress.Maximum = _ZipFile.Size; });

						//	Extract zip into temp folder
						foreach(ZipEntry Ze in _ZipFile)
						{
							ExtractFileFromZip(Ze);

							OnDialogThread(delegate { lblFilesProgress.Text = Ze.Name; });
							OnDialogThread(delegate { pbFileProgress.Value += 1; });
						}
						OnDialogThread(delegate { pbBooksProgress.Value = pbBooksProgress.Maximum; });
                        
						//	Initialize files to restore.
						_FilesToRestore = new ArrayList(_TempExtractLocation.GetFiles().Length);

					    // An empty books folder gets every extracted file. Otherwise only this
					    // books entry's files are restored, and the shared package files are added
					    // only if the user answers Yes (the default is No).
					    if (_BooksFolder.GetFiles().Length == 0)
							_FilesToRestore.AddRange(_TempExtractLocation.GetFiles());
						else
						{
							FileInfo[] Files=null;
							FileInfo[] Files000=null;

							// Files is reused: it first holds the books files, then the package
							// files.
							Files = GetFiles(_TempExtractLocation, BOOKS_MASK+_BooksSuffix);
							_FilesToRestore.AddRange(Files);
							Files = GetFiles(_TempExtractLocation, _PackagePrefix+PACKAGE_MASK);
							Files000 = GetFiles(_TempExtractLocation, _PackagePrefix+PACKAGE_000_MASK);

							if(Files.Length + Files000.Length > 0)
							{
								if (ShowMessage(
									this,
									ResourcesStrings.GetString("PROMPT_RESTORE_GLOBAL_FILES_TEXT"),
									ResourcesStrings.GetString("PROMPT_RESTORE_GLOBAL_FILES_CAPTION"),
									MessageBoxButtons.YesNo, MessageBoxIcon.Question,
									MessageBoxDefaultButton.Button2
									) == DialogResult.Yes					
								)
								{
									//	Include shared files to copy from temp folder to books folder
									if(Files.Length > 0)
									{
										_FilesToRestore.AddRange(Files);
									}
									if(Files000.Length> 0)
									{
										_FilesToRestore.AddRange(Files000);
									}
									//	Restore MANPACKS.SMT
									FileInfo[] Mpack = _TempExtractLocation.GetFiles("MANPACKS.SMT");
									// MANPACKS.SMT is added only when exactly one match is found.
									if(Mpack.Length == 1)
									{
										_FilesToRestore.Add(Mpack[0]);
									}
								}
							}
						}

						OnDialogThread(delegate { lblBooksProgress.Text = string.Empty; });
						break;
					}
					catch(Exception ex)
					{
                        // On Cancel the error propagates. On Retry the whole extraction reruns
                        // into the same temp folder, which works because ExtractFileFromZip
                        // deletes files left by the earlier pass and _FilesToRestore is rebuilt
                        // from scratch.
                        if(ShowMessage(
							this,
							string.Format(
								ResourcesStrings.GetString("RESTORE_BOOKS_EXTRACT_UNEXPECTED_ERROR_TEXT"),
								_DataFolderTitle,
								_ZipFile.Name,
								_TempExtractLocation.FullName,
								ex.Message,
								_TempExtractLocation.Root.FullName
							),
							ResourcesStrings.GetString("RESTORE_BOOKS_UNEXPECTED_ERROR_CAPTION"),
							MessageBoxButtons.RetryCancel, MessageBoxIcon.Question
						) == DialogResult.Cancel
						)
						{
							throw;
						}
						ReportError(ex);
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		void RemoveExtractZippedFilesFromTemp()
		{
			CaltetoDiag.ProgTraceEnter();

			if(_TempExtractLocation != null && _TempExtractLocation.Exists)
			{
				try
				{
					_TempExtractLocation.Delete(true);
				}
				catch(Exception ex)
				{
					CaltetoDiag.TraceWarning(string.Format(
						"Could not remove Extect Folder, {0}, after restore, Reason :-\n{1}", 
						_TempExtractLocation.FullName,
						ex.Message
					));
				}
			}

			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Handles three cases. If the books folder lacks exactly one manbooks.smt but the archive
		/// has one, the whole file is copied in. If both exist, one record is merged. If the
		/// archive has none, a warning is only traced.
		/// </summary>
		void ProcessManBooksFile()
		{
			CaltetoDiag.ProgTraceEnter();

			// deal with possible corruption of manbooks.smt
			if (
				_BooksFolder.GetFiles("manbooks.smt").Length != 1
				&&
				_TempExtractLocation.GetFiles("manbooks.smt").Length == 1
			)
			{
				_TempExtractLocation.GetFiles("manbooks.smt")[0].CopyTo(Path.Combine(_BooksFolder.FullName, "manbooks.smt"));
			}
			else if(_TempExtractLocation.GetFiles("manbooks.smt").Length == 1)
			{
				ManBooks OriginalBooksFile = null;
				ManBooks SourceBooksFile = null;
				try
				{
					OriginalBooksFile = new ManBooks(_BooksFolder.FullName);
					SourceBooksFile = new ManBooks(_TempExtractLocation.FullName);

					// make sure record number is large enough
					if(OriginalBooksFile.RecordCount < SourceBooksFile.RecordCount)
					{
						OriginalBooksFile.SetNumberOfRecords((uint)SourceBooksFile.RecordCount);
					}

					// set the record number to restore files from
					long RecordNumber = Base36.FromBase36(_BooksSuffix);
					OriginalBooksFile.RecordPosition = RecordNumber;
					SourceBooksFile.RecordPosition = RecordNumber;

					// The prefixes are compared before any field is copied, so a mismatched record
					// is never written.
					if (OriginalBooksFile.PackagePrefix != SourceBooksFile.PackagePrefix)
						throw new CaltetoPackageMismatchException(_BooksFolder.FullName, OriginalBooksFile.PackagePrefix, SourceBooksFile.PackagePrefix);

					// Do the fields.
					OriginalBooksFile.BooksShortTitle = SourceBooksFile.BooksShortTitle;
					OriginalBooksFile.Manger = SourceBooksFile.Manger;
					OriginalBooksFile.MenuRefresh = SourceBooksFile.MenuRefresh;
					OriginalBooksFile.Office = SourceBooksFile.Office;
					OriginalBooksFile.Owner = SourceBooksFile.Owner;
					OriginalBooksFile.RefreshVersion = SourceBooksFile.RefreshVersion;
					// Done now Write
					OriginalBooksFile.WriteRecord();
				}
				catch(Exception ex)
				{
					// The user is told, the error is traced, and it is rethrown so the retry
					// prompt in ThreadProc handles it.
					ShowMessage
						(
						this,
						string.Format
						(
						ResourcesStrings.GetString("RESTORE_ONE_OR_MORE_FILES_NOT_RESTORED_TEXT"),
						_BooksShortTitle, //0
						"manbooks.smt", //1
						ex.Message //2
						),
						"manbooks.smt" + ResourcesStrings.GetString("RESTORE_ONE_OR_MORE_FILES_NOT_RESTORED_CAPTION")
						, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					CaltetoDiag.TraceError(ex);
					throw;
				}
				finally
				{
					// Both record files are disposed whether the merge succeeded or failed.
					if(OriginalBooksFile != null)
					{
						OriginalBooksFile.Dispose();
						OriginalBooksFile = null;
					}
					if(SourceBooksFile != null)
					{
						SourceBooksFile.Dispose();
						SourceBooksFile = null;
					}
				}
			}
			else
			{
				CaltetoDiag.TraceWarning(string.Format(
					"{0} file not found in {1}, extracted from {2}, cannot alter current {0}",
					"manbooks.smt", _TempExtractLocation.FullName, _ZipFile.Name
				));
			}

			CaltetoDiag.ProgTraceLeave();
		}

		#region Dispose
		/// <summary>
		/// Drops the references to the recovery folder and the archive. The archive is not closed
		/// here.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				_RecoveryFolder = null;
				_ZipFile = null;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBooksRestoreProgress));
			this.SuspendLayout();
			// 
			// picCopy
			// 
			this.picCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.picCopy.Dock = System.Windows.Forms.DockStyle.None;
			this.picCopy.Name = "picCopy";
			// 
			// pbBooksProgress
			// 
			this.pbBooksProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pbBooksProgress.Dock = System.Windows.Forms.DockStyle.None;
			this.pbBooksProgress.Name = "pbBooksProgress";
			// 
			// lblBooksProgress
			// 
			this.lblBooksProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblBooksProgress.Dock = System.Windows.Forms.DockStyle.None;
			this.lblBooksProgress.Name = "lblBooksProgress";
			// 
			// lblFilesProgress
			// 
			this.lblFilesProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblFilesProgress.Dock = System.Windows.Forms.DockStyle.None;
			this.lblFilesProgress.Name = "lblFilesProgress";
			// 
			// pbFileProgress
			// 
			this.pbFileProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pbFileProgress.Dock = System.Windows.Forms.DockStyle.None;
			this.pbFileProgress.Name = "pbFileProgress";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(120, 154);
			// 
			// cmdAbort
			// 
			this.cmdAbort.Name = "cmdAbort";
			// 
			// frmBooksRestoreProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 154);
			this.Name = "frmBooksRestoreProgress";
			this.ResumeLayout(false);

		}
		#endregion
		#region Implementation
		/// <summary>
		/// Steps run in a fixed order: extract, save a recovery copy, copy the files in, merge
		/// manbooks.smt, then delete the recovery copy. A Cancel during extraction or a SaveCopy
		/// failure reaches the outer catch, which restores the saved files and sets the Abort
		/// result.
		/// </summary>
		protected override void ThreadProc()   
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				Cursor = Cursors.WaitCursor;
				
				//	Copy zip contents into temp location
				ExtractZippedFilesToTemp();
				//	Copy existing target db to ?<date> format.
				SaveCopy();

				//	Copy temp location contents into books folder
				while (true)
				{
					// Retry reruns the whole copy from the first file. Each copy overwrites, so
					// files copied by the earlier pass are simply replaced.
					try
					{

						OnDialogThread(delegate { lblBooksProgress.Text = _ZipFile.Name; });
						OnDialogThread(delegate { pbFileProgress.Value = PROGRESS_START; });
						OnDialogThread(delegate { pbFileProgress.Maximum = _FilesToRestore.Count; });

						//	Copy extracted files into books folder
						foreach(FileInfo Fi in _FilesToRestore)
						{
							Fi.CopyTo(Path.Combine(_BooksFolder.FullName, Fi.Name), true);
							OnDialogThread(delegate { lblFilesProgress.Text = Fi.Name; });
							OnDialogThread(delegate { pbFileProgress.Value += 1; });
						}
						OnDialogThread(delegate { pbBooksProgress.Value = pbBooksProgress.Maximum; });
						
						//	Process manbooks file
						ProcessManBooksFile();

						//	Remove recovery files if all done
						RemoveRecoveryFiles();

						// signal all done
						OnDialogThread(delegate { DialogResult = DialogResult.OK; });
						break;
					}
					catch(Exception ex)
					{
						if(ShowMessage(
							this,
							string.Format(
								ResourcesStrings.GetString("RESTORE_BOOKS_UNEXPECTED_ERROR_TEXT"),
								_DataFolderTitle, _ZipFile.Name, _BooksFolder.FullName
							),
							ResourcesStrings.GetString("RESTORE_BOOKS_UNEXPECTED_ERROR_CAPTION"),
							MessageBoxButtons.RetryCancel, MessageBoxIcon.Question
						) == DialogResult.Cancel
						)
						{
							// Cancel sends the error to the outer catch, which restores the saved
							// files.
							throw;
						}
						ReportError(ex);
					}
				}
			}
			catch(Exception ex)
			{
				//	Recover original data
				RecoverDataFiles();
				
				//	Report failure to caller
				ReportError(ex);
				// Abort tells the caller that the restore failed.
				OnDialogThread(delegate { DialogResult = DialogResult.Abort; });
			}
			finally
			{
				//	remove temp folder. 
				RemoveExtractZippedFilesFromTemp();

				// The temp folder is removed and the cursor restored on success and failure alike.
				OnDialogThread(delegate { Cursor = Cursors.Default; });

			}

			// The form closes itself only when it was shown modally.
			OnDialogThread(delegate { if (Modal) Close(); });
			CaltetoDiag.ProgTraceLeave();
		}
		#endregion
	}
}
