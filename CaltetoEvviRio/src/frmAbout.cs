/*
 * Fills a fixed dialog from Application.ProductName, ProductVersion and CompanyName, which come
 * from the assembly's attributes. OK is both the accept and the cancel button, so Enter and Escape
 * close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Shows the program's name, version and company.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblProduct;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblCompany;
		private System.Windows.Forms.Button cmdOK;

		public frmAbout()
		{
			InitializeComponent();
			Text = "About " + Application.ProductName;
			lblProduct.Text = Application.ProductName;
			lblVersion.Text = "Version " + Application.ProductVersion;
			lblCompany.Text = Application.CompanyName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblProduct = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblCompany = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblProduct
			// 
			this.lblProduct.Location = new System.Drawing.Point(8, 12);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(284, 20);
			this.lblProduct.TabIndex = 0;
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(8, 36);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(284, 20);
			this.lblVersion.TabIndex = 1;
			// 
			// lblCompany
			// 
			this.lblCompany.Location = new System.Drawing.Point(8, 60);
			this.lblCompany.Name = "lblCompany";
			this.lblCompany.Size = new System.Drawing.Size(284, 20);
			this.lblCompany.TabIndex = 2;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(217, 92);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 3;
			this.cmdOK.Text = "OK";
			// 
			// frmAbout
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(300, 125);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblCompany);
			this.Controls.Add(this.cmdOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
