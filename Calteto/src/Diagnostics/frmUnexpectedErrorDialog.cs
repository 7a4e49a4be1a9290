/*
 * Fills a fixed dialog with the error: the message alone in the label, and the full report in a
 * read-only, unwrapped, scrollable box. InitializeComponent must run first, because the
 * constructor writes to controls that it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calteto.Diagnostics
{
	/// <summary>
	/// The dialog CaltetoDiag.ProcessTopLevelError shows for an exception the program
	/// did not expect: its message, source and stack, and the names of the log files.
	/// </summary>
	public class frmUnexpectedErrorDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.TextBox txtDetails;
		private System.Windows.Forms.Button cmdOK;

		public frmUnexpectedErrorDialog( System.Exception Error )
		{
			InitializeComponent();

			lblMessage.Text = Error.Message;
			// A blank line separates the type name, message, source and stack trace, then the log
			// and trace file names follow on consecutive lines.
			txtDetails.Text = Error.GetType().FullName +
				Environment.NewLine +
				Environment.NewLine +
				Error.Message +
				Environment.NewLine +
				Environment.NewLine +
				Error.Source +
				Environment.NewLine +
				Environment.NewLine +
				Error.StackTrace +
				Environment.NewLine +
				Environment.NewLine +
				"Log: " + CaltetoDiag.LogFileName +
				Environment.NewLine +
				"Trace: " + CaltetoDiag.TraceFileName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.txtDetails = new System.Windows.Forms.TextBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 9);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(468, 40);
			this.lblMessage.TabIndex = 0;
			// 
			// txtDetails
			// 
			this.txtDetails.Location = new System.Drawing.Point(12, 52);
			this.txtDetails.Multiline = true;
			this.txtDetails.Name = "txtDetails";
			this.txtDetails.ReadOnly = true;
			this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtDetails.Size = new System.Drawing.Size(468, 220);
			this.txtDetails.TabIndex = 1;
			this.txtDetails.WordWrap = false;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(405, 280);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 2;
			this.cmdOK.Text = "OK";
			// 
			// frmUnexpectedErrorDialog
			// 
			this.AcceptButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(492, 313);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.txtDetails);
			this.Controls.Add(this.cmdOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmUnexpectedErrorDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Unexpected Error";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
