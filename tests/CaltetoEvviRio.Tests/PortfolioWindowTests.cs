/*
 * Checks the portfolio window inside the main window. Its package radio buttons come from
 * Programs\\MANPACKS.SMT, and its Books list has sorting and a first-letter search. The menu tree
 * is built from XML template and per-books files, and the group level can bar books; the Close
 * commands are also checked. Test data is written to disk as fixed-width records or XML before a
 * window opens. Open calls the main window's private OpenNewManagedFolderForm and returns the
 * active child. Tree flattens a TreeView into text so a whole tree can be compared in one
 * assertion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Calteto.EvviRio.Admin;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>The portfolio window: its package buttons, books, menu tree and Close.</summary>
	public class PortfolioWindowTests
	{
		/// <summary>manbooks.smt with one record per "title,prefix[,ignore]".</summary>
		private static void WriteBooks(string Folder, params string[] Books)
		{
			// Each record is 44 ASCII bytes: the title padded to 20, the prefix, 15 spaces, the
			// ignore flag ("N" unless given), a 1 byte and four zero bytes. "Alpha,NLG" gives
			// 20+3+15+1+5 = 44. Record order sets the books number: the fifth record, Payroll, is
			// reported as "005".
			using (FileStream Stream = new FileStream(Path.Combine(Folder, "manbooks.smt"), FileMode.Create))
			{
				foreach (string Book in Books)
				{
					string[] Field = Book.Split(',');
					byte[] Record = Encoding.ASCII.GetBytes(Field[0].PadRight(20) + Field[1] + new string(' ', 15) + (Field.Length > 2 ? Field[2] : "N") + "\u0001\0\0\0\0");
					Stream.Write(Record, 0, 44);
				}
			}
		}

		/// <summary>The main window started with only the root portfolio available, open.</summary>
		private static frmMDIMain StartWithRoot(string Root)
		{
			PortfolioTests.WriteFolders(Root, "", "Root", true);
			frmMDIMain Main = new frmMDIMain();
			Main.Show();
			return Main;
		}

		private static Form Open(frmMDIMain Main, string Folder, string Title)
		{
			// Calls the private opener directly, with no chooser, and takes the new window as the
			// active child.
			Sandbox.Call(Main, "OpenNewManagedFolderForm", Folder, Title);
			return Main.ActiveMdiChild;
		}

		private static RadioButton Package(Form Window, string Title)
		{
			// Matches buttons by their text, the package title. Returns null when no package has
			// that title.
			foreach (Control Button in Sandbox.Field<Panel>(Window, "panPackages").Controls)
			{
				if (Button.Text == Title)
				{
					return (RadioButton)Button;
				}
			}
			return null;
		}

		private static string[] Column(ListView List, int Index)
		{
			List<string> Result = new List<string>();
			foreach (ListViewItem Item in List.Items)
			{
				Result.Add(Item.SubItems[Index].Text);
			}
			return Result.ToArray();
		}

		private static string Tree(TreeNodeCollection Nodes)
		{
			StringBuilder Result = new StringBuilder();
			foreach (TreeNode Node in Nodes)
			{
				// Text and tag are appended together, then any children in parentheses, then ';'.
				// For example, the expected "Ledger.1(Post Journals.1.1;...);" is one node with
				// its children.
				Result.Append(Node.Text).Append(Node.Tag).Append(Node.Nodes.Count > 0 ? "(" + Tree(Node.Nodes) + ")" : "").Append(";");
			}
			return Result.ToString();
		}

		/// <summary>Opens the menus of the books with that suffix from the Books tab, by double-click.</summary>
		private static TreeView OpenBooks(Form Window, string Suffix)
		{
			ListView Books = Sandbox.Field<ListView>(Window, "tvBooks");
			foreach (ListViewItem Item in Books.Items)
			{
				// Selects rows by item text, the books number, then calls the double-click
				// handler, which opens the selected books' menus.
				Item.Selected = Item.Text == Suffix;
			}
			Sandbox.Call(Books, "OnDoubleClick", EventArgs.Empty);
			return Sandbox.Field<TreeView>(Window, "tvMenus");
		}

		[Fact]
		public void PackageButtonsListTheirBooksSortedAndFoundByTheirFirstLetter()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Branch = Path.Combine(Root, "branch");
				// PAY has no package entry and Ignored carries the Y flag, so only the four NLG
				// books are listed.
				WriteBooks(Branch, "Charlie,NLG", "Alpha,NLG", "Bravo,NLG", "Beta,NLG", "Payroll,PAY", "Ignored,NLG,Y");
				// MANPACKS.SMT entries are fixed width: a 3-letter prefix, the title padded to 20
				// and the bitmap name padded to 12. The SBT entry has no bitmap name, so its title
				// is padded over both fields to 32.
				File.WriteAllText(Path.Combine(Root, "Programs", "MANPACKS.SMT"), "NLG" + "Nominal Ledger".PadRight(20) + "nlg.bmp".PadRight(12) + "SBT" + "Batch Processing".PadRight(32));
				new Bitmap(24, 24).Save(Path.Combine(Branch, "nlg.bmp"), ImageFormat.Bmp);
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Form Window = Open(Main, Branch, "Branch");
					// Opening reports the PAY books once, giving the package file path and the
					// books number 005.
					Assert.Equal(new string[] { string.Format(StartTests.ProgramStrings.GetString("NO_PROGRAM_FOR_BOOKS_TEXT"), "Payroll", "PAY", Path.Combine(Root, "Programs", "MANPACKS.SMT"), "005") }, Driver.Messages.ToArray());
					Assert.Equal(24, Package(Window, "Nominal Ledger").Image.Width);
					Assert.False(Package(Window, "Batch Processing").Visible);
					// The SBT button has no bitmap of its own; it gets a 16-pixel image and stays
					// hidden.
					Assert.Equal(16, Package(Window, "Batch Processing").Image.Width);

					ListView Books = Sandbox.Field<ListView>(Window, "tvBooks");
					Package(Window, "Nominal Ledger").PerformClick();
					Assert.Equal("Books [4]", Sandbox.Field<TabPage>(Window, "tabBooks").Text);
					Assert.Equal(new string[] { "Alpha", "Beta", "Bravo", "Charlie" }, Column(Books, 1));

					Books.Items[0].Focused = true;
					string Found = "";
					// Each "b" moves to the next title starting with B and wraps around: Beta,
					// Bravo, then Beta again. "c" and "a" then jump to Charlie and Alpha.
					foreach (char Letter in "bbbca")
					{
						Sandbox.Call(Books, "OnKeyPress", new KeyPressEventArgs(Letter));
						Found += Books.FocusedItem.SubItems[1].Text + " ";
					}
					Assert.Equal("Beta Bravo Beta Charlie Alpha ", Found);

					Sandbox.Call(Books, "OnColumnClick", new ColumnClickEventArgs(0));
					// A click on the number column sorts it descending.
					Assert.Equal(new string[] { "004", "003", "002", "001" }, Column(Books, 0));
					Window.Close();
					ListViewItemComparer.LastSort = SortOrder.Ascending;
					Window = Open(Main, Branch, "Branch");
					Package(Window, "Nominal Ledger").PerformClick();
					// Even with ListViewItemComparer.LastSort set back to Ascending, the reopened
					// window lists the books descending by number.
					Assert.Equal(new string[] { "004", "003", "002", "001" }, Column(Sandbox.Field<ListView>(Window, "tvBooks"), 0));
				}
			}
		}

		[Fact]
		public void BooksOpenTheirMenuTreeWithTipsAndTheTreeMenus()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Form Window = Main.ActiveMdiChild;
					TabControl Tabs = Sandbox.Field<TabControl>(Window, "tabsViews");
					Package(Window, "Nominal Ledger").PerformClick();
					// Opening books 001 switches to the Menus tab and labels it with the portfolio
					// title, books number and books title.
					TreeView Menus = OpenBooks(Window, "001");
					Assert.Same(Sandbox.Field<TabPage>(Window, "tabMenus"), Tabs.SelectedTab);
					Assert.Equal("Root 001-Main Company", Sandbox.Field<Label>(Window, "labSelectedBooks").Text);
					Assert.Equal("Ledger.1(Post Journals.1.1;Main Enquiry.1.2;Year End.1.3;);Reports.2(Day Book.2.1(Print Day Book.2.1.1;);Period Report.2.2(Show Period.2.2.1;););", Tree(Menus.Nodes));

					Tabs.SelectedTab = Sandbox.Field<TabPage>(Window, "tabBooks");
					// Enter in the Books list does the same as the double-click.
					Sandbox.Call(Sandbox.Field<ListView>(Window, "tvBooks"), "OnKeyPress", new KeyPressEventArgs('\r'));
					Assert.Same(Sandbox.Field<TabPage>(Window, "tabMenus"), Tabs.SelectedTab);

					ToolTip Tips = Sandbox.Field<ToolTip>(Window, "FormToolTip");
					TreeNode Ledger = Menus.Nodes[0];
					Rectangle Node = Ledger.Bounds;
					// Moving the mouse over the first node sets the tree's tooltip to that node's
					// tip text.
					Sandbox.Call(Menus, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, Node.X + 2, Node.Y + 2, 0));
					Assert.Equal("Day to day ledger work", Tips.GetToolTip(Menus));
					bool Shown = false;
					Tips.Popup += (Sender, Args) => Shown = Args.AssociatedControl == Menus;
					Sandbox.Call(Menus, "OnMouseEnter", EventArgs.Empty);
					// The tooltip pops up after its delay, so messages are pumped for up to 4
					// seconds, every 20 ms, until Popup fires for the tree.
					for (DateTime Until = DateTime.Now.AddSeconds(4); !Shown && DateTime.Now < Until; System.Threading.Thread.Sleep(20))
					{
						Application.DoEvents();
					}
					Assert.True(Shown);

					Menus.SelectedNode = Ledger;
					// Expand and Collapse act only on the selected node: collapsing Ledger leaves
					// the Reports subtree expanded. Collapse All then closes every level.
					Sandbox.Click(Window, "miTVMenusExpand");
					Assert.True(Ledger.IsExpanded);
					Menus.Nodes[1].ExpandAll();
					Sandbox.Click(Window, "miTVMenusCollapse");
					Assert.False(Ledger.IsExpanded);
					Assert.True(Menus.Nodes[1].Nodes[0].IsExpanded);
					Sandbox.Click(Window, "mnuCollapseAll");
					Assert.False(Menus.Nodes[1].IsExpanded || Menus.Nodes[1].Nodes[0].IsExpanded);

					Sandbox.Click(Window, "mnuTreeNavigation");
					Assert.StartsWith("You may use the mouse and arrow keys for basic navigation around the Tree Menu", Assert.Single(Driver.Messages));
				}
			}
		}

		[Fact]
		public void TheTemplateTakesTheBooksOwnMenusByLinkOrIsTheTextMenus()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Template = Path.Combine(Root, "Programs", "NLGpmnu.sec");
				// NLGpmnu.sec gives the menu structure. The books' own file NLGdxmn.001 then
				// changes template nodes whose link numbers match.
				File.WriteAllText(Template, "<?xml version='1.0'?><!-- menus --><root>"
					+ "<menu link='1' displaytext='Ledger' tooltiptext='t'><menu link='2' displaytext='Post' tooltiptext='t' parameter='pj'/><menu link='3' displaytext='Enquiry' tooltiptext='t'/></menu>"
					+ "<menu link='4' displaytext='Reports' tooltiptext='t'><menu link='5' displaytext='Day Book' tooltiptext='t' parameter_datemax='Y'><menu link='6' displaytext='Print' tooltiptext='t' print='Y'/></menu></menu></root>");
				File.WriteAllText(Path.Combine(Root, "NLGdxmn.001"), "<root barred='N'>"
					+ "<menu link='2' displaytext='Own Post' tooltiptext='own' parameter='op' exclusive='1'/>"
					+ "<menu link='6' displaytext='Own Print' tooltiptext='own'><menu displaytext='Summary' tooltiptext='s' parameter='su'/></menu>"
					+ "<menu displaytext='Unlinked' tooltiptext='u'/><menu link='99' displaytext='Nowhere' tooltiptext='n'/></root>");
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Form Window = Main.ActiveMdiChild;
					Package(Window, "Nominal Ledger").PerformClick();
					TreeView Menus = OpenBooks(Window, "001");
					// Own Post replaces Post, and Own Print replaces Print and brings its child
					// Summary. The unlinked item and link 99, which has no match in the template,
					// do not appear.
					Assert.Equal("Ledger.1(Own Post.1.1;Enquiry.1.2;);Reports.2(Day Book.2.1(Own Print.2.1.1(Summary.2.1.1.1;);););", Tree(Menus.Nodes));
					// The replaced node takes exclusive='1' and its tooltip from the books' own
					// file. Day Book, with parameter_datemax, becomes a date-parameter node.
					CaltetoMenuCommandNode Post = Assert.IsType<CaltetoMenuCommandNode>(Menus.Nodes[0].Nodes[0]);
					Assert.Equal('1', Post.ExclusiveAccess);
					Assert.Equal("own", Post.ToolTipText);
					Assert.IsType<CaltetoMenuParamDate>(Menus.Nodes[1].Nodes[0]);
					Assert.IsType<MenusNode>(Menus.Nodes[1].Nodes[0].Nodes[0]);

					// With the template deleted, books 001 of the branch show a single Text Menus
					// node, books 003 show none, and no message appears.
					File.Delete(Template);
					Window = Open(Main, Path.Combine(Root, "branch"), "Branch");
					Package(Window, "Nominal Ledger").PerformClick();
					Assert.Equal("Text Menus.Text;", Tree(OpenBooks(Window, "001").Nodes));
					Assert.Empty(OpenBooks(Window, "003").Nodes);
					Assert.Empty(Driver.Messages);
				}
			}
		}

		[Fact]
		public void BooksBarredForTheGroupLevelShowTheNoticeAndNoMenus()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				// The private XMLMenusFile property of every books item is set to null before each
				// opening, so each group level is tested on a fresh opening.
				PropertyInfo MenusFile = typeof(MenusNode).Assembly.GetType("Calteto.EvviRio.BooksListItem").GetProperty("XMLMenusFile", BindingFlags.NonPublic | BindingFlags.Instance);
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Form Window = Open(Main, Path.Combine(Root, "branch"), "Branch");
					Package(Window, "Nominal Ledger").PerformClick();
					Label Barred = Sandbox.Field<Label>(Window, "lblBarredText");
					string Shown = "";
					foreach (ushort Level in new ushort[] { 1, 2, 3, 1 })
					{
						TheApp.GroupLevel = Level;
						foreach (ListViewItem Books in Sandbox.Field<ListView>(Window, "tvBooks").Items)
						{
							MenusFile.SetValue(Books, null, null);
						}
						Shown += Level + ":" + OpenBooks(Window, "003").Nodes.Count + (Barred.Visible ? " barred " : " ");
					}
					// Books 003 are barred at levels 1 and 3 but show two top nodes at level 2.
					// Going back to level 1 bars them again.
					Assert.Equal("1:0 barred 2:2 3:0 barred 1:0 barred ", Shown);
					Assert.Equal("** Books are Barred **", Barred.Text);
					// Books 001 are not barred at level 1, and opening them hides the notice.
					Assert.Equal(2, OpenBooks(Window, "001").Nodes.Count);
					Assert.False(Barred.Visible);
				}
			}
		}

		[Fact]
		public void FileCloseAndTheCloseButtonCloseThePortfolioWindow()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = StartWithRoot(Root))
				{
					Form Window = Main.ActiveMdiChild;
					Form Branch = Open(Main, Path.Combine(Root, "branch"), "Branch");
					// The branch window's File menu is item 2 of its merged menu. Its fifth item
					// closes that portfolio and names it by title.
					MenuItem BranchFile = Branch.MergedMenu.MenuItems[2];
					BranchFile.PerformSelect();
					Assert.Equal("&Close Branch", BranchFile.MenuItems[4].Text);
					BranchFile.MenuItems[4].PerformClick();
					Assert.Same(Window, Assert.Single(Main.MdiChildren));
					// cmdClose on the root window closes the last portfolio.
					Sandbox.Click(Window, "cmdClose");
					Assert.Empty(Main.MdiChildren);
					Assert.Empty(Driver.Messages);
				}
			}
		}
	}
}
