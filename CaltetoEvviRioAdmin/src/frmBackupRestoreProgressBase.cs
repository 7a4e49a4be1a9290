/*
 * Base for modal progress dialogs whose work runs on a worker thread that a subclass supplies as
 * ThreadProc. Loading the form starts the thread; Abort or Dispose aborts it, and callers join it
 * with WaitForWorkerToEnd after ShowDialog returns. The main constructor sizes the books bar to
 * the number of entries in the hashtable it receives. Helpers let the worker change controls, show
 * message boxes and report errors through the dialog's thread, and list files by a DOS-style mask.
 */
namespace Calteto.EvviRio.Admin
{
	using System;
	using System.Threading;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using Calteto.Diagnostics;
	using Calteto.EvviRio.IO;
	using ICSharpCode.SharpZipLib.Zip;

	public abstract class frmBackupRestoreProgressBase : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.PictureBox picCopy;
		protected System.Windows.Forms.ProgressBar pbBooksProgress;
		protected System.Windows.Forms.Label lblBooksProgress;
		protected System.Windows.Forms.Label lblFilesProgress;
		protected System.Windows.Forms.ProgressBar pbFileProgress;
		protected System.Windows.Forms.PictureBox pictureBox1;
		protected System.Windows.Forms.Button cmdAbort;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		// masks
		protected const string BOOKS_MASK = "???D*.";
		protected const string PACKAGE_MASK = "d*.";
		protected const string PACKAGE_000_MASK = "d*.000";
		// lists the files that a mask matches without regard to case, as Windows does
		protected static FileInfo[] GetFiles(DirectoryInfo Folder, string Mask)
		{
			// Example: "???D*." trims to "???D*" and becomes ^...D.*$, so "ABCDEF" matches; the
			// trailing dot also requires an empty Extension, so "ABCD.TXT" is dropped. "d*.000"
			// becomes ^d.*\.000$ and, ignoring case, matches "D12.000".
			string pattern = "^" + Regex.Escape(Mask.TrimEnd('.')).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			ArrayList found = new ArrayList();
			foreach (FileInfo fi in Folder.GetFiles())
			{
				if (Regex.IsMatch(fi.Name, pattern, RegexOptions.IgnoreCase)
					&& (!Mask.EndsWith(".") || fi.Extension.Length == 0))
					found.Add(fi);
			}
			return (FileInfo[])found.ToArray(typeof(FileInfo));
		}
		// retry constants
		protected const int RETRY_WAIT = 2000;
		protected const int MAX_RETRIES = 5;
		protected const int FIRST_RETRY = 0;
		protected const int PROGRESS_START = 0;
		/// <summary>
		/// Work list from the caller; its Count becomes the books bar's Maximum.
		/// </summary>
		protected Hashtable _BooksToProcess = null;
		protected DirectoryInfo _BooksFolder = null;
		protected string _DataFolderTitle = string.Empty;
		/// <summary>
		/// Created by Start, so it stays null until the form loads.
		/// </summary>
		protected Thread _Worker = null;
		protected frmBackupRestoreProgressBase(Hashtable BooksToProcess, string BooksFolder,
			string DataFolderTitle)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				this._BooksToProcess = BooksToProcess;
				this._BooksFolder = new DirectoryInfo(BooksFolder);
				this._DataFolderTitle = DataFolderTitle;
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				// set the maximum size of the books progress progressbar
				this.pbBooksProgress.Maximum = BooksToProcess.Count;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		/// <summary>
		/// Designer form of the constructor: leaves the work fields unset and the books bar at its
		/// default Maximum.
		/// </summary>
		protected frmBackupRestoreProgressBase()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Disposing while the worker still runs aborts it; any exception from Abort is
				// swallowed.
				if (_Worker != null && _Worker.IsAlive)
				{
					try
					{
						_Worker.Abort();
					}
					catch(Exception)
					{
					
					}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBackupRestoreProgressBase));
			this.picCopy = new System.Windows.Forms.PictureBox();
			this.pbBooksProgress = new System.Windows.Forms.ProgressBar();
			this.lblBooksProgress = new System.Windows.Forms.Label();
			this.pbFileProgress = new System.Windows.Forms.ProgressBar();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblFilesProgress = new System.Windows.Forms.Label();
			this.cmdAbort = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// picCopy
			// 
			this.picCopy.Dock = System.Windows.Forms.DockStyle.Top;
			this.picCopy.Image = ((System.Drawing.Image)(resources.GetObject("picCopy.Image")));
			this.picCopy.Location = new System.Drawing.Point(120, 0);
			this.picCopy.Name = "picCopy";
			this.picCopy.Size = new System.Drawing.Size(272, 60);
			this.picCopy.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picCopy.TabIndex = 0;
			this.picCopy.TabStop = false;
			// 
			// pbBooksProgress
			// 
			this.pbBooksProgress.Dock = System.Windows.Forms.DockStyle.Top;
			this.pbBooksProgress.Location = new System.Drawing.Point(120, 60);
			this.pbBooksProgress.Name = "pbBooksProgress";
			this.pbBooksProgress.Size = new System.Drawing.Size(282, 16);
			this.pbBooksProgress.TabIndex = 1;
			// 
			// lblBooksProgress
			// 
			this.lblBooksProgress.BackColor = System.Drawing.Color.Transparent;
			this.lblBooksProgress.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblBooksProgress.Location = new System.Drawing.Point(120, 76);
			this.lblBooksProgress.Name = "lblBooksProgress";
			this.lblBooksProgress.Size = new System.Drawing.Size(282, 28);
			this.lblBooksProgress.TabIndex = 2;
			// 
			// pbFileProgress
			// 
			this.pbFileProgress.Dock = System.Windows.Forms.DockStyle.Top;
			this.pbFileProgress.Location = new System.Drawing.Point(120, 104);
			this.pbFileProgress.Name = "pbFileProgress";
			this.pbFileProgress.Size = new System.Drawing.Size(282, 16);
			this.pbFileProgress.TabIndex = 3;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox1.Enabled = false;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(120, 170);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			// 
			// lblFilesProgress
			// 
			this.lblFilesProgress.BackColor = System.Drawing.Color.Transparent;
			this.lblFilesProgress.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblFilesProgress.Location = new System.Drawing.Point(120, 120);
			this.lblFilesProgress.Name = "lblFilesProgress";
			this.lblFilesProgress.Size = new System.Drawing.Size(282, 32);
			this.lblFilesProgress.TabIndex = 5;
			// 
			// cmdAbort
			// 
			this.cmdAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdAbort.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.cmdAbort.Location = new System.Drawing.Point(354, 154);
			this.cmdAbort.Name = "cmdAbort";
			this.cmdAbort.Size = new System.Drawing.Size(48, 16);
			this.cmdAbort.TabIndex = 7;
			this.cmdAbort.TabStop = false;
			this.cmdAbort.Text = "&Abort";
			this.cmdAbort.Click += new System.EventHandler(this.OnAbortClick);
			// 
			// frmBackupRestoreProgressBase
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 170);
			this.ControlBox = false;
			this.Controls.Add(this.lblFilesProgress);
			this.Controls.Add(this.pbFileProgress);
			this.Controls.Add(this.lblBooksProgress);
			this.Controls.Add(this.pbBooksProgress);
			this.Controls.Add(this.picCopy);
			this.Controls.Add(this.cmdAbort);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBackupRestoreProgressBase";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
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
				CenterToParent();
			}
			catch(Exception)
			{
			}
			// Started here, once the dialog is being shown, so the worker cannot close it first.
			Start();
			CaltetoDiag.ProgTraceLeave();
		}
		/// <summary>
		/// cmdAbort also carries DialogResult.Abort, so a click ends ShowDialog with Abort as well
		/// as aborting the thread.
		/// </summary>
		protected virtual void OnAbortClick(object sender, System.EventArgs e)
		{
			if (_Worker != null && _Worker.IsAlive)
			{
				try
				{
					_Worker.Abort();
				}
				catch(Exception)
				{
				
				}
			}
		}
		#endregion

		#region Public API
		internal virtual void WaitForWorkerToEnd()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (_Worker != null && _Worker.IsAlive)
				{
					// Join blocks the caller until ThreadProc returns or the abort completes.
					_Worker.Join();
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		internal virtual void Start()
		{
			// Each call makes a new thread and replaces _Worker; IsBackground is not set, so it
			// runs as a foreground thread.
			_Worker = new Thread(new ThreadStart(ThreadProc));
			_Worker.Start();
		}
		#endregion

		#region Worker messages
		/// <summary>
		/// Mono 6.8 paints a control on the thread that changes it, and a box the worker shows beside this
		/// dialog is drawn on the worker's thread: paints on two threads at once crash or hang the program.
		/// While the dialog is up, the worker's changes to its controls, its message boxes and error reports
		/// run on the dialog's thread; its closing of a dialog that is no longer up is left out, as
		/// Mono disposes a closed form and so aborts the worker.
		/// </summary>
		protected void OnDialogThread(MethodInvoker Change)
		{
			OnDialogThread(this, Change);
		}
		internal static void OnDialogThread(Form Dialog, MethodInvoker Change)
		{
			// On the dialog's own thread, or when the dialog is not shown modally, the change runs
			// at once on the calling thread.
			if (!Dialog.InvokeRequired || !Dialog.Modal)
			{
				Change();
				return;
			}
			//	The dialog may end before it runs the change: then the worker goes on without it
			IAsyncResult Call = Dialog.BeginInvoke(Change);
			// Polling every 50 ms rather than blocking in EndInvoke lets the worker notice that
			// the dialog has gone instead of waiting for a call that will never run.
			while (!Call.AsyncWaitHandle.WaitOne(50))
			{
				if (!Dialog.Modal)
				{
					return;
				}
			}
			Dialog.EndInvoke(Call);
		}
		protected DialogResult ShowMessage(IWin32Window Owner, string Text, string Caption, MessageBoxButtons Buttons,
			MessageBoxIcon Icon, MessageBoxDefaultButton Default = MessageBoxDefaultButton.Button1)
		{
			DialogResult Answer = DialogResult.None;
			// Answer stays DialogResult.None when the dialog ended before the box could be shown.
			OnDialogThread(delegate { Answer = MessageBox.Show(Owner, Text, Caption, Buttons, Icon, Default); });
			return Answer;
		}
		protected void ReportError(Exception Error)
		{
			OnDialogThread(delegate { CaltetoDiag.ProcessTopLevelError(Error); });
		}
		#endregion

		#region Abstract methods
		/// <summary>
		/// Runs on _Worker; subclasses do their work here and touch the UI only through
		/// OnDialogThread or the helpers above.
		/// </summary>
		protected abstract void ThreadProc();
		#endregion
	}
}
