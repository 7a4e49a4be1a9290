/*
 * Lists portfolio rows handed in through the write-only ManagedFolders property, one item per row
 * of the table's default view, with the title as text and the path in the second column, and
 * preselects the first. OK and double-click both run OnOKClick, which closes the dialog only when
 * an item is selected. The caller then reads the title and path back from that item.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Picks the portfolio to open among the rows of the managed folders' default view,
	/// which the caller filters to the included ones.
	/// </summary>
	public class frmOpenManagedFolder : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView lvFolders;
		private System.Windows.Forms.ColumnHeader colTitle;
		private System.Windows.Forms.ColumnHeader colPath;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		public frmOpenManagedFolder()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lists the rows of <code>Directory.DefaultView</code>; the first is selected.
		/// </summary>
		public ManagedDirectories ManagedFolders
		{
			set
			{
				CaltetoDiag.ProgTraceEnter();
				try
				{
					// Walking DefaultView rather than Rows means any filter or sort the caller set
					// on the view decides which rows appear and in what order.
					foreach (DataRowView Folder in value.Directory.DefaultView)
					{
						ManagedDirectories.DirectoryRow Row = (ManagedDirectories.DirectoryRow) Folder.Row;
						lvFolders.Items.Add(Row.Title).SubItems.Add(Row.Path);
					}
					if (lvFolders.Items.Count != 0)
					{
						// Preselecting the first item lets Enter or OK accept at once; an empty
						// view leaves nothing selected.
						lvFolders.Items[0].Selected = true;
					}
				}
				finally
				{
					CaltetoDiag.ProgTraceLeave();
				}
			}
		}

		/// <summary>
		/// The selected item, read from the items: Mono lists SelectedItems only once the
		/// list has its handle.
		/// </summary>
		private ListViewItem SelectedFolder
		{
			get
			{
				foreach (ListViewItem Folder in lvFolders.Items)
				{
					if (Folder.Selected)
					{
						return Folder;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The folder of the chosen portfolio.
		/// </summary>
		public string SelectDataFolderPath
		{
			// SubItems[1] is the path that was added beside the title when the list was filled;
			// read it after OK, when a selection exists.
			get { return SelectedFolder.SubItems[1].Text; }
		}

		/// <summary>
		/// The title of the chosen portfolio.
		/// </summary>
		public string SelectedTitle
		{
			get { return SelectedFolder.Text; }
		}

		private void OnOKClick(object sender, System.EventArgs e)
		{
			// With no item selected, DialogResult is left unset, so the modal form stays open.
			if (SelectedFolder != null)
			{
				DialogResult = DialogResult.OK;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lvFolders = new System.Windows.Forms.ListView();
			this.colTitle = new System.Windows.Forms.ColumnHeader();
			this.colPath = new System.Windows.Forms.ColumnHeader();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvFolders
			// 
			this.lvFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.colTitle,
																						this.colPath});
			this.lvFolders.FullRowSelect = true;
			this.lvFolders.HideSelection = false;
			this.lvFolders.Location = new System.Drawing.Point(8, 8);
			this.lvFolders.MultiSelect = false;
			this.lvFolders.Name = "lvFolders";
			this.lvFolders.Size = new System.Drawing.Size(404, 220);
			this.lvFolders.TabIndex = 0;
			this.lvFolders.View = System.Windows.Forms.View.Details;
			this.lvFolders.DoubleClick += new System.EventHandler(this.OnOKClick);
			// 
			// colTitle
			// 
			this.colTitle.Text = "Portfolio";
			this.colTitle.Width = 150;
			// 
			// colPath
			// 
			this.colPath.Text = "Folder";
			this.colPath.Width = 250;
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(256, 236);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.OnOKClick);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(337, 236);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 2;
			this.cmdCancel.Text = "Cancel";
			// 
			// frmOpenManagedFolder
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(420, 269);
			this.Controls.Add(this.lvFolders);
			this.Controls.Add(this.cmdOK);
			this.Controls.Add(this.cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmOpenManagedFolder";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Open Portfolio";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
