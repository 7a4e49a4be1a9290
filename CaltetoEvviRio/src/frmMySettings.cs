/*
 * Fills a read-only, two-column list once, in the constructor, and only after InitializeComponent
 * has created it. The rows come from a flat array of label and value pairs: the user name, the
 * diagnostics identity, application-wide settings, the main window's selected data roots and the
 * caller's portfolio folder. The trace leave sits in a finally block, so it is logged even when
 * reading a value throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Shows, read only, who the user is to the program and where it keeps the user's data.
	/// </summary>
	public class frmMySettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView lvSettings;
		private System.Windows.Forms.ColumnHeader colSetting;
		private System.Windows.Forms.ColumnHeader colValue;
		private System.Windows.Forms.Button cmdOK;

		/// <param name="selectedFolder">The active portfolio's folder, or empty.</param>
		public frmMySettings(string selectedFolder)
		{
			InitializeComponent();
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string[] Settings = {
					"User", Environment.UserName,
					"Lock identity", CaltetoDiag.ThisUser,
					"Group level", TheApp.GroupLevel.ToString(),
					"User type", TheApp.UserType.ToString(),
					"Data root", frmMDIMain.SelectedRootDataSpec.FullName,
					"Local data root", frmMDIMain.SelectedLocalRootDataSpec.FullName,
					"Settings folder", TheApp.UserAppRootFolderForWindows,
					"DOS settings folder", TheApp.UserAppRootFolderForDOS,
					"Portfolio", selectedFolder};
				// The array must keep an even length, because each step reads a label at i and its
				// value at i + 1; the nine pairs here give nine rows.
				for (int i = 0; i < Settings.Length; i += 2)
				{
					lvSettings.Items.Add(Settings[i]).SubItems.Add(Settings[i + 1]);
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lvSettings = new System.Windows.Forms.ListView();
			this.colSetting = new System.Windows.Forms.ColumnHeader();
			this.colValue = new System.Windows.Forms.ColumnHeader();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvSettings
			// 
			this.lvSettings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.colSetting,
																						 this.colValue});
			this.lvSettings.FullRowSelect = true;
			this.lvSettings.Location = new System.Drawing.Point(8, 8);
			this.lvSettings.Name = "lvSettings";
			this.lvSettings.Size = new System.Drawing.Size(484, 200);
			this.lvSettings.TabIndex = 0;
			this.lvSettings.View = System.Windows.Forms.View.Details;
			// 
			// colSetting
			// 
			this.colSetting.Text = "Setting";
			this.colSetting.Width = 130;
			// 
			// colValue
			// 
			this.colValue.Text = "Value";
			this.colValue.Width = 350;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(417, 216);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			// 
			// frmMySettings
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(500, 249);
			this.Controls.Add(this.lvSettings);
			this.Controls.Add(this.cmdOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMySettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "My Settings";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
