/*
 * Shows one data folder as an MDI child with a left panel of package buttons and three tabs:
 * Books, Menus and Sessions. The constructor reads the package list from MANPACKS.SMT in the
 * root's Programs folder, then reads the folder's manbooks.smt and attaches each books record to
 * its package button by prefix. Checking a package fills the Books list. Choosing books loads
 * their menu tree into the Menus tab, and activating a leaf command launches that package's
 * executable as a tracked session. Launch and exit handling share a per-form named mutex, and
 * _InUseBooks keeps a count per books so the man lock record is cleared only when the last session
 * on those books exits. The File menu passes the books collected from all package buttons to the
 * backup, restore, copy-to-last and add-books dialogs.
 */
namespace Calteto.EvviRio
{
	using Calteto.EvviRio.IO;
	using Calteto.EvviRio.Admin;
	using Calteto.Diagnostics;
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Configuration;
	using System.Data;
	using System.IO;
	using System.Security.Principal;
	using System.Threading;
	using System.Resources;
	using System.Windows.Forms;
	using System.Text;

	internal class frmMainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Registry value names under the user's application key for the books list sort order and
		/// column. The constructor builds them by appending the list view name to the data folder
		/// path with no separator, so each folder keeps its own sort.
		/// </summary>
		private readonly string _TVBooksSortOrderValue;
		private readonly string _TVBooksSortColumnValue;

		/// <summary>
		/// A new GUID for each form instance, so the named mutex built from it is shared only by
		/// this form's launch and exit handlers.
		/// </summary>
		private readonly string LAUNCH_LOCK_NAME = System.Guid.NewGuid().ToString();
		private string _DataFolderTitle = string.Empty;
		private string _DataFolderPath = string.Empty;

