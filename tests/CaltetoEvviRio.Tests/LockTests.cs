/*
 * Drives the Utilities menu's locked-books list and unlock commands against a copied sample root.
 * Lock records are written through Manlock before the window starts and are read back after it
 * closes. Each test starts the main window with only the root and selects a menu item. A
 * ModalDriver answers the dialog and the message boxes that item raises, and keeps them for later
 * assertions. Closing wraps the dialog answers so that a failed assertion inside the modal
 * callback is kept and the dialog still closes. Each such failure is then checked with
 * Assert.Empty once the window is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>The Utilities menu's locked books: shown for the portfolio or for all, and unlocked.</summary>
	public class LockTests
	{
		/// <summary>The main window started with only the root portfolio available, open.</summary>
		internal static frmMDIMain StartWithRoot(string Root)
		{
			PortfolioTests.WriteFolders(Root, "", "Root", true);
			frmMDIMain Main = new frmMDIMain();
			Main.Show();
			return Main;
		}

		/// <summary>
		/// Overwrites one lock record. Books is the record position, shown in the list as its books
		/// number (1 gives "001"). Occupied is the lock kind and By is the holder. At is a 12-digit
		/// time that the list shows as a date: "010125120000" becomes 1 Jan 2025 12:00:00 and
		/// "150324093000" becomes 15 Mar 2024 09:30:00. A blank At leaves the date cell empty.
		/// </summary>
		internal static void Lock(string Folder, int Books, char Occupied, string By, string At)
		{
			using (Manlock Locks = new Manlock(Folder))
			{
				Locks.RecordPosition = Books;
				Locks.Occupied = Occupied;
				Locks.LockedBy = By;
				Locks.LockDateTime = At;
				Locks.WriteRecord();
			}
		}

		/// <summary>
		/// Returns the occupied character, holder and time joined together, for example
		/// "DOTHER\\pc\\bob150324093000". A cleared lock reads as a single space.
		/// </summary>
		private static string Held(string Folder, int Books)
		{
			using (Manlock Locks = new Manlock(Folder))
			{
				Locks.RecordPosition = Books;
				return Locks.Occupied + Locks.LockedBy + Locks.LockDateTime;
			}
		}

		/// <summary>The rows of the locked books list, their cells joined by '|'.</summary>
		private static string[] Rows(Form Dialog)
		{
			List<string> Result = new List<string>();
			foreach (ListViewItem Item in Sandbox.Field<ListView>(Dialog, "lvLockedBooks").Items)
			{
				List<string> Cells = new List<string>();
				// SubItems[0] of a ListViewItem is the item's own text, so each row starts with
				// the first column.
				foreach (ListViewItem.ListViewSubItem Cell in Item.SubItems)
				{
					Cells.Add(Cell.Text);
				}
				Result.Add(string.Join("|", Cells));
			}
			return Result.ToArray();
		}

		/// <summary>An answer that records what it throws and closes the dialog in any case.</summary>
		private static Action<Form> Closing(Action<Form> Answer, List<Exception> Errors)
		{
			// Without this wrapper, a thrown assertion would leave the modal dialog open. The
			// error is stored for a later Assert.Empty, and the dialog is cancelled if the answer
			// did not already close it.
			return Dialog =>
			{
				try
				{
					Answer(Dialog);
				}
				catch (Exception Error)
				{
					Errors.Add(Error);
				}
				// Setting DialogResult on a shown modal form closes it. The Visible check skips
				// forms that the answer already closed.
				if (Dialog.Visible)
				{
					Dialog.DialogResult = DialogResult.Cancel;
				}
			};
		}

		/// <summary>
		/// Selects only the rows whose books-number column (subitem 3, e.g. "001") matches Suffix,
		/// and deselects the rest, then presses OK.
		/// </summary>
		private static void Pick(Form Dialog, string Suffix)
		{
			foreach (ListViewItem Item in Sandbox.Field<ListView>(Dialog, "lvLockedBooks").Items)
			{
				Item.Selected = Item.SubItems[3].Text == Suffix;
			}
			Sandbox.Click(Dialog, "cmdOK");
		}

		private static void Utilities(frmMDIMain Main, string Item)
		{
			// Raises the Utilities menu's Select event first, so the Enabled check sees the item
			// as the opened menu would show it.
			Sandbox.Field<MenuItem>(Main, "mnuUtilities").PerformSelect();
			Assert.True(Sandbox.Field<MenuItem>(Main, Item).Enabled);
			Sandbox.Click(Main, Item);
		}

		private static string Prompt(string Books, string By, string At, string Really, string Warning)
		{
			// The format arguments are the package title, the books title, the holder, the lock
			// time, the "*REALLY*" marker of the second question, and the warning used when
			// another user holds the books.
			return string.Format(StartTests.ProgramStrings.GetString("UNLOCK_BOOKS_PROMPT_TEXT"), "Nominal Ledger", Books, By, At, Really, Warning);
		}

		[Fact]
		public void ShowLockedBooksListsTheHeldBooksOfThePortfolioOrOfAll()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Branch = Path.Combine(Root, "branch");
				// Books 1 of the root are held by this user and books 2 of the branch by another
				// holder, so the portfolio list and the all list differ.
				Lock(Root, 1, 'A', CaltetoDiag.ThisUser, "010125120000");
				Lock(Branch, 2, 'D', "OTHER\\pc\\bob", "150324093000");
				List<string[]> Lists = new List<string[]>();
				List<string> Titles = new List<string>();
				List<Exception> Errors = new List<Exception>();
				// One answer serves both menu items. It records the rows and the folder label, and
				// checks that OK is hidden because these dialogs only list.
				using (ModalDriver Driver = new ModalDriver(Closing(Dialog =>
				{
					Lists.Add(Rows(Dialog));
					Titles.Add(Sandbox.Field<Label>(Dialog, "lblDataForder").Text);
					Assert.False(Sandbox.Field<Button>(Dialog, "cmdOK").Visible);
				}, Errors)))
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Utilities(Main, "mnuLockedBooks");
					Utilities(Main, "mnuShowAllLockedBooks");
					Assert.Equal(2, Driver.Dialogs.Count);
					Assert.IsType<frmInUseBooks>(Driver.Dialogs[0]);
					Assert.Empty(Driver.Messages);
				}
				Assert.Empty(Errors);
				string RootRow = "NLG|Nominal Ledger|Main Company|001|" + CaltetoDiag.ThisUser + "|" + new DateTime(2025, 1, 1, 12, 0, 0) + "|" + Root;
				Assert.Equal(new string[] { RootRow }, Lists[0]);
				// The all list also holds the branch row, here ahead of the root row, and its
				// label reads "All" instead of a folder path.
				Assert.Equal(new string[] { "NLG|Nominal Ledger|Branch Refresh|002|OTHER\\pc\\bob|" + new DateTime(2024, 3, 15, 9, 30, 0) + "|" + Branch, RootRow }, Lists[1]);
				Assert.Equal(new string[] { Root, "All" }, Titles.ToArray());
			}
		}

		[Fact]
		public void OnlyBooksHeldByTheManagerOrADosSessionAreListedAndWithNoneTheMessageShows()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				// Records occupied with ' ' or 'E' are not listed, so the first request shows the
				// no-locked-books message instead of a dialog.
				Lock(Root, 1, ' ', "OTHER\\pc\\bob", "150324093000");
				Lock(Root, 2, 'E', "OTHER\\pc\\bob", "150324093000");
				string[] Listed = null;
				using (ModalDriver Driver = new ModalDriver(Dialog => { Listed = Rows(Dialog); Dialog.Close(); }))
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Utilities(Main, "mnuLockedBooks");
					Assert.Equal(new string[] { StartTests.ProgramStrings.GetString("NO_LOCKED_BOOKS_TEXT") }, Driver.Messages.ToArray());
					Assert.Empty(Driver.Dialogs);

					// After the NLG package is registered and books 2 and 3 are locked again with
					// 'D' and 'A', both are listed. Their blank times give empty date cells.
					RecordFilesTests.WritePackages(Root, "NLG:Nominal Ledger");
					Lock(Root, 2, 'D', "OTHER\\pc\\bob", "");
					Lock(Root, 3, 'A', "OTHER\\pc\\bob", "");
					Utilities(Main, "mnuLockedBooks");
					Assert.Single(Driver.Dialogs);
				}
				// Books 2 of the root are listed under SBT with the placeholder title "**???**",
				// and books 3 under NLG.
				Assert.Equal(new string[] { "NLG|Nominal Ledger|Closed Company|003|OTHER\\pc\\bob||" + Root, "SBT|**???**|Batch Jobs|002|OTHER\\pc\\bob||" + Root }, Listed);
			}
		}

		[Fact]
		public void EachColumnClickSortsTheOtherWayAndBlankLockDatesComeFirst()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Branch = Path.Combine(Root, "branch");
				Lock(Root, 1, 'A', "amy", "010125120000");
				Lock(Branch, 2, 'D', "bob", "150324093000");
				Lock(Branch, 3, 'A', "cid", "");
				List<string> Orders = new List<string>();
				List<Exception> Errors = new List<Exception>();
				using (ModalDriver Driver = new ModalDriver(Closing(Dialog =>
				{
					ListView List = Sandbox.Field<ListView>(Dialog, "lvLockedBooks");
					// Clicks the lock-time column (5) twice, then the books-title column (2). The
					// holder order flips on every click: cid (blank time), bob (2024), amy (2025)
					// ascending, with the blank time first.
					foreach (int Column in new int[] { 5, 5, 2 })
					{
						// The protected column-click handler is called directly, as a header click
						// would do. The order is then read from the holder column (subitem 4).
						Sandbox.Call(List, "OnColumnClick", new ColumnClickEventArgs(Column));
						string Order = "";
						foreach (ListViewItem Item in List.Items)
						{
							Order += Item.SubItems[4].Text + " ";
						}
						Orders.Add(Order);
					}
				}, Errors)))
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Utilities(Main, "mnuShowAllLockedBooks");
				}
				Assert.Empty(Errors);
				Assert.Equal(new string[] { "cid bob amy ", "amy bob cid ", "cid bob amy " }, Orders.ToArray());
			}
		}

		[Fact]
		public void UnlockClearsTheChosenLockAfterTwoConfirmations()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				Lock(Root, 1, 'A', CaltetoDiag.ThisUser, "010125120000");
				Lock(Root, 3, 'D', CaltetoDiag.ThisUser, "020125120000");
				// Every message box is answered Yes, so both confirmations pass. The dialog answer
				// selects books 001 only.
				using (ModalDriver Driver = new ModalDriver(Dialog => Pick(Dialog, "001"), Text => DialogResult.Yes))
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Utilities(Main, "mnuUnlockBooks");
					// Unlocking uses the same dialog as listing, but with OK shown.
					Assert.True(Sandbox.Field<Button>(Driver.Dialogs[0], "cmdOK").Visible);
					string At = new DateTime(2025, 1, 1, 12, 0, 0).ToString();
					// Because this user holds the books, both prompts have no warning, and a
					// completion message follows.
					Assert.Equal(new string[] {
						Prompt("Main Company", CaltetoDiag.ThisUser, At, "", ""),
						Prompt("Main Company", CaltetoDiag.ThisUser, At, "*REALLY*", ""),
						string.Format(StartTests.ProgramStrings.GetString("UNLOCK_BOOKS_COMPLETED_TEXT"), "Nominal Ledger", "Main Company") }, Driver.Messages.ToArray());
				}
				// Books 1 are cleared to a blank record. Books 3 were not selected and keep their
				// 'D' lock.
				Assert.Equal(" ", Held(Root, 1));
				Assert.Equal('D', Held(Root, 3)[0]);
			}
		}

		[Fact]
		public void UnlockOfAnotherUsersBooksWarnsAndANoKeepsTheLock()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Branch = Path.Combine(Root, "branch");
				Lock(Branch, 2, 'D', "OTHER\\pc\\bob", "150324093000");
				// The first prompt is answered Yes and the "*REALLY*" prompt No.
				using (ModalDriver Driver = new ModalDriver(Dialog => Pick(Dialog, "002"), Text => Text.Contains("*REALLY*") ? DialogResult.No : DialogResult.Yes))
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					// This item reaches the branch's books even though only the root window is
					// open.
					Utilities(Main, "mnuUnlockBooksAnyPortfolio");
					string At = new DateTime(2024, 3, 15, 9, 30, 0).ToString();
					string Warning = "OTHER\\pc\\bob should exit/unlock his/her own Books. Only continue if OTHER\\pc\\bob is logged off the system";
					Assert.Equal(new string[] {
						Prompt("Branch Refresh", "OTHER\\pc\\bob", At, "", Warning),
						Prompt("Branch Refresh", "OTHER\\pc\\bob", At, "*REALLY*", Warning) }, Driver.Messages.ToArray());
				}
				// The second No leaves the record exactly as it was written.
				Assert.Equal("DOTHER\\pc\\bob150324093000", Held(Branch, 2));
			}
		}
	}
}
