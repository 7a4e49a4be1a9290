/*
 * Drives the main window's File menu to add and remove the batch user, whose folder is the Windows
 * account name plus ".SBT" under a sample root. Each test builds a root with
 * PortfolioTests.NewUserOnSample and starts the main form on it through LockTests.StartWithRoot.
 * Message boxes are answered by a ModalDriver that records every text it shows. Results are
 * checked in the live menus and, after the form is disposed, on disk: the books copied from
 * man_batch and the folder list saved under TheApp.UserAppRootFolderForWindows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calteto.EvviRio.Admin;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>The main File menu's batch users: {user}.SBT made from man_batch, and removed.</summary>
	public class BatchUserTests
	{
		/// <summary>
		/// Batch user's folder relative to the root; for an account named N it is N.SBT, so the
		/// expected paths depend on who runs the tests.
		/// </summary>
		private static readonly string UserFolder = Environment.UserName + ".SBT";

		/// <summary>
		/// Loads a program string by key and puts the account name into its {0}, giving the exact
		/// text the program is expected to show this user.
		/// </summary>
		private static string Text(string Key)
		{
			return string.Format(StartTests.ProgramStrings.GetString(Key), Environment.UserName);
		}

		/// <summary>
		/// Opens a folder window through the main form's OpenNewManagedFolderForm and returns
		/// whichever MDI child is active afterwards, which callers take to be the new window.
		/// </summary>
		private static Form Open(frmMDIMain Main, string Folder, string Title)
		{
			Sandbox.Call(Main, "OpenNewManagedFolderForm", Folder, Title);
			return Main.ActiveMdiChild;
		}

		[Fact]
		public void AddABatchUserMakesTheUsersBooksFromManBatchAndIncludesThemAsBatchProcessing()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				// Every message box is answered Yes, so the add goes through without any dialog
				// callback.
				using (ModalDriver Driver = new ModalDriver(null, Text => DialogResult.Yes))
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					MenuItem Add = PortfolioTests.MainFileItem(Main, "Add a &Batch User");
					Assert.True(Add.Enabled);
					// Before the add there is no batch user, so removal must not be offered yet.
					Assert.False(PortfolioTests.MainFileItem(Main, "Remove Batch User").Enabled);
					Add.PerformClick();
					// Exactly two messages, in this order: the offer to provide batch facilities,
					// then the confirmation that they were added.
					Assert.Equal(new string[] { Text("PROVIDE_BATCH_FACILITIES_TEXT"), Text("BATCH_FACILITIES_ADDED") }, Driver.Messages.ToArray());
				}
				// Checked after the main form is disposed: the user's books must be a
				// byte-for-byte copy of the template.
				Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "man_batch", "manbooks.smt")), File.ReadAllBytes(Path.Combine(Root, UserFolder, "manbooks.smt")));
				ManagedDirectories Saved = new ManagedDirectories();
				Saved.ReadXml(Path.Combine(TheApp.UserAppRootFolderForWindows, "sample", frmSelectedFolders.FOLDERS_FILE_NAME));
				// Index 0 throws if the saved folder list has no row for the user's folder, so
				// this line also proves the row was written.
				ManagedDirectories.DirectoryRow Batch = (ManagedDirectories.DirectoryRow)Saved.Directory.Select("Path='" + Path.Combine(Root, UserFolder) + "'")[0];
				Assert.Equal("Batch Processing", Batch.Title);
				Assert.True(Batch.Include);
			}
		}

		[Fact]
		public void RemoveBatchUserDeletesTheUsersFolderOnlyAfterYesAndDropsItsPortfolio()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				// The message callback captures this variable, so changing it between clicks makes
				// the same driver answer Yes, then No, then Yes.
				DialogResult Answer = DialogResult.Yes;
				// Stays null unless some dialog opens; the dialog callback records the folder
				// titles it offers and cancels it.
				string[] Offered = null;
				using (ModalDriver Driver = new ModalDriver(Open =>
				{
					Offered = Sandbox.Field<ListView>(Open, "lvFolders").Items.Cast<ListViewItem>().Select(Item => Item.Text).ToArray();
					Open.DialogResult = DialogResult.Cancel;
				}, Text => Answer))
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					PortfolioTests.MainFileItem(Main, "Add a &Batch User").PerformClick();
					Answer = DialogResult.No;
					PortfolioTests.MainFileItem(Main, "Remove Batch User").PerformClick();
					// Answering No to the removal leaves the folder in place.
					Assert.True(Directory.Exists(Path.Combine(Root, UserFolder)));
					Answer = DialogResult.Yes;
					MenuItem Remove = PortfolioTests.MainFileItem(Main, "Remove Batch User");
					Assert.True(Remove.Enabled);
					Remove.PerformClick();
					Assert.Equal("batch facilties for " + Environment.UserName + " have been removed.", Driver.Messages.Last());
					//	Only the root is left, so Open Portfolio opens it without offering a list
					PortfolioTests.MainFileItem(Main, "Open Portfolio").PerformClick();
					Assert.Null(Offered);
				}
				// Checked after the form is disposed, as is the saved folder list below, which
				// must no longer hold the user's folder.
				Assert.False(Directory.Exists(Path.Combine(Root, UserFolder)));
				ManagedDirectories Saved = new ManagedDirectories();
				Saved.ReadXml(Path.Combine(TheApp.UserAppRootFolderForWindows, "sample", frmSelectedFolders.FOLDERS_FILE_NAME));
				Assert.Empty(Saved.Directory.Select("Path='" + Path.Combine(Root, UserFolder) + "'"));
			}
		}

		[Fact]
		public void AddIsOfferedOnlyAtTheRootWithTheBatchPackageAndNotWhileTheUsersBooksAreOpen()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				// The batch user already exists, with books copied from man_batch, so its folder
				// can be opened below.
				Directory.CreateDirectory(Path.Combine(Root, UserFolder));
				File.Copy(Path.Combine(Root, "man_batch", "manbooks.smt"), Path.Combine(Root, UserFolder, "manbooks.smt"));
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					Form RootWindow = Main.ActiveMdiChild;
					Open(Main, Path.Combine(Root, "branch"), "Branch");
					// With the branch window active rather than the root, Add is not offered.
					Assert.False(PortfolioTests.MainFileItem(Main, "Add a &Batch User").Enabled);
					Open(Main, Path.Combine(Root, UserFolder), "Batch Processing");
					// Back at the root, Add stays disabled because the user's batch books are open
					// in another window.
					RootWindow.Activate();
					Assert.Same(RootWindow, Main.ActiveMdiChild);
					Assert.False(PortfolioTests.MainFileItem(Main, "Add a &Batch User").Enabled);
					Assert.Empty(Driver.Messages);
				}
				// The second start lists only an NLG package and has no user folder, so the
				// missing batch package alone must keep Add disabled.
				RecordFilesTests.WritePackages(Root, "NLG:Nominal Ledger");
				Directory.Delete(Path.Combine(Root, UserFolder), true);
				using (ModalDriver Driver = new ModalDriver())
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					Assert.False(PortfolioTests.MainFileItem(Main, "Add a &Batch User").Enabled);
				}
			}
		}

		[Fact]
		public void AddOverAnExistingFolderAsksToRenewAndWithoutTheTemplateSaysSo()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = PortfolioTests.NewUserOnSample(Folder);
				string Books = Path.Combine(Root, UserFolder, "manbooks.smt");
				Directory.CreateDirectory(Path.Combine(Root, UserFolder));
				// A folder with stale books already present turns the add into a renewal.
				File.WriteAllText(Books, "old");
				using (ModalDriver Driver = new ModalDriver(null, Text => DialogResult.Yes))
				using (frmMDIMain Main = LockTests.StartWithRoot(Root))
				{
					PortfolioTests.MainFileItem(Main, "Add a &Batch User").PerformClick();
					// The first message is the renewal question rather than the offer shown for a
					// new user, and Yes replaces the stale books with the template.
					Assert.Equal(Text("ADD_BATCH_FACILITIES_TEXT"), Driver.Messages[0]);
					Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "man_batch", "manbooks.smt")), File.ReadAllBytes(Books));

					File.Delete(Path.Combine(Root, "man_batch", "manbooks.smt"));
					PortfolioTests.MainFileItem(Main, "Add a &Batch User").PerformClick();
					// With the template deleted, the fourth and last message reports it missing
					// and names the man_batch folder.
					Assert.StartsWith("The batch Manbooks could not be found.", Driver.Messages[3]);
					Assert.Contains(Path.Combine(Root, "man_batch"), Driver.Messages[3]);
					Assert.Equal(4, Driver.Messages.Count);
				}
			}
		}
	}
}
