/*
 * Builds update zips with SharpZipLib in a test folder, points the Program Update form at that
 * folder, and drives it through ModalDriver. Update answers the folder browser and, once the
 * update form is shown, Choose records every listed row, ticks the wanted package and clicks
 * Update. Afterwards the tests read the programs folder, the Backup zips, and each books file's
 * RefreshVersion and MenuRefresh through Refresh. These show what was unpacked, backed up and
 * flagged. Message texts come from the same resource sets the forms use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>Utilities › Program Update: update zips listed, programs backed up and replaced, menus flagged.</summary>
	public class ProgramUpdateTests
	{
		private static string Text(string Key)
		{
			return StartTests.ProgramStrings.GetString(Key);
		}

		private static string AdminText(string Key)
		{
			// A new ResourceManager on the frmProgramUpdate assembly is made for each lookup.
			return new System.Resources.ResourceManager("Calteto.EvviRio.Admin.MessageBoxTextStrings", typeof(frmProgramUpdate).Assembly).GetString(Key);
		}

		/// <summary>An update zip with that comment and "name:content" files.</summary>
		private static void WriteUpdate(string Folder, string Name, string Comment, params string[] Files)
		{
			// Each file is split at its first colon, so "NLGPVER.EXE:2:Nominal Ledger 2.0" gives
			// the entry NLGPVER.EXE with content "2:Nominal Ledger 2.0". An entry with no colon
			// makes Substring(0, -1) throw.
			Directory.CreateDirectory(Folder);
			using (ZipOutputStream Zip = new ZipOutputStream(File.Create(Path.Combine(Folder, Name))))
			{
				// The form lists the comment split into version and description, as in
				// "NLG|2|Nominal Ledger 2.0 with MENU changes". The first test's comment mentions
				// MENU changes and its books end up flagged; the last test's comment does not and
				// no flags change.
				Zip.SetComment(Comment);
				foreach (string Entry in Files)
				{
					byte[] Content = Encoding.ASCII.GetBytes(Entry.Substring(Entry.IndexOf(':') + 1));
					Zip.PutNextEntry(new ZipEntry(Entry.Substring(0, Entry.IndexOf(':'))));
					Zip.Write(Content, 0, Content.Length);
				}
			}
		}

		/// <summary>Each books' package, RefreshVersion and MenuRefresh, as "PFX v r".</summary>
		private static string Refresh(string Folder)
		{
			// Records are 1-based and visited in order; a books file with no records gives "". For
			// example, three records give "NLG 2 1;SBT 1 0;NLG 2 1;".
			string Result = "";
			using (ManBooks Books = new ManBooks(Folder))
			{
				for (int i = 1; i <= Books.RecordCount; i++)
				{
					Books.RecordPosition = i;
					Result += Books.PackagePrefix + " " + Books.RefreshVersion + " " + Books.MenuRefresh + ";";
				}
			}
			return Result;
		}

		/// <summary>Answers the folder browser with OK and, once the updates are listed (the form shows
		/// the browser while it loads), lists and ticks them and updates.</summary>
		private static Action<Form> Update(List<string> Listed, string Tick)
		{
			return Dialog =>
			{
				if (Dialog is frmProgramUpdate)
				{
					// Choose waits for Shown because, before that, the form is still showing the
					// browser while it loads the list.
					Dialog.Shown += (Sender, Args) => Choose(Dialog, Listed, Tick);
				}
				else if (Dialog.GetType().Name != "frmProgramUpdateProgress")
				{
					// Every other modal form except the progress form, matched by type name, is
					// taken to be the folder browser and answered OK.
					Dialog.DialogResult = DialogResult.OK;
				}
			};
		}

		private static void Choose(Form Dialog, List<string> Listed, string Tick)
		{
			foreach (ListViewItem Item in Sandbox.Field<ListView>(Dialog, "lvPogramUpdates").Items)
			{
				// The checked state is recorded before this handler ticks anything. The True in
				// the first test's expected NLG row therefore shows that the form ticked it
				// itself.
				List<string> Cells = new List<string> { Item.Checked.ToString() };
				foreach (ListViewItem.ListViewSubItem Cell in Item.SubItems)
				{
					Cells.Add(Cell.Text);
				}
				// Index 0 is the check state and 1 the item text, so this drops the second column
				// from the recorded row.
				Cells.RemoveAt(2);
				Listed.Add(string.Join("|", Cells));
				// |= keeps any tick the form set and adds the one asked for.
				Item.Checked |= Item.Text == Tick;
			}
			Sandbox.Click(Dialog, "cmdUpdate");
		}

		[Fact]
		public void ProgramUpdateBacksUpThenUnpacksTheChosenUpdateAndFlagsItsBooksForNewMenus()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Programs = Path.Combine(Root, "Programs");
				WriteUpdate(Folder.Combine("updates"), "PUNLGexe.zip", "2:Nominal Ledger 2.0 with MENU changes", "NLGPVER.EXE:2:Nominal Ledger 2.0", "NLGnew.dat:new");
				WriteUpdate(Folder.Combine("updates"), "PUSBTexe.zip", "7:Batch 7", "SBTnew.dat:new");
				// This zip is back-dated one day.
				File.SetLastWriteTime(Folder.Combine("updates", "PUSBTexe.zip"), DateTime.Now.AddDays(-1));
				TheApp.LastProgramUpdatePathSelected = Folder.Combine("updates");
				List<string> Listed = new List<string>();
				using (ModalDriver Driver = new ModalDriver(Update(Listed, "NLG"), Text => DialogResult.Yes))
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					Sandbox.Call(Main, "OpenNewManagedFolderForm", Path.Combine(Root, "branch"), "Branch");
					// Selecting Nominal Ledger in the branch window gives the form a current
					// package; NLG then appears already ticked in the listing.
					foreach (Control Package in Sandbox.Field<Panel>(Main.ActiveMdiChild, "panPackages").Controls)
					{
						if (Package.Text == "Nominal Ledger")
						{
							((RadioButton)Package).PerformClick();
						}
					}
					PortfolioTests.MainFileItem(Main, "Open Portfolio");
					Assert.True(Sandbox.Field<MenuItem>(Main, "mnuProgramUpdate").Enabled);
					Sandbox.Click(Main, "mnuProgramUpdate");
					// The update closes every portfolio window before it replaces programs.
					Assert.Empty(Main.MdiChildren);
					Assert.Equal(new string[] { Text("PROMPT_PROGRAM_UPDATE"), string.Format(AdminText("PROMPT_UPDATE_PACKAGES_TEXT"), Environment.NewLine + "NLG"), AdminText("PROGRAM_UPDATES_APPLIED_TEXT") }, Driver.Messages.ToArray());
					Assert.DoesNotContain(Driver.Dialogs, Dialog => Dialog is frmUnexpectedErrorDialog);
				}
				// Only NLG was ticked. Its row shows the new version and description next to the
				// installed "1|Nominal Ledger 1.0", while SBT has no installed columns.
				Assert.Equal(new string[] { "True|NLG|2|Nominal Ledger 2.0 with MENU changes|1|Nominal Ledger 1.0", "False|SBT|7|Batch 7||" }, Listed.ToArray());
				Assert.Equal("2:Nominal Ledger 2.0", File.ReadAllText(Path.Combine(Programs, "NLGPVER.EXE")));
				Assert.Equal("new", File.ReadAllText(Path.Combine(Programs, "NLGnew.dat")));
				Assert.False(File.Exists(Path.Combine(Programs, "SBTnew.dat")));
				// The temporary unpack folder no longer holds the unpacked file.
				Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "EvviRio.tmp", "NLGnew.dat")));

				// One backup zip, named after the current user followed by a space. It holds the
				// four program files, including the replaced NLGPVER.EXE with its old content.
				string Backup = Assert.Single(Directory.GetFiles(Path.Combine(Programs, "Backup")));
				Assert.StartsWith(Environment.UserName + " ", Path.GetFileName(Backup));
				using (ZipFile Zip = new ZipFile(Backup))
				{
					Assert.Equal(4, Zip.Count);
					Assert.Equal("1:Nominal Ledger 1.0", new StreamReader(Zip.GetInputStream(Zip.GetEntry("NLGPVER.EXE"))).ReadToEnd().Trim());
				}
				// Only NLG books, in the root and in the branch, get RefreshVersion 2 and
				// MenuRefresh 1; SBT books keep 1 and 0.
				Assert.Equal("NLG 2 1;SBT 1 0;NLG 2 1;", Refresh(Root));
				Assert.Equal("NLG 2 1;NLG 2 1;NLG 2 1;", Refresh(Path.Combine(Root, "branch")));
				Assert.Equal("SBT 1 0;", Refresh(Path.Combine(Root, "man_batch")));
			}
		}

		[Fact]
		public void WhileSessionsRunProgramUpdateAndAddNewBooksAreOff()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = SessionTests.Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver(null, Text => DialogResult.Yes))
				{
					Form Portfolio = Main.ActiveMdiChild;
					SessionTests.Launch(Portfolio, "NLG", "001", "Ledger", "Main Enquiry");
					PortfolioTests.MainFileItem(Main, "Open Portfolio");
					// PerformSelect and OnPopup run the code that sets the items' Enabled state.
					// The captions are checked first so that a shift in menu positions is caught.
					MenuItem Utilities = Portfolio.MergedMenu.MenuItems[1];
					Utilities.PerformSelect();
					Assert.Equal("Program Update", Utilities.MenuItems[5].Text);
					Assert.False(Utilities.MenuItems[5].Enabled);
					MenuItem File = Portfolio.MergedMenu.MenuItems[2];
					Sandbox.Call(File, "OnPopup", EventArgs.Empty);
					Assert.Equal("Add New Books", File.MenuItems[3].Text);
					Assert.False(File.MenuItems[3].Enabled);
					// Clicking the disabled item still runs its handler; it stops after the prompt
					// with the open-sessions message and closes no windows.
					Utilities.MenuItems[5].PerformClick();
					Assert.Equal(new string[] { Text("PROMPT_PROGRAM_UPDATE"), Text("OPEN_SESSIONS_TEXT") }, Driver.Messages.ToArray());
					Assert.Same(Portfolio, Assert.Single(Main.MdiChildren));
					Assert.Empty(Driver.Dialogs);
					SessionTests.WaitForSessions(Portfolio);
				}
			}
		}

		[Fact]
		public void AFolderWithoutUpdatesSaysSoAndAsksForAnother()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				Directory.CreateDirectory(Folder.Combine("empty"));
				// An empty manbooks.smt leaves the root without books, so the form has no current
				// package.
				File.WriteAllBytes(Path.Combine(Root, "manbooks.smt"), new byte[0]);
				TheApp.LastProgramUpdatePathSelected = Folder.Combine("empty");
				int Browsed = 0;
				Action<Form> Browse = Dialog =>
				{
					if (!(Dialog is frmProgramUpdate))
					{
						// The browser shows its same form again when it asks for another folder.
						Dialog.VisibleChanged += (Sender, Args) => { if (Dialog.Visible) Dialog.BeginInvoke((MethodInvoker)delegate { Browsed++; Dialog.DialogResult = DialogResult.Cancel; }); };
						Browsed++;
						Dialog.DialogResult = DialogResult.OK;
					}
				};
				using (ModalDriver Driver = new ModalDriver(Browse, Text => DialogResult.Yes))
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					Assert.Null(Sandbox.Call(Main.ActiveMdiChild, "get_CurrentPackage"));
					Sandbox.Click(Main, "mnuProgramUpdate");
					Assert.Equal(new string[] { Text("PROMPT_PROGRAM_UPDATE"), AdminText("FOLDER_CONTAINS_NO_UPDATES_TEXT") }, Driver.Messages.ToArray());
					// The browser was answered twice: OK on the empty folder, then Cancel when
					// asked for another.
					Assert.Equal(2, Browsed);
					Assert.Empty(Main.MdiChildren);
					Assert.DoesNotContain(Driver.Dialogs, Dialog => Dialog is frmUnexpectedErrorDialog);
				}
				// Nothing was backed up, so no Backup folder was made.
				Assert.False(Directory.Exists(Path.Combine(Root, "Programs", "Backup")));
			}
		}

		[Fact]
		public void AnUpdateWithoutMenusFlagsNoBooksAndOnlyTheNewestBackupsAreKept()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Backups = Path.Combine(Root, "Programs", "Backup");
				Directory.CreateDirectory(Backups);
				// Eleven old backups with write times on consecutive days; old 1.zip is the
				// oldest.
				for (int Day = 1; Day <= 11; Day++)
				{
					string Old = Path.Combine(Backups, "old " + Day + ".zip");
					File.WriteAllText(Old, "");
					File.SetLastWriteTime(Old, new DateTime(2020, 1, Day));
				}
				WriteUpdate(Folder.Combine("updates"), "PUNLGexe.zip", "2:Nominal Ledger 2.0", "NLGPVER.EXE:2:Nominal Ledger 2.0");
				TheApp.LastProgramUpdatePathSelected = Folder.Combine("updates");
				// The refresh flags of root and branch books before the update, to compare
				// afterwards.
				string Before = Refresh(Root) + Refresh(Path.Combine(Root, "branch"));
				using (ModalDriver Driver = new ModalDriver(Update(new List<string>(), "NLG"), Text => DialogResult.Yes))
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					Sandbox.Click(Main, "mnuProgramUpdate");
					// The third message confirms that the update was applied.
					Assert.Equal(AdminText("PROGRAM_UPDATES_APPLIED_TEXT"), Driver.Messages[2]);
				}
				Assert.Equal(Before, Refresh(Root) + Refresh(Path.Combine(Root, "branch")));
				// Eleven files remain: the new backup and the ten newest old ones. Only the oldest
				// by write time was removed.
				Assert.Equal(11, Directory.GetFiles(Backups).Length);
				Assert.False(File.Exists(Path.Combine(Backups, "old 1.zip")));
				Assert.True(File.Exists(Path.Combine(Backups, "old 2.zip")));
			}
		}
	}
}
