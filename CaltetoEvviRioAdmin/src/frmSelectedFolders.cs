/*
 * Builds a per-user list of portfolio folders and lets the user tick which ones to include. The
 * static FillManagedFolders merges any saved list from the user's settings folder with the folders
 * found under the network root. It then drops entries that no longer hold a manbooks.smt file and,
 * for user type 'L', keeps only rows tied to lookup.lkp. On load the form binds the grid to that
 * table, the select buttons and clicks in the Include column change its rows, and Accept writes
 * the whole table back to the same folders.dat path.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using Calteto.EvviRio.GUI;
using Calteto.EvviRio.IO;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Summary description for frmSelectedFolders.
	/// </summary>
	public class frmSelectedFolders : System.Windows.Forms.Form
	{
		/// <summary>
		/// Settings file name; its full path is the user app root folder, then the spec title, then
		/// this name, both when read in FillManagedFolders and when written in Accept.
		/// </summary>
		public	const string FOLDERS_FILE_NAME = "folders.dat";
		/// <summary>
		/// Suffix of per-user batch folders; IsReservedFolderName hides such folders unless their
		/// name starts with the current Windows user name.
		/// </summary>
		public	const string USER_BATCH_FOLDER_EXTENTION = ".SBT";

		/// <summary>
		/// Table bound to the grid; the Load event replaces it with the result of
		/// FillManagedFolders, so the empty set made in the constructor is shown only until then.
		/// </summary>
		private ManagedDirectories _ManagedFolders = null;

		private DirectoryInfo _NetworkRootFolder = null;
		/// <summary>
		/// Used only by Accept, which creates the folder if it is missing before each write
		/// attempt.
		/// </summary>
		private DirectoryInfo  _LocalRootFolder= null;
		/// <summary>
		/// Names the subfolder of the user app root that holds folders.dat.
		/// </summary>
		private string _RootDataSpecTitle = string.Empty;

		private System.Windows.Forms.Button cmdSelectAll;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Button cmdUnSelectAll;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private Calteto.EvviRio.GUI.CaltetoDataGrid dgManagedFolders;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only stores the paths and builds the grid columns; no folder is scanned until the Load
		/// event calls FillManagedFolders.
		/// </summary>
		public frmSelectedFolders(string SelectedRootDataSpecTitle, 
															string NetworkRootFolder, 
															string LocalRootFolder)
		{
			CaltetoDiag.ProgTraceEnter();
			DataGridTableStyle GridTableStyle = null;
			try
			{
				_RootDataSpecTitle = SelectedRootDataSpecTitle;

				_NetworkRootFolder = new DirectoryInfo(NetworkRootFolder);
				_LocalRootFolder = new DirectoryInfo(LocalRootFolder);

				InitializeComponent();

				// 
				// GridTableStyle
				// 
				GridTableStyle = new System.Windows.Forms.DataGridTableStyle();
				// Must equal the bound table's name, or the grid ignores this style with its
				// widths and read-only Path column.
				GridTableStyle.MappingName = "Directory";

				DataGridTextBoxColumn PathColumn =  new DataGridTextBoxColumn();
				PathColumn.MappingName = "Path";
				PathColumn.HeaderText = "Path";
				PathColumn.Width = 200;
				// Path is the key used by the duplicate checks in FillManagedFolders, so it is
				// kept read-only; Title stays editable.
				PathColumn.ReadOnly = true;
				GridTableStyle.GridColumnStyles.Add(PathColumn);
				DataGridTextBoxColumn TitleColumn =  new DataGridTextBoxColumn();
				TitleColumn.MappingName = "Title";
				TitleColumn.HeaderText = "Title";
				TitleColumn.Width = 100;
				GridTableStyle.GridColumnStyles.Add(TitleColumn);

				DataGridBoolColumn IncludeColumn = new DataGridBoolColumn();
				IncludeColumn.MappingName = "Include";
				IncludeColumn.HeaderText = "Include";
				IncludeColumn.AllowNull = false;
				GridTableStyle.GridColumnStyles.Add(IncludeColumn);

				dgManagedFolders.TableStyles.Add(GridTableStyle);

				_ManagedFolders = new ManagedDirectories();
				dgManagedFolders.DataSource = _ManagedFolders.Directory;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		public ManagedDirectories ManagedFolders
		{
			get
			{
				return _ManagedFolders;
			}
		}

		/// <summary>
		/// Throws when the network root is missing or when no folder passes the existence check.
		/// Example: with a saved row for A and a root holding A and B, each with manbooks.smt, the
		/// result has A with its saved Include and B unticked; the Root row survives only if the
		/// root itself holds manbooks.smt.
		/// </summary>
		public	static	ManagedDirectories	FillManagedFolders	(string	SelectedRootDataSpecTitle, 
																			string	NetworkDataRoot)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				ManagedDirectories ManagedFolders = new ManagedDirectories();
				// A saved list keeps the user's earlier Include choices; without it every row
				// starts from the defaults set below.
				if	(File.Exists(Path.Combine(Path.Combine(TheApp.UserAppRootFolderForWindows,
																		SelectedRootDataSpecTitle), 
																FOLDERS_FILE_NAME)))	
				{
					ManagedFolders.ReadXml	(Path.Combine(Path.Combine(TheApp.UserAppRootFolderForWindows,
																	SelectedRootDataSpecTitle), 
															FOLDERS_FILE_NAME));
				}

				DirectoryInfo	RootFolder = new		DirectoryInfo (NetworkDataRoot);


				// Single quotes are doubled so a path containing one stays a valid filter literal,
				// e.g. O'Neil becomes Path='...O''Neil'.
				if (ManagedFolders.Directory.Select("Path='" + RootFolder.FullName.Replace("'", "''") + "'").Length == 0)
				{
					ManagedFolders.Directory.AddDirectoryRow(RootFolder.FullName, "Root", true);
				}

				// The root row is added before this check, but the table is discarded when the
				// exception is thrown.
				if	(!RootFolder.Exists)
				{
					throw new CaltetoNoRootDataFolderException(SelectedRootDataSpecTitle,	RootFolder);
				}

				// Scans two levels: each direct child, and each child of those, becomes a row only
				// if it is not listed yet, is not reserved and holds manbooks.smt; new rows start
				// unticked and take the folder name as title.
				foreach (DirectoryInfo Folder in RootFolder.GetDirectories())
				{
					if (ManagedFolders.Directory.Select("Path='" + Folder.FullName.Replace("'", "''") + "'").Length == 0 &&
							!IsReservedFolderName(Folder.Name) &&
							Folder.GetFiles("manbooks.smt").Length > 0)
					{
						ManagedDirectories.DirectoryRow	row = ManagedFolders.Directory.NewDirectoryRow();
						row.Path = Folder.FullName;
						row.Include = false;
						row.Title = Folder.Name;
						ManagedFolders.Directory.AddDirectoryRow(row);
					}
					foreach (DirectoryInfo SubFolder in Folder.GetDirectories())
					{
						// An unreadable subfolder only raises a warning box, and the scan goes on
						// with the next one.
						try
						{
							if (ManagedFolders.Directory.Select("Path='" + SubFolder.FullName.Replace("'", "''") + "'").Length == 0 &&
									!IsReservedFolderName(Folder.Name) &&
									!IsReservedFolderName(SubFolder.Name) &&
									SubFolder.GetFiles("manbooks.smt").Length > 0)
							{
								ManagedDirectories.DirectoryRow	row = ManagedFolders.Directory.NewDirectoryRow();
								row.Path = SubFolder.FullName;
								row.Include = false;
								row.Title = SubFolder.Name;
								ManagedFolders.Directory.AddDirectoryRow(row);
							}
						}
						catch (Exception e )
						{
							MessageBox.Show(string.Format(ResourcesStrings.GetString("SELECT_FOLDER_INVALID_NAME_TEXT"),
																			SubFolder.FullName,
																			e.Message),
																ResourcesStrings.GetString("SELECT_FOLDER_INVALID_NAME_CAPTION"),
																MessageBoxButtons.OK,
																MessageBoxIcon.Warning);
						}
					}
				}

				// Remove directories that are not need this machine

				for (int i = ManagedFolders.Directory.Rows.Count - 1 ; i != -1 ; i -- )
				{
					// Runs from the last row down so removing a row does not shift the rows still
					// to visit; saved rows whose folder is gone or lacks manbooks.smt are dropped,
					// the root row included.
					DirectoryInfo FolderInfo = new DirectoryInfo(ManagedFolders.Directory[i].Path);
					if (!FolderInfo.Exists || 
									FolderInfo.GetFiles("manbooks.smt").Length == 0)
					{
						ManagedFolders.Directory.Rows[i].Delete();
					}
				}

				// Zero rows means there is no usable folder at all, and the exception reports the
				// root path.
				if	(ManagedFolders.Directory.Rows.Count == 0)
				{
					throw new CaltetoNoDataFoldersException(RootFolder.FullName);
				}

				// Prune Directories if the user is a librarian and is a user and not the lookup factory.

				if (TheApp.UserType == TheApp.LOOKUP_USER_TYPE)
				{
					// For user type 'L' a row survives only when its folder is lookup.lkp under
					// the network root or a direct child of it, compared without regard to case.
					for (int i = ManagedFolders.Directory.Rows.Count - 1 ; i >= 0 ; i -- )
					{
						string	LookUpPath = Path.Combine(NetworkDataRoot, TheApp.LOOKUP_FOLDER_NAME);

						ManagedDirectories.DirectoryRow		row = ManagedFolders.Directory[i];
						DirectoryInfo Folder = new DirectoryInfo(row.Path);
						if	(string.Compare(Folder.Parent.FullName, LookUpPath, true) != 0 &&
								 string.Compare(Folder.FullName, LookUpPath, true) != 0)
						{
							ManagedFolders.Directory.RemoveDirectoryRow(row);
						}
					}
				}

				// Sorts the view the grid shows; the order of rows in the table is left unchanged.
				ManagedFolders.Directory.DefaultView.Sort = "Title, Path, Include";

				return ManagedFolders;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// True for folder names the scan must skip, compared in upper case: PROGRAMS, BACKUP,
		/// HELP, NETWORK, any name starting with MAN_, and .SBT folders of other users. Example:
		/// for user ABC, ABC.SBT is allowed while XYZ.SBT is reserved.
		/// </summary>
		public	static	bool	IsReservedFolderName(string FolderName)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				return FolderName.ToUpper() == "PROGRAMS" || 
								FolderName.ToUpper() == "BACKUP" || 
								FolderName.ToUpper() == "HELP" || 
								FolderName.ToUpper() == "NETWORK" || 
								FolderName.ToUpper().StartsWith("MAN_") || 
								(FolderName.ToUpper().EndsWith(USER_BATCH_FOLDER_EXTENTION) && !FolderName.ToUpper().StartsWith(Environment.UserName.ToUpper()));
				}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSelectedFolders));
			this.panel1 = new System.Windows.Forms.Panel();
			this.cmdUnSelectAll = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.cmdSelectAll = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdOK = new System.Windows.Forms.Button();
			this.dgManagedFolders = new Calteto.EvviRio.GUI.CaltetoDataGrid();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgManagedFolders)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cmdUnSelectAll);
			this.panel1.Controls.Add(this.cmdSelectAll);
			this.panel1.Controls.Add(this.cmdCancel);
			this.panel1.Controls.Add(this.cmdOK);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 161);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(490, 40);
			this.panel1.TabIndex = 1;
			// 
			// cmdUnSelectAll
			// 
			this.cmdUnSelectAll.BackColor = System.Drawing.Color.Transparent;
			this.cmdUnSelectAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmdUnSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdUnSelectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cmdUnSelectAll.ImageIndex = 0;
			this.cmdUnSelectAll.ImageList = this.imageList1;
			this.cmdUnSelectAll.Location = new System.Drawing.Point(104, 21);
			this.cmdUnSelectAll.Name = "cmdUnSelectAll";
			this.cmdUnSelectAll.Size = new System.Drawing.Size(72, 16);
			this.cmdUnSelectAll.TabIndex = 4;
			this.cmdUnSelectAll.TabStop = false;
			this.cmdUnSelectAll.Text = "Unselect All";
			this.cmdUnSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cmdUnSelectAll.Click += new System.EventHandler(this.OnSelectingClick);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// cmdSelectAll
			// 
			this.cmdSelectAll.BackColor = System.Drawing.Color.Transparent;
			this.cmdSelectAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmdSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdSelectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cmdSelectAll.ImageIndex = 1;
			this.cmdSelectAll.ImageList = this.imageList1;
			this.cmdSelectAll.Location = new System.Drawing.Point(104, 3);
			this.cmdSelectAll.Name = "cmdSelectAll";
			this.cmdSelectAll.Size = new System.Drawing.Size(72, 16);
			this.cmdSelectAll.TabIndex = 3;
			this.cmdSelectAll.TabStop = false;
			this.cmdSelectAll.Text = "Select All";
			this.cmdSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cmdSelectAll.Click += new System.EventHandler(this.OnSelectingClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(424, 8);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(64, 24);
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Cancel";
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(8, 8);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(64, 24);
			this.cmdOK.TabIndex = 0;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// dgManagedFolders
			// 
			this.dgManagedFolders.AlternatingBackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.dgManagedFolders.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dgManagedFolders.CaptionBackColor = System.Drawing.SystemColors.ControlLightLight;
			this.dgManagedFolders.CaptionVisible = false;
			this.dgManagedFolders.DataMember = "";
			this.dgManagedFolders.Dock = System.Windows.Forms.DockStyle.Top;
			this.dgManagedFolders.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgManagedFolders.Location = new System.Drawing.Point(0, 0);
			this.dgManagedFolders.Name = "dgManagedFolders";
			this.dgManagedFolders.Size = new System.Drawing.Size(490, 161);
			this.dgManagedFolders.TabIndex = 0;
			this.dgManagedFolders.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dgManagedFolders_MouseUp);
			this.dgManagedFolders.OnCommandKeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFoldersGridCommandKeyDown);
			// 
			// frmSelectedFolders
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(490, 201);
			this.Controls.Add(this.dgManagedFolders);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "frmSelectedFolders";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select /Remove Portfolios to be available to me";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgManagedFolders)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the Folders in the grid. The folders are the first level subfolders under
		/// the root data folder.
		/// </summary>
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				try
				{
					// Refills from disk on each load; on failure the error is reported and the
					// dialog closes with Abort, which callers can tell apart from Cancel.
					_ManagedFolders = FillManagedFolders(_RootDataSpecTitle, _NetworkRootFolder.FullName);

					cmdSelectAll.Enabled =
						cmdUnSelectAll.Enabled = _ManagedFolders.Directory.Rows.Count > 0;

					dgManagedFolders.DataSource = _ManagedFolders.Directory;
					// Mono paints the first Include cell as edited, unticked, until an edit ends.
					dgManagedFolders.EndEdit(dgManagedFolders.TableStyles[0].GridColumnStyles["Include"], 0, true);

					// From the grid, rows can only be ticked or retitled, not added or deleted.
					_ManagedFolders.Directory.DefaultView.AllowDelete = false;
					_ManagedFolders.Directory.DefaultView.AllowNew = false;

					// The three fractions, one per column of the table style, add up to 1.
					_Sizer = new GridLayoutHelper(dgManagedFolders, 
																dgManagedFolders.TableStyles[0],
																new decimal[] { 0.45m, 0.45m, 0.10m},
																new int [] { 120, 120, 20});
					_Sizer.SizeTheGrid();
				}
				catch (Exception Err)
				{
					CaltetoDiag.ProcessTopLevelError(Err);
					this.DialogResult = DialogResult.Abort;
					this.Close();
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		private GridLayoutHelper _Sizer = null;

		/// <summary>
		/// The OK button's DialogResult still closes the dialog when Accept fails, because the
		/// error is only reported here.
		/// </summary>
		private void OnOKClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				try
				{
					Accept();
				}
				catch (Exception Err)
				{
					CaltetoDiag.ProcessTopLevelError(Err);
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Enter saves and closes with OK, but if Accept throws the error is reported and the
		/// dialog stays open. Delete is swallowed so no row can be removed by key, and Up and Down
		/// are swallowed at the first and last row. Tab moves focus out of the grid to OK, or to
		/// Cancel when OK cannot take it.
		/// </summary>
		private void OnFoldersGridCommandKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				try
				{
					if (e.KeyCode == Keys.Enter || 
						  e.KeyCode == Keys.Delete)
					{
						e.Handled = true;
						if  (e.KeyCode == Keys.Enter)
						{
							Accept();
							this.DialogResult = DialogResult.OK;
						}
					}
					else if	(e.KeyCode == Keys.Down &&
							dgManagedFolders.CurrentRowIndex  == _ManagedFolders.Directory.Count - 1) // last row
					{
						e.Handled = true;
					}
					else if	(e.KeyCode == Keys.Up &&
							dgManagedFolders.CurrentRowIndex  == 0) // first row
					{
						e.Handled = true;
					}
					else if	(e.KeyCode == Keys.Tab ) 
					{
						e.Handled = true;
						if (cmdOK.CanFocus)
						{
							cmdOK.Focus();
						}
						else
						{
							cmdCancel.Focus();
						}
					}
				}
				catch (Exception ex)
				{
					CaltetoDiag.ProcessTopLevelError(ex);
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Writes the whole table to folders.dat, creating its folder first. A failed write is
		/// traced and retried after a one-second pause; RetryCount reaches 5 after five failures,
		/// so the sixth failure is rethrown to the caller.
		/// </summary>
		private void Accept()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				int	RetryCount = 0;
				Exception WriteError = null;

				FileInfo FoldersFile =new		FileInfo (Path.Combine(Path.Combine(TheApp.UserAppRootFolderForWindows, _RootDataSpecTitle),
																						FOLDERS_FILE_NAME));
				if (!FoldersFile.Directory.Exists)
				{
					FoldersFile.Directory.Create();
				}
				do
				{
					WriteError = null;
					try
					{
						if (!_LocalRootFolder.Exists)
						{
							_LocalRootFolder.Create();
						}
						_ManagedFolders.WriteXml(FoldersFile.FullName);
					}
					catch (Exception Err)
					{
						if (RetryCount == 5)
						{
							throw;
						}
						string ErrorMessage = string.Format("Error {0} occured writing to the managed folders XML file {1}.\nRetry Count ={2}.",
							Err.Message, FoldersFile.FullName, RetryCount);
						CaltetoDiag.TraceError(ErrorMessage);
						RetryCount ++;
						WriteError = Err;
						System.Threading.Thread.Sleep(1000);
					}
				}
				while (WriteError != null);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Shared by Select All and Unselect All, with the sender deciding the value; AcceptChanges
		/// then commits the new values, and any error is reported.
		/// </summary>
		private void OnSelectingClick(object sender, System.EventArgs e)
		{
			try
			{
				bool Include = false;
				Button SelectingButton = (Button)sender;
				if (SelectingButton == cmdSelectAll)
				{
					Include = true;
				}
				ManagedDirectories.DirectoryDataTable	Table = (ManagedDirectories.DirectoryDataTable)dgManagedFolders.DataSource;
				if	(Table.Rows.Count > 0)
				{
					foreach (ManagedDirectories.DirectoryRow row in Table.Rows)
					{
						row.Include = Include;
					}
					Table.AcceptChanges();
				}
				dgManagedFolders.Focus();
			}
			catch (Exception Err)
			{
				CaltetoDiag.ProcessTopLevelError(Err);
			}
		}

		/// <summary>
		/// Row of the last toggle; a click in the Include column toggles only when it lands on a
		/// row other than this one.
		/// </summary>
		private int LastRow = 0;
		private void dgManagedFolders_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Column 2 is Include, the third column of the table style.
				if	(dgManagedFolders.CurrentCell.ColumnNumber == 2)
				{
					if	(LastRow != dgManagedFolders.CurrentCell.RowNumber)
					{
						LastRow = dgManagedFolders.CurrentCell.RowNumber;
						ManagedDirectories.DirectoryDataTable	Table = (ManagedDirectories.DirectoryDataTable)dgManagedFolders.DataSource;
						CurrencyManager CM =  (CurrencyManager)this.BindingContext[Table];
						DataRowView currentRow = (DataRowView)CM.Current;
						// change value of cell
						currentRow[2] = !((bool)(currentRow[2]));
					}
				}
			}
			catch (Exception)
			{
			}
			CaltetoDiag.ProgTraceLeave();
		}
	}
}
