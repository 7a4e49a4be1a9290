/*
 * Abstract dialog for copying the checked books into a destination folder under the books folder;
 * subclasses supply the folder name and its display text. The OK button, labelled Refresh, asks
 * for confirmation with a list of the checked books. On Yes it runs frmRefreshTrainerProgress
 * modally and waits for its worker, and on success sets _Completed and closes. On No it removes
 * the destination folder if that folder is empty and its name is not reserved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

using Calteto.EvviRio.IO;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
	public abstract class frmCopyToBase : frmBackupRestoreBase
	{
		#region Designer generated fields
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
		#region Designed generated methods
		/// <summary>
		/// Parameterless constructor used for designer support.
		/// </summary>
		protected frmCopyToBase()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected frmCopyToBase(BooksFileRecord[] Books, DirectoryInfo BooksFolder, string DataFolderTitle, DirectoryInfo RootDataSpec, string DefaultBooks)
            : base(Books, BooksFolder, DataFolderTitle, RootDataSpec, DefaultBooks)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The label shows the full destination path, and OK starts enabled only if some books
			// are already checked.
			lblSelectedLocation.Text = Path.Combine(BooksFolder.FullName, DestinationFolderName);
			cmdOK.Enabled = (lvBooks.CheckedItems.Count > 0);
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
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
			// 
			// picAction
			// 
			this.picAction.Dock = System.Windows.Forms.DockStyle.None;
			this.picAction.Name = "picAction";
			this.picAction.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// cmdOK
			// 
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Text = "Refresh";
			this.cmdOK.Click += new System.EventHandler(this.OnCopyClick);
			// 
			// lblSelectedLocation
			// 
			this.lblSelectedLocation.Name = "lblSelectedLocation";
			// 
			// lvBooks
			// 
			this.lvBooks.MultiSelect = false;
			this.lvBooks.Name = "lvBooks";
			this.FormToolTip.SetToolTip(this.lvBooks, "Select the books you wish to copy to the trainer folder");
			// 
			// label1
			// 
			this.label1.Name = "label1";
			// 
			// frmCopyToBase
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 273);
			this.Name = "frmCopyToBase";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Subclasses supply the destination folder name under the books folder and the text used
		/// for it in messages.
		/// </summary>
		protected abstract string DestinationFolderName{get;}
		protected abstract string DestinationFolderText{get;}
		#endregion
		#region Implementation
		protected virtual void OnCopyClick(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			frmRefreshTrainerProgress RefreshProgress=null;
			try
			{
				string Message = string.Format(
					ResourcesStrings.GetString("PROMPT_COPY_BOOKS_REFRESH_PART_ONE_TEXT"), DestinationFolderText
				)+Environment.NewLine;

				foreach(ListViewItem Lvi in lvBooks.CheckedItems)
				{
					Message += ((BooksFileRecord)Lvi.Tag).BooksShortTitle + Environment.NewLine;
				}
				Message += ResourcesStrings.GetString("PROMPT_COPY_BOOKS_REFRESH_PART_TWO_TEXT");

				if(MessageBox.Show(
					this,
					Message,
					Action,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question
					) == DialogResult.Yes)
				{
					RefreshProgress = new frmRefreshTrainerProgress(
						new DirectoryInfo(Path.Combine(_BooksFolder.FullName, DestinationFolderName)),
						_BooksSelected,
						_BooksFolder.FullName,
						DestinationFolderText
						);
					try
					{
						// Waits for the progress worker after the dialog closes, so the form is
						// not disposed while the worker is still running.
						DialogResult dr = RefreshProgress.ShowDialog(this);
						RefreshProgress.WaitForWorkerToEnd();
						if(dr == DialogResult.OK)
						{
							// we're done
							string RefreshedBooksList = string.Empty;
							// The completion message lists the books by the text in their title
							// column.
							foreach(ListViewItem Lvi in lvBooks.CheckedItems)
							{
								RefreshedBooksList += Lvi.SubItems[COLUMN_BOOKS_TITLE].Text + Environment.NewLine;
							}
							_Completed = true;
							MessageBox.Show(
								this,
								string.Format(
									ResourcesStrings.GetString("COPY_BOOKS_COMPLETED_TEXT"),
									RefreshedBooksList,
									Path.Combine(_BooksFolder.FullName, DestinationFolderName),
									Action, DestinationFolderText
								),
								Action,
								MessageBoxButtons.OK, MessageBoxIcon.Information
							);
							Close();
						}
					}
					finally
					{
						RefreshProgress.Dispose();
						RefreshProgress = null;
					}
				}
				else
				{
					// tidy up unused refresh folder
					try
					{
						string UnusedFolder = Path.Combine(_BooksFolder.FullName, DestinationFolderName);
						// Only a non-reserved folder with no files is deleted. Directory.Delete is
						// non-recursive and throws if subfolders remain, which is caught and
						// traced below.
						if(!frmSelectedFolders.IsReservedFolderName(DestinationFolderName) && Directory.Exists(UnusedFolder))
						{
							if(Directory.GetFiles(UnusedFolder).Length == 0)
							{
								Directory.Delete(UnusedFolder);
							}
						}
					}
					catch(Exception)
					{
						CaltetoDiag.TraceError(string.Format("Unable to remove empty folder {0} after cancelled {1}.", DestinationFolderName, Action));
					}
				}
			}
			catch(Exception ex)
			{
				// Errors are passed to the top-level handler instead of escaping the click event.
				CaltetoDiag.ProcessTopLevelError(ex);
			}

			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// ItemCheck fires before the check state changes, so the handler reads e.NewValue and
		/// scans for another checked item, skipping the one being changed, rather than reading
		/// CheckedItems.
		/// </summary>
		protected override void OnBooksUpdateItemCheck(object sender, ItemCheckEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				base.OnBooksUpdateItemCheck (sender, e);
				bool bEnabled = false;
				if(e.NewValue == CheckState.Checked)
				{
					bEnabled = true;
				}
				else
				{
					foreach(ListViewItem Lvi in lvBooks.Items)
					{
						if(Lvi.Checked && Lvi != lvBooks.Items[e.Index])
						{
							bEnabled = true;
							break;
						}
					}
				}
				cmdOK.Enabled = bEnabled;
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}

			CaltetoDiag.ProgTraceLeave();
		}
		#endregion
	}
}
