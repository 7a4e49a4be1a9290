/*
 * Backs a modal dialog that edits one printer row handed in through Row, and a static helper that
 * seeds the printers settings file. The caller sets Row before showing the form, OnFormLoad copies
 * the row into the controls, and any edit enables OK. OnOKClick validates the page length, writes
 * the controls back into the row, and keeps Default exclusive across the row's table. The Narrow
 * combo is bound in the constructor to a small table whose values are chars, which is why its
 * SelectedValue is cast to char.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Configuration;
using Calteto.Diagnostics;
namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Summary description for frmPrintersDefinition.
	/// </summary>
	public class frmPrintersDefinition : System.Windows.Forms.Form
	{
		#region Designer controls
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbNarrow;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lblWideNarrow;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox chDefault;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Label lblLine;
		private System.Windows.Forms.ToolTip toolTip1;
		private Calteto.EvviRio.GUI.PrintersComboBox cbPrinters;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox txtPrinterTitle;
		private System.Windows.Forms.TextBox txtPageLength;
		private Calteto.EvviRio.GUI.OrientationCombo cbOrientation;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.IContainer components;
		#endregion
		#region Class statics
		/// <summary>
		/// Runs only when the settings file is missing, so an existing file is never overwritten.
		/// Errors from path lookup or writing are caught here and never reach the caller.
		/// </summary>
		public static void EnsureDefaultPrinter()
		{
			//  Try to see if there are any printers
			//  defined in header directory (for UserApp)
			//  if not then write the default printers 
			//  element in that file.
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				string PrintersXML 
					= Path.Combine(
					TheApp.UserAppRootFolderForWindows,
					frmPrintersSelection.PRINTERS_XML_FILENAME
					);
				
				if(!File.Exists(PrintersXML))
				{
					string PrintersText = null;
					try
					{
						// GetValue throws when the key is absent, so a missing setting lands in
						// the catch and leaves PrintersText null.
						PrintersText = (string) new System.Configuration.AppSettingsReader().GetValue("PrintersXML", typeof(string));
					}
					catch(Exception e)
					{
						CaltetoDiag.TraceWarning(string.Format("Could not find PrintersXML Config values, reason {0}.{1} Using default", e.Message,Environment.NewLine));
					}
					if(PrintersText == null)
					{
						// Fallback content is one printer entry marked as the default, matching
						// the dialog's values such as 64 lines per page and layout P.
						PrintersText 
							=	"<?xml version='1.0' standalone='yes'?>"
							+	"<Printers xmlns='http://tempuri.org/PrintersDef.xsd'>" 
							+	"<Printer>" 
							+	"<PrinterName>Windows Default</PrinterName>" 
							+	"<PrinterTitle>Default</PrinterTitle>" 
							+	"<Layout>P</Layout>" 
							+	"<PageLength>64</PageLength>" 
							+	"<Narrow>N</Narrow>" 
							+	"<Default>true</Default>" 
							+	"</Printer>" 
							+	"</Printers>"
							;
					}
					// CreateText creates the file, and the using block disposes the writer even if
					// Write throws.
					using(StreamWriter sw = File.CreateText(PrintersXML))
					{
						sw.Write(PrintersText);
						sw.Flush();
						sw.Close();
					}
				}
			}
			catch(Exception)
			{
			}
			CaltetoDiag.ProgTraceLeave();
		}
		#endregion
		#region Fields
		private Calteto.EvviRio.IO.Printers.PrinterRow 	_PrinterRow = null;
		/// <summary>
		/// Reentrancy guard for OnLinesPerPageChange, needed because Undo raises TextChanged again.
		/// </summary>
		private bool									InOnLinesPerPageChange = false;
		#endregion
		#region Properties
		public Calteto.EvviRio.IO.Printers.PrinterRow Row
		{
			get
			{
				return _PrinterRow;
			}
			set
			{
				_PrinterRow = value;
			}
		}
		#endregion
		#region Construction and Destruction
		public frmPrintersDefinition()
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				#region For some reason .Net designer messes up line control
				// Must run after InitializeComponent, which otherwise leaves the line at 412,160
				// with default size.
				this.lblLine.Location = new System.Drawing.Point(152, 188);
				this.lblLine.Size = new System.Drawing.Size(356, 3);
				#endregion
				
				// Binding the table here, before Load, lets OnFormLoad set cbNarrow.SelectedValue.
				SetupNarrowComboBoxTable();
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
		#endregion
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmPrintersDefinition));
			this.cbPrinters = new Calteto.EvviRio.GUI.PrintersComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbNarrow = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.txtPrinterTitle = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.txtPageLength = new System.Windows.Forms.TextBox();
			this.lblWideNarrow = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.chDefault = new System.Windows.Forms.CheckBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.lblLine = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label7 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.cbOrientation = new Calteto.EvviRio.GUI.OrientationCombo();
			this.SuspendLayout();
			// 
			// cbPrinters
			// 
			this.cbPrinters.Location = new System.Drawing.Point(248, 0);
			this.cbPrinters.Name = "cbPrinters";
			this.cbPrinters.Size = new System.Drawing.Size(224, 21);
			this.cbPrinters.TabIndex = 0;
			this.cbPrinters.SelectedIndexChanged += new System.EventHandler(this.OnPrinterSelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Location = new System.Drawing.Point(148, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 20);
			this.label2.TabIndex = 4;
			this.label2.Text = "&Orientation";
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox2.BackgroundImage")));
			this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox2.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox2.Enabled = false;
			this.pictureBox2.Location = new System.Drawing.Point(0, 0);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(142, 221);
			this.pictureBox2.TabIndex = 5;
			this.pictureBox2.TabStop = false;
			// 
			// cbOrientation
			// 
			this.cbOrientation.Location = new System.Drawing.Point(248, 84);
			this.cbOrientation.Name = "cbOrientation";
			this.cbOrientation.Orientation = 'P';
			this.cbOrientation.Size = new System.Drawing.Size(148, 22);
			this.cbOrientation.TabIndex = 5;
			this.cbOrientation.OrientationChanged += new System.EventHandler(this.OnOrientationChanged);
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(148, 116);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 20);
			this.label3.TabIndex = 6;
			this.label3.Text = "&Wide/Narrow";
			// 
			// cbNarrow
			// 
			this.cbNarrow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNarrow.Location = new System.Drawing.Point(248, 112);
			this.cbNarrow.Name = "cbNarrow";
			this.cbNarrow.Size = new System.Drawing.Size(104, 21);
			this.cbNarrow.TabIndex = 7;
			this.cbNarrow.SelectedIndexChanged += new System.EventHandler(this.OnNarrowSelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Location = new System.Drawing.Point(148, 32);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 20);
			this.label4.TabIndex = 2;
			this.label4.Text = "Printer &Title";
			// 
			// txtPrinterTitle
			// 
			this.txtPrinterTitle.AutoSize = false;
			this.txtPrinterTitle.Location = new System.Drawing.Point(248, 28);
			this.txtPrinterTitle.MaxLength = 25;
			this.txtPrinterTitle.Name = "txtPrinterTitle";
			this.txtPrinterTitle.Size = new System.Drawing.Size(228, 20);
			this.txtPrinterTitle.TabIndex = 3;
			this.txtPrinterTitle.Text = "";
			this.txtPrinterTitle.TextChanged += new System.EventHandler(this.OnInputChanged);
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.Transparent;
			this.label5.Location = new System.Drawing.Point(148, 140);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(96, 20);
			this.label5.TabIndex = 8;
			this.label5.Text = "&Lines per Page";
			// 
			// txtPageLength
			// 
			this.txtPageLength.AutoSize = false;
			this.txtPageLength.Location = new System.Drawing.Point(248, 140);
			this.txtPageLength.MaxLength = 2;
			this.txtPageLength.Name = "txtPageLength";
			this.txtPageLength.Size = new System.Drawing.Size(32, 20);
			this.txtPageLength.TabIndex = 9;
			this.txtPageLength.Text = "64";
			this.txtPageLength.TextChanged += new System.EventHandler(this.OnLinesPerPageChange);
			this.txtPageLength.Enter += new System.EventHandler(this.OnLinesPerPageEnter);
			// 
			// lblWideNarrow
			// 
			this.lblWideNarrow.AutoSize = true;
			this.lblWideNarrow.BackColor = System.Drawing.Color.Transparent;
			this.lblWideNarrow.Location = new System.Drawing.Point(356, 120);
			this.lblWideNarrow.Name = "lblWideNarrow";
			this.lblWideNarrow.Size = new System.Drawing.Size(35, 16);
			this.lblWideNarrow.TabIndex = 10;
			this.lblWideNarrow.Text = "<-- -->";
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.Transparent;
			this.label6.Location = new System.Drawing.Point(284, 144);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(52, 20);
			this.label6.TabIndex = 11;
			this.label6.Text = "40 - 70";
			this.label6.UseMnemonic = false;
			// 
			// chDefault
			// 
			this.chDefault.BackColor = System.Drawing.Color.Transparent;
			this.chDefault.Location = new System.Drawing.Point(152, 164);
			this.chDefault.Name = "chDefault";
			this.chDefault.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chDefault.Size = new System.Drawing.Size(112, 16);
			this.chDefault.TabIndex = 12;
			this.chDefault.Text = "&Default";
			this.chDefault.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chDefault.CheckedChanged += new System.EventHandler(this.OnInputChanged);
			// 
			// cmdOK
			// 
			this.cmdOK.Enabled = false;
			this.cmdOK.Location = new System.Drawing.Point(152, 200);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(56, 18);
			this.cmdOK.TabIndex = 13;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(456, 200);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(56, 18);
			this.cmdCancel.TabIndex = 14;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// lblLine
			// 
			this.lblLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblLine.Enabled = false;
			this.lblLine.Location = new System.Drawing.Point(412, 160);
			this.lblLine.Name = "lblLine";
			this.lblLine.TabIndex = 0;
			this.lblLine.UseMnemonic = false;
			// 
			// toolTip1
			// 
			this.toolTip1.ShowAlways = true;
			// 
			// label7
			// 
			this.label7.BackColor = System.Drawing.Color.Transparent;
			this.label7.Location = new System.Drawing.Point(152, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(96, 20);
			this.label7.TabIndex = 15;
			this.label7.Text = "Printer";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(48, 128);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(8, 8);
			this.button1.TabIndex = 16;
			this.button1.Text = "button1";
			// 
			// frmPrintersDefinition
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(516, 221);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.lblWideNarrow);
			this.Controls.Add(this.txtPageLength);
			this.Controls.Add(this.txtPrinterTitle);
			this.Controls.Add(this.lblLine);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.chDefault);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cbNarrow);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbOrientation);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbPrinters);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPrintersDefinition";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Printer Definition";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.ResumeLayout(false);

		}
		#endregion
		#region Event handlers
		private void OnLinesPerPageChange(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			// The nested TextChanged caused by Undo skips validation and only re-enables OK.
			if(!this.InOnLinesPerPageChange)
			{
				this.InOnLinesPerPageChange = true;
				try
				{
					// Empty text is allowed while typing, and the 40 to 70 range is checked only
					// in OnOKClick.
					if(this.txtPageLength.Text != string.Empty)
					{
						try
						{
							// Only checks that the text parses, so typing "6x" after "6" throws
							// and Undo reverts to "6".
							int.Parse(this.txtPageLength.Text);
						}
						catch(Exception)
						{
							this.txtPageLength.Undo();
						}
					}
				}
				finally
				{
					this.InOnLinesPerPageChange = false;
				}
			}
			this.cmdOK.Enabled = true;
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnNarrowSelectedIndexChanged(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				if(this.cbNarrow.SelectedIndex != -1)
				{
					Font  f = null;
					string Val = string.Empty;
					// SelectedValue holds the bound char from SetupNarrowComboBoxTable, so 'W'
					// gives a bold, longer arrow and anything else a regular, shorter one.
					if((char)this.cbNarrow.SelectedValue == 'W')
					{
						// New fonts are derived from lblLine's font, not from lblWideNarrow's
						// current font.
						f = new Font(this.lblLine.Font,FontStyle.Bold);
						Val = "<--- --->";
					}
					else
					{
						f = new Font(this.lblLine.Font,FontStyle.Regular);
						Val = "<- ->";
					}
					this.lblWideNarrow.Font = f;
					this.lblWideNarrow.Text = Val;
					this.cmdOK.Enabled = true;
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.TraceError(ex);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void OnCancelClick(object sender, System.EventArgs e)
		{
		}

		private void OnLinesPerPageEnter(object sender, System.EventArgs e)
		{
			this.txtPageLength.SelectAll();

		}

		private void OnOKClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				// short.Parse fails on empty or non-numeric text, and both that case and an
				// out-of-range value such as 75 raise the same page-length exception, with 70 and
				// 40 as the bounds.
				short PageLength = 0;
				try
				{
					PageLength = short.Parse(this.txtPageLength.Text);
				}
				catch(Exception )
				{
					throw new CaltetoPageLengthException(this.txtPageLength.Text,70,40);
				}
				if(PageLength < 40 || PageLength > 70)
				{
					throw new CaltetoPageLengthException(PageLength.ToString(),70,40);
				}
				// Row fields are written only after validation passes, so a rejected page length
				// leaves the row untouched.
				this._PrinterRow.PrinterName	= this.cbPrinters.Text;
				this._PrinterRow.PrinterTitle	= this.txtPrinterTitle.Text;
				this._PrinterRow.PageLength		= PageLength;
				this._PrinterRow.Narrow			= ((char)this.cbNarrow.SelectedValue).ToString();
				this._PrinterRow.Layout			= this.cbOrientation.Orientation.ToString();
				// check to see if we changed the default printer via this
				// dialog, if so make sure that it is the only one that has default
				// selected.
				if(!this.Row.Default && this.chDefault.Checked)
				{
					foreach(Calteto.EvviRio.IO.Printers.PrinterRow r in _PrinterRow.Table.Rows)
					{
						// to skip the row we are configuring.
						if(r != _PrinterRow)
						{
							r.Default = false;
						}
					}
				}
				this._PrinterRow.Default		= this.chDefault.Checked;
				// OK has no DialogResult of its own, so the dialog closes only here. On an error
				// the result stays unset and the form stays open.
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception exc)
			{
				// After the error is reported, focus moves back to the page-length box when that
				// value was the cause.
				CaltetoDiag.ProcessTopLevelError(exc);
				try
				{
					if(exc is CaltetoPageLengthException)
					{
						this.txtPageLength.Focus();
					}
				}
				catch(Exception ){}
			}
			finally 
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void OnInputChanged(object sender, System.EventArgs e)
		{
			cmdOK.Enabled = true;
		}

		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				// Load sets MaxLength to 20, replacing the designer value before the title text is
				// filled in.
				this.txtPrinterTitle.MaxLength = 20;
				this.cbPrinters.Text			= _PrinterRow.PrinterName;
				this.txtPrinterTitle.Text		= _PrinterRow.PrinterTitle;
				// A value missing from the file shows as the printers grid shows it.
				this.txtPageLength.Text			= _PrinterRow.IsNull("PageLength") ? frmPrintersSelection.NULL_PAGE_LENGTH.ToString() : _PrinterRow.PageLength.ToString();
				this.cbNarrow.SelectedValue		= _PrinterRow.IsNull("Narrow") ? frmPrintersSelection.NULL_NARROW : _PrinterRow.Narrow[0];
				// Only the first character of Layout is used, so Layout must be non-empty.
				this.cbOrientation.Orientation	= _PrinterRow.IsNull("Layout") ? frmPrintersSelection.NULL_LAYOUT : _PrinterRow.Layout[0];
				this.chDefault.Checked			= _PrinterRow.Default;
				if(this.chDefault.Checked)
				{
					// A row that is already the default cannot be unticked here. Default moves
					// only by ticking it on another row.
					this.chDefault.Enabled = false;
				}
				// Filling the controls above fires their change handlers, which enable OK.
				// Disabling it last means OK starts disabled until the user edits something.
				this.cmdOK.Enabled				= false;
			}
			catch(Exception exc)
			{
				// A failure here, for example when Row was never set, aborts and closes the
				// dialog.
				CaltetoDiag.ProcessTopLevelError(exc);
				this.DialogResult = DialogResult.Abort;
				this.Close();
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnOrientationChanged(object sender, System.EventArgs e)
		{
			this.cmdOK.Enabled = true;
		}

		private void OnPrinterSelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.cmdOK.Enabled = true;
		}
		#endregion
		#region Implementation Methods

		private void SetupNarrowComboBoxTable()
		{
			CaltetoDiag.ProgTraceEnter();
			try 
			{
				DataTable T			= null; 
				DataRow	  R			= null;
				
				T = new DataTable("Narrow");
				
				// The Value column is typed as char, so SelectedValue comes back as a boxed char
				// and not a string.
				T.Columns.Add("Text",System.Type.GetType("System.String"));
				T.Columns.Add("Value",System.Type.GetType("System.Char"));
			
				R					= T.NewRow();
				R["Text"]			= "Narrow";
				R["Value"]			= 'N';
				T.Rows.Add(R);

				R					= T.NewRow();
				R["Text"]			= "Wide";
				R["Value"]			= 'W';
				T.Rows.Add(R);
			
				this.cbNarrow.DisplayMember = "Text";
				this.cbNarrow.ValueMember = "Value";
				
				this.cbNarrow.DataSource = T;
			}
			finally 
			{

				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion
	}
}
