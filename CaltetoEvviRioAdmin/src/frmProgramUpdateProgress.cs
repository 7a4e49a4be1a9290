namespace Calteto.EvviRio.Admin
{
	using System;
	using System.Configuration;
	using System.Threading;
	using System.Data;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using Calteto.Diagnostics;
	using ICSharpCode.SharpZipLib.Zip;
	using Calteto.EvviRio.IO;

	/// <summary>
	///  Update Program files
	/// </summary>
	internal class frmProgramUpdateProgress : Form
	{
		#region Constructor / Destructors

		internal frmProgramUpdateProgress()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion

		#region GUI code


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmProgramUpdateProgress));
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.IL = new System.Windows.Forms.ImageList(this.components);
			this.picZipFilesProgress = new System.Windows.Forms.PictureBox();
			this.lblZipFilesProgress = new System.Windows.Forms.Label();
			this.pbZipFilesProgress = new System.Windows.Forms.ProgressBar();
			this.sbMain = new System.Windows.Forms.StatusBar();
			this.sbpStatus = new System.Windows.Forms.StatusBarPanel();
			this.stbProgramFilesIcon = new System.Windows.Forms.StatusBarPanel();
			this.sbpProgramsFolder = new System.Windows.Forms.StatusBarPanel();
			this.panSourceZipFilesProgress = new System.Windows.Forms.Panel();
			this.picSourceZipFilesProgress = new System.Windows.Forms.PictureBox();
			this.lblSourceZipFilesProgress = new System.Windows.Forms.Label();
			this.pbSourceZipFilesProgress = new System.Windows.Forms.ProgressBar();
			this.cmdAbort = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.stbProgramFilesIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgramsFolder)).BeginInit();
			this.panSourceZipFilesProgress.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(0, 24);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(80, 84);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox2.TabIndex = 11;
			this.pictureBox2.TabStop = false;
			// 
			// IL
			// 
			this.IL.ImageSize = new System.Drawing.Size(16, 16);
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			this.IL.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// picZipFilesProgress
			// 
			this.picZipFilesProgress.BackColor = System.Drawing.Color.Transparent;
			this.picZipFilesProgress.Enabled = false;
			this.picZipFilesProgress.Image = ((System.Drawing.Image)(resources.GetObject("picZipFilesProgress.Image")));
			this.picZipFilesProgress.Location = new System.Drawing.Point(80, 72);
			this.picZipFilesProgress.Name = "picZipFilesProgress";
			this.picZipFilesProgress.Size = new System.Drawing.Size(46, 32);
			this.picZipFilesProgress.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picZipFilesProgress.TabIndex = 18;
			this.picZipFilesProgress.TabStop = false;
			// 
			// lblZipFilesProgress
			// 
			this.lblZipFilesProgress.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblZipFilesProgress.Location = new System.Drawing.Point(120, 72);
			this.lblZipFilesProgress.Name = "lblZipFilesProgress";
			this.lblZipFilesProgress.Size = new System.Drawing.Size(312, 32);
			this.lblZipFilesProgress.TabIndex = 17;
			this.lblZipFilesProgress.UseMnemonic = false;
			// 
			// pbZipFilesProgress
			// 
			this.pbZipFilesProgress.Location = new System.Drawing.Point(120, 104);
			this.pbZipFilesProgress.Name = "pbZipFilesProgress";
			this.pbZipFilesProgress.Size = new System.Drawing.Size(320, 16);
			this.pbZipFilesProgress.TabIndex = 16;
			// 
			// sbMain
			// 
			this.sbMain.Location = new System.Drawing.Point(0, 146);
			this.sbMain.Name = "sbMain";
			this.sbMain.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																					  this.sbpStatus,
																					  this.stbProgramFilesIcon,
																					  this.sbpProgramsFolder});
			this.sbMain.ShowPanels = true;
			this.sbMain.Size = new System.Drawing.Size(448, 16);
			this.sbMain.SizingGrip = false;
			this.sbMain.TabIndex = 19;
			// 
			// sbpStatus
			// 
			this.sbpStatus.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Sunken;
			this.sbpStatus.MinWidth = 80;
			this.sbpStatus.Width = 80;
			// 
			// stbProgramFilesIcon
			// 
			this.stbProgramFilesIcon.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.stbProgramFilesIcon.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Sunken;
			this.stbProgramFilesIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("stbProgramFilesIcon.Icon")));
			this.stbProgramFilesIcon.MinWidth = 24;
			this.stbProgramFilesIcon.Width = 24;
			// 
			// sbpProgramsFolder
			// 
			this.sbpProgramsFolder.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpProgramsFolder.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Sunken;
			this.sbpProgramsFolder.Text = "****";
			this.sbpProgramsFolder.Width = 32;
			// 
			// panSourceZipFilesProgress
			// 
			this.panSourceZipFilesProgress.Controls.Add(this.picSourceZipFilesProgress);
			this.panSourceZipFilesProgress.Controls.Add(this.lblSourceZipFilesProgress);
			this.panSourceZipFilesProgress.Controls.Add(this.pbSourceZipFilesProgress);
			this.panSourceZipFilesProgress.Location = new System.Drawing.Point(80, 0);
			this.panSourceZipFilesProgress.Name = "panSourceZipFilesProgress";
			this.panSourceZipFilesProgress.Size = new System.Drawing.Size(368, 56);
			this.panSourceZipFilesProgress.TabIndex = 20;
			this.panSourceZipFilesProgress.Visible = false;
			// 
			// picSourceZipFilesProgress
			// 
			this.picSourceZipFilesProgress.Enabled = false;
			this.picSourceZipFilesProgress.Image = ((System.Drawing.Image)(resources.GetObject("picSourceZipFilesProgress.Image")));
			this.picSourceZipFilesProgress.Location = new System.Drawing.Point(4, 4);
			this.picSourceZipFilesProgress.Name = "picSourceZipFilesProgress";
			this.picSourceZipFilesProgress.Size = new System.Drawing.Size(32, 32);
			this.picSourceZipFilesProgress.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.picSourceZipFilesProgress.TabIndex = 18;
			this.picSourceZipFilesProgress.TabStop = false;
			// 
			// lblSourceZipFilesProgress
			// 
			this.lblSourceZipFilesProgress.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblSourceZipFilesProgress.Location = new System.Drawing.Point(44, 4);
			this.lblSourceZipFilesProgress.Name = "lblSourceZipFilesProgress";
			this.lblSourceZipFilesProgress.Size = new System.Drawing.Size(312, 32);
			this.lblSourceZipFilesProgress.TabIndex = 17;
			this.lblSourceZipFilesProgress.UseMnemonic = false;
			// 
			// pbSourceZipFilesProgress
			// 
			this.pbSourceZipFilesProgress.Location = new System.Drawing.Point(40, 40);
			this.pbSourceZipFilesProgress.Name = "pbSourceZipFilesProgress";
			this.pbSourceZipFilesProgress.Size = new System.Drawing.Size(320, 16);
			this.pbSourceZipFilesProgress.TabIndex = 16;
			// 
			// cmdAbort
			// 
			this.cmdAbort.Location = new System.Drawing.Point(392, 128);
			this.cmdAbort.Name = "cmdAbort";
			this.cmdAbort.Size = new System.Drawing.Size(56, 16);
			this.cmdAbort.TabIndex = 21;
			this.cmdAbort.TabStop = false;
			this.cmdAbort.Text = "&Abort";
			this.cmdAbort.Click += new System.EventHandler(this.OnAbortClick);
			// 
			// frmProgramUpdateProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(448, 162);
			this.ControlBox = false;
			this.Controls.Add(this.cmdAbort);
			this.Controls.Add(this.panSourceZipFilesProgress);
			this.Controls.Add(this.sbMain);
			this.Controls.Add(this.lblZipFilesProgress);
			this.Controls.Add(this.pbZipFilesProgress);
			this.Controls.Add(this.picZipFilesProgress);
			this.Controls.Add(this.pictureBox2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmProgramUpdateProgress";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.OnFormLoad);
			((System.ComponentModel.ISupportInitialize)(this.sbpStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.stbProgramFilesIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgramsFolder)).EndInit();
			this.panSourceZipFilesProgress.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Property to set ZIP Files
		/// </summary>
		internal Hashtable ZipFiles
		{
			set{ this._ZipFiles = value; }
		}

		/// <summary>
		/// Property to set the Program Files folder
		/// </summary>
		internal string ProgramFolder
		{
			set{ this._ProgramFolder = new DirectoryInfo(value); }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				this._ZipFiles = null;
				this._ProgramFolder = null;
				if(components != null)
				{
					components.Dispose();
				}

				if( this._Worker != null && this._Worker.IsAlive == true )
				{
					try{ this._Worker.Abort(); }
					catch(Exception){}
				}
			}
			base.Dispose( disposing );
		}

		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			this.CenterToParent();
			this.sbpStatus.Text = "Starting";
			this.sbpProgramsFolder.Text = this._ProgramFolder.FullName;
			this.pbSourceZipFilesProgress.Maximum = this._ZipFiles.Count;
			// Started here, once the dialog is being shown, so the worker cannot close it first.
			this.Start();
			CaltetoDiag.ProgTraceLeave();
		}
		private void OnAbortClick(object sender, System.EventArgs e)
		{
			if( this._Worker != null && this._Worker.IsAlive == true )
			{

				// Stop the thread that is zipping / unzipping
				try{ this._Worker.Abort(); }
				catch(Exception){}
			}

		}

		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.ImageList IL;
		private System.Windows.Forms.PictureBox picZipFilesProgress;
		private System.Windows.Forms.Label lblZipFilesProgress;
		private System.Windows.Forms.ProgressBar pbZipFilesProgress;
		private System.Windows.Forms.StatusBar sbMain;
		private System.Windows.Forms.StatusBarPanel sbpStatus;
		private System.Windows.Forms.StatusBarPanel stbProgramFilesIcon;
		private System.Windows.Forms.StatusBarPanel sbpProgramsFolder;
		private System.Windows.Forms.Panel panSourceZipFilesProgress;
		private System.Windows.Forms.PictureBox picSourceZipFilesProgress;
		private System.Windows.Forms.Label lblSourceZipFilesProgress;
		private System.Windows.Forms.ProgressBar pbSourceZipFilesProgress;
		private System.Windows.Forms.Button cmdAbort;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion


		#region Non GUI code

		#region Private helper methods

		/// <summary>
		/// Extract the Zip Library Files, at the same time updating the Progress Report
		/// </summary>
		/// <remarks>
		///  We extract the Zip Archives to the Temp Folder
		/// </remarks>
		private void ProcessZipFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				OnDialogThread(delegate { this.panSourceZipFilesProgress.Visible = true; });
				OnDialogThread(delegate { this.sbpStatus.Text = "Updating"; });

				// Set the main progress bar maximum to no of files to process
				OnDialogThread(delegate { this.pbSourceZipFilesProgress.Maximum = this._ZipFiles.Count; });

				// We have a generic Hashtable
				foreach(ZipFile z in this._ZipFiles.Values)
				{
					// Refresh progress text
					OnDialogThread(delegate { this.Refresh(); });
					OnDialogThread(delegate { this.lblSourceZipFilesProgress.Text = z.Name; });
			
					// Set the sub progress bar maximum to no of entries in archive to extract
					OnDialogThread(delegate { this.pbZipFilesProgress.Maximum = z.Size; });
				
					// Unzip file into Temp Folder
					System.Collections.IEnumerator Entries = z.GetEnumerator();
					// Reset sub progress bar for each zip
					OnDialogThread(delegate { pbZipFilesProgress.Value = PROGRESS_START; });
				
					while (Entries.MoveNext())
					{
						ZipEntry Entry = (ZipEntry)Entries.Current;
						// Do not extract directory entries
						if ( Entry.IsDirectory == false ) 
						{

							FileInfo TheFile = new System.IO.FileInfo(Entry.Name);
							OnDialogThread(delegate { this.lblZipFilesProgress.Text = TheFile.Name; });
							string DesitnationPathAndFileName = Path.Combine(this._TempDir.FullName, TheFile.Name);

							BinaryWriter DestinationFile = new BinaryWriter(System.IO.File.Create(DesitnationPathAndFileName));
							BinaryReader OriginalFile = null;
							try
							{
								// Compressed file data comes from the Zip Entry Stream
								OriginalFile = new BinaryReader(z.GetInputStream(Entry));
								// copy in 1MB chunks, overhead is too great for byte by byte copy
								const int MAX_BUFFER = 1048576;
								byte[] Buffer = new byte[MAX_BUFFER];
								while(true)
								{
									int BytesRead = OriginalFile.Read(Buffer, BUFFER_START, Buffer.Length);
									if(BytesRead <= 0)
									{
										// Reached end
										break;
									}
									DestinationFile.Write(Buffer, BUFFER_START, BytesRead);
								}
							}
							finally
							{
								// Reached end, or failed
								DestinationFile.Close();
								if(OriginalFile != null)
								{
									OriginalFile.Close();
								}
							}

							// Set the last write time the same as the Zip Entry
							try
							{
								System.IO.File.SetLastWriteTime(DesitnationPathAndFileName, Entry.DateTime );
							}
							catch(Exception ex)
							{
								CaltetoDiag.TraceError("Could not set Last Write Time on " + DesitnationPathAndFileName + Environment.NewLine + "Reason: -" + Environment.NewLine + ex.Message );
							}

							// Refresh extraction progress
							OnDialogThread(delegate { this.Refresh(); });
						} // end of directory entry check
						OnDialogThread(delegate { this.lblZipFilesProgress.Text = "Done."; });
						OnDialogThread(delegate { this.pbZipFilesProgress.Value++; });
					}
					// Done the sub progress
					OnDialogThread(delegate { this.lblSourceZipFilesProgress.Text = "Done."; });
					OnDialogThread(delegate { this.pbSourceZipFilesProgress.Value++; });
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Create the temp folder to hold the unzipping files
		/// </summary>
		private void SetupTempDir()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
                CaltetoDiag.TraceInfo("Attempting to Create " + Path.Combine(Path.GetTempPath(),TEMP_FOLDER_NAME));
                this._TempDir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), TEMP_FOLDER_NAME));
				// Ensure folder is empty!
				if(this._TempDir.Exists == true)
				{
					CaltetoDiag.TraceInfo("Removing existing " + this._TempDir.FullName);
					this._TempDir.Delete(true);
				}
				this._TempDir.Create();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Creates a zip file backup of the current program folder.
		/// </summary>
		private void ZipProgramDir()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string TempZipFilePath = System.IO.Path.GetTempFileName();
				ZipOutputStream StreamToZip = new ZipOutputStream(System.IO.File.Open(TempZipFilePath, FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite ));
				try
				{
					//
					// Zip up the current program folder ready for the update
					//
					StreamToZip.SetComment( string.Format("Program Backup started at {0} by {1} on workstation {2} "
						, DateTime.Now.ToString()
						, Environment.UserName
						, Environment.MachineName
						)
						);
					OnDialogThread(delegate { this.sbpStatus.Text = "Zipping backup"; });
					OnDialogThread(delegate { this.lblSourceZipFilesProgress.Text = TempZipFilePath; });

					// Work out progress
					FileInfo[] ProgramFiles = this._ProgramFolder.GetFiles();
					OnDialogThread(delegate { this.pbZipFilesProgress.Value = PROGRESS_START; });
					OnDialogThread(delegate { this.pbZipFilesProgress.Maximum = ProgramFiles.Length; });
					// Loop the files
					foreach( FileInfo TheFile in ProgramFiles)
					{
						OnDialogThread(delegate { this.Refresh(); });
						OnDialogThread(delegate { this.lblZipFilesProgress.Text = TheFile.Name; });
						StreamToZip.SetLevel(9);

						FileStream TheStreamToZip =  TheFile.OpenRead();
						try
						{ 
							byte[] TheFileAsBytes = new byte[TheStreamToZip.Length];
							TheStreamToZip.Read(TheFileAsBytes, BUFFER_START, TheFileAsBytes.Length);
							//
							// Create file in Zip
							//
							StreamToZip.PutNextEntry(new ZipEntry(TheFile.Name));
							StreamToZip.Write(TheFileAsBytes, BUFFER_START, TheFileAsBytes.Length);

							TheStreamToZip.Close();
							OnDialogThread(delegate { this.pbZipFilesProgress.Value++; });
						}
						finally
						{
							TheStreamToZip.Close();
							TheStreamToZip = null;
						} // end of file to zip
					} // End of foreach

					StreamToZip.Finish();
					OnDialogThread(delegate { this.Refresh(); });
					OnDialogThread(delegate { this.sbpStatus.Text = "Removing temp"; });
					OnDialogThread(delegate { this.lblZipFilesProgress.Text = string.Empty; });
				} // End of Zip
				finally
				{
					if ( StreamToZip != null )
					{
						StreamToZip.Close();
						StreamToZip = null;
					}
				}

				// Move zip to a backup folder
				FileInfo BackupZip = new System.IO.FileInfo(TempZipFilePath);
				// Lets try to use a well known format that allows for easier WILD card searching for updates.
				BackupZip.MoveTo( Path.Combine(this._BackupFolder.FullName, string.Format("{0} {1}.zip", Environment.UserName, DateTime.Now.ToString(@"yyyyMMddHHmmssfff"))) );
			}
			catch(Exception ex)
			{
				CaltetoDiag.TraceError("Could not Zip old files, reason: -" + ex.Message);
				throw;
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Create a backup folder to hold (zip files) of the old program files.
		/// </summary>
		private void PrepareBackFolder()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this._BackupFolder = new System.IO.DirectoryInfo(Path.Combine(this._ProgramFolder.FullName, BACKUP_FOLDER_NAME));
				if(this._BackupFolder.Exists == false)
				{
					CaltetoDiag.TraceInfo(string.Format("Backup folder, {0}, does not exist", this._BackupFolder.FullName));
					this._BackupFolder.Create();
					CaltetoDiag.TraceInfo(string.Format("Backup folder, {0}, created", this._BackupFolder.FullName));
				}
				else
				{
					//
					// Check how many backups and clean if more than allowed
					//
					const int DEFAULT_MAX_PROGRAM_BACKUPS = 10;	// Fall back if the config has an incorrect element name
					int MaxBackups = DEFAULT_MAX_PROGRAM_BACKUPS;
					try
					{
						MaxBackups = (int)new AppSettingsReader().GetValue("MAX_PROGRAM_BACKUPS", typeof(int));
					}
					catch(Exception)
					{
						// fall back and use default
					}

					// Refresh the folder cache
					this._BackupFolder.Refresh();
					// Ensure we only get zip files
					ArrayList sortedBackUps = new ArrayList(this._BackupFolder.GetFiles("*.zip"));
					// See if too many back ups
					if(sortedBackUps.Count > MaxBackups)
					{
						// Sort the Zip files, newest first
						sortedBackUps.Sort(new BackupZipsComparer());
						// Remove the oldest beyond the maximum
						for(int i = sortedBackUps.Count -1; i >= MaxBackups; i--)
						{
							// Wrap this in try catch in case the file is locked.
							try
							{
								FileInfo OldBackup = (FileInfo)sortedBackUps[i];
								OldBackup.Delete();
							}
							catch(Exception ex)
							{
								CaltetoDiag.TraceWarning(string.Format("Could not remove an old program backup folder, reason: - {0}", ex.Message));
							}
						} // End of loop
					} // End of more than maximun number of backups in folder check (i.e. old backups require cleaning)
				} // End of Backup Folder exists check
			} // End of outer try
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Does a join on the worker thread if it is still processing.
		/// </summary>
		internal virtual void WaitForWorkerToEnd()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if(this._Worker != null && this._Worker.IsAlive == true)
				{
					// Wait for the loading thread to join and die
					this._Worker.Join();
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Runs the worker's change to this dialog on the dialog's thread while it is up (see frmBackupRestoreProgressBase)
		/// </summary>
		private void OnDialogThread(MethodInvoker Change)
		{
			frmBackupRestoreProgressBase.OnDialogThread(this, Change);
		}

		/// <summary>
		/// Starts the worker thread
		/// </summary>
		internal virtual void Start()
		{
			// Kick off thread here because we need the dialog results (after the ctor)
			this._Worker = new Thread(new ThreadStart(ThreadProc));
			this._Worker.Start();
		}

		/// <summary>
		/// Moves the contents of the unzipped new files to the Program Files folder
		/// </summary>
		private void CopyUnZipFilesToProgram()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				FileInfo[] AllFiles = this._TempDir.GetFiles();
				OnDialogThread(delegate { this.pbZipFilesProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { this.lblZipFilesProgress.Text = string.Empty; });
				OnDialogThread(delegate { this.pbSourceZipFilesProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { this.pbSourceZipFilesProgress.Maximum = AllFiles.Length; });
				OnDialogThread(delegate { this.lblSourceZipFilesProgress.Text = string.Empty; });
				foreach(FileInfo f in AllFiles)
				{
					// The folder and file name must be the same
					string NewFile = System.IO.Path.Combine(this._ProgramFolder.FullName, f.Name);
					OnDialogThread(delegate { this.lblZipFilesProgress.Text = f.FullName; });
					OnDialogThread(delegate { this.lblSourceZipFilesProgress.Text = NewFile; });
					OnDialogThread(delegate { this.pbSourceZipFilesProgress.Value++; });
					while(true)
					{
						try
						{
							// Replace the existing file if it exists only
							WinAPI.ReplaceFile(f.FullName, NewFile);
							break;
						}
						catch(Exception ex)
						{
							string Message = string.Format("Could not replace file {0} with extracted file {1}.\nReason: -\n{2}", NewFile, f.FullName, ex.Message);
							CaltetoDiag.TraceError(Message);
							// Give them a chance to either retry coping or Abort. 
							// The files are all still in the TEMP folder
							DialogResult Result = DialogResult.None;
							OnDialogThread(delegate { Result = MessageBox.Show(Message, frmProgramUpdateProgress.Operation, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2); });
							if( Result == DialogResult.Ignore )
							{
								break;
							}
							else if( Result == DialogResult.Abort ) 
							{
								// Stop the thread
								throw;
							}
							// Else retry file replace
						} // Try catch
					} // End of Retry loop
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		/// <summary>
		/// The function called on the worker thread.
		/// </summary>
		private void ThreadProc()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				try
				{
					// Stop abortion
					OnDialogThread(delegate { this.cmdAbort.Enabled = false; });
					OnDialogThread(delegate { this.Cursor = Cursors.WaitCursor; });
					OnDialogThread(delegate { this.sbpStatus.Text = "Backing up"; });

					// Backup and prepare
					this.SetupTempDir();
					this.PrepareBackFolder();
					this.ZipProgramDir();

					// Perform the Update
					this.ProcessZipFiles();
					this.CopyUnZipFilesToProgram();
					this.CheckForMenuUpdates();
					OnDialogThread(delegate { this.sbpStatus.Text = "Finished"; });
					OnDialogThread(delegate { this.DialogResult = DialogResult.OK; });
				}
				catch(Exception ex)
				{
					//
					// Declare failure early
					//
					OnDialogThread(delegate { this.DialogResult = DialogResult.Abort; });

					if( (ex is System.Threading.ThreadAbortException) == false )
					{
						OnDialogThread(delegate { CaltetoDiag.ProcessTopLevelError(ex); });
					}
					else
					{
						// Humour user, they aborted
						OnDialogThread(delegate { MessageBox.Show(this, ResourcesStrings.GetString("PROGRAM_UPDATE_ABORTED_BY_USER_TEXT"), ResourcesStrings.GetString("PROGRAM_UPDATE_ABORTED_BY_USER_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Information); });
					}
				}
				// Note the temp folder may still be in use in the above catch clause, must delete here
				finally
				{
					try
					{
						if(this._TempDir != null && this._TempDir.Exists == true)
						{
							this._TempDir.Delete(true);
						}
					}
					catch(Exception ex)
					{
						CaltetoDiag.TraceError("Error trying to delete partially installed program files." + Environment.NewLine + ex.Message );
					}
					OnDialogThread(delegate { this.Cursor = Cursors.Default; });
					OnDialogThread(delegate { if (this.Modal) this.Close(); });
				}
			} // end of top try
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void CheckForMenuUpdates()
		{
			CaltetoDiag.ProgTraceEnter();

			// The updates that we need to check for
			Hashtable MenuUpdates = null;
			ArrayList DataFolders = null;

			try
			{
				OnDialogThread(delegate { this.sbpStatus.Text = "Setting Refresh"; });

				// Need to see if the installer contains any Menu Updates first, 
				// if it doesn't we don't bother trying to update anything.
				MenuUpdates = new Hashtable(this._ZipFiles.Count);
				foreach(ZipFile z in this._ZipFiles.Values)
				{
					if(z.ZipFileComment.ToUpper().IndexOf("MENU") > -1)
					{
						// Add to Menu Update List
						FileInfo MnuFile = new FileInfo(z.Name);
						MenuUpdates.Add(MnuFile.Name.Substring(2, 3), MnuFile.Name);
					}
				}

				DataFolders = new System.Collections.ArrayList();
				if(MenuUpdates.Count > 0)
				{						
					// Get all data folders
					DataFolders.Add(this._ProgramFolder.Parent);
					foreach(DirectoryInfo d in this._ProgramFolder.Parent.GetDirectories())
					{
						// Main Folder(s)
						DataFolders.Add(d);
						// Sub folders
						foreach(DirectoryInfo s in d.GetDirectories())
						{
							DataFolders.Add(s);
						}
					}
				}

				// Set the main progress bar maximum to no of folders to process
				OnDialogThread(delegate { this.pbSourceZipFilesProgress.Value = PROGRESS_START; });
				OnDialogThread(delegate { this.pbSourceZipFilesProgress.Maximum = DataFolders.Count; });

				// Now check for the need to make a menu update refresh
				foreach(DirectoryInfo DataFolder in DataFolders)
				{
					OnDialogThread(delegate { this.lblSourceZipFilesProgress.Text = DataFolder.FullName; });

					this.SetMenuForRefresh(DataFolder, MenuUpdates);
					OnDialogThread(delegate { this.pbSourceZipFilesProgress.Value++; });
				}
			}
			catch(Exception ex)
			{
				OnDialogThread(delegate { CaltetoDiag.ProcessTopLevelError(ex); });
			}

			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Determines and sets whether a refresh is required
		/// </summary>
		/// <param name="DataFolder">The folder to check</param>
		/// <param name="MenuUpdates">The available Menu updates</param>
		private void SetMenuForRefresh(DirectoryInfo DataFolder, Hashtable MenuUpdates)
		{
			CaltetoDiag.ProgTraceEnter();

			ManBooks BookFile = null;
			try
			{
				// Let windows repaint
				OnDialogThread(delegate { this.Refresh(); });
				// Ignore reserved folders
				if(frmSelectedFolders.IsReservedFolderName(DataFolder.Name) == false)
				{
					// Must have data files
					if(File.Exists(Path.Combine(DataFolder.FullName, "manbooks.smt")) == true)
					{
						BookFile = new ManBooks(DataFolder.FullName);
						OnDialogThread(delegate { this.pbZipFilesProgress.Value = PROGRESS_START; });
						OnDialogThread(delegate { this.pbZipFilesProgress.Maximum = (int)BookFile.RecordCount; });
		
						// For all books in this folder check whether a refresh is required
						for(int i = 1; i <= BookFile.RecordCount; i++)
						{
							// Get Package
							BookFile.RecordPosition = i;
							OnDialogThread(delegate { this.lblZipFilesProgress.Text = BookFile.PackagePrefix; });
							// Check for Menu Update
							if(MenuUpdates.ContainsKey(BookFile.PackagePrefix) == true)
							{
								BookFile.MenuRefresh = 1;
								BookFile.RefreshVersion += 1;
								BookFile.WriteRecord();
							}
							OnDialogThread(delegate { this.pbZipFilesProgress.Value++; });
							// Redraw Progress bar
							OnDialogThread(delegate { this.Refresh(); });
						} // End of line item check loop
					} // End of data file exists check
				} // End of Reserved Folder name check
			} // End of Try
			finally
			{
				if(BookFile != null)
				{
					BookFile.Dispose();
					BookFile = null;
				}
				CaltetoDiag.ProgTraceLeave();
			} // End of Finally
		} // End of SetMenuForRefresh()

		/// <summary>
		/// Comparison of two files based on last write time
		/// </summary>
		private class BackupZipsComparer : IComparer
		{
			#region IComparer Members

			// Compares in descending order e.g. 20, 10, 5
			public int Compare(object A, object B)
			{
				int CompareResult = 0;
				DateTime AFileDate = ((FileInfo)A).LastWriteTime;
				DateTime BFileDate = ((FileInfo)B).LastWriteTime;
				if( AFileDate > BFileDate )
				{
					CompareResult = -1;
				}
				else if( BFileDate > AFileDate )
				{
					CompareResult = 1;
				}
				return CompareResult;
			}

			#endregion
		}

		#endregion Private helper methods

		#region Attributes

		private Hashtable _ZipFiles = null;
		private DirectoryInfo _ProgramFolder = null;
		private DirectoryInfo _BackupFolder = null;
		private DirectoryInfo _TempDir = null;
		private Thread _Worker = null;
		private const string BACKUP_FOLDER_NAME = "Backup";	// The name of the backup folder
		private const string TEMP_FOLDER_NAME = "EvviRio.tmp";	// The name of the temp extraction folder
		public  const string Operation = "Program Update";	// Message box
		private const int PROGRESS_START = 0;
		private const int BUFFER_START = 0;

		#endregion Attributes

		#endregion Non GUI code
	}
}
