/*
 * Lets the user pick one update zip from a folder and add its new books to a portfolio. The
 * constructor scans the folder at once: each SM*.zip that holds smupdate.smt becomes a row in the
 * upper list. That row's Tag is an ArrayList of book rows, built from the update records and
 * checked against the portfolio's manbooks.smt. Choosing a row moves those book rows into the
 * lower list and enables OK when at least one is not struck out. OK splits them into books to add
 * and books already taken, asks for confirmation, then hands the additions and the zip path to
 * frmAddNewBooksProgress, and closes with OK once that dialog ends with OK.
 */
namespace Calteto.EvviRio.Admin
{
	using System;
	using System.ComponentModel;
	using System.Collections;
	using System.Drawing;
	using System.Text;
	using System.IO;
	using System.Windows.Forms;
	using Calteto.Diagnostics;
	using Calteto.EvviRio.IO;
	using ICSharpCode.SharpZipLib.Zip;

	/// <summary>
	/// Add NEw Books dialogue
	/// </summary>
	public class frmAddNewBooks : System.Windows.Forms.Form
	{
		private readonly DirectoryInfo _SelectedFolder = null;
		private readonly DirectoryInfo _DataFolder = null;
		private readonly string _PortfolioTitle = null;
		private System.Windows.Forms.ColumnHeader chFileName;
		private System.Windows.Forms.ColumnHeader chDateTime;
		private System.Windows.Forms.ColumnHeader chComment;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Label lblSelectedFolder;
		private System.Windows.Forms.ListView lvUpdates;
		private System.Windows.Forms.ColumnHeader chSuffix;
		private System.Windows.Forms.ColumnHeader chPackagePrefix;
		private System.Windows.Forms.ColumnHeader chShortTitle;
		private System.Windows.Forms.ColumnHeader chPackageTitle;
		private System.Windows.Forms.ListView lvBooks;
		private System.Windows.Forms.Label lblPortfolio;
		private System.Windows.Forms.Label lblTotal;
		private System.IO.FileInfo[] _AllZipFiles = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// CollectZipFiles runs here, before the form is shown, so the update list is already
		/// filled when OnFormLoad runs; an I/O or zip error raised there escapes the constructor.
		/// </summary>
		public frmAddNewBooks(string SelectedFolder, string DataFolder, string PortfolioTitle)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				_SelectedFolder = new DirectoryInfo(SelectedFolder);
				_DataFolder = new DirectoryInfo(DataFolder);
				_PortfolioTitle = PortfolioTitle;
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				CollectZipFiles();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				_AllZipFiles = null;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmAddNewBooks));
			this.lvUpdates = new System.Windows.Forms.ListView();
			this.chFileName = new System.Windows.Forms.ColumnHeader();
			this.chDateTime = new System.Windows.Forms.ColumnHeader();
			this.chComment = new System.Windows.Forms.ColumnHeader();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.lblSelectedFolder = new System.Windows.Forms.Label();
			this.lvBooks = new System.Windows.Forms.ListView();
			this.chSuffix = new System.Windows.Forms.ColumnHeader();
			this.chPackagePrefix = new System.Windows.Forms.ColumnHeader();
			this.chShortTitle = new System.Windows.Forms.ColumnHeader();
			this.chPackageTitle = new System.Windows.Forms.ColumnHeader();
			this.lblPortfolio = new System.Windows.Forms.Label();
			this.lblTotal = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lvUpdates
			// 
			this.lvUpdates.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.chFileName,
																						this.chDateTime,
																						this.chComment});
			this.lvUpdates.Dock = System.Windows.Forms.DockStyle.Top;
			this.lvUpdates.FullRowSelect = true;
			this.lvUpdates.GridLines = true;
			this.lvUpdates.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvUpdates.HideSelection = false;
			this.lvUpdates.Location = new System.Drawing.Point(0, 32);
			this.lvUpdates.MultiSelect = false;
			this.lvUpdates.Name = "lvUpdates";
			this.lvUpdates.Size = new System.Drawing.Size(616, 184);
			this.lvUpdates.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvUpdates.TabIndex = 2;
			this.lvUpdates.View = System.Windows.Forms.View.Details;
			this.lvUpdates.SelectedIndexChanged += new System.EventHandler(this.OnUpdatesSelectedIndexChanged);
			// 
			// chFileName
			// 
			this.chFileName.Text = "Name";
			this.chFileName.Width = 127;
			// 
			// chDateTime
			// 
			this.chDateTime.Text = "Date";
			this.chDateTime.Width = 159;
			// 
			// chComment
			// 
			this.chComment.Text = "Comment";
			this.chComment.Width = 293;
			// 
			// cmdOK
			// 
			this.cmdOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.cmdOK.Location = new System.Drawing.Point(0, 392);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(56, 24);
			this.cmdOK.TabIndex = 5;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(560, 392);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(56, 24);
			this.cmdCancel.TabIndex = 6;
			this.cmdCancel.Text = "Cancel";
			// 
			// lblSelectedFolder
			// 
			this.lblSelectedFolder.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSelectedFolder.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSelectedFolder.Location = new System.Drawing.Point(0, 16);
			this.lblSelectedFolder.Name = "lblSelectedFolder";
			this.lblSelectedFolder.Size = new System.Drawing.Size(616, 16);
			this.lblSelectedFolder.TabIndex = 1;
			this.lblSelectedFolder.UseMnemonic = false;
			// 
			// lvBooks
			// 
			this.lvBooks.BackColor = System.Drawing.SystemColors.Window;
			this.lvBooks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.chSuffix,
																					  this.chPackagePrefix,
																					  this.chShortTitle,
																					  this.chPackageTitle});
			this.lvBooks.Dock = System.Windows.Forms.DockStyle.Top;
			this.lvBooks.GridLines = true;
			this.lvBooks.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvBooks.Location = new System.Drawing.Point(0, 216);
			this.lvBooks.MultiSelect = false;
			this.lvBooks.Name = "lvBooks";
			this.lvBooks.Size = new System.Drawing.Size(616, 152);
			this.lvBooks.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvBooks.TabIndex = 3;
			this.lvBooks.TabStop = false;
			this.lvBooks.View = System.Windows.Forms.View.Details;
			// 
			// chSuffix
			// 
			this.chSuffix.Text = "Suffix";
			this.chSuffix.Width = 44;
			// 
			// chPackagePrefix
			// 
			this.chPackagePrefix.Text = "Package";
			this.chPackagePrefix.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.chPackagePrefix.Width = 58;
			// 
			// chShortTitle
			// 
			this.chShortTitle.Text = "Short Title";
			this.chShortTitle.Width = 293;
			// 
			// chPackageTitle
			// 
			this.chPackageTitle.Text = "Package Title";
			this.chPackageTitle.Width = 187;
			// 
			// lblPortfolio
			// 
			this.lblPortfolio.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblPortfolio.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPortfolio.Location = new System.Drawing.Point(0, 0);
			this.lblPortfolio.Name = "lblPortfolio";
			this.lblPortfolio.Size = new System.Drawing.Size(616, 16);
			this.lblPortfolio.TabIndex = 0;
			this.lblPortfolio.UseMnemonic = false;
			// 
			// lblTotal
			// 
			this.lblTotal.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblTotal.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTotal.Location = new System.Drawing.Point(0, 368);
			this.lblTotal.Name = "lblTotal";
			this.lblTotal.Size = new System.Drawing.Size(616, 16);
			this.lblTotal.TabIndex = 4;
			this.lblTotal.UseMnemonic = false;
			// 
			// frmAddNewBooks
			// 
			this.AcceptButton = this.cmdOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(616, 417);
			this.Controls.Add(this.lblTotal);
			this.Controls.Add(this.lvBooks);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.lvUpdates);
			this.Controls.Add(this.lblSelectedFolder);
			this.Controls.Add(this.lblPortfolio);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "frmAddNewBooks";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add New Books";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// OK stays off until a selected update shows at least one book that can be added.
				this.cmdOK.Enabled = false;
				this.lblSelectedFolder.Text = @"Update Folder    " + _SelectedFolder.FullName;
				this.lblPortfolio.Text = @"Portfolio        " + _PortfolioTitle;
			}
			catch(Exception)
			{
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void CollectZipFiles()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// A zip without smupdate.smt is opened and closed but gets no row.
				_AllZipFiles = _SelectedFolder.GetFiles("SM*.zip");
				foreach(FileInfo fi in _AllZipFiles)
				{
					ZipFile UpdateZip = new ZipFile(fi.FullName);
					// The portfolio file is opened again for each zip and disposed in the finally
					// below, together with the zip.
					BooksFile Portfolio = new BooksFile(System.IO.Path.Combine(this._DataFolder.FullName, "manbooks.smt"));
					try
					{
						if (UpdateZip.FindEntry("smupdate.smt", true) != -1)
						{
							ListViewItem lvifile = new ListViewItem();
							lvifile.Text = fi.Name;
							lvifile.SubItems.Add(fi.LastWriteTime.ToString("ddd dd MMM yyyy HH:mm"));
							lvifile.SubItems.Add(UpdateZip.ZipFileComment);
							SMUpdate UpdateFile = new SMUpdate(UpdateZip.GetInputStream(UpdateZip.GetEntry("smupdate.smt")));
							try
							{
								ArrayList SMUpdateFileContents = new ArrayList();
								// Records are numbered from 1; the first record whose Suffix is
								// "000" ends the list, so no record after it is shown.
								for (long i = 1; i <= UpdateFile.RecordCount; i++)
								{
									UpdateFile.RecordPosition = i;
									// stop at logo record
									if (UpdateFile.Suffix == "000") {break;}
									ListViewItem lviUpdateContents = new ListViewItem(UpdateFile.Suffix);
									lviUpdateContents.SubItems.Add(UpdateFile.PackagePrefix);
									lviUpdateContents.SubItems.Add(UpdateFile.ShortTitle);
									lviUpdateContents.SubItems.Add(UpdateFile.PackageTitle);
									lviUpdateContents.ForeColor = System.Drawing.Color.DarkGreen;
									// The suffix, converted by Base36.FromBase36, gives the record
									// number of the same book in the portfolio; a number past the
									// portfolio's RecordCount leaves the row green with no Tag.
									long RecordNumber = Base36.FromBase36(UpdateFile.Suffix);
									if (RecordNumber <= Portfolio.RecordCount)
									{
										Portfolio.RecordPosition = RecordNumber;
										// A portfolio record whose Ignore is 'N' counts as taken:
										// the row is struck out and greyed, and OnOKClick treats
										// strikeout as "cannot add".
										if (Portfolio.Ignore == 'N')
										{
											lviUpdateContents.Font = new System.Drawing.Font(lviUpdateContents.Font, FontStyle.Strikeout);
											lviUpdateContents.ForeColor = System.Drawing.SystemColors.GrayText;
										}
										// The existing portfolio record travels in the Tag so
										// OnOKClick can name the book that blocks the addition.
										lviUpdateContents.Tag = new BooksFileRecord(Portfolio.BooksShortTitle, 
												Portfolio.PackagePrefix, Portfolio.Office, Portfolio.Owner,
												Portfolio.Manger, Portfolio.Ignore, Portfolio.RefreshVersion,
                        Portfolio.MenuRefresh, Portfolio.FileName, Portfolio.RecordPosition,
                        UpdateFile.Suffix, string.Empty);
									}

									SMUpdateFileContents.Add(lviUpdateContents);
								}
								lvifile.Tag = SMUpdateFileContents;
							}
							finally
							{
								if (UpdateFile != null) {UpdateFile.Dispose();}
							}
							this.lvUpdates.Items.Add(lvifile);
						}
					}
					finally
					{
						if (Portfolio != null) {Portfolio.Dispose();}
						UpdateZip.Close();
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void OnUpdatesSelectedIndexChanged(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Clearing first detaches the previous update's rows; a ListViewItem can belong to
				// only one ListView, and the same item objects are added again each time their
				// file is selected.
				this.lvBooks.Items.Clear();
				if (this.lvUpdates.SelectedIndices.Count > 0)
				{
					ArrayList Books = (ArrayList)this.lvUpdates.SelectedItems[0].Tag;
					cmdOK.Enabled = false;
					// The first row not struck out enables OK; with three rows where only the
					// second is plain, OK is enabled at the second.
					foreach (ListViewItem lvi in Books)
					{
						if (!cmdOK.Enabled)
						{
							if (!lvi.Font.Strikeout) {cmdOK.Enabled = true;}
						}
						lvBooks.Items.Add(lvi);
					}
				}
				else
				{
					cmdOK.Enabled = false;
				}
				// With no selection, or an update with no book records, this reads "0 Books in "
				// with an empty name.
				this.lblTotal.Text = string.Format(@"{0} Books in {1}", 
					this.lvBooks.Items.Count,
					this.lvBooks.Items.Count > 0 ? this.lvUpdates.SelectedItems[0].Text : string.Empty);
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnOKClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Collect Active and Inactive BooksToAdd
				ArrayList InactiveBooks = new ArrayList();
				// Hashtable to prevent duplicates
				Hashtable BooksToAdd = new Hashtable();
				foreach(ListViewItem lvi in lvBooks.Items)
				{
					if (lvi.Font.Strikeout == true) 
					{
						InactiveBooks.Add(lvi);
					}
					else
					{
						// Keyed by suffix; Hashtable.Add throws on a second row with the same
						// suffix, which lands in the catch below with nothing installed.
						// SubItems[1] is the package prefix and SubItems[2] the short title.
						BooksToAdd.Add(lvi.Text, (new BooksToAdd(lvi.Text, 
								lvi.SubItems[2].Text, lvi.SubItems[1].Text)));
					}
				}
				// Warn about Inactive Books
				if (MessageBox.Show(this, 
					string.Format(@"You are about to install books into the {0} Portfolio. Do you whish to continue?", 
						this._PortfolioTitle), this.Text,
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// Taken books are listed for information only; the install goes on with the
					// rest.
					if (InactiveBooks.Count > 0)
					{
						StringBuilder sb = new StringBuilder(string.Format("There are a number of number which cannot be added as they are alreay in use Portfolio {0} help in path {1}\nThese books will *NOT* be added.\n", _PortfolioTitle, this._DataFolder.FullName));
						foreach(ListViewItem lvi in InactiveBooks)
						{
							// Struck-out rows carry a BooksFileRecord Tag, since CollectZipFiles
							// sets strikeout only where it also sets that Tag.
							if (lvi.Tag is BooksFileRecord)
							{
								BooksFileRecord bfr = (BooksFileRecord)lvi.Tag;
								sb.Append(string.Format("Books {0} on Package {1} cannot be overwritten with New Books for {2} on Package {3}\n", 
									bfr.BooksShortTitle, bfr.PackagePrefix, lvi.SubItems[2].Text,
									lvi.SubItems[1].Text));
							}

						}
						MessageBox.Show(this, string.Format(@"{0}", sb.ToString()), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					// SelectedItems[0] exists because OK is enabled only while an update is
					// selected; the path joins the update folder with that zip's name.
					using (frmAddNewBooksProgress dlgProgress = new frmAddNewBooksProgress(BooksToAdd, 
							_DataFolder.FullName, _PortfolioTitle, 
							System.IO.Path.Combine(this._SelectedFolder.FullName, 
							this.lvUpdates.SelectedItems[0].Text)))
					{
						DialogResult dr = dlgProgress.ShowDialog(this);
						// ShowDialog can return, for example through Abort, while the worker is
						// still running; joining it first gives FailedCount its final value.
						dlgProgress.WaitForWorkerToEnd();
						// formed closed properly
						if(dr == DialogResult.OK)
						{
							MessageBoxIcon mbi = (dlgProgress.FailedCount == 0) ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
							string strMessage = string.Format(
								"Add Books process complete.\nThere were {0} Books which could not be added.\n\n{1}",
								dlgProgress.FailedCount, "The Portfolio will now be refreshed");
							MessageBox.Show(this, strMessage, this.Text, MessageBoxButtons.OK, mbi);
							// Other results from the progress dialog leave this form open, so
							// another update can be chosen.
							this.DialogResult = DialogResult.OK;
							this.Close();
						}
					}
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		#endregion
	}

	#region Structs
	/// <summary>
	/// Container for records for new Books
	/// </summary>
	internal struct BooksToAdd
	{
		internal readonly string BooksSuffix;
		internal readonly string ShortTitle;
		internal readonly string PackagePrefix;
		internal BooksToAdd(string BooksSuffix, string ShortTitle, string PackagePrefix)
		{
			this.BooksSuffix = BooksSuffix;
			this.ShortTitle = ShortTitle;
			this.PackagePrefix = PackagePrefix;
		}
	}
	#endregion
}
