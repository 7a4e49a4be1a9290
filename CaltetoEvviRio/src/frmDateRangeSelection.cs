/*
 * The caller sets the prompt and both shown dates through write-only properties, shows the dialog,
 * and on OK reads the choices back as DOS strings. OK and Cancel set DialogResult, so ShowDialog
 * returns it and closes the form, and Enter and Escape press them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Asks for the opening and closing dates a date range menu node passes to the
	/// commands under it.
	/// </summary>
	public class frmDateRangeSelection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.Label lblStartDate;
		private System.Windows.Forms.DateTimePicker dtpStartDate;
		private System.Windows.Forms.Label lblClosingDate;
		private System.Windows.Forms.DateTimePicker dtpClosingDate;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		public frmDateRangeSelection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The opening date shown when the dialog opens.
		/// </summary>
		public DateTime StartDate
		{
			// Write-only: the chosen value is read back through StartDateDOS.
			set { dtpStartDate.Value = value; }
		}

		/// <summary>
		/// The closing date shown when the dialog opens.
		/// </summary>
		public DateTime ClosingDate
		{
			set { dtpClosingDate.Value = value; }
		}

		/// <summary>
		/// The caption of the menu node that asks.
		/// </summary>
		public string PromptText
		{
			set { lblPrompt.Text = value; }
		}

		/// <summary>
		/// The chosen opening date as DDMMYY.
		/// </summary>
		public string StartDateDOS
		{
			// dd is the day, MM the month and yy the last two digits of the year, each
			// zero-padded, so the string is always six characters.
			get { return dtpStartDate.Value.ToString("ddMMyy"); }
		}

		/// <summary>
		/// The chosen closing date as DDMMYY.
		/// </summary>
		public string ClosingDateDOS
		{
			// Same format as StartDateDOS, taken from the closing date picker.
			get { return dtpClosingDate.Value.ToString("ddMMyy"); }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblPrompt = new System.Windows.Forms.Label();
			this.lblStartDate = new System.Windows.Forms.Label();
			this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
			this.lblClosingDate = new System.Windows.Forms.Label();
			this.dtpClosingDate = new System.Windows.Forms.DateTimePicker();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblPrompt
			// 
			this.lblPrompt.Location = new System.Drawing.Point(8, 12);
			this.lblPrompt.Name = "lblPrompt";
			this.lblPrompt.Size = new System.Drawing.Size(244, 20);
			this.lblPrompt.TabIndex = 0;
			// 
			// lblStartDate
			// 
			this.lblStartDate.Location = new System.Drawing.Point(8, 42);
			this.lblStartDate.Name = "lblStartDate";
			this.lblStartDate.Size = new System.Drawing.Size(64, 20);
			this.lblStartDate.TabIndex = 1;
			this.lblStartDate.Text = "&From";
			// 
			// dtpStartDate
			// 
			this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpStartDate.Location = new System.Drawing.Point(76, 40);
			this.dtpStartDate.Name = "dtpStartDate";
			this.dtpStartDate.Size = new System.Drawing.Size(176, 20);
			this.dtpStartDate.TabIndex = 2;
			// 
			// lblClosingDate
			// 
			this.lblClosingDate.Location = new System.Drawing.Point(8, 70);
			this.lblClosingDate.Name = "lblClosingDate";
			this.lblClosingDate.Size = new System.Drawing.Size(64, 20);
			this.lblClosingDate.TabIndex = 3;
			this.lblClosingDate.Text = "&To";
			// 
			// dtpClosingDate
			// 
			this.dtpClosingDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpClosingDate.Location = new System.Drawing.Point(76, 68);
			this.dtpClosingDate.Name = "dtpClosingDate";
			this.dtpClosingDate.Size = new System.Drawing.Size(176, 20);
			this.dtpClosingDate.TabIndex = 4;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(96, 104);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 5;
			this.cmdOK.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(177, 104);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 6;
			this.cmdCancel.Text = "Cancel";
			// 
			// frmDateRangeSelection
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(260, 137);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.lblStartDate);
			this.Controls.Add(this.dtpStartDate);
			this.Controls.Add(this.lblClosingDate);
			this.Controls.Add(this.dtpClosingDate);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDateRangeSelection";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Dates";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
