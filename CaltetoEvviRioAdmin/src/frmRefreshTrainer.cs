/*
 * Dialog for picking books and copying them into a trainer folder under the books folder. It gives
 * the base copy form its destination name and labels and asks the user to confirm the checked
 * books. It then runs frmRefreshTrainerProgress modally, waits for that form's worker and, on OK,
 * marks itself completed, reports and closes. The OK button stays enabled only while at least one
 * book is checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Admin
{
	public class frmRefreshTrainer : frmCopyToBase
	{
		public static readonly string Operation = "Refresh Trainer";
		/// <summary>
		/// Despite the extension, this names a folder: it is combined with the books folder path to
		/// form the destination directory.
		/// </summary>
		public const string TRAINER_FOLDER_NAME = "trainer.trn";
		public const string TRAINER_FOLDER_EXTENTION = ".trn";

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		private frmRefreshTrainer() : base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public frmRefreshTrainer(BooksFileRecord[] Books, DirectoryInfo BooksFolder, string DataFolderTitle, DirectoryInfo RootDataSpec, string DefaultBooks):base(Books, BooksFolder, DataFolderTitle, RootDataSpec, DefaultBooks)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		protected override string DestinationFolderText
		{
			get
			{
				return "Trainer Files Folder";
			}
		}

		protected override string DestinationFolderName
		{
			get
			{
				return TRAINER_FOLDER_NAME;			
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmRefreshTrainer));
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
			this.lblActionDescription.Text = "Refresh Trainer for :-";
			// 
			// picAction
			// 
			this.picAction.Image = ((System.Drawing.Image)(resources.GetObject("picAction.Image")));
			this.picAction.Name = "picAction";
			this.picAction.Size = new System.Drawing.Size(35, 35);
			// 
			// cmdOK
			// 
			this.cmdOK.Name = "cmdOK";
			// 
			// lblSelectedLocation
			// 
			this.lblSelectedLocation.Name = "lblSelectedLocation";
			// 
			// lvBooks
			// 
			this.lvBooks.Name = "lvBooks";
			this.FormToolTip.SetToolTip(this.lvBooks, "Select the books you wish to copy to the tainer folder");
			// 
			// label1
			// 
			this.label1.Name = "label1";
			// 
			// frmRefreshTrainer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 273);
			this.Name = "frmRefreshTrainer";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnCopyClick(object sender, EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			frmRefreshTrainerProgress frmP=null;
			try
			{
				string sMsg = ResourcesStrings.GetString("PROMPT_REFRESH_TRAINER_PART_ONE_TEXT") + Environment.NewLine;
				foreach (ListViewItem li in this.lvBooks.CheckedItems)
				{
					sMsg += ((BooksFileRecord)li.Tag).BooksShortTitle + Environment.NewLine;
				}
				sMsg += ResourcesStrings.GetString("PROMPT_REFRESH_TRAINER_PART_TWO_TEXT");
				
				if (MessageBox.Show(this, sMsg, Operation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// The progress form gets the destination folder and the base form's
					// _BooksSelected table, so the books that get copied are those in that table,
					// not the list items read for the prompt.
					frmP = new frmRefreshTrainerProgress(new DirectoryInfo(Path.Combine(_BooksFolder.FullName, this.DestinationFolderName)), this._BooksSelected, _BooksFolder.FullName, "Trainer Files");
					try
					{
						DialogResult dr = frmP.ShowDialog(this);
						// The dialog can close while the worker thread is still running, so this
						// wait must come before frmP.Dispose, which releases the lock records the
						// worker wrote.
						frmP.WaitForWorkerToEnd();

						// Only OK, which the worker sets after every file is copied, counts as
						// success; otherwise this form stays open.
						if (dr == DialogResult.OK)
						{
							string sBooksCopied = string.Empty;
							foreach (ListViewItem li in this.lvBooks.CheckedItems)
							{
								sBooksCopied += li.SubItems[COLUMN_BOOKS_TITLE].Text + Environment.NewLine;
							}

							this._Completed = true;
							MessageBox.Show(this, string.Format(ResourcesStrings.GetString("RESTORE_TRAINER_COMPLETED_TEXT"), sBooksCopied, Path.Combine(_BooksFolder.FullName, this.DestinationFolderName)), Operation, MessageBoxButtons.OK, MessageBoxIcon.Information);
							base.Close();
						}
					}
					finally
					{
						// Disposing the progress form clears and writes back the book locks it
						// took in the destination folder.
						frmP.Dispose();
						frmP = null;
					}
					
				}
			}
			catch (Exception excp)
			{
				CaltetoDiag.ProcessTopLevelError (excp);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// ItemCheck fires before the item's state changes, so the changing item's new state comes
		/// from e.NewValue and that item is skipped in the loop. For example, if one book is
		/// checked and is being unchecked, the loop finds no other checked item and OK is disabled.
		/// </summary>
		protected override void OnBooksUpdateItemCheck(object sender, ItemCheckEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				base.OnBooksUpdateItemCheck(sender, e);
				bool bEnabled = false;
				if (e.NewValue == CheckState.Checked)
				{
					bEnabled = true;
				}
				else 
				{
					foreach (ListViewItem li in this.lvBooks.Items)
					{
						if (li.Checked && li != this.lvBooks.Items[e.Index])
						{
							bEnabled = true;
							break;
						}
					}

				}
				this.cmdOK.Enabled = bEnabled;
			}
			catch (Exception excp)
			{
				CaltetoDiag.ProcessTopLevelError (excp);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		protected override string Action
		{
			get
			{
				return "Refresh Trainer";
			}
		}

		protected override string OperationText
		{
			get
			{
				return "Copied to Trainer";
			}
		}
 
	}
}
