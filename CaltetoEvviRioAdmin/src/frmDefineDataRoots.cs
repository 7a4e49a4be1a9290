/*
 * Shows the cabinet list held in a typed DataSet, loaded from and saved to an XML file in the
 * user's application folder, in one of two modes fixed at construction. In edit mode the toolbar
 * and context menu add, rename and remove rows, with each change committed at once and flagged so
 * that closing asks whether to save. In select mode those controls are removed and OK records the
 * chosen row's position for the caller. The grid, the currency manager taken from the form's
 * binding context and the typed table all point at the same table. The toolbar, menu and key
 * handlers all end in the same three helpers: add, remove and select.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calteto.EvviRio.GUI;
using Calteto.EvviRio.IO;
using Calteto.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;
namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Summary description for frmDefineDataRoot.
	/// </summary>
	public class frmDefineDataRoots: System.Windows.Forms.Form
	{
		#region Class methods
		#endregion Class methods
		#region Class constructors/destructors
		/// <summary>
		/// True gives the "Define Cabinets" editor and false the read-only "Select Cabinet" picker;
		/// OnFormLoad reads the flag later to shape the form.
		/// </summary>
		public frmDefineDataRoots (
			bool AllowEdit) 
		{
			_AllowEdit = AllowEdit;
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion Class constructors/destructors

		#region Class constants
		public const string FILENAME_FOR_MASTER_SPEC = "MasterDataSpec.xml";
		/// <summary>
		/// Built once, when the type is first used, by joining the per-user application folder with
		/// the same file name as the constant above; every read and write goes through this path.
		/// </summary>
		public static readonly String MASTER_SPEC_FILENAME = Path.Combine(TheApp.UserAppRootFolderForWindows, FILENAME_FOR_MASTER_SPEC);
		#endregion Class constants
		#region Class fields
        CurrencyManager _CM = null;
        /// <summary>
        /// Stays -1 until InvokeSelection runs in select mode, so a caller reading it after Cancel
        /// gets -1.
        /// </summary>
        int             _SelectedRow = -1;
		bool		_AllowEdit;
		/// <summary>
		/// Set by removals and by grid item edits and read by OnFormClosing to decide whether to
		/// offer saving; saving does not reset it.
		/// </summary>
		bool            _Changed;	
		GridLayoutHelper _Sizer = null;
		MasterDataSpec _MasterDataSpec;
		private System.Windows.Forms.ImageList IL;
		private System.Windows.Forms.ToolBar tbMain;
		private System.Windows.Forms.ToolBarButton tbbNew;
		private System.Windows.Forms.ToolBarButton tbbEdit;
		private System.Windows.Forms.ToolBarButton tbbDelete;
		private System.Windows.Forms.FolderBrowserDialog FD;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.ContextMenu mnuCommands;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.MenuItem mnuDelete;
		private Calteto.EvviRio.GUI.CaltetoDataGrid dgManagedFolders;
		private System.ComponentModel.IContainer components;
		#endregion Class fields
		#region Class properties
		public int SelectedRow
        {
   			get { return _SelectedRow; }
        }
		#endregion Class properties
		#region Class methods
		/// <summary>
		/// Must run after the grid's DataSource is set and before SizeTheGrid, since the sizer is
		/// created here and is null until then.
		/// </summary>
		private void SetupDataRootsGrid()
		{
			CaltetoDiag.ProgTraceEnter();		
			
			DataGridTableStyle tableStyleDataRoots = null;	
			DataGridLabelColumn LabelColumn = null;	
			DataGridColumnStyle columnStyle = null;
		
			try
			{	
				tableStyleDataRoots = new DataGridTableStyle();
				// Must equal the table name of MasterDriveSpec, or the grid ignores this style and
				// falls back to default columns.
				tableStyleDataRoots.MappingName = "MasterDriveSpec";
				// Only the Title column can become a text box for typing; the two path columns are
				// always read-only labels, so a path can only be set through the add dialog.
				if (_AllowEdit)
				{
					columnStyle = new DataGridTextBoxColumn();
				}
				else
				{
					columnStyle = new DataGridLabelColumn();
				}

				columnStyle.MappingName = "Title";
				columnStyle.HeaderText = "Title";
				columnStyle.Width = 140;
				columnStyle.ReadOnly = false;
				columnStyle.NullText =  string.Empty;
				columnStyle.Alignment = HorizontalAlignment.Center;		
				tableStyleDataRoots.GridColumnStyles.Add(columnStyle);	

				// Network Home
				LabelColumn = new DataGridLabelColumn();
				LabelColumn.MappingName = "NetworkHome";
				LabelColumn.HeaderText = "Network Path";
				LabelColumn.Width = 140;
				LabelColumn.Alignment = HorizontalAlignment.Left;		
				LabelColumn.ReadOnly = true;
				LabelColumn.NullText =  string.Empty;
				tableStyleDataRoots.GridColumnStyles.Add(LabelColumn);	

				// Local Home
				LabelColumn = new DataGridLabelColumn();
				LabelColumn.MappingName = "LocalHome";
				LabelColumn.HeaderText = "Local Path";
				LabelColumn.Width = 140;
				LabelColumn.Alignment = HorizontalAlignment.Left;		
				LabelColumn.ReadOnly = true;
				LabelColumn.NullText =  string.Empty;
				tableStyleDataRoots.GridColumnStyles.Add(LabelColumn);	
				tableStyleDataRoots.AllowSorting = false;

				tableStyleDataRoots.AlternatingBackColor = Color.PaleTurquoise;
				dgManagedFolders.TableStyles.Add(tableStyleDataRoots);
					
				// Lets get the size as renderd in a percentage of the whole
				// any extra space is streached over that bit by specifying the column index
				// which wuld be streached in the final argument.
				// This also create a ordered listed of column calculated sizes which can be 
				// pumped into the columnStyle object by (calling ResizeColumns) when the form is loaded, and relisted out for later
				// retrieval in the call.
				// We need to wait until the form is loaded to pum it into the grid 
				// because if its not shown it just doesnt work
				this._Sizer = new GridLayoutHelper(
					dgManagedFolders,
					tableStyleDataRoots,
					new decimal[]{(decimal).30,(decimal).35,(decimal).35},
					new int[]{120, 120, 120});
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
        }

		/// <summary>
		/// The values must stay in the same order as the buttons added to tbMain (New 0, Edit 1,
		/// Delete 2), because the click handler casts the button's index straight to this type.
		/// </summary>
		enum ToolBarCommands
		{
			New,
			Edit,
			Delete
		}
		#endregion Class methods
		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmDefineDataRoots));
			this.IL = new System.Windows.Forms.ImageList(this.components);
			this.tbMain = new System.Windows.Forms.ToolBar();
			this.tbbNew = new System.Windows.Forms.ToolBarButton();
			this.tbbEdit = new System.Windows.Forms.ToolBarButton();
			this.tbbDelete = new System.Windows.Forms.ToolBarButton();
			this.FD = new System.Windows.Forms.FolderBrowserDialog();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.cmdOK = new System.Windows.Forms.Button();
			this.mnuCommands = new System.Windows.Forms.ContextMenu();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.dgManagedFolders = new Calteto.EvviRio.GUI.CaltetoDataGrid();
			((System.ComponentModel.ISupportInitialize)(this.dgManagedFolders)).BeginInit();
			this.SuspendLayout();
			// 
			// IL
			// 
			this.IL.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.IL.ImageSize = new System.Drawing.Size(16, 16);
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			this.IL.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tbMain
			// 
			this.tbMain.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbMain.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					  this.tbbNew,
																					  this.tbbEdit,
																					  this.tbbDelete});
			this.tbMain.ButtonSize = new System.Drawing.Size(24, 24);
			this.tbMain.DropDownArrows = true;
			this.tbMain.ImageList = this.IL;
			this.tbMain.Location = new System.Drawing.Point(0, 0);
			this.tbMain.Name = "tbMain";
			this.tbMain.ShowToolTips = true;
			this.tbMain.Size = new System.Drawing.Size(504, 28);
			this.tbMain.TabIndex = 0;
			this.tbMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbMain_ButtonClick);
			// 
			// tbbNew
			// 
			this.tbbNew.ImageIndex = 0;
			this.tbbNew.ToolTipText = "Select a new Cabinet (Ctrl+N)";
			// 
			// tbbEdit
			// 
			this.tbbEdit.Enabled = false;
			this.tbbEdit.ImageIndex = 2;
			this.tbbEdit.ToolTipText = "Edit the selected Cabinet (Ctrl+E)";
			// 
			// tbbDelete
			// 
			this.tbbDelete.Enabled = false;
			this.tbbDelete.ImageIndex = 1;
			this.tbbDelete.ToolTipText = "Delete the selected Cabinet (Ctrl+Shift+X)";
			// 
			// FD
			// 
			this.FD.ShowNewFolderButton = false;
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(456, 256);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(48, 20);
			this.cmdCancel.TabIndex = 3;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// cmdOK
			// 
			this.cmdOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Enabled = false;
			this.cmdOK.Location = new System.Drawing.Point(0, 256);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(48, 20);
			this.cmdOK.TabIndex = 2;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// mnuCommands
			// 
			this.mnuCommands.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.mnuNew,
																						this.mnuEdit,
																						this.mnuDelete});
			// 
			// mnuNew
			// 
			this.mnuNew.Index = 0;
			this.mnuNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.mnuNew.Text = "New";
			this.mnuNew.Click += new System.EventHandler(this.OnMenuNewClick);
			// 
			// mnuEdit
			// 
			this.mnuEdit.Index = 1;
			this.mnuEdit.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.mnuEdit.Text = "Edit";
			this.mnuEdit.Click += new System.EventHandler(this.OnMenuEditClick);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Index = 2;
			this.mnuDelete.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftX;
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.OnMenuDeleteClick);
			// 
			// dgManagedFolders
			// 
			this.dgManagedFolders.AlternatingBackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.dgManagedFolders.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dgManagedFolders.CaptionVisible = false;
			this.dgManagedFolders.ContextMenu = this.mnuCommands;
			this.dgManagedFolders.DataMember = "";
			this.dgManagedFolders.Dock = System.Windows.Forms.DockStyle.Top;
			this.dgManagedFolders.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgManagedFolders.Location = new System.Drawing.Point(0, 28);
			this.dgManagedFolders.Name = "dgManagedFolders";
			this.dgManagedFolders.ReadOnly = true;
			this.dgManagedFolders.Size = new System.Drawing.Size(504, 161);
			this.dgManagedFolders.TabIndex = 1;
			this.dgManagedFolders.DoubleClick += new System.EventHandler(this.OnManagedFoldersDoubleClick);
			// 
			// frmDefineDataRoots
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(504, 275);
			this.ContextMenu = this.mnuCommands;
			this.Controls.Add(this.dgManagedFolders);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.tbMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDefineDataRoots";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnFormLoad);
			((System.ComponentModel.ISupportInitialize)(this.dgManagedFolders)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#region Event handlers
		#region ManagedFoldersRowChanged
		/// <summary>
		/// Subscribed to the table's RowChanged in OnFormLoad before the file is read, so it also
		/// runs once for each row loaded and again on every add, edit or AcceptChanges.
		/// </summary>
		private void ManagedFoldersRowChanged(object sender, 
            System.Data.DataRowChangeEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try 
			{
				// CurrentRowIndex is -1 when the grid has no current row, for example when the
				// file held no cabinets; OK, Edit and Delete then stay disabled.
				bool EnableActions = dgManagedFolders.CurrentRowIndex != -1;

				// Change the state of the UI elements.
				cmdOK.Enabled     = EnableActions;

				if (_AllowEdit)
				{
					tbbDelete.Enabled = EnableActions;				
					tbbEdit.Enabled   = EnableActions;

					mnuDelete.Enabled = EnableActions;
					mnuEdit.Enabled   = EnableActions;				
				}

                // Reselecting the current row and moving to its first cell keeps the highlight on
                // a whole row after the table changes.
                if (EnableActions && _MasterDataSpec.MasterDriveSpec.Rows.Count > 0)
                {
                    dgManagedFolders.Select(dgManagedFolders.CurrentRowIndex);
                    dgManagedFolders.CurrentCell = new DataGridCell(dgManagedFolders.CurrentRowIndex, 0);
                }

			}
			catch (Exception ex) 
			{
				CaltetoDiag.TraceError(ex);
			}			
			finally 
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		#endregion ManagedFoldersRowChanged
		#region OnFormLoad
		private void OnFormLoad(object sender, System.EventArgs e)
		{			
			CaltetoDiag.ProgTraceEnter();
			try 
			{				
				dgManagedFolders.ReadOnly = ! this._AllowEdit;

				_MasterDataSpec = new MasterDataSpec();
				// The key must be set before ReadXml and before any Rows.Find call; Find needs a
				// primary key, and a file holding two rows with the same network path breaks the
				// key and ends in the catch below, which aborts the dialog.
				_MasterDataSpec.MasterDriveSpec.PrimaryKey = 
					new DataColumn[1] {
						  _MasterDataSpec.MasterDriveSpec.Columns["NetworkHome"]};
				this._MasterDataSpec.MasterDriveSpec.RowChanged += 
					new DataRowChangeEventHandler(this.ManagedFoldersRowChanged);

				// With no file the table simply starts empty; the file is only created when an
				// edit-mode selection writes it.
				if (File.Exists(MASTER_SPEC_FILENAME))
				{
					_MasterDataSpec.ReadXml(MASTER_SPEC_FILENAME);
				}

				// Setup default views 
				_MasterDataSpec.Tables[0].DefaultView.AllowDelete = false;
				// Stopping the view from adding or deleting rows means rows only come and go
				// through InvokeNewDataRoot and InvokeRemoveDataRoot, where duplicates are
				// checked.
				_MasterDataSpec.Tables[0].DefaultView.AllowNew = false;			

				// Assign datagrid sources
				dgManagedFolders.DataSource = _MasterDataSpec.MasterDriveSpec;

				// Asking the binding context for the same table object the grid is bound to
				// returns the grid's own currency manager, so _CM.Position always follows the
				// grid's current row.
				this._CM= (CurrencyManager)this.BindingContext[_MasterDataSpec.MasterDriveSpec];
				this._CM.ItemChanged += new ItemChangedEventHandler(this.OnCMItemChanged);				


				SetupDataRootsGrid();				
				_Sizer.SizeTheGrid();

				if (_MasterDataSpec.MasterDriveSpec.Rows.Count > 0)
				{
                    dgManagedFolders.Select(0);
				}
			
				// The toolbar is 28 pixels high, so removing it and shrinking the form by 28
				// closes the gap it leaves above the grid.
				if (!_AllowEdit)
				{		
					this.mnuCommands.Dispose();
					this.mnuCommands = null;
				
					this.tbMain.Dispose();
					this.tbMain = null;

					cmdOK.Enabled     = dgManagedFolders.CurrentRowIndex != -1;		
					this.Text = "Select Cabinet";
					this.Height -= 28;
				}				
				else
				{
					this.Text = "Define Cabinets";
				}
			}
			catch (Exception ex)
			{
				// The error is reported, then the form closes with Abort so the caller can tell
				// loading failed; a failure while closing is only logged.
				CaltetoDiag.ProcessTopLevelError(ex);
				try {
				this.DialogResult = DialogResult.Abort;
				
				this.Close();
				} catch (Exception Reason) {
					CaltetoDiag.TraceWarning("Error while trying to close "+this.Name+" reason " + Reason.Message);
			}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();				
			}
		}
		#endregion OnFormLoad
		#region ContextMenu event handlers
		#region tbMain_ButtonClick
		private void tbMain_ButtonClick(object sender, 
            System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{			
				// The clicked button's position in the toolbar becomes the command; for example
				// the third button, index 2, maps to Delete.
				switch ((ToolBarCommands) tbMain.Buttons.IndexOf(e.Button))
				{						
					case ToolBarCommands.Delete:
                        InvokeRemoveDataRoot();
						break;

					case ToolBarCommands.Edit:
                        if (_AllowEdit && (_MasterDataSpec.MasterDriveSpec.Rows.Count > 0))
                        {
                            // Edit starts in-place editing of the Title column on the current row;
                            // ending the edit triggers OnCMItemChanged and so marks the list as
                            // changed.
                            dgManagedFolders.Select ();
                            dgManagedFolders.CurrentCell = new DataGridCell(dgManagedFolders.CurrentRowIndex, 0);            
                            dgManagedFolders.BeginEdit(dgManagedFolders.TableStyles[0].GridColumnStyles[0], dgManagedFolders.CurrentRowIndex);                            
						}
						break;
						
					case ToolBarCommands.New:
						InvokeNewDataRoot();
						break;				
				}
			}
			catch (Exception ex) 
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally 
			{
				CaltetoDiag.ProgTraceLeave();
			}			

		}
		#endregion tbMain_ButtonClick
		#region InvokeRemoveDataRoot
		private void InvokeRemoveDataRoot()
		{
			MasterDataSpec.MasterDriveSpecRow CurrentRow = null;
			CaltetoDiag.ProgTraceEnter();
			try 
			{			
				// Position is -1 when the list is empty, so nothing is removed then.
				if (this._AllowEdit && this._CM.Position != -1)					
				{
					CurrentRow = (MasterDataSpec.MasterDriveSpecRow)((DataRowView)this._CM.Current).Row;
					string DataRootName =CurrentRow.Title;
					// Button2 makes No the default, so pressing Enter on the prompt keeps the row.
					if (MessageBox.Show(this, 
						String.Format(ResourcesStrings.GetString("PROMPT_REMOVE_DATA_ROOT_TEXT"), DataRootName),
						ResourcesStrings.GetString("REMOVE_DATA_ROOT_CAPTION"),
						MessageBoxButtons.YesNo, 
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2) == DialogResult.Yes)
					{
						// Delete the one selected
						CurrentRow.Delete();					
						// Delete only marks the row; AcceptChanges then removes it from the table
						// at once. The file is not touched until the next save.
						this._MasterDataSpec.MasterDriveSpec.AcceptChanges();
						
						MessageBox.Show(this,
							String.Format(ResourcesStrings.GetString("DATA_ROOT_REMOVED_TEXT"), DataRootName),
							ResourcesStrings.GetString("REMOVE_DATA_ROOT_CAPTION"),						
							MessageBoxButtons.OK,
							MessageBoxIcon.Information);
						this._Changed = true;
					}
				}
			}
			finally 
			{
                CurrentRow = null;
                try 
                {
                    // After a removal the grid's current row has moved to a neighbour or to -1
                    // when the list is now empty; errors while reselecting are ignored so the
                    // trace leave still runs.
                    if (dgManagedFolders.CurrentRowIndex != -1)
                    {
                        dgManagedFolders.Select(dgManagedFolders.CurrentRowIndex);
                    }
                }
                catch (Exception) {}
				
				CaltetoDiag.ProgTraceLeave();
			}
		}
		#endregion InvokeRemoveDataRoot
		#endregion ContextMenu event handlers		
		#region dgManagedFolders events
		#region OnOKClick
		private void OnOKClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				InvokeSelection();
			}
			catch (Exception ex) 
			{
				// The button has already set OK; clearing it keeps the form open with the list
				// unsaved, so a later close still asks.
				this.DialogResult = DialogResult.None;
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();			
		}
		#endregion OnOKClick
		#region OnDataRootsGridCommandKeyDown
		private void OnDataRootsGridCommandKeyDown(object sender, 
            KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				// Left and Right are swallowed so the highlight stays on whole rows; Enter selects
				// when there are rows and Delete removes the current one.
				if (e.KeyCode == Keys.Left 
					|| e.KeyCode == Keys.Right
					|| e.KeyCode == Keys.Enter
					|| e.KeyCode == Keys.Delete)
				{
					e.Handled = true;

					switch (e.KeyCode)
					{
						case Keys.Enter:
                            if (_MasterDataSpec.MasterDriveSpec.Rows.Count > 0)
                            {						
                                InvokeSelection();						
                            }
							break;
						case Keys.Delete:
							InvokeRemoveDataRoot();
							break;
					}
				}
				else if (e.KeyCode == Keys.Down
					&& _CM.Position == (_CM.List.Count - 1)) 
				{
					e.Handled = true;
				}
				else if (e.KeyCode ==  Keys.Up
					      && _CM.Position == 0)
				{
					e.Handled = true;
				}
				else if (e.KeyCode ==  Keys.Tab)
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
				CaltetoDiag.TraceError(ex);
			}
			finally 
			{
				CaltetoDiag.ProgTraceLeave();			
			}			
		}
		#endregion OnDataRootsGridCommandKeyDown
		#region InvokeSelection
		/// <summary>
		/// In edit mode the whole table is committed and written over the spec file; in select mode
		/// only the current position is kept. Setting DialogResult closes the modal form, and
		/// OnFormClosing then sees OK and skips the save prompt.
		/// </summary>
		private void InvokeSelection()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (this._AllowEdit)
				{
					_MasterDataSpec.MasterDriveSpec.AcceptChanges();
					_MasterDataSpec.WriteXml(MASTER_SPEC_FILENAME);
				}
				else
				{
					// The position indexes the table's unsorted view; sorting is turned off in the
					// table style, so it matches the order of the rows as loaded.
					_SelectedRow = this._CM.Position;
				}
				this.DialogResult = DialogResult.OK;
			}
			finally 
			{
				CaltetoDiag.ProgTraceLeave();				
			}
		}
		#endregion InvokeSelection
		#region dgManagedFolders_Enter
		/// <summary>
		/// Selects the current row and thickens the border as a focus cue; the leave handler below
		/// clears the border again.
		/// </summary>
		private void OnManagedFoldersEnter(object sender, System.EventArgs e)
		{
            if (_MasterDataSpec.MasterDriveSpec.Rows.Count > 0)
            {
                dgManagedFolders.Select(dgManagedFolders.CurrentRowIndex);
			    dgManagedFolders.CurrentCell = new DataGridCell(dgManagedFolders.CurrentRowIndex, 0);
            }
			dgManagedFolders.BorderStyle = BorderStyle.Fixed3D;
		}
		#endregion dgManagedFolders_Enter
		#region dgManagedFolders_Leave
		private void dgManagedFolders_Leave(object sender, System.EventArgs e)
		{
			dgManagedFolders.BorderStyle = BorderStyle.None;
		}
		#endregion OnManagedFoldersLeave
		#region mnuNew_Click
		private void OnMenuNewClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				InvokeNewDataRoot();
			}
			catch (Exception ex) 
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		#endregion mnuNew_Click
		#region OnMenuEditClick
		/// <summary>
		/// The menu's Edit and Delete do what the toolbar's buttons of the same name do.
		/// </summary>
		private void OnMenuEditClick(object sender, System.EventArgs e)
		{
			tbMain_ButtonClick(sender, new ToolBarButtonClickEventArgs(tbbEdit));
		}
		#endregion OnMenuEditClick
		#region OnMenuDeleteClick
		private void OnMenuDeleteClick(object sender, System.EventArgs e)
		{
			tbMain_ButtonClick(sender, new ToolBarButtonClickEventArgs(tbbDelete));
		}
		#endregion OnMenuDeleteClick
		#region InvokeNewDataRoot
		private void InvokeNewDataRoot()
		{
			CaltetoDiag.ProgTraceEnter();
			frmAddDataRoot DataRootDialog = null;
			try 
			{
				// A new row is created but not attached to the table until the checks pass, so
				// cancelling the dialog leaves the table untouched.
				if (this._AllowEdit)
				{
					DataRootDialog = new frmAddDataRoot();		
					// make a new row for it
					DataRootDialog.Row = _MasterDataSpec.MasterDriveSpec.NewMasterDriveSpecRow();															
					DialogResult Result;
					do
					{
						Result = DataRootDialog.ShowDialog();
						// Keep playing around with the dialog until we create a selection thats not on the list.
						if (Result == DialogResult.OK)
						{
							// Check that the directory is not currently a share folder already, if it is then
							// alert the user accordingly and prompt again for a new (dissimilar) directory

							DirectoryInfo NewSelection = new DirectoryInfo(DataRootDialog.Row.NetworkHome);
							// Only the last folder name of each network path is compared, ignoring
							// case. For example \\srvA\Data and \\srvB\DATA both end in "Data", so
							// the second is refused even though the full paths differ.
							foreach (MasterDataSpec.MasterDriveSpecRow DataRootRow in _MasterDataSpec.MasterDriveSpec.Rows)
							{
								DirectoryInfo Existing = new DirectoryInfo(DataRootRow.NetworkHome);
								if (String.Compare(Existing.Name, NewSelection.Name, true) == 0)
								{
									// Replacing Result with the user's Retry or Cancel answer
									// skips the add below; Retry reopens the dialog and Cancel
									// ends the loop.
									Result = MessageBox.Show(this, 
										String.Format("Sorry a master folder name of {0} already exists and as such cannot used. Do you wish to select anouther folder?", NewSelection.Name),
										Text, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question);
								}
							}
							if (Result == DialogResult.OK)
							{
								// Check that the master drive isnt already on the selection list
								if (this._MasterDataSpec.MasterDriveSpec.Rows.Find(DataRootDialog.Row.NetworkHome) == null)
								{								
									this._MasterDataSpec.MasterDriveSpec.Rows.Add(DataRootDialog.Row);
									this._MasterDataSpec.MasterDriveSpec.AcceptChanges();
				
									MessageBox.Show(this,
										String.Format(ResourcesStrings.GetString("DATA_ROOT_ADDED_TEXT"), DataRootDialog.Row.NetworkHome),
										ResourcesStrings.GetString("DATA_ROOT_CAPTION"),										
										MessageBoxButtons.OK,
										MessageBoxIcon.Information);															
									// The grid is resized after each add so the column widths
									// follow the new contents.
									_Sizer.SizeTheGrid();
								}
								else
								{
									MessageBox.Show(this,
										String.Format(ResourcesStrings.GetString("DATA_ROOT_ALREADY_EXISTS"), DataRootDialog.Row.NetworkHome),
										ResourcesStrings.GetString("DATA_ROOT_CAPTION"),										
										MessageBoxButtons.OK,
										MessageBoxIcon.Warning);	
									// Forcing Retry reopens the add dialog with the same row for
									// another choice.
									Result = DialogResult.Retry;
								}
							}
						}
					} while (Result == DialogResult.Retry); // If the dialog was aborted - don't loop around						
				}
			}
			finally 
			{
				if (DataRootDialog != null)
				{
					try 
					{
						DataRootDialog.Dispose();
					}
					catch (Exception) {}
					DataRootDialog = null;
				}
				CaltetoDiag.ProgTraceLeave();				
			}
		}
		#endregion InvokeNewDataRoot
		#region dgManagedFolders_MouseUp
		private void dgManagedFolders_MouseUp(object sender, 
            MouseEventArgs e)
		{
			DataGrid.HitTestInfo Info = 
                dgManagedFolders.HitTest(e.X, e.Y);
		
			if(Info.Type == DataGrid.HitTestType.Cell)
			{		
				// A click on any cell selects that whole row and moves the current cell to the
				// Title column.
				dgManagedFolders.Select(Info.Row);
				dgManagedFolders.CurrentCell = new DataGridCell(Info.Row, 0);
			}			
			// Passing zero releases the drawing lock taken in the mouse-down handler, so the grid
			// repaints once the selection is final.
			LockWindowUpdate(IntPtr.Zero);
		}
		#endregion
		#region OnManagedFoldersMouseDown
		private void OnManagedFoldersMouseDown(object sender, 
			MouseEventArgs e)
		{
			// Freezes painting of the whole form between mouse down and mouse up, so the grid's
			// own cell highlight is not drawn before the row is selected.
			LockWindowUpdate(this.Handle);			
		}
		#endregion
		#region LockWindowUpdate native methods
		[System.Runtime.InteropServices.DllImport("User32.dll")]		
		internal static extern bool LockWindowUpdate( IntPtr hWndLock );
		#endregion
		#region OnCMItemChanged
		/// <summary>
		/// Fires when the user edits a bound item, such as a changed Title. OK is enabled only
		/// while the list holds at least one row.
		/// </summary>
		private void OnCMItemChanged(object sender, ItemChangedEventArgs e)
		{
			_Changed =true;
			cmdOK.Enabled = this._CM.List.Count > 0 ? true : false;	
		}
		#endregion OnCMItemChanged
		#endregion dgManagedFolders events
		#region OnFormClosing
		private void OnFormClosing(object sender, 
            CancelEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{				
				// Only edit mode can hold unsaved changes, and a close through OK has already
				// saved them, so the prompt is shown only when another path closes an edited list.
				if ((this._AllowEdit) && 
                    (this.DialogResult != DialogResult.OK))
				{
					if (this._Changed)
					{
						DialogResult DR = MessageBox.Show(this,   
							ResourcesStrings.GetString("PROMPT_DATA_ROOT_CHANGES_MADE_TEXT"),
							ResourcesStrings.GetString("DATA_ROOT_CAPTION"),										
							MessageBoxButtons.YesNoCancel,
							MessageBoxIcon.Question);				

						// Yes saves through InvokeSelection and lets the close go ahead, No closes
						// and drops the changes, and Cancel keeps the form open.
						if (DR == DialogResult.Yes)
						{			
							InvokeSelection();						
						}
						else if (DR == DialogResult.Cancel)
						{
							e.Cancel = true;
						}
					}
				}
			}
			catch (Exception ex) 
			{
				// Any error while prompting or saving keeps the form open, so an unsaved list is
				// not lost without notice.
				e.Cancel = true;
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();					
		}
		#endregion OnFormClosing
		#region OnCancelClick
		private void OnCancelClick(object sender, System.EventArgs e)
		{

		}
		#endregion OnCancelClick
		#region dgManagedFolders_DoubleClick
		private void dgManagedFolders_DoubleClick(object sender, 
            System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{			
				InvokeSelection();
			}
			catch (Exception ex) 
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();		
		}
		#endregion dgManagedFolders_DoubleClick
		#endregion Event handlers
		#region OnManagedFoldersDoubleClick
		/// <summary>
		/// In edit mode a double click saves the list and closes the form; in select mode it picks
		/// the current row, the same as OK.
		/// </summary>
		private void OnManagedFoldersDoubleClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{			
				InvokeSelection();
			}
			catch (Exception ex) 
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();				
		}
		#endregion OnManagedFoldersDoubleClick
	}
}