		/// <summary>
		/// Package buttons keyed by package prefix exactly as read from MANPACKS.SMT.
		/// ObtainBooksForPackages looks records up here by prefix, and SwitchView and
		/// ActivatePackage look up a process's package here.
		/// </summary>
		private System.Collections.Hashtable m_Packages = null;
		private CaltetoProcesses _Processes = null;
		private PackageOption _ActivePackage = null;
		/// <summary>
		/// Read from the "Moveable" application setting in the constructor. AppSettingsReader
		/// throws when the key is missing or cannot be converted to bool, and that aborts
		/// construction.
		/// </summary>
		private bool m_Moveable = false;
		/// <summary>
		/// Non-null only while SetManLockFile or ResetManLockFile is working on a record; both
		/// dispose it and set it back to null in their finally blocks.
		/// </summary>
		private Manlock _ManLock =  null;
		private bool _Reload = false;
		/// <summary>
		/// Running-session count per books, keyed by the upper-cased data folder path plus books
		/// suffix. With two sessions open on one books the value is 2. The first exit lowers it to
		/// 1 and leaves the lock record alone; the second exit removes the key and clears the
		/// record.
		/// </summary>
		private System.Collections.Hashtable _InUseBooks = new System.Collections.Hashtable(10);
		/// <summary>
		/// Last pointer position seen over the menu tree, so the tooltip is only recomputed when
		/// the mouse actually moves.
		/// </summary>
		private int LastY = 0;
		private int LastX = 0;
		/// <summary>
		/// Text of the focused row in the books list (its first, suffix column), or empty when no
		/// row has focus. It is passed to the backup, restore and copy dialogs.
		/// </summary>
		internal string SelectedBooksSuffix
		{
			get
			{
				if (this.tvBooks.FocusedItem != null)
					return this.tvBooks.FocusedItem.Text;
				return string.Empty;
			}
		}
		internal bool Reload
		{
			get
			{
				return _Reload;
			}
		}
		private System.Windows.Forms.ImageList IL;
		private System.Windows.Forms.Panel panPackages;
		private System.Windows.Forms.TabPage tabBooks;
		private System.Windows.Forms.TabPage tabMenus;
		private System.Windows.Forms.TreeView tvMenus;
		private System.Windows.Forms.TabControl tabsViews;
		private System.Windows.Forms.Label labSelectedBooks;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabPage tabSessions;
		private System.Windows.Forms.ColumnHeader chSession;
		private System.Windows.Forms.ListView lvSessions;
		private ContextMenu cmTVMenus;
		private MenuItem miTVMenusExpand;
		public CaltetoProcesses OwnProcesses
		{
			get
			{
				return _Processes;
			}
		}
		private System.Windows.Forms.ListView tvBooks;
		public string DataFolderTitle
		{
			get
			{
				return _DataFolderTitle;
			}
		}
		public string DataFolderPath
		{
			get
			{
				return _DataFolderPath;
			}
		}
		internal PackageOption CurrentPackage
		{
			get
			{
				return _ActivePackage;
			}
		}
		private System.Windows.Forms.ColumnHeader ColSuffix;
		private System.Windows.Forms.ColumnHeader ColTitle;
		private System.Windows.Forms.ToolTip FormToolTip;
		private System.Windows.Forms.Button cmdClose;
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuClose;
		private System.Windows.Forms.MenuItem mnuBackUp;
		private System.Windows.Forms.MenuItem mnuRestore;
		private System.Windows.Forms.MenuItem mnuCopyToLast;
		private System.Windows.Forms.MenuItem mnuAddNewBooks;
		private System.Windows.Forms.Label lblBarredText;
		private MenuItem mnuCollapseAll;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuTreeNavigation;
		private System.Windows.Forms.MenuItem miTVMenusCollapse;
		/// <summary>
		/// Builds a fresh array with one record per books in every PackageOption on the panel, each
		/// pointing at manbooks.smt in the data folder and at the books' record position there, and
		/// tagged with the package title.
		/// </summary>
		internal Calteto.EvviRio.IO.BooksFileRecord[] Books
		{
			get
			{
				
				ArrayList _List = null;
				BooksFileRecord[] _Return = null;
				CaltetoDiag.ProgTraceEnter();
				try
				{
					_List = new ArrayList();
					foreach (Control ctl in this.panPackages.Controls)
					{
						if (ctl is PackageOption)
						{
							PackageOption po = (PackageOption) ctl;
							if (po.BookNodes.Length > 0)
							{
								foreach(BooksListItem bl in po.BookNodes)
								{
									Calteto.EvviRio.IO.BooksFileRecord rec = new Calteto.EvviRio.IO.BooksFileRecord(
										bl.Title,
										po.PackagePrefix,
										string.Empty,
										string.Empty,
										string.Empty,
										'N',
										bl.RefreshVer,
										bl.MenuRefresh,
										Path.Combine(_DataFolderPath, "manbooks.smt"),
										bl.RecordPositionInManBooks,
										bl.Text);
									rec.PackageTitle = po.PackageTitle;
									_List.Add(rec);
								}
							}
						}
					}
					// ToArray with the runtime type of the first element yields an array that can
					// be cast to BooksFileRecord[]. When there are no books it returns an empty
					// array rather than null, so callers test Length.
					if (_List.Count != 0)
					{
						_Return = (BooksFileRecord[]) (_List.ToArray(_List[0].GetType()));
					}
					else
					{
						_Return = new BooksFileRecord[0];
					}
				}
				finally
				{
					if (_List != null)
					{
						_List.Clear();
						_List = null;
					}
					CaltetoDiag.ProgTraceLeave();
				}
				return _Return;
			}
		}
		/// <summary>
		/// Returns a new table mapping upper-cased package prefix to title on each call. Two
		/// prefixes that differ only in case would make Hashtable.Add throw here.
		/// </summary>
		internal Hashtable Packages
		{
			get
			{
				Hashtable _return = null;

				CaltetoDiag.ProgTraceEnter();
				try
				{
					_return = new Hashtable(m_Packages.Count);
					foreach(PackageOption po in m_Packages.Values)
					{
						_return.Add(po.PackagePrefix.ToUpper(), po.PackageTitle);
					}
				}
				finally
				{
					CaltetoDiag.ProgTraceLeave();
				}
				return _return;
			}
		}
		/// <summary>
		/// Brings the form in line with a session whose window became active by showing its
		/// package, books and menu node. On the first activation it also sets the window caption
		/// and removes the close button. Errors are reported through ProcessTopLevelError rather
		/// than thrown.
		/// </summary>
		public void ProcessActivated(CaltetoProcess CurrentProcess)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				CaltetoDiag.TraceInfo(CurrentProcess.ExeName + " (Process ID=" + CurrentProcess.ProcessID + ")(" + CurrentProcess.CommandLine + ") Activated");	
				this.SwitchView(CurrentProcess);
				if (!CurrentProcess.IsCaptionSet)
				{
					CaltetoProcesses.SetWindowText((IntPtr)CurrentProcess.ProcessWindow, CurrentProcess.ProcessCaption);
					CurrentProcess.RemoveCloseButton();
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Order matters: the controls must exist before tvBooks.Name is used for the registry
		/// names, and packages must be read before books because books are attached to package
		/// buttons by prefix. Reading this.Handle for the process table forces the window handle to
		/// be created. On any failure the MDI parent is cleared so the half-built form does not
		/// stay attached, and the exception is rethrown.
		/// </summary>
		internal frmMainForm(string DataFolderTitle, string DataFolderPath, frmMDIMain MDIParent)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this.MdiParent = MDIParent;

				_DataFolderPath = DataFolderPath;
				_DataFolderTitle = DataFolderTitle;

				m_Moveable = (bool) new AppSettingsReader().GetValue("Moveable", typeof(bool));

				m_Packages = new Hashtable(3);
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				// Mono shows tips only on the active form, which is the main window, not this child.
				FormToolTip.ShowAlways = true;
				// The folder path and list name are joined with no separator; the result is only
				// used as a registry value name.
				_TVBooksSortOrderValue = _DataFolderPath + tvBooks.Name + "SortOrder";
				_TVBooksSortColumnValue = _DataFolderPath + tvBooks.Name + "SortColumn";			
				ObtainPackageList();
				ObtainBooksForPackages();
				_Processes = new CaltetoProcesses(this.Handle);
			}
			catch(Exception)
			{
				this.MdiParent = null;
				throw;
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
			// Each clearing step is wrapped so that a failure in tracing or in clearing the tables
			// does not stop base.Dispose from running.
			if( disposing )
			{
				try
				{
					CaltetoDiag.TraceInfo
						(string.Format("MDI Child for Title = {0}, Path = {1} Disposing. Reload = {2}",
						_DataFolderTitle,
						_DataFolderPath,
						_Reload)
						);
				}
				catch(Exception)
				{
					;
				}
				if(components != null)
				{
					components.Dispose();
				}
				if (_ManLock != null)
				{
					_ManLock.Dispose();
					_ManLock = null;
				}
				this.Parent = null;
				if(m_Packages != null)
				{
					try
					{
						m_Packages.Clear();
					}
					catch(Exception)
					{
						;
					}
					m_Packages = null;
				}
				if(_Processes != null)
				{
					try
					{
						_Processes.Clear();
					}
					catch(Exception)
					{
						;
					}
					_Processes = null;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMainForm));
			this.IL = new System.Windows.Forms.ImageList(this.components);
			this.panPackages = new System.Windows.Forms.Panel();
			this.cmdClose = new System.Windows.Forms.Button();
			this.tabsViews = new System.Windows.Forms.TabControl();
			this.tabBooks = new System.Windows.Forms.TabPage();
			this.tvBooks = new System.Windows.Forms.ListView();
			this.ColSuffix = new System.Windows.Forms.ColumnHeader();
			this.ColTitle = new System.Windows.Forms.ColumnHeader();
			this.tabMenus = new System.Windows.Forms.TabPage();
			this.tvMenus = new System.Windows.Forms.TreeView();
			this.cmTVMenus = new System.Windows.Forms.ContextMenu();
			this.miTVMenusExpand = new System.Windows.Forms.MenuItem();
			this.miTVMenusCollapse = new System.Windows.Forms.MenuItem();
			this.mnuCollapseAll = new System.Windows.Forms.MenuItem();
			this.lblBarredText = new System.Windows.Forms.Label();
			this.labSelectedBooks = new System.Windows.Forms.Label();
			this.tabSessions = new System.Windows.Forms.TabPage();
			this.lvSessions = new System.Windows.Forms.ListView();
			this.chSession = new System.Windows.Forms.ColumnHeader();
			this.FormToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuBackUp = new System.Windows.Forms.MenuItem();
			this.mnuRestore = new System.Windows.Forms.MenuItem();
			this.mnuCopyToLast = new System.Windows.Forms.MenuItem();
			this.mnuAddNewBooks = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuTreeNavigation = new System.Windows.Forms.MenuItem();
			this.panPackages.SuspendLayout();
			this.tabsViews.SuspendLayout();
			this.tabBooks.SuspendLayout();
			this.tabMenus.SuspendLayout();
			this.tabSessions.SuspendLayout();
			this.SuspendLayout();
			// 
			// IL
			// 
			this.IL.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.IL.ImageSize = new System.Drawing.Size(16, 16);
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			this.IL.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panPackages
			// 
			this.panPackages.AutoScroll = true;
			this.panPackages.Controls.Add(this.cmdClose);
			this.panPackages.Dock = System.Windows.Forms.DockStyle.Left;
			this.panPackages.Location = new System.Drawing.Point(0, 0);
			this.panPackages.Name = "panPackages";
			this.panPackages.Size = new System.Drawing.Size(68, 561);
			this.panPackages.TabIndex = 0;
			this.panPackages.TabStop = true;
			this.panPackages.SizeChanged += new System.EventHandler(this.OnFormSizeChanged);
			// 
			// cmdClose
			// 
			this.cmdClose.BackColor = System.Drawing.Color.Transparent;
			this.cmdClose.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.cmdClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.cmdClose.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.cmdClose.ImageIndex = 1;
			this.cmdClose.ImageList = this.IL;
			this.cmdClose.Location = new System.Drawing.Point(0, 538);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Size = new System.Drawing.Size(68, 23);
			this.cmdClose.TabIndex = 99;
			this.cmdClose.TabStop = false;
			this.cmdClose.Text = "Close";
			this.FormToolTip.SetToolTip(this.cmdClose, "Close Portfolio (Alt+F4)");
			this.cmdClose.Click += new System.EventHandler(this.OnMenuClosePortfolio);
			// 
			// tabsViews
			// 
			this.tabsViews.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabsViews.Controls.Add(this.tabBooks);
			this.tabsViews.Controls.Add(this.tabMenus);
			this.tabsViews.Controls.Add(this.tabSessions);
			this.tabsViews.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabsViews.Location = new System.Drawing.Point(68, 0);
			this.tabsViews.Name = "tabsViews";
			this.tabsViews.SelectedIndex = 0;
			this.tabsViews.Size = new System.Drawing.Size(230, 561);
			this.tabsViews.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
			this.tabsViews.TabIndex = 5;
			this.tabsViews.Click += new System.EventHandler(this.OnTABSViewClick);
			this.tabsViews.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnViewsKeyPress);
			// 
			// tabBooks
			// 
			this.tabBooks.BackColor = System.Drawing.SystemColors.Control;
			this.tabBooks.Controls.Add(this.tvBooks);
			this.tabBooks.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tabBooks.Location = new System.Drawing.Point(4, 4);
			this.tabBooks.Name = "tabBooks";
			this.tabBooks.Size = new System.Drawing.Size(222, 535);
			this.tabBooks.TabIndex = 0;
			this.tabBooks.Text = "Books";
			// 
			// tvBooks
			// 
			this.tvBooks.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tvBooks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.ColSuffix,
																					  this.ColTitle});
			this.tvBooks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvBooks.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tvBooks.FullRowSelect = true;
			this.tvBooks.GridLines = true;
			this.tvBooks.HideSelection = false;
			this.tvBooks.Location = new System.Drawing.Point(0, 0);
			this.tvBooks.MultiSelect = false;
			this.tvBooks.Name = "tvBooks";
			this.tvBooks.Size = new System.Drawing.Size(222, 535);
			this.tvBooks.TabIndex = 0;
			this.tvBooks.View = System.Windows.Forms.View.Details;
			this.tvBooks.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTVBooksKeyPress);
			this.tvBooks.DoubleClick += new System.EventHandler(this.OnTVBooksDblClick);
			this.tvBooks.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnTVColumnClick);
			this.tvBooks.Enter += new System.EventHandler(this.OnTVBooksEnter);
			// 
			// ColSuffix
			// 
			this.ColSuffix.Text = "";
			this.ColSuffix.Width = 30;
			// 
			// ColTitle
			// 
			this.ColTitle.Text = "Title";
			this.ColTitle.Width = 179;
			// 
			// tabMenus
			// 
			this.tabMenus.BackColor = System.Drawing.SystemColors.Control;
			this.tabMenus.Controls.Add(this.tvMenus);
			this.tabMenus.Controls.Add(this.lblBarredText);
			this.tabMenus.Controls.Add(this.labSelectedBooks);
			this.tabMenus.Location = new System.Drawing.Point(4, 4);
			this.tabMenus.Name = "tabMenus";
			this.tabMenus.Size = new System.Drawing.Size(222, 535);
			this.tabMenus.TabIndex = 1;
			this.tabMenus.Text = "Menus";
			// 
			// tvMenus
			// 
			this.tvMenus.ContextMenu = this.cmTVMenus;
			this.tvMenus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvMenus.FullRowSelect = true;
			this.tvMenus.HideSelection = false;
			this.tvMenus.ImageIndex = -1;
			this.tvMenus.Indent = 15;
			this.tvMenus.Location = new System.Drawing.Point(0, 32);
			this.tvMenus.Name = "tvMenus";
			this.tvMenus.SelectedImageIndex = -1;
			this.tvMenus.ShowLines = false;
			this.tvMenus.Size = new System.Drawing.Size(222, 503);
			this.tvMenus.TabIndex = 1;
			this.tvMenus.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTVMenusKeyDown);
			this.tvMenus.DoubleClick += new System.EventHandler(this.OnTVMenusDoubleClick);
			this.tvMenus.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTVMenusMouseMove);
			// 
			// cmTVMenus
			// 
			this.cmTVMenus.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miTVMenusExpand,
																					  this.miTVMenusCollapse,
																					  this.mnuCollapseAll});
			this.cmTVMenus.Popup += new System.EventHandler(this.OnCMTVMenusPopUp);
			// 
			// miTVMenusExpand
			// 
			this.miTVMenusExpand.Index = 0;
			this.miTVMenusExpand.Text = "Expand";
			this.miTVMenusExpand.Click += new System.EventHandler(this.OnMITVMenusExpandClick);
			// 
			// miTVMenusCollapse
			// 
			this.miTVMenusCollapse.Index = 1;
			this.miTVMenusCollapse.Text = "Contract";
			this.miTVMenusCollapse.Click += new System.EventHandler(this.OnMITVMenusCollapseClick);
			// 
			// mnuCollapseAll
			// 
			this.mnuCollapseAll.Index = 2;
			this.mnuCollapseAll.Shortcut = System.Windows.Forms.Shortcut.AltBksp;
			this.mnuCollapseAll.Text = "Contract All";
			this.mnuCollapseAll.Click += new System.EventHandler(this.OnCollapseAll);
			// 
			// lblBarredText
			// 
			this.lblBarredText.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblBarredText.Enabled = false;
			this.lblBarredText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblBarredText.ForeColor = System.Drawing.Color.DarkRed;
			this.lblBarredText.Location = new System.Drawing.Point(0, 16);
			this.lblBarredText.Name = "lblBarredText";
			this.lblBarredText.Size = new System.Drawing.Size(222, 16);
			this.lblBarredText.TabIndex = 3;
			this.lblBarredText.Text = "** Books are Barred **";
			this.lblBarredText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblBarredText.UseMnemonic = false;
			this.lblBarredText.Visible = false;
			// 
			// labSelectedBooks
			// 
			this.labSelectedBooks.BackColor = System.Drawing.SystemColors.Control;
			this.labSelectedBooks.Dock = System.Windows.Forms.DockStyle.Top;
			this.labSelectedBooks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labSelectedBooks.ForeColor = System.Drawing.Color.Green;
			this.labSelectedBooks.Location = new System.Drawing.Point(0, 0);
			this.labSelectedBooks.Name = "labSelectedBooks";
			this.labSelectedBooks.Size = new System.Drawing.Size(222, 16);
			this.labSelectedBooks.TabIndex = 2;
			this.labSelectedBooks.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// tabSessions
			// 
			this.tabSessions.Controls.Add(this.lvSessions);
			this.tabSessions.Location = new System.Drawing.Point(4, 4);
			this.tabSessions.Name = "tabSessions";
			this.tabSessions.Size = new System.Drawing.Size(222, 535);
			this.tabSessions.TabIndex = 2;
			this.tabSessions.Text = "Sessions 0";
			// 
			// lvSessions
			// 
			this.lvSessions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.chSession});
			this.lvSessions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvSessions.FullRowSelect = true;
			this.lvSessions.GridLines = true;
			this.lvSessions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvSessions.Location = new System.Drawing.Point(0, 0);
			this.lvSessions.MultiSelect = false;
			this.lvSessions.Name = "lvSessions";
			this.lvSessions.Scrollable = false;
			this.lvSessions.Size = new System.Drawing.Size(222, 535);
			this.lvSessions.TabIndex = 0;
			this.lvSessions.View = System.Windows.Forms.View.Details;
			this.lvSessions.DoubleClick += new System.EventHandler(this.OnLVDoubleClick);
			// 
			// chSession
			// 
			this.chSession.Text = "Session";
			this.chSession.Width = 9999;
			// 
			// FormToolTip
			// 
			this.FormToolTip.AutomaticDelay = 2000;
			this.FormToolTip.AutoPopDelay = 3000;
			this.FormToolTip.InitialDelay = 2000;
			this.FormToolTip.ReshowDelay = 1000;
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuFile,
																					this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuBackUp,
																					this.mnuRestore,
																					this.mnuCopyToLast,
																					this.mnuAddNewBooks,
																					this.mnuClose});
			this.mnuFile.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
			this.mnuFile.Text = "&File";
			this.mnuFile.Popup += new System.EventHandler(this.OnFileSelect);
			// 
			// mnuBackUp
			// 
			this.mnuBackUp.Index = 0;
			this.mnuBackUp.MergeOrder = 2;
			this.mnuBackUp.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftB;
			this.mnuBackUp.Text = "&Backup";
			this.mnuBackUp.Click += new System.EventHandler(this.OnMenuBackupClick);
			// 
			// mnuRestore
			// 
			this.mnuRestore.Index = 1;
			this.mnuRestore.MergeOrder = 2;
			this.mnuRestore.MergeType = System.Windows.Forms.MenuMerge.Replace;
			this.mnuRestore.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftR;
			this.mnuRestore.Text = "&Restore";
			this.mnuRestore.Click += new System.EventHandler(this.OnRestoreClick);
			// 
			// mnuCopyToLast
			// 
			this.mnuCopyToLast.Index = 2;
			this.mnuCopyToLast.MergeOrder = 2;
			this.mnuCopyToLast.Text = "Copy To Last";
			this.mnuCopyToLast.Click += new System.EventHandler(this.OnCopyToLastClick);
			// 
			// mnuAddNewBooks
			// 
			this.mnuAddNewBooks.Index = 3;
			this.mnuAddNewBooks.MergeOrder = 2;
			this.mnuAddNewBooks.Text = "Add New Books";
			this.mnuAddNewBooks.Click += new System.EventHandler(this.OnAddNewBooks);
			// 
			// mnuClose
			// 
			this.mnuClose.Index = 4;
			this.mnuClose.MergeOrder = 2;
			this.mnuClose.Shortcut = System.Windows.Forms.Shortcut.CtrlF4;
			this.mnuClose.Text = "&Close";
			this.mnuClose.Click += new System.EventHandler(this.OnMenuCloseClick);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 1;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuTreeNavigation});
			this.mnuHelp.MergeOrder = 2;
			this.mnuHelp.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
			this.mnuHelp.Text = "&Help";
			// 
			// mnuTreeNavigation
			// 
			this.mnuTreeNavigation.Index = 0;
			this.mnuTreeNavigation.MergeOrder = 1;
			this.mnuTreeNavigation.Text = "Tree Menu Navigation";
			this.mnuTreeNavigation.Click += new System.EventHandler(this.OnTreeMenuNavigation);
			// 
			// frmMainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(298, 561);
			this.ControlBox = false;
			this.Controls.Add(this.tabsViews);
			this.Controls.Add(this.panPackages);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mnuMain;
			this.MinimizeBox = false;
			this.Name = "frmMainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.Closed += new System.EventHandler(this.OnFormClosed);
			this.panPackages.ResumeLayout(false);
			this.tabsViews.ResumeLayout(false);
			this.tabBooks.ResumeLayout(false);
			this.tabMenus.ResumeLayout(false);
			this.tabSessions.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Blanks the suffix and menu of the session's record in smtmenu.smt in the local copy of
		/// the data folder. Failures are only traced, so process exit handling carries on.
		/// </summary>
		private void ResetMenuLockFileRecord(long RecordNumber)
		{
			CaltetoDiag.ProgTraceEnter();
			MenuLock __MenuLock = null;
			try
			{
				string _FullDirectoryPath = Path.Combine
					(frmMDIMain.SelectedLocalRootDataSpec.FullName,
						@"smtmenu.smt");

				// Maps the shared folder onto the local root by swapping prefixes: with root
				// R:\EV, local root C:\EV and data folder R:\EV\Co1, the remainder is \Co1 and the
				// result is C:\EV\Co1. Any doubled backslash is then collapsed.
				string _remaindar = _DataFolderPath.Substring(frmMDIMain.SelectedRootDataSpec.FullName.Length);
				_FullDirectoryPath = (frmMDIMain.SelectedLocalRootDataSpec.FullName + _remaindar).Replace(@"\\", @"\");
				// When there is no local menu lock file, only a warning is traced.
				if (File.Exists(Path.Combine(_FullDirectoryPath, "smtmenu.smt")))
				{
					__MenuLock = new MenuLock(_FullDirectoryPath);
					__MenuLock.RecordPosition = RecordNumber;
					__MenuLock.Suffix = String.Empty;
					__MenuLock.Menu = String.Empty;
					__MenuLock.WriteRecord();
				}
				else
				{
					CaltetoDiag.TraceWarning("Menu Lock File " + Path.Combine(_FullDirectoryPath, "smtmenu.smt") + " could not be found.");
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.TraceError(X);
			}
			finally
			{
				if (__MenuLock != null)
				{
					__MenuLock.Dispose();
					__MenuLock = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Marks the books record (its position in manbooks.smt) in the man lock file as in use by
		/// this user. The record lock is taken before reading and is always released in the finally
		/// block. All checks run before the count is raised, so a refusal leaves _InUseBooks
		/// unchanged. Exceptions propagate to InvokeNewProcess, which then never runs the process.
		/// </summary>
		private void SetManLockFile(long RecordToLock, short LaunchNumber)
		{
			string _LockedBy;
			char _LockedByDos = ' ';
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_ManLock = new Manlock(_DataFolderPath);

				_ManLock.RecordPosition = RecordToLock;
				_ManLock.LockRecord();
				_ManLock.ReadCurrentRecord();
				_LockedBy = _ManLock.LockedBy;
				// An empty LockedBy means the books are free. A lock held by the same user is
				// accepted, so one user can open several sessions on the same books.
				if (_LockedBy != String.Empty
					&& CaltetoDiag.ThisUser != _LockedBy)
				{
					throw new CaltetoBooksInUseException(_ActivePackage.LastSelectedBooks.Title, _DataFolderPath, _LockedBy);
				}
				_LockedByDos = _ManLock.LockedByDos;
				// A record flagged '1' for a DOS session refuses the launch even if no user name
				// is stored.
				if (_LockedByDos == '1')
				{
					throw new CaltetoLockedByDosSessionException(_ActivePackage.LastSelectedBooks.Title, _DataFolderPath, _LockedBy);
				}

				// This key must match the one ResetManLockFile rebuilds from the record position,
				// or the exit handling throws.
				string hashkey = (_DataFolderPath + _ActivePackage.LastSelectedBooks.Suffix).ToUpper();
				if(_InUseBooks.ContainsKey(hashkey))
				{
					int count = (int)_InUseBooks[hashkey];
					count++;
					_InUseBooks[hashkey] = count;
					CaltetoDiag.TraceInfo("New Procces: in use books for " + hashkey + " is " + count ); 
				}
				else
				{
					CaltetoDiag.TraceInfo("New Procces: in use books for " + hashkey + " was 0, adding key to hash table"); 
					_InUseBooks.Add(hashkey, 1);
				}

				// Only the first session of this user stamps the record. Later sessions keep the
				// original time and exclusive flag. The cast assumes the selected menu node is a
				// command node, which InvokeSelectedMenuProcess ensures before launching.
				if (_ManLock.LockedBy != CaltetoDiag.ThisUser)
				{
					_ManLock.LockedBy = CaltetoDiag.ThisUser;
					_ManLock.LockDateTime = Manlock.ToDosDate();
					_ManLock.Occupied = 'A';
					if(((CaltetoMenuCommandNode) this.tvMenus.SelectedNode).ExclusiveAccess == '1')
					{
						_ManLock.Exclusive = '1';
					}
					else
					{
						_ManLock.Exclusive = '0';
					}
					_ManLock.WriteRecord();
				}
			}
			finally
			{
				if (_ManLock != null)
				{
					_ManLock.UnlockRecord();
					_ManLock.Dispose();
					_ManLock = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Lowers the in-use count for the books. When it reaches zero, the man lock record is
		/// cleared, unless it is flagged for a DOS session. A missing key throws, while errors
		/// while clearing the record are only traced.
		/// </summary>
		private void ResetManLockFile(long RecordToReset)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{			
				string hashkey = (_DataFolderPath + Base36.ToBase36((int)RecordToReset)).ToUpper();
				if(!_InUseBooks.ContainsKey(hashkey))
				{
					throw new ApplicationException("Hash Table check in ResetManLockFile does not contain the expected key " + hashkey);
				}

				if(_InUseBooks.ContainsKey(hashkey))
				{
					int count = (int)_InUseBooks[hashkey];
					count--;
					// For example, a count of 2 becomes 1 and is stored back. A count of 1 becomes
					// 0, which removes the key and clears the file record.
					if(count > 0)
					{
						CaltetoDiag.TraceInfo("Reset Manlock: in use books for " + hashkey + " was " + count); 
						_InUseBooks[hashkey] = count;
					}
					else
					{
						CaltetoDiag.TraceInfo("Reset Manlock: in use books for " + hashkey + " was 0, removing key from hash table");
						_InUseBooks.Remove(hashkey);
						try
						{
							_ManLock = new Manlock(_DataFolderPath);
							_ManLock.RecordPosition = RecordToReset;
							_ManLock.LockRecord();
							_ManLock.ReadCurrentRecord();
							if (_ManLock.LockedByDos != '1')
							{
								_ManLock.LockedBy = String.Empty;
								_ManLock.LockDateTime = string.Empty;
								_ManLock.Occupied = ' ';
								_ManLock.Exclusive = '0';
								_ManLock.WriteRecord();
							}
						}
						catch(Exception X)
						{
							CaltetoDiag.TraceError(X);
						}
						finally
						{
							if (_ManLock != null)
							{
								_ManLock.UnlockRecord();
								_ManLock.Dispose();
								_ManLock = null;
							}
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
		/// Creates one package button, registers it in m_Packages by prefix and docks it to the top
		/// of the panel. The icon file is loaded from the data folder when it exists, otherwise the
		/// form's icon is scaled to 16x16.
		/// </summary>
		private void CreatePackageButton
			(string PackagePrefix,
			 string PackageTitle,
			 string PackageIcon)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				new AppSettingsReader();

				PackageOption r = new PackageOption();
				r.Appearance = System.Windows.Forms.Appearance.Button;
				r.Dock = System.Windows.Forms.DockStyle.Top;
				r.PackagePrefix = PackagePrefix;
				r.PackageTitle = PackageTitle;
				r.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
				r.ImageIndex = 0;
				r.ImageList = null;
				r.TabStop = true;
				if (File.Exists(Path.Combine(_DataFolderPath, PackageIcon)))
				{
					r.Image = Image.FromFile(Path.Combine(_DataFolderPath, PackageIcon));
				}
				else
				{
					r.Image = new Bitmap(this.Icon.ToBitmap(), 16, 16);
				}
				r.Location = new System.Drawing.Point(0, 70);
				r.Name = PackageTitle;
				r.Size = new System.Drawing.Size(55, 50);
				// The tab index is one more than the number of controls already on the panel, so
				// buttons follow creation order.
				r.TabIndex = this.panPackages.Controls.Count + 1;
				r.Text = PackageTitle;
				r.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
				r.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, FontStyle.Regular, GraphicsUnit.Point, ((Byte) (0)));
				r.MouseEnter += new System.EventHandler(this.OnPackageMouseEnter);
				r.MouseLeave += new System.EventHandler(this.OnPackageMouseLeave);
				r.CheckedChanged += new System.EventHandler(this.OnPackageCheckedChanged);
				// The executable is the package prefix plus "plnch.Exe" in the root's programs
				// folder; prefix AB gives ...\programs\ABplnch.Exe.
				r.ExeName = frmMDIMain.SelectedRootDataSpec + @"\programs\" + r.PackagePrefix + "plnch.Exe";
				// A repeated prefix in MANPACKS.SMT makes Hashtable.Add throw, which aborts
				// construction.
				m_Packages.Add(r.PackagePrefix, r);
				this.panPackages.Controls.Add(r);
				// Bringing each new button to the front of the z-order makes WinForms dock it
				// after the earlier ones, so top-docked buttons stack downward in file order above
				// the bottom-docked Close button.
				r.BringToFront();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Acts only on a leaf menu node. When a session already runs that node on the same books,
		/// its window is brought forward instead of launching again. The parent's monitor is turned
		/// off for the duration and back on in finally. A no-printers exception shows its message
		/// and opens printer maintenance; other errors go to ProcessTopLevelError.
		/// </summary>
		private void InvokeSelectedMenuProcess()
		{
			CaltetoDiag.ProgTraceEnter();
			((frmMDIMain) this.MdiParent).EnableMonitor = false;
			CaltetoProcess p = null;
			bool Found = false;
			try
			{
				if (this.tvMenus.SelectedNode != null
					&& this.tvMenus.SelectedNode.Nodes.Count == 0)
				{
					MenusNode SelectedNode = (MenusNode) this.tvMenus.SelectedNode;
					foreach (CaltetoProcess _Session in _Processes.Values)
					{
						p = _Session;
						if (SelectedNode == p.Node
								&& _ActivePackage.LastSelectedBooks == p.Books)
						{
							CaltetoProcesses.SetForegroundWindow((IntPtr)p.ProcessWindow);
							CaltetoProcesses.ShowWindow((IntPtr)p.ProcessWindow, CmdShow.SW_SHOWNORMAL);
							Found = true;
							break;
						}
					}
					// Exclusivity is checked against every session on the same books suffix. An
					// existing session started from an exclusive command blocks any new one, and a
					// new exclusive command is refused while any session is open on those books.
					if (! Found && SelectedNode is CaltetoMenuCommandNode)
					{
						Cursor.Current = Cursors.WaitCursor;
						foreach (CaltetoProcess _Session in _Processes.Values)
						{
							if(_Session.Books.Suffix == _ActivePackage.LastSelectedBooks.Suffix)
							{
								if(((CaltetoMenuCommandNode)_Session.Node).ExclusiveAccess == '1')
								{
									throw new CaltetoBooksExclusivlyOpenedException(
										_ActivePackage.LastSelectedBooks.Title,
										SelectedNode.Tag.ToString(),
										((CaltetoMenuCommandNode)_Session.Node).Tag.ToString());
								}
								if(((CaltetoMenuCommandNode)SelectedNode).ExclusiveAccess == '1')
								{
									throw new CaltetoExclusiveOpenDeniedException(
										_ActivePackage.LastSelectedBooks.Title,
										SelectedNode.Tag.ToString());
								}
							}
						}
						// With a delta menu refresh, PreLaunch is skipped because of short-circuit
						// evaluation. A refresh is refused while another session already uses
						// these books, and the user is told before the launch goes ahead.
						if (_ActivePackage.LastSelectedBooks.MenuRefresh == EvviRioStartup.Refresh.delta
							|| ((CaltetoMenuCommandNode)SelectedNode).PreLaunch())
						{
							if (_ActivePackage.LastSelectedBooks.MenuRefresh == EvviRioStartup.Refresh.delta)
							{
								if (_Processes.Count > 0)
								{
									foreach (CaltetoProcess _Session in _Processes.Values)
									{
										if (_Session.Books == _ActivePackage.LastSelectedBooks)
										{
											throw new CaltetoRefreshMenuAlreadyInvokedException();
										}
									}
								}
								MessageBox.Show(
									this, string.Format(ResourcesStrings.GetString("NEED_TO_REFRESH_MENUS_TEXT"),
									_ActivePackage.LastSelectedBooks.Title),
									ResourcesStrings.GetString("NEED_TO_REFRESH_MENUS_CAPTION"),
									MessageBoxButtons.OK,
									MessageBoxIcon.Information);
							}
							this.InvokeNewProcess((CaltetoMenuCommandNode) SelectedNode);
						}
					}
					p = null;
				}
			}
			catch(Exception X)
			{
				if (X is CaltetoNoPrintersDefinedException)
				{
					MessageBox.Show
						(this, X.Message,
						((CaltetoNoPrintersDefinedException)X).Title,
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
					try
					{
						((frmMDIMain) this.MdiParent).MaintainPrinters();
					}
					catch (Exception Y)
					{
						CaltetoDiag.ProcessTopLevelError(Y);
					}
				}
				else
				{
					CaltetoDiag.ProcessTopLevelError(X);
				}
			}
			finally
			{
				((frmMDIMain) this.MdiParent).EnableMonitor = true;
				Cursor.Current = Cursors.Default;
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Starts a session for the selected command on the active package's last selected books.
		/// The exit handler is marshalled to this form's thread through SynchronizingObject. The
		/// session is added to _Processes and the Sessions list only after Run succeeds.
		/// </summary>
		private void InvokeNewProcess(CaltetoMenuCommandNode SelectedMenu)
		{
			CaltetoDiag.ProgTraceEnter();
			ListViewItem _li = null;
			CaltetoProcess _p = null;
			Mutex mutex = null;
			try
			{
				_li = new ListViewItem(_ActivePackage.PackagePrefix + " " +
					_ActivePackage.LastSelectedBooks.Suffix + " "
					+ _ActivePackage.LastSelectedBooks.Title);
				_p = new CaltetoProcess(
					_ActivePackage.ExeName,
					SelectedMenu,
					_ActivePackage.PackagePrefix,
					_ActivePackage.LastSelectedBooks,
					_li,
					new DirectoryInfo(_DataFolderPath));
				_p.Exited += new EventHandler(this.OnCaltetoProcessExit);
				_p.SynchronizingObject = this;
				// The mutex is held from before the lock record is set until the session is
				// registered, so an exit handler on the same form cannot run in between. It is
				// released in finally.
				mutex = new Mutex(false, LAUNCH_LOCK_NAME);
				mutex.WaitOne();
				this.SetManLockFile(_ActivePackage.LastSelectedBooks.RecordPositionInManBooks, CaltetoProcess.SessionsLaunched);
				try
				{
					_p.Run();
				}
				catch
				{
					// Undoes the count and the lock record raised by SetManLockFile when the
					// process fails to start, then rethrows.
					this.ResetManLockFile(_ActivePackage.LastSelectedBooks.RecordPositionInManBooks);
					throw;
				}

				_Processes.Add(_p.ProcessID, _p);
				_li.Tag = _p;
				this.lvSessions.Items.Add(_li);
				// The tab caption shows the number of tracked sessions, for example "Sessions 2".
				this.tabSessions.Text = "Sessions " + _Processes.Count;

				_p.RemoveCloseButton();
				CaltetoProcesses.ShowWindow((IntPtr)_p.ProcessWindow, CmdShow.SW_SHOW);
				((frmMDIMain) this.MdiParent).EnableMonitor = true;
			}
			finally
			{
				if (mutex != null)
				{
					mutex.ReleaseMutex();
					mutex.Close();
					mutex = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Shows the package, books and menu node of the given process, with window redraw locked
		/// until the finally block. Invoke is called from the form's own thread, so both delegates
		/// run synchronously and in order.
		/// </summary>
		private void SwitchView(CaltetoProcess p)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				if (p.Package != null)
				{
					CaltetoProcesses.LockWindowUpdate(this.Handle);
					try
					{
						((PackageOption) m_Packages[p.Package]).LastSelectedBooks = p.Books;
						this.Invoke(new BeginActivatePackage(this.ActivatePackage), new object[] {p});
						((PackageOption) m_Packages[p.Package]).LastSelectedBooks.Selected = true;
						this.Invoke(new BeginActivateBooks(this.SwitchBooks), null);
						this.tabsViews.SelectedTab = this.tabMenus;
						this.tvMenus.Select();
						if (p.Node != null)
						{
							this.tvMenus.SelectedNode = p.Node;
						}
					}
					finally
					{
						this.BringToFront();
					}
				}
			}
			catch (Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				CaltetoProcesses.LockWindowUpdate(IntPtr.Zero);
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Reads every record of manbooks.smt and adds those whose Ignore flag is 'N' to the
		/// package button with an exactly matching prefix. A missing folder or file throws.
		/// </summary>
		private void ObtainBooksForPackages()
		{
			BooksFile _BooksFile = null;
			DirectoryInfo _DataFolderInfo = null;
			FileInfo[] _FileInfos = null;
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_DataFolderInfo = new DirectoryInfo(_DataFolderPath);
				if (!_DataFolderInfo.Exists)
				{
					throw new System.IO.DirectoryNotFoundException("The Selected Folder, " + _DataFolderPath + ", does not exist.");
				}
				_FileInfos = _DataFolderInfo.GetFiles("manbooks.smt");
				if (_FileInfos.Length == 0)
				{
					throw new EvviRioBooksFileNotFoundException(_DataFolderInfo);
				}
				_BooksFile = new BooksFile(_FileInfos[0].FullName);
				PackageOption Package = null;
				while (_BooksFile.ReadNextRecord())
				{
					if (_BooksFile.Ignore == 'N')
					{
						Package = (PackageOption) m_Packages[_BooksFile.PackagePrefix];
						if (Package != null)
						{
							// The suffix is the Base36 form of the record position, so record 37
							// becomes "11".
							Package.AddBooks
								(new BooksListItem(
								_BooksFile.BooksShortTitle,
								Calteto.EvviRio.IO.Base36.ToBase36((int)_BooksFile.RecordPosition),
								_BooksFile.RecordPosition,
								_BooksFile.MenuRefresh,
								_BooksFile.RefreshVersion,
								_DataFolderPath));
						}
						else
						{
							// A books record whose prefix has no package button is announced to
							// the user and skipped.
							MessageBox.Show
								(string.Format(ResourcesStrings.GetString("NO_PROGRAM_FOR_BOOKS_TEXT"), _BooksFile.BooksShortTitle, _BooksFile.PackagePrefix, Path.Combine(Path.Combine(frmMDIMain.SelectedRootDataSpec.FullName, "Programs"), "MANPACKS.SMT"), Calteto.EvviRio.IO.Base36.ToBase36((int)_BooksFile.RecordPosition)),
								ResourcesStrings.GetString("NO_PROGRAM_FOR_BOOKS_CAPTION"),
								MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
				}
				// Package buttons with no books are hidden.
				foreach (PackageOption p in m_Packages.Values)
				{
					if (p.BookNodes.Length == 0)
					{
						p.Visible = false;
					}
				}
			}
			finally
			{
				if (_BooksFile != null)
				{
					_BooksFile.Close();
					_BooksFile = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Creates one package button per MANPACKS.SMT record. After MoveFirst the do-while uses
		/// the current record before calling ReadNextRecord, so the first record is not skipped.
		/// </summary>
		private void ObtainPackageList()
		{
			CaltetoDiag.ProgTraceEnter();
			PackagesFile PF = null;
			FileInfo[] _FileInfos = null;
			DirectoryInfo DF = null;
			try
			{
				DF = new DirectoryInfo(Path.Combine(frmMDIMain.SelectedRootDataSpec.FullName, "Programs"));
				if (!DF.Exists)
				{
					throw new System.IO.DirectoryNotFoundException("The Selected Program Folder, " + DF.FullName + ", does not exist.");
				}
				_FileInfos = DF.GetFiles("MANPACKS.SMT");
				if (_FileInfos.Length == 0)
				{
					throw new CaltetoPackageListFileNotFoundException(DF);
				}
				PF = new PackagesFile(_FileInfos[0].FullName);
				PF.MoveFirst();
				do
				{
					this.CreatePackageButton(PF.PackagePrefix, PF.PackageTitle, PF.PackageIcon);
				} while (PF.ReadNextRecord());
			}
			finally
			{
				DF = null;
				if (PF != null)
				{
					PF.Close();
					PF = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Updates the tree's tooltip from the node under the pointer, or clears it over empty
		/// space. The cast assumes every tree node is a MenusNode, and any error is swallowed.
		/// </summary>
		private void OnTVMenusMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (LastY != e.Y || LastX != e.X)
				{
					MenusNode _tn = (MenusNode) tvMenus.GetNodeAt(e.X, e.Y);
					if (_tn != null)
					{
						FormToolTip.SetToolTip(this.tvMenus, _tn.ToolTipText);
					}
					else
					{
						FormToolTip.SetToolTip(this.tvMenus, string.Empty);
					}
				}
				LastX = e.X;
				LastY = e.Y;
			}
			catch(Exception)
			{
				;
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// When the books list gains focus with nothing selected, the first row is selected so the
		/// keyboard works at once.
		/// </summary>
		private void OnTVBooksEnter(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this.tvBooks.Items.Count > 0)
				{
					if (this.tvBooks.SelectedItems.Count == 0)
					{
						this.tvBooks.Items[0].Selected = true;
					}
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.TraceWarning(X.Message);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Enter loads the selected books' menus and moves to the Menus tab. Any other key is
		/// consumed and jumps to the next title starting with that character. The search runs from
		/// the row after the focused one to the end, then wraps to the top.
		/// </summary>
		private void OnTVBooksKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (tvBooks.Items.Count > 0
					&& e.KeyChar == '\r')
				{
					if (tvBooks.SelectedItems.Count > 0)
					{
						this.SwitchBooks();
						tabsViews.SelectedTab = tabMenus;
					}
					e.Handled = true;
				}
				else
				{
					if (tvBooks.Items.Count > 0)
					{
						e.Handled = true;
						bool Found= false;
						// Example: with titles Alpha, Beta and Bravo and Beta focused, pressing b
						// starts at row 2 and finds Bravo. Pressing b again starts at row 3, finds
						// nothing, and the wrap search over rows 0 to 2 finds Beta.
						int start = tvBooks.FocusedItem != null ? tvBooks.FocusedItem.Index + 1 : 0;
						for (int j = start; j < tvBooks.Items.Count;j++)
						{
							string Letter = e.KeyChar.ToString().ToUpper();
							if (tvBooks.Items[j].SubItems[1].Text.ToUpper().StartsWith(Letter))
							{
								tvBooks.Items[j].Selected = true;
								tvBooks.Items[j].Focused = true;
								tvBooks.Items[j].EnsureVisible();
								Found = true;
								break;
							}
						}
						if (! Found)
						{
							for (int k=0;k < start;k++)
							{
								string Letter = e.KeyChar.ToString().ToUpper();
								if (tvBooks.Items[k].SubItems[1].Text.ToUpper().StartsWith(Letter))
								{
									tvBooks.Items[k].Selected = true;
									tvBooks.Items[k].Focused = true;
									tvBooks.Items[k].EnsureVisible();
									break;
								}
							}
						}
					}
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Hover highlight applies only to unchecked buttons, so the checked button keeps its dark
		/// green.
		/// </summary>
		private void OnPackageMouseEnter(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			RadioButton r = null;
			try
			{
				r = (RadioButton)sender;
				if (!r.Checked)
				{
					r.ForeColor = Color.Blue;
				}
			}
			catch (Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnPackageMouseLeave(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			RadioButton r = null;
			try
			{
				r = (RadioButton)sender;
				if (!r.Checked)
				{
					r.ForeColor = SystemColors.WindowText;
				}
			}
			catch (Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Fires for the button losing its check and again for the one gaining it. The newly
		/// checked button becomes the active package, refills the books list and reselects its last
		/// books. Both calls refresh the tab caption and show the Books tab; 12 books gives "Books
		/// [12]".
		/// </summary>
		private void OnPackageCheckedChanged(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			PackageOption r = null;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				CaltetoProcesses.LockWindowUpdate(this.Handle);
				r = (PackageOption)sender;
				if (!r.Checked)
				{
					r.ForeColor = SystemColors.WindowText;
					r.Font = new Font(r.Font, FontStyle.Regular);
				}
				else
				{
					_ActivePackage = r;
					r.ForeColor = Color.DarkGreen;
					r.Font = new Font(r.Font, FontStyle.Bold | FontStyle.Underline);
					this.tvBooks.Items.Clear();
					this.tvBooks.Items.AddRange(r.BookNodes);
					if (r.LastSelectedBooks != null)
					{
						r.LastSelectedBooks.Selected = true;
					}
				}
				this.tabBooks.Text = "Books [" + this.tvBooks.Items.Count + "]";
				this.tabsViews.SelectedTab = this.tabBooks;
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				CaltetoProcesses.LockWindowUpdate(IntPtr.Zero);
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnTVMenusDoubleClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			this.InvokeSelectedMenuProcess();
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Only a plain Enter, with no modifier keys, launches the selected menu.
		/// </summary>
		private void OnTVMenusKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			if (e.Modifiers == Keys.None
				&& e.KeyCode == Keys.Enter)
			{
				this.InvokeSelectedMenuProcess();
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Runs on the form's thread through SynchronizingObject and holds the launch mutex
		/// throughout. Errors from the menu-change check and the view switch are only traced, so
		/// the lock records are still reset. A nonzero exit code becomes an exception that is
		/// reported in the catch. The finally block always removes the session from the table and
		/// the list, disposes it and releases the mutex.
		/// </summary>
		private void OnCaltetoProcessExit(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			CaltetoProcess p = (CaltetoProcess) sender;
			Mutex mutex = null;
			try
			{
				mutex = new Mutex(false, LAUNCH_LOCK_NAME);
				mutex.WaitOne();
				try
				{
					p.EnableRaisingEvents = false;
					CaltetoDiag.TraceInfo(p.ExeName + " (Process ID=" + p.ProcessID + ")(" + p.CommandLine + ") existed with Exit Code=" + p.ExitCode);	
				}
				catch(Exception X)
				{
					CaltetoDiag.TraceWarning(X.Message);
				}
				try
				{
					this.CheckForMenuChange(p);
					this.SwitchView(p);
				}
				catch (Exception X)
				{
					CaltetoDiag.TraceError(X);
				}
				this.ResetManLockFile(p.Books.RecordPositionInManBooks);
				this.ResetMenuLockFileRecord(p.SessionID);
				this.WindowState = System.Windows.Forms.FormWindowState.Normal;
				CaltetoProcesses.SetForegroundWindow(this.Handle);
				if (p.ExitCode != CaltetoProcess.ERROR_SUCCESS)
				{
					throw new CaltetoProcessExitException(p);
				}
			}
			catch (Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
				try
				{
					if (_Processes.ContainsKey(p.ProcessID))
					{
						_Processes.Remove(p.ProcessID);
					}
				}
				catch (Exception X)
				{
					CaltetoDiag.TraceError(X);
				}
				try
				{
					if (lvSessions.Items.Contains(p.ListViewItem))
					{
						p.ListViewItem.Tag = null;
						p.ListViewItem.ListView.Items.Remove(p.ListViewItem);
					}
				}
				catch(Exception X)
				{
					CaltetoDiag.TraceError(X);
				}
				tabSessions.Text = "Sessions " + _Processes.Count;

				p.Dispose();
				p = null;

				if (mutex != null)
				{
					mutex.ReleaseMutex();
					mutex.Close();
					mutex = null;
				}
			}
		}
		/// <summary>
		/// Rereads the terminating session's books record. When the refresh version has changed,
		/// the user is told and XMLMenusFile is set to null, so SwitchBooks assigns the menu file
		/// path again the next time these books are shown. The stored version and refresh mode are
		/// then copied from the file. Nothing happens unless exactly one manbooks.smt is found.
		/// </summary>
		private void CheckForMenuChange(CaltetoProcess TerminatingProcess)
		{
			CaltetoDiag.ProgTraceEnter();
			DirectoryInfo _DirectoryInfo = new DirectoryInfo(_DataFolderPath);
			if (_DirectoryInfo.Exists)
			{
				FileInfo[] _FileInfos = _DirectoryInfo.GetFiles("manbooks.smt");
				if (_FileInfos.Length == 1)
				{
					BooksFile _BooksFile = null;
					try
					{
						_BooksFile = new BooksFile(_FileInfos[0].FullName);
						_BooksFile.RecordPosition = TerminatingProcess.Books.RecordPositionInManBooks;

						if (TerminatingProcess.Books.RefreshVer != _BooksFile.RefreshVersion)
						{
							MessageBox.Show
								(this, String.Format(ResourcesStrings.GetString("BOOKS_MENU_STRUCTURE_CHANGED_TEXT"),
								_BooksFile.BooksShortTitle),
								ResourcesStrings.GetString("BOOKS_MENU_STRUCTURE_CHANGED_CAPTION"),
								MessageBoxButtons.OK,
								MessageBoxIcon.Information);
							TerminatingProcess.Books.XMLMenusFile = null;
						}
						TerminatingProcess.Books.RefreshVer = _BooksFile.RefreshVersion;
						TerminatingProcess.Books.MenuRefresh = _BooksFile.MenuRefresh;
					}
					catch (Exception X)
					{
						CaltetoDiag.ProcessTopLevelError(X);
					}
					finally
					{
						if (_BooksFile != null)
						{
							_BooksFile.Close();
							_BooksFile = null;
						}
					}
				}
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Restores the per-folder sort from the user's registry key. The defaults are Ascending
		/// and column 1, the title column. A failure is only warned about and leaves the list
		/// unsorted.
		/// </summary>
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			this.Text = _DataFolderTitle;
			try
			{
				SortOrder sortOrder = (SortOrder) Enum.Parse(typeof(SortOrder), (string) Admin.TheApp.UserAppKey.GetValue(_TVBooksSortOrderValue, SortOrder.Ascending.ToString()));
				int columnNum = (int) Admin.TheApp.UserAppKey.GetValue(_TVBooksSortColumnValue, 1);
				tvBooks.ListViewItemSorter = new ListViewItemComparer( columnNum ) ;
				ListViewItemComparer.LastSort = sortOrder;
			}
			catch( Exception ex )
			{
				CaltetoDiag.TraceWarning(ex.Message + " occured while obtaining sort order registry values" );
			}
			try
			{
				this.mnuClose.Text = "&Close " + this._DataFolderTitle;
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
				this.DialogResult = DialogResult.Abort;
				this.Close();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnFormSizeChanged(object sender, System.EventArgs e)
		{
		}
		
		private void OnTVBooksAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}
		private void OnTVBooksDblClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this.SwitchBooks();
				tabsViews.SelectedTab = tabMenus;
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Closing is refused while any session is still tracked. Otherwise the form is hidden
		/// before it closes.
		/// </summary>
		private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (_Processes.Count > 0)
				{
					MessageBox.Show(this, ResourcesStrings.GetString("OPEN_PACKAGES_TEXT"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel = true;
				}
				else
				{
					this.Hide();
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Expands whichever node has just been selected; a failure is only traced as a warning.
		/// </summary>
		private void OnTVAfterSelect
			(object sender,
			 System.Windows.Forms.TreeViewEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				e.Node.Expand();
			}
			catch (Exception X)
			{
				CaltetoDiag.TraceWarning(X.ToString());
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// The row's Tag is the session object set in InvokeNewProcess; its window is brought to
		/// the front and restored.
		/// </summary>
		private void OnLVDoubleClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (lvSessions.SelectedItems.Count > 0)
				{
					CaltetoProcess _tp = (CaltetoProcess) lvSessions.SelectedItems[0].Tag;
					CaltetoProcesses.SetForegroundWindow((IntPtr)_tp.ProcessWindow);
					CaltetoProcesses.ShowWindow((IntPtr)_tp.ProcessWindow, CmdShow.SW_SHOWNORMAL);
				}
			}
			catch (Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Every context menu item is disabled while the menu tree is empty.
		/// </summary>
		private void OnCMTVMenusPopUp(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				foreach (MenuItem mi in cmTVMenus.MenuItems)
				{
					mi.Enabled = tvMenus.Nodes.Count > 0;
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnMITVMenusExpandClick(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this.tvMenus.SelectedNode != null)
				{
					tvMenus.SelectedNode.ExpandAll();
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnMITVMenusCollapseClick(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this.tvMenus.SelectedNode != null)
				{
					tvMenus.SelectedNode.Collapse();
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Any click on the tab strip while the Menus tab is showing reloads the menus for the
		/// selected books.
		/// </summary>
		private void OnTABSViewClick(object sender, System.EventArgs e)
		{
			if (this.tabsViews.SelectedTab == this.tabMenus)
			{
				this.SwitchBooks();
			}
		}

		/// <summary>
		/// Each column click flips the shared LastSort direction, even when a different column is
		/// clicked. Starting from Ascending, a click on column 0 sorts by suffix descending.
		/// Assigning the sorter sorts the list. The enum is stored in the registry as its name,
		/// which OnFormLoad parses back.
		/// </summary>
		private void OnTVColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e )
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				if (ListViewItemComparer.LastSort == SortOrder.Descending)
				{
					ListViewItemComparer.LastSort = SortOrder.Ascending;
				}
				else
				{
					ListViewItemComparer.LastSort = SortOrder.Descending;
				}
				tvBooks.ListViewItemSorter = new ListViewItemComparer(e.Column);
				Admin.TheApp.UserAppKey.SetValue(_TVBooksSortOrderValue, ListViewItemComparer.LastSort );
				Admin.TheApp.UserAppKey.SetValue(_TVBooksSortColumnValue, e.Column );
			}
			catch (Exception)
			{
				;
			}
			Cursor.Current = Cursors.Default;
			CaltetoDiag.ProgTraceLeave();
		}
		private delegate void BeginActivateBooks();
		/// <summary>
		/// Loads the menu tree for the first selected row and makes it the active package's last
		/// selected books. When the books have no top-level menus the barred label is shown. The
		/// menu file path is set only once per books and is built from the package prefix, "dxmn."
		/// and the suffix, so prefix AB with suffix 11 gives ABdxmn.11.
		/// </summary>
		private void SwitchBooks()
		{
			CaltetoDiag.ProgTraceEnter();
			DirectoryInfo _DataFolderInfo = null;
			try
			{
				if (this.tvBooks.SelectedItems.Count != 0)
				{
					BooksListItem bi = (BooksListItem) this.tvBooks.SelectedItems[0];

					string _XMLFileName = this._ActivePackage.PackagePrefix + "dxmn." + bi.Suffix;
					this.labSelectedBooks.Text = this._DataFolderTitle + " " + bi.Suffix + "-" + bi.Title;
					this._ActivePackage.LastSelectedBooks = bi;
					this.tvMenus.Nodes.Clear();
					if (bi.XMLMenusFile == null)
					{
						_DataFolderInfo = new DirectoryInfo(_DataFolderPath);
						if (!_DataFolderInfo.Exists)
						{
							throw new System.IO.DirectoryNotFoundException("The Selected Folder, " + _DataFolderPath + ", does not exist or is unavailable.");
						}
						bi.XMLMenusFile = Path.Combine(_DataFolderInfo.FullName, _XMLFileName);
					}
					if (bi.TopLevelMenus != null)
					{
						this.tvMenus.Nodes.AddRange(bi.TopLevelMenus);
						foreach (TreeNode tn in this.tvMenus.Nodes)
						{
							tn.ForeColor = Color.Navy;
						}
					}
					// The chained assignment sets Enabled and then Visible to the same value.
					this.lblBarredText.Visible =
						this.lblBarredText.Enabled = bi.TopLevelMenus == null;
					this._ActivePackage.LastSelectedBooks.Selected = true;
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private delegate void BeginActivatePackage(CaltetoProcess Process);
		/// <summary>
		/// Checking the package button raises its CheckedChanged handler, which refills the books
		/// list. An unknown package is ignored and errors are only traced.
		/// </summary>
		private void ActivatePackage(CaltetoProcess Process)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (Process.Package != null)
				{
					try
					{
						if (m_Packages.ContainsKey(Process.Package))
						{
							((PackageOption) m_Packages[Process.Package]).Checked = true;
						}
					}
					catch(Exception X)
					{
						CaltetoDiag.TraceError(X);
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		private void OnFormClosed(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				CaltetoDiag.TraceInfo
					(string.Format("MDI Child for Title = {0}, Path = {1} closing. Reload = {2}",
					_DataFolderTitle,
					_DataFolderPath,
					_Reload)
					);
			}
			catch(Exception)
			{
				;
			}
			
			CaltetoDiag.ProgTraceLeave();
		}
		private void OnMenuClosePortfolio(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this.Close();
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Takes a snapshot of all books before opening the backup dialog. When there are none, the
		/// user is told instead. The monitor is turned back on after the catch, which swallows
		/// errors, so it is restored either way.
		/// </summary>
		private void OnMenuBackupClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			((frmMDIMain) this.ParentForm).EnableMonitor = false;
			try
			{
				BooksFileRecord[] books = this.Books;
				if (books.Length > 0)
				{
					frmBooksBackup b = new frmBooksBackup(books, new DirectoryInfo(_DataFolderPath), _DataFolderTitle, frmMDIMain.SelectedRootDataSpec, SelectedBooksSuffix);
					b.ShowDialog(this);
					b.Dispose();
					b = null;
				}
				else
				{
					MessageBox.Show(this, string.Format(ResourcesStrings.GetString("BACKUP_NO_BOOKS_TEXT"), _DataFolderTitle), ResourcesStrings.GetString("BACKUP_NO_BOOKS_CAPTION"),  MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			((frmMDIMain) this.ParentForm).EnableMonitor = true;
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Without books the dialog opens with only the root. After an OK result, or once a restore
		/// has happened, this form is closed and a new one is opened for the same folder so the
		/// files are read again. The parent is captured before Close, and redraw is locked to hide
		/// the swap.
		/// </summary>
		private void OnRestoreClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			frmBooksRestore fb = null;
			frmMDIMain f = (frmMDIMain) this.ParentForm;
			f.EnableMonitor = false;
			try
			{
				BooksFileRecord[] books = this.Books;
				if (books.Length > 0)
				{
					fb = new frmBooksRestore
						(books,
						new DirectoryInfo(_DataFolderPath),
						_DataFolderTitle,
						frmMDIMain.SelectedRootDataSpec,
						SelectedBooksSuffix);
				}
				else
				{
					fb = new frmBooksRestore(frmMDIMain.SelectedRootDataSpec);
				}
				if (fb.ShowDialog(this) == DialogResult.OK || fb.RestoredOccured)
				{
					try
					{
						CaltetoProcesses.LockWindowUpdate(this.Handle);
						this.Close();
						f.OpenNewManagedFolderForm(_DataFolderPath, _DataFolderTitle);
					}
					finally
					{
						CaltetoProcesses.LockWindowUpdate(IntPtr.Zero);
					}
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			finally
			{	
				f.EnableMonitor = true;
				if (fb != null)
				{
					fb.Dispose();
					fb = null;
				}
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Asks for confirmation first when sessions are open. For the root folder itself, with
		/// exactly one lookup subfolder, the user chooses Yes for Root, No for Lookup or Cancel,
		/// with No as the default. For any other folder the target is the folder itself.
		/// </summary>
		private void OnCopyToLastClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			((frmMDIMain) this.ParentForm).EnableMonitor = false;
			try
			{
				if (this._Processes.Count==0 || System.Windows.Forms.MessageBox.Show(this, ResourcesStrings.GetString("PROMPT_COPY_TO_LAST_YEAR"), frmCopyToLast.Operation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					BooksFileRecord[] books = this.Books;
					if (books.Length > 0)
					{
						string TargetDesc = _DataFolderTitle;
						DirectoryInfo src = new DirectoryInfo(_DataFolderPath);
						DirectoryInfo dest = new DirectoryInfo(_DataFolderPath);
						DialogResult SelectOption;
						if (string.Compare(_DataFolderPath, frmMDIMain.SelectedRootDataSpec.FullName, true) == 0
							&& src.GetDirectories(TheApp.LOOKUP_FOLDER_NAME).Length == 1)
						{
							SelectOption = MessageBox.Show(this, @"Last Year Books are usually placed under Root where they are available for master access. They may also be placed under Lookup for 'read only' Managers to view. Select Yes-Root     No-Lookup", "Copy To Last", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
							if (SelectOption == DialogResult.No)
							{
								TargetDesc = "Lookup";
								dest = new DirectoryInfo(Path.Combine(_DataFolderPath, TheApp.LOOKUP_FOLDER_NAME));
							}
						}
						else
						{
							SelectOption = DialogResult.Yes;
						}
						if (SelectOption != DialogResult.Cancel)
						{
							using (frmCopyToLast b = new frmCopyToLast(dest, books, src, TargetDesc, frmMDIMain.SelectedRootDataSpec, SelectedBooksSuffix))
							{
								b.ShowDialog(this);
							}
						}
					}
					else
					{
						MessageBox.Show(this, string.Format(ResourcesStrings.GetString("COPY_TO_LAST_NO_BOOKS_TEXT"), _DataFolderTitle), frmCopyToLast.Operation, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			((frmMDIMain) ParentForm).EnableMonitor = true;
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Add New Books is enabled only with no sessions open. Copy To Last needs a folder without
		/// the .lst extension that is the root or a direct child of it, compared case-sensitively.
		/// With root R:\EV, R:\EV\Co1 qualifies while R:\EV\Co1\Sub and R:\EV\Co1.lst do not. On
		/// error Copy To Last is disabled.
		/// </summary>
		private void OnFileSelect(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				DirectoryInfo _DataFolderInfo = new DirectoryInfo(_DataFolderPath);
				mnuAddNewBooks.Enabled = _Processes.Count == 0;
				mnuCopyToLast.Enabled = _DataFolderInfo.Extension.ToLower() != ".lst"
					&& (string.Compare(_DataFolderInfo.Parent.FullName, frmMDIMain.SelectedRootDataSpec.FullName) == 0
					|| string.Compare(_DataFolderInfo.FullName, frmMDIMain.SelectedRootDataSpec.FullName) == 0);
					 
				frmMDIMain.UpdateShownCopy(sender, mnuFile);
			}
			catch(Exception X)
			{
				CaltetoDiag.TraceError(X);
				this.mnuCopyToLast.Enabled = false;
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnMenuCloseClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this.Close();
			}
			catch(Exception)
			{
				;
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// The chosen folder is remembered for next time. After the add-books dialog returns OK,
		/// the form is closed and reopened for the same folder so the new books appear.
		/// </summary>
		private void OnAddNewBooks(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				using (FolderBrowserDialog fb = new FolderBrowserDialog())
				{
					fb.SelectedPath = TheApp.LastProgramUpdatePathSelected;
					fb.Description = "Select the Folder containing the 'New' Books";
					fb.ShowNewFolderButton = false;
					if (fb.ShowDialog(this) == DialogResult.OK)
					{
						TheApp.LastProgramUpdatePathSelected = fb.SelectedPath;
						using (frmAddNewBooks b = new frmAddNewBooks(fb.SelectedPath, _DataFolderPath, _DataFolderTitle))
						{
							if (b.ShowDialog() == DialogResult.OK)
							{
								frmMDIMain f = (frmMDIMain) this.ParentForm;
								this.Close();
								f.OpenNewManagedFolderForm(_DataFolderPath, _DataFolderTitle);
							}
						}
					}
				}
			}
			catch(Exception X)
			{
				CaltetoDiag.ProcessTopLevelError(X);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// A key pressed on the tab strip moves focus to the first control of the selected tab.
		/// </summary>
		private void OnViewsKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				tabsViews.SelectedTab.Controls[0].Focus();
			}
			catch (Exception X)
			{
				CaltetoDiag.TraceWarning(string.Format("Views Key Press resulted in the following error {0}", X.Message));
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnCollapseAll(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this.tvMenus.CollapseAll();
			}
			catch (Exception X)
			{
				CaltetoDiag.TraceWarning(X.Message);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// Uses the TreeMenuNavigationHelpText application setting when present, otherwise builds
		/// the built-in text. Errors are swallowed, so the result can be null.
		/// </summary>
		private string GetTreeMenuNavigationHelpText()
		{
			CaltetoDiag.ProgTraceEnter();
			string _Return = null;
			try
			{
				_Return = ConfigurationSettings.AppSettings["TreeMenuNavigationHelpText"];
				if (_Return == null)
				{
					StringBuilder _buffer = new StringBuilder(500);
					_buffer.Append("You may use the mouse and arrow keys for basic navigation around the Tree Menu");
					_buffer.Append(Environment.NewLine);
					_buffer.Append(Environment.NewLine);
					_buffer.Append("1.  Singleclick on the '+' causes the node to expand. Single click on the '-' causes that node to compact");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("2.  Double click on the menu title causes that node to expand (if contracted) and to contract (if expanded)");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("3.  RightArrow at the highlighted row where these is a '+' causes that node to expand");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("4.  LeftArrow at the highlighted row where there is a '-' causes that node to contract.");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("5.  LeftArrow at the highlighted row where there is no '+' or '-' causes the highlight to move up to the nearest node.");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("6.  Pressing a single key causes the highlight to move the first menu it finds that starts with that key. The search commences from the highlight position and then works around from the top");
					_buffer.Append(Environment.NewLine);
					_buffer.Append(Environment.NewLine);
					_buffer.Append("Quick Tips");
					_buffer.Append(Environment.NewLine);
					_buffer.Append(Environment.NewLine);
					_buffer.Append("7.  Left clickto highlight a row and then right click to reveal the following menu:");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("    Expand         - Expands that node");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("    Contract       - Contract that node");
					_buffer.Append(Environment.NewLine);
					_buffer.Append("    Contract All   - Contracts all nodes");
					_Return = _buffer.ToString();
				}
			}
			catch(Exception)
			{
				;
			}
			CaltetoDiag.ProgTraceLeave();
			return _Return;
		}
		private void OnTreeMenuNavigation(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				MessageBox.Show(this, this.GetTreeMenuNavigationHelpText(), "Tree Menu Navigation");
			}
			catch(Exception X)
			{
				CaltetoDiag.TraceWarning(X.Message);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		
		/// <summary>
		/// Window show commands passed to CaltetoProcesses.ShowWindow; the values are those of the
		/// Win32 ShowWindow call, and aliases share a value.
		/// </summary>
		internal enum CmdShow
		{
			SW_HIDE				= 0,
			SW_SHOWNORMAL		= 1,
			SW_NORMAL			= 1,
			SW_SHOWMINIMIZED	= 2,
			SW_SHOWMAXIMIZED	= 3,
			SW_MAXIMIZE			= 3,
			SW_SHOWNOACTIVATE	= 4,
			SW_SHOW				= 5,
			SW_MINIMIZE			= 6,
			SW_SHOWMINNOACTIVE	= 7,
			SW_SHOWNA			= 8,
			SW_RESTORE			= 9,
			SW_SHOWDEFAULT		= 10,
			SW_FORCEMINIMIZE	= 11,
			SW_MAX				= 11
		}

		/// <summary>
		/// Raised by ObtainPackageList when the Programs folder has no MANPACKS.SMT.
		/// </summary>
		private class CaltetoPackageListFileNotFoundException : CaltetoConfigurationFileNotFoundException
		{
			internal CaltetoPackageListFileNotFoundException(DirectoryInfo DataFolderPath) : base("MANPACKS.SMT", DataFolderPath)
			{
			}
		}
		/// <summary>
		/// Raised by ObtainBooksForPackages when the data folder has no manbooks.smt.
		/// </summary>
		private class EvviRioBooksFileNotFoundException : CaltetoConfigurationFileNotFoundException
		{
			internal EvviRioBooksFileNotFoundException(DirectoryInfo DataFolderPath) : base("manbooks.smt", DataFolderPath)
			{
			}
		}
		/// <summary>
		/// Base for the missing-file errors. The message is the resource text formatted with the
		/// file name and the folder's full path, and the title and severity are fixed for every
		/// subclass.
		/// </summary>
		private abstract class CaltetoConfigurationFileNotFoundException : EvviRioExceptionBase
		{
			private static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoConfigurationFileNotFoundException_ERROR_TEXT");
			public readonly DirectoryInfo DataFolderPath;
			public readonly string FileName;

			public override string Title
			{
				get
				{
					return ResourcesStrings.GetString("CaltetoConfigurationFileNotFoundException_ERROR_TITLE");
				}
			}
			public override MessageBoxIcon Severity
			{
				get
				{
					return MessageBoxIcon.Error;
				}
			}
			internal CaltetoConfigurationFileNotFoundException(string FileName, DirectoryInfo DataFolderPath) : base(string.Format(MESSAGE, FileName, DataFolderPath.FullName))
			{
				this.FileName = FileName;
				this.DataFolderPath = DataFolderPath;
			}
		}
	}
}
