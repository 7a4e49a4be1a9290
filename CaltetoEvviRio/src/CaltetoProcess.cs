/*
 * Wraps one launch of an external executable as a Process. The constructor checks its inputs, then
 * builds the extra parameters, the ProcessStartInfo and the extra environment variables in that
 * order, because each step reads fields the step before it set. Run starts the process, logs its
 * arguments and environment, and counts the launch in a static session counter that every instance
 * shares. It then polls the top-level windows for one owned by the new process, so it can retitle
 * that window or, failing that, remove its Close item. The constructor refuses further launches
 * once the counter reaches MAX_STARTED_SESSIONS.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Calteto.EvviRio.Admin;
using Calteto.Diagnostics;
using Calteto.EvviRio;

namespace Calteto.EvviRio
{
	#region class CaltetoProcess
	internal  class CaltetoProcess : Process 
	{
		#region Constructors etc.
		/// <summary>
        /// Creates the Startup information for the dos session, 
        /// and the associated ProcessStartInfo for the process.
		/// </summary>
		/// <param name="Exe">
		/// The physical Fully qualified file name, of the executable to be run. 
        /// This does not include any parameters.
        /// <para>e.g. "C:\app\99_11\QA\BIN\QARUNX.EXE"</para>
		/// </param>
		/// <param name="Node">The menu item that was selected</param>
		/// <param name="Package">Package code</param>
		/// <param name="Books">Books code</param>
		/// <param name="lvi">Listview item.</param>
		/// <param name="DataFolder">Data folder.</param>
		internal CaltetoProcess(string Exe, MenusNode Node,string Package, BooksListItem Books,ListViewItem lvi,DirectoryInfo DataFolder) : base()
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				if (Node==null)
				{
					throw new ApplicationException("Node not supplied");
				}
				if (Books==null)
				{
					throw new ApplicationException("Books not supplied");
				}
				if (Package==null || Package.Trim()==string.Empty)
				{
					throw new ApplicationException("Package not supplied");
				}
				if (Exe==null || Exe.Trim()==string.Empty)
				{
					throw new ApplicationException("Exe not supplied");
				}
				if (lvi==null)
				{
					throw new ApplicationException("List View Item not supplied not supplied");
				}
				if (!File.Exists(Exe))
				{
					throw new AccPackageExeFileNotFoundException(Exe);
				}
				if (DataFolder==null || !DataFolder.Exists)
				{
					throw new DirectoryNotFoundException("Data Folder not found");
				}
				// The counter only rises in Run, so objects that are built but never run do not
				// count; once it reaches 999, every further construction throws.
				if (_SessionsLaunched >= MAX_STARTED_SESSIONS)
				{
					throw new CaltetoToManyProcessesLaunchedException();
				}
				this._Package=Package;
				this._Books=Books;
				this._ExeName=Exe;
				this._Node=Node;
				this._ListViewItem=lvi;
				this._DataFolder=DataFolder.FullName;
				_NodeFullPath=this._Node.FullPath;
                // For package "QA", a books title "Main" and a node path "Ledger\Post", the
                // caption is "QA-Main-Ledger\Post"; ControlerProc later writes it to the new
                // window's title bar.
                ProcessCaption = _Package + "-" + _Books.Title + "-" + _NodeFullPath;

				// BuildParameters must run first because SetupProcessStartUp reads
				// _AdditonalParams, and SetupProcessStartUp must run before
				// SetupEnviromentVariables, which adds to the _StartUp object it creates.
				BuildParameters();
                SetupProcessStartUp();
                SetupEnviromentVariables();
				this.StartInfo=_StartUp;
				// Lets the base Process raise its Exited event when the launched program ends.
				this.EnableRaisingEvents=true;
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}	
		/// <summary>
		/// Drops the references to the node, list item, books and start info, and empties the
		/// logged environment table; the base class then releases the process resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this._StartUp =null;
				this._Node=null;
				this._ExeName=null;
				this._Package=null;
				this._Books=null;
				this._NodeFullPath=null;
				this._ListViewItem=null;
				this._DataFolder=null;
				if (_SetEnvironentVariables!=null)
				{
					_SetEnvironentVariables.Clear();
					_SetEnvironentVariables=null;
				}
			}
			base.Dispose(disposing);
		}

		private void SetupProcessStartUp()
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				// Falls back to false when the "Test" setting is missing or is not a boolean; the
				// failure is only traced.
				bool TestVariable=false;
				try
				{
					TestVariable = (bool)new AppSettingsReader().GetValue("Test",typeof(bool));
				} 
				catch (Exception  x)
				{
					Calteto.Diagnostics.CaltetoDiag.TraceInfo("'Test' Config Value not set reason:- \n" + x.Message);
				}
				// With Test on, cmd.exe is started in place of the executable, but it receives the
				// same argument string.
				_StartUp = new ProcessStartInfo(
					TestVariable==true ? "cmd.exe" : _ExeName);
				// UseShellExecute must be false for the EnvironmentVariables on this start info to
				// be passed to the child process.
				_StartUp.UseShellExecute=false;
				_StartUp.WorkingDirectory=_DataFolder;
				_StartUp.WindowStyle=ProcessWindowStyle.Normal;
				// The arguments are, space separated: the executable's drive (the first two
				// characters of its path, e.g. "C:"), the short-name form of its folder, the
				// package, the books suffix, the session number this launch will get, and the node
				// tag without its first character, followed by "." and the extra parameters with
				// each '=' turned into '+'. For package "QA", suffix "01", no earlier launches,
				// tag "M42" and parameters "a=1", the tail reads "QA 01 1 42.a+1".
				_StartUp.Arguments =	_ExeName.Substring(0,2) + " " + Calteto.Diagnostics.WinAPI.ToShortFileName(new System.IO.FileInfo(_ExeName).Directory.FullName) +  " " + _Package + " " + _Books .Suffix+ " " + (_SessionsLaunched + 1) + " " +
					Node.Tag.ToString().Substring(1) + "." + _AdditonalParams.Replace('=','+');
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}

        private void SetupEnviromentVariables()
        {
            Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
            try
            {
                string LocalDataFolder;
                // Maps the data folder onto the local root. If the data folder is the selected
                // root itself, the local root is used. Otherwise the part of its path beyond the
                // root's length is appended to the local root: with root "D:\Data", local root
                // "C:\Local" and data folder "D:\Data\Co1", the result is "C:\Local\Co1". The data
                // folder is expected to lie under the selected root.
                if (_DataFolder == frmMDIMain.SelectedRootDataSpec.FullName)
                {
                    LocalDataFolder = frmMDIMain.SelectedLocalRootDataSpec.FullName;
                }
                else
                {
                    LocalDataFolder = frmMDIMain.SelectedLocalRootDataSpec.FullName + _DataFolder.Substring(frmMDIMain.SelectedRootDataSpec.FullName.Length);
                    if (!Directory.Exists(LocalDataFolder))
                    {
                        Directory.CreateDirectory(LocalDataFolder);
                    }
                }
                if (!Directory.Exists(LocalDataFolder))
                {
                    Directory.CreateDirectory(LocalDataFolder);
                }
                // Add throws if the inherited environment already holds one of these names; the
                // folder values are passed as short file names.
                _StartUp.EnvironmentVariables.Add("EVVIRIO-DATA", WinAPI.ToShortFileName(_DataFolder));
                _StartUp.EnvironmentVariables.Add("EVVIRIO-HOME_ROOT", WinAPI.ToShortFileName(LocalDataFolder));
                _StartUp.EnvironmentVariables.Add("EVVIRIO-APP_ROOT", WinAPI.ToShortFileName(TheApp.UserAppRootFolderForDOS));
                _StartUp.EnvironmentVariables.Add("CALTETO-VERSION", Application.ProductVersion);

                // Appends the executable's own folder to the end of the inherited PATH, so it is
                // searched after every entry already there.
                _StartUp.EnvironmentVariables["PATH"] = string.Format("{0}{1}{2}",
                    _StartUp.EnvironmentVariables["PATH"],
                    ';',
                    new System.IO.FileInfo(_ExeName).Directory.FullName
                    );
                // Mirrors the same five values, including the final PATH, so Run can log exactly
                // what the child received.
                _SetEnvironentVariables = new Hashtable(5);
                _SetEnvironentVariables.Add("EVVIRIO-DATA", WinAPI.ToShortFileName(_DataFolder));
                _SetEnvironentVariables.Add("EVVIRIO-HOME_ROOT", WinAPI.ToShortFileName(LocalDataFolder));
                _SetEnvironentVariables.Add("EVVIRIO-APP_ROOT", WinAPI.ToShortFileName(TheApp.UserAppRootFolderForDOS));
                _SetEnvironentVariables.Add("PATH", _StartUp.EnvironmentVariables["PATH"]);
                _SetEnvironentVariables.Add("CALTETO-VERSION", Application.ProductVersion);
            }
            finally
            {
                Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
            }
        }
        #endregion
        #region Private/Protected Instance Methode's
        /// <summary>
        /// Removes the Close item from the system menu of the window found for the process; any
        /// failure is traced as a warning, not thrown.
        /// </summary>
        internal void RemoveCloseButton()
		{
			try
			{
				int menu=GetSystemMenu((IntPtr)this._ProcessWindow,false);
				RemoveMenu(menu,(uint)SC_CLOSE,(uint)MF_GRAYED);
			}
			catch (Exception  x)
			{
				CaltetoDiag.TraceWarning("Could not Remove Menu reason " + x.Message);
			}
		}

		[DllImport("user32", SetLastError=true)]
		private static extern int GetSystemMenu(IntPtr hWnd,bool Revert);
		[DllImport("user32", SetLastError=true)]
		private static extern bool RemoveMenu(int hMenu,uint Position,uint Flags);
		[DllImport("user32", SetLastError=true)]
		private static extern int EnableMenuItem(int hMenu,uint Position,uint Flags);
		private void BuildParameters() 
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				// Unless the books' refresh mode is delta, the node must be a CaltetoMenuParamNode
				// or the cast throws; in delta mode the fixed word "menus" replaces the node's
				// parameters.
				if (this._Books.MenuRefresh!=EvviRioStartup.Refresh.delta)
				{
					this._AdditonalParams= ((CaltetoMenuParamNode)_Node).AllParameterStrings;
				}
				else
				{
					this._AdditonalParams="menus" ;
				}
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}

		
		/// <summary>
		/// Callback for EnumWindows: lParam carries the process ID to match. Returning false stops
		/// the enumeration at the first window owned by that process, whose handle is kept in
		/// _ProcessWindow. Errors are traced, and the enumeration goes on.
		/// </summary>
		private bool FindNewProcessWindow(int hWnd,int lParam)
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			bool KeepLooking=true;
			int processID=0;
			try 
			{
				try 
				{
					CaltetoProcesses.GetWindowThreadProcessId((IntPtr)hWnd,ref processID);
					if (processID==lParam) 
					{
						_ProcessWindow=hWnd;
						KeepLooking=false;
					} 
				} 
				catch (Exception  x)
				{
					Calteto.Diagnostics.CaltetoDiag.TraceWarning(x.ToString());
				}
			} 
			finally 
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
			return KeepLooking;
		}
		protected void ControlerProc()
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				try 
				{
					// The delegate is held in a local for the whole of the synchronous EnumWindows
					// calls, so it stays alive while native code calls it.
					CallBack enumWinProc;
					enumWinProc= new CallBack(FindNewProcessWindow);
					// Polls up to 10 times, 100 ms apart, so the wait for the window lasts at most
					// about one second; the loop stops early once a window is found.
					for (int i=0; i<10 && _ProcessWindow==WINDOW_NOT_CREATED ; i++)
					{
						EnumWindows(enumWinProc,this.ProcessID);
						Thread.Sleep(100);
					}
					// Only a process that is still running gets its caption; when SetWindowText
					// returns false, the Close item is removed instead.
					if (!this.HasExited)
					{
						if (this._ProcessWindow==WINDOW_NOT_CREATED)
						{
							CaltetoDiag.TraceWarning("The window handle for Process " + this._ProcessID + " could not be found.");
						}
						if (CaltetoProcesses.SetWindowText(
							new IntPtr(_ProcessWindow),ProcessCaption))
						{
							this._IsCaptionSet=true;
						} 
						else 
						{
							RemoveCloseButton();
						}
					}
				}
				catch (Exception x)
				{
                    CaltetoDiag.ProcessTopLevelError(x);
				}
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}


		delegate bool CallBack(int hwnd, int lParam);
		[DllImport("user32")]
		private static extern int EnumWindows(CallBack lpEnumFunc, int lParam);
		#endregion

		/// <summary>
		/// Called after construction. Resets the window and ID state, starts the process and logs
		/// the environment table, which SetupEnviromentVariables must have filled. It then bumps
		/// the shared counter and records the new count as this session's ID.
		/// </summary>
		internal void Run() 
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				this._ProcessWindow=WINDOW_NOT_CREATED;
				this._IsCaptionSet=false;
				this._ProcessID=NO_PROCESS_HANDLE;
				this.Start();
				StringBuilder sb= new StringBuilder();
				System.Collections.IDictionaryEnumerator en;
				en=_SetEnvironentVariables.GetEnumerator();
				while (en.MoveNext())
				{
					sb.Append(string.Format("{0} = {1}{2}",
						en.Key,en.Value,Environment.NewLine));
				}
                CaltetoDiag.TraceInfo(string.Format("{0} (Process ID={1}) started with {2}{3}{4}", ExeName, Id, _StartUp.Arguments, Environment.NewLine, sb));
                // Session IDs therefore run 1, 2, 3 in launch order. They match the session number
                // placed in the arguments when no other launch happens between construction and
                // Run.
                _SessionsLaunched += 1;
                _SessionID = _SessionsLaunched;
				// ProcessID has to be set before ControlerProc runs, because FindNewProcessWindow
				// matches windows against it; left at zero, no window would match.
				this._ProcessID= Id;//NB better to get ProcessWindow after window has been created.
				ControlerProc();
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}
		#region Public/Internal Instance Properties
		internal static short SessionsLaunched
		{
			get
			{
				return _SessionsLaunched;
			}
		}
		/// <summary>
		/// Returns an empty string when there is no start info, as after Dispose.
		/// </summary>
		internal string CommandLine
		{
			get 
			{
				if (_StartUp!=null)
				{
					return _StartUp.Arguments;
				} 
				else 
				{
					return string.Empty;
				}
			}
		}
		internal ListViewItem ListViewItem
		{
			get 
			{
				return this._ListViewItem;
			}
		}
		internal MenusNode Node
		{
			get 
			{
				return this._Node;
			}
		}
		internal bool IsCaptionSet
		{
			get 
			{
				return this._IsCaptionSet;
			}
		}

		internal int ProcessID
		{
			get 
			{
				return this._ProcessID;
			}
		}
		internal int SessionID
		{
			get
			{
				return this._SessionID;
			}
		}
		internal string Package 
		{
			get 
			{
				return _Package;
			}
		}
		internal BooksListItem Books 
		{
			get 
			{
				return _Books;
			}
		}
		internal int ProcessWindow
		{
			get 
			{
				return this._ProcessWindow;
			}
		}
		internal string NodeText 
		{
			get 
			{
				return this._NodeFullPath;
			}
		}
		internal string ExeName 
		{
			get 
			{
				return this._ExeName;
			}
		}
        #endregion Public/Internal Instance Properties

        #region Private/Protected Instance Fields/Properties
		private const int MF_BYCOMMAND = 0;
		private const int MF_GRAYED = 1;
		/// <summary>
		/// SC_CLOSE is the Win32 system-menu command ID for Close.
		/// </summary>
		private const int SC_CLOSE = 0xF060;
		internal const int MAX_STARTED_SESSIONS = 999;
		public const int ERROR_SUCCESS = 0;
		/// <summary>
		/// Zero marks both "no window found yet" and "no process ID yet".
		/// </summary>
		private const int WINDOW_NOT_CREATED = 0;
		private const int NO_PROCESS_HANDLE = 0;
        /// <summary>
        /// Shared by all instances; only Run changes it, adding one per launch, and the 999 cap
        /// keeps it well inside the range of a short.
        /// </summary>
        private static short _SessionsLaunched = 0;
		private ProcessStartInfo _StartUp=null;
		private int _ProcessID = 0;		
		private bool _IsCaptionSet = false;
		private int _SessionID = 0;
		private int _ProcessWindow = WINDOW_NOT_CREATED; 
		private MenusNode _Node = null;
		private ListViewItem _ListViewItem = null;
		private string _ExeName = null;
		private string _Package = null;
		private BooksListItem _Books = null;
		private string _NodeFullPath = null;
		private string _AdditonalParams = null;
		private string _DataFolder = null;
		private Hashtable _SetEnvironentVariables = null;
		public readonly string ProcessCaption;
		#endregion 
	}
	#endregion
}
