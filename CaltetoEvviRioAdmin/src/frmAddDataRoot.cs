/*
 * Edits a detached MasterDriveSpec row handed in through Row, which must be set before showing the
 * dialog, since OK writes into it. Any change to the network folder, typed or browsed, proposes a
 * title and local folder from that folder's last name, replacing those boxes. OK requires an
 * existing folder and a title usable as a file name, then copies all three values into the row and
 * closes; a failed check warns and leaves the dialog open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Asks for a new data root: the folder that holds it (NetworkHome), its Title
	/// (also the name of its folder of settings under the user's folder) and its local
	/// folder (LocalHome). OK fills the Row it was given; the caller adds that row.
	/// </summary>
	public class frmAddDataRoot : System.Windows.Forms.Form
	{
		private MasterDataSpec.MasterDriveSpecRow _Row = null;

		private System.Windows.Forms.Label lblNetworkHome;
		private System.Windows.Forms.TextBox txtNetworkHome;
		private System.Windows.Forms.Button cmdBrowse;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.TextBox txtTitle;
		private System.Windows.Forms.Label lblLocalHome;
		private System.Windows.Forms.TextBox txtLocalHome;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		public frmAddDataRoot()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The new, detached row: its values are shown when the dialog opens and
		/// replaced by the user's on OK.
		/// </summary>
		public MasterDataSpec.MasterDriveSpecRow Row
		{
			get { return _Row; }
			set
			{
				_Row = value;
				// A fresh row holds DBNull in each column, so each column is checked with IsNull
				// before the string getter. The network folder is filled first because its
				// TextChanged handler rewrites Title and LocalHome; the next two lines then
				// restore the row's own values.
				txtNetworkHome.Text = _Row.IsNull( "NetworkHome" ) ? string.Empty : _Row.NetworkHome;
				txtTitle.Text = _Row.IsNull( "Title" ) ? string.Empty : _Row.Title;
				txtLocalHome.Text = _Row.IsNull( "LocalHome" ) ? string.Empty : _Row.LocalHome;
			}
		}

		private void OnBrowseClick(object sender, System.EventArgs e)
		{
			using( FolderBrowserDialog Browser = new FolderBrowserDialog() )
			{
				Browser.SelectedPath = txtNetworkHome.Text;
				if( Browser.ShowDialog( this ) == DialogResult.OK )
				{
					txtNetworkHome.Text = Browser.SelectedPath;
				}
			}
		}

		private void OnNetworkHomeChanged(object sender, System.EventArgs e)
		{
			// Trimming a trailing separator lets GetFileName return the last folder. For example,
			// D:\Shares\Accounts\ gives Accounts, so the title becomes Accounts and the local
			// folder becomes Accounts under the DOS settings folder; an empty name clears the
			// local folder.
			string FolderName = Path.GetFileName( txtNetworkHome.Text.TrimEnd( Path.DirectorySeparatorChar ) );
			txtTitle.Text = FolderName;
			txtLocalHome.Text = FolderName.Length == 0 ? string.Empty : Path.Combine( TheApp.UserAppRootFolderForDOS, FolderName );
		}

		private void OnOKClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string NetworkHome = txtNetworkHome.Text.Trim().TrimEnd( Path.DirectorySeparatorChar );
				string Title = txtTitle.Text.Trim();
				if( !Directory.Exists( NetworkHome ) )
				{
					MessageBox.Show( this, string.Format( "The folder {0} does not exist.", NetworkHome ),
						Text, MessageBoxButtons.OK, MessageBoxIcon.Warning );
				}
				else if( Title.Length == 0 || Title.IndexOfAny( Path.GetInvalidFileNameChars() ) != -1 )
				{
					MessageBox.Show( this, string.Format( "{0} cannot be used as a title: it names a folder of your settings.", Title ),
						Text, MessageBoxButtons.OK, MessageBoxIcon.Warning );
				}
				else
				{
					_Row.NetworkHome = new DirectoryInfo( NetworkHome ).FullName;
					_Row.Title = Title;
					_Row.LocalHome = txtLocalHome.Text.Trim();
					DialogResult = DialogResult.OK;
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
			this.lblNetworkHome = new System.Windows.Forms.Label();
			this.txtNetworkHome = new System.Windows.Forms.TextBox();
			this.cmdBrowse = new System.Windows.Forms.Button();
			this.lblTitle = new System.Windows.Forms.Label();
			this.txtTitle = new System.Windows.Forms.TextBox();
			this.lblLocalHome = new System.Windows.Forms.Label();
			this.txtLocalHome = new System.Windows.Forms.TextBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblNetworkHome
			// 
			this.lblNetworkHome.Location = new System.Drawing.Point(8, 12);
			this.lblNetworkHome.Name = "lblNetworkHome";
			this.lblNetworkHome.Size = new System.Drawing.Size(88, 20);
			this.lblNetworkHome.TabIndex = 0;
			this.lblNetworkHome.Text = "Data &Root";
			// 
			// txtNetworkHome
			// 
			this.txtNetworkHome.Location = new System.Drawing.Point(100, 10);
			this.txtNetworkHome.Name = "txtNetworkHome";
			this.txtNetworkHome.Size = new System.Drawing.Size(276, 20);
			this.txtNetworkHome.TabIndex = 1;
			this.txtNetworkHome.TextChanged += new System.EventHandler(this.OnNetworkHomeChanged);
			// 
			// cmdBrowse
			// 
			this.cmdBrowse.Location = new System.Drawing.Point(382, 9);
			this.cmdBrowse.Name = "cmdBrowse";
			this.cmdBrowse.Size = new System.Drawing.Size(30, 22);
			this.cmdBrowse.TabIndex = 2;
			this.cmdBrowse.Text = "...";
			this.cmdBrowse.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// lblTitle
			// 
			this.lblTitle.Location = new System.Drawing.Point(8, 40);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(88, 20);
			this.lblTitle.TabIndex = 3;
			this.lblTitle.Text = "&Title";
			// 
			// txtTitle
			// 
			this.txtTitle.Location = new System.Drawing.Point(100, 38);
			this.txtTitle.Name = "txtTitle";
			this.txtTitle.Size = new System.Drawing.Size(312, 20);
			this.txtTitle.TabIndex = 4;
			// 
			// lblLocalHome
			// 
			this.lblLocalHome.Location = new System.Drawing.Point(8, 68);
			this.lblLocalHome.Name = "lblLocalHome";
			this.lblLocalHome.Size = new System.Drawing.Size(88, 20);
			this.lblLocalHome.TabIndex = 5;
			this.lblLocalHome.Text = "&Local Folder";
			// 
			// txtLocalHome
			// 
			this.txtLocalHome.Location = new System.Drawing.Point(100, 66);
			this.txtLocalHome.Name = "txtLocalHome";
			this.txtLocalHome.Size = new System.Drawing.Size(312, 20);
			this.txtLocalHome.TabIndex = 6;
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(256, 100);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 7;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(337, 100);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 8;
			this.cmdCancel.Text = "Cancel";
			// 
			// frmAddDataRoot
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(420, 133);
			this.Controls.Add(this.lblNetworkHome);
			this.Controls.Add(this.txtNetworkHome);
			this.Controls.Add(this.cmdBrowse);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.txtTitle);
			this.Controls.Add(this.lblLocalHome);
			this.Controls.Add(this.txtLocalHome);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAddDataRoot";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add a Data Root";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
