/*
 * Provides Windows Forms building blocks: a grid that lets subscribers intercept command keys,
 * column styles that host a ComboBox or Label inside a DataGrid, a native list-view hit test,
 * self-filling orientation and printer drop-downs, and sorting helpers for list views. The combo
 * boxes build their DataTable in OnCreateControl and release it in Dispose. The sorting types work
 * as a pair: ListViewItemComparer reads ValueType and SortDirection from the SortedColumnHeader at
 * its column index, so a list sorted with it must be built from SortedColumnHeader columns.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

namespace Calteto.EvviRio.GUI
{
	public class CaltetoDataGrid : System.Windows.Forms.DataGrid
	{
		public const int NO_ROW_SELECTED=-1;
		public const int NO_RECORDS=0;
		public const int FIRST_ROW=0;
		
		public event KeyEventHandler OnCommandKeyDown;

		private System.ComponentModel.Container components = null;

		public CaltetoDataGrid()
		{
			InitializeComponent();		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Handlers receive a fresh KeyEventArgs built from keyData. If any handler sets Handled,
		/// the short-circuit skips base.ProcessCmdKey and true marks the key as consumed. With no
		/// subscribers k stays null and the grid processes the key as usual.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData) {
			KeyEventArgs k = null;
			
			if(OnCommandKeyDown != null)
			{
				k = new KeyEventArgs(keyData);
				OnCommandKeyDown(this,k);
			}

			return (k != null && k.Handled) || base.ProcessCmdKey(ref msg, keyData);
		}
	}

#region Old Custom columns
	/// <summary>
	/// Overlays one shared ComboBox on the current cell while editing and paints plain text
	/// otherwise. isEditing records whether the combo text changed since the last commit or abort.
	/// </summary>
	public class DataGridCombo : System.Windows.Forms.DataGridColumnStyle {
		public ComboBox CustomComboBox = new ComboBox();
		bool isEditing = false;
		public DataGridCombo() {
			CustomComboBox.Visible = false;
			CustomComboBox.DropDownStyle=ComboBoxStyle.DropDownList;
			// Any text change, including one caused by Edit setting Text, marks a pending value
			// for Commit.
			CustomComboBox.TextChanged+=new EventHandler(CustomComboBox_TextChanged);
		}

		protected override void Abort( int rowNum) {
			isEditing=false;
			Invalidate();
		}
		/// <summary>
		/// Collapses the combo to empty bounds so it stops covering the cell, then writes the combo
		/// text into the row only when a change is pending. A throwing SetColumnValueAtRow becomes
		/// Abort plus false, which tells the grid the commit failed.
		/// </summary>
		protected override bool Commit(CurrencyManager dataSource, int rowNum) {
			CustomComboBox.Bounds = Rectangle.Empty;
			if (!isEditing)
				return true;
			isEditing=false;
			try {
				SetColumnValueAtRow(dataSource,rowNum,CustomComboBox.Text);
			} catch (System.Exception) { 
				Abort(rowNum); 
				return false; 
			}
			Invalidate();
			return true;
		}
		/// <summary>
		/// Ignores the bounds argument and places the combo over the grid's current cell.
		/// Precondition: source.Current must be a DataRowView whose row has a string column named
		/// by CustomComboBox.DisplayMember, otherwise the cast or lookup throws.
		/// </summary>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText,bool cellIsVisible) {
			CustomComboBox.Visible = true;
			Rectangle r = this.DataGridTableStyle.DataGrid.GetCurrentCellBounds();
			CustomComboBox.Location = r.Location;
			CustomComboBox.Size = r.Size;
			CustomComboBox.Text = (string)((DataRowView)source.Current).Row[CustomComboBox.DisplayMember];
		}
		protected override Size GetPreferredSize(Graphics g, object value) {
			// Height is the combo's preferred height plus 4 pixels, so a preferred height of 21
			// gives 25 and the overlay fits the row. Width is fixed at 100.
			return new Size(100,CustomComboBox.PreferredHeight + 4);
		}
		protected override int GetMinimumHeight() {
			return CustomComboBox.PreferredHeight + 4;
		}
		protected override int GetPreferredHeight(Graphics g, object value) {
			return CustomComboBox.PreferredHeight + 4;
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum) {
			Paint(g, bounds, source, rowNum, false);
		}
		/// <summary>
		/// The shorter Paint overloads funnel into the full one with alignToRight false, a red
		/// background brush and a blue text brush.
		/// </summary>
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight) {
			Paint(g, bounds, source, rowNum, Brushes.Red, Brushes.Blue, alignToRight);
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight) {
			// A DBNull value paints as empty text. Filling with backBrush first clears the old
			// cell contents.
			string valueString = GetColumnValueAtRow(source, rowNum).ToString();
			Rectangle rect = bounds;
			g.FillRectangle(backBrush, rect);
			// Text moves down 2 pixels while the height shrinks by 2, so the bottom edge stays
			// fixed: y=10,h=20 becomes y=12,h=18.
			rect.Offset(0, 2);
			rect.Height -= 2;
			g.DrawString(valueString, DataGridTableStyle.DataGrid.Font, foreBrush, rect);
		}
		/// <summary>
		/// Moves the combo into the new grid's Controls so it can appear over cells. Removing it
		/// from the old parent first stops it from lingering in a grid the column left; a null grid
		/// leaves it parentless.
		/// </summary>
		protected override void SetDataGridInColumn( DataGrid value ) {
			base.SetDataGridInColumn( value );
			if( CustomComboBox.Parent != null ) {
				CustomComboBox.Parent.Controls.Remove( CustomComboBox );
			}
			if( value != null ) {
				value.Controls.Add( CustomComboBox );
			}
		}
		
		private void CustomComboBox_TextChanged(object sender, EventArgs e)
		{
			isEditing = true;
		}
	}

	/// <summary>
	/// A text-box column style that never enters edit mode and paints through
	/// DataGridTextBoxColumn. Its CustomLabel is parented to the grid but stays hidden.
	/// </summary>
	public class DataGridLabelColumn : DataGridTextBoxColumn
	{
		public Label CustomLabel = new Label();
		bool isEditing = false;
			
		public DataGridLabelColumn() : base(){
			CustomLabel.Visible = false;
		}

		protected override void Abort( int rowNum) {
			isEditing = false;
			Invalidate();
		}
		/// <summary>
		/// Follows the same flow as DataGridCombo.Commit, with CustomLabel.Text as the value
		/// written.
		/// </summary>
		protected override bool Commit(CurrencyManager dataSource, int rowNum) {
			CustomLabel.Bounds = Rectangle.Empty;
			if (!isEditing)
				return true;
			isEditing=false;
			try {
				SetColumnValueAtRow(dataSource,rowNum,CustomLabel.Text);
			} catch (Exception) { 
				Abort(rowNum); 
				return false; 
			}
			Invalidate();
			return true;
		}
		/// <summary>
		/// An empty Edit keeps the base text box from appearing, so users cannot change the cell.
		/// </summary>
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, 
			string displayText,bool cellIsVisible) {
			//do nothing! - the label isn't editable.
		}
		protected override Size GetPreferredSize(Graphics g, object value) {
			return new Size(100,CustomLabel.PreferredHeight + 4);
		}
		protected override int GetMinimumHeight() {
			return CustomLabel.PreferredHeight + 4;
		}
		protected override int GetPreferredHeight(Graphics g, object value) {
			return CustomLabel.PreferredHeight + 4;
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum) {
			Paint(g, bounds, source, rowNum, false);
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight) {
			Paint(g, bounds, source, rowNum, Brushes.Red, Brushes.Blue, alignToRight);
		}
		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight) {
			base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
		}
		protected override void SetDataGridInColumn( DataGrid value ) {
			base.SetDataGridInColumn( value );
			if( CustomLabel.Parent != null ) {
				CustomLabel.Parent.Controls.Remove( CustomLabel );
			}
			if( value != null ) {
				value.Controls.Add( CustomLabel );
			}
		}
	}
#endregion Old Custom columns

#region Windows API Stuff
	/// <summary>
	/// Static-only wrapper around a native list-view hit test; the private constructor prevents
	/// instances.
	/// </summary>
	public class Helpers 
	{ 
	 
		/// <summary>
		/// Passing the struct by ref lets the native side read the point and write flags and
		/// indices back into it.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("User32.dll",EntryPoint="SendMessage")] 
		private static extern int SendMessage( IntPtr hWnd, int msg, int wParam, ref LVHITTESTINFO lParam ); 
	 
		private struct POINT 
		{ 
			public int x; 
			public int y; 
		} 
	 
		/// <summary>
		/// Field order and types mirror the native structure, because the struct is marshalled
		/// sequentially. Reordering or resizing fields would misalign the returned values.
		/// </summary>
		private struct LVHITTESTINFO 
		{ 
			public POINT pt; 
			public uint flags; 
			public int iItem; 
			public int iSubItem; 
		}
	
		private Helpers() 
		 { 
		  
		 } 
	 
		/// <summary>
		/// Returns true and fills row and column only when the message result is not -1, some bit
		/// in 0x0e is set, and bit 0x01 is clear. On every other path both outputs stay -1 and the
		/// result is false.
		/// </summary>
		public static bool HitTest( IntPtr Handle, Point hitPoint, out int row, out int column )  
		{ 
			row = column = -1; 
			bool ret_value = false; 
		 
			Helpers.LVHITTESTINFO lvHiTest= new LVHITTESTINFO(); 
			lvHiTest.pt.x=hitPoint.X; 
			lvHiTest.pt.y=hitPoint.Y; 
			if(Helpers.SendMessage(Handle,4153,0,ref lvHiTest)!=-1) 
			{ 
				bool lv_hitNowhere=((lvHiTest.flags&0x01)!=0); 
			 
				bool lv_hitOn=((lvHiTest.flags&0x0e)!=0); 
			 
				if(lv_hitOn && !lv_hitNowhere) 
				{ 
					row = lvHiTest.iItem; 
					column=lvHiTest.iSubItem; 
					ret_value = true;		 
				} 
			 
			} 
			return ret_value; 
		} 
	}
#endregion Windows API Stuff

#region Abstracted Controls
	/// <summary>
	/// A drop-down of two fixed orientations whose SelectedValue is the char 'P' or 'L'. The
	/// get-only new members stop code holding an OrientationComboBox reference from rebinding it,
	/// and Browsable(false) hides them from the designer. A ComboBox-typed reference still reaches
	/// the base setters.
	/// </summary>
	public class OrientationComboBox : System.Windows.Forms.ComboBox
	{
		public new string Text{
			get{
				return base.Text;
			}
		}
		[System.ComponentModel.Browsable(false)]
		public new object DataSource{
			get{return base.DataSource;}
			set{base.DataSource = value;}
		}
		[System.ComponentModel.Browsable(false)]
		public new string ValueMember{
			get{return base.ValueMember;}
		}
		public new ComboBoxStyle DropDownStyle{
			get{return base.DropDownStyle;}
		}
		[System.ComponentModel.Browsable(false)]
		public new string DisplayMember{
			get{return base.DisplayMember;}
		}
		protected DataTable _Orientations = null;

		public OrientationComboBox() : base()
		{
		}

		/// <summary>
		/// Until the control is created the combo has no items and no SelectedValue.
		/// </summary>
		protected override void OnCreateControl() {
			ProgTraceEnter();
			try
			{
				base.OnCreateControl();
				_Orientations = new DataTable("Orientation");
				_Orientations.Columns.Add("Orientation", System.Type.GetType("System.String"));
				_Orientations.Columns.Add("Value", System.Type.GetType("System.Char"));

				DataRow row = _Orientations.NewRow();
				row["Orientation"] = "Portrait";
				row["Value"] = 'P';
				_Orientations.Rows.Add(row);
			
				row = _Orientations.NewRow();
				row["Orientation"] = "Landscape";
				row["Value"] = 'L';
				_Orientations.Rows.Add(row);

				// DataSource is assigned after the members, so binding shows the Orientation text
				// and uses Value as SelectedValue.
				base.DropDownStyle = ComboBoxStyle.DropDownList;
				base.DisplayMember = "Orientation";
				base.ValueMember = "Value";
				this.DataSource = _Orientations;
			}
			finally
			{
				// finally pairs Leave with Enter even when building the table throws.
				ProgTraceLeave();
			}
		}

		private void InitializeComponent() {
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( _Orientations != null ) {
					_Orientations.Dispose();
					_Orientations = null;
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Tracing is skipped in DesignMode so the designer never calls into Calteto.Diagnostics.
		/// </summary>
		private void ProgTraceEnter()
		{
			if (!this.DesignMode)
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			}
		}

		private void ProgTraceLeave()
		{
			if (!this.DesignMode)
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}

		private void TraceError(Exception ex)
		{
			if (!this.DesignMode)
			{
				Calteto.Diagnostics.CaltetoDiag.TraceError(ex);
			}
		}
	}

	/// <summary>
	/// A drop-down of installed printers that uses each name as both the display text and the
	/// SelectedValue, with binding members hidden as in OrientationComboBox.
	/// </summary>
	public class PrintersComboBox : System.Windows.Forms.ComboBox
	{
		[System.ComponentModel.Browsable(false)]
		public new object DataSource{
			get{return base.DataSource;}
			set{base.DataSource = value;}
		}
		[System.ComponentModel.Browsable(false)]
		public new string ValueMember{
			get{return base.ValueMember;}
		}
		public new ComboBoxStyle DropDownStyle{
			get{return base.DropDownStyle;}
		}
		[System.ComponentModel.Browsable(false)]
		public new string DisplayMember{
			get{return base.DisplayMember;}
		}
		protected DataTable _Printers = null;

		public PrintersComboBox() : base()
		{
		}

		/// <summary>
		/// Exceptions from the printer query are swallowed, so 0 means either no printers or a
		/// failed query.
		/// </summary>
		public static int PrinterCount
		{
			get
			{
				int PrintersCount = 0;
				try
				{
					PrintersCount = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count;
				}
				catch(Exception){}
				return PrintersCount;
			}
		}

		/// <summary>
		/// A new PrintDocument's settings name the default printer, and any failure is rethrown
		/// wrapped in CaltetoNoPrintersException. Because this member is static, it traces without
		/// the DesignMode check the instance helpers apply.
		/// </summary>
		public static string DefaultPrinter
		{
			get
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
				string tempPrinter = "";
				try
				{
					using ( System.Drawing.Printing.PrintDocument printDocument = new System.Drawing.Printing.PrintDocument() )
					{
						tempPrinter = printDocument.PrinterSettings.PrinterName;
					}
				}
				catch(Exception ex)
				{
					throw new Calteto.Diagnostics.CaltetoNoPrintersException(ex);
				}
				finally
				{
					Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
				}
				return tempPrinter;
			}
		}
		protected override void OnCreateControl() {
			ProgTraceEnter();
			try
			{
				base.OnCreateControl();

				base.DropDownStyle = ComboBoxStyle.DropDownList;
				base.DisplayMember = "PrinterName";
				// this.DisplayMember reads base.DisplayMember, already set to PrinterName above,
				// so both members become PrinterName. Swapping these two lines would copy the
				// previous value instead.
				base.ValueMember = this.DisplayMember;

				System.Drawing.Printing.PrinterSettings.StringCollection tempInstalledPrinters = null;

				try
				{
					tempInstalledPrinters = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
				}
				catch(Exception ex)
				{
					// The failure propagates wrapped and DataSource stays unset; finally still
					// emits the trace leave.
					throw new Calteto.Diagnostics.CaltetoNoPrintersException(ex);
				}

				_Printers = new DataTable("Printers");
				_Printers.Columns.Add("PrinterName", System.Type.GetType("System.String"));
			
				// An empty printer collection gives an empty table and an empty drop-down, not an
				// error.
				foreach(string PrinterName in tempInstalledPrinters)
				{
					DataRow row = _Printers.NewRow();
					row["PrinterName"] = PrinterName;
					_Printers.Rows.Add(row);
				}
			
				this.DataSource = _Printers;
			}
			finally
			{
				ProgTraceLeave();
			}
		}
		
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( _Printers != null ) {
					_Printers.Dispose();
					_Printers = null;
				}
			}
			base.Dispose( disposing );
		}

		private void ProgTraceEnter()
		{
			if (!this.DesignMode)
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			}
		}

		private void ProgTraceLeave()
		{
			if (!this.DesignMode)
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}
		private void TraceError(Exception ex)
		{
			if (!this.DesignMode)
			{
				Calteto.Diagnostics.CaltetoDiag.TraceError(ex);
			}
		}
	}
#endregion Abstracted Controls

#region List Sorting Stuff
	/// <summary>
	/// A label carrying an integer Col that starts at 4 until it is set.
	/// </summary>
	public class SortLabel : System.Windows.Forms.Label
	{

		protected int _Col = 4;
		public int Col
		{
			get{return _Col;}
			set{_Col = value; }
		}

		public SortLabel() : base()
		{
		}
	}

	/// <summary>
	/// ValueType and SortDirection drive ListViewItemComparer and default to String and Descending.
	/// The comparer recognises only String and DateTime.
	/// </summary>
	public class SortedColumnHeader : System.Windows.Forms.ColumnHeader
	{
		protected System.Windows.Forms.SortOrder _Sort = System.Windows.Forms.SortOrder.Descending;	
		protected System.Type _ValueType = System.Type.GetType("System.String");

		public System.Type ValueType
		{
			get{ return _ValueType;}
			set{_ValueType = value;}
		}
		public System.Windows.Forms.SortOrder SortDirection
		{
			get{ return _Sort;}
			set{_Sort = value;}
		}

		public SortedColumnHeader() : base()
		{
		}
	}
	
	/// <summary>
	/// Compares list items by the subitem at one column index, which defaults to 0.
	/// </summary>
	public class ListViewItemComparer : System.Collections.IComparer
	{
		private int _Col;

		public ListViewItemComparer()
		{
			_Col = 0;
		}
		public ListViewItemComparer(int column)
		{
			_Col = column;
		}
	
		/// <summary>
		/// Orders by the column header's ValueType, and sorts descending by swapping x and y.
		/// Example: ascending "Apple" vs "Banana" gives a negative result; descending gives a
		/// positive one, so Banana comes first. Any other ValueType returns 0, so all items compare
		/// equal.
		/// </summary>
		public int Compare(object x, object y)
		{
			int result = 0;
			//Get the header object for the column.
			EvviRio.GUI.SortedColumnHeader tempHeader = null;
			// Precondition: the list view's column at _Col is a SortedColumnHeader and both items
			// have a subitem there; otherwise a cast or index exception is thrown.
			tempHeader = (EvviRio.GUI.SortedColumnHeader)((System.Windows.Forms.ListViewItem)x).ListView.Columns[_Col];
			//Do the sorting based upon the value type of the specified column.
			if(tempHeader.ValueType.FullName=="System.String")
			{
				//assume column value type is string
				if (tempHeader.SortDirection == System.Windows.Forms.SortOrder.Ascending)
					result = String.Compare(((System.Windows.Forms.ListViewItem)x).SubItems[_Col].Text, 
						((System.Windows.Forms.ListViewItem)y).SubItems[_Col].Text);
				else
					result = String.Compare(((System.Windows.Forms.ListViewItem)y).SubItems[_Col].Text, 
						((System.Windows.Forms.ListViewItem)x).SubItems[_Col].Text);
			}
			else if(tempHeader.ValueType.FullName=="System.DateTime")
			{
				// Dates are read in the current culture; a blank or unreadable one sorts as the earliest.
				DateTime xDate, yDate;
				DateTime.TryParse(((System.Windows.Forms.ListViewItem)x).SubItems[_Col].Text, out xDate);
				DateTime.TryParse(((System.Windows.Forms.ListViewItem)y).SubItems[_Col].Text, out yDate);
				if (tempHeader.SortDirection == System.Windows.Forms.SortOrder.Ascending)
					result = DateTime.Compare(xDate, yDate);
				else
					result = DateTime.Compare(yDate, xDate);
			}
			return result;
		}
	}
#endregion List Sorting Stuff
}
