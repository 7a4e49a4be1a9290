/*
 * Lets the user choose books from a list, choose a backup folder that lies outside the root data
 * spec, optionally type a per-book zip comment, and then run the backup through a modal progress
 * dialog. OnBackupClick makes sure _BackupFolder is set, calling SelectBackupLocation if it is
 * not, and asks for confirmation. It then hands the folder, the selected books, the books folder
 * path, the data folder title and the remove-previous flag to frmBooksBackupProgress. One hidden
 * txtComment editor is reused for every row. It is placed over the clicked cell by OnBooksClick,
 * using the last mouse position, and its text is written back by ExchangeComment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Calteto.Diagnostics;
using Calteto.EvviRio.GUI;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Admin
{
	public class frmBooksBackup : frmBackupRestoreBase
	{
		#region Object lifetime

		public frmBooksBackup()
		{
			InitializeComponent();
		}

		public frmBooksBackup(
			BooksFileRecord[] Books,
			DirectoryInfo BooksFolder,
			string DataFolderTitle,
			DirectoryInfo RootDataSpec,
			string DefaultBooks) : base(Books, BooksFolder, DataFolderTitle, RootDataSpec, DefaultBooks)
		{
			InitializeComponent();

			// The window title is the Operation constant, which also titles this form's message
			// boxes.
			this.Text = Operation;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBooksBackup));
			this.txtComment = new System.Windows.Forms.TextBox();
			this.cmdSelectBackupLocation = new System.Windows.Forms.Button();
			this.cmdUnSelectAll = new System.Windows.Forms.Button();
			this.cmdSelectAll = new System.Windows.Forms.Button();
			this.ckRemovePrevious = new System.Windows.Forms.CheckBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cmdSelectBackupLocation);
			this.panel1.Name = "panel1";
			this.panel1.TabIndex = 4;
			this.panel1.Controls.SetChildIndex(this.lblSelectedLocation, 0);
			this.panel1.Controls.SetChildIndex(this.picAction, 0);
			this.panel1.Controls.SetChildIndex(this.lblActionDescription, 0);
			this.panel1.Controls.SetChildIndex(this.lblDataFolderTitle, 0);
			this.panel1.Controls.SetChildIndex(this.label1, 0);
			this.panel1.Controls.SetChildIndex(this.cmdSelectBackupLocation, 0);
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
			this.lblActionDescription.Text = "Backup Process For :-";
			// 
			// picAction
			// 
			this.picAction.Image = ((System.Drawing.Image)(resources.GetObject("picAction.Image")));
			this.picAction.Name = "picAction";
			// 
			// cmdOK
			// 
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Text = "Backup";
			this.cmdOK.Click += new System.EventHandler(this.OnBackupClick);
			// 
			// lblSelectedLocation
			// 
			this.lblSelectedLocation.Name = "lblSelectedLocation";
			// 
			// lvBooks
			// 
			this.lvBooks.MultiSelect = false;
			this.lvBooks.Name = "lvBooks";
			this.FormToolTip.SetToolTip(this.lvBooks, "Click on the \'Comment\' column field to add a comment to the zip");
			this.lvBooks.Click += new System.EventHandler(this.OnBooksClick);
			this.lvBooks.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnBooksMouseMove);
			// 
			// chTitle
			// 
			this.chTitle.Width = 209;
			// 
			// label1
			// 
			this.label1.Name = "label1";
			// 
			// txtComment
			// 
			this.txtComment.Enabled = false;
			this.txtComment.Location = new System.Drawing.Point(144, 240);
			this.txtComment.MaxLength = 30;
			this.txtComment.Name = "txtComment";
			this.txtComment.Size = new System.Drawing.Size(184, 20);
			this.txtComment.TabIndex = 0;
			this.txtComment.Text = "";
			this.txtComment.Visible = false;
			this.txtComment.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnCommentKeyDown);
			this.txtComment.Leave += new System.EventHandler(this.OnCommentLeave);
			// 
			// cmdSelectBackupLocation
			// 
			this.cmdSelectBackupLocation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmdSelectBackupLocation.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectBackupLocation.Image")));
			this.cmdSelectBackupLocation.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cmdSelectBackupLocation.Location = new System.Drawing.Point(504, 40);
			this.cmdSelectBackupLocation.Name = "cmdSelectBackupLocation";
			this.cmdSelectBackupLocation.Size = new System.Drawing.Size(24, 24);
			this.cmdSelectBackupLocation.TabIndex = 6;
			this.FormToolTip.SetToolTip(this.cmdSelectBackupLocation, "Select the location to save the backups to (Ctrl+O)");
			this.cmdSelectBackupLocation.Click += new System.EventHandler(this.OnSelectBackupLocation);
			// 
			// cmdUnSelectAll
			// 
			this.cmdUnSelectAll.BackColor = System.Drawing.Color.Transparent;
			this.cmdUnSelectAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmdUnSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdUnSelectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cmdUnSelectAll.ImageIndex = 0;
			this.cmdUnSelectAll.Location = new System.Drawing.Point(360, 256);
			this.cmdUnSelectAll.Name = "cmdUnSelectAll";
			this.cmdUnSelectAll.Size = new System.Drawing.Size(72, 16);
			this.cmdUnSelectAll.TabIndex = 6;
			this.cmdUnSelectAll.TabStop = false;
			this.cmdUnSelectAll.Text = "Unselect All";
			this.cmdUnSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cmdUnSelectAll.Click += new System.EventHandler(this.OnUnSelectAllClick);
			// 
			// cmdSelectAll
			// 
			this.cmdSelectAll.BackColor = System.Drawing.Color.Transparent;
			this.cmdSelectAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmdSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cmdSelectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.cmdSelectAll.ImageIndex = 1;
			this.cmdSelectAll.Location = new System.Drawing.Point(360, 240);
			this.cmdSelectAll.Name = "cmdSelectAll";
			this.cmdSelectAll.Size = new System.Drawing.Size(72, 16);
			this.cmdSelectAll.TabIndex = 5;
			this.cmdSelectAll.TabStop = false;
			this.cmdSelectAll.Text = "Select All";
			this.cmdSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cmdSelectAll.Click += new System.EventHandler(this.OnSelectAllClick);
			// 
			// ckRemovePrevious
			// 
			this.ckRemovePrevious.Checked = true;
			this.ckRemovePrevious.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckRemovePrevious.Location = new System.Drawing.Point(80, 248);
			this.ckRemovePrevious.Name = "ckRemovePrevious";
			this.ckRemovePrevious.Size = new System.Drawing.Size(160, 24);
			this.ckRemovePrevious.TabIndex = 7;
			this.ckRemovePrevious.Text = "Remove previous backups for selected books";
			// 
			// frmBooksBackup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 273);
			this.Controls.Add(this.ckRemovePrevious);
			this.Controls.Add(this.cmdUnSelectAll);
			this.Controls.Add(this.cmdSelectAll);
			this.Controls.Add(this.txtComment);
			this.KeyPreview = true;
			this.Name = "frmBooksBackup";
			this.FormToolTip.SetToolTip(this, "Select or change the location where you wish to backup to (Ctrl+O)");
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyDown);
			this.Load += new System.EventHandler(this.frmBooksBackup_Load);
			this.Controls.SetChildIndex(this.txtComment, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.cmdOK, 0);
			this.Controls.SetChildIndex(this.cmdCancel, 0);
			this.Controls.SetChildIndex(this.lvBooks, 0);
			this.Controls.SetChildIndex(this.cmdSelectAll, 0);
			this.Controls.SetChildIndex(this.cmdUnSelectAll, 0);
			this.Controls.SetChildIndex(this.ckRemovePrevious, 0);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Constants and Properties
		public const string Operation = "Books Backup";

		protected override string OperationText
		{
			get { return "Backed up"; }
		}
		#endregion
		
		#region GUI Events

		/// <summary>
		/// If no folder has been chosen yet, the folder prompt is shown first. Cancelling it, or
		/// answering No to the confirmation, leaves the form open with nothing done.
		/// </summary>
		protected void OnBackupClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			frmBooksBackupProgress progress = null;

			try
			{
				DialogResult Result = DialogResult.OK;

				if( _BackupFolder == null )
				{
					Result = SelectBackupLocation();
				}

				if( Result == DialogResult.OK )
				{
					// With more than one checked item the wording is generic; otherwise it names
					// the package and title of the first checked item.
					string booksToBackup = string.Empty;

					// Multiple books
					if( lvBooks.CheckedItems.Count > 1 )
					{
						booksToBackup = "selected Books";
					}
					// Single book but we need the entity it belongs to
					else
					{
						booksToBackup = 
							string.Format("the Books under the package {0} for {1}",
										  ((BooksFileRecord)lvBooks.CheckedItems[0].Tag).PackageTitle,
											lvBooks.CheckedItems[0].SubItems[COLUMN_BOOKS_TITLE].Text);
					}
				
				
					if (MessageBox.Show(this,
						string.Format(ResourcesStrings.GetString("BACKUP_CONFIRM_TEXT"),
							booksToBackup), Operation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						progress = new frmBooksBackupProgress(_BackupFolder,
							_BooksSelected,
							_BooksFolder.FullName,
							lblDataFolderTitle.Text,
							ckRemovePrevious.Checked);

						CaltetoDiag.TraceInfo(
							string.Format("Backup selected for books {0} in {1}. Backup to {2}", 
								booksToBackup.Replace(Environment.NewLine, ";"),
								_BooksFolder.FullName,
								_BackupFolder.FullName));

						progress.Owner = this;

						// ShowDialog blocks until the progress form closes. WaitForWorkerToEnd is
						// then called so that its worker is awaited before the outcome is reported
						// and the form is disposed in finally.
						DialogResult BackupResult = progress.ShowDialog(this);
						
						this.Refresh();
						progress.WaitForWorkerToEnd();

						if (BackupResult == DialogResult.OK)
						{
							string Message = ResourcesStrings.GetString("BACKUP_COMPLETED_TEXT");

							CaltetoDiag.TraceInfo(Message);
							MessageBox.Show(this, Message, Operation, MessageBoxButtons.OK,
								MessageBoxIcon.Information);
						}

						// This runs whatever BackupResult is. Setting DialogResult closes this
						// form and passes the progress dialog's result on to the caller.
						_Completed = true;
						this.DialogResult = BackupResult;
					}
				}			
			}
			catch( Exception exception )
			{
				// Errors are reported here and the form stays open.
				CaltetoDiag.ProcessTopLevelError( exception );
			}
			finally
			{
				if( progress != null )
				{
					progress.Dispose();
					progress = null;
				}
			}

			CaltetoDiag.ProgTraceLeave();
		}

		private void OnSelectBackupLocation(object sender, System.EventArgs e)
		{
			SelectBackupLocation();
		}

		/// <summary>
		/// Returns OK only when a folder was chosen and accepted, and only then are _BackupFolder,
		/// the label and TheApp.LastBackupPathSelected updated. A rejected folder throws into this
		/// method's own catch, so the result stays Cancel.
		/// </summary>
		private DialogResult SelectBackupLocation()
		{
			CaltetoDiag.ProgTraceEnter();

			FolderBrowserDialog dlg = null;
			DialogResult result = DialogResult.Cancel;
			
			try
			{
				dlg = new FolderBrowserDialog();

				dlg.ShowNewFolderButton = true;
				dlg.Description = "Browse for destination for the backup";
				dlg.SelectedPath = TheApp.LastBackupPathSelected;

				if( dlg.ShowDialog() == DialogResult.OK )
				{
					// Both paths end in one separator before a case-insensitive prefix test. With
					// a root of C:\Data\, the prefix is C:\Data\. C:\Data and C:\Data\Sub are
					// rejected, but C:\DataX is accepted.
					if( (dlg.SelectedPath + Path.DirectorySeparatorChar).StartsWith(_RootDataSpec.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) )
					{
						throw new CaltetoBackupLocationIsDataSpecException(dlg.SelectedPath);
					}

					_BackupFolder = new DirectoryInfo(dlg.SelectedPath);

					this.lblSelectedLocation.Text = _BackupFolder.FullName;
					// Remembered so that the next browse starts in this folder.
					TheApp.LastBackupPathSelected = dlg.SelectedPath;

					result = DialogResult.OK;
				}
			}
			catch( Exception exception )
			{
				CaltetoDiag.ProcessTopLevelError(exception);
			}
			finally
			{
				if( dlg != null )
				{
					dlg.Dispose();
					dlg = null;
				}
			}

			CaltetoDiag.ProgTraceLeave();

			return result;
		}
		#endregion
		
		#region Base Class Overrides

		#region Action
		protected override string Action
		{ get { return "Backup"; } }
		#endregion

		#region OnBooksUpdateItemCheck
		/// <summary>
		/// The OK button is enabled while at least one item will be checked. The item being changed
		/// is judged by e.NewValue and skipped in the scan, because its Checked property may still
		/// hold the old value.
		/// </summary>
		protected override void OnBooksUpdateItemCheck(object sender, ItemCheckEventArgs e)
		{
			base.OnBooksUpdateItemCheck (sender, e);

			// Check if any item has now been checked.
			bool HasChecked = false;

			if( e.NewValue == CheckState.Checked )
			{
				HasChecked = true;
			}
			else
			{
				foreach( ListViewItem item in this.lvBooks.Items )
				{
					if( (item.Checked == true) && (item != this.lvBooks.Items[e.Index]) )
					{
						HasChecked = true;
						break;
					}
				}	
			}

			this.cmdOK.Enabled = HasChecked;
		}
		#endregion

		#region Books Update

		/// <summary>
		/// Click carries no coordinates, so the latest position is kept for the hit test in
		/// OnBooksClick.
		/// </summary>
		private void OnBooksMouseMove(object sender, MouseEventArgs e)
		{
			BooksX = e.X;
			BooksY = e.Y;
		}

		private void OnBooksClick(object sender, System.EventArgs e)
		{
			int ItemNo, SubItemNo;

			// Mono 6.8 has no native list view to answer Helpers.HitTest's message: ask the list itself.
			ListViewHitTestInfo Hit = this.lvBooks.HitTest( BooksX, BooksY );
			ItemNo = Hit.Item == null ? -1 : Hit.Item.Index;
			SubItemNo = Hit.Item == null ? -1 : Hit.Item.SubItems.IndexOf( Hit.SubItem );
			
			// The editor opens only for the comment column, and only on checked rows.
			if( SubItemNo == COLUMN_ZIP_COMMENT )
			{
				ListViewItem item = lvBooks.Items[ItemNo];

				if( item.Checked == true )
				{
					this.txtComment.Text = item.SubItems[SubItemNo].Text;

					Rectangle rect = item.GetBounds(ItemBoundsPortion.ItemOnly);
					
					// The rectangle is moved past the suffix, package and title columns so that it
					// covers the comment cell. For widths 50, 100 and 209, X grows by 359 and
					// Width shrinks by 359.
					rect.Width -= lvBooks.Columns[COLUMN_BOOKS_SUFFIX].Width + lvBooks.Columns[COLUMN_PACKAGE].Width + lvBooks.Columns[COLUMN_BOOKS_TITLE].Width;
					rect.X += lvBooks.Columns[COLUMN_BOOKS_SUFFIX].Width + lvBooks.Columns[COLUMN_PACKAGE].Width + lvBooks.Columns[COLUMN_BOOKS_TITLE].Width;

					// Item bounds are relative to the list. txtComment is a child of the form, so
					// they are shifted by the list's location.
					rect.Offset(lvBooks.Location);
					this.txtComment.SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
					this.txtComment.Enabled = true;
					this.txtComment.Visible = true;
					this.txtComment.Focus();
					this.txtComment.BringToFront();
				}
			}
		}

		private void frmBooksBackup_Load(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				// The editor stays on the form: Mono 6.8 stacks a list view's own item area above
				// any control put into the list, which would hide it.
			}
			catch( Exception exception )
			{
				CaltetoDiag.ProcessTopLevelError(exception);

				// On failure the form closes with a No result.
				this.DialogResult = DialogResult.No;
				this.Close();
			}

			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// The text is written both to the focused row's comment cell and to its BooksFileRecord,
		/// then the editor is hidden and cleared. This relies on FocusedItem still being the row
		/// that was being edited.
		/// </summary>
		private void ExchangeComment()
		{
			lvBooks.FocusedItem.SubItems[COLUMN_ZIP_COMMENT].Text = this.txtComment.Text;
			((BooksFileRecord)lvBooks.FocusedItem.Tag).Comment = this.txtComment.Text;

			this.txtComment.Enabled = false;
			this.txtComment.Visible = false;
			this.txtComment.Text = string.Empty;
		}

		private void OnCommentLeave(object sender, EventArgs e)
		{
			ExchangeComment();
		}

		/// <summary>
		/// Up and Down move one row, clamped at the first and last row. Enter stays on the current
		/// row. Right returns at once, and other keys do nothing. Hiding the editor and focusing
		/// the list makes the editor lose focus, so OnCommentLeave commits the text.
		/// </summary>
		private void OnCommentKeyDown(object sender, KeyEventArgs e)
		{
			if( lvBooks.Items.Count > NO_BOOKS && lvBooks.FocusedItem != null )
			{
				bool move = false;
				int index = lvBooks.FocusedItem.Index;
			
				switch(e.KeyCode)
				{
					case Keys.Up:
						move = true;
						if( index > 0 )
						{
							index--;
						}
						break;
					case Keys.Down:
						move = true;
						if( index < lvBooks.Items.Count - 1 )
						{
							index++;
						}
						break;
					case Keys.Enter:
						move = true;
						break;
					case Keys.Right:
						return;
				}

				// Move focus to necessary index
				if(move)
				{
					this.txtComment.Visible = false;
					lvBooks.Items[index].Selected = true; 
					lvBooks.Select();				
				}
			}
		}

		private void OnFormKeyDown(object sender, KeyEventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			// KeyPreview is true, so Ctrl+O reaches this handler whichever control has focus.
			if( e.Control && e.KeyCode == Keys.O )
			{
				SelectBackupLocation();
			}

			CaltetoDiag.ProgTraceLeave();

		}

		private void OnSelectAllClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				// Selects all
				foreach( ListViewItem item in lvBooks.Items )
				{
					if( !item.Checked )
						item.Checked = true;
				}
			}
			catch( Exception exception )
			{
				CaltetoDiag.ProcessTopLevelError( exception );
			}

			CaltetoDiag.ProgTraceLeave();
		}

		private void OnUnSelectAllClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();

			try
			{
				// Clear the rest of the selected
				foreach(ListViewItem item in lvBooks.CheckedItems)
				{
					item.Checked = false;
				}
			}
			catch( Exception exception )
			{
				CaltetoDiag.ProcessTopLevelError( exception );
			}

			CaltetoDiag.ProgTraceLeave();
		}
		#endregion
		#endregion

		#region Instance Variables
		private TextBox txtComment;
		/// <summary>
		/// Stays null until a folder is accepted; OnBackupClick treats null as a reason to prompt.
		/// </summary>
		private System.IO.DirectoryInfo _BackupFolder = null;

		/// <summary>
		/// Last mouse position over lvBooks, in list coordinates.
		/// </summary>
		private int BooksX = 0;
		private int BooksY = 0;
		private System.Windows.Forms.Button cmdUnSelectAll;
		private System.Windows.Forms.Button cmdSelectAll;
		private System.Windows.Forms.CheckBox ckRemovePrevious;
		protected System.Windows.Forms.Button cmdSelectBackupLocation;
		#endregion
	}
}
