/*
 * Shows the printers held in a typed Printers DataSet in a read-only grid, either to pick one or,
 * when built with AllowEdit, to add, edit and delete entries through frmPrintersDefinition. The
 * constructor fixes the XML path, then Initialize styles the grid before ReadPrinters loads and
 * binds the data and hooks the CurrencyManager, whose position changes drive button and menu state
 * in OnRowChanged. Each add, edit or delete accepts its change at once and sets _Changed, which
 * only the closing prompt reads. InvokeSelection, reached from OK, Enter or double-click, makes
 * sure one printer is the default, writes the XML file and the PrintersFile records, and closes
 * with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using Calteto.EvviRio.IO;
using Calteto.Diagnostics;
using Calteto.EvviRio.GUI;



namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Summary description for frmPrintersSelection.
	/// </summary>
	public class frmPrintersSelection : System.Windows.Forms.Form
	{
		public const string PRINTERS_XML_FILENAME = "Printers.xml";
		// What the grid shows for a Layout, PageLength or Narrow missing from the file; saving and
		// editing such an entry take the same values.
		internal const char NULL_LAYOUT = 'P';
		internal const ushort NULL_PAGE_LENGTH = 70;
		internal const char NULL_NARROW = 'W';

		/// <summary>
		/// The order must match the toolbar buttons (New, Edit, Delete), because
		/// OnToolBarButtonClick casts the clicked button's index straight into this enum.
		/// </summary>
		private enum ToolBarCommands { New, Edit, Delete };

		private GridLayoutHelper _Sizer = null;
		private Printers _Printers = null;
		/// <summary>
		/// Bound to the Printer table in ReadPrinters; a Position of -1 means no current row and
		/// makes edit, delete and selection do nothing.
		/// </summary>
		private CurrencyManager _CM = null;
		private int _SelectedRow = -1;
		private FileInfo _PrintersXMLFile = null;
		private bool _AllowEdit = false;
		/// <summary>
		/// Set by every successful add, edit or delete and never cleared; only OnFormClosing reads
		/// it.
		/// </summary>
		private bool _Changed = false;
		
		/// <summary>
		/// Stays -1 until InvokeSelection succeeds, then holds the one-based grid position, so a
		/// current position of 2 gives 3.
		/// </summary>
		public int SelectedRow
		{
			get { return _SelectedRow; }
		}
		
		/// <summary>
		/// The setter only replaces the field and does not rebind the grid, and ReadPrinters
		/// replaces the field during construction anyway.
		/// </summary>
		public Printers PrinterDataSource
		{
			get { return _Printers; }
			set { _Printers = value; }
		}
		
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.ToolBar toolBar1;
		private CaltetoDataGrid dgPrinters;
		private System.Windows.Forms.ToolBarButton tbbNew;
		private System.Windows.Forms.ImageList IL;
		private System.Windows.Forms.ToolBarButton tbbEdit;
		private System.Windows.Forms.ToolBarButton tbbDelete;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.ComponentModel.IContainer components;

		public frmPrintersSelection(bool AllowEdit)
		{
			// Trace enter and leave are paired, with the leave in a finally block, so the trace
			// stays balanced when an exception escapes.
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				_AllowEdit = AllowEdit;
				// Must be set before Initialize, because ReadPrinters reads this file during
				// construction.
				_PrintersXMLFile = new FileInfo(Path.Combine(TheApp.UserAppRootFolderForWindows, PRINTERS_XML_FILENAME));
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				
				// Runs after InitializeComponent because it uses the controls; the exceptions
				// ReadPrinters throws are not caught here and escape the constructor.
				Initialize();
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
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		//Initializes the Printer data from the xml file if Present (Else no print will be supported)...
		private void ReadPrinters()
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				// Always builds a fresh DataSet, so the list comes only from the XML file, or is
				// empty when the file is absent.
				_Printers = new Printers();

				if (_PrintersXMLFile.Exists)
					_Printers.ReadXml(_PrintersXMLFile.FullName);

				// Marks the loaded rows unchanged, so later AcceptChanges calls start from a clean
				// state.
				_Printers.AcceptChanges();
				// Stops the grid itself from adding or deleting rows, so every change goes through
				// the Invoke methods and their prompts.
				_Printers.Printer.DefaultView.AllowDelete = false;
				_Printers.Printer.DefaultView.AllowNew = false;

				dgPrinters.DataSource = _Printers.Printer;
				_CM = (CurrencyManager) this.BindingContext[_Printers.Printer];
				_CM.PositionChanged += new EventHandler(this.OnRowChanged);

				if (_Printers.Printer.Rows.Count > 0)
				{
					// Clears the first-row highlight, then makes the first row flagged Default
					// current and highlighted; with no such row the position is left as the
					// binding set it.
					dgPrinters.UnSelect(0);
					
					// Mono 6.8: the grid takes a current row only once its handle exists.
					IntPtr GridHandle = dgPrinters.Handle;
					for (int i = 0; i < _Printers.Printer.DefaultView.Count; i++)
					{
						if (((Printers.PrinterRow) _Printers.Printer.Rows[i]).Default == true)
						{
							_CM.Position = i;
							dgPrinters.Select(i);
							break;
						}
					}
					
					cmdOK.Enabled = true;
				}
				else
				{
					// In selection mode an empty list is an error; in edit mode only New stays
					// usable.
					if (!_AllowEdit)
						throw new CaltetoNoPrintersDefinedException();
					
					cmdOK.Enabled = false;
					tbbDelete.Visible = false;
					tbbEdit.Visible = false;
					
					mnuDelete.Enabled = false;
					mnuEdit.Enabled = false;
				}

				// Checked after the list is loaded, so when PrintersComboBox reports no printers
				// even an edit session with saved entries disables New and then throws.
				if (PrintersComboBox.PrinterCount == 0)
				{
					mnuNew.Enabled = false;
					tbbNew.Enabled = false;
					throw new CaltetoNoPrintersException(new ApplicationException("No Printers Installed"));
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		

		//Puts the Printers data in a Grid...
		private void SetupPrinterDataGrid()
		{
			CaltetoDiag.ProgTraceEnter();
			
			DataGridTableStyle dgTableStyle = null;
			DataGridBoolColumn boolDefault = null;
			DataGridLabelColumn lblPrinterName = null;
			DataGridLabelColumn lblPrinterTitle = null;
			DataGridLabelColumn lblLayout = null;
			DataGridLabelColumn lblPageLength = null;
			DataGridLabelColumn lblNarrow = null;
			
			
			try
			{
				dgTableStyle = new DataGridTableStyle();
				// Must equal the bound table's name, or the grid ignores this style and shows
				// default columns.
				dgTableStyle.MappingName = "Printer";

				
                boolDefault = new DataGridBoolColumn();
				boolDefault.MappingName = "Default";
				boolDefault.HeaderText = "Default";
				boolDefault.NullValue = false;
				boolDefault.AllowNull = false;
				boolDefault.ReadOnly = true;
				boolDefault.Width = 40;
				boolDefault.NullValue = false;
				boolDefault.Alignment = HorizontalAlignment.Center;
				dgTableStyle.GridColumnStyles.Add(boolDefault);

				lblPrinterName = new DataGridLabelColumn();
				lblPrinterName.MappingName = "PrinterName";
				lblPrinterName.HeaderText = "Printer";
				lblPrinterName.Width = 140;
				lblPrinterName.Alignment = HorizontalAlignment.Left;
				lblPrinterName.ReadOnly = true;
				lblPrinterName.NullText = string.Empty;
				dgTableStyle.GridColumnStyles.Add(lblPrinterName);


                lblPrinterTitle = new DataGridLabelColumn();
				lblPrinterTitle.MappingName = "PrinterTitle";
				lblPrinterTitle.HeaderText = "Title";
				lblPrinterTitle.Width = 140;
				lblPrinterTitle.Alignment = HorizontalAlignment.Left;
				lblPrinterTitle.ReadOnly = true;
				lblPrinterTitle.NullText = string.Empty;
				dgTableStyle.GridColumnStyles.Add(lblPrinterTitle);

				lblLayout = new DataGridLabelColumn();
				lblLayout.MappingName = "Layout";
				lblLayout.HeaderText = "Layout";
				lblLayout.Width = 60;
				lblLayout.ReadOnly = true;
				// This and the other NullText values are only what the grid displays for a null
				// cell; the row's value stays null.
				lblLayout.NullText = NULL_LAYOUT.ToString();
				lblLayout.Alignment = HorizontalAlignment.Center;
				dgTableStyle.GridColumnStyles.Add(lblLayout);

				lblPageLength = new DataGridLabelColumn();
				lblPageLength.MappingName = "PageLength";
				lblPageLength.HeaderText = "Page Length";
				lblPageLength.Width = 80;
				lblPageLength.ReadOnly = true;
				lblPageLength.NullText = NULL_PAGE_LENGTH.ToString();
				lblPageLength.Alignment = HorizontalAlignment.Center;
				dgTableStyle.GridColumnStyles.Add(lblPageLength);
					
				lblNarrow = new DataGridLabelColumn();
				lblNarrow.MappingName = "Narrow";
				lblNarrow.HeaderText = "Narrow";
				lblNarrow.Width = 50;
				lblNarrow.ReadOnly = true;
				lblNarrow.NullText = NULL_NARROW.ToString();
				lblNarrow.Alignment = HorizontalAlignment.Center;
				dgTableStyle.GridColumnStyles.Add(lblNarrow);

				dgTableStyle.AllowSorting = true;
				dgTableStyle.AlternatingBackColor = Color.PaleTurquoise;

				dgPrinters.TableStyles.Add(dgTableStyle);

				// Six proportions and six integers, one of each per column style in the order
				// added; the proportions sum to 1.00 (0.08+0.29+0.29+0.10+0.14+0.10). Sizing is
				// applied later in OnFormLoad.
				_Sizer = new GridLayoutHelper(this.dgPrinters,
												dgTableStyle,
												new decimal[] {(decimal) 0.08, (decimal) 0.29, (decimal) 0.29, (decimal) 0.10, (decimal) 0.14, (decimal) 0.10},
												new int[] {30, 120, 120, 60, 30, 50});
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		
		private void InvokeDeletePrinter()
		{
			Printers.PrinterRow Printer = null;
			
			CaltetoDiag.ProgTraceEnter();

			try
			{
				if (this._AllowEdit)
				{
					if (_CM.Position != -1)
					{
						// Taken through the current DataRowView so it is the row the user sees,
						// even when the view is sorted.
						Printer = (Printers.PrinterRow) ((DataRowView) this._CM.Current).Row;
						string strTitle = Printer.PrinterTitle;
						if (MessageBox.Show(this, string.Format(ResourcesStrings.GetString("PROMPT_REMOVE_PRINTER_TEXT"), strTitle), ResourcesStrings.GetString("PROMPT_REMOVE_PRINTER_CAPTION"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
						{
							// Delete followed by AcceptChanges removes the row from the table at
							// once; the file on disk is only rewritten by InvokeSelection.
							Printer.Delete();
							_Printers.Printer.AcceptChanges();
							MessageBox.Show(this, string.Format(ResourcesStrings.GetString("PRINTER_REMOVED_TEXT"), strTitle), ResourcesStrings.GetString("PROMPT_REMOVE_PRINTER_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Information);
							_Changed = true;
						}
					}
				}
			}
			finally
			{
				Printer = null;

				// Restores the row highlight after the grid changes; failures here are ignored on
				// purpose so they cannot mask the outcome above.
				try
				{
					if (this.dgPrinters.CurrentRowIndex != -1)
						this.dgPrinters.Select(dgPrinters.CurrentRowIndex);
				}
				catch (Exception) {}
				
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		
		private void InvokeNewPrinter()
		{
			CaltetoDiag.ProgTraceEnter();
			frmPrintersDefinition definePrinter = null;
			Printers.PrinterRow newPrinter = null;
			
			try
			{
				if (this._AllowEdit)
				{
					definePrinter = new frmPrintersDefinition();
					
					// A detached row is given to the definition dialog, and it joins the table
					// only on OK, so a cancelled dialog leaves the table untouched.
					newPrinter = this._Printers.Printer.NewPrinterRow();
					definePrinter.Row = newPrinter;
					
					if (definePrinter.ShowDialog() == DialogResult.OK)
					{
						_Printers.Printer.Rows.Add(newPrinter);
						_Printers.Printer.AcceptChanges();

						// Clearing and resetting DataSource makes the grid rebuild its rows so the
						// appended printer appears.
						this.dgPrinters.DataSource = null;
						this.dgPrinters.DataSource = this._Printers.Printer;
						this._CM.Refresh();

						MessageBox.Show(this, string.Format(ResourcesStrings.GetString("PRINTER_ADDED_TEXT"), newPrinter.PrinterTitle), ResourcesStrings.GetString("PRINTER_ADDED_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						_Changed = true;
					}
				}
			}
			finally
			{
				newPrinter = null;
				
				if (definePrinter != null)
				{
					try
					{
						definePrinter.Dispose();
					}
					catch (Exception) {}

					definePrinter = null;
				}

				try
				{
					// Runs whether or not a printer was added, and makes the last list entry
					// current, which is where Rows.Add placed a new printer in an unsorted view.
					if (this.dgPrinters.CurrentRowIndex != -1)
					{
						this.dgPrinters.Select(_CM.List.Count - 1);
						this._CM.Position = (_CM.List.Count - 1);
					}
				}
				catch (Exception) {}
				
				CaltetoDiag.ProgTraceLeave();
			}
		}
	
		private void InvokeEditPrinter()
		{
			CaltetoDiag.ProgTraceEnter();
			frmPrintersDefinition definePrinter = null;
			Printers.PrinterRow Printer = null;
			
			try
			{
				if (this._AllowEdit)
				{
					if (_CM.Position != -1)
					{
						definePrinter = new frmPrintersDefinition();
					
						Printer = (Printers.PrinterRow) ((DataRowView) this._CM.Current).Row;
						// The dialog works on the bound row itself, so the grid shows its values
						// without rebinding.
						definePrinter.Row = Printer;

						if (definePrinter.ShowDialog() == DialogResult.OK)
						{
							Printer.AcceptChanges();
							_Printers.Printer.AcceptChanges();
							MessageBox.Show(this, string.Format(ResourcesStrings.GetString("PRINTER_UPDATED_TEXT"), Printer.PrinterTitle), ResourcesStrings.GetString("PRINTER_UPDATED_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Information);
							_Changed = true;
						}
					}
				}
			}
			finally
			{
				Printer = null;
				
				if (definePrinter != null)
				{
					try
					{
						definePrinter.Dispose();
					}
					catch (Exception) {}

					definePrinter = null;
				}

				try
				{
					if (this.dgPrinters.CurrentRowIndex != -1)
						this.dgPrinters.Select(dgPrinters.CurrentRowIndex);
				}
				catch (Exception) {}
				
				CaltetoDiag.ProgTraceLeave();
			}
		}

		
		private void InvokeSelection()
		{
			Printers.PrinterRow[] rows = null;

			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				{
					if (_CM.Position != -1)
					{
						// Only acts when no row is flagged Default. It prefers the row named like
						// PrintersComboBox.DefaultPrinter, with each apostrophe doubled for the
						// Select filter (O'Neil becomes 'O''Neil'); failing that, it flags the
						// first row.
						if (_Printers.Printer.Select("Default = true").Length == 0)
						{
							rows = (Printers.PrinterRow[]) _Printers.Printer.Select(string.Format("PrinterName='{0}'", PrintersComboBox.DefaultPrinter == null ? null : PrintersComboBox.DefaultPrinter.Replace("'", "''")));
							if (rows != null && rows.Length > 0)
								rows[0].Default = true;
							else
							{
								if (_Printers.Printer.Rows.Count > 0)
									((Printers.PrinterRow) _Printers.Printer.Rows[0]).Default = true;
							}
						}

						//Write to the XML file...
						_Printers.WriteXml(_PrintersXMLFile.FullName);

						//Write print printers file
						PrintersFile printers = new PrintersFile();
						// ZeroFile is called once before the loop, and then one AppendRecord
						// follows per table row in table order.
						printers.ZeroFile();
						foreach(Printers.PrinterRow printerRow in _Printers.Printer.Rows)
						{
							// The flag becomes 'Y' or 'N'; Layout and Narrow keep only their first
							// character, and PageLength is narrowed to ushort. A value missing from
							// the file is written as the grid shows it, its column's NullText.
							printers.Default = printerRow.Default ? 'Y' : 'N';
							printers.Layout = printerRow.IsNull("Layout") ? NULL_LAYOUT : printerRow.Layout[0];
							printers.Narrow = printerRow.IsNull("Narrow") ? NULL_NARROW : printerRow.Narrow[0];
							printers.PageLength = printerRow.IsNull("PageLength") ? NULL_PAGE_LENGTH : (ushort) printerRow.PageLength;
							printers.PrinterName = printerRow.PrinterName;
							printers.PrinterTitle = printerRow.PrinterTitle;
							//Write record to the collection
							printers.AppendRecord();
						}
						
						//Set Selection...
						_SelectedRow = _CM.Position + 1;
						
						//Close the form...
						this.DialogResult = DialogResult.OK;
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		private void Initialize()
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				// The same button saves in edit mode and confirms the pick otherwise; both go to
				// InvokeSelection.
				cmdOK.Text = (this._AllowEdit == true ? "Save" : "OK");
				toolBar1.Visible = this._AllowEdit;
				toolBar1.Enabled = this._AllowEdit;

				if (_AllowEdit == false)
					this.ContextMenu = null;

				// The table style must exist before ReadPrinters binds the data so it applies to
				// the bound table.
				SetupPrinterDataGrid();
				ReadPrinters();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();	
			}
		}


		private void OnRowChanged(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				// CurrentRowIndex is -1 when the grid has no current row, which disables OK, Edit
				// and Delete.
				bool HasCurrentRow = (this.dgPrinters.CurrentRowIndex != -1);
				
				cmdOK.Enabled = HasCurrentRow;
				tbbDelete.Visible = HasCurrentRow;
				tbbEdit.Visible = HasCurrentRow;

				mnuDelete.Enabled = HasCurrentRow;
				mnuEdit.Enabled = HasCurrentRow;

				tbbNew.Enabled = PrintersComboBox.PrinterCount > 0;
				mnuNew.Enabled = tbbNew.Enabled;
				
				if (HasCurrentRow && _Printers.Printer.Rows.Count > 0)
					this.dgPrinters.Select(this.dgPrinters.CurrentRowIndex);
			}
			catch (Exception err)
			{
				CaltetoDiag.TraceError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		private void OnPrinterGridCommandKeyDown(object sender, KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				// Left and Right are swallowed so the read-only grid never moves between cells.
				// Enter edits or selects depending on mode, and Delete does nothing outside edit
				// mode because InvokeDeletePrinter checks _AllowEdit.
				if (e.KeyCode == Keys.Left
					|| (e.KeyCode == Keys.Right)
					|| (e.KeyCode == Keys.Enter)
					|| (e.KeyCode == Keys.Delete))
				{
					e.Handled = true;
					
					switch(e.KeyCode)
					{
						case Keys.Enter:
							
							if (this._AllowEdit)
								InvokeEditPrinter();
							else
								InvokeSelection();
							break;

						case Keys.Delete:
							InvokeDeletePrinter();
							break;
					}
				}
				else if (e.KeyCode == Keys.Down)
				{
					// Down is swallowed on the last row (position 2 in a three-row list), so the
					// grid cannot move past the end.
					if (this._CM.Position == (this._CM.List.Count - 1))
						e.Handled = true;
				}
				else if (e.KeyCode == Keys.Up)
				{
					if (this._CM.Position == 0)
						e.Handled = true;
				}
				else if (e.KeyCode == Keys.Tab)
				{
					// Tab leaves the grid for OK, or for Cancel when OK cannot take focus, such as
					// while it is disabled.
					e.Handled = true;

					if (cmdOK.CanFocus)
						cmdOK.Focus();
					else
						cmdCancel.Focus();
				}
			}
			catch (Exception err)
			{
				CaltetoDiag.TraceError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		private void OnToolBarButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				switch ((ToolBarCommands) this.toolBar1.Buttons.IndexOf(e.Button))
				{
					case ToolBarCommands.Delete:
						InvokeDeletePrinter();
						break;
						
					case ToolBarCommands.Edit:
						InvokeEditPrinter();
						break;

					case ToolBarCommands.New:
						InvokeNewPrinter();
						break;
				}
			}
			catch (Exception err)
			{
				// Toolbar, menu, OK and double-click errors go to ProcessTopLevelError, while the
				// row-change, key and load handlers only trace theirs.
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		private void OnPrintersDoubleClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				if (this._AllowEdit)
					InvokeEditPrinter();
				else
					InvokeSelection();
			}
			catch (Exception err)
			{
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}


		private void OnOKClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				InvokeSelection();
			}
			catch (Exception err)
			{
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();				
			
			try
			{
				// Prompts only when the dialog is not closing with OK and something was changed;
				// answering No cancels the close and keeps the dialog open.
				if (DialogResult != DialogResult.OK 
					&& _Changed 
					&& MessageBox.Show(ResourcesStrings.GetString("PROMPT_PRINTERS_CHANGED_CANCEL_TEXT"), 
										ResourcesStrings.GetString("PROMPT_CHANGES_MADE_CANCEL_CAPTION"), 
										MessageBoxButtons.YesNo, 
										MessageBoxIcon.Question, 
										MessageBoxDefaultButton.Button2) == DialogResult.No)
				{
					e.Cancel = true;
				}
			}
			catch (Exception err)
			{
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Closing needs no code here, because the designer gives cmdCancel DialogResult.Cancel,
		/// and any unsaved changes are caught by OnFormClosing.
		/// </summary>
		private void OnCancelClick(object sender, System.EventArgs e)
		{
		}

		private void OnMenuNewClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				InvokeNewPrinter();
			}
			catch (Exception err)
			{
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void OnMenuEditClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				InvokeEditPrinter();
			}
			catch (Exception err)
			{
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void OnMenuDeleteClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			
			try
			{
				InvokeDeletePrinter();
			}
			catch (Exception err)
			{
				CaltetoDiag.ProcessTopLevelError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Re-highlights the current row when focus returns to the grid; errors are ignored.
		/// </summary>
		private void OnPrintersEnter(object sender, System.EventArgs e)
		{
			try
			{
				if (this.dgPrinters.CurrentRowIndex != -1)
					this.dgPrinters.Select(dgPrinters.CurrentRowIndex);
			}
			catch (Exception) {}
		}

		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				// Column sizing waits for Load, after the proportions were given to the helper
				// during construction.
				_Sizer.SizeTheGrid();
				this.dgPrinters.CurrentRowIndex = this.dgPrinters.CurrentRowIndex;
			}
			catch (Exception err)
			{
				CaltetoDiag.TraceError(err);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmPrintersSelection));
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbbNew = new System.Windows.Forms.ToolBarButton();
			this.tbbEdit = new System.Windows.Forms.ToolBarButton();
			this.tbbDelete = new System.Windows.Forms.ToolBarButton();
			this.IL = new System.Windows.Forms.ImageList(this.components);
			this.dgPrinters = new Calteto.EvviRio.GUI.CaltetoDataGrid();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.dgPrinters)).BeginInit();
			this.SuspendLayout();
			// 
			// cmdOK
			// 
			this.cmdOK.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.cmdOK.Enabled = false;
			this.cmdOK.Location = new System.Drawing.Point(0, 256);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(48, 20);
			this.cmdOK.TabIndex = 2;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(538, 256);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(48, 20);
			this.cmdCancel.TabIndex = 3;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbbNew,
																						this.tbbEdit,
																						this.tbbDelete});
			this.toolBar1.ButtonSize = new System.Drawing.Size(24, 24);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.IL;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(586, 28);
			this.toolBar1.TabIndex = 0;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnToolBarButtonClick);
			// 
			// tbbNew
			// 
			this.tbbNew.ImageIndex = 0;
			this.tbbNew.ToolTipText = "Define a new Printer (Ctrl+N)";
			// 
			// tbbEdit
			// 
			this.tbbEdit.ImageIndex = 2;
			this.tbbEdit.ToolTipText = "Edit Selected Printer";
			// 
			// tbbDelete
			// 
			this.tbbDelete.ImageIndex = 1;
			this.tbbDelete.ToolTipText = "Remove Selected Printer";
			// 
			// IL
			// 
			this.IL.ImageSize = new System.Drawing.Size(16, 16);
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			this.IL.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// dgPrinters
			// 
			this.dgPrinters.AllowSorting = false;
			this.dgPrinters.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dgPrinters.CaptionVisible = false;
			this.dgPrinters.DataMember = "";
			this.dgPrinters.Dock = System.Windows.Forms.DockStyle.Top;
			this.dgPrinters.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgPrinters.Location = new System.Drawing.Point(0, 28);
			this.dgPrinters.Name = "dgPrinters";
			this.dgPrinters.ReadOnly = true;
			this.dgPrinters.Size = new System.Drawing.Size(586, 220);
			this.dgPrinters.TabIndex = 1;
			this.dgPrinters.DoubleClick += new System.EventHandler(this.OnPrintersDoubleClick);
			this.dgPrinters.OnCommandKeyDown += new System.Windows.Forms.KeyEventHandler(this.OnPrinterGridCommandKeyDown);
			this.dgPrinters.Enter += new System.EventHandler(this.OnPrintersEnter);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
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
			this.mnuEdit.Text = "Edit";
			this.mnuEdit.Click += new System.EventHandler(this.OnMenuEditClick);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Index = 2;
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.OnMenuDeleteClick);
			// 
			// frmPrintersSelection
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(586, 281);
			this.ContextMenu = this.contextMenu1;
			this.Controls.Add(this.dgPrinters);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPrintersSelection";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Maintain Printers";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnFormLoad);
			((System.ComponentModel.ISupportInitialize)(this.dgPrinters)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
