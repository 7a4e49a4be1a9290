/*
 * Builds a dialogue that scans each given data folder for lock records and lists them with their
 * package and book details. The constructor shows a progress window, then calls Populate once per
 * folder. Populate reads the lock and book records side by side by record number and adds a row
 * for each qualifying lock. Column clicks re-sort the list and move an arrow label over the
 * clicked header. When the caller allows it, OK copies the selected row into SelectedLockedBooks
 * and closes the dialogue with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Calteto.EvviRio.GUI;
using Calteto.EvviRio.IO;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
  public class frmInUseBooks : System.Windows.Forms.Form
  {
    /// <summary>
    /// Holds the selected row's cells exactly as they are displayed, so LockDateTime is the
    /// formatted text and not a parsed date.
    /// </summary>
    public struct SelectedLockedBooksDetails
    {
      public string LockDateTime;
      public string LockedBy;
      public string PackagePrefix;
      public string BooksShortTitle;
      public string PackageTitle;
      public string BooksSuffix;
      public string PortfolioLocation;
    }

    private const int NO_LOCKED_BOOKS = 0;
    private const int FIRST_SELECTED = 0;
    private System.Windows.Forms.Label lblDataForder;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ListView lvLockedBooks;
    private SortedColumnHeader chPackagePrefix;
    private SortedColumnHeader chPackageTitle;
    private SortedColumnHeader chShortTitle;
    private SortedColumnHeader chLockedBy;
    private SortedColumnHeader chLockedDate;
    private System.ComponentModel.IContainer components;
    private SortedColumnHeader chBooksSuffix;
    private System.Windows.Forms.ImageList IL;
    private SortLabel lblSortDirection;
    private System.Windows.Forms.Panel panTitle;
    private System.Windows.Forms.Panel panCommands;
    private System.Windows.Forms.Button cmdOK;
    private System.Windows.Forms.Button cmdCancel;
    /// <summary>
    /// Stays a default struct with null fields unless OK is pressed while a row is selected.
    /// </summary>
    private SelectedLockedBooksDetails _SelectedLockedBooks;
    private SortedColumnHeader chPortfolioLocation;

    public readonly bool HasLockedBooks;

    public SelectedLockedBooksDetails SelectedLockedBooks
    {
      get { return _SelectedLockedBooks; }
    }

    /// <summary>
    /// Looked up by the upper-cased package prefix, so its keys must be upper case to match.
    /// </summary>
    private Hashtable _Packages = null;
    private bool _AllowOK = false;
    private frmInUseBooksProgress _Progress = null;

    /// <summary>
    /// Builds the dialogue to show locked packages
    /// </summary>
    public frmInUseBooks(Hashtable Packages, string[] DataFolders, string CabinetLocation, bool AllowOK)
    {
      CaltetoDiag.ProgTraceEnter();

      try
      {
        _Packages = Packages;
        _AllowOK = AllowOK;

        // The progress window lives only for this block, and Populate reports to it through _Progress,
        // so every scan must happen inside the using.
        using (frmInUseBooksProgress frm = _Progress = new frmInUseBooksProgress(DataFolders.Length, CabinetLocation))
        {
          frm.Show();
          frm.BringToFront();

          // Must run before the loop, because the list view and its column headers do not exist
          // until it does.
          InitializeComponent();

          int FolderNumber = 1;

          foreach (string Folder in DataFolders)
          {
            DirectoryInfo di = new DirectoryInfo(Folder);

            // A missing folder aborts construction, even when earlier folders were already
            // scanned.
            if (!di.Exists)
              throw new CaltetoNoDataFoldersException(Folder);

            // The count is cumulative, so the progress window shows rows found in all folders
            // scanned so far.
            int TotalLockedBooks = lvLockedBooks.Items.Count;

            _Progress.UpdateProgress(FolderNumber, Folder, TotalLockedBooks);

            Populate(di);

            FolderNumber++;
          }

          // An empty DataFolders array reaches DataFolders[0] and throws, so callers must pass at
          // least one folder.
          lblDataForder.Text = (DataFolders.Length > 1 ? "All" : DataFolders[0]);
          

          // Replaces the string type set in InitializeComponent, so this header reports DateTime
          // values.
          this.chLockedDate.ValueType = System.Type.GetType("System.DateTime");
          this.HasLockedBooks = lvLockedBooks.Items.Count > NO_LOCKED_BOOKS;

          // The first display is ordered by the suffix column.
          lvLockedBooks.ListViewItemSorter = new ListViewItemComparer(chBooksSuffix.Index);
          lvLockedBooks.Sort();

          // OK and selection handlers are wired only in picking mode, and cmdOK starts disabled
          // until a row is selected.
          if (_AllowOK)
            cmdOK.Click += new EventHandler(OnOKClick);


          if (_AllowOK)
            lvLockedBooks.SelectedIndexChanged +=
              new EventHandler(OnLockedBooksSelectedIndexChanged);

          cmdOK.Visible = _AllowOK;
          lvLockedBooks.HideSelection = _AllowOK;
        }
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
    }

    /// <summary>
    /// Constructs the controls without scanning any folder or wiring the OK and selection handlers.
    /// </summary>
    private frmInUseBooks()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources =
        new System.Resources.ResourceManager(typeof(frmInUseBooks));
      this.panTitle = new System.Windows.Forms.Panel();
      this.lblDataForder = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.lvLockedBooks = new System.Windows.Forms.ListView();
      this.chPackagePrefix = new SortedColumnHeader();
      this.chPackageTitle = new SortedColumnHeader();
      this.chShortTitle = new SortedColumnHeader();
      this.chBooksSuffix = new SortedColumnHeader();
      this.chLockedBy = new SortedColumnHeader();
      this.chLockedDate = new SortedColumnHeader();
      this.chPortfolioLocation = new SortedColumnHeader();
      this.IL = new System.Windows.Forms.ImageList(this.components);
      this.lblSortDirection = new SortLabel();
      this.panCommands = new System.Windows.Forms.Panel();
      this.cmdCancel = new System.Windows.Forms.Button();
      this.cmdOK = new System.Windows.Forms.Button();
      this.panTitle.SuspendLayout();
      this.panCommands.SuspendLayout();
      this.SuspendLayout();
      // 
      // panTitle
      // 
      this.panTitle.Controls.Add(this.lblDataForder);
      this.panTitle.Controls.Add(this.label1);
      this.panTitle.Dock = System.Windows.Forms.DockStyle.Top;
      this.panTitle.Location = new System.Drawing.Point(0, 0);
      this.panTitle.Name = "panTitle";
      this.panTitle.Size = new System.Drawing.Size(936, 32);
      this.panTitle.TabIndex = 0;
      // 
      // lblDataForder
      // 
      this.lblDataForder.AutoSize = true;
      this.lblDataForder.Location = new System.Drawing.Point(88, 8);
      this.lblDataForder.Name = "lblDataForder";
      this.lblDataForder.Size = new System.Drawing.Size(17, 16);
      this.lblDataForder.TabIndex = 3;
      this.lblDataForder.Text = "***";
      this.lblDataForder.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.BackColor = System.Drawing.Color.Transparent;
      this.label1.Location = new System.Drawing.Point(8, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(73, 16);
      this.label1.TabIndex = 2;
      this.label1.Text = "Data Folder: -";
      this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      // 
      // lvLockedBooks
      // 
      this.lvLockedBooks.Columns.AddRange(new ColumnHeader[] {
            this.chPackagePrefix,
            this.chPackageTitle,
            this.chShortTitle,
            this.chBooksSuffix,
            this.chLockedBy,
            this.chLockedDate,
            this.chPortfolioLocation});
      this.lvLockedBooks.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvLockedBooks.FullRowSelect = true;
      this.lvLockedBooks.GridLines = true;
      this.lvLockedBooks.Location = new System.Drawing.Point(0, 32);
      this.lvLockedBooks.MultiSelect = false;
      this.lvLockedBooks.Name = "lvLockedBooks";
      this.lvLockedBooks.Size = new System.Drawing.Size(936, 241);
      this.lvLockedBooks.TabIndex = 1;
      this.lvLockedBooks.View = System.Windows.Forms.View.Details;
      this.lvLockedBooks.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnLockedBooksColumnClick);
      // 
      // chPackagePrefix
      // 
      this.chPackagePrefix.SortDirection = System.Windows.Forms.SortOrder.Descending;
      this.chPackagePrefix.Text = "";
      this.chPackagePrefix.ValueType = typeof(string);
      this.chPackagePrefix.Width = 34;
      // 
      // chPackageTitle
      // 
      this.chPackageTitle.SortDirection = System.Windows.Forms.SortOrder.Descending;
      this.chPackageTitle.Text = "Package";
      this.chPackageTitle.ValueType = typeof(string);
      this.chPackageTitle.Width = 74;
      // 
      // chShortTitle
      // 
      this.chShortTitle.SortDirection = System.Windows.Forms.SortOrder.Descending;
      this.chShortTitle.Text = "Books";
      this.chShortTitle.ValueType = typeof(string);
      this.chShortTitle.Width = 171;
      // 
      // chBooksSuffix
      // 
      this.chBooksSuffix.SortDirection = System.Windows.Forms.SortOrder.Descending;
      this.chBooksSuffix.Text = "";
      this.chBooksSuffix.ValueType = typeof(string);
      this.chBooksSuffix.Width = 41;
      // 
      // chLockedBy
      // 
      this.chLockedBy.SortDirection = System.Windows.Forms.SortOrder.Descending;
      this.chLockedBy.Text = "Locked By";
      this.chLockedBy.ValueType = typeof(string);
      this.chLockedBy.Width = 149;
      // 
      // chLockedDate
      // 
      this.chLockedDate.SortDirection = System.Windows.Forms.SortOrder.Descending;
      this.chLockedDate.Text = "Locked At";
      this.chLockedDate.ValueType = typeof(string);
      this.chLockedDate.Width = 190;
      // 
      // chPortfolioLocation
      // 
      this.chPortfolioLocation.Text = "Portfolio Location";
      this.chPortfolioLocation.Width = 246;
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
      this.lblSortDirection.Location = new System.Drawing.Point(172, 0);
      this.lblSortDirection.Name = "lblSortDirection";
      this.lblSortDirection.Size = new System.Drawing.Size(12, 12);
      this.lblSortDirection.TabIndex = 3;
      this.lblSortDirection.UseMnemonic = false;
      this.lblSortDirection.Visible = false;
      this.lblSortDirection.Click += new System.EventHandler(this.OnSortDirectionClick);
      // 
      // panCommands
      // 
      this.panCommands.Controls.Add(this.cmdCancel);
      this.panCommands.Controls.Add(this.cmdOK);
      this.panCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panCommands.Location = new System.Drawing.Point(0, 273);
      this.panCommands.Name = "panCommands";
      this.panCommands.Size = new System.Drawing.Size(936, 32);
      this.panCommands.TabIndex = 5;
      // 
      // cmdCancel
      // 
      this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cmdCancel.Location = new System.Drawing.Point(864, 8);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new System.Drawing.Size(64, 20);
      this.cmdCancel.TabIndex = 1;
      this.cmdCancel.Text = "Cancel";
      // 
      // cmdOK
      // 
      this.cmdOK.Enabled = false;
      this.cmdOK.Location = new System.Drawing.Point(8, 8);
      this.cmdOK.Name = "cmdOK";
      this.cmdOK.Size = new System.Drawing.Size(64, 20);
      this.cmdOK.TabIndex = 0;
      this.cmdOK.Text = "OK";
      // 
      // frmInUseBooks
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.SystemColors.Control;
      this.CancelButton = this.cmdCancel;
      this.ClientSize = new System.Drawing.Size(936, 305);
      this.Controls.Add(this.lvLockedBooks);
      this.Controls.Add(this.panCommands);
      this.Controls.Add(this.lblSortDirection);
      this.Controls.Add(this.panTitle);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmInUseBooks";
      this.Text = "Locked Books";
      this.panTitle.ResumeLayout(false);
      this.panCommands.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Populates the locked books list
    /// </summary>
    private void Populate(DirectoryInfo DataFolder)
    {
      ManBooks IndBooks = null;
      Manlock IndLock = null;

      CaltetoDiag.ProgTraceEnter();

      try
      {
        // IndLock instantiated.
        IndLock = new Manlock(DataFolder.FullName);
        IndBooks = new ManBooks(DataFolder.FullName);

        if (IndBooks.RecordCount > 0)
        {
          // Records are numbered from 1 through RecordCount inclusive, and the same number i
          // positions both the lock file and the books file, so row i of one is taken to describe
          // row i of the other.
          for (long i = 1; i <= IndBooks.RecordCount; i++)
          {
            // Pumping messages for each record keeps the progress window painted during a long
            // scan.
            this._Progress.Refresh();
            System.Windows.Forms.Application.DoEvents();

            IndLock.RecordPosition = i;
            IndLock.ReadCurrentRecord();

            string LockDateTime = String.Empty;
            string LockedBy = String.Empty;
            string PackagePrefix = String.Empty;
            string BooksShortTitle = String.Empty;
            string PackageTitle = string.Empty;
            string BooksSuffix = string.Empty;

            // Looking at shared lock records only!
            // If they were shared OR allowed to proceed
            if ((IndLock.Occupied == 'D') || (IndLock.Occupied == 'A'))
            {
              // Sized by column count and filled by each header's Index, so cells land correctly
              // whatever the column order.
              string[] item = new string[this.lvLockedBooks.Columns.Count];

              // An empty lock date leaves the cell blank; otherwise the converted date is shown as
              // culture-formatted text.
              LockDateTime =
                ((IndLock.LockDateTime == String.Empty)
                ? String.Empty
                : Manlock.FromDosDate(IndLock.LockDateTime).ToString());

              LockedBy = IndLock.LockedBy;

              try
              {
                IndBooks.RecordPosition = i;
                PackagePrefix = IndBooks.PackagePrefix.ToUpper();

                if (_Packages.ContainsKey(PackagePrefix))
                  PackageTitle = (string)_Packages[PackagePrefix];
                else
                  PackageTitle = "**???**";

                BooksShortTitle = IndBooks.BooksShortTitle;
                // The suffix is the record number converted by Base36.ToBase36, so record 1 yields
                // ToBase36(1).
                BooksSuffix = Base36.ToBase36((int)i);
              }
              catch (Exception ex)
              {
                // A failed book read still adds a row, with the error message in both the prefix
                // and title cells.
                PackagePrefix = (BooksShortTitle = ex.Message);
              }

              item[this.chLockedBy.Index] = LockedBy;
              item[this.chLockedDate.Index] = LockDateTime;
              item[this.chPackagePrefix.Index] = PackagePrefix;
              item[this.chPackageTitle.Index] = PackageTitle;
              item[this.chShortTitle.Index] = BooksShortTitle;
              item[this.chBooksSuffix.Index] = BooksSuffix;
              item[this.chPortfolioLocation.Index] = DataFolder.FullName;

              lvLockedBooks.Items.Add(new ListViewItem(item));

              _Progress.UpdateProgress(DataFolder.FullName, this.lvLockedBooks.Items.Count);
            }
          }
        }
      }
      finally
      {
        // Both readers are disposed even when the scan throws.
        if (IndBooks != null)
        {
          IndBooks.Dispose();
          IndBooks = null;
        }

        if (IndLock != null)
        {
          IndLock.Dispose();
          IndLock = null;
        }

        CaltetoDiag.ProgTraceLeave();
      }
    }

    private void OnLockedBooksColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
    {
      SortColumns(e.Column);
    }

    private void SortColumns(int ColNumber)
    {
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // Get the column in question.
        SortedColumnHeader SortedColumn = (SortedColumnHeader)lvLockedBooks.Columns[ColNumber];

        // Tally up the Width of the columns from 0 to the clicked column
        int CurOffSet = 0;

        // Summing the widths through the clicked column and subtracting the label width puts the
        // arrow at that header's right edge. For widths 34, 74 and 171, clicking column 2 gives
        // 279 - 12 = 267.
        for (int i = 0; i <= ColNumber; i++)
          CurOffSet += lvLockedBooks.Columns[i].Width;

        CurOffSet = CurOffSet - lblSortDirection.Width;

        // Move the lblSortDirection
        lblSortDirection.Top = lvLockedBooks.Top + 4;
        lblSortDirection.Left = CurOffSet;

        lblSortDirection.Col = ColNumber;
        lblSortDirection.Visible = true;
        lblSortDirection.BringToFront();

        //Set sort direction
        if (SortedColumn.SortDirection == SortOrder.Ascending)
        {
          // Any direction other than Ascending becomes Ascending, and the designer starts columns
          // at Descending, so a column's first click sorts it ascending.
          SortedColumn.SortDirection = SortOrder.Descending;
        }
        else
        {
          SortedColumn.SortDirection = SortOrder.Ascending;
        }

        // Perform the sort with these new sort options.
        lvLockedBooks.ListViewItemSorter = new ListViewItemComparer(ColNumber);
        
        // Correct the arrow direction
        lblSortDirection.ImageIndex = ((SortedColumn.SortDirection == SortOrder.Descending) ? 1 : 0);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
    }

    /// <summary>
    /// The arrow label remembers its column in Col, so clicking it flips that column's direction
    /// again.
    /// </summary>
    private void OnSortDirectionClick(object sender, System.EventArgs e)
    {
      // Just re-call the column click
      SortColumns(this.lblSortDirection.Col);
    }

    private void OnOKClick(object sender, EventArgs e)
    {
      CaltetoDiag.ProgTraceEnter();

      if (_AllowOK)
        try
        {
          if (lvLockedBooks.SelectedItems.Count > 0)
          {
            // FIRST_SELECTED is used as index 0, the single selected row, since MultiSelect is off.
            _SelectedLockedBooks.BooksSuffix = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chBooksSuffix.Index].Text;
            _SelectedLockedBooks.BooksShortTitle = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chShortTitle.Index].Text;
            _SelectedLockedBooks.LockDateTime = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chLockedDate.Index].Text;
            _SelectedLockedBooks.LockedBy = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chLockedBy.Index].Text;
            _SelectedLockedBooks.PackagePrefix = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chPackagePrefix.Index].Text;
            _SelectedLockedBooks.PackageTitle = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chPackageTitle.Index].Text;
            _SelectedLockedBooks.PortfolioLocation = lvLockedBooks.SelectedItems[FIRST_SELECTED].SubItems[this.chPortfolioLocation.Index].Text;

            // Setting DialogResult closes a modal dialogue; with nothing selected, the dialogue
            // stays open.
            this.DialogResult = DialogResult.OK;
          }
        }
        catch (Exception ex)
        {
          // Errors are reported here and not rethrown, so the trace leave below is still reached.
          CaltetoDiag.ProcessTopLevelError(ex);
        }

      CaltetoDiag.ProgTraceLeave();
    }

    private void OnLockedBooksSelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        // Keeps OK usable only while a row is selected; any exception here is ignored.
        cmdOK.Enabled = (this.lvLockedBooks.SelectedItems.Count > 0);
      }
      catch (Exception )
      {
      }
    }
  }
}
