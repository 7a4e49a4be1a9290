/*
 * Tests three ways books are copied between folders: Copy To Last into a new last-year folder,
 * Refresh Trainer into trainer.trn, and Add New Books from a zipped update. Dialogs and message
 * boxes are answered through the callbacks given to Answering, and the shared helpers come from
 * BackupRestoreTests through the static import. Outcomes are checked from the shown messages and,
 * once the main form closes, from the exact file names, bytes and lock holders left on disk.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Calteto.EvviRio.Tests.BackupRestoreTests;

namespace Calteto.EvviRio.Tests
{
	/// <summary>Copy To Last, Refresh Trainer and Add New Books: books copied into another folder or from an update.</summary>
	public class CopyTrainerNewBooksTests
	{
		/// <summary>
		/// Top-level file names only, sorted ordinally so expected lists are stable: uppercase
		/// sorts before lowercase, so NLGDLEDG.001 precedes NLGdcomp.000, and manbooks.smt follows
		/// every NLG name.
		/// </summary>
		private static string[] Files(string Folder)
		{
			return Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(Name => Name, StringComparer.Ordinal).ToArray();
		}

		/// <summary>Ticks the books of Suffix in a copy dialog and presses its Refresh button.</summary>
		private static string TickAndCopy(Form Copy, string Suffix)
		{
			ListViewItem Item = Row(Sandbox.Field<ListView>(Copy, "lvBooks"), Suffix);
			Item.Checked = true;
			// The dialog's OK button must be enabled once a book is ticked; the click then runs
			// the copy.
			Assert.True(Sandbox.Field<Button>(Copy, "cmdOK").Enabled);
			Sandbox.Click(Copy, "cmdOK");
			// The row's third column goes back to the caller, which builds the expected completion
			// message from it.
			return Item.SubItems[2].Text;
		}

		[Fact]
		public void CopyToLastCopiesTheTickedBooksIntoANewLastYearFolderWithAFreeLock()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Last = Path.Combine(Root, "2025.lst");
				string Title = null;
				using (ModalDriver Driver = Answering(Dialog =>
				{
					// One callback serves both the book list and the prompt for the new folder's
					// name.
					if (Dialog is frmCopyToLast)
					{
						//	Copy To Last takes one book: ticking another moves the tick
						Row(Sandbox.Field<ListView>(Dialog, "lvBooks"), "002").Checked = true;
						Title = TickAndCopy(Dialog, "001");
					}
					else
					{
						// Typing 2025 is expected to produce the folder 2025.lst under the root,
						// held in Last.
						Sandbox.Field<TextBox>(Dialog, "txtFolderName").Text = "2025";
						Sandbox.Click(Dialog, "cmdOK");
					}
				}, Message => Message.Contains("Yes-Root") || Is(Message, "PROMPT_COPY_BOOKS_REFRESH_PART_ONE_TEXT") ? DialogResult.Yes : DialogResult.OK))
				using (frmMDIMain Main = OpenRoot(Root, Driver))
				{
					Sandbox.Click(Main.MdiChildren[0], "mnuCopyToLast");

					Assert.Null(Failure);
					Assert.Equal(Text("COPY_BOOKS_COMPLETED_TEXT", Title + Environment.NewLine, Last, "Copy to Last", "Last Year Folder"), Driver.Messages.Last());
					Main.Close();
				}
				// Only the suffix-001 books arrive, alongside NLGdparm, the .000 file and the two
				// .smt files; no 002 file is present, so the earlier tick was moved.
				Assert.Equal(new string[] { "NLGDLEDG.001", "NLGDTRAN.001", "NLGdcomp.000", "NLGdparm", "NLGdtit.001", "NLGdxmn.001", "manbooks.smt", "manlock.smt" }, Files(Last));
				Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "NLGDLEDG.001")), File.ReadAllBytes(Path.Combine(Last, "NLGDLEDG.001")));
				Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "manbooks.smt")), File.ReadAllBytes(Path.Combine(Last, "manbooks.smt")));
				// Book 1 has an empty holder in both folders, so the copy leaves its lock free on
				// each side.
				Assert.Equal(new string[] { "", "" }, new string[] { Holder(Root, 1), Holder(Last, 1) });
			}
		}

		[Fact]
		public void RefreshTrainerCopiesTheTickedBooksIntoTheTrainerAndNamesThemByTitle()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Trainer = Path.Combine(Root, "trainer.trn");
				string Title = null;
				using (ModalDriver Driver = Answering(Dialog => Title = TickAndCopy(Dialog, "002"),
					Message => Is(Message, "PROMPT_REFRESH_TRAINER_PART_ONE_TEXT") ? DialogResult.Yes : DialogResult.OK))
				using (frmMDIMain Main = OpenRoot(Root, Driver))
				{
					Sandbox.Click(Main, "mnuRefreshTrainer");

					Assert.Null(Failure);
					Assert.Equal(Text("RESTORE_TRAINER_COMPLETED_TEXT", Title + Environment.NewLine, Trainer), Driver.Messages.Last());
					Main.Close();
				}
				// The trainer then holds only the SBT files of suffix 002 plus the shared ones.
				Assert.Equal(new string[] { "SBTDJOBS.002", "SBTdcomp.000", "SBTdparm", "SBTdtit.002", "manbooks.smt", "manlock.smt" }, Files(Trainer));
				Assert.Equal(new string[] { "", "" }, new string[] { Holder(Root, 2), Holder(Trainer, 2) });
			}
		}

		[Fact]
		public void RefreshTrainerOverwritesNoBooksThatAManagerOrADosSessionHolds()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Trainer = Path.Combine(Root, "trainer.trn");
				Directory.CreateDirectory(Trainer);
				File.WriteAllText(Path.Combine(Trainer, "NLGDLEDG.001"), "the trainer's own");
				// Each pass holds book 1 of the trainer under one of the two occupant codes and
				// runs the copy directly through its progress form.
				foreach (char Occupied in new char[] { 'A', 'D' })
				{
					LockTests.Lock(Trainer, 1, Occupied, "DOS session", "");
					Hashtable Books = new Hashtable();
					Books.Add("001", Record("NLG", "001"));
					using (ModalDriver Driver = Answering(null, Message => DialogResult.OK))
					using (frmRefreshTrainerProgress Progress = new frmRefreshTrainerProgress(new DirectoryInfo(Trainer), Books, Root, "Trainer Files"))
					{
						// The progress form must not end with OK while the book is held; waiting
						// for its worker keeps the file checks below from racing it.
						Assert.NotEqual(DialogResult.OK, Progress.ShowDialog());
						Sandbox.Call(Progress, "WaitForWorkerToEnd");
					}
					// The held book is neither overwritten nor joined by the other 001 file.
					Assert.Equal("the trainer's own", File.ReadAllText(Path.Combine(Trainer, "NLGDLEDG.001")));
					Assert.False(File.Exists(Path.Combine(Trainer, "NLGDTRAN.001")));
				}
			}
		}

		/// <summary>An smupdate.smt record: suffix, package prefix, short title and package title, as bytes.</summary>
		private static byte[] Update(string Suffix, string Prefix, byte[] ShortTitle)
		{
			// For a three-letter suffix and prefix the record is 46 bytes: suffix at 0 to 2,
			// prefix at 3 to 5, short title from 6, and the package title padded to 20 at 26 to
			// 45. The title is copied as raw bytes, so Café ledger fills 12 of its 20 bytes while
			// the record stays 46 long and the next one still starts at 46.
			byte[] Record = Encoding.ASCII.GetBytes(Suffix + Prefix + new string(' ', 40));
			ShortTitle.CopyTo(Record, 6);
			Encoding.ASCII.GetBytes("Ledger".PadRight(20)).CopyTo(Record, 26);
			return Record;
		}

		[Fact]
		public void AddNewBooksUnpacksTheNewBooksOfAnUpdateIntoThePortfolioAndReloadsIt()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Updates = Folder.Combine("updates");
				Directory.CreateDirectory(Updates);
				byte[] Ledger = File.ReadAllBytes(Path.Combine(Root, "NLGDLEDG.001"));
				using (ZipOutputStream Zip = new ZipOutputStream(File.Create(Path.Combine(Updates, "SM0001.zip"))))
				{
					//	The first title has a two-byte UTF-8 sequence, which must not move the records after it
					byte[][] Records = { Update("001", "NLG", Encoding.UTF8.GetBytes("Caf\u00e9 ledger")), Update("003", "NLG", Encoding.ASCII.GetBytes("New ledger")),
						Update("000", "NLG", new byte[0]) };
					// The zip holds the concatenated records as smupdate.smt, three files for the
					// new book 003, and a replacement for the existing ledger 001.
					foreach (Tuple<string, byte[]> Entry in new Tuple<string, byte[]>[] { Tuple.Create("smupdate.smt", Records.SelectMany(Record => Record).ToArray()),
						Tuple.Create("NLGDLEDG.003", new byte[] { 3 }), Tuple.Create("NLGDTRAN.003", new byte[] { 4 }), Tuple.Create("NLGdtit.003", new byte[] { 5 }), Tuple.Create("NLGDLEDG.001", new byte[] { 1 }) })
					{
						Zip.PutNextEntry(new ZipEntry(Entry.Item1));
						Zip.Write(Entry.Item2, 0, Entry.Item2.Length);
					}
				}
				TheApp.LastProgramUpdatePathSelected = Updates;
				using (ModalDriver Driver = Answering(Dialog =>
				{
					Sandbox.Field<ListView>(Dialog, "lvUpdates").Items[0].Selected = true;
					Sandbox.Click(Dialog, "cmdOK");
				}, Message => Message.StartsWith("You are about to install books") ? DialogResult.Yes : DialogResult.OK))
				using (frmMDIMain Main = OpenRoot(Root, Driver))
				{
					Sandbox.Click(Main.MdiChildren[0], "mnuAddNewBooks");

					Assert.Null(Failure);
					// Three messages in all; the second refuses to overwrite the book titled from
					// record 001, and the third is the summary.
					Assert.Equal(3, Driver.Messages.Count);
					Assert.Contains("cannot be overwritten with New Books for Caf", Driver.Messages[1]);
					Assert.StartsWith("Add Books process complete.\nThere were 0 Books", Driver.Messages[2]);
					// After the reload the single portfolio window lists books 001 and 003, in
					// that order.
					Assert.Equal(new string[] { "001", "003" }, Sandbox.Field<ListView>(Main.MdiChildren.Single(), "tvBooks").Items.Cast<ListViewItem>().Select(Item => Item.Text));
					Main.Close();
				}
				//	Neither the dialog that lists the update nor the import leaves it open
				File.Open(Path.Combine(Updates, "SM0001.zip"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
				Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(Root, "NLGDLEDG.003")));
				Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(Root, "NLGDTRAN.003")));
				Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(Path.Combine(Root, "NLGdtit.003")));
				// The existing ledger keeps its original bytes, not the one-byte copy from the
				// zip.
				Assert.Equal(Ledger, File.ReadAllBytes(Path.Combine(Root, "NLGDLEDG.001")));
				using (ManBooks Books = new ManBooks(Root))
				{
					// Position 3 is read back as the new book's entry, carrying the short title
					// and package prefix from the update and an Ignore flag of N.
					Books.RecordPosition = 3;
					Assert.Equal(new object[] { "New ledger", "NLG", 'N' }, new object[] { Books.BooksShortTitle.Trim(), Books.PackagePrefix, Books.Ignore });
				}
			}
		}
	}
}
