/*
 * Lists program update packages (zip files ending in "exe.zip") from a source folder the user
 * picks, and lets the user check which ones to apply to the Programs folder under a root folder.
 * Each row compares the count and description in the package's zip comment with the first line of
 * the installed PVER.EXE file. Each row's Tag keeps an open ZipFile until DisposeSelectedZipFiles
 * closes it, which happens before the list is refilled and when the form is disposed. Checking
 * rows keeps the Update button and the status bar count current. Update warns about downgrades,
 * asks for confirmation, then passes the chosen zip files to a progress dialog whose result
 * becomes this dialog's result.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

using Calteto.EvviRio;
using Calteto.EvviRio.GUI;
using Calteto.Diagnostics;

#endregion

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Dialog for selecting and applying program update packages.
	/// </summary>
	public class frmProgramUpdate : System.Windows.Forms.Form
	{
		#region Progam Members

		#region Private Fields
		/// <summary>
		/// Used as the window title and as the caption of the dialog's message boxes.
		/// </summary>
		public static readonly string Operation = "Program Update";
		public const string PROGRAM_FOLDER_NAME = "Programs";
		/// <summary>
		/// Compared case-insensitively with each package code, and a match is pre-checked only when
		/// that package already has an installed PVER.EXE.
		/// </summary>
		private string _DefaultPackage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblProgramFolder;
		private System.Windows.Forms.PictureBox pictureBox1;
		private SortedColumnHeader chPackage;
		private System.Windows.Forms.Button cmdUpdate;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Label lblSourceFolder;
		private System.Windows.Forms.ToolTip FormToolTip;
		private System.Windows.Forms.ListView lvPogramUpdates;
		private EvviRio.GUI.SortedColumnHeader chFileDateTime;
		private EvviRio.GUI.SortedColumnHeader chNewComment;
		private EvviRio.GUI.SortedColumnHeader chNewCount;
		private EvviRio.GUI.SortedColumnHeader chCurrentCount;
		private EvviRio.GUI.SortedColumnHeader chCurrentComment;
		private System.Windows.Forms.LinkLabel lblSource;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel sbpZipIcon;
		private System.Windows.Forms.StatusBarPanel sbpSelected;
		private System.Windows.Forms.StatusBarPanel sbpSelectedText;
		private System.Windows.Forms.ImageList IL;
		private EvviRio.GUI.SortLabel lblSortDirection;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Stays null if the constructor throws, and Dispose clears it.
		/// </summary>
		private DirectoryInfo _ProgramFolder = null;
		private DirectoryInfo _RootFolder = null;
		#endregion

		#region Public Properties
		public DirectoryInfo ProgramFolder
		{
			get
			{ 
				return _ProgramFolder; 
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The constructor throws CaltetoNoProgramFolderException before InitializeComponent runs
		/// if the Programs subfolder of RootFolder does not exist.
		/// </summary>
		public frmProgramUpdate(string RootFolder, string DefaultPackage)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_DefaultPackage = DefaultPackage;
				_RootFolder = new DirectoryInfo(RootFolder);
				_ProgramFolder = new DirectoryInfo( Path.Combine(RootFolder,PROGRAM_FOLDER_NAME));
				if (!_ProgramFolder.Exists)
				{
					throw new CaltetoNoProgramFolderException(_ProgramFolder.FullName);
				}
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();

				// Overrides the designer's string type and Descending direction for the date
				// column. SortColumns flips the direction before sorting, so the sort started by
				// OnFormLoad on this column runs Descending.
				chFileDateTime.ValueType = Type.GetType("System.DateTime");
				chFileDateTime.SortDirection = SortOrder.Ascending;
				lvPogramUpdates.ListViewItemSorter = new ListViewItemComparer();
				this.Text = Operation;
			}
			finally
			{CaltetoDiag.ProgTraceLeave();}
		}
		#endregion
		#endregion

		#region Protected Methods
		protected override void Dispose(bool disposing)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (disposing)
				{
					// Closes the zip files held in the item Tags while the list view still exists,
					// before the components container is disposed.
					DisposeSelectedZipFiles();
					if (components != null)
						components.Dispose();
					_ProgramFolder = null;
					_RootFolder = null;
				}
				base.Dispose (disposing);
			}
			finally
			{CaltetoDiag.ProgTraceLeave();}
		}
		#endregion

		#region Private Methods
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmProgramUpdate));
			this.label1 = new System.Windows.Forms.Label();
			this.lblProgramFolder = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lvPogramUpdates = new System.Windows.Forms.ListView();
			this.chPackage = new EvviRio.GUI.SortedColumnHeader();
			this.chFileDateTime = new EvviRio.GUI.SortedColumnHeader();
			this.chNewCount = new EvviRio.GUI.SortedColumnHeader();
			this.chNewComment = new EvviRio.GUI.SortedColumnHeader();
			this.chCurrentCount = new EvviRio.GUI.SortedColumnHeader();
			this.chCurrentComment = new EvviRio.GUI.SortedColumnHeader();
			this.cmdUpdate = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.lblSourceFolder = new System.Windows.Forms.Label();
			this.FormToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.lblSource = new System.Windows.Forms.LinkLabel();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.sbpZipIcon = new System.Windows.Forms.StatusBarPanel();
			this.sbpSelected = new System.Windows.Forms.StatusBarPanel();
			this.sbpSelectedText = new System.Windows.Forms.StatusBarPanel();
			this.IL = new System.Windows.Forms.ImageList(this.components);
			this.lblSortDirection = new EvviRio.GUI.SortLabel();
			((System.ComponentModel.ISupportInitialize)(this.sbpZipIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSelected)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSelectedText)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Location = new System.Drawing.Point(88, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Program Folder";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblProgramFolder
			// 
			this.lblProgramFolder.BackColor = System.Drawing.Color.Transparent;
			this.lblProgramFolder.Location = new System.Drawing.Point(176, 8);
			this.lblProgramFolder.Name = "lblProgramFolder";
			this.lblProgramFolder.Size = new System.Drawing.Size(512, 16);
			this.lblProgramFolder.TabIndex = 5;
			this.lblProgramFolder.Text = "****";
			this.lblProgramFolder.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblProgramFolder.UseMnemonic = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Enabled = false;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(88, 88);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// lvPogramUpdates
			// 
			this.lvPogramUpdates.Activation = System.Windows.Forms.ItemActivation.TwoClick;
			this.lvPogramUpdates.AutoArrange = false;
			this.lvPogramUpdates.CheckBoxes = true;
			this.lvPogramUpdates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							   this.chPackage,
																							   this.chFileDateTime,
																							   this.chNewCount,
																							   this.chNewComment,
																							   this.chCurrentCount,
																							   this.chCurrentComment});
			this.lvPogramUpdates.FullRowSelect = true;
			this.lvPogramUpdates.GridLines = true;
			this.lvPogramUpdates.Location = new System.Drawing.Point(0, 96);
			this.lvPogramUpdates.MultiSelect = false;
			this.lvPogramUpdates.Name = "lvPogramUpdates";
			this.lvPogramUpdates.Size = new System.Drawing.Size(728, 176);
			this.lvPogramUpdates.TabIndex = 0;
			this.FormToolTip.SetToolTip(this.lvPogramUpdates, "Check the Package box to include the the Package for Updating");
			this.lvPogramUpdates.View = System.Windows.Forms.View.Details;
			this.lvPogramUpdates.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnProgramUpdateKeyPress);
			this.lvPogramUpdates.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			this.lvPogramUpdates.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnProgramUpdateItemCheck);
			// 
			// chPackage
			// 
			this.chPackage.SortDirection = System.Windows.Forms.SortOrder.Descending;
			this.chPackage.Text = "Package";
			this.chPackage.ValueType = typeof(string);
			this.chPackage.Width = 56;
			// 
			// chFileDateTime
			// 
			this.chFileDateTime.SortDirection = System.Windows.Forms.SortOrder.Descending;
			this.chFileDateTime.Text = "New Date";
			this.chFileDateTime.ValueType = typeof(string);
			this.chFileDateTime.Width = 102;
			// 
			// chNewCount
			// 
			this.chNewCount.SortDirection = System.Windows.Forms.SortOrder.Descending;
			this.chNewCount.Text = "New Count";
			this.chNewCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chNewCount.ValueType = typeof(string);
			this.chNewCount.Width = 73;
			// 
			// chNewComment
			// 
			this.chNewComment.SortDirection = System.Windows.Forms.SortOrder.Descending;
			this.chNewComment.Text = "New Comment";
			this.chNewComment.ValueType = typeof(string);
			this.chNewComment.Width = 190;
			// 
			// chCurrentCount
			// 
			this.chCurrentCount.SortDirection = System.Windows.Forms.SortOrder.Descending;
			this.chCurrentCount.Text = "Installed Count";
			this.chCurrentCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chCurrentCount.ValueType = typeof(string);
			this.chCurrentCount.Width = 85;
			// 
			// chCurrentComment
			// 
			this.chCurrentComment.SortDirection = System.Windows.Forms.SortOrder.Descending;
			this.chCurrentComment.Text = "Installed Comment";
			this.chCurrentComment.ValueType = typeof(string);
			this.chCurrentComment.Width = 216;
			// 
			// cmdUpdate
			// 
			this.cmdUpdate.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.cmdUpdate.Enabled = false;
			this.cmdUpdate.Location = new System.Drawing.Point(0, 296);
			this.cmdUpdate.Name = "cmdUpdate";
			this.cmdUpdate.Size = new System.Drawing.Size(56, 24);
			this.cmdUpdate.TabIndex = 2;
			this.cmdUpdate.Text = "Update";
			this.cmdUpdate.Click += new System.EventHandler(this.OnUpdateClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(672, 296);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(56, 24);
			this.cmdCancel.TabIndex = 3;
			this.cmdCancel.Text = "Cancel";
			// 
			// lblSourceFolder
			// 
			this.lblSourceFolder.BackColor = System.Drawing.Color.Transparent;
			this.lblSourceFolder.Location = new System.Drawing.Point(176, 40);
			this.lblSourceFolder.Name = "lblSourceFolder";
			this.lblSourceFolder.Size = new System.Drawing.Size(512, 32);
			this.lblSourceFolder.TabIndex = 7;
			this.lblSourceFolder.Text = "****";
			this.lblSourceFolder.UseMnemonic = false;
			// 
			// lblSource
			// 
			this.lblSource.Image = ((System.Drawing.Image)(resources.GetObject("lblSource.Image")));
			this.lblSource.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblSource.Location = new System.Drawing.Point(88, 32);
			this.lblSource.Name = "lblSource";
			this.lblSource.Size = new System.Drawing.Size(80, 32);
			this.lblSource.TabIndex = 6;
			this.lblSource.TabStop = true;
			this.lblSource.Text = "Source Folder";
			this.lblSource.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.FormToolTip.SetToolTip(this.lblSource, "Select the source location for the Program Updates Ctrl+O");
			this.lblSource.UseMnemonic = false;
			this.lblSource.Click += new System.EventHandler(this.OnSourceFolderClick);
			// 
			// statusBar1
			// 
			this.statusBar1.Dock = System.Windows.Forms.DockStyle.None;
			this.statusBar1.Location = new System.Drawing.Point(0, 272);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.sbpZipIcon,
																						  this.sbpSelected,
																						  this.sbpSelectedText});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(688, 16);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 1;
			// 
			// sbpZipIcon
			// 
			this.sbpZipIcon.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.sbpZipIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpZipIcon.Icon")));
			this.sbpZipIcon.MinWidth = 16;
			this.sbpZipIcon.Width = 16;
			// 
			// sbpSelected
			// 
			this.sbpSelected.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpSelected.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpSelected.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.sbpSelected.MinWidth = 1;
			this.sbpSelected.Text = "0";
			this.sbpSelected.Width = 20;
			// 
			// sbpSelectedText
			// 
			this.sbpSelectedText.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
			this.sbpSelectedText.Text = "Selected";
			// 
			// IL
			// 
			this.IL.ImageSize = new System.Drawing.Size(16, 16);
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			this.IL.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lblSortDirection
			// 
			this.lblSortDirection.BackColor = System.Drawing.Color.Transparent;
			this.lblSortDirection.Col = 4;
			this.lblSortDirection.ImageIndex = 0;
			this.lblSortDirection.ImageList = this.IL;
			this.lblSortDirection.Location = new System.Drawing.Point(339, 296);
			this.lblSortDirection.Name = "lblSortDirection";
			this.lblSortDirection.Size = new System.Drawing.Size(12, 12);
			this.lblSortDirection.TabIndex = 8;
			this.lblSortDirection.UseMnemonic = false;
			this.lblSortDirection.Visible = false;
			// 
			// frmProgramUpdate
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(730, 323);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.lblSortDirection);
			this.Controls.Add(this.lblSource);
			this.Controls.Add(this.lblSourceFolder);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdUpdate);
			this.Controls.Add(this.lvPogramUpdates);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.lblProgramFolder);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmProgramUpdate";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyDown);
			this.Load += new System.EventHandler(this.OnFormLoad);
			((System.ComponentModel.ISupportInitialize)(this.sbpZipIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSelected)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSelectedText)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Splits "count:description" at the first colon. For example "12:Fixed totals" gives Count
		/// "12" and Description "Fixed totals". A string with no colon gives an empty Count and the
		/// whole string as Description.
		/// </summary>
		struct CommentLine
		{
			public readonly string Count;
			public readonly string Description;
			public CommentLine(string Comment)
			{
				try
				{	CaltetoDiag.ProgTraceEnter();
					int n = Comment.IndexOf(':');
					if (n != -1)
					{
						Count = Comment.Substring(0, n);
						Description = Comment.Substring(n + 1);
					}
					else
					{
						Count = string.Empty;
						Description = Comment;
					}
				}
				finally
				{CaltetoDiag.ProgTraceLeave();}

			}

		}
		/// <summary>
		/// Repeats the folder browser while the result is Retry, which is set when the chosen
		/// folder has no packages. It returns OK after the list is refilled, or Cancel, and reports
		/// any exception and returns the result reached so far.
		/// </summary>
		private DialogResult SelectSourceFolder()
		{
			CaltetoDiag.ProgTraceEnter();
			DialogResult DR = DialogResult.Cancel;
			FolderBrowserDialog Select = null;
			
			try
			{
				Select = new FolderBrowserDialog();
				Select.ShowNewFolderButton = false;
				Select.Description = "Select Location Containing the Program Updates";
				do
				{
					// Set again on every pass because the remembered path changes only after a
					// folder with packages is chosen.
					Select.SelectedPath = TheApp.LastProgramUpdatePathSelected;
					DR = Select.ShowDialog(this);
					if (DR == DialogResult.OK)
					{
						FileInfo[] UpdateFiles = new DirectoryInfo(Select.SelectedPath).GetFiles("*exe.zip");

						if (UpdateFiles.Length > 0)
						{
							// The old rows and their open zips go first. New rows start unchecked,
							// so the count and Update button are reset here.
							DisposeSelectedZipFiles();
							cmdUpdate.Enabled = false;
							sbpSelected.Text = "0";
							foreach (FileInfo fi in UpdateFiles)
							{

								ZipFile zipFile = new ZipFile(fi.FullName);
								// The package code is the three characters from index 2 of the
								// file name, so "xxABCexe.zip" gives "ABC". The "*exe.zip" pattern
								// keeps names long enough for this.
								string Package = fi.Name.Substring(2, 3);

								ListViewItem item = lvPogramUpdates.Items.Add(Package);
								item.ForeColor = SystemColors.GrayText;
								item.Tag = zipFile;
								// Subitem order is date (1), new count (2), new comment (3),
								// installed count (4) and installed comment (5). UpdatePrograms
								// reads indexes 2 and 4.
								item.SubItems.Add(fi.LastWriteTime.ToShortDateString() + " " + fi.LastWriteTime.ToShortTimeString());
								CommentLine NewComment = new CommentLine(zipFile.ZipFileComment);
								item.SubItems.Add(NewComment.Count);
								item.SubItems.Add(NewComment.Description);
								string InstalledProgram = Path.Combine(_ProgramFolder.FullName,Package+"PVER.EXE");
								if (File.Exists(InstalledProgram))
								{
									StreamReader Reader = File.OpenText(InstalledProgram);
									CommentLine InstalledComment;
									try
									{
										// An empty file makes ReadLine return null, so
										// string.Empty is passed to keep CommentLine from
										// dereferencing null.
										InstalledComment = new CommentLine(	Reader.ReadLine() ?? string.Empty);
									}
									finally
									{
										Reader.Close();
										Reader = null;
									}
									item.SubItems.Add(InstalledComment.Count);
									item.SubItems.Add(InstalledComment.Description);
									if (item.Text.ToUpper() == _DefaultPackage.ToUpper())
									{
										// Setting Checked raises ItemCheck, which updates the
										// count, the Update button and the row colour.
										item.Checked = true;
									}
								}
								else
								{
									// Blank installed columns make the version parse in
									// UpdatePrograms fail, which leaves both versions at 0.
									item.SubItems.Add(string.Empty);
									item.SubItems.Add(string.Empty);
								}
							}
							lblSourceFolder.Text = Select.SelectedPath;
							if (lvPogramUpdates.SelectedItems.Count == 0)
							{
								// Selects the first row if none is selected.
								lvPogramUpdates.Items[0].Selected = true;
							}
							TheApp.LastProgramUpdatePathSelected = Select.SelectedPath;
						}
						else
						{
							MessageBox.Show(ResourcesStrings.GetString(		"FOLDER_CONTAINS_NO_UPDATES_TEXT"),
								Operation,
								MessageBoxButtons.OK,
								MessageBoxIcon.Information);
							// Retry sends the loop back to the folder browser after the message.
							DR = DialogResult.Retry;
						}
					}
				}
				while (DR == DialogResult.Retry);
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				if (Select != null){Select.Dispose();Select = null;}
			}
			CaltetoDiag.ProgTraceLeave();
			return DR;
		}
		private void OnSortDirectionClick(object sender, System.EventArgs e)
		{
			SortColumns(lblSortDirection.Col);
		}
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (SelectSourceFolder() == DialogResult.Cancel)
				{
					this.DialogResult = DialogResult.Cancel;
					// Cancelling the first folder choice closes the dialog. Moving the form far
					// off-screen keeps it out of view while it closes.
					this.Left         = -10000;
				}
				else
				{
					// Sorts by date and shows the program folder only once packages have been
					// loaded.
					SortColumns(chFileDateTime.Index);
					lblProgramFolder.Text = _ProgramFolder.FullName;
				}
			}
			catch (Exception ex)
			{
				CaltetoDiag.TraceError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// ItemCheck fires before the item's Checked state changes, so the loop counts the old
		/// states and the starting plus or minus one adds the pending change. With two rows checked
		/// and one being unchecked, -1 + 2 gives 1.
		/// </summary>
		private void OnProgramUpdateItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				lvPogramUpdates.Items[e.Index].Selected = true;
				if (e.NewValue != e.CurrentValue)
				{
					int CheckedCount = (e.NewValue == CheckState.Checked)?1:-1;
					foreach (ListViewItem item in lvPogramUpdates.Items)
					{
						if (item.Checked)
						{
							CheckedCount++;
						}
					}
					cmdUpdate.Enabled = (CheckedCount > 0);
					sbpSelected.Text = CheckedCount.ToString();
					lvPogramUpdates.Items[e.Index].ForeColor = (e.NewValue == CheckState.Checked)?SystemColors.WindowText:SystemColors.GrayText;
				}
			}
			catch (Exception ex)
			{
				CaltetoDiag.TraceError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		private void OnFormKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			// KeyPreview lets the form see Ctrl+O even when the list view has focus. Cancelling
			// the browser leaves the current list as it is.
			if (e.KeyCode == Keys.O && e.Modifiers == Keys.Control)
			{
				SelectSourceFolder();
			}
			CaltetoDiag.ProgTraceLeave();

		}
		private void OnUpdateClick(object sender, System.EventArgs e)
		{
			UpdatePrograms();
		}
		/// <summary>
		/// Builds a table of the checked zips keyed by zip name, asking about each downgrade along
		/// the way. A No answer stops the whole update before any confirmation is shown.
		/// </summary>
		private void UpdatePrograms()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string Programs = string.Empty;
				Hashtable htSelectedZipFiles = new Hashtable(lvPogramUpdates.CheckedItems.Count);
				bool UpdateOK = true;
				foreach (ListViewItem item in lvPogramUpdates.CheckedItems)
				{
					int NewVersion = 0;
					int InstalledVersion = 0;
					try
					{
						// If the new count fails to parse, both versions stay 0. If only the
						// installed count fails, the installed version is 0, so no downgrade
						// prompt appears.
						NewVersion = int.Parse(item.SubItems[2].Text);
						InstalledVersion = int.Parse(item.SubItems[4].Text);
					}
					catch(Exception x)
					{
						CaltetoDiag.TraceWarning(string.Format("{0} occured while Pasing {1} and {2}",x.Message,item.SubItems[2].Text,item.SubItems[4].Text));
					}

					// For example, a new count of 3 against an installed count of 5 prompts, and
					// the default button is No.
					if (NewVersion < InstalledVersion)
					{
						if (MessageBox.Show( 
								this, 
								"You have selected programs that will return you to an earlier version or release. Are you sure you wish to continue?",
								"Program Downgrade",
								MessageBoxButtons.YesNo,
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button2)==DialogResult.No)
						{
							UpdateOK = false;
							break;
						}
					}
					// Hashtable.Add throws on a repeated key, and the outer catch reports it.
					htSelectedZipFiles.Add(((ZipFile)item.Tag).Name,item.Tag);
					// A newline-separated list of package codes that is put into the confirmation
					// prompt.
					Programs = Programs + Environment.NewLine + item.Text;
					CaltetoDiag.TraceInfo(string.Format("Attempting to update these programs {0}",Programs));
				}
				if (UpdateOK)
				{
					if (MessageBox.Show(
							this, 
							string.Format( ResourcesStrings.GetString(
								"PROMPT_UPDATE_PACKAGES_TEXT"), Programs),
							Operation,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question)==DialogResult.Yes)
					{
						frmProgramUpdateProgress ProgramUpdate = null;
						try
						{
							ProgramUpdate = new frmProgramUpdateProgress();
							ProgramUpdate.ProgramFolder = _ProgramFolder.FullName;
							ProgramUpdate.ZipFiles = htSelectedZipFiles;
							ProgramUpdate.Owner = this;
							ProgramUpdate.StartPosition = FormStartPosition.CenterParent;
							DialogResult DR = ProgramUpdate.ShowDialog(this);
							// Waits until the progress form's worker has ended so that the finally
							// block disposes the form only after that.
							ProgramUpdate.WaitForWorkerToEnd();
							if (DR == DialogResult.OK)
							{
								MessageBox.Show( this, 
													ResourcesStrings.GetString("PROGRAM_UPDATES_APPLIED_TEXT"), 
													Operation, 
													MessageBoxButtons.OK, 
													MessageBoxIcon.Information);
								StringBuilder Packages = new StringBuilder();
								foreach (string Package in htSelectedZipFiles.Keys)
								{
									Packages.Append(string.Format("'{0}' ",Package));
								}
								CaltetoDiag.TraceInfo(string.Format("Program updates applied from {0} to {1}",Packages.ToString(),_ProgramFolder.FullName));
							}
							// Setting DialogResult closes this modal dialog with the progress
							// dialog's result, whether or not it is OK.
							this.DialogResult = DR;
						}
						catch (Exception ex)
						{
							CaltetoDiag.ProcessTopLevelError(ex);
						}
						finally
						{
							if (ProgramUpdate != null) {ProgramUpdate.Dispose();ProgramUpdate = null;}
							// Only the table is cleared; the zips stay open in the row Tags until
							// DisposeSelectedZipFiles runs.
							htSelectedZipFiles.Clear();
							htSelectedZipFiles = null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		private void OnProgramUpdateKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Enter toggles the selected row, which raises ItemCheck. The count is then set
				// again from CheckedItems, which already includes the change.
				if (e.KeyChar == '\r' && lvPogramUpdates.Items.Count > 0 && lvPogramUpdates.SelectedItems.Count > 0)
				{
					ListViewItem item = lvPogramUpdates.SelectedItems[0];
					item.Checked = !item.Checked;
					sbpSelected.Text = lvPogramUpdates.CheckedItems.Count.ToString();
				}
			}
			catch (Exception ex)
			{
				CaltetoDiag.TraceError(ex.Message);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		private void OnSourceFolderClick(object sender, System.EventArgs e)
		{
			SelectSourceFolder();
		}
		/// <summary>
		/// Puts the arrow label at the right edge of the column by summing the widths of columns 0
		/// through ColNumber and subtracting the label width. For the date column that is 56 + 102
		/// - 12 = 146 with the designer widths. It then toggles the column's direction and assigns
		/// a new comparer, which makes the list view sort again.
		/// </summary>
		private void SortColumns(int ColNumber)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				SortedColumnHeader ch = (SortedColumnHeader)lvPogramUpdates.Columns[ColNumber];
				int Left = 0;
				for (int i=0;i <= ColNumber ;i++)
				{
					Left += lvPogramUpdates.Columns[i].Width;
				}
				Left -= lblSortDirection.Width;
				lblSortDirection.Top = lvPogramUpdates.Top + 4;
				lblSortDirection.Left = Left;
				lblSortDirection.Col = ColNumber;
				lblSortDirection.Visible = true;
				lblSortDirection.BringToFront();
				if (ch.SortDirection == SortOrder.Ascending)
				{
					ch.SortDirection = SortOrder.Descending;
				}
				else
				{
					ch.SortDirection = SortOrder.Ascending;
				}
				lvPogramUpdates.ListViewItemSorter = new ListViewItemComparer(ColNumber);
				// Image 1 marks Descending and image 0 marks Ascending.
				lblSortDirection.ImageIndex = (ch.SortDirection == SortOrder.Descending)?1:0;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			try
			{
				SortColumns(e.Column);
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
		}
		/// <summary>
		/// Closes every row's zip file and logs a warning for any row that fails without stopping
		/// the loop, then removes all rows.
		/// </summary>
		private void DisposeSelectedZipFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (lvPogramUpdates.Items.Count > 0)
				{
					ZipFile zipFile;
					foreach (ListViewItem item in lvPogramUpdates.Items)
					{
						try
						{
							zipFile = (ZipFile)item.Tag;
							zipFile.Close();
							item.Tag = null;
							zipFile = null;
						}
						catch (Exception ex)
						{
							CaltetoDiag.TraceWarning("Unable to remove zip entry from list view, reason:-"+ex.Message);
						}
					}
				}
		
				lvPogramUpdates.Items.Clear();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		#endregion
	}
}
