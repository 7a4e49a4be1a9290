/*
 * Tests the main window's portfolio handling on a copied sample root. The areas covered are the
 * availability grid that edits folders.dat, the folder scan that decides which folders are
 * portfolios, lookup-only users, the Open Portfolio chooser, and the recent and toggle lists. The
 * helpers put state on disk before a frmMDIMain is shown and opens portfolios from it: folders.dat
 * in the user's sample settings folder, copied manbooks.smt files, and recent-portfolio files.
 * Dialogs are answered through ModalDriver callbacks that reach private fields by name through
 * Sandbox. LockTests and PortfolioWindowTests reuse several of these helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calteto.EvviRio.Admin;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>The main window's File menu jobs that reach a portfolio: availability, open, recent, toggle.</summary>
	public class PortfolioTests
	{
		/// <summary>folders.dat of the sample root with the given (folder below the root, title, include) rows.</summary>
		internal static void WriteFolders(string Root, params object[] FolderTitleInclude)
		{
			ManagedDirectories Folders = new ManagedDirectories();
			// The arguments come in groups of three: folder, title, include flag. For example ("",
			// "Root", true, "branch", "Branch", false) gives two rows. A count that is not a
			// multiple of three runs past the end of the array, and wrong types fail their casts.
			for (int i = 0; i < FolderTitleInclude.Length; i += 3)
			{
				Folders.Directory.AddDirectoryRow(Path.Combine(Root, (string)FolderTitleInclude[i]), (string)FolderTitleInclude[i + 1], (bool)FolderTitleInclude[i + 2]);
			}
			// The sample settings folder may not exist yet for a new user, so it is created before
			// writing. CreateDirectory does nothing if the folder already exists.
			Directory.CreateDirectory(Path.Combine(TheApp.UserAppRootFolderForWindows, "sample"));
			Folders.WriteXml(Path.Combine(TheApp.UserAppRootFolderForWindows, "sample", frmSelectedFolders.FOLDERS_FILE_NAME));
		}

		/// <summary>A new user on a copy of the sample root, through the security check.</summary>
		internal static string NewUserOnSample(TestFolder Folder)
		{
			// The steps run in order: the user is reset, the sample root is copied and selected
			// under the name "sample", and then the static private CheckGroupFile is invoked.
			Sandbox.NewUser();
			string Root = Sandbox.SampleRoot(Folder);
			Sandbox.SelectRoot(Root, "sample");
			Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
			return Root;
		}

		/// <summary>An item of the main File menu as Mono shows it while a portfolio is active: the
		/// portfolio window's merged copy, opened (selected) first.</summary>
		internal static MenuItem MainFileItem(frmMDIMain Main, string Text)
		{
			// Item 0 of the merged menu is taken as File. PerformSelect raises its Select event
			// before the items are searched.
			MenuItem FileMenu = Main.ActiveMdiChild.MergedMenu.MenuItems[0];
			FileMenu.PerformSelect();
			foreach (MenuItem Item in FileMenu.MenuItems)
			{
				if (Item.Text == Text)
				{
					return Item;
				}
			}
			// A missing item throws with the wanted text as its message.
			throw new ArgumentException(Text);
		}

		private static string[] Texts(Menu.MenuItemCollection Items)
		{
			List<string> Result = new List<string>();
			foreach (MenuItem Item in Items)
			{
				Result.Add(Item.Text);
			}
			return Result.ToArray();
		}

		private static Action<Form> Choose(Func<string> Title)
		{
			// Title is a function, so a test can change its choice between openings. Every row
			// except the matching one is deselected before OK.
			return Open =>
			{
				foreach (ListViewItem Folder in Sandbox.Field<ListView>(Open, "lvFolders").Items)
				{
					Folder.Selected = Folder.Text == Title();
				}
				Sandbox.Click(Open, "cmdOK");
			};
		}

		private static void ClickCell(DataGrid Grid, int Row, int Column)
		{
			// The click lands at the cell's centre: a 100x20 cell at (10,40) is clicked at
			// (60,50). Down and up go through the protected handlers, as a real click would.
			Rectangle Cell = Grid.GetCellBounds(Row, Column);
			MouseEventArgs Click = new MouseEventArgs(MouseButtons.Left, 1, Cell.X + Cell.Width / 2, Cell.Y + Cell.Height / 2, 0);
			Sandbox.Call(Grid, "OnMouseDown", Click);
			Sandbox.Call(Grid, "OnMouseUp", Click);
		}

		/// <summary>Whether the Include cell of the row is painted with a tick.</summary>
		private static bool ShowsTick(DataGrid Grid, int Row)
		{
			Rectangle Cell = Grid.GetCellBounds(Row, 2);
			using (Bitmap Image = new Bitmap(Grid.Width, Grid.Height))
			{
				Grid.DrawToBitmap(Image, new Rectangle(Point.Empty, Grid.Size));
				for (int x = Cell.Left; x < Cell.Right; x++)
				{
					for (int y = Cell.Top; y < Cell.Bottom; y++)
					{
						Color Pixel = Image.GetPixel(x, y);
						// Any dark pixel in the cell counts as the tick, for example pure black
						// with a sum of 0. The first one found returns at once.
						if (Pixel.R + Pixel.G + Pixel.B < 200)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static void CopyPortfolio(string Root, string From, string To)
		{
			Directory.CreateDirectory(Path.Combine(Root, To));
			// Copying only manbooks.smt is enough for the scan to list the new folder, as the
			// availability test shows.
			File.Copy(Path.Combine(Root, From, "manbooks.smt"), Path.Combine(Root, To, "manbooks.smt"));
		}

		private static string[] Rows(ManagedDirectories Folders, string Root)
		{
			List<string> Result = new List<string>();
			foreach (System.Data.DataRowView Row in Folders.Directory.DefaultView)
			{
				// Rows follow the table's DefaultView order. Each path is cut down to the part
				// after the root, so the root's row starts with '|'.
				Result.Add(((string)Row["Path"]).Substring(Root.Length) + "|" + Row["Title"] + "|" + Row["Include"]);
			}
			return Result.ToArray();
		}

		[Fact]
		public void AvailabilityListsThePortfoliosAndKeepsIncludeAndTitleEdits()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				CopyPortfolio(Root, "branch", Path.Combine("branch", "archive"));
				// archive is an ordinary child folder, but man_old is expected to be left out of
				// the listing.
				CopyPortfolio(Root, "branch", Path.Combine("branch", "man_old"));
				string[] Listed = null, Saved = null;
				bool[] Ticks = null;
				using (ModalDriver Driver = new ModalDriver(Portfolios =>
				{
					DataGrid Grid = Sandbox.Field<DataGrid>(Portfolios, "dgManagedFolders");
					Listed = Rows(Sandbox.Field<ManagedDirectories>(Portfolios, "_ManagedFolders"), Root);
					// Each pair of clicks on the Include cells of rows 0 and 1 turns them from
					// False to True, as Saved shows.
					ClickCell(Grid, 0, 2);
					ClickCell(Grid, 0, 2);
					ClickCell(Grid, 1, 2);
					ClickCell(Grid, 1, 2);
					// The title of row 1 is typed into the column's edit box, then another row is
					// clicked so the edit is committed before OK saves.
					ClickCell(Grid, 1, 1);
					((DataGridTextBoxColumn)Grid.TableStyles[0].GridColumnStyles["Title"]).TextBox.Text = "Branch Office";
					ClickCell(Grid, 2, 1);
					Sandbox.Click(Portfolios, "cmdOK");
				}))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Main.Show();
					// On this first start, the grid dialog appears once when the window is shown,
					// with no menu click.
					Assert.Single(Driver.Dialogs);
				}
				// Only the root starts out included.
				Assert.Equal(new string[] { "/branch/archive|archive|False", "/branch|branch|False", "/lookup.lkp|lookup.lkp|False", "|Root|True" }, Listed);

				using (ModalDriver Driver = new ModalDriver(Portfolios =>
				{
					DataGrid Grid = Sandbox.Field<DataGrid>(Portfolios, "dgManagedFolders");
					Saved = Rows(Sandbox.Field<ManagedDirectories>(Portfolios, "_ManagedFolders"), Root);
					Ticks = new bool[] { ShowsTick(Grid, 0), ShowsTick(Grid, 1), ShowsTick(Grid, 2), ShowsTick(Grid, 3) };
					Sandbox.Click(Portfolios, "cmdCancel");
				}))
				using (frmMDIMain Again = new frmMDIMain())
				{
					Again.Show();
					// A second window reopens the grid from mnuAddFolders to read what the first
					// OK saved.
					Sandbox.Click(Again, "mnuAddFolders");
					Assert.Single(Driver.Dialogs);
				}
				Assert.Equal(new string[] { "/branch/archive|archive|True", "/branch|Branch Office|True", "/lookup.lkp|lookup.lkp|False", "|Root|True" }, Saved);
				// Row 2 (lookup.lkp) is still not included and shows no tick, so the painting
				// follows the data.
				Assert.Equal(new bool[] { true, true, false, true }, Ticks);
			}
		}

		[Fact]
		public void ReservedFoldersAndTheirChildrenAreNoPortfolios()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				// These names, and folders below them such as man_batch\\sub, are all missing from
				// Expected.
				foreach (string Reserved in new string[] { "Programs", "backup", "Help", "NETWORK", "man_old", "other.SBT", Path.Combine("branch", "man_x"), Path.Combine("branch", "Backup"), Path.Combine("man_batch", "sub") })
				{
					CopyPortfolio(Root, "branch", Reserved);
				}
				// A folder named after the current user with .SBT is still listed, unlike
				// other.SBT.
				CopyPortfolio(Root, "branch", Environment.UserName + ".SBT");
				CopyPortfolio(Root, "branch", Path.Combine("branch", "sub"));

				string[] Found = Rows(frmSelectedFolders.FillManagedFolders("sample", Root), Root);
				string[] Expected = { "/" + Environment.UserName + ".SBT|" + Environment.UserName + ".SBT|False", "/branch/sub|sub|False", "/branch|branch|False", "/lookup.lkp|lookup.lkp|False", "|Root|True" };
				// Both arrays are sorted ordinally, so the check does not depend on the order
				// FillManagedFolders returns.
				Array.Sort(Found, StringComparer.Ordinal);
				Array.Sort(Expected, StringComparer.Ordinal);
				Assert.Equal(Expected, Found);
			}
		}

		[Fact]
		public void LookupUserSeesAndOpensOnlyTheLookupPortfolios()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				CopyPortfolio(Root, "lookup.lkp", Path.Combine("lookup.lkp", "older"));
				// Writes a 63-byte user security file into Programs, then runs the group check
				// again so the new file takes effect.
				byte[] User = new byte[63];
				for (int i = 0; i < 9; i++)
				{
					User[9 + i] = 1;
					User[i] = (byte)("permitall"[i] - 32 + i);
				}
				User[59] = 9;
				User[60] = 1;
				User[62] = (byte)'L';
				File.WriteAllBytes(Path.Combine(Root, "Programs", "calteto-usr.sec"), User);
				Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
				// All three portfolios are included, yet only Lookup opens, and the grid lists
				// only lookup.lkp and its child.
				WriteFolders(Root, "", "Root", true, "branch", "Branch", true, "lookup.lkp", "Lookup", true);
				string[] Listed = null;
				using (ModalDriver Driver = new ModalDriver(Portfolios =>
				{
					Listed = Rows(Sandbox.Field<ManagedDirectories>(Portfolios, "_ManagedFolders"), Root);
					Sandbox.Click(Portfolios, "cmdCancel");
				}))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Main.Show();
					Assert.Equal("Lookup", Assert.Single(Main.MdiChildren).Text);
					Sandbox.Click(Main, "mnuAddFolders");
				}
				Assert.Equal(new string[] { "/lookup.lkp|Lookup|True", "/lookup.lkp/older|older|False" }, Listed);
			}
		}

		[Fact]
		public void OpenPortfolioAsksAmongSeveralAndBringsAnOpenOneToTheFront()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				// Lookup is not included, so the chooser offers only Branch and Root.
				WriteFolders(Root, "", "Root", true, "branch", "Branch", true, "lookup.lkp", "Lookup", false);
				string Choice = "Branch";
				using (ModalDriver Driver = new ModalDriver(Choose(() => Choice)))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Main.Show();
					// At start Root opens alone, without asking.
					Assert.Equal("Root", Assert.Single(Main.MdiChildren).Text);
					Assert.Empty(Driver.Dialogs);

					MainFileItem(Main, "Open Portfolio").PerformClick();
					Assert.Equal(2, Main.MdiChildren.Length);
					Assert.Equal("Branch", Main.ActiveMdiChild.Text);
					ListView Listed = Sandbox.Field<ListView>(Driver.Dialogs[0], "lvFolders");
					// The chooser lists Branch before Root.
					Assert.Equal(new string[] { "Branch", "Root" }, new string[] { Listed.Items[0].Text, Listed.Items[1].Text });

					// Choosing a portfolio that is already open brings its window to the front; no
					// second window is added.
					Choice = "Root";
					MainFileItem(Main, "Open Portfolio").PerformClick();
					Assert.Equal(2, Main.MdiChildren.Length);
					Assert.Equal("Root", Main.ActiveMdiChild.Text);
					Assert.Equal(2, Driver.Dialogs.Count);
					Assert.All(Driver.Dialogs, Dialog => Assert.IsType<frmOpenManagedFolder>(Dialog));
				}
			}
		}

		[Fact]
		public void OpenWithOneIncludedOpensItAtOnceAndWithNoneGivesTheMessage()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				// Only Branch is included. It opens at start, and Open Portfolio then adds no
				// window and shows no chooser.
				WriteFolders(Root, "", "Root", false, "branch", "Branch", true);
				using (ModalDriver Driver = new ModalDriver())
				{
					using (frmMDIMain Main = new frmMDIMain())
					{
						Main.Show();
						Assert.Equal("Branch", Assert.Single(Main.MdiChildren).Text);
						MainFileItem(Main, "Open Portfolio").PerformClick();
						Assert.Single(Main.MdiChildren);
					}
					Assert.Empty(Driver.Dialogs);
					Assert.Empty(Driver.Messages);

					// With nothing included, no portfolio opens and the no-folders message is
					// shown.
					WriteFolders(Root, "", "Root", false, "branch", "Branch", false);
					using (frmMDIMain Main = new frmMDIMain())
					{
						Main.Show();
						Assert.Empty(Main.MdiChildren);
					}
					Assert.Equal(new string[] { StartTests.ProgramStrings.GetString("NO_SELECTED_DATA_FOLDERS_INCLUDED_TEXT") }, Driver.Messages.ToArray());
				}
			}
		}

		[Fact]
		public void RecentListsTheLastOpenedNewestFirstAndReopensAndToggleListsTheWindows()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				WriteFolders(Root, "", "Root", true, "branch", "Branch", true);
				using (ModalDriver Driver = new ModalDriver(Choose(() => "Branch")))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Main.Show();
					MainFileItem(Main, "Open Portfolio").PerformClick();
					Form Branch = Main.ActiveMdiChild;

					// Recent portfolios are listed newest first: Branch, opened just now, comes
					// before Root.
					Assert.Equal(new string[] { "Branch", "Root" }, Texts(MainFileItem(Main, "Recently Opened &Portfolios").MenuItems));
					MenuItem Toggle = MainFileItem(Main, "Toggle Portfolios");
					// PopulateWindowMenu is called directly to fill the toggle list, which is
					// numbered in opening order.
					Sandbox.Call(Toggle, "PopulateWindowMenu");
					Assert.Equal(new string[] { "&1 Root", "&2 Branch" }, Texts(Toggle.MenuItems));
					Toggle.MenuItems[0].PerformClick();
					Assert.Equal("Root", Main.ActiveMdiChild.Text);

					// After Branch closes, the first recent entry reopens it without the chooser,
					// so only one dialog is ever shown.
					Sandbox.Click(Branch, "mnuClose");
					Assert.Single(Main.MdiChildren);
					MainFileItem(Main, "Recently Opened &Portfolios").MenuItems[0].PerformClick();
					Assert.Equal(2, Main.MdiChildren.Length);
					Assert.Equal("Branch", Main.ActiveMdiChild.Text);
					Assert.Single(Driver.Dialogs);
				}
			}
		}

		[Fact]
		public void RecentPortfoliosOpenedAtTheSameTimeDoNotStopTheOpen()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = NewUserOnSample(Folder);
				WriteFolders(Root, "", "Root", true, "branch", "Branch", true, "lookup.lkp", "Lookup", true);
				string Recent = Path.Combine(TheApp.UserAppRootFolderForWindows, "sample", "Recent Portfolioes");
				DateTime Time = DateTime.Now.AddMinutes(-1);
				foreach (string Opened in new string[] { "branch", "lookup.lkp" })
				{
					// Recent entries are files named by the Base64 of the portfolio path's ASCII
					// bytes, each holding the folder name. Both get the same write time, one
					// minute in the past.
					string Name = Path.Combine(Recent, Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Path.Combine(Root, Opened))));
					File.WriteAllText(Name, Opened + Environment.NewLine);
					File.SetLastWriteTime(Name, Time);
				}
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = new frmMDIMain())
				{
					Main.Show();
					// Equal write times do not stop the start. Root still opens and, being opened
					// last, heads the recent list.
					Assert.Equal("Root", Assert.Single(Main.MdiChildren).Text);
					Assert.Equal("Root", MainFileItem(Main, "Recently Opened &Portfolios").MenuItems[0].Text);
					Assert.Empty(Driver.Dialogs);
				}
			}
		}
	}
}
