/*
 * Drives sessions. Start opens the main form as a new user on a copy of the sample root, with test
 * launchers whose exit code comes from environment variables. The portfolio window's handlers are
 * called through Sandbox by name. Launch selects a package, books and menu path with SelectCommand
 * and double-clicks the command. WaitForSessions pumps messages until every session's exit has
 * been handled. Tests then check Manlock and MenuLock records, the launcher.log lines and what
 * ModalDriver recorded. Other test classes reuse Start, Launch, WaitForSessions and LauncherLog.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>Sessions: menu commands launched from a portfolio window, their exit, the launch rules and dates.</summary>
	public class SessionTests
	{
		/// <summary>
		/// The program as a new user starts it on the sample root (named RootName) with the launchers
		/// in place, keeping the portfolios offered, so that the root portfolio opens. Sessions last three seconds.
		/// </summary>
		internal static frmMDIMain Start(TestFolder Folder, out string Root, string RootName = "sample")
		{
			Sandbox.NewUser();
			Root = Sandbox.SampleRoot(Folder);
			if (RootName != "sample")
			{
				// A renamed root is still selected under the title "sample".
				Directory.Move(Root, Folder.Combine(RootName));
				Root = Folder.Combine(RootName);
			}
			Sandbox.PlaceLaunchers(Root);
			Sandbox.SelectRoot(Root, "sample");
			// Runs the static group-file check before the main form exists.
			Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
			Environment.SetEnvironmentVariable("LAUNCHER_SECONDS", "3");
			// These settings are process-wide. Clearing the exit code undoes a value left by an
			// earlier test, such as the 5 set in the exit test.
			Environment.SetEnvironmentVariable("LAUNCHER_EXIT_CODE", null);
			frmMDIMain Main = new frmMDIMain();
			// This driver only answers the portfolio list shown at start-up, with OK, and is
			// disposed once Show returns.
			using (new ModalDriver(Portfolios => Sandbox.Click(Portfolios, "cmdOK")))
			{
				Main.Show();
			}
			return Main;
		}

		internal static Form OpenPortfolio(frmMDIMain Main, string Folder, string Title)
		{
			Sandbox.Call(Main, "OpenNewManagedFolderForm", Folder, Title);
			// Returns the window whose caption is the title, or null if none has it.
			return Array.Find(Main.MdiChildren, Portfolio => Portfolio.Text == Title);
		}

		/// <summary>Shows the menus of the package's books, as a double-click on them does, and selects the command under the captions.</summary>
		internal static TreeView SelectCommand(Form Portfolio, string Package, string Suffix, params string[] Captions)
		{
			((RadioButton)Sandbox.Field<Hashtable>(Portfolio, "m_Packages")[Package]).Checked = true;
			foreach (ListViewItem Books in Sandbox.Field<ListView>(Portfolio, "tvBooks").Items)
			{
				// Selects the matching books and deselects every other row.
				Books.Selected = Books.Text == Suffix;
			}
			Sandbox.Call(Portfolio, "OnTVBooksDblClick", null, EventArgs.Empty);
			TreeView Menus = Sandbox.Field<TreeView>(Portfolio, "tvMenus");
			TreeNodeCollection Nodes = Menus.Nodes;
			foreach (string Caption in Captions)
			{
				// At each level the last node with that caption is selected, and its children are
				// searched for the next caption.
				foreach (TreeNode Node in Nodes)
				{
					if (Node.Text == Caption)
					{
						Menus.SelectedNode = Node;
					}
				}
				Nodes = Menus.SelectedNode.Nodes;
			}
			return Menus;
		}

		internal static void Launch(Form Portfolio, string Package, string Suffix, params string[] Captions)
		{
			Sandbox.Call(Portfolio, "OnTVMenusDoubleClick", SelectCommand(Portfolio, Package, Suffix, Captions), EventArgs.Empty);
		}

		/// <summary>Lets the window handle the sessions' exits until none runs (a minute at most).</summary>
		internal static void WaitForSessions(Form Portfolio)
		{
			ListView Sessions = Sandbox.Field<ListView>(Portfolio, "lvSessions");
			// DoEvents lets the exit handlers run on this thread. The loop gives up after a
			// minute, and the assertions below then fail.
			for (DateTime Limit = DateTime.Now.AddMinutes(1); Sessions.Items.Count > 0 && DateTime.Now < Limit; Thread.Sleep(20))
			{
				Application.DoEvents();
			}
			Assert.Empty(Sessions.Items);
			Assert.Equal("Sessions 0", Sandbox.Field<TabPage>(Portfolio, "tabSessions").Text);
		}

		internal static int SessionNumber(Form Portfolio)
		{
			return (int)Sandbox.Call(Sandbox.Field<ListView>(Portfolio, "lvSessions").Items[0].Tag, "get_SessionID");
		}

		internal static string[] LauncherLog(string Portfolio)
		{
			string Log = Path.Combine(Portfolio, "launcher.log");
			// A missing log means no launcher ran, so an empty array is returned.
			return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
		}

		private static Manlock BooksLock(string Portfolio, long Record)
		{
			// The caller disposes the returned lock.
			Manlock Lock = new Manlock(Portfolio);
			Lock.RecordPosition = Record;
			return Lock;
		}

		[Fact]
		public void DoubleClickStartsASessionThatTheSameCommandOrItsRowBringsForward()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					Form Portfolio = Main.MdiChildren[0];
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					ListView Sessions = Sandbox.Field<ListView>(Portfolio, "lvSessions");
					Assert.Equal("Sessions 1", Sandbox.Field<TabPage>(Portfolio, "tabSessions").Text);
					Assert.Equal("NLG 001 Main Company", Sessions.Items[0].Text);
					using (Manlock Lock = BooksLock(Root, 1))
					{
						// Starting the session claims books record 1 for this user, shared.
						Assert.Equal(CaltetoDiag.ThisUser, Lock.LockedBy);
						Assert.Equal(Manlock.OCCUPIED_BY_CALTETO, Lock.Occupied);
						Assert.Equal(Manlock.NOT_EXCLUSIVE, Lock.Exclusive);
					}
					int Session = SessionNumber(Portfolio);
					Assert.True((bool)Sandbox.Call(Sessions.Items[0].Tag, "get_IsCaptionSet"));

					// Repeating the same command with Enter, or double-clicking its row, brings
					// the running session forward instead of starting another.
					Sandbox.Call(Portfolio, "OnTVMenusKeyDown", null, new KeyEventArgs(Keys.Enter));
					Assert.True((bool)Sandbox.Call(Main, "get_EnableMonitor"));
					Sessions.Items[0].Selected = true;
					Sandbox.Call(Portfolio, "OnLVDoubleClick", null, EventArgs.Empty);
					Assert.Single(Sessions.Items);
					WaitForSessions(Portfolio);
					string Local = TheApp.UserAppRootFolderForDOS;
					// The launcher gets the drive, the programs folder, package, books, session
					// number and menu path. Its working directory and EVVIRIO-DATA are the root,
					// and the home root is the root's name under the local folder.
					Assert.EndsWith(string.Format("args=[{0} {1} NLG 001 {2} 1.2.me] cwd={3} CALTETO-VERSION={4} EVVIRIO-APP_ROOT={5} EVVIRIO-DATA={3} EVVIRIO-HOME_ROOT={6}",
						Root.Substring(0, 2), Path.Combine(Root, "programs"), Session, Root, Application.ProductVersion, Local, Path.Combine(Local, "sample")), Assert.Single(LauncherLog(Root)));
					Assert.Empty(Driver.Messages);
					Assert.Empty(Driver.Dialogs);
					Main.Close();
				}
			}
		}

		[Fact]
		public void SessionExitReleasesItsBooksBlanksItsMenuRecordAndRebuildsChangedMenus()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				// The root's name also occurs earlier in its path (in the test folder's): the local mirror is found below the root.
				using (frmMDIMain Main = Start(Folder, out Root, "calteto"))
				using (ModalDriver Driver = new ModalDriver())
				{
					string Branch = Path.Combine(Root, "branch");
					Form Portfolio = OpenPortfolio(Main, Branch, "branch");
					Environment.SetEnvironmentVariable("LAUNCHER_EXIT_CODE", "5");
					Launch(Portfolio, "NLG", "001", "Ledger", "Account Enquiry");
					TreeView Menus = Sandbox.Field<TreeView>(Portfolio, "tvMenus");
					TreeNode OldMenu = Menus.Nodes[0];
					int Session = SessionNumber(Portfolio);
					int ExitThread = 0;
					((System.Diagnostics.Process)Sandbox.Field<ListView>(Portfolio, "lvSessions").Items[0].Tag).Exited += delegate { ExitThread = Thread.CurrentThread.ManagedThreadId; };
					// While it runs, the package names its menu in smtmenu.smt and changes the books' menus.
					string Mirror = Path.Combine(TheApp.UserAppRootFolderForDOS, "calteto", "branch");
					using (MenuLock Menu = new MenuLock(Mirror))
					{
						Menu.RecordPosition = Session;
						Menu.Suffix = "001";
						Menu.Menu = "1.2";
						Menu.WriteRecord();
					}
					using (ManBooks Books = new ManBooks(Branch))
					{
						Books.RecordPosition = 1;
						// Raising RefreshVersion while the session runs marks the books' menus as
						// changed.
						Books.RefreshVersion++;
						Books.WriteRecord();
					}
					// Selecting other books while the session runs does not stop the rebuild for
					// books 001 on exit.
					SelectCommand(Portfolio, "NLG", "002");

					WaitForSessions(Portfolio);
					Assert.Equal(Thread.CurrentThread.ManagedThreadId, ExitThread);
					Assert.Equal(2, Driver.Messages.Count);
					Assert.Equal(string.Format(StartTests.ProgramStrings.GetString("BOOKS_MENU_STRUCTURE_CHANGED_TEXT"), "Branch Trading"), Driver.Messages[0]);
					Assert.StartsWith(string.Format("Session {0}, (Process ID=", Session), Driver.Messages[1]);
					Assert.Contains("has ended with an Exit Code of 0x5.", Driver.Messages[1]);
					// On exit, books 001 are selected again and the menus are rebuilt as new
					// nodes.
					Assert.Equal("branch 001-Branch Trading", Sandbox.Field<Label>(Portfolio, "labSelectedBooks").Text);
					Assert.Equal("Ledger", Menus.Nodes[0].Text);
					Assert.NotSame(OldMenu, Menus.Nodes[0]);
					using (Manlock Lock = BooksLock(Branch, 1))
					{
						// The books claim is released and the session's menu record is blanked.
						Assert.Equal("", Lock.LockedBy);
					}
					using (MenuLock Menu = new MenuLock(Mirror))
					{
						Menu.RecordPosition = Session;
						Assert.Equal("", Menu.Suffix + Menu.Menu);
					}
					Main.Close();
				}
			}
		}

		[Fact]
		public void InactiveCommandsAndBooksHeldByAnotherUserOrByADosSessionStartNothing()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					Form Portfolio = Main.MdiChildren[0];
					// An inactive command starts nothing and shows no message.
					Launch(Portfolio, "NLG", "001", "Ledger", "Year End");
					Assert.Empty(Driver.Messages);
					using (Manlock Lock = BooksLock(Root, 1))
					{
						Lock.Occupied = Manlock.OCCUPIED_BY_CALTETO;
						Lock.LockedBy = @"OTHER\pc\someone";
						Lock.WriteRecord();
					}
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					using (Manlock Lock = BooksLock(Root, 1))
					{
						Lock.Occupied = Manlock.OCCUPIED_BY_DOS;
						Lock.LockedBy = "";
						Lock.LockedByDos = Manlock.LOCKED_BY_DOS;
						Lock.WriteRecord();
					}
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					Assert.Equal(new string[] {
						new CaltetoBooksInUseException("Main Company", Root, @"OTHER\pc\someone").Message,
						new CaltetoLockedByDosSessionException("Main Company", Root, "").Message }, Driver.Messages.ToArray());
					Assert.Empty(Sandbox.Field<ListView>(Portfolio, "lvSessions").Items);
					Assert.Empty(Sandbox.Field<Hashtable>(Portfolio, "_InUseBooks"));
					Assert.Empty(LauncherLog(Root));
					Main.Close();
				}
			}
		}

		[Fact]
		public void ExclusiveUseOfBooksIsRefusedBothWays()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					Form Portfolio = Main.MdiChildren[0];
					// Post Journals claims the books exclusively.
					Launch(Portfolio, "NLG", "001", "Ledger", "Post Journals");
					using (Manlock Lock = BooksLock(Root, 1))
					{
						Assert.Equal(Manlock.EXCLUSIVE, Lock.Exclusive);
					}
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					Assert.True((bool)Sandbox.Call(Main, "get_EnableMonitor"));
					WaitForSessions(Portfolio);
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					Launch(Portfolio, "NLG", "001", "Ledger", "Post Journals");
					WaitForSessions(Portfolio);
					Assert.Equal(new string[] {
						new CaltetoBooksExclusivlyOpenedException("Main Company", ".1.2", ".1.1").Message,
						new CaltetoExclusiveOpenDeniedException("Main Company", ".1.1").Message }, Driver.Messages.ToArray());
					Assert.Equal(2, LauncherLog(Root).Length);
					Main.Close();
				}
			}
		}

		[Fact]
		public void BooksFlaggedForAMenuRefreshLaunchOnceWithMenusAfterTheMessage()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					string Branch = Path.Combine(Root, "branch");
					Form Portfolio = OpenPortfolio(Main, Branch, "branch");
					Launch(Portfolio, "NLG", "002", "Reports", "Period Report", "Show Period");
					// Books 002 of the branch are flagged for a menu refresh, so their first
					// launch adds .menus to the menu path after the message.
					int Session = SessionNumber(Portfolio);
					// A second launch while the refresh runs is refused.
					Launch(Portfolio, "NLG", "002", "Ledger", "Account Enquiry");
					WaitForSessions(Portfolio);
					Assert.Equal(new string[] {
						string.Format(StartTests.ProgramStrings.GetString("NEED_TO_REFRESH_MENUS_TEXT"), "Branch Refresh"),
						new CaltetoRefreshMenuAlreadyInvokedException().Message }, Driver.Messages.ToArray());
					Assert.Empty(Driver.Dialogs);
					Assert.Contains(string.Format(" NLG 002 {0} 2.2.1.menus] cwd={1} ", Session, Branch), Assert.Single(LauncherLog(Branch)));
					Main.Close();
				}
			}
		}

		[Fact]
		public void ClosingThePortfolioOrExitingIsRefusedWhileSessionsRun()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					Form Portfolio = Main.MdiChildren[0];
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					// Closing the portfolio and exiting are both refused, each with the same
					// message, while the session runs.
					Sandbox.Click(Portfolio, "cmdClose");
					Sandbox.Click(Main, "mnuExit");
					Assert.True(Portfolio.Visible);
					Assert.True(Main.Visible);
					string Refused = StartTests.ProgramStrings.GetString("OPEN_PACKAGES_TEXT");
					Assert.Equal(new string[] { Refused, Refused }, Driver.Messages.ToArray());
					WaitForSessions(Portfolio);
					Sandbox.Click(Portfolio, "cmdClose");
					Assert.Empty(Main.MdiChildren);
					Main.Close();
				}
			}
		}

		[Fact]
		public void ClaimsAreReleasedForTheSessionsBooksWhenItCannotStartOrOtherBooksAreSelected()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					Form Portfolio = Main.MdiChildren[0];
					string Launcher = Path.Combine(Root, "programs", "NLGplnch.Exe");
					// Replacing the launcher with a non-program makes the start fail with the
					// unexpected-error dialog; the claim taken for it is released.
					File.Delete(Launcher);
					File.WriteAllText(Launcher, "not a program");
					Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					Assert.IsType<frmUnexpectedErrorDialog>(Assert.Single(Driver.Dialogs));
					using (Manlock Lock = BooksLock(Root, 1))
					{
						Assert.Equal("", Lock.LockedBy);
					}
					Assert.Empty(Sandbox.Field<Hashtable>(Portfolio, "_InUseBooks"));

					string Branch = Path.Combine(Root, "branch");
					Portfolio = OpenPortfolio(Main, Branch, "branch");
					SelectCommand(Portfolio, "NLG", "001", "Ledger", "Account Enquiry");
					// Claims record 1 for books 001 directly, then selecting books 002 releases
					// it. ResetManLockFile is called again afterwards, and the record stays empty.
					Sandbox.Call(Portfolio, "SetManLockFile", 1L, (short)0);
					SelectCommand(Portfolio, "NLG", "002");
					Sandbox.Call(Portfolio, "ResetManLockFile", 1L);
					using (Manlock Lock = BooksLock(Branch, 1))
					{
						Assert.Equal("", Lock.LockedBy);
					}
					Assert.Empty(Sandbox.Field<Hashtable>(Portfolio, "_InUseBooks"));
					Main.Close();
				}
			}
		}

		[Fact]
		public void DateRangeCommandPassesTheChosenDatesAndOffersThemNextTime()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = Start(Folder, out Root))
				{
					DateTime[] Offered = null;
					string Prompt = null;
					using (ModalDriver Driver = new ModalDriver(ModalDriver.ThenCancel(Dates =>
					{
						DateTimePicker Opening = Sandbox.Field<DateTimePicker>(Dates, "dtpStartDate");
						DateTimePicker Closing = Sandbox.Field<DateTimePicker>(Dates, "dtpClosingDate");
						Prompt = Sandbox.Field<Label>(Dates, "lblPrompt").Text;
						// The first dialog is filled and accepted. The second records the dates it
						// offers and cancels.
						if (Offered == null)
						{
							Offered = new DateTime[0];
							Opening.Value = new DateTime(2025, 1, 1);
							Closing.Value = new DateTime(2025, 12, 31);
							Sandbox.Click(Dates, "cmdOK");
						}
						else
						{
							Offered = new DateTime[] { Opening.Value.Date, Closing.Value.Date };
							Sandbox.Click(Dates, "cmdCancel");
						}
					})))
					{
						Form Portfolio = Main.MdiChildren[0];
						Launch(Portfolio, "NLG", "001", "Reports", "Period Report", "Show Period");
						Assert.IsType<frmDateRangeSelection>(Driver.Dialogs[0]);
						// The prompt shows the caption above the chosen command.
						Assert.Equal("Period Report", Prompt);
						WaitForSessions(Portfolio);
						string Arguments = Assert.Single(LauncherLog(Root));
						// The chosen dates reach the launcher as ds and dc, each followed by day,
						// month and two-digit year.
						Assert.Contains(" 2.2.1.pr.ds010125.dc311225]", Arguments);
						Assert.Contains("ds010125", Arguments);
						Assert.Contains("dc311225", Arguments);

						Launch(Portfolio, "NLG", "001", "Reports", "Period Report", "Show Period");
						// The next launch offers the dates chosen before. Cancelling starts no
						// session and adds no log line.
						Assert.Equal(new DateTime[] { new DateTime(2025, 1, 1), new DateTime(2025, 12, 31) }, Offered);
						Assert.Empty(Sandbox.Field<ListView>(Portfolio, "lvSessions").Items);
						Assert.Single(LauncherLog(Root));
					}
					Main.Close();
				}
			}
		}
	}
}
