/*
 * Single-date form of frmDateRangeSelection: the caller sets PromptText and StartDate, shows the
 * dialog, and on OK reads StartDateDOS. OK and Cancel set DialogResult and are the accept and
 * cancel buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Asks for the date a date menu node passes to the commands under it.
	/// </summary>
	public class frmDateSelection : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPrompt;
		private System.Windows.Forms.DateTimePicker dtpStartDate;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		public frmDateSelection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The date shown when the dialog opens.
		/// </summary>
		public DateTime StartDate
		{
			set { dtpStartDate.Value = value; }
		}

		/// <summary>
		/// The caption of the menu node that asks.
		/// </summary>
		public string PromptText
		{
			set { lblPrompt.Text = value; }
		}

		/// <summary>
		/// The chosen date as DDMMYY.
		/// </summary>
		public string StartDateDOS
		{
			// Day, month and two-digit year, each zero-padded: six characters with no separators.
			get { return dtpStartDate.Value.ToString("ddMMyy"); }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblPrompt = new System.Windows.Forms.Label();
			this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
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
			// dtpStartDate
			// 
			this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpStartDate.Location = new System.Drawing.Point(8, 40);
			this.dtpStartDate.Name = "dtpStartDate";
			this.dtpStartDate.Size = new System.Drawing.Size(244, 20);
			this.dtpStartDate.TabIndex = 1;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(96, 76);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 2;
			this.cmdOK.Text = "OK";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(177, 76);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 3;
			this.cmdCancel.Text = "Cancel";
			// 
			// frmDateSelection
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(260, 109);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.dtpStartDate);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDateSelection";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select a Date";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
