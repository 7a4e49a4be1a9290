/*
 * Implements the MDI main window and the program's entry point. Main lets only one instance run,
 * using a named mutex. It has the user choose a data root from the master spec file, looping
 * through a define-roots dialog when that file is missing, and checks the user against the root's
 * group file. It then takes a usage lock on the root and runs the form. On load, the form reads
 * the managed portfolio list and opens one frmMainForm child per portfolio, recording each opening
 * as a small file in a Recent folder that feeds the recent-portfolios menu. While the main window
 * is inactive, a one-shot timer watches the foreground process and tells the child that owns it.
 * The static fields _SelecteDataSpec, _Recent and _LockFile are set in Main before the form is
 * built, and every instance member reads them.
 */
#region namespace
namespace Calteto.EvviRio
{
	#region using
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using System.Configuration;
	using System.IO;
	using Calteto.Diagnostics;
	using Microsoft.VisualBasic;
	using EvviRio.Admin;
	using EvviRio.IO;
	using System.Threading;
	using System.Resources;
	using System.Text;
	#endregion
	/// <summary>
	/// Summary description for frmMainMain.
	/// </summary>
	public class frmMDIMain : Form
	{
		#region Constants
		/// <summary>
		/// Compared with MdiChildren.Length to tell whether any portfolio child is open.
		/// </summary>
		private const int NO_OPEN_WINDOWS	= 0;
		/// <summary>
		/// Used as the form caption in OnFormLoad and by AreWeAlone to activate the running
		/// instance by its window title, so changing it here changes both sides.
		/// </summary>
		private const string WINDOW_TITLE = @"Calteto-Manager";
		/// <summary>
		/// These four names are registry value names under TheApp.UserAppKey; SaveWindowPosition
		/// writes them on close and SetWindowPosition reads them on load.
		/// </summary>
		private const string LOCATION_X = "LocationX";
		private const string LOCATION_Y = "LocationY";
		private const string SIZE_HEIGHT = "SizeHeight";
		private const string SIZE_WIDTH = "SizeWidth";
		#endregion
		/// <summary>
		/// Set by CheckForRecentFolder once a root is chosen; holds one file per recently opened
		/// portfolio, named by RecentFileName and holding the portfolio title as its first line.
		/// </summary>
		private static DirectoryInfo _Recent = null;
		/// <summary>
		/// Usage lock on the selected root, taken in Main before the form runs, then dropped and
		/// retaken around a program update.
		/// </summary>
		private static UsageLockFile _LockFile = null;
		#region Windows Form Designer generated code
		#region Constructor
		/// <summary>
		/// Runs only after Main has selected a root, because InitializeComponent and later handlers
		/// read the static selection.
		/// </summary>
		public frmMDIMain()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				InitializeComponent();
				frmPrintersDefinition.EnsureDefaultPrinter();
				try 
				{
					// AppSettingsReader throws when the key is absent or cannot be converted to
					// double; the catch below keeps the designer interval of 300 ms.
					MonitorTimer.Interval = (double) new AppSettingsReader().GetValue("TimerInterval",typeof(double));
				}
				catch (Exception) 
				{
					CaltetoDiag.TraceWarning("TimerInterval could not be found in app config, using default.");
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		#endregion
		#region Static Properties
		/// <summary>
		/// Builds a new DirectoryInfo from the selected row on every read; reading it before
		/// SelectDataRoot has set _SelecteDataSpec throws NullReferenceException.
		/// </summary>
		public static DirectoryInfo SelectedRootDataSpec
		{
			get
			{
				return new DirectoryInfo(_SelecteDataSpec.NetworkHome);
			}
		}
		/// <summary>
		/// Local mirror of the root, named by the root folder's last segment; for a root
		/// X:\Shared\Acme it is &lt;UserAppRootFolderForDOS&gt;\Acme. This is why SelectDataRoot
		/// insists those last segments be unique.
		/// </summary>
		public static DirectoryInfo SelectedLocalRootDataSpec
		{
			get
			{
				return new DirectoryInfo(Path.Combine(TheApp.UserAppRootFolderForDOS,SelectedRootDataSpec.Name));
			}
		}
		/// <summary>
		/// The title names the per-user folder under UserAppRootFolderForWindows that holds the
		/// Recent folder and the folders file.
		/// </summary>
		public static string SelectedRootDataSpecTitle
		{
			get
			{
				return _SelecteDataSpec.Title;
			}
		}

		#endregion
		#region Static Methods
		/// <summary>
		/// Creates &lt;Windows user root&gt;\&lt;title&gt;\Recent Portfolioes if needed, then
		/// prunes any recent file whose decoded folder no longer exists. A name that does not
		/// decode throws in RecentFolder; the inner catch logs it and deletes that file too. Outer
		/// failures are only logged, so _Recent may end up pointing at a folder that does not
		/// exist.
		/// </summary>
		private static void CheckForRecentFolder()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string path = Path.Combine(
					Path.Combine(TheApp.UserAppRootFolderForWindows,SelectedRootDataSpecTitle),
					@"Recent Portfolioes"
					);
				_Recent = new DirectoryInfo(path);
				if (!_Recent.Exists)
				{
					_Recent.Create();
					CaltetoDiag.TraceInfo(string.Format(@"{0} folder created",_Recent.FullName));
				}
				string strFolder;
				foreach (FileInfo recent in _Recent.GetFiles())
				{
					try
					{
						// Decodes the portfolio path from the file name; see RecentFileName for
						// the encoding.
						strFolder = RecentFolder(recent);
						if (!Directory.Exists(strFolder))
						{
							File.Delete(recent.FullName);
						}
					}
					catch(Exception e)
					{
						CaltetoDiag.TraceWarning(string.Format("Could not remove a non existent MRU file, Reason :- {0}",e.Message));
						try
						{
							// Second delete attempt for a file that failed to decode; a failure
							// here is swallowed, and the file is retried on the next start.
							File.Delete(recent.FullName);
						}
						catch(Exception) {}
					}
				}

			}
			catch(Exception e)
			{
				CaltetoDiag.TraceWarning(string.Format("Could not create Recent Portfolioes folder, reason: {0}",e.Message));
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Chooses the root row and returns the dialog result; OK means _SelecteDataSpec is set and
		/// the Recent folder is prepared. Exceptions are not caught here and reach Main's catch,
		/// which reports them and ends the run.
		/// </summary>
		private static DialogResult SelectDataRoot()
		{
			CaltetoDiag.ProgTraceEnter();
			DialogResult result = DialogResult.Cancel;
			MasterDataSpec masterSpec = null;
			frmDefineDataRoots frmSelectRoot = null;
			try
			{
				masterSpec = new MasterDataSpec();
				// The master spec is read from the file name the define-roots form exposes; Main
				// has already checked that the file exists.
				masterSpec.ReadXml(frmDefineDataRoots.MASTER_SPEC_FILENAME);
				// With exactly one row, the user is not asked. Zero rows take the else branch: the
				// uniqueness check passes trivially and the dialog is still shown.
				if (masterSpec.MasterDriveSpec.Rows.Count == 1)
				{
					_SelecteDataSpec = masterSpec.MasterDriveSpec[0];
					// only one so don't bother the user.
					result = DialogResult.OK;
				}
				else
				{
					// Ensure that the title is unique
					Hashtable folderNames = new Hashtable(masterSpec.MasterDriveSpec.Rows.Count);
					// Keys are the last segment of each NetworkHome. Two roots such as X:\A\Data
					// and Y:\B\Data would share the local mirror folder, so the second one raises
					// the duplicate exception.
					foreach(MasterDataSpec.MasterDriveSpecRow row in masterSpec.MasterDriveSpec.Rows)
					{
						DirectoryInfo dataFolder = new DirectoryInfo(row.NetworkHome);
						if (folderNames.ContainsKey(dataFolder.Name))
						{
							// Duplicate folder name.
							throw new CaltetoDuplicateMasterDateSpecNameException(dataFolder.Name);
						}
						folderNames.Add(dataFolder.Name,dataFolder);
					}
					// The dialog reports the chosen row index through SelectedRow, which indexes
					// the same MasterDriveSpec table read above.
					frmSelectRoot = new frmDefineDataRoots(false);

					result = frmSelectRoot.ShowDialog();
					if(result == DialogResult.OK)
					{
						// A chosen root whose network folder is absent raises an exception rather
						// than returning OK, so Main never starts the form on it.
						if (!Directory.Exists(masterSpec.MasterDriveSpec[frmSelectRoot.SelectedRow].NetworkHome))
						{
							throw new CaltetoNoRootDataFolderException(
								masterSpec.MasterDriveSpec[frmSelectRoot.SelectedRow].Title,
								new DirectoryInfo(masterSpec.MasterDriveSpec[frmSelectRoot.SelectedRow].NetworkHome)
								);
						}
						_SelecteDataSpec = masterSpec.MasterDriveSpec[frmSelectRoot.SelectedRow];
					}
				}
				// The Recent folder depends on SelectedRootDataSpecTitle, so it can only be
				// prepared after a row is selected.
				if (result == DialogResult.OK)
				{
					CheckForRecentFolder();
				}
			}
			finally
			{
				// The dialog is disposed even when the duplicate or no-root exception leaves this
				// method.
				if (frmSelectRoot != null)
				{
					frmSelectRoot.Dispose();
					frmSelectRoot = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
			return result;
		}

		// Application Launch Checking
		private static bool AreWeAlone()
		{
			CaltetoDiag.ProgTraceEnter();
			bool bAlone;
			try
			{
				// Despite initial indications that all new instances are readonly
				// this method in fact returns true for first instance as well
				PrevInstance= new Mutex(true,@"hjhrewfb43875zas3223gf0-+1",out bAlone);
				if (!bAlone) 
				{
					try 
					{
						// AppActivate throws when no window has that title; that is ignored, and
						// the second instance still exits.
						Interaction.AppActivate(WINDOW_TITLE);
					}
					catch(Exception)
					{
					}
				}
				return bAlone;
			}
			catch(Exception e) 
			{
				// The error is reported, then rethrown out of Main through its outer finally.
				CaltetoDiag.ProcessTopLevelError(e);
				throw;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Passes the active child's data folder to the settings dialog when the active child is a
		/// frmMainForm; otherwise it passes an empty string.
		/// </summary>
		private void ShowMySettings()
		{
			string selectedFolder = string.Empty;
			CaltetoDiag.ProgTraceEnter();
			try
			{
				if (ActiveMdiChild != null && ActiveMdiChild is frmMainForm)
				{
					selectedFolder = (ActiveMdiChild as frmMainForm).DataFolderPath;
				}
				using (frmMySettings settings = new frmMySettings(selectedFolder))
				{
					settings.ShowDialog();
				}
			}
			catch(Exception e)
			{
				CaltetoDiag.ProcessTopLevelError(e);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Reads the managed folder list fresh from disk instead of using _ManagedFolders. It
		/// returns the Path of every row in table order, including rows whose Include is false,
		/// because no filter is applied.
		/// </summary>
		private static string[] GetPortfolioFolders()
		{
			CaltetoDiag.ProgTraceEnter();
			ArrayList folders = null;
			try
			{
				ManagedDirectories managedFolders = frmSelectedFolders.FillManagedFolders(
					_SelecteDataSpec.Title,
					_SelecteDataSpec.NetworkHome
					);
				folders = new ArrayList(managedFolders.Directory.Rows.Count);
				foreach(ManagedDirectories.DirectoryRow managedFolder in managedFolders.Directory.Rows)
				{
					folders.Add(managedFolder.Path);
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
			// The type argument makes ToArray return a typed string[], which makes the cast valid.
			return (string[]) folders.ToArray(Type.GetType(@"System.String"));
		}

		/// <summary>
		/// WinForms requires a single-threaded apartment on the UI thread; the mutex created in
		/// AreWeAlone is also owned by this thread, which lets the finally below release it.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// No message loop runs yet, so Application.Exit just returns and Main ends through
				// its finally.
				if (!AreWeAlone())
				{
					Application.Exit();
				}
				else
				{
					try
					{
						// Failure to raise the priority is only traced; startup continues at the
						// default priority.
						System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.AboveNormal;
					}
					catch(Exception e)
					{
						CaltetoDiag.TraceWarning("Unable to set Process priority to AboveNormal. Reason: -" + Environment.NewLine + e.Message);
					}
					try
					{
						try
						{
							// Environment.Version is the running CLR version. An older runtime
							// raises ApplicationException, which the catch below reports before
							// exiting.
							if (Environment.Version < new Version("1.1.4322.2032"))
							{
								throw new ApplicationException(
									string.Format("Sorry, in order to run Evvirioager, version {0} of the .Net Framework is required.","1.1.4322.2032")
									);
							}
							DialogResult result = DialogResult.No;
							// When the master spec file exists: OK from SelectDataRoot runs the
							// application once and leaves, Cancel leaves, and any other result
							// asks again. When the file is absent: No leaves, and Yes opens the
							// define-roots dialog; unless that dialog is cancelled, the loop
							// checks the file again.
							while (true)
							{
								if (File.Exists(frmDefineDataRoots.MASTER_SPEC_FILENAME))
								{
									result = SelectDataRoot();
									if (result == DialogResult.OK)
									{
										// Rechecks the folder here, because the single-row path in
										// SelectDataRoot accepts its row without an existence
										// check.
										if (!Directory.Exists(SelectedRootDataSpec.FullName))
										{
											throw new CaltetoNoRootDataFolderException(SelectedRootDataSpecTitle, SelectedRootDataSpec);
										}
										// Access is checked before the lock file and the form
										// exist, so a refused user leaves nothing open.
										CheckGroupFile();
										// FileShare.ReadWrite lets other instances on other
										// machines hold the same lock file at the same time.
										_LockFile = new UsageLockFile(SelectedRootDataSpec.FullName, FileShare.ReadWrite);
										frmMDIMain frmMain = new frmMDIMain();
										CaltetoDiag.TraceInfo(
											string.Format("Using portfolio {0}, root data is {1}, local data spec is {2}",
												SelectedRootDataSpecTitle,
												SelectedRootDataSpec.FullName,
												SelectedLocalRootDataSpec.FullName
												)
											);
										// Blocks until the main form closes; only then is the form
										// disposed and the loop left.
										Application.Run(frmMain);
										try
										{
											frmMain.Dispose();
										}
										catch(Exception) {}
										frmMain = null;
										break;
									}
									if (result == DialogResult.Cancel)
									{
										break;
									}
									// Reached when SelectDataRoot returns something other than OK
									// or Cancel; the choice is offered again.
									continue;
								}
								// Reached only when the master spec file is missing.
								result = MessageBox.Show(
									ResourcesStrings.GetString("MASTER_SPEC_FILE_MISSING_TEXT"),
									ResourcesStrings.GetString("MASTER_SPEC_FILE_MISSING_CAPTION"),
									MessageBoxButtons.YesNo,
									MessageBoxIcon.Question
									);
								if (result == DialogResult.No)
								{
									break;
								}
								using (frmDefineDataRoots frmDefineRoots = new frmDefineDataRoots(true))
								{
									result = frmDefineRoots.ShowDialog();
									if (result == DialogResult.Cancel)
									{
										break;
									}
								}
							}
						}
						catch(Exception e)
						{
							// Every startup failure lands here: version, duplicate name, missing
							// root, security access, and any dialog error. It is reported once,
							// and the run ends.
							CaltetoDiag.ProcessTopLevelError(e);
							Application.Exit();
						}
					}
					finally
					{
						try
						{
							// TotalProcessorTime is read from the process object; when it cannot
							// be read, the fallback line records the reason.
							CaltetoDiag.TraceAlways("Application Ended. Total Process Time used was about " + System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime);
						}
						catch(Exception e)
						{
							CaltetoDiag.TraceAlways("Application Ended. Total Process Time used was unknown [" + e.Message + "]");
						}
						if (PrevInstance != null)
						{
							// ReleaseMutex must run on the thread that owns the mutex, which is
							// this Main thread, where AreWeAlone created it owned.
							PrevInstance.ReleaseMutex();
							PrevInstance = null;
						}
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
				CaltetoDiag.OnAllDone();
			}
		}

		/// <summary>
		/// Requires Programs\calteto-usr.sec under the root. It scans records 1 to RecordCount, and
		/// the first record whose user name equals the Windows user or "permitall"
		/// (case-insensitive) sets UserType and GroupLevel. If GroupLevel is 0 after the scan,
		/// access is refused, and that also covers a matching record that carries level 0.
		/// </summary>
		private static void CheckGroupFile()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string programsFolder = Path.Combine(SelectedRootDataSpec.FullName, @"Programs");
				if (!File.Exists(Path.Combine(programsFolder, @"calteto-usr.sec")))
				{
					throw new CaltetoSecurityAccessException(Environment.UserName);
				}
				using (CaltetoUser users = new CaltetoUser(programsFolder))
				{
					// Record positions are 1-based here; a file with RecordCount 0 skips the loop
					// and falls straight to the GroupLevel check.
					for (long record = 1; record <= users.RecordCount; record++)
					{
						users.RecordPosition = record;
						string userName = users.Username;
						if (string.Compare(userName, Environment.UserName, true) == 0
							|| string.Compare(userName, @"permitall", true) == 0)
						{
							TheApp.UserType = users.UserType;
							TheApp.GroupLevel = users.GroupLevel;
							break;
						}
					}
					if (TheApp.GroupLevel == 0)
					{
						throw new CaltetoSecurityAccessException(Environment.UserName);
					}
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		
		#endregion
		#region Ctor Defined Properties and Methods

		/// <summary>
		/// The getter reflects the timer. The setter turns the timer off whenever _Running is true,
		/// whatever value is assigned, and otherwise passes the value through.
		/// </summary>
		internal bool EnableMonitor
		{
			get
			{
				return MonitorTimer.Enabled;
			}
			set
			{
				if (_Running)
				{
					MonitorTimer.Enabled = false;
				}
				else
				{
					MonitorTimer.Enabled = value;
				}
			}

		}

		#region Handle Menu Printer Utility

		/// <summary>
		/// Shows the printer selection form modally and disposes it afterwards; a Dispose failure
		/// is swallowed so that trace leave still runs.
		/// </summary>
		internal void MaintainPrinters()
		{
			CaltetoDiag.ProgTraceEnter();
			frmPrintersSelection frmPrinter = null;
			try
			{
				frmPrinter = new frmPrintersSelection(true);
				frmPrinter.ShowDialog();
			}
			finally
			{
				if (frmPrinter != null)
				{
					try
					{
						frmPrinter.Dispose();
					}
					catch(Exception) {}
					frmPrinter = null;
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion
		/// <summary>
		/// The selected row from the master spec, set only by SelectDataRoot. It is static so that
		/// Main, the static properties and the form instance all see the same root.
		/// </summary>
		private static MasterDataSpec.MasterDriveSpecRow _SelecteDataSpec = null;
		/// <summary>
		/// The portfolio list behind File &gt; Open. AddFolders, OnFormLoad and SaveManagedFolders
		/// each replace it wholesale and restore the Title, Path, Include sort; OnMenuOpenClick
		/// sets its view filter.
		/// </summary>
		private ManagedDirectories _ManagedFolders = new ManagedDirectories();
		private bool _Running = false;
		private static Mutex PrevInstance = null;
		/// <summary>
		/// Foreground process id seen on the previous timer pass. Activating or deactivating the
		/// main window resets it to 0, so the next pass always searches the children again.
		/// </summary>
		private int LastProcessID = 0;
		#endregion
		#region local classes
		/// <summary>
		/// Raised by CheckGroupFile; the message is built with the user name, and Title and
		/// Severity override members of EvviRioExceptionBase.
		/// </summary>
		private class CaltetoSecurityAccessException : EvviRioExceptionBase
		{
			private static readonly string MESSAGE = @"{0} does not have security access to Calteto-Manager. Please see your EvviRio Admin Manager";
			public readonly string UserName;
				
			public override string Title
			{
				get
				{
					return @"Security Access Failed";
				}
			}
			public override MessageBoxIcon Severity
			{
				get
				{
					return MessageBoxIcon.Error;
				}
			}

			internal CaltetoSecurityAccessException(string UserName):
				base(string.Format(MESSAGE,UserName))
			{
				this.UserName = UserName;
			}			
		}
		/// <summary>
		/// Raised by SelectDataRoot; the message names both the repeated folder name and the master
		/// spec file name.
		/// </summary>
		private class CaltetoDuplicateMasterDateSpecNameException : EvviRioExceptionBase
		{
			private static readonly string MESSAGE = @"Duplicate folder name {0} found in the {1} file. Please see your EvviRio Admin Manager";
			public readonly string FolderName;
				
			public override string Title
			{
				get
				{
					return @"Duplicate Master Data Spec folder name found";
				}
			}
			public override MessageBoxIcon Severity
			{
				get
				{
					return MessageBoxIcon.Error;
				}
			}

			internal CaltetoDuplicateMasterDateSpecNameException(string FolderName):
				base(string.Format(MESSAGE,FolderName,frmDefineDataRoots.MASTER_SPEC_FILENAME))
			{
				this.FolderName = FolderName;
			}			
		}

		// "Most recently used" menu item specialization
		// Stores folder.
		private class MRUMenuItem : MenuItem 
		{
			/// <summary>
			/// Returns the DirectoryInfo full path, which is what DoOpenManagedFolderForm compares
			/// against each child's DataFolderPath.
			/// </summary>
			public string PortfolioFolder
			{
				get
				{
					return _PortfolioFolder.FullName;
				}
			}
			private DirectoryInfo _PortfolioFolder;

			public MRUMenuItem()
			{
			}

			/// <summary>
			/// Passes the title and click handler to MenuItem; the folder path is kept separately
			/// because the menu text is only the title.
			/// </summary>
			public MRUMenuItem(string PortfoliTitle, string PortfolioFolder, EventHandler OnClickProc):
				base(PortfoliTitle,OnClickProc)
			{
				_PortfolioFolder = new DirectoryInfo(PortfolioFolder);
			}
		}
		// Sorter for MRU Folders
		// Most recently updated at the head of the list.
		private class FillMRUOrderComparer : IComparer
		{
			/// <summary>
			/// Reverses DateTime order so that a SortedList using this comparer lists the newest
			/// first. For A at 10:00 and B at 09:00 it returns -1, so A sorts ahead. Equal times
			/// return 0, which the SortedList treats as a duplicate key.
			/// </summary>
			public int Compare(object A, object B)
			{
				int result = 0;
				DateTime t1 = (DateTime) A;
				DateTime t2 = (DateTime) B;
				if (t1 > t2)
				{
					result = -1;
				}
				else if(t2 > t1)
				{
					result = 1;
				}
				return result;
			}
		}
		#endregion
		#region Form Dispose Function
		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			// Stopping the timer first prevents a pending Elapsed from being marshalled onto a
			// form that is being disposed.
			if (disposing)
			{
				MonitorTimer.Enabled = false;
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose ( disposing );
		}


		#endregion
		#region Windows Form Designer generated code
		private System.Windows.Forms.MenuItem mnuAddABatchUser;
		private System.Windows.Forms.MenuItem mnuBatchUserBar;
		private System.Windows.Forms.MenuItem mnuRemoveBatchUser;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem mnuRecent;
		private System.Windows.Forms.MenuItem mnuMaintainPrinters;
		private System.Windows.Forms.MenuItem mnuUtilities;
		private System.Windows.Forms.MenuItem mnuLockedBooks;
		private System.Windows.Forms.MenuItem mnuUnlockBooks;
		private System.Windows.Forms.MenuItem mnuMySettings;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem mnuShowAllLockedBooks;
		private System.Windows.Forms.MenuItem mnuUnlockBooksAnyPortfolio;
		private System.Windows.Forms.MenuItem mnuProgramUpdate;
		private System.Windows.Forms.MenuItem mnuRestore;
		private System.Windows.Forms.MenuItem mnuRefreshTrainer;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.MainMenu mnuMin;
		private System.Windows.Forms.MenuItem mnuOpen;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.MenuItem mnuList;
		private System.Timers.Timer MonitorTimer;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel sbpFolderIcon;
		private System.Windows.Forms.MenuItem mnuAddFolders;
		/// <summary>
		/// Re-entry guard for OnTimerFire, which can be re-entered if a handler it calls pumps
		/// messages.
		/// </summary>
		private bool InProc = false;
		/// <summary>
		/// Pass counter for OnTimerFire's occasional GC.Collect.
		/// </summary>
		private int GCCollect = 0;
		/// <summary>
		/// MergeOrder and MergeType decide how child menus merge into File and Help, and mnuList's
		/// MdiList makes it list the open children. The timer is one-shot (AutoReset false) and is
		/// rearmed through EnableMonitor, and SynchronizingObject makes Elapsed run on the UI
		/// thread.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMDIMain));
			this.mnuMin = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuOpen = new System.Windows.Forms.MenuItem();
			this.mnuRecent = new System.Windows.Forms.MenuItem();
			this.mnuAddFolders = new System.Windows.Forms.MenuItem();
			this.mnuList = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuRefreshTrainer = new System.Windows.Forms.MenuItem();
			this.mnuRestore = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuAddABatchUser = new System.Windows.Forms.MenuItem();
			this.mnuRemoveBatchUser = new System.Windows.Forms.MenuItem();
			this.mnuBatchUserBar = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuUtilities = new System.Windows.Forms.MenuItem();
			this.mnuLockedBooks = new System.Windows.Forms.MenuItem();
			this.mnuShowAllLockedBooks = new System.Windows.Forms.MenuItem();
			this.mnuUnlockBooks = new System.Windows.Forms.MenuItem();
			this.mnuUnlockBooksAnyPortfolio = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.mnuProgramUpdate = new System.Windows.Forms.MenuItem();
			this.mnuMaintainPrinters = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnuMySettings = new System.Windows.Forms.MenuItem();
			this.MonitorTimer = new System.Timers.Timer();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.sbpFolderIcon = new System.Windows.Forms.StatusBarPanel();
			((System.ComponentModel.ISupportInitialize)(this.MonitorTimer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFolderIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// mnuMin
			// 
			this.mnuMin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																						 this.mnuFile,
																																						 this.mnuUtilities,
																																						 this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																						this.mnuOpen,
																																						this.mnuRecent,
																																						this.mnuAddFolders,
																																						this.mnuList,
																																						this.menuItem2,
																																						this.mnuRefreshTrainer,
																																						this.mnuRestore,
																																						this.menuItem1,
																																						this.mnuAddABatchUser,
																																						this.mnuRemoveBatchUser,
																																						this.mnuBatchUserBar,
																																						this.mnuExit});
			this.mnuFile.MergeType = System.Windows.Forms.MenuMerge.Add;
			this.mnuFile.Text = "&File";
			this.mnuFile.Select += new System.EventHandler(this.OnMenuFileSelect);
			// 
			// mnuOpen
			// 
			this.mnuOpen.Index = 0;
			this.mnuOpen.MergeOrder = 1;
			this.mnuOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftO;
			this.mnuOpen.Text = "Open Portfolio";
			this.mnuOpen.Click += new System.EventHandler(this.OnMenuOpenClick);
			// 
			// mnuRecent
			// 
			this.mnuRecent.Index = 1;
			this.mnuRecent.MergeOrder = 1;
			this.mnuRecent.Text = "Recently Opened &Portfolios";
			// 
			// mnuAddFolders
			// 
			this.mnuAddFolders.Index = 2;
			this.mnuAddFolders.MergeOrder = 1;
			this.mnuAddFolders.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftU;
			this.mnuAddFolders.Text = "Portfolio Availability";
			this.mnuAddFolders.Click += new System.EventHandler(this.OnMenuAddFoldersClick);
			// 
			// mnuList
			// 
			this.mnuList.Index = 3;
			this.mnuList.MdiList = true;
			this.mnuList.MergeOrder = 1;
			this.mnuList.Text = "Toggle Portfolios";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.MergeOrder = 2;
			this.menuItem2.Text = "-";
			// 
			// mnuRefreshTrainer
			// 
			this.mnuRefreshTrainer.Index = 5;
			this.mnuRefreshTrainer.MergeOrder = 2;
			this.mnuRefreshTrainer.Text = "Refresh &Trainer";
			this.mnuRefreshTrainer.Click += new System.EventHandler(this.OnRefreshTrainerClick);
			// 
			// mnuRestore
			// 
			this.mnuRestore.Index = 6;
			this.mnuRestore.MergeOrder = 2;
			this.mnuRestore.MergeType = System.Windows.Forms.MenuMerge.Replace;
			this.mnuRestore.Text = "&Restore";
			this.mnuRestore.Click += new System.EventHandler(this.OnRestoreClick);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 7;
			this.menuItem1.MergeOrder = 3;
			this.menuItem1.Text = "-";
			// 
			// mnuAddABatchUser
			// 
			this.mnuAddABatchUser.Index = 8;
			this.mnuAddABatchUser.MergeOrder = 3;
			this.mnuAddABatchUser.Text = "Add a &Batch User";
			this.mnuAddABatchUser.Click += new System.EventHandler(this.OnMenuAddABatchUserClick);
			// 
			// mnuRemoveBatchUser
			// 
			this.mnuRemoveBatchUser.Index = 9;
			this.mnuRemoveBatchUser.MergeOrder = 3;
			this.mnuRemoveBatchUser.Text = "Remove Batch User";
			this.mnuRemoveBatchUser.Click += new System.EventHandler(this.OnMenuRemoveBatchUserClick);
			// 
			// mnuBatchUserBar
			// 
			this.mnuBatchUserBar.Index = 10;
			this.mnuBatchUserBar.MergeOrder = 4;
			this.mnuBatchUserBar.Text = "-";
			// 
			// mnuExit
			// 
			this.mnuExit.Index = 11;
			this.mnuExit.MergeOrder = 4;
			this.mnuExit.Text = "E&xit   (Alt+F4)";
			this.mnuExit.Click += new System.EventHandler(this.OnMenuExitClick);
			// 
			// mnuUtilities
			// 
			this.mnuUtilities.Index = 1;
			this.mnuUtilities.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																								 this.mnuLockedBooks,
																																								 this.mnuShowAllLockedBooks,
																																								 this.mnuUnlockBooks,
																																								 this.mnuUnlockBooksAnyPortfolio,
																																								 this.menuItem3,
																																								 this.mnuProgramUpdate,
																																								 this.mnuMaintainPrinters});
			this.mnuUtilities.Text = "Utilities";
			this.mnuUtilities.Select += new System.EventHandler(this.OnUtlitiesSelect);
			// 
			// mnuLockedBooks
			// 
			this.mnuLockedBooks.Index = 0;
			this.mnuLockedBooks.Text = "Show locked books (Current portfolio)";
			this.mnuLockedBooks.Click += new System.EventHandler(this.OnLockedBooksClick);
			// 
			// mnuShowAllLockedBooks
			// 
			this.mnuShowAllLockedBooks.Index = 1;
			this.mnuShowAllLockedBooks.Text = "Show all locked books";
			this.mnuShowAllLockedBooks.Click += new System.EventHandler(this.OnMenuShowAllLockedBooks);
			// 
			// mnuUnlockBooks
			// 
			this.mnuUnlockBooks.Index = 2;
			this.mnuUnlockBooks.Text = "Unlock Books (Current portfolio)";
			this.mnuUnlockBooks.Click += new System.EventHandler(this.OnUnLockBooksClick);
			// 
			// mnuUnlockBooksAnyPortfolio
			// 
			this.mnuUnlockBooksAnyPortfolio.Index = 3;
			this.mnuUnlockBooksAnyPortfolio.Text = "Unlock Books (Any Portifolio)";
			this.mnuUnlockBooksAnyPortfolio.Click += new System.EventHandler(this.OnMenuClickUnlockBooksAnyPortfolio);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// mnuProgramUpdate
			// 
			this.mnuProgramUpdate.Index = 5;
			this.mnuProgramUpdate.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
			this.mnuProgramUpdate.Text = "Program Update";
			this.mnuProgramUpdate.Click += new System.EventHandler(this.OnMenuProgramUpdate);
			// 
			// mnuMaintainPrinters
			// 
			this.mnuMaintainPrinters.Index = 6;
			this.mnuMaintainPrinters.Text = "Maintain Printers";
			this.mnuMaintainPrinters.Click += new System.EventHandler(this.OnMaintainPrintersClick);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 2;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																						this.mnuAbout,
																																						this.menuItem4,
																																						this.mnuMySettings});
			this.mnuHelp.MergeOrder = 2;
			this.mnuHelp.MergeType = System.Windows.Forms.MenuMerge.Add;
			this.mnuHelp.Text = "&Help";
			// 
			// mnuAbout
			// 
			this.mnuAbout.Index = 0;
			this.mnuAbout.MergeOrder = 1;
			this.mnuAbout.Text = "&About";
			this.mnuAbout.Click += new System.EventHandler(this.OnMenuAboutClick);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.MergeOrder = 2;
			this.menuItem4.Text = "-";
			// 
			// mnuMySettings
			// 
			this.mnuMySettings.Index = 2;
			this.mnuMySettings.MergeOrder = 2;
			this.mnuMySettings.Text = "My Settings";
			this.mnuMySettings.Click += new System.EventHandler(this.OnMySettingsClick);
			// 
			// MonitorTimer
			// 
			this.MonitorTimer.AutoReset = false;
			this.MonitorTimer.Interval = 300;
			this.MonitorTimer.SynchronizingObject = this;
			this.MonitorTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerFire);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 499);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																																									this.sbpFolderIcon});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(338, 16);
			this.statusBar1.TabIndex = 1;
			// 
			// sbpFolderIcon
			// 
			this.sbpFolderIcon.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpFolderIcon.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
			this.sbpFolderIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("sbpFolderIcon.Icon")));
			this.sbpFolderIcon.Text = "[None]";
			this.sbpFolderIcon.Width = 69;
			// 
			// frmMDIMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 515);
			this.Controls.Add(this.statusBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.MaximizeBox = false;
			this.Menu = this.mnuMin;
			this.Name = "frmMDIMain";
			this.Text = "frmMainMain";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.Closed += new System.EventHandler(this.OnFormClosed);
			this.Activated += new System.EventHandler(this.OnFormActivate);
			this.Deactivate += new System.EventHandler(this.OnFormDeActivate);
			((System.ComponentModel.ISupportInitialize)(this.MonitorTimer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpFolderIcon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#region Data folder open

		/// <summary>
		/// Lets the user edit which portfolios are managed. On OK a copy of the dialog's dataset
		/// replaces _ManagedFolders, so later edits do not touch the dialog's data.
		/// </summary>
		private void AddFolders()
		{
			CaltetoDiag.ProgTraceEnter();
			frmSelectedFolders frmFolders  = null;
			try
			{
				frmFolders = new frmSelectedFolders(
					_SelecteDataSpec.Title,
					_SelecteDataSpec.NetworkHome,
					SelectedLocalRootDataSpec.FullName
					);

				if (frmFolders.ShowDialog() == DialogResult.OK)
				{
					_ManagedFolders = (ManagedDirectories) frmFolders.ManagedFolders.Copy();
					_ManagedFolders.Directory.DefaultView.Sort = @"Title, Path, Include";
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Chooses the portfolio to open in one of three ways. A non-lookup user opening
		/// automatically at start, with the root included exactly once, gets the root. Otherwise,
		/// if exactly one row is included, that row opens. Otherwise a picker dialog is shown. Only
		/// an OK result opens or focuses a child.
		/// </summary>
		private void OpenManagedFolderForm(bool OpenedFromMenu)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string SelectDataFolderPath = string.Empty;
				string SelectedTitle = string.Empty;
				DialogResult result = DialogResult.OK;
				// Single quotes are doubled for DataTable filter syntax, so a root path O'Neil
				// becomes the literal 'O''Neil' inside the filter.
				ManagedDirectories.DirectoryRow[] Items 
					= (ManagedDirectories.DirectoryRow[])
						_ManagedFolders.Directory.Select(
						string.Format(@"Path='{0}' and include=true",
						SelectedRootDataSpec.FullName.Replace("'", "''"))
						);

				// OpenedFromMenu is false only for the automatic open from OnFormLoad, so the
				// silent root open never happens when the user picks Open from the menu.
				if (TheApp.UserType != TheApp.LOOKUP_USER_TYPE && !OpenedFromMenu && Items.Length == 1)
				{
					// No selection available, just open root.
					SelectDataFolderPath = Items[0].Path;
					SelectedTitle = Items[0].Title;
					result = DialogResult.OK;
				}
				else if (_ManagedFolders.Directory.Select(@"Include = true").Length == 1)
				{
						// only one so don't bother the user.
					ManagedDirectories.DirectoryRow row = (ManagedDirectories.DirectoryRow)
						_ManagedFolders.Directory.Select(@"Include = true")[0];
					SelectDataFolderPath = row.Path;
					SelectedTitle = row.Title;
				}
				else
				{
					using (frmOpenManagedFolder frmOpenFolder = new frmOpenManagedFolder())
					{
						frmOpenFolder.ManagedFolders = _ManagedFolders;
						result = frmOpenFolder.ShowDialog();
						if(result == DialogResult.OK)
						{
							SelectDataFolderPath = frmOpenFolder.SelectDataFolderPath;
							SelectedTitle = frmOpenFolder.SelectedTitle;
						}
					}
				}
				if (result == DialogResult.OK)
				{
					CaltetoDiag.TraceInfo( string.Format("Data folder selected, Title = {0}, Path = {1}",
						SelectedTitle,
						SelectDataFolderPath));
					DoOpenManagedFolderForm(SelectedTitle, SelectDataFolderPath);
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Every MDI child is cast to frmMainForm. A child matching both path and title is brought
		/// to the front; otherwise a new one is created. The recent list is rebuilt in either case
		/// so that it reflects the latest recent files.
		/// </summary>
		private void DoOpenManagedFolderForm(string SelectedTitle, string SelectedDataFolderPath)
		{
			CaltetoDiag.ProgTraceEnter();
			frmMainForm frmApp = null;
			try
			{
				foreach (Form item in this.MdiChildren)
				{
					frmApp = (frmMainForm) item;
					if (frmApp.DataFolderPath == SelectedDataFolderPath && frmApp.DataFolderTitle == SelectedTitle)
					{
						CaltetoDiag.TraceInfo( string.Format("Using existing MDI Child for, Title = {0}, Path = {1}",
							SelectedTitle,
							SelectedDataFolderPath));
						frmApp.BringToFront();
						break;
					}
					frmApp = null;
				}
				if (frmApp == null)
				{
					OpenNewManagedFolderForm(SelectedDataFolderPath, SelectedTitle);
				}
				FillMRU();
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Creates and shows a child for the portfolio and hooks its activate, deactivate and close
		/// events. It rewrites the recent file for the path; that updates its write time, so
		/// FillMRU moves the portfolio to the top. Any failure before Show completes detaches and
		/// disposes the child, then rethrows.
		/// </summary>
		internal void OpenNewManagedFolderForm(string DataFolderPath, string Title)
		{
			CaltetoDiag.ProgTraceEnter ();
			frmMainForm frmNewMDI = null;
			try
			{
				try 
				{
					CaltetoDiag.TraceInfo( string.Format("Creating new MDI Child for, Title = {0}, Path = {1}", Title, DataFolderPath));
					frmNewMDI = new frmMainForm(Title, DataFolderPath, this);
					frmNewMDI.Activated += new EventHandler(OnMDIChildActivate);
					frmNewMDI.Deactivate += new EventHandler(OnMDIChildDeactivate);
					frmNewMDI.Closed +=new EventHandler(this.OnMDIChildClosed);
					frmNewMDI.Dock = DockStyle.Fill;
					frmNewMDI.MinimizeBox = false;
					frmNewMDI.MinimizeBox = false;
					
					try 
					{
						// The file name encodes the path, so reopening the same portfolio
						// overwrites one file instead of adding another. Errors while writing it
						// are ignored so that the child still opens.
						FileInfo recent = new FileInfo(
							Path.Combine(_Recent.FullName,RecentFileName(DataFolderPath))
							);
						StreamWriter wr = recent.CreateText();
						try
						{
							wr.WriteLine(Title);
							wr.Flush();
						}
						finally
						{
							wr.Close();
							wr = null;
						}
					}
					catch(Exception) {}

					frmNewMDI.Show();
				}
				catch	//	just relaying at this point.
				{
					if (frmNewMDI != null)
					{
						frmNewMDI.MdiParent = null;
						frmNewMDI.Dispose();
						frmNewMDI = null;
					}
					throw;
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave ();
			}
		}
		#endregion
		#region Timer Event

		/// <summary>
		/// The status bar panel shows the active portfolio title; OnMenuProgramUpdate resets it to
		/// [None].
		/// </summary>
		private void OnMDIChildActivate(object sender, EventArgs e)
		{
			this.sbpFolderIcon.Text = ((frmMainForm) sender).DataFolderTitle;
		}

		/// <summary>
		/// With the main window active, the foreground is this process, so the monitor is stopped;
		/// deactivation starts it, and LastProcessID is cleared both times.
		/// </summary>
		private void OnFormActivate(object sender, EventArgs e)
		{
			LastProcessID = 0;
			EnableMonitor = false;
		}

		private void OnFormDeActivate(object sender, EventArgs e)
		{
			LastProcessID = 0;
			EnableMonitor = true;
		}

		/// <summary>
		/// A pass reads the foreground window's process id. If it is this process, the timer stays
		/// off. If it is another process that changed since the last pass, the first child whose
		/// OwnProcesses has that id gets ProcessActivated. The timer is rearmed unless this process
		/// is in front or an error occurred. InProc and Monitor.TryEnter on the timer object both
		/// skip overlapping passes.
		/// </summary>
		private void OnTimerFire(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if (InProc)
				{
					return;
				}
				InProc = true;
				CaltetoDiag.ProgTraceEnter();
				// Disarms the one-shot timer while the pass runs; the finally decides whether to
				// rearm it.
				EnableMonitor = false;
				bool bFreshStart = true;
				if(System.Threading.Monitor.TryEnter(MonitorTimer))
				{
					try
					{
						
						IntPtr hWindow = IntPtr.Zero;
						int ForegroundProcessId = 0;
						try
						{
							hWindow = CaltetoProcesses.GetForegroundWindow();
							CaltetoProcesses.GetWindowThreadProcessId(
								hWindow,
								ref ForegroundProcessId
								);
							if (ForegroundProcessId == System.Diagnostics.Process.GetCurrentProcess().Id)
							{
								bFreshStart = false;
							}
							else
							{
								// Comparing with LastProcessID means that a process staying in
								// front triggers ProcessActivated once, not on every pass.
								if (this.LastProcessID != ForegroundProcessId)
								{
									// Only called when the Foreground ProcessID changes
									CaltetoProcess Process = null;
									foreach (Form item in this.MdiChildren)
									{
										frmMainForm frmApp = (frmMainForm) item;
										if (frmApp.OwnProcesses.ContainsKey(ForegroundProcessId))
										{
											Process = (CaltetoProcess) frmApp.OwnProcesses[ForegroundProcessId];
											frmApp.ProcessActivated(Process);
											break;
										}
									}
								}
							}
							LastProcessID = ForegroundProcessId;
						}
						catch(Exception ex)
						{
							bFreshStart = false;
							CaltetoDiag.TraceError(ex);
						}
						hWindow = IntPtr.Zero;
					}
					finally
					{
						// bFreshStart is false when this process is in front or the lookup failed;
						// either way the timer stays off until the next deactivation or explicit
						// enable.
						EnableMonitor = bFreshStart;
						
						CaltetoDiag.ProgTraceLeave();
					}
					// Sporadic Garbarge Collector call.
					if (GCCollect++ > 10)
					{
						GCCollect = 0;
						System.GC.Collect();
					}
					System.Threading.Monitor.Exit(MonitorTimer);
				}
				InProc = false;
			}
			catch(Exception) {}
		}
		#endregion
		#region Form Events
		/// <summary>
		/// Restores the saved size, then loads the portfolio list, or asks for one when &lt;Windows
		/// user root&gt;\&lt;title&gt; has no folders file. It drops recent files for paths no
		/// longer in the list and opens a portfolio automatically. The window position from the
		/// registry is applied last and overrides the size set here.
		/// </summary>
		private void OnFormLoad(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter ();
			try
			{
				this.Size = TheApp.MDISavedSize;
				if (!File.Exists(
					Path.Combine(
					Path.Combine(TheApp.UserAppRootFolderForWindows,SelectedRootDataSpecTitle),
					frmSelectedFolders.FOLDERS_FILE_NAME
					)
					))
				{
					MessageBox.Show(
						ResourcesStrings.GetString("NO_SELECTED_DATA_FOLDERS_TEXT"),
						ResourcesStrings.GetString("NO_SELECTED_DATA_FOLDERS_CAPTION"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning
						);
					AddFolders();
				}
				else
				{
					_ManagedFolders = frmSelectedFolders.FillManagedFolders(
						_SelecteDataSpec.Title,
						_SelecteDataSpec.NetworkHome
						);
					// Exact string comparison with the Path column; a recent file whose path
					// differs only in letter case from the stored path is deleted.
					foreach(FileInfo recent in _Recent.GetFiles())
					{
						string strFolder = RecentFolder(recent);
						ManagedDirectories.DirectoryRow[] folders = (ManagedDirectories.DirectoryRow[])
							_ManagedFolders.Directory.Select(
							string.Format("Path='{0}'",strFolder.Replace("'", "''"))
							);
						if (folders.Length == 0)
						{
							File.Delete(recent.FullName);
						}
					}
					_ManagedFolders.Directory.DefaultView.Sort = @"Title, Path, Include";
				}
				this.Text = WINDOW_TITLE;
				// Passing this as the sender (not a MenuItem) makes OpenManagedFolderForm treat
				// the call as automatic, which allows the silent open of the root.
				OnMenuOpenClick(this,null);
				// When a child opened, DoOpenManagedFolderForm has already filled the recent menu;
				// this fills it for the case where nothing opened.
				if (this.MdiChildren.Length == NO_OPEN_WINDOWS)
				{
					FillMRU();
				}
				SetWindowPosition();
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The timer is stopped only when no earlier Closing handler has cancelled the close.
			if (!e.Cancel)
			{
				EnableMonitor = false;
			}
		}

		private void SaveWindowPosition()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				CaltetoDiag.TraceInfo(
					string.Format(@"Saving app screen position, LOCATION_X={0}, LOCATION_Y={1}, SIZE_HEIGHT={2}, SIZE_WIDTH={3}",					
						Location.X,
						Location.Y,
						Size.Height,
						Size.Width
						)
					);
				// SetValue with an int stores a DWORD, which SetWindowPosition unboxes back to
				// int.
				TheApp.UserAppKey.SetValue(LOCATION_X, Location.X);
				TheApp.UserAppKey.SetValue(LOCATION_Y, Location.Y);
				TheApp.UserAppKey.SetValue(SIZE_HEIGHT, Size.Height);
				TheApp.UserAppKey.SetValue(SIZE_WIDTH, Size.Width);
				CaltetoDiag.TraceInfo(@"App screen position saved");
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Traces each screen's description, cut at the first NUL character found after position 0.
		/// It restores the saved location and size only when X and Y lie within the primary
		/// screen's working area. Missing values default to -1 and fail that test; for example
		/// X=2000 on a 1920-wide primary screen keeps the default position.
		/// </summary>
		private void SetWindowPosition()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				CaltetoDiag.TraceInfo(string.Format("Obtaining screen details for {0} screens",Screen.AllScreens.Length));
				foreach(Screen screen in Screen.AllScreens)
				{
					// Starting the search at index 1 means a NUL in position 0 does not cut the
					// text to nothing.
					int nullPosition = screen.ToString().IndexOf((char)(0),1);
					string screenname;
					if (nullPosition > -1)
					{
						screenname = screen.ToString().Substring(0,nullPosition);
					}
					else
					{
						screenname = screen.ToString();
					}
					CaltetoDiag.TraceInfo(screenname);
				}
				CaltetoDiag.TraceInfo(@"Obtaining previous app screen settings");
				int X = (int) TheApp.UserAppKey.GetValue(LOCATION_X, -1);
				int Y = (int) TheApp.UserAppKey.GetValue(LOCATION_Y, -1);
				int H = (int) TheApp.UserAppKey.GetValue(SIZE_HEIGHT, -1);
				int W = (int) TheApp.UserAppKey.GetValue(SIZE_WIDTH, -1);
				CaltetoDiag.TraceInfo(
					string.Format(@"Previous app screen settings are LOCATION_X={0}, LOCATION_Y={1}, SIZE_HEIGHT={2}, SIZE_WIDTH={3}",
					X,Y,H,W)
					);
				// Only the location is range-checked; W and H are applied as read whenever X and Y
				// pass.
				if (X < 0 || X > Screen.PrimaryScreen.WorkingArea.Width || Y < 0 || Y > Screen.PrimaryScreen.WorkingArea.Height)
				{
					CaltetoDiag.TraceInfo(@"Using default app screen position");
				}
				else
				{
					Location = new Point(X,Y);
					Size = new Size(W,H);
					CaltetoDiag.TraceInfo(@"Setting app screen position");
				}
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion

		#endregion
		#region Menu Item processing

		/// <summary>
		/// LockWindowUpdate freezes painting of this window while a child is opened, and the
		/// finally unlocks it even after an error. The row filter is left set on the shared view,
		/// so later readers of DefaultView see only included rows.
		/// </summary>
		private void OnMenuOpenClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				WinAPI.LockWindowUpdate(Handle);
				_ManagedFolders.Directory.DefaultView.RowFilter = @"include=true";
				if (_ManagedFolders.Directory.DefaultView.Count == 0)
				{
					MessageBox.Show(
						ResourcesStrings.GetString("NO_SELECTED_DATA_FOLDERS_INCLUDED_TEXT"),
						ResourcesStrings.GetString("NO_SELECTED_DATA_FOLDERS_INCLUDED_CAPTION"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning
						);
				}
				else
				{
					// Only new if called from main menu.
					OpenManagedFolderForm(sender is MenuItem);
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				WinAPI.LockWindowUpdate(IntPtr.Zero);
				CaltetoDiag.ProgTraceLeave();
			}

		}

		/// <summary>
		/// Brings the main window forward again after the folders dialog closes.
		/// </summary>
		private void OnMenuAddFoldersClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				AddFolders();
				BringToFront();
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		/// <summary>
		/// Recomputes the File menu state each time it opens. The batch items need the active child
		/// to be the root, a man_batch folder and an SBT package, and Add is also disabled when a
		/// &lt;user&gt;.SBT child is open. Remove depends only on that folder existing. Program
		/// Update is disabled while any child owns processes. Refresh Trainer needs an active child
		/// that is not .lst and is the root or directly under it; it is disabled for a .trn folder,
		/// or when an open .trn child sits directly under the active folder.
		/// </summary>
		private void OnMenuFileSelect(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				mnuList.Enabled = mnuRefreshTrainer.Enabled = (this.MdiChildren.Length > NO_OPEN_WINDOWS);
				mnuRecent.Enabled = (mnuRecent.MenuItems.Count > 0);
				// The right side of this chained assignment is evaluated once, so all three batch
				// items start with the same enabled state.
				mnuRemoveBatchUser.Enabled = mnuBatchUserBar.Enabled = mnuAddABatchUser.Enabled =
					ActiveMdiChild is frmMainForm
					&& ((frmMainForm) ActiveMdiChild).DataFolderPath == _SelecteDataSpec.NetworkHome
					&& Directory.Exists(Path.Combine(_SelecteDataSpec.NetworkHome, @"man_batch"))
					&& ((frmMainForm) ActiveMdiChild).Packages.ContainsKey("SBT");
				if (mnuAddABatchUser.Enabled)
				{
					bool enableAdd = true;
					foreach(Form item in this.MdiChildren)
					{
						frmMainForm frmApp = (frmMainForm) item;
						// The comparison is case-sensitive, so a child folder whose name differs
						// from the user name only in case does not disable Add.
						if (string.Compare(new DirectoryInfo(frmApp.DataFolderPath).Name, Environment.UserName + @".SBT") == 0)
						{
							enableAdd = false;
							break;
						}
					}
					mnuAddABatchUser.Enabled = enableAdd;
				}
				mnuRemoveBatchUser.Visible = mnuAddABatchUser.Visible;
				mnuRemoveBatchUser.Enabled = Directory.Exists(
					Path.Combine(SelectedRootDataSpec.FullName, Environment.UserName + @".SBT")
					);
				mnuOpen.Enabled = (_ManagedFolders.Directory.Select(@"Include = true").Length > 0);
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			// A separate try keeps the Program Update and Refresh Trainer rules running even when
			// the batch checks above throw.
			try
			{
				mnuProgramUpdate.Enabled = true;
				foreach(Form item in this.MdiChildren)
				{
					frmMainForm frmApp = (frmMainForm) item;
					if (frmApp.OwnProcesses.Count > 0)
					{
						mnuProgramUpdate.Enabled = false;
						break;
					}
				}
				// A direct cast of a null ActiveMdiChild gives null, which the check below
				// handles.
				frmMainForm frmActive = (frmMainForm) this.ActiveMdiChild;
				if (frmActive != null)
				{
					DirectoryInfo activeFolder = new DirectoryInfo(frmActive.DataFolderPath);
					if (mnuList.Enabled)
					{
						mnuRefreshTrainer.Enabled = activeFolder.Extension.ToLower() != ".lst"
							&& (string.Compare(activeFolder.FullName, SelectedRootDataSpec.FullName, true) == 0
							|| string.Compare(activeFolder.Parent.FullName, SelectedRootDataSpec.FullName, true) == 0);
					}
					else
					{
						mnuRefreshTrainer.Enabled = false;
					}
					if (mnuRefreshTrainer.Enabled)
					{
						if (activeFolder.Extension.ToLower() == ".trn")
						{
							mnuRefreshTrainer.Enabled = false;
						}
						else
						{
							foreach(Form item in this.MdiChildren)
							{
								frmMainForm frmApp = (frmMainForm) item;
								DirectoryInfo childFolder = new DirectoryInfo(frmApp.DataFolderPath);
								// Example: with active folder X:\Root\Acme and an open child
								// X:\Root\Acme\Jan.trn, this matches and Refresh Trainer is
								// disabled.
								if (childFolder.Parent.FullName.ToUpper() == activeFolder.FullName.ToUpper()
									&& childFolder.Extension.ToLower() == ".trn")
								{
									mnuRefreshTrainer.Enabled = false;
									break;
								}
							}
						}
					}
				}
				UpdateShownCopy(sender, mnuFile);
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		#region Handle Exit
		private void OnMenuExitClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// Close raises OnFormClosing and OnFormClosed, which stop the monitor and save the
				// window position.
				Close();
			}
			catch (Exception)
			{
				// just ignore for now.
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion
		#region Handle About
		/// <summary>
		/// The monitor is turned off while the modal About box is up and restored afterwards to its
		/// earlier state.
		/// </summary>
		private void OnMenuAboutClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			bool bEnabledMonitor = EnableMonitor;
			frmAbout frm = null;
			EnableMonitor = false;
			try
			{
				frm = new frmAbout();
				frm.ShowDialog();
			}
			catch (Exception)
			{
				// Just ignore
			}
			finally
			{
				EnableMonitor = bEnabledMonitor;
				if (frm != null)
				{
					try
					{
						frm.Dispose();
						frm = null;
					}
					catch(Exception)
					{
						// Just a Dispose failure.
					}
				}
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion

		#region Handle Printer selection

		private void OnMaintainPrintersClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				MaintainPrinters();
			}
			catch (Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}

		#endregion
		#region Handle Program Update
		/// <summary>
		/// After a Yes, any child that owns processes blocks the update with a warning. Otherwise
		/// all children are closed and the usage lock is dropped for the length of the update
		/// dialog, then retaken in its finally even when the dialog throws.
		/// </summary>
		private void OnMenuProgramUpdate(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			if (MessageBox.Show(
				this,
				ResourcesStrings.GetString("PROMPT_PROGRAM_UPDATE"),
				frmProgramUpdate.Operation,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question
				)== DialogResult.Yes
				)
			{
				try
				{
					System.GC.Collect();
					int ProcessCount = 0;
					string selectedPackagePrefix = string.Empty;
					// first check for any running ledgers,journals or DOS emulations.
					if (this.MdiChildren.Length > NO_OPEN_WINDOWS)
					{
						// The active child's package prefix is read before the children are
						// closed, because afterwards there is no active child to ask.
						frmMainForm frm = (frmMainForm) this.ActiveMdiChild;
						if (frm.CurrentPackage != null)
							selectedPackagePrefix = frm.CurrentPackage.PackagePrefix;
						foreach(Form item in this.MdiChildren)
						{
							frmMainForm form  = (frmMainForm) item;
							ProcessCount += form.OwnProcesses.Count;

						}
					}
					if (ProcessCount > 0)
					{
						MessageBox.Show(
							this,
							ResourcesStrings.GetString("OPEN_SESSIONS_TEXT"),
							frmProgramUpdate.Operation,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning
							);
					}
					else
					{
						// Close all MDI forms.
						foreach(Form item in this.MdiChildren)
						{
							frmMainForm frm = (frmMainForm) item;
							try
							{
								frm.Close();
							}
							catch (Exception) {}
						}
						frmProgramUpdate frmUpdate = null;
						this.sbpFolderIcon.Text = "[None]";
						try
						{
							if (_LockFile != null)
							{
								_LockFile.Dispose();
								_LockFile = null;
							}
							frmUpdate = new frmProgramUpdate(
								SelectedRootDataSpec.FullName,
								selectedPackagePrefix
								);
							frmUpdate.ShowDialog(this);
						}
						finally
						{
							if (frmUpdate != null)
							{
								frmUpdate.Dispose();
								frmUpdate = null;
							}
							_LockFile = new UsageLockFile(SelectedRootDataSpec.FullName,FileShare.ReadWrite);
						}
					}
				}
				catch(Exception ex)
				{
					CaltetoDiag.ProcessTopLevelError(ex);
				}
			}
			CaltetoDiag.ProgTraceLeave();
		}

		#endregion
		private void OnMenuFilePopup(object sender, System.EventArgs e)
		{

		}
		/// <summary>
		/// A child closed with Reload set is reopened with the same path and title; errors here are
		/// only traced, because the handler runs during the close.
		/// </summary>
		private void OnMDIChildClosed(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				frmMainForm frm = (frmMainForm) sender;
				if (frm.Reload)
				{
					OpenNewManagedFolderForm(frm.DataFolderPath, frm.DataFolderTitle);
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.TraceError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}
		#region Refresh Trainer
		/// <summary>
		/// Asks for confirmation only when the active child has running processes, then opens the
		/// trainer refresh dialog on the child's books, or reports that there are none. The monitor
		/// is turned on unconditionally at the end; if this window is still in front, the next
		/// timer pass switches it off again.
		/// </summary>
		private void OnRefreshTrainerClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			frmMainForm frm = null;
			EnableMonitor = false;
			try
			{
				if (this.ActiveMdiChild != null)
				{
					frm = (frmMainForm) this.ActiveMdiChild;
					if (frm.OwnProcesses.Count == 0
						|| MessageBox.Show(
							this,
							ResourcesStrings.GetString("PROMPT_REFRSH_TRAINER_TEXT"),
							frmRefreshTrainer.Operation,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question) == DialogResult.Yes)
					{
						BooksFileRecord[] Books = frm.Books;
						if (Books.Length > 0)
						{
							frmRefreshTrainer frmRefresh = new frmRefreshTrainer(
								Books,
								new DirectoryInfo(frm.DataFolderPath),
								frm.DataFolderTitle,
								SelectedRootDataSpec,
								frm.SelectedBooksSuffix);
							try
							{
								frmRefresh.ShowDialog(this);
							}
							finally
							{
								frmRefresh.Dispose();
								frmRefresh = null;
							}
						}
						else
						{
							MessageBox.Show(
								this,
								string.Format(
								ResourcesStrings.GetString("TRAINER_NO_BOOKS_TEXT"),
								frm.DataFolderTitle
								),
								frmRefreshTrainer.Operation,
								MessageBoxButtons.OK,
								MessageBoxIcon.Information
								);
						}
					}
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			EnableMonitor = true;
			CaltetoDiag.ProgTraceLeave();
		}
		#endregion
		#region Handle Closed
		/// <summary>
		/// Saves the window position before _Running and the monitor are reset; errors are only
		/// traced, because the form is already closed.
		/// </summary>
		private void OnFormClosed(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				SaveWindowPosition();
				_Running = false;
				EnableMonitor = false;
				TheApp.MDISavedSize = Size;
			}
			catch (Exception ex)
			{
				CaltetoDiag.TraceError(@"Error " + ex.Message +  " occured while unloading MDI Main Form");
			}
			CaltetoDiag.ProgTraceLeave();
		}

		#endregion
		#region Locked Books

		/// <summary>
		/// Passes the active child's folder as a one-element list; with no active child the cast
		/// result is null and the catch reports the error.
		/// </summary>
		private void OnLockedBooksClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				frmMainForm frmApp = (frmMainForm) this.ActiveMdiChild;
				ShowLockedBooks(new string[] {frmApp.DataFolderPath});
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnUnLockBooksClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				frmMainForm frmApp = (frmMainForm) this.ActiveMdiChild;
				UnLockBooks(new string[] {frmApp.DataFolderPath});
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// The user must pick one locked book, and a Yes to two confirmations is needed, each
		/// defaulting to No. The second confirmation passes "*REALLY*" in format slot 4, and slot 5
		/// warns when another user holds the lock. The manlock record found from BooksSuffix then
		/// has its lock fields blanked and is written back. Failures are retried with 2-second
		/// pauses: the 7th failure rethrows to the outer catch, which reports it.
		/// </summary>
		private void UnLockBooks(string[] PortfolioLocations)
		{
			try
			{
				frmInUseBooks.SelectedLockedBooksDetails selectedBooks;
				DialogResult dlgResult = this.ShowLockedBooks(true, PortfolioLocations, out selectedBooks);
				if (dlgResult == DialogResult.OK)
				{
					dlgResult = DialogResult.Cancel;
					string message = string.Empty;
					// Compared without regard to case, so only a lock held by a different user
					// adds the warning text.
					if (CaltetoDiag.ThisUser.ToUpper() != selectedBooks.LockedBy.ToUpper())
					{
						message = string.Format(
							@"{0} should exit/unlock his/her own Books. Only continue if {0} is logged off the system",
							selectedBooks.LockedBy
							);
					}
					string Confirm = ResourcesStrings.GetString("UNLOCK_BOOKS_PROMPT_TEXT");
					dlgResult = System.Windows.Forms.MessageBox.Show(
						string.Format(
						Confirm,
						selectedBooks.PackageTitle,
						selectedBooks.BooksShortTitle,
						selectedBooks.LockedBy,
						selectedBooks.LockDateTime,
						string.Empty,
						message
						),
						System.Windows.Forms.Application.ProductName,
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2
						);
					if(dlgResult == DialogResult.Yes)
					{
						Confirm = ResourcesStrings.GetString("UNLOCK_BOOKS_PROMPT_TEXT");
						dlgResult = System.Windows.Forms.MessageBox.Show(
							string.Format(
							Confirm,
							selectedBooks.PackageTitle,
							selectedBooks.BooksShortTitle,
							selectedBooks.LockedBy,
							selectedBooks.LockDateTime,
							"*REALLY*",
							message
							),
							System.Windows.Forms.Application.ProductName,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question,
							MessageBoxDefaultButton.Button2
							);
						if (dlgResult == DialogResult.Yes)
						{
							int count = 0;
							while(true)
							{
								try
								{
									using (Manlock manlock = new Manlock(selectedBooks.PortfolioLocation))
									{
										// The record position comes from the book's suffix,
										// decoded by Base36.FromBase36.
										manlock.RecordPosition = Base36.FromBase36(selectedBooks.BooksSuffix);
										manlock.ReadCurrentRecord();
										manlock.LockedBy = string.Empty;
										manlock.LockDateTime = string.Empty;
										manlock.LockedByDos = ' ';
										manlock.Occupied = ' ';
										manlock.WriteRecord();
									}
									string Completed = string.Format(
										ResourcesStrings.GetString("UNLOCK_BOOKS_COMPLETED_TEXT"),
										selectedBooks.PackageTitle,
										selectedBooks.BooksShortTitle
										);
									System.Windows.Forms.MessageBox.Show(
										Completed,
										System.Windows.Forms.Application.ProductName,
										System.Windows.Forms.MessageBoxButtons.OK,
										System.Windows.Forms.MessageBoxIcon.Information
										);
									CaltetoDiag.TraceInfo(Completed);
									break;
								}
								catch(Exception e)
								{
									// count is checked before it is incremented: failures 1 to 6
									// see 0 to 5 and retry, and the 7th sees 6 and throws, after
									// six sleeps of about 12 seconds in total.
									if (count++ > 5)
									{
										throw;
									}
									CaltetoDiag.TraceError(
										string.Format(
											@"Error {0} occured while attempting to reset manlock in {1} for {2} {3} package {4} locked by {5} at {6}, retry count is {7}.",
											e.Message,
											selectedBooks.PortfolioLocation,
											selectedBooks.BooksSuffix,
											selectedBooks.BooksShortTitle,
											selectedBooks.PackagePrefix,
											selectedBooks.LockedBy,
											selectedBooks.LockDateTime,
											count
											)
										);
									System.Threading.Thread.Sleep(2000);
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
		}

		/// <summary>
		/// Display-only form of the locked-books list: no selection is required, and the result is
		/// discarded.
		/// </summary>
		private void ShowLockedBooks(string[] PortfolioLocations)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				frmInUseBooks.SelectedLockedBooksDetails selectedBooks;
				ShowLockedBooks(false, PortfolioLocations, out selectedBooks);
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		#endregion

		/// <summary>
		/// Mono shows a copy of a menu merged into another window, made when that window first showed:
		/// when the copy (Shown) opens, it is brought up to date from the Original.
		/// </summary>
		internal static void UpdateShownCopy(object Shown, MenuItem Original)
		{
			// Clicking the original menu item passes the item itself as the sender, so nothing is
			// rebuilt; only a copy is cleared and merged again from the original.
			if (Shown != Original)
			{
				((MenuItem) Shown).MenuItems.Clear();
				((MenuItem) Shown).MergeMenu(Original);
			}
		}

		/// <summary>
		/// A recent file is named by its folder's path, UTF-8 in base64 with '_' for '/' so that the
		/// name stays one file name; RecentFolder reads the path back.
		/// </summary>
		private static string RecentFileName(string Folder)
		{
			// Example: "C:\P" encodes as "QzpcUA==". Base64 never produces '_', so RecentFolder's
			// swap back is exact, and '=' padding stays in the name.
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Folder)).Replace('/', '_');
		}

		private static string RecentFolder(FileInfo Recent)
		{
			// Names not produced by RecentFileName make FromBase64String throw FormatException;
			// CheckForRecentFolder catches this and deletes such a file.
			return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Recent.Name.Replace('_', '/')));
		}

		/// <summary>
		/// All four locked-books items are enabled exactly when at least one portfolio child is
		/// open.
		/// </summary>
		private void OnUtlitiesSelect(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				mnuUnlockBooksAnyPortfolio.Enabled = mnuLockedBooks.Enabled = mnuUnlockBooks.Enabled = mnuShowAllLockedBooks.Enabled = (this.MdiChildren.Length > NO_OPEN_WINDOWS);
				UpdateShownCopy(sender, mnuUtilities);
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnMySettingsClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			ShowMySettings();
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Returns Cancel and empty details unless the dialog closes with OK. Nothing is shown when
		/// there is no active child. The form is disabled under a wait cursor while the package
		/// table and lock list load, and the finally restores both. When no books are locked, a
		/// message is shown instead of the dialog.
		/// </summary>
		private DialogResult ShowLockedBooks(bool RequiredToSelectBooks, string[] PortfolioLocations, out frmInUseBooks.SelectedLockedBooksDetails SelectedBooks)
		{
			CaltetoDiag.ProgTraceEnter ();
			DialogResult result = DialogResult.Cancel;
			SelectedBooks = new frmInUseBooks.SelectedLockedBooksDetails();
			try
			{
				bool bFrm = (this.ActiveMdiChild != null);
				this.Enabled = false;
				Cursor.Current = Cursors.WaitCursor;
				if (bFrm)
				{
					using (frmInUseBooks frm = new frmInUseBooks(
							 PackagesFile.GetPackagesAsHashTable(SelectedRootDataSpec.FullName),
							 PortfolioLocations,
							 _SelecteDataSpec.NetworkHome,
							 RequiredToSelectBooks
							  )
						)
					{
						if (frm.HasLockedBooks)
						{
							result = frm.ShowDialog(this);
							if (result == DialogResult.OK)
							{
								SelectedBooks = frm.SelectedLockedBooks;
							}
						}
						else
						{
							System.Windows.Forms.MessageBox.Show(
								string.Format(ResourcesStrings.GetString("NO_LOCKED_BOOKS_TEXT")),
								System.Windows.Forms.Application.ProductName,
								MessageBoxButtons.OK,
								MessageBoxIcon.Information
								);
						}
					}
				}
			}
			finally
			{
				this.Enabled = true;
				Cursor.Current = Cursors.Default;
				CaltetoDiag.ProgTraceLeave ();
			}
			return result;
		}

		/// <summary>
		/// Lists locks across every managed portfolio read from disk, including ones not marked
		/// included.
		/// </summary>
		private void OnMenuShowAllLockedBooks(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				frmInUseBooks.SelectedLockedBooksDetails SelectedBooks;
				ShowLockedBooks(false, GetPortfolioFolders(), out SelectedBooks);
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		private void OnMenuClickUnlockBooksAnyPortfolio(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				UnLockBooks(GetPortfolioFolders());
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		#region Handle Menu Add/Remove Batch User

		private void OnMenuAddABatchUserClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			AddABatchUser();
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// Uses &lt;root&gt;\&lt;user&gt;.SBT, asking with different text depending on whether the
		/// folder exists, and creating it on Yes. It then copies man_batch\manbooks.smt into the
		/// folder, replacing any existing copy. The portfolio list is reloaded from disk, the
		/// user's row is marked included, a default title equal to the folder name is replaced, and
		/// the list is saved. If the reload has no row for that path, rows[0] throws and the catch
		/// reports it.
		/// </summary>
		private void AddABatchUser()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string folderName = Environment.UserName + @".SBT";
				DirectoryInfo userRoot = new DirectoryInfo(
					Path.Combine(SelectedRootDataSpec.FullName,folderName)
					);
				DialogResult result = DialogResult.Cancel;
				if (userRoot.Exists)
				{
					result = MessageBox.Show(
						this,
						string.Format(ResourcesStrings.GetString("ADD_BATCH_FACILITIES_TEXT"),Environment.UserName),
						ResourcesStrings.GetString("BATCH_FACILITIES_CAPTION"),
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question
						);
				}
				else
				{
					result = MessageBox.Show(
						this,
						string.Format(ResourcesStrings.GetString("PROVIDE_BATCH_FACILITIES_TEXT"),Environment.UserName),
						ResourcesStrings.GetString("BATCH_FACILITIES_CAPTION"),
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question
						);
					if (result == DialogResult.Yes)
					{
						userRoot.Create();
					}
				}
				if (result == DialogResult.Yes)
				{
					DirectoryInfo templatesFolder = new DirectoryInfo(
						Path.Combine(
						SelectedRootDataSpec.FullName,
						@"man_batch"
						)
						);
					FileInfo templates = new FileInfo(
						Path.Combine(
						templatesFolder.FullName,
						@"manbooks.smt"
						)
						);
					// The template is checked before copying so that the user gets a specific
					// not-found exception, not a generic IO error.
					if (!templates.Exists)
					{
						throw new AccBatchManBooksFileNotFoundException(templates.FullName);
					}
					File.Copy(templates.FullName,Path.Combine(userRoot.FullName,@"manbooks.smt"),true);
					MessageBox.Show(
						this,
						string.Format(ResourcesStrings.GetString("BATCH_FACILITIES_ADDED"),Environment.UserName),
						ResourcesStrings.GetString("BATCH_FACILITIES_CAPTION"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
					/* Sync */
					ManagedDirectories managed = null;
					managed = frmSelectedFolders.FillManagedFolders(SelectedRootDataSpecTitle, SelectedRootDataSpec.FullName);
					DataRow[] rows = null;
					// Single quotes in the path are doubled for filter syntax, as in
					// OpenManagedFolderForm.
					rows = managed.Directory.Select(string.Format("Path='{0}'",userRoot.ToString().Replace("'", "''")));
					rows[0]["Include"] = true;
					if ((string) rows[0]["Title"]  == folderName)
					{
						rows[0]["Title"] = @"Batch Processing";
					}
					SaveManagedFolders(managed);
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>Writes the batch user's portfolio list to folders.dat and takes it as the list File › Open offers.</summary>
		private void SaveManagedFolders(ManagedDirectories managed)
		{
			// Changes are committed before WriteXml, so the file holds plain current rows. The
			// file is the same one OnFormLoad looks for, so the saved list is what the next start
			// loads.
			managed.Directory.AcceptChanges();
			managed.WriteXml(Path.Combine(Path.Combine(TheApp.UserAppRootFolderForWindows, SelectedRootDataSpecTitle), frmSelectedFolders.FOLDERS_FILE_NAME));
			_ManagedFolders = (ManagedDirectories) managed.Copy();
			_ManagedFolders.Directory.DefaultView.Sort = @"Title, Path, Include";
		}

		/// <summary>
		/// After a confirmation that defaults to No, the user's .SBT folder is deleted with all its
		/// contents. The portfolio list is then rebuilt from disk and saved, so File &gt; Open is
		/// brought in line with the folders now on disk.
		/// </summary>
		private void OnMenuRemoveBatchUserClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string folderName = Environment.UserName + @".SBT";
				DirectoryInfo userRoot = new DirectoryInfo(
					Path.Combine(SelectedRootDataSpec.FullName,folderName)
					);
				if (MessageBox.Show(
					this,
					string.Format(@"Are you sure you wish to remove batch facilties for {0}?",Environment.UserName),
					ResourcesStrings.GetString("BATCH_FACILITIES_CAPTION"),
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2
					) == DialogResult.Yes
					)
				{
					userRoot.Delete(true);
					MessageBox.Show(
						this,
						string.Format(@"batch facilties for {0} have been removed.",Environment.UserName),
						ResourcesStrings.GetString("BATCH_FACILITIES_CAPTION"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Information
						);
					/* Sync */
					ManagedDirectories managed = frmSelectedFolders.FillManagedFolders(SelectedRootDataSpecTitle, SelectedRootDataSpec.FullName);
					SaveManagedFolders(managed);
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			CaltetoDiag.ProgTraceLeave();
		}

		#endregion

		/// <summary>
		/// The monitor is off while the restore dialog is modal; it is turned on afterwards,
		/// whatever the dialog's outcome.
		/// </summary>
		private void OnRestoreClick(object sender, System.EventArgs e)
		{
			CaltetoDiag.ProgTraceEnter();
			this.EnableMonitor = false;
			try
			{
				using (frmBooksRestore frm = new frmBooksRestore(SelectedRootDataSpec))
				{
					frm.ShowDialog(this);
				}
			}
			catch(Exception ex)
			{
				CaltetoDiag.ProcessTopLevelError(ex);
			}
			this.EnableMonitor = true;
			CaltetoDiag.ProgTraceLeave();
		}

		/// <summary>
		/// The clicked item can be a copy made by menu merging, which is a plain MenuItem, so the
		/// MRUMenuItem at the same Index in mnuRecent supplies the title and folder.
		/// </summary>
		private void OnRecentClick(object sender, EventArgs e)
		{
			MRUMenuItem menuSender = (MRUMenuItem) mnuRecent.MenuItems[((MenuItem) sender).Index];
			this.DoOpenManagedFolderForm(
				menuSender.Text,
				menuSender.PortfolioFolder
				);
		}

		/// <summary>
		/// Rebuilds the recent menu from the Recent folder, newest write time first, with at most
		/// 10 files examined. A file whose write time equals one already taken is skipped but kept
		/// on disk. A file whose folder no longer exists is deleted and still counts toward the 10,
		/// so fewer than 10 items can appear. Each item's text is the first line of its file.
		/// </summary>
		private void FillMRU()
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				// _Recent stays null when no root was chosen; then the menu is left unchanged.
				if (_Recent != null)
				{
					this.mnuRecent.MenuItems.Clear();
					FileInfo[] recentFiles =  _Recent.GetFiles();
					SortedList sortedFiles = new SortedList(
						new FillMRUOrderComparer(),
						recentFiles.Length);
					foreach(FileInfo recent in recentFiles)
					{
						if (sortedFiles.ContainsKey(recent.LastWriteTime))
						{
							continue;
						}
						sortedFiles.Add(
							recent.LastWriteTime,
							recent
							);
					}

					IDictionaryEnumerator enumFiles = sortedFiles.GetEnumerator();
					for(int file=0; file < 10 && enumFiles.MoveNext(); file++)
					{
						FileInfo recent = (FileInfo) enumFiles.Value;
						string strFolder = RecentFolder(recent);
						if (Directory.Exists(strFolder))
						{
							StreamReader rd = recent.OpenText();
							string strTitle  = rd.ReadLine();
							rd.Close();


							MRUMenuItem item = new MRUMenuItem(strTitle,strFolder,new EventHandler(this.OnRecentClick));
							this.mnuRecent.MenuItems.Add(item);
						}
						else 
						{
							recent.Delete();
						}
					}
					
				}
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
		#region not used
		private void OnMDIChildDeactivate(object sender, EventArgs e)
		{
		}
		#endregion
		#endregion
	}
}
#endregion
