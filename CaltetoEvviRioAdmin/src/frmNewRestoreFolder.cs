/*
 * Shows the subfolders of a data root in a list and lets the user type a folder name, with a fixed
 * extension added, to create a new restore folder or, when existing folders are allowed, to pick
 * one. The constructors chain from the three-argument form down to the one-argument form, which
 * builds the controls and fills the list before the flag and extension are stored. Keystrokes are
 * filtered and the whole text is checked again on every change, which is what enables OK. OK
 * checks reserved names and existing directories before creating anything. After DialogResult.OK,
 * the caller reads SelectedFolder and FolderCreated.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Resources;

using Calteto.Diagnostics;
using Calteto.EvviRio.GUI;

namespace Calteto.EvviRio.Admin 
{
  /// <summary>
  /// Dialog for selecting or creating a restore folder.
  /// </summary>
  internal class frmNewRestoreFolder : Form 
  {
    #region Private Constants

    /// <summary>
    /// Indexes into the IL image strip. PopulateFolderListView picks one per folder kind.
    /// </summary>
    private const int TRAINER_ICON				= 0;
    private const int LAST_YEAR_ICON			= 1;
    private const int DATA_FOLDER_ICON			= 2;
    private const int RESERVED_ICON				= 3;

    #endregion

    #region Private Variables

    // Form Controls
    private System.Windows.Forms.TextBox txtFolderName;
    private System.Windows.Forms.Button cmdOK;
    private System.Windows.Forms.Button cmdCancel;
    private System.Windows.Forms.ListView lvFolders;
    private System.Windows.Forms.ColumnHeader chFolderName;
    private System.Windows.Forms.ImageList IL;
    private System.Windows.Forms.ToolTip FormToolTip;
    private System.Windows.Forms.Label lblFolderNameText;
    private System.Windows.Forms.Label lblExtention;

    //Non-UI
    private System.ComponentModel.IContainer components;

    // Control variables
    private bool _FolderCanExist = false;
    /// <summary>
    /// Set true only when OnOK actually creates a directory, so picking an existing or reserved
    /// folder leaves it false.
    /// </summary>
    private bool _FolderCreated = false;
    /// <summary>
    /// Added to the typed name in OnOK and shown in lblExtention. When it is empty, the name is
    /// used exactly as typed.
    /// </summary>
    private string _Extention = string.Empty;
		
    // Public Values
    private DirectoryInfo _SelectedFolder = null;

    // Internal Values
    private DirectoryInfo _DataRoot = null;

    #endregion

    #region Public/Internal Constructors & Destructor

    /// <summary>
    /// Constructor
    /// </summary>
    internal frmNewRestoreFolder(DirectoryInfo DataRoot, bool FolderCanExist, string Extention) : 
      this(DataRoot, FolderCanExist)
    {
      // this(DataRoot) has already run InitializeComponent by now, so lblExtention exists and can
      // be set here.
      _Extention = Extention;
      lblExtention.Text = _Extention;

    }   
	
    /// <summary>
    /// Constructor
    /// </summary>
    internal frmNewRestoreFolder(DirectoryInfo DataRoot, bool FolderCanExist) : 
      this(DataRoot)
    {
      // Set after the list is filled. OnFormLoad reads it later to choose the captions.
      _FolderCanExist = FolderCanExist;
    }   
	
    /// <summary>
    /// Constructor
    /// </summary>
    internal frmNewRestoreFolder(DirectoryInfo DataRoot)
    {
      CaltetoDiag.ProgTraceEnter();
      try
      {
        InitializeComponent();
				
        // Must be set before PopulateFolderListView, which lists this root's subdirectories. A
        // null root would throw there.
        _DataRoot = DataRoot;
			
        PopulateFolderListView();
      }
      finally
      {
        // Kept in finally so every trace enter is paired even if filling the list throws.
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
        if (components != null) 
        {
          components.Dispose();
        }
        //NOTE This clean up code is necessary to assist the GC in the
        //     recycling of References to objects should this form be
        //     accidently retained
        _DataRoot = null;
        // Dropping these references lets the directory objects be collected even if the form
        // itself is still referenced.
        _SelectedFolder = null;
      }
      base.Dispose( disposing );
    }

    #endregion

    #region Public/Internal Properties

    /// <summary>
    /// Returns True if a new restore folder was created.
    /// </summary>
    internal bool FolderCreated
    {
      get { return _FolderCreated; }
    }

    /// <summary>
    /// Returns the selected folder.
    /// </summary>
    internal DirectoryInfo SelectedFolder
    {
      get { return _SelectedFolder; }
    }

    #endregion

    #region Windows Form Designer generated code
		
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() 
    {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmNewRestoreFolder));
      this.txtFolderName = new System.Windows.Forms.TextBox();
      this.lblFolderNameText = new System.Windows.Forms.Label();
      this.cmdOK = new System.Windows.Forms.Button();
      this.cmdCancel = new System.Windows.Forms.Button();
      this.lvFolders = new System.Windows.Forms.ListView();
      this.chFolderName = new System.Windows.Forms.ColumnHeader();
      this.IL = new System.Windows.Forms.ImageList(this.components);
      this.FormToolTip = new System.Windows.Forms.ToolTip(this.components);
      this.lblExtention = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // txtFolderName
      // 
      this.txtFolderName.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.txtFolderName.Location = new System.Drawing.Point(8, 150);
      this.txtFolderName.MaxLength = 64;
      this.txtFolderName.Name = "txtFolderName";
      this.txtFolderName.Size = new System.Drawing.Size(240, 20);
      this.txtFolderName.TabIndex = 2;
      this.txtFolderName.Text = "";
      this.txtFolderName.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.txtFolderName.TextChanged += new System.EventHandler(this.OnNewFolderNameChange);
      this.txtFolderName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnFolderNameKeyPress);
      // 
      // lblFolderNameText
      // 
      this.lblFolderNameText.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.lblFolderNameText.BackColor = System.Drawing.Color.Transparent;
      this.lblFolderNameText.Location = new System.Drawing.Point(0, 120);
      this.lblFolderNameText.Name = "lblFolderNameText";
      this.lblFolderNameText.Size = new System.Drawing.Size(176, 24);
      this.lblFolderNameText.TabIndex = 1;
      // 
      // cmdOK
      // 
      this.cmdOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
      this.cmdOK.Enabled = false;
      this.cmdOK.Location = new System.Drawing.Point(8, 182);
      this.cmdOK.Name = "cmdOK";
      this.cmdOK.Size = new System.Drawing.Size(48, 18);
      this.cmdOK.TabIndex = 3;
      this.cmdOK.Text = "OK";
      this.cmdOK.Click += new System.EventHandler(this.OnOK);
      // 
      // cmdCancel
      // 
      this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cmdCancel.Location = new System.Drawing.Point(232, 182);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new System.Drawing.Size(48, 18);
      this.cmdCancel.TabIndex = 4;
      this.cmdCancel.Text = "Cancel";
      // 
      // lvFolders
      // 
      this.lvFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                 this.chFolderName});
      this.lvFolders.Dock = System.Windows.Forms.DockStyle.Top;
      this.lvFolders.FullRowSelect = true;
      this.lvFolders.GridLines = true;
      this.lvFolders.Location = new System.Drawing.Point(0, 0);
      this.lvFolders.MultiSelect = false;
      this.lvFolders.Name = "lvFolders";
      this.lvFolders.Size = new System.Drawing.Size(288, 112);
      this.lvFolders.SmallImageList = this.IL;
      this.lvFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.lvFolders.TabIndex = 0;
      this.lvFolders.View = System.Windows.Forms.View.Details;
      this.lvFolders.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFoldersKeyDown);
      this.lvFolders.DoubleClick += new System.EventHandler(this.OnFoldersDoubleClick);
      this.lvFolders.Leave += new System.EventHandler(this.OnFolderLeave);
      this.lvFolders.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnFoldersMouseMove);
      this.lvFolders.Enter += new System.EventHandler(this.OnFolderEnter);
      // 
      // chFolderName
      // 
      this.chFolderName.Text = "Existing Folders";
      this.chFolderName.Width = 262;
      // 
      // IL
      // 
      this.IL.ImageSize = new System.Drawing.Size(16, 16);
      this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
      this.IL.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // lblExtention
      // 
      this.lblExtention.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.lblExtention.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lblExtention.Location = new System.Drawing.Point(248, 150);
      this.lblExtention.Name = "lblExtention";
      this.lblExtention.Size = new System.Drawing.Size(24, 20);
      this.lblExtention.TabIndex = 5;
      this.lblExtention.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      // 
      // frmNewRestoreFolder
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.cmdCancel;
      this.ClientSize = new System.Drawing.Size(288, 199);
      this.Controls.Add(this.lblExtention);
      this.Controls.Add(this.lvFolders);
      this.Controls.Add(this.cmdCancel);
      this.Controls.Add(this.cmdOK);
      this.Controls.Add(this.lblFolderNameText);
      this.Controls.Add(this.txtFolderName);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmNewRestoreFolder";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Load += new System.EventHandler(this.OnFormLoad);
      this.ResumeLayout(false);

    }
		
    #endregion

    #region Private Methods

    /// <summary>
    /// Selects the existing folder or creates the new one
    /// </summary>
    private void OnOK(object sender, EventArgs e)
    {
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // For example, the text "Main" with the extension ".x" gives "Main.x". All checks and the
        // creation below use this full name.
        string NewName = txtFolderName.Text + _Extention;

        // Reserved names are checked first. They can be selected, though never created, when
        // existing folders are allowed. Otherwise a warning is shown and the dialog stays open.
        if (frmSelectedFolders.IsReservedFolderName(NewName))
        {
          if (!_FolderCanExist)
          {
            MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_FOLDER_IS_RESERVED_TEXT"), NewName), 
              ResourcesStrings.GetString("RESTORE_FOLDER_IS_INVALID_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
          else
          {
            _SelectedFolder = new DirectoryInfo(Path.Combine(_DataRoot.FullName, NewName));
            DialogResult = DialogResult.OK;
            Close();
          }
        }
        else if (_DataRoot.GetDirectories(NewName).Length > 0)
        {
          // Reached when GetDirectories, using NewName as a search pattern, returned at least one
          // match. Existing folders are accepted only when allowed.
          if (!_FolderCanExist)
          {
            MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_FOLDER_ALREADY_EXISTS_TEXT"), 
              NewName, _DataRoot.FullName), ResourcesStrings.GetString("RESTORE_FOLDER_IS_INVALID_CAPTION"),
              MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
          else
          {
            _SelectedFolder = new DirectoryInfo(Path.Combine(_DataRoot.FullName, NewName));
            DialogResult = DialogResult.OK;
            Close();
          }
        }
        else
        {
          string NewFolder = string.Empty;
          try
          {
            NewFolder = Path.Combine(_DataRoot.FullName, NewName);
            // CreateDirectory returns the new folder. The flag and result are set only after it
            // succeeds, so a failure leaves FolderCreated false and the dialog open.
            _SelectedFolder = Directory.CreateDirectory(NewFolder);
            _FolderCreated = true;
            DialogResult = DialogResult.OK;
            Close();
          }
          catch (Exception CreateErr)
          {
            // These path and file system errors become a warning so the user can try another name.
            // Any other exception goes to the top-level handler.
            if ((CreateErr is ArgumentException) ||
              (CreateErr is UnauthorizedAccessException) ||
              (CreateErr is IOException) ||
              (CreateErr is PathTooLongException))
            {
              MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_FOLDER_CREATE_FAILED_TEXT"), 
                NewName, CreateErr.Message), ResourcesStrings.GetString("RESTORE_FOLDER_IS_INVALID_CAPTION"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
              CaltetoDiag.ProcessTopLevelError(CreateErr);
            }
          }
        }
      }
      catch (Exception Err)
      { 
        // Catches failures in the reserved check or the directory search, which fall outside the
        // inner try.
        CaltetoDiag.ProcessTopLevelError(Err);
      }
      // Runs after both the normal path and the catch, because the catch does not rethrow.
      CaltetoDiag.ProgTraceLeave();
    }

    /// <summary>
    /// Checks the folder name for bad characters
    ///  - As the user types limit input to DOS Filename
    ///    valid characters. If a folder name is typed in
    ///    that the OS does not like then this check is
    ///    repeated with the MessageBox shown and the last action
    ///    undone - No special char handling currently in here.
    /// </summary>
    private void OnNewFolderNameChange(object sender, EventArgs e)
    {
      try
      {
        char Ch;
        // Pasted text bypasses OnFolderNameKeyPress, so every character is checked again here
        // against the same set. The first bad one throws to reach the catch.
        string Folder = txtFolderName.Text;

        // Check provided folder name
        for (int i = 0; i < Folder.Length; i++)
        {
          Ch = Folder[i];

          // Check the char is a valid DOS Filename char
          if (!(char.IsLetterOrDigit(Ch) || 
            (Ch == ' ') || (Ch == '_') || (Ch == '-')))
          {
            throw new ApplicationException("Invalid Char");
          }
        }
        // Check it is accepted by the FileSystem API - 
        DirectoryInfo DInfo = new DirectoryInfo(Path.Combine(_DataRoot.FullName, 
          txtFolderName.Text));

        // Now it's passed the checking allow the OK
        cmdOK.Enabled = (txtFolderName.Text.Trim().Length > 0);
      }
      catch (Exception)
      {
        // On any failure, OK is disabled, a warning is shown, the last edit is undone and the text
        // is selected. Whitespace-only text passes the checks but trims to length 0, so OK stays
        // disabled.
        cmdOK.Enabled = false;

        MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_FOLDER_CONTAINS_BAD_CHARS_TEXT"), 
          txtFolderName.Text), ResourcesStrings.GetString("RESTORE_FOLDER_IS_INVALID_CAPTION"),
          MessageBoxButtons.OK, MessageBoxIcon.Warning);

        txtFolderName.Undo();
        txtFolderName.SelectAll();
      }
    }

    /// <summary>
    /// Populates the OriginFolder ListView
    /// </summary>
    private void PopulateFolderListView()
    {
      CaltetoDiag.ProgTraceEnter();
      try
      {
        // One item per subdirectory. Because lvFolders sorts ascending, the display order is
        // alphabetical, not enumeration order.
        foreach (DirectoryInfo Folder in _DataRoot.GetDirectories())
        {
          ListViewItem LVI = new ListViewItem(Folder.Name);
          lvFolders.Items.Add(LVI);

          // Set Icons and tooltips
          if (!frmSelectedFolders.IsReservedFolderName(Folder.Name))
          {
            // Extensions are compared with string equality, so a differently cased extension falls
            // through to the books folder case.
            if (Folder.Extension == frmRefreshTrainer.TRAINER_FOLDER_EXTENTION)
            {
              LVI.ImageIndex = TRAINER_ICON;
              // Each Tag string is shown later as the tooltip in OnFoldersMouseMove.
              LVI.Tag = "Trainer Folder";
            }
            else if (Folder.Extension == frmCopyToLast.LAST_YEAR_FOLDER_EXTENTION)
            {
              LVI.ImageIndex = LAST_YEAR_ICON;
              LVI.Tag = "Last Year Folder";
            }
            else
            {
              LVI.ImageIndex = DATA_FOLDER_ICON;
              LVI.Tag = "Books Folder";
            }
          }
          else
          {
            // It's a reserved folder name so gray it out
            LVI.ForeColor = SystemColors.GrayText;
            LVI.ImageIndex = RESERVED_ICON;
            LVI.Tag = "Reserved Folder";
          }
        }

        // Select the first item in the list
        if (lvFolders.Items.Count > 0)
        {
          // With ascending sorting, item 0 is the alphabetically first folder.
          lvFolders.Items[0].Selected = true;
        }
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
    }

    /// <summary>
    /// Copies the double clicked folder name into the name text box
    /// </summary>
    private void OnFoldersDoubleClick(object sender, System.EventArgs e)
    {
      CaltetoDiag.ProgTraceEnter();
      // Copying a listed name into the text box is offered only when existing folders may be
      // chosen. Otherwise double-click does nothing.
      if (_FolderCanExist)
      {
        int SubItemNo = 0, ItemNo = 0;

        try
        {
          // The screen cursor position is converted to list coordinates, so a double-click on
          // empty list space finds no hit and is ignored. UpdateText then copies the focused item.
          Point Position = lvFolders.
            PointToClient(new Point(Cursor.Position.X, Cursor.Position.Y));
          if (Helpers.HitTest(lvFolders.Handle, Position, out ItemNo, out SubItemNo))
          {
            UpdateText();
          }
        }
        catch (Exception Err)
        {
          CaltetoDiag.ProcessTopLevelError(Err);
        }
      }

      CaltetoDiag.ProgTraceLeave();
    }

    /// <summary>
    /// Copies the focused folder name into the name text box on ENTER key
    /// </summary>
    private void OnFoldersKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      CaltetoDiag.ProgTraceEnter();
      if (_FolderCanExist)
      {
        try
        {
          // Only a plain Enter on a focused item copies its name.
          if ((lvFolders.FocusedItem != null) && 
            (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None))
          {
            UpdateText();
          }
        }
        catch (Exception Err)
        {
          CaltetoDiag.ProcessTopLevelError(Err);
        }
      }
      CaltetoDiag.ProgTraceLeave();
    }

    /// <summary>
    /// Remove default accept button so enter is available in list
    /// </summary>
    private void OnFolderEnter(object sender, System.EventArgs e)
    {
      // While the list has focus there is no accept button, so Enter reaches OnFoldersKeyDown
      // instead of clicking OK. OnFolderLeave puts cmdOK back.
      AcceptButton = null;
    }

    /// <summary>
    /// Set default Ok button on exit list
    /// </summary>
    private void OnFolderLeave(object sender, EventArgs e)
    {
      AcceptButton = cmdOK;
    }

    /// <summary>
    /// Updates the tooltip on mouse move
    /// </summary>
    private void OnFoldersMouseMove(object sender, MouseEventArgs e)
    {
      string TipText = string.Empty;
      int ColNum = 0, RowNum = 0;

      try
      {
        if (Helpers.HitTest(lvFolders.Handle, new Point(e.X, e.Y), 
          out RowNum, out ColNum))
        {
          // The row index from HitTest indexes Items. If nothing is under the mouse, TipText stays
          // empty, which clears the tooltip. Errors are ignored so mouse movement never raises a
          // message.
          TipText = (string)lvFolders.Items[RowNum].Tag;
        }
        // Set the tooltip - hides empty tip
        FormToolTip.SetToolTip(lvFolders, TipText);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Filters keys that can be used as folder names
    /// </summary>
    private void OnFolderNameKeyPress(object sender, KeyPressEventArgs e)
    {
      try
      {
        // Character 8 is backspace and is allowed. Any other key outside letters, digits, space,
        // underscore and hyphen is dropped by marking it handled.
        if (e.KeyChar != 8 && (!char.IsLetterOrDigit(e.KeyChar) && 
          (e.KeyChar != ' ') && (e.KeyChar != '_') && (e.KeyChar != '-')))
        {
          e.Handled = true;
        }
      }
      catch (Exception Err)
      {
        CaltetoDiag.TraceError(Err);
      }
    }

    /// <summary>
    /// Updates the name text box from the listview double click
    /// </summary>
    private void UpdateText()
    {
      try
      {
        // The handler is unhooked so that setting the text below is not checked again. Removing a
        // handler that is not attached has no effect.
        txtFolderName.TextChanged -= new EventHandler(OnNewFolderNameChange);
      }
      catch (Exception) { }

      // The item text is wrapped in a DirectoryInfo only to split off its extension. For example,
      // "Main.x" has Extension ".x", so the box gets "Main". This strips whatever extension the
      // folder has, and OnOK then adds _Extention.
      DirectoryInfo FolderInfo = 
        new DirectoryInfo(lvFolders.FocusedItem.Text);

      if (FolderInfo.Extension != string.Empty)
      {
        txtFolderName.Text =
          FolderInfo.Name.Substring(0, 
          FolderInfo.Name.Length - FolderInfo.Extension.Length);
      }
      else
      {
        txtFolderName.Text = 
          FolderInfo.Name;
      }

      // OK is enabled directly because the name came from an existing folder and the change check
      // was skipped.
      cmdOK.Enabled = true;

      // The handler is hooked again so that later typing is checked as usual.
      txtFolderName.TextChanged += new EventHandler(OnNewFolderNameChange);

    }

    /// <summary>
    /// Change button labels appropriately
    /// </summary>
    private void OnFormLoad(object sender, EventArgs e)
    {
      CaltetoDiag.ProgTraceEnter();

      try
      {
        // Done on Load because the constructor chain sets _FolderCanExist only after
        // InitializeComponent has run.
        if (!_FolderCanExist)
        {
          lblFolderNameText.Text = "&New Portfolio Name";
          this.Text = "New Portfolio";
        }
        else
        {
          lblFolderNameText.Text = "&Selected/New Portfolio Name";
          this.Text = "Select Portfolio";
        }
      }
      catch (Exception Err)
      {
        CaltetoDiag.TraceError(Err);
      }

      CaltetoDiag.ProgTraceLeave();
    }

    #endregion
  }
}
