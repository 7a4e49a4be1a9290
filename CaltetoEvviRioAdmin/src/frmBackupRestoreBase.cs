/*
 * Lets a user pick bookkeeping data sets from a checkbox list and reserves each picked set in a
 * shared lock file so other users see it in use. The data constructor fills the list from the
 * passed records and opens the lock file. Ticking a row, by mouse or Enter, runs
 * OnBooksUpdateItemCheck, which claims or frees that set's lock record and keeps _BooksSelected in
 * step with the claims. OnFormLoad restores the saved column sort, and SortColumns re-sorts, moves
 * the arrow label and saves the choice. OnFormClosing asks before leaving unfinished work, and
 * Dispose frees every record this user still holds for the selected sets.
 */
#region *Imports*
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Resources;

using Calteto.Diagnostics;
using Calteto.EvviRio.IO;
using Calteto.EvviRio.GUI;
#endregion

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	///   Provides a common base Form for Backup and Restore of Evvirio Data files.
	/// </summary>
	public class frmBackupRestoreBase : System.Windows.Forms.Form
	{
        #region *Component Designer generated code*
		protected System.Windows.Forms.Panel					panel1;
		protected System.Windows.Forms.Label					lblDataFolderTitle;
		protected System.Windows.Forms.Button					cmdCancel;
		protected System.Windows.Forms.Label					lblActionDescription;
		protected System.Windows.Forms.PictureBox				picAction;
		protected System.Windows.Forms.Button					cmdOK;
		protected System.Windows.Forms.Label					lblSelectedLocation;
        /// <summary>
        /// One row per data set. The row text is the set's suffix, which is also the key in
        /// _BooksSelected and, read as base 36, the lock record position.
        /// </summary>
        protected System.Windows.Forms.ListView                 lvBooks;
        /// <summary>
        /// Small arrow drawn over the sorted column's header; its Col remembers that column so
        /// clicking the arrow sorts the same column again.
        /// </summary>
        private Calteto.EvviRio.GUI.SortLabel lblSortDirection;
        /// <summary>
        /// The four headers are created in the constructor that takes data, not in
        /// InitializeComponent, so the parameterless constructor leaves the list without columns.
        /// </summary>
        protected Calteto.EvviRio.GUI.SortedColumnHeader chPrefix;
        protected Calteto.EvviRio.GUI.SortedColumnHeader chTitle;
        protected Calteto.EvviRio.GUI.SortedColumnHeader chComment;
        protected System.Windows.Forms.ToolTip FormToolTip;
        protected System.Windows.Forms.Label label1;
        protected Calteto.EvviRio.GUI.SortedColumnHeader chPackage;
        /// <summary>
        /// Holds the sort arrows: SortColumns shows image 0 for ascending and image 1 for
        /// descending.
        /// </summary>
        protected System.Windows.Forms.ImageList IL;
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Takes LV_ITEM by reference so a row state can be sent straight to the list view's window
		/// handle.
		/// </summary>
		[DllImport("user32.dll",EntryPoint="SendMessage")]
		protected static extern bool SendMessage(
			IntPtr hWnd,             // handle to window
			int msg,          // message
			int wParam,       // first message parameter
			ref LV_ITEM lParam   // second message parameter
			);
        /// <summary>
        /// Important Structure used in conjunction with OS API SendMessage() to
        /// set the focus state on an item in a ListView Control without requiring the
        /// it to have the control input focus.
        /// </summary>
		protected struct LV_ITEM
		{
			/// <summary>
			/// Keep these fields in this order and with these types, because the structure is
			/// marshalled field by field into the layout the native list view reads.
			/// </summary>
			public uint  mask;
			public int   iItem;
			public int   iSubItem;
			public uint  state;
			public uint  stateMask;
			[MarshalAs(UnmanagedType.LPTStr)]	// Ensure correct Unicode marshalling
			public string pszText;
			public int   cchTextMax;
			public int   iImage;
			public IntPtr  lParam;
		}

        /// <summary>
        /// Uses SendMessage() OS API to directly change the focus state on an item
        /// in a ListView without draging the input focus.
        /// </summary>
        /// <param name="Item">The Item to apply input Focus to.</param>
        /// <returns>True if SendMessage() OS API worked otherwise false.</returns>
        protected bool SetItemFocus(int Item)
        {
            // Stays false when the call throws; the exception is shown to the user rather than
            // passed up.
            bool Result = false;
            try
            {
                LV_ITEM Item_ = new LV_ITEM();
                Item_.iItem = 0;
                Item_.mask = 0x0008;        // LVIF_STATE
                Item_.state = 0x0003;       // LVIS_FOCUSED | LVIS_SELECTED
                Item_.stateMask = 0x0003;   // LVIS_FOCUSED | LVIS_SELECTED
                // The row index travels in wParam, not in the structure.
                Result = SendMessage(this.lvBooks.Handle,
									 0x102B,    // LVM_SETITEMSTATE
									 Item,
									 ref Item_);

            }
            catch (Exception Excpt)
            {
                MessageBox.Show(Excpt.Message);
            }

            return Result;
        }

        /// <summary>
        /// Builds only the designer controls. lblSortDirection starts hidden with Col 4 until
        /// SortColumns first places it and sets its column.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBackupRestoreBase));
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.lblDataFolderTitle = new System.Windows.Forms.Label();
            this.lblActionDescription = new System.Windows.Forms.Label();
            this.picAction = new System.Windows.Forms.PictureBox();
            this.lblSelectedLocation = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOK = new System.Windows.Forms.Button();
            this.lvBooks = new System.Windows.Forms.ListView();
            this.FormToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.IL = new System.Windows.Forms.ImageList(this.components);
            this.lblSortDirection = new Calteto.EvviRio.GUI.SortLabel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // panel1
            this.panel1.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.lblDataFolderTitle);
            this.panel1.Controls.Add(this.lblActionDescription);
            this.panel1.Controls.Add(this.picAction);
            this.panel1.Controls.Add(this.lblSelectedLocation);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(544, 80);
            this.panel1.TabIndex = 0;
            // label1
            this.label1.ForeColor = System.Drawing.SystemColors.Highlight;
            this.label1.Location = new System.Drawing.Point(56, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "Selected";
            this.label1.UseMnemonic = false;
            // lblDataFolderTitle
            this.lblDataFolderTitle.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDataFolderTitle.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblDataFolderTitle.Location = new System.Drawing.Point(56, 24);
            this.lblDataFolderTitle.Name = "lblDataFolderTitle";
            this.lblDataFolderTitle.Size = new System.Drawing.Size(416, 16);
            this.lblDataFolderTitle.TabIndex = 1;
            this.lblDataFolderTitle.Text = "*******";
            this.lblDataFolderTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblDataFolderTitle.UseMnemonic = false;
            // lblActionDescription
            this.lblActionDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblActionDescription.Font = new System.Drawing.Font("Times New Roman", 12F, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblActionDescription.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblActionDescription.Location = new System.Drawing.Point(56, 0);
            this.lblActionDescription.Name = "lblActionDescription";
            this.lblActionDescription.Size = new System.Drawing.Size(240, 20);
            this.lblActionDescription.TabIndex = 0;
            this.lblActionDescription.UseMnemonic = false;
            // picAction
            this.picAction.Dock = System.Windows.Forms.DockStyle.Left;
            this.picAction.Enabled = false;
            this.picAction.Location = new System.Drawing.Point(0, 0);
            this.picAction.Name = "picAction";
            this.picAction.Size = new System.Drawing.Size(48, 48);
            this.picAction.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picAction.TabIndex = 0;
            this.picAction.TabStop = false;
            // lblSelectedLocation
            this.lblSelectedLocation.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblSelectedLocation.Location = new System.Drawing.Point(112, 44);
            this.lblSelectedLocation.Name = "lblSelectedLocation";
            this.lblSelectedLocation.Size = new System.Drawing.Size(376, 35);
            this.lblSelectedLocation.TabIndex = 2;
            this.lblSelectedLocation.Text = "None Selected ";
            this.lblSelectedLocation.UseMnemonic = false;
            // cmdCancel
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(480, 248);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(64, 24);
            this.cmdCancel.TabIndex = 3;
            this.cmdCancel.Text = "Cancel";
            // cmdOK
            this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdOK.Enabled = false;
            this.cmdOK.Location = new System.Drawing.Point(0, 248);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(64, 24);
            this.cmdOK.TabIndex = 2;
            // lvBooks
            this.lvBooks.CheckBoxes = true;
            this.lvBooks.Dock = System.Windows.Forms.DockStyle.Top;
            this.lvBooks.FullRowSelect = true;
            this.lvBooks.GridLines = true;
            this.lvBooks.Location = new System.Drawing.Point(0, 80);
            this.lvBooks.Name = "lvBooks";
            this.lvBooks.Size = new System.Drawing.Size(544, 160);
            this.lvBooks.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvBooks.TabIndex = 1;
            this.lvBooks.View = System.Windows.Forms.View.Details;
            this.lvBooks.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnBooksUpdateKeyPress);
            this.lvBooks.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
            this.lvBooks.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnBooksUpdateItemCheck);
            // IL
            this.IL.ImageSize = new System.Drawing.Size(16, 16);
            this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
            this.IL.TransparentColor = System.Drawing.Color.Transparent;
            // lblSortDirection
            this.lblSortDirection.BackColor = System.Drawing.Color.Transparent;
            this.lblSortDirection.Col = 4;
            this.lblSortDirection.ImageIndex = 0;
            this.lblSortDirection.ImageList = this.IL;
            this.lblSortDirection.Location = new System.Drawing.Point(266, 130);
            this.lblSortDirection.Name = "lblSortDirection";
            this.lblSortDirection.Size = new System.Drawing.Size(12, 12);
            this.lblSortDirection.TabIndex = 4;
            this.lblSortDirection.UseMnemonic = false;
            this.lblSortDirection.Visible = false;
            this.lblSortDirection.Click += new System.EventHandler(this.OnSortDirectionClick);
            // frmBackupRestoreBase
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(544, 273);
            this.Controls.Add(this.lblSortDirection);
            this.Controls.Add(this.lvBooks);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.panel1);
            this.Name = "frmBackupRestoreBase";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region *Local Private and Protected Variables*
        #region *protected variables*
        /// <summary>
        /// Used to indicate whether the backup/restore operation is completed successfully.
        /// </summary>
        protected bool _Completed = false;

        /// <summary>
        /// An array of Books File Records passed .
        /// </summary>
        protected BooksFileRecord[] _Books=null;

        /// <summary>
        /// A List of folders containing Books Databases.
        /// </summary>
        protected DirectoryInfo _BooksFolder=null;

        /// <summary>
        /// A List of Books Databases for which Backup or Restore has been requested.
        /// </summary>
        protected Hashtable _BooksSelected=null;

        /// <summary>
        /// Reference to the EvviRio.Manlock.dat database used to track which books
        /// databases are locked due to Books Update, Export or Import operations.
        /// </summary>
        protected Manlock _Manlock = null;

        /// <summary>
        /// Reference to the DirectoryInfo object for the root folder where books
        /// databases are backed-up or restored.
        /// </summary>
        protected DirectoryInfo _RootDataSpec = null;

        /// <summary>
        /// Default books database to Backup/Restore.
        /// </summary>
        protected string _DefaultBooks = string.Empty;
        #endregion

        #region *Enums*
        /// <summary>
        /// EvviRio.IO.BooksDescRecord fields which are transferred to Zip
        /// Entry names.
        /// </summary>
        protected const int NO_BOOKS            = 0x00;
        /// <summary>
        /// All three are zero; OnFormLoad uses them as the empty-list count, the none-selected
        /// count and the first row index.
        /// </summary>
        protected const int NO_BOOKS_SELECTED   = 0x00;
        protected const int FIRST_BOOKS         = 0x00;

        /// <summary>
        /// These indexes follow the order in which the constructor adds the headers: Prefix 0, Pack
        /// 1, Title 2, Comment 3. So COLUMN_BOOKS_SUFFIX is the Prefix column, which shows
        /// BooksSuffix.
        /// </summary>
        protected const int COLUMN_BOOKS_SUFFIX = 0x00;
        protected const int COLUMN_PACKAGE      = 0x01;
        protected const int COLUMN_BOOKS_TITLE  = 0x02;
        protected const int COLUMN_ZIP_COMMENT  = 0x03;
        #endregion

        #region *Constants*
        /// <summary>
        /// Constant used in EvviRio.Zip.dat to indicate the file
        /// specification version to enable backward compatibility.
        /// </summary>
        public const int BACKUP_VERSION = 0x01;
        #endregion
        #endregion

        #region *Constructors*
        /// <summary>
        /// Leaves _Books, _Manlock and _BooksSelected null. The load, closing and dispose code
        /// still run because they find no columns, no rows and a null selection table.
        /// </summary>
        protected frmBackupRestoreBase()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Overloaded Contructor to initialize the form with the Arguments containing
        /// references to list of Folders and Data Folder tile etc.
       /// </summary>
       /// <param name="Books">Array containing list of Books DataBases cached in Books.dat file.</param>
        /// <param name="BooksFolder">Reference to a DirectoryInfo Object containing the list of folders.</param>
        /// <param name="DataFolderTitle">Title for displaying the Data Folder.</param>
        /// <param name="RootDataSpec">Full Path for the Root Folder where Backup copy is read.</param>
        /// <param name="DefaultBooks">Default BooksDatabase to get preference.</param>
        /// <remarks>Called By Every Client.</remarks>
        protected frmBackupRestoreBase(BooksFileRecord[] Books, DirectoryInfo BooksFolder,
            string DataFolderTitle, DirectoryInfo RootDataSpec, string DefaultBooks)
        {
            // Every trace enter is paired with a leave in the finally, so the trace stays balanced
            // when construction throws.
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Required for Windows Form Designer support
                InitializeComponent();

                this.chPrefix    = new SortedColumnHeader();
                this.chTitle     = new SortedColumnHeader();
                this.chComment   = new SortedColumnHeader();
                this.chPackage   = new SortedColumnHeader();

                // lvBooks
                this.lvBooks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                          this.chPrefix,
                                                                                          this.chPackage,
                                                                                          this.chTitle,
                                                                                          this.chComment});
                // chPrefix
                this.chPrefix.Text = "Prefix";
                this.chPrefix.Width = 66;
                // chTitle
                this.chTitle.Text = "Title";
                this.chTitle.Width = 208;
                // chComment
                this.chComment.Text = "Comment";
                this.chComment.Width = 263;
                // chPackage
                this.chPackage.Width = 40;
                this.chPackage.Text = "Pack";

                // Books and BooksFolder must not be null: the loop reads _Books and the lock file
                // is opened from _BooksFolder.FullName, so a null in either ends the constructor
                // with an exception.
                this._Books=Books;
                this._BooksFolder=BooksFolder;
                this.lblDataFolderTitle.Text = DataFolderTitle;
                this._RootDataSpec = RootDataSpec;
                this._DefaultBooks = DefaultBooks;
                // Keyed by row text with the BooksFileRecord as value; it lists exactly the sets
                // whose lock records this form has claimed.
                this._BooksSelected = new Hashtable(this._Books.Length);
                // Opened before the rows are added, so ticking the default books below claims it.
                this._Manlock = new Manlock(this._BooksFolder.FullName);
                // Mono 6.8 ticks a row even when OnBooksUpdateItemCheck refuses it: untick it again.
                this.lvBooks.ItemChecked += delegate(object sender, ItemCheckedEventArgs e)
                    { if (e.Item.Checked && !this._BooksSelected.ContainsKey(e.Item.Text)) e.Item.Checked = false; };
                // Mono 6.8 sorts the rows only once the list has its window: made now, a row keeps
                // its index while its tick is handled.
                IntPtr ListHandle = this.lvBooks.Handle;

                ListViewItem Current;
                foreach (BooksFileRecord item in this._Books)
                {
                    // Each row shows suffix, package prefix, short title and comment, starting
                    // grey. The record rides in Tag so it can be stored in _BooksSelected once the
                    // row is claimed.
                    Current = this.lvBooks.Items.Add(item.BooksSuffix);
                    Current.ForeColor = SystemColors.GrayText;
                    Current.SubItems.Add(item.PackagePrefix);
                    Current.SubItems.Add(item.BooksShortTitle);
                    Current.SubItems.Add(item.Comment);
                    Current.Tag = item;
                    // Matched on exact, case-sensitive suffix text. Ticking the box raises
                    // ItemCheck, which claims the lock record as a tick by the user does.
                    if (item.BooksSuffix == this._DefaultBooks)
                    {
                        Current.Checked = true;
                    }
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }
        #endregion

        #region *Overridden Property accessors*
        /// <summary>
        /// Must be provided by the Overridden Member in a Derived Class with
        /// a String value indicating the operation being performed for which
        /// the Form is being displayed for Inserting the appropriate verb in
        /// the Message Text (Restore or Backup).
        /// </summary>
        protected virtual string OperationText
        {
            // The base returns empty, so the in-use message loses its verb unless a derived form
            // overrides this.
            get { return String.Empty;}
        }

        /// <summary>
        /// Must be provided by the Overridden Member in a Derived Class with
        /// a String value indicating the operation being performed for which
        /// the Form is being displayed for Inserting the appropriate descriptor
        /// in the Message Text Caption (Restore or Backup).
        /// </summary>
        protected virtual string Action
        {
            // The base returns empty, which leaves the closing prompt's caption blank and its
            // message without a descriptor.
            get { return string.Empty;}
        }
        #endregion

        #region *Delegates and Data Event Handlers*
        #region *Data Events* 

        /// <summary>
        /// Handles the ItemCheck Event of the lvBooks Control used to toggle the include/exclude
        /// status of the currently selected Books with the ListViewSub Item's Check Status.
        /// This Event Handler also Handles the colouring of lvBooks SubItems and begins a 
        /// Transaction for creation, deletion or modification of Lock records in the Manlock File 
        /// Base (EvviRio.Manlock.dat) as appropriate.
        /// </summary>
        /// <param name="sender">The Book Folder Control (lvBooks) sending the event.</param>
        /// <param name="e">ItemCheckEventArgs event argument structure</param>
        protected virtual void OnBooksUpdateItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Addresses the lock file by the row's suffix read as a base-36 number, so each
                // data set has its own fixed record.
                this._Manlock.RecordPosition = Base36.FromBase36(this.lvBooks.Items[e.Index].Text);
                try
                {
                    lvBooks.Items[e.Index].Selected = true;
                    // The record is locked before LockedBy is read or written, and the finally
                    // below unlocks it on every path, including exceptions.
                    this._Manlock.LockRecord();

                    Font NewFont=null;

                    // When the state is not really changing, nothing is written and only the
                    // colour below is refreshed.
                    if (e.NewValue != e.CurrentValue)
                    {
                        // Freeing applies only to sets this form claimed, so unticking a row that
                        // is not in _BooksSelected writes nothing to its lock record.
                        if (e.NewValue==CheckState.Unchecked && this._BooksSelected.ContainsKey(lvBooks.Items[e.Index].Text))
                        {
                            this._BooksSelected.Remove(lvBooks.Items[e.Index].Text);

                            // A blank holder and date plus a space in Occupied mark the record
                            // free.
                            this._Manlock.LockedBy = String.Empty;
                            this._Manlock.LockDateTime = String.Empty;
                            this._Manlock.Occupied = ' ';
                            this._Manlock.WriteRecord();
                        }
                        else if (e.NewValue==CheckState.Checked && !this._BooksSelected.ContainsKey(lvBooks.Items[e.Index].Text))
                        {
                            // The set counts as free only when the holder is blank after trimming;
                            // any name, including this user's own, counts as in use.
                            if (this._Manlock.LockedBy.Trim() == String.Empty)
                            {
                                this._Manlock.LockedBy = CaltetoDiag.ThisUser;
                                this._Manlock.LockDateTime = Manlock.ToDosDate();
                                this._Manlock.Occupied = 'A';
                                this._Manlock.WriteRecord();

                                this._BooksSelected.Add(lvBooks.Items[e.Index].Text,
                                            lvBooks.Items[e.Index].Tag);
                                NewFont = new Font(lvBooks.Items[e.Index].Font, FontStyle.Regular);
                            }
                            else
                            {
                                // Setting NewValue vetoes the tick, so the row stays unchecked.
                                // The message names the set, the holder and the operation.
                                e.NewValue = CheckState.Unchecked;

                                NewFont = new Font(lvBooks.Items[e.Index].Font, FontStyle.Strikeout);
                                string InUseMsg = string.Format(ResourcesStrings.GetString("BACKUP_RESTORE_BOOKS_IN_USE_TEXT"),
                                    lvBooks.Items[e.Index].Text,
                                    this._Manlock.LockedBy,
                                    this.OperationText);
                                            
                                MessageBox.Show(this, InUseMsg,
                                    ResourcesStrings.GetString("BACKUP_RESTORE_BOOKS_IN_USE_CAPTION"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                                lvBooks.Items[e.Index].Selected = false;
                            }
                        }
                        // The font changes only on a claim (regular) or a refusal (strikeout);
                        // freeing a set keeps whatever font the row had.
                        if (NewFont!=null)
                        {
                            lvBooks.Items[e.Index].Font = NewFont;
                        }
                    }
                    // Uses the possibly vetoed NewValue, so a refused row turns grey; only checked
                    // rows get the normal text colour.
                    lvBooks.Items[e.Index].ForeColor=(e.NewValue==CheckState.Checked
                        ? SystemColors.WindowText : SystemColors.GrayText);
                }
                finally
                {
                    this._Manlock.UnlockRecord();
                }
            }
            catch (Exception Excpt)
            {
                // Errors are traced and not passed on; the row keeps a tick only while its set is
                // claimed in _BooksSelected.
                CaltetoDiag.TraceError(Excpt);
                e.NewValue = this._BooksSelected.ContainsKey(lvBooks.Items[e.Index].Text) ? CheckState.Checked : CheckState.Unchecked;
            }
            CaltetoDiag.ProgTraceLeave();
        }

        /// <summary>
        /// Handles the KeyPress Event of the lvBooks Control used to toggle the 
        /// include/exclude status of the currently selected Books with the
        /// ListViewSub Item's Check Status when the Enter Key is pressed.
        /// </summary>
        /// <param name="sender">The Book Folder Control (lvBooks) sending the event.</param>
        /// <param name="e">KeyPressEventArgs event argument structure</param>
        protected void OnBooksUpdateKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // KeyChar 13 is Enter. Only the first selected row is toggled, and changing
                // Checked raises ItemCheck, where the lock work happens.
                if (e.KeyChar == 13 && lvBooks.Items.Count > NO_BOOKS && lvBooks.SelectedItems.Count > NO_BOOKS_SELECTED)
                {
                    ListViewItem lvItem = lvBooks.SelectedItems[0];
                    lvItem.Checked = !lvItem.Checked;
                }
            }
            catch (Exception Excpt)
            {
                CaltetoDiag.TraceError(Excpt.Message);
            }
            
            CaltetoDiag.ProgTraceLeave();
        }

        #endregion
		#endregion

		#region *Overridden Methods*
		protected override void Dispose( bool disposing )
		{
            if(disposing)
			{
				// The null guard makes a second Dispose skip this block, because the table is set
				// to null below.
				if (this._BooksSelected != null)
				{
                    if (this._BooksSelected.Count > 0)
                    {
                        foreach (string ItemKey in this._BooksSelected.Keys)
                        {
                            try
                            {
                                // Frees a record only while this user still holds it, so a record
                                // that someone else has taken meanwhile is left alone.
                                this._Manlock.RecordPosition = Base36.FromBase36(ItemKey);
                                if (this._Manlock.LockedBy == CaltetoDiag.ThisUser)
                                {
                                    // Locked around the write and always unlocked in the finally,
                                    // as in OnBooksUpdateItemCheck.
                                    this._Manlock.LockRecord();
                                    try
                                    {
										this._Manlock.Occupied = ' ';
										this._Manlock.LockedBy = string.Empty;
										this._Manlock.LockDateTime = String.Empty;
										this._Manlock.WriteRecord();
                                    }
                                    finally
                                    {
                                        this._Manlock.UnlockRecord();
                                    }
                                }
                            }
                            catch (Exception Excpt)
                            {
                                // A failure on one set is reported and the loop goes on to the
                                // next set.
                                CaltetoDiag.ProcessTopLevelError(Excpt);
                            }
                        }
                    }
                    this._Manlock.Dispose();
					this._Manlock=null;
                    this._BooksSelected.Clear();
                    this._BooksSelected=null;
				}

				if(this.components != null)
				{
					components.Dispose();
				}
			}
			
            // Call base Dispose
			base.Dispose( disposing );
		}
		#endregion
        #region *Control Event Handler Methods*
        /// <summary>
        /// Handles the Load Event of the Form Class to laod the Form with the Designated Data Folder contents
        /// and Control Characteristics such as Colours.
        /// </summary>
        /// <param name="sender">The Form invoking the Create Method.</param>
        /// <param name="e">An empty EventArgs structure.</param>
        private void OnFormLoad(object sender, EventArgs e)
        {
            CaltetoDiag.ProgTraceEnter();
            int SortingColumnIndex = 0;
            SortOrder Sorting = SortOrder.Ascending;
            try
            {
                // Saved settings hold the column index (default 0) and the name of a SortOrder
                // value (default Descending). The stored order is the one from before the last
                // toggle, and SortColumns toggles it again, so the list returns as last shown.
                // With no saved values, column 0 is set to Descending, turned Ascending, and gets
                // arrow image 0.
                SortingColumnIndex = (int) TheApp.UserAppKey.GetValue(
                    "BackupRestoreSortOrderColumn", 0);
                Sorting = (SortOrder) Enum.Parse(
                            typeof(SortOrder),
                            (string) TheApp.UserAppKey.GetValue(
                                        "BackupRestoreSortOrder", SortOrder.Descending.ToString()));
        
                // Only the upper bound is checked. A wrongly typed value, an unknown name or a
                // negative index throws, and the empty catch skips the saved sort.
                if (this.lvBooks.Columns.Count > SortingColumnIndex)
                {
                    ((SortedColumnHeader) this.lvBooks.Columns[SortingColumnIndex]).SortDirection = Sorting;
                    this.SortColumns(SortingColumnIndex);
                }
            }
            catch(Exception) {}
            
            try
            {
                try
                {
                    // Selects the first row when none is selected, so the keyboard has a current
                    // row.
                    if (this.lvBooks.Items.Count > NO_BOOKS && this.lvBooks.SelectedItems.Count==NO_BOOKS_SELECTED)
                    {
                        this.lvBooks.Items[FIRST_BOOKS].Selected = true; 
                    }
                }
                catch (Exception Excp)
                {
                    CaltetoDiag.ProcessTopLevelError(Excp);
                    // A failure here ends the dialog with Abort instead of leaving it half loaded.
                    this.DialogResult = DialogResult.Abort;
                    this.Close();
                }
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        /// <summary>
        /// Handles the Closing Event of the current Form Instance to flag
        /// the user with a Cance Operation Message Dialog.
        /// </summary>
        /// <param name="sender">The current Form Instance.</param>
        /// <param name="e">CancelEventArgs event argument structure</param>
        private void OnFormClosing(object sender, CancelEventArgs e)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // Asks only when sets are claimed and _Completed is false. No is the default
                // button, and answering No cancels the close, so the claims stay held.
                if (this._BooksSelected != null
                    && this._BooksSelected.Count > 0
                    && !this._Completed)
                {
                    string Message = string.Format(
                                        ResourcesStrings.GetString(
                                        "BACKUP_RESTORE_OPERATION_NOT_PERFORMED_TEXT"),
                                        Action);
                    e.Cancel = MessageBox.Show(this,
                                        Message,
                                        Action,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2) == DialogResult.No;

                }
            }
            catch (Exception Excpt)
            {
                // On an error e.Cancel keeps its value, so a close that has not already been
                // cancelled goes ahead.
                CaltetoDiag.TraceError(Excpt);
            }

            CaltetoDiag.ProgTraceLeave();
        }

        private void SortColumns(int ColNumber)
        {
            CaltetoDiag.ProgTraceEnter();
            try
            {
                // The cast holds because the constructor adds only SortedColumnHeader columns; an
                // index outside the columns throws.
                SortedColumnHeader SortedColumn = (SortedColumnHeader) lvBooks.Columns[ColNumber];

                // Adds the widths of columns 0 through ColNumber and subtracts the label width,
                // which puts the arrow at the right edge of that header. Example with the
                // constructor widths: Title is column 2, so 66 + 40 + 208 = 314, minus the
                // 12-pixel label gives Left 302, and Top is 80 + 4 = 84.
                int lblLeft = 0;
                for (int i=0; i <= ColNumber; lblLeft+=lvBooks.Columns[i++].Width);
                lblLeft -= this.lblSortDirection.Width;
                this.lblSortDirection.Top = this.lvBooks.Top+4;
                this.lblSortDirection.Left = lblLeft;
                this.lblSortDirection.Col = ColNumber;
                this.lblSortDirection.Visible = true;
                this.lblSortDirection.BringToFront();

                // The direction is saved before it is flipped below; OnFormLoad relies on this to
                // reproduce the last view.
                TheApp.UserAppKey.SetValue(
                    "BackupRestoreSortOrderColumn", ColNumber);
                TheApp.UserAppKey.SetValue(
                    "BackupRestoreSortOrder", SortedColumn.SortDirection);
                
                // Each call flips the header's direction, so clicking the same column twice
                // reverses its sort.
                if (SortedColumn.SortDirection == SortOrder.Ascending)
                {
                    SortedColumn.SortDirection = SortOrder.Descending;
                }
                else
                {
                    SortedColumn.SortDirection= SortOrder.Ascending;
                }
                // Assigning a sorter makes the list view sort again; the comparer is given only
                // the column number.
                this.lvBooks.ListViewItemSorter = new ListViewItemComparer(ColNumber);
                // Descending shows image 1; ascending shows image 0.
                this.lblSortDirection.ImageIndex = SortedColumn.SortDirection==SortOrder.Descending ? 1 : 0;
            }
            finally
            {
                CaltetoDiag.ProgTraceLeave();
            }
        }

        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            // A header click sorts by that column and flips its direction.
            this.SortColumns(e.Column);
        }

        private void OnSortDirectionClick(object sender, System.EventArgs e)
        {
            // Clicking the arrow sorts the column stored in Col again, reversing its order.
            this.SortColumns(this.lblSortDirection.Col);
        }
        #endregion
	}
}
