/*
 * Specialises the frmCopyToBase dialog to copy books into a last-year folder. On Copy, it asks for
 * a destination through frmNewRestoreFolder and refuses the trainer folder name. It then stores
 * the chosen full path as the destination name and hands off to the base copy. The book list is
 * kept to one checked item, and that item's state enables or disables the Copy button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Calteto.Diagnostics;
using Calteto.EvviRio.GUI;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Copies a set of books from the books folder into a last year folder
	/// selected by the user.
	/// </summary>
	public class frmCopyToLast : frmCopyToBase
	{
		/// <summary>
		/// Extension passed to the folder picker when it offers or creates last-year folders.
		/// </summary>
		public const string LAST_YEAR_FOLDER_EXTENTION = ".lst";
		public static readonly string Operation = "Copy to Last";
		/// <summary>
		/// Placeholder until OnCopyClick stores the chosen folder's full path, which the base copy
		/// reads through DestinationFolderName.
		/// </summary>
		private string _LastYearFolder = "(LastYear)";
		private DirectoryInfo _DestinationFolder = null;
		private System.ComponentModel.Container components = null;
		private bool inProc = false;

		public frmCopyToLast(DirectoryInfo DestinationFolder,BooksFileRecord[] Books, DirectoryInfo BooksFolder, string DataFolderTitle, DirectoryInfo RootDataSpec, string DefaultBooks) : base(Books, BooksFolder, DataFolderTitle, RootDataSpec, DefaultBooks)
		{
			//
			// Required for Windows Form Designer support
			//

			_DestinationFolder = DestinationFolder;
			InitializeComponent();
			this.Text = Operation;
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmCopyToLast));

			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Name = "panel1";
			// 
			// lblDataFolderTitle
			// 
			this.lblDataFolderTitle.Name = "lblDataFolderTitle";
			// 
			// cmdCancel
			// 
			this.cmdCancel.Name = "cmdCancel";
			// 
			// lblActionDescription
			// 
			this.lblActionDescription.Name = "lblActionDescription";
			this.lblActionDescription.Text = "Copy to Last for :-";
			// 
			// picAction
			// 
			this.picAction.Image = ((System.Drawing.Image)(resources.GetObject("picAction.Image")));
			this.picAction.Name = "picAction";
			this.picAction.Size = new System.Drawing.Size(51, 49);
			// 
			// cmdOK
			// 
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Text = "Copy";
			// 
			// lblSelectedLocation
			// 
			this.lblSelectedLocation.Name = "lblSelectedLocation";
			// 
			// lvBooks
			// 
			this.lvBooks.Name = "lvBooks";
			this.FormToolTip.SetToolTip(this.lvBooks, "Select the books you wish to copy to the tainer folder");
			lvBooks.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(OnBooksChecked);
			// 
			// label1
			// 
			this.label1.Name = "label1";
			// 
			// IL
			// 
			this.IL.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IL.ImageStream")));
			// 
			// frmCopyToLast
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 273);
			this.Name = "frmCopyToLast";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}


		#region Helper Functions.
	
		protected override string DestinationFolderName		{ get { return _LastYearFolder; } }
		
		protected override string DestinationFolderText		{ get { return "Last Year Folder"; } }

		protected override string Action						{ get { return "Copy to Last"; } }

		protected override string OperationText				{ get { return "Copy to Last"; } }

		#endregion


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
	
		/// <summary>
		/// This function performs the actual copy after finding a target
		/// folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnCopyClick(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			frmNewRestoreFolder frmNewLast = null;
			
			try
			{
				frmNewLast = new frmNewRestoreFolder(_DestinationFolder, true, LAST_YEAR_FOLDER_EXTENTION);
				// The picker reopens after a trainer-folder warning, so the loop ends only on a
				// non-OK result or a valid choice.
				while(frmNewLast.ShowDialog(this) == DialogResult.OK)
				{
					// Case-insensitive compare, so any casing of the trainer folder name is
					// rejected.
					if( string.Compare(frmNewLast.SelectedFolder.Name,frmRefreshTrainer.TRAINER_FOLDER_NAME, true) != 0)
					{
						// Must be set before base.OnCopyClick, which reads the destination through
						// DestinationFolderName.
						_LastYearFolder = frmNewLast.SelectedFolder.FullName;
						base.OnCopyClick(sender, e);
						break;
					}
					else
					{
						MessageBox.Show(this, string.Format(ResourcesStrings.GetString("COPY_TO_LAST_TRAINER_FOLDER_SELECTED_TEXT"), frmRefreshTrainer.TRAINER_FOLDER_NAME), ResourcesStrings.GetString("INVALID_FOLDER_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
				
			}
			catch(Exception theException)
			{
				CaltetoDiag.ProcessTopLevelError(theException);
			}
			finally
			{
				if(frmNewLast != null)
				{
					frmNewLast.Dispose();
					frmNewLast = null;
				}
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnBooksChecked(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// Unchecking the other items raises ItemCheck again, and this flag stops those nested
			// calls from running the loop.
			if(!inProc)
			{

				inProc = true;

				foreach(System.Windows.Forms.ListViewItem LVI in lvBooks.CheckedItems)
				{
					if(lvBooks.Items[e.Index] != LVI )
					{
						LVI.Selected = false;
						LVI.Checked = false;
					}
				}

				lvBooks.Items[e.Index].Selected = (e.NewValue == CheckState.Checked)?(true):(false);
				// e.NewValue is the pending state, because Checked has not changed yet when
				// ItemCheck fires; unchecking the only checked book disables Copy.
				cmdOK.Enabled = (e.NewValue == CheckState.Checked)?(true):(false);
				inProc = false;

			}
		}
	}	
}
