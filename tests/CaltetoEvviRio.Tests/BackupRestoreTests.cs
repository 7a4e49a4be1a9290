/*
 * Exercises backing up and restoring books by driving the admin forms. Each test builds a sample
 * data root in a temporary folder. A ModalDriver from Answering answers every modal form and
 * message box the program raises and records the message texts in Messages. Helpers make a zip
 * through the backup progress form, rewrite a title record, read a record's lock holder and list
 * zip entries. The tests then check the resulting zips, files, claims and exact messages, built
 * with Text from the same resource strings the program uses. Failure carries an exception thrown
 * by a test's own form handler back to the test.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>Backup and restore of books: the portfolio's and the main window's File menus.</summary>
	public class BackupRestoreTests
	{
		/// <summary>
		/// Reads the program's own message box strings, so expected messages are formatted exactly
		/// as the program formats them.
		/// </summary>
		private static readonly ResourceManager Strings = new ResourceManager("Calteto.EvviRio.Admin.MessageBoxTextStrings", typeof(frmBooksBackup).Assembly);

		internal static string Text(string Key, params object[] Arguments)
		{
			// Example: Text("BACKUP_RESTORE_BOOKS_IN_USE_TEXT", "002", holder, "Backed up") fills
			// the string's {0}, {1} and {2} in order.
			return string.Format(Strings.GetString(Key), Arguments);
		}

		/// <summary>True when Message was made from the string Key (its text before the first argument).</summary>
		internal static bool Is(string Message, string Key)
		{
			string Value = Strings.GetString(Key);
			// Only the text before the first '{' is compared. A string with no placeholder must
			// match from the start in full, while a string that begins with a placeholder has an
			// empty prefix and matches any message.
			return Message.StartsWith(Value.Split('{')[0]);
		}

		/// <summary>What went wrong in the last answer handed to a test, which then cancelled its form.</summary>
		internal static Exception Failure;

		/// <summary>
		/// Answers the folder browser with its preset folder, leaves progress forms to the program (closing
		/// them after 20 s if their worker never ends), closes error dialogs and hands other forms to Own.
		/// Message boxes made from the YesTo strings get Yes, other questions No, the rest Cancel.
		/// </summary>
		private static ModalDriver Answering(Action<Form> Own, params string[] YesTo)
		{
			// The checks run in order. A message made from one of the YesTo keys gets Yes,
			// whatever its ending; otherwise text ending in '?' after trailing blanks are trimmed
			// gets No; everything else gets Cancel.
			return Answering(Own, Message => YesTo.Any(Key => Is(Message, Key)) ? DialogResult.Yes
				: Message.TrimEnd().EndsWith("?") ? DialogResult.No : DialogResult.Cancel);
		}

		/// <summary>As above, with each message box given the button that Answer picks for its text.</summary>
		internal static ModalDriver Answering(Action<Form> Own, Func<string, DialogResult> Answer)
		{
			// Cleared for each new driver so that an exception from an earlier test's handler
			// cannot fail the next assertion on Failure.
			Failure = null;
			return new ModalDriver(Dialog =>
			{
				if (Dialog is frmSelectedFolders)
				{
					// Clicking cmdOK accepts the folder the browser was preset with, which the
					// tests set through TheApp.LastBackupPathSelected.
					Sandbox.Click(Dialog, "cmdOK");
				}
				else if (Dialog.GetType().Name == "DialogForm")
				{
					Dialog.Controls.OfType<Button>().First(Button => Button.Text == "OK").PerformClick();
				}
				else if (Dialog is frmBackupRestoreProgressBase)
				{
					// A Windows Forms timer ticks on the UI thread. The form is left open for the
					// program to close when its worker ends, and the timer only aborts it if it is
					// still visible after 20000 ms, then disposes itself.
					Timer Late = new Timer();
					Late.Interval = 20000;
					Late.Tick += delegate { Late.Dispose(); if (Dialog.Visible) Dialog.DialogResult = DialogResult.Abort; };
					Late.Start();
				}
				else if (Dialog is frmUnexpectedErrorDialog)
				{
					Dialog.Close();
				}
				else
				{
					try
					{
						// Own may be null, as in Answering(null). Calling a null delegate throws
						// NullReferenceException, which lands here, so any unexpected form is
						// cancelled and recorded in Failure.
						Own(Dialog);
					}
					catch (Exception Error)
					{
						Failure = Error;
						Dialog.DialogResult = DialogResult.Cancel;
					}
				}
			}, Answer);
		}

		/// <summary>The main window on the data root, with its Root portfolio open.</summary>
		internal static frmMDIMain OpenRoot(string Root, ModalDriver Driver)
		{
			Sandbox.NewUser();
			Sandbox.SelectRoot(Root, "sample");
			// CheckGroupFile runs before the main window is built, as a separate static step on
			// frmMDIMain.
			Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
			frmMDIMain Main = new frmMDIMain();
			Main.Show();
			// Messages raised while opening are dropped, so tests compare only the messages caused
			// by their own actions.
			Driver.Messages.Clear();
			return Main;
		}

		internal static BooksFileRecord Record(string Prefix, string Suffix)
		{
			// Title "Books " plus the suffix, with the given prefix; the suffix is also the row
			// text the forms list, such as "001".
			return new BooksFileRecord("Books " + Suffix, Prefix, "", "", "", 'N', 0, 0, "", 1, Suffix);
		}

		/// <summary>A backup of one books of the root made by the backup progress form, as the zip's path.</summary>
		private static string Backup(string Root, string To, bool RemovePrevious = false, string Prefix = "NLG", string Suffix = "001")
		{
			Directory.CreateDirectory(To);
			// The files already present are recorded so that the new zip is the only file not in
			// Before; Single throws unless exactly one file appeared.
			string[] Before = Directory.GetFiles(To);
			Hashtable Books = new Hashtable();
			Books.Add(Suffix, Record(Prefix, Suffix));
			using (frmBooksBackupProgress Progress = new frmBooksBackupProgress(new DirectoryInfo(To), Books, Root, "Root", RemovePrevious))
			{
				// OK means the backup finished; WaitForWorkerToEnd then makes sure the worker has
				// stopped writing before the folder is read.
				Assert.Equal(DialogResult.OK, Progress.ShowDialog());
				Sandbox.Call(Progress, "WaitForWorkerToEnd");
			}
			return Directory.GetFiles(To).Except(Before).Single();
		}

		private static void SetTitle(string TitleFile, string Title, ushort Month, ushort Year)
		{
			using (CaltetoTIT Tit = new CaltetoTIT(TitleFile))
			{
				// The title file's data is in record 1, and WriteRecord writes back to where
				// RecordPosition left the stream.
				Tit.RecordPosition = 1;
				Tit.BooksTitle = Title;
				Tit.BooksMonth = Month;
				Tit.BooksYear = Year;
				Tit.WriteRecord();
			}
		}

		internal static string Holder(string Folder, int Record)
		{
			using (Manlock Lock = new Manlock(Folder))
			{
				Lock.RecordPosition = Record;
				// LockedBy is space padded, so after Trim an empty string means no one holds the
				// record.
				return Lock.LockedBy.Trim();
			}
		}

		internal static ListViewItem Row(ListView List, string Suffix)
		{
			// Single throws if no row, or more than one row, has this suffix as its text.
			return List.Items.Cast<ListViewItem>().Single(Item => Item.Text == Suffix);
		}

		/// <summary>
		/// Types a comment the way a user does: click on the row's Comment cell, type, leave. Gives the
		/// editor's place relative to the cell's place on the form.
		/// </summary>
		private static Point Comment(Form Backup, string Suffix, string Text)
		{
			ListView Books = Sandbox.Field<ListView>(Backup, "lvBooks");
			ListViewItem Item = Row(Books, Suffix);
			Rectangle Cell = Item.SubItems[3].Bounds;
			Item.Focused = true;
			// The mouse is moved to 4 pixels inside the Comment cell, which is sub-item 3, before
			// the click, because the click handler acts on the cell last passed over.
			Sandbox.Call(Backup, "OnBooksMouseMove", Books, new MouseEventArgs(MouseButtons.Left, 1, Cell.X + 4, Cell.Y + 4, 0));
			Sandbox.Call(Backup, "OnBooksClick", Books, EventArgs.Empty);
			TextBox Editor = Sandbox.Field<TextBox>(Backup, "txtComment");
			// The editor's offset from the cell, both taken relative to the list; (-1, -1) means
			// the editor never appeared. A test expecting Point.Empty requires the editor to sit
			// exactly on the cell.
			Point Place = Editor.Visible ? new Point(Editor.Left - Books.Left - Cell.Left, Editor.Top - Books.Top - Cell.Top) : new Point(-1, -1);
			Editor.Text = Text;
			Sandbox.Call(Backup, "OnCommentLeave", Editor, EventArgs.Empty);
			return Place;
		}

		private static byte[] Entry(ZipFile Zip, string Name)
		{
			using (MemoryStream Data = new MemoryStream())
			{
				Zip.GetInputStream(Zip.GetEntry(Name)).CopyTo(Data);
				return Data.ToArray();
			}
		}

		private static string[] Entries(string Zip)
		{
			ZipFile File = new ZipFile(Zip);
			try
			{
				// Ordinal order puts upper case before lower case. The expected lists therefore
				// read "MANPACKS.SMT", then "NLGDLEDG.001" before "NLGdcomp.000", with
				// "manbooks.smt" last.
				return File.Cast<ZipEntry>().Select(Entry => Entry.Name).OrderBy(Name => Name, StringComparer.Ordinal).ToArray();
			}
			finally
			{
				File.Close();
			}
		}

		[Fact]
		public void BackupZipsEachTickedBooksWithItsFilesAndCommentThenFreesTheClaims()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Backups = Folder.Combine("backups");
				Directory.CreateDirectory(Backups);
				// Puts a copy at the data root; the expected entries of both zips include
				// MANPACKS.SMT.
				File.Copy(Path.Combine(Root, "Programs", "MANPACKS.SMT"), Path.Combine(Root, "MANPACKS.SMT"));
				string[] Holders = null, Cells = null;
				Point Editor = new Point(-1, -1);
				using (ModalDriver Driver = Answering(Backup =>
				{
					// Books 001 is already ticked from the focused portfolio row, and ticking 002
					// as well makes the backup produce two zips.
					Row(Sandbox.Field<ListView>(Backup, "lvBooks"), "002").Checked = true;
					// Read while the backup form is open: ticking a books claims its record for
					// this user.
					Holders = new string[] { Holder(Root, 1), Holder(Root, 2) };
					Editor = Comment(Backup, "001", "month end");
					Cells = Row(Sandbox.Field<ListView>(Backup, "lvBooks"), "001").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(Cell => Cell.Text).ToArray();
					TheApp.LastBackupPathSelected = Backups;
					Sandbox.Click(Backup, "cmdOK");
				}, "BACKUP_CONFIRM_TEXT"))
				using (frmMDIMain Main = OpenRoot(Root, Driver))
				{
					Form Portfolio = Main.MdiChildren[0];
					Sandbox.Field<ListView>(Portfolio, "tvBooks").Items[0].Focused = true;
					Sandbox.Click(Portfolio, "mnuBackUp");

					// Checked first, since any other assertion failing after an exception in the
					// handler would hide that exception.
					Assert.Null(Failure);
					Assert.Equal(Point.Empty, Editor);
					Assert.Equal(new string[] { "001", "NLG", "Main Company", "month end" }, Cells);
					Assert.Equal(new string[] { CaltetoDiag.ThisUser, CaltetoDiag.ThisUser }, Holders);
					// The confirmation names "selected Books" because more than one was ticked; it
					// got Yes from the YesTo key, and the completion message was cancelled.
					Assert.Equal(new string[] { Text("BACKUP_CONFIRM_TEXT", "selected Books"), Text("BACKUP_COMPLETED_TEXT") }, Driver.Messages.ToArray());
					// After the backup form closes, both claims are free again.
					Assert.Equal(new string[] { "", "" }, new string[] { Holder(Root, 1), Holder(Root, 2) });
					Main.Close();
				}
				string[] Zips = Directory.GetFiles(Backups).Select(Path.GetFileName).OrderBy(Name => Name).ToArray();
				Assert.Equal(2, Zips.Length);
				// Zip names are prefix, suffix and twelve digits, so the two sort by prefix: NLG
				// before SBT.
				Assert.Matches(@"^NLG001\d{12}\.zip$", Zips[0]);
				Assert.Matches(@"^SBT002\d{12}\.zip$", Zips[1]);
				Assert.Equal(new string[] { "MANPACKS.SMT", "NLGDLEDG.001", "NLGDTRAN.001", "NLGdcomp.000", "NLGdparm", "NLGdtit.001", "NLGdxmn.001", "manbooks.smt" },
					Entries(Path.Combine(Backups, Zips[0])));
				Assert.Equal(new string[] { "MANPACKS.SMT", "SBTDJOBS.002", "SBTdcomp.000", "SBTdparm", "SBTdtit.002", "manbooks.smt" },
					Entries(Path.Combine(Backups, Zips[1])));
				ZipFile First = new ZipFile(Path.Combine(Backups, Zips[0]));
				Assert.Equal("month end", First.ZipFileComment);
				using (CaltetoTIT Zipped = new CaltetoTIT(new MemoryStream(Entry(First, "NLGdtit.001"))))
				using (CaltetoTIT Live = new CaltetoTIT(Path.Combine(Root, "NLGdtit.001")))
				{
					Zipped.RecordPosition = 1;
					Live.RecordPosition = 1;
					// The backup stamp written into the zipped title file equals the live one, so
					// the title record was updated before it was zipped.
					Assert.Matches(@"^\d{12}$", Zipped.BackupDateTime);
					Assert.NotEmpty(Zipped.BackupProgram);
					Assert.Equal(Zipped.BackupDateTime, Live.BackupDateTime);
				}
				First.Close();
			}
		}

		[Fact]
		public void BackupLocationInsideTheDataRootIsRefusedAndOneBesideItIsNot()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				using (ModalDriver Driver = Answering(null))
				using (frmBooksBackup Backup = new frmBooksBackup(new BooksFileRecord[] { Record("NLG", "001") }, new DirectoryInfo(Root), "Root", new DirectoryInfo(Root), ""))
				{
					// A folder under the data root is refused with one error and no backup folder
					// is kept.
					TheApp.LastBackupPathSelected = Path.Combine(Root, "branch");
					Assert.Equal(DialogResult.Cancel, Sandbox.Call(Backup, "SelectBackupLocation"));
					Assert.Equal(new string[] { Text("CaltetoBackupLocationIsDataSpecException_ERROR_TEXT", Path.Combine(Root, "branch")) }, Driver.Messages.ToArray());
					Assert.Null(Sandbox.Field<DirectoryInfo>(Backup, "_BackupFolder"));

					// Root + "bak" is a sibling whose full path begins with the root's path text,
					// yet it is accepted.
					TheApp.LastBackupPathSelected = Directory.CreateDirectory(Root + "bak").FullName;
					Assert.Equal(DialogResult.OK, Sandbox.Call(Backup, "SelectBackupLocation"));
					Assert.Equal(Root + "bak", Sandbox.Field<DirectoryInfo>(Backup, "_BackupFolder").FullName);
					Assert.Single(Driver.Messages);
				}
			}
		}

		[Fact]
		public void BooksHeldBySomeoneElseAreRefusedAndUntickingFreesTheClaim()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				// Record 2 is held by another user before the form opens.
				LockTests.Lock(Root, 2, 'A', "OTHER\\pc\\someone", "");
				using (ModalDriver Driver = Answering(null))
				using (frmBooksBackup Backup = new frmBooksBackup(new BooksFileRecord[] { Record("NLG", "001"), Record("SBT", "002") }, new DirectoryInfo(Root), "Root", new DirectoryInfo(Root), ""))
				{
					ListView Books = Sandbox.Field<ListView>(Backup, "lvBooks");
					Button Start = Sandbox.Field<Button>(Backup, "cmdOK");
					Row(Books, "002").Checked = true;
					// Ticking books 002 reports its holder, unticks the row and leaves the Start
					// button disabled without taking over the claim.
					Assert.Equal(new string[] { Text("BACKUP_RESTORE_BOOKS_IN_USE_TEXT", "002", "OTHER\\pc\\someone", "Backed up") }, Driver.Messages.ToArray());
					Assert.False(Row(Books, "002").Checked);
					Assert.False(Start.Enabled);
					Assert.Equal("OTHER\\pc\\someone", Holder(Root, 2));

					Row(Books, "001").Checked = true;
					Assert.Equal(CaltetoDiag.ThisUser, Holder(Root, 1));
					Assert.True(Start.Enabled);
					// Unticking 001 releases its claim, and with nothing ticked the Start button
					// is disabled again; no further message is raised.
					Row(Books, "001").Checked = false;
					Assert.Equal("", Holder(Root, 1));
					Assert.False(Start.Enabled);
					Assert.Single(Driver.Messages);
				}
			}
		}

		[Fact]
		public void TooLittleFreeSpaceAsksToRetryOrCancel()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Backups = Folder.Combine("backups");
				Directory.CreateDirectory(Backups);
				FileInfo Zip = new FileInfo(Folder.Combine("NLG001010125000000.zip"));
				using (FileStream Big = Zip.Create())
				{
					// 1L << 42 is 4,398,046,511,104 bytes, meant to be far more than the backups
					// folder's free space.
					Big.SetLength(1L << 42);
				}
				int Asked = 0;
				// The first question gets Retry and any later one Cancel, so exactly two space
				// messages are expected before the transfer gives up.
				using (ModalDriver Driver = new ModalDriver(null, Message => ++Asked == 1 ? DialogResult.Retry : DialogResult.Cancel))
				using (frmBooksBackupProgress Progress = new frmBooksBackupProgress(new DirectoryInfo(Backups), new Hashtable(), Root, "Root", false))
				{
					Assert.Throws<CaltetoBackupNoSpaceException>(() => Sandbox.Call(Progress, "TransferBackupsToMedia", new ArrayList { Zip }));
					Assert.Equal(2, Driver.Messages.Count);
					// Only the first line of the space message is compared, as the later lines
					// carry the actual figures; the second check reads the needed size,
					// 4398046511104 bytes, from the text.
					Assert.All(Driver.Messages, Message => Assert.StartsWith(Text("BACKUP_NOT_ENOUGH_SPACE_TEXT", Backups, 0, 0).Split('\n')[0], Message));
					Assert.All(Driver.Messages, Message => Assert.Contains("Space needed: " + (1L << 42) + " bytes", Message));
					Assert.True(Zip.Exists);
					Assert.Empty(Directory.GetFiles(Backups));
				}
			}
		}

		[Fact]
		public void FailedBackupLeavesTheTitleFileAsItWasAndNoZip()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				byte[] Title = File.ReadAllBytes(Path.Combine(Root, "NLGdtit.001"));
				// Zips of this books already in the temp folder are counted so that the final
				// check shows the failed run leaves no new one behind.
				int TempZips = Directory.GetFiles(Path.GetTempPath(), "NLG001*.zip").Length;
				Hashtable Books = new Hashtable();
				Books.Add("001", Record("NLG", "001"));
				using (ModalDriver Driver = Answering(null))
				using (frmBooksBackupProgress Progress = new frmBooksBackupProgress(new DirectoryInfo(Folder.Combine("gone")), Books, Root, "Root", false))
				{
					Assert.Equal(DialogResult.Abort, Progress.ShowDialog());
					Sandbox.Call(Progress, "WaitForWorkerToEnd");
					Assert.Equal(2, Driver.Messages.Count);
					Assert.True(Is(Driver.Messages[0], "BACKUP_NOT_ENOUGH_SPACE_TEXT"));
					Assert.True(Is(Driver.Messages[1], "CaltetoBackupNoSpaceException_ERROR_TEXT"));
				}
				// Byte-for-byte comparison shows the title file was not stamped by the failed
				// backup.
				Assert.Equal(Title, File.ReadAllBytes(Path.Combine(Root, "NLGdtit.001")));
				Assert.Equal(TempZips, Directory.GetFiles(Path.GetTempPath(), "NLG001*.zip").Length);
			}
		}

		[Fact]
		public void RemovingPreviousBackupsRemovesOnlyOlderZipsOfTheSameTitleAndPeriod()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Backups = Folder.Combine("backups");
				string Title = Path.Combine(Root, "NLGdtit.001");
				using (ModalDriver Driver = Answering(null))
				{
					string Same = Backup(Root, Folder.Combine("same"));
					// The period is changed between backups, so Same and OtherMonth hold different
					// months; setting April back makes the coming backup share Same's title and
					// period.
					SetTitle(Title, "Main Company Limited", 5, 2025);
					string OtherMonth = Backup(Root, Folder.Combine("month"));
					SetTitle(Title, "Main Company Limited", 4, 2025);
					Directory.CreateDirectory(Backups);
					File.Move(Same, Path.Combine(Backups, "NLG001010125000000.zip"));
					File.Move(OtherMonth, Path.Combine(Backups, "NLG001020125000000.zip"));

					// With RemovePrevious true, only the zip of the same title and period is
					// removed; the other month's zip and the new one remain, with no message.
					string Current = Path.GetFileName(Backup(Root, Backups, true));
					Assert.Equal(new string[] { "NLG001020125000000.zip", Current }, Directory.GetFiles(Backups).Select(Path.GetFileName).OrderBy(Name => Name).ToArray());
					Assert.Empty(Driver.Messages);
				}
			}
		}

		[Fact]
		public void RestoreOverTheBooksBringsBackItsFilesAndRecordThenReloadsThePortfolio()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Backups = Folder.Combine("backups");
				string Ledger = Path.Combine(Root, "NLGDLEDG.001");
				byte[] Saved = File.ReadAllBytes(Ledger);
				string[] Folders = Directory.GetDirectories(Root);
				string BackupDate = null;
				using (ModalDriver Driver = Answering(Dialog =>
				{
					if (Dialog is frmBooksRestore)
					{
						TheApp.LastBackupPathSelected = Backups;
						Sandbox.Click(Dialog, "cmdOK");
					}
					else
					{
						ListView Zips = Sandbox.Field<ListView>(Dialog, "lvValidBackupDetails");
						BackupDate = Zips.Items[0].SubItems[3].Text;
						Zips.Items[0].Checked = true;
						Sandbox.Click(Dialog, "cmdOK");
					}
				}, "PROMPT_RESTORE_TEXT"))
				{
					Backup(Root, Backups);
					File.WriteAllText(Ledger, "changed");
					// Title and menu bytes are read after the backup, so the later check compares
					// the restored files with the versions that were zipped.
					byte[] Title = File.ReadAllBytes(Path.Combine(Root, "NLGdtit.001"));
					byte[] Menu = File.ReadAllBytes(Path.Combine(Root, "NLGdxmn.001"));
					File.WriteAllText(Path.Combine(Root, "NLGdxmn.001"), "changed");
					using (CaltetoTIT Tit = new CaltetoTIT(Path.Combine(Root, "NLGdtit.001")))
					{
						Tit.RecordPosition = 1;
						Tit.BackupProgram = "changed";
						Tit.WriteRecord();
					}
					using (ManBooks Books = new ManBooks(Root))
					{
						Books.RecordPosition = 1;
						// The changed short title shows that the portfolio list is rebuilt from
						// the restored manbooks.smt, which brings back "Main Company".
						Books.BooksShortTitle = "Changed";
						Books.WriteRecord();
					}
					using (frmMDIMain Main = OpenRoot(Root, Driver))
					{
						Form Portfolio = Main.MdiChildren[0];
						ListView List = Sandbox.Field<ListView>(Portfolio, "tvBooks");
						Assert.Equal("Changed", List.Items[0].SubItems[1].Text);
						List.Items[0].Focused = true;
						Sandbox.Click(Portfolio, "mnuRestore");

						// PROMPT_RESTORE_TEXT gets Yes from the YesTo key; the global-files and
						// another-set questions are answered by the driver's rule for other
						// messages.
						Assert.Equal(new string[] { Text("PROMPT_RESTORE_TEXT", "Changed"), Text("PROMPT_RESTORE_GLOBAL_FILES_TEXT"), Text("PROMPT_RESTORE_ANOTHER_SET_TEXT", Root) },
							Driver.Messages.ToArray());
						Form Reloaded = Main.MdiChildren.Single();
						// A different single child window shows that the portfolio was closed and
						// opened again.
						Assert.NotSame(Portfolio, Reloaded);
						Assert.Equal("Main Company", Sandbox.Field<ListView>(Reloaded, "tvBooks").Items[0].SubItems[1].Text);
						Main.Close();
					}
					Assert.Equal(new byte[][] { Title, Menu }, new byte[][] { File.ReadAllBytes(Path.Combine(Root, "NLGdtit.001")), File.ReadAllBytes(Path.Combine(Root, "NLGdxmn.001")) });
				}
				Assert.Equal(Saved, File.ReadAllBytes(Ledger));
				// The backup date shown in the selection list contains "/year ", so its date part
				// ends in the current year.
				Assert.Contains("/" + DateTime.Now.Year + " ", BackupDate);
				Assert.Equal("", Holder(Root, 1));
				// No folders are left behind under the root by the restore.
				Assert.Equal(Folders, Directory.GetDirectories(Root));
			}
		}

		private static bool TitleCheck(Form Restore, string Zip)
		{
			ZipFile File = new ZipFile(Zip);
			try
			{
				// ProcessTITFile checks the zip's title record against the live title file and
				// returns whether the restore may go on.
				return (bool)Sandbox.Call(Restore, "ProcessTITFile", File);
			}
			finally
			{
				File.Close();
			}
		}

		[Fact]
		public void RestoreRefusesAnotherTitleOrMonthAndAsksAboutAnotherYear()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Title = Path.Combine(Root, "NLGdtit.001");
				using (ModalDriver Driver = Answering(null))
				{
					SetTitle(Title, "Other Company", 4, 2025);
					string OtherTitle = Backup(Root, Folder.Combine("title"));
					SetTitle(Title, "Main Company Limited", 5, 2025);
					string OtherMonth = Backup(Root, Folder.Combine("month"));
					SetTitle(Title, "Main Company Limited", 4, 2024);
					string OtherYear = Backup(Root, Folder.Combine("year"));
					SetTitle(Title, "Main Company Limited", 4, 2025);
					using (frmBooksRestore Restore = new frmBooksRestore(new BooksFileRecord[] { Record("NLG", "001") }, new DirectoryInfo(Root), "Root", new DirectoryInfo(Root), "001"))
					{
						Assert.False(TitleCheck(Restore, OtherTitle));
						Assert.False(TitleCheck(Restore, OtherMonth));
						// With no Yes keys, the other-year question is answered by the driver's
						// rule for other messages, and the check returns false.
						Assert.False(TitleCheck(Restore, OtherYear));
						// The first driver is disposed before a second one is made, and the second
						// driver's messages are appended so that one list holds all four expected
						// messages.
						Driver.Dispose();
						using (ModalDriver Yes = Answering(null, "RESTORE_YEAR_DIFFERENT_TEXT"))
						{
							Assert.True(TitleCheck(Restore, OtherYear));
							Driver.Messages.AddRange(Yes.Messages);
						}
					}
					// Month names are formatted from the current culture, as the program's message
					// uses them.
					string April = new DateTime(1, 4, 1).ToString("MMMM"), May = new DateTime(1, 5, 1).ToString("MMMM");
					Assert.Equal(new string[] {
						Text("RESTORE_ZIP_FILE_INVALID_TEXT", OtherTitle, Text("CaltetoRestoreTitFileTitleMonthException_ERROR_TEXT", "Other Company", April, 2025, "Main Company Limited", April, 2025)),
						Text("RESTORE_ZIP_FILE_INVALID_TEXT", OtherMonth, Text("CaltetoRestoreTitFileTitleMonthException_ERROR_TEXT", "Main Company Limited", May, 2025, "Main Company Limited", April, 2025)),
						Text("RESTORE_YEAR_DIFFERENT_TEXT", 2024, 2025),
						Text("RESTORE_YEAR_DIFFERENT_TEXT", 2024, 2025) }, Driver.Messages.ToArray());
				}
			}
		}

		[Fact]
		public void BackupOfAnotherPackageIsStruckOutAndRefused()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Backups = Folder.Combine("backups");
				string Seen = null;
				using (ModalDriver Driver = Answering(Select =>
				{
					ListView Zips = Sandbox.Field<ListView>(Select, "lvValidBackupDetails");
					ListViewItem Foreign = Zips.Items.Cast<ListViewItem>().Single(Item => Item.SubItems[5].Text == "SBT");
					Foreign.Checked = true;
					Sandbox.Click(Select, "cmdOK");
					// Captures the state after OK with the foreign zip ticked: "2 True None" means
					// two rows, the foreign row struck out and the dialog left open.
					Seen = Zips.Items.Count + " " + Foreign.Font.Strikeout + " " + Select.DialogResult;
					Zips.Items.Cast<ListViewItem>().Single(Item => Item != Foreign).Checked = true;
					Sandbox.Click(Select, "cmdOK");
				}))
				{
					string Own = Backup(Root, Backups);
					string Other = Path.Combine(Backups, "SBT" + Path.GetFileName(Own).Substring(3));
					File.Copy(Own, Other);
					File.Move(Backup(Root, Folder.Combine("books002"), false, "SBT", "002"), Path.Combine(Backups, "SBT002010125000000.zip"));
					using (frmSelectBackupFile Select = new frmSelectBackupFile(Backups, "NLG", "001"))
					{
						Assert.Equal(DialogResult.OK, Select.ShowDialog());
						foreach (string Zip in Directory.GetFiles(Backups))
						{
							// Opening every zip with FileShare.None would throw if the dialog
							// still held any of them open.
							using (new FileStream(Zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
						}
						Assert.Equal("2 True None", Seen);
						Assert.Equal(Own, Select.SelectedZipFile);
					}
					Assert.Equal(new string[] { Text("CaltetoPackageMismatchException_ERROR_TEXT", Other, "NLG", "SBT") }, Driver.Messages.ToArray());

					using (ManBooks Books = new ManBooks(Root))
					{
						Books.RecordPosition = 1;
						// Record 1 now names another package, so restoring the NLG zip over this
						// books is refused.
						Books.PackagePrefix = "SBT";
						Books.WriteRecord();
					}
					File.WriteAllText(Path.Combine(Root, "NLGDLEDG.001"), "kept");
					Driver.Messages.Clear();
					using (ZipFile Zip = new ZipFile(Own))
					using (frmBooksRestoreProgress Progress = new frmBooksRestoreProgress(Zip, Root, "Root", "NLG", "001", "Main Company"))
					{
						Assert.Equal(DialogResult.Abort, Progress.ShowDialog());
						Sandbox.Call(Progress, "WaitForWorkerToEnd");
					}
					string Mismatch = Text("CaltetoPackageMismatchException_ERROR_TEXT", Root, "SBT", "NLG");
					Assert.Equal(new string[] { Text("PROMPT_RESTORE_GLOBAL_FILES_TEXT"), Text("RESTORE_ONE_OR_MORE_FILES_NOT_RESTORED_TEXT", "Main Company", "manbooks.smt", Mismatch),
						Text("RESTORE_BOOKS_UNEXPECTED_ERROR_TEXT", "Root", Own, Root), Mismatch }, Driver.Messages.ToArray());
					// The ledger keeps its "kept" contents, so the refused restore changed no
					// books file.
					Assert.Equal("kept", File.ReadAllText(Path.Combine(Root, "NLGDLEDG.001")));
				}
			}
		}

		[Fact]
		public void RestoreKeepsTheCurrentFilesAsideAndPutsThemBackWhenCancelledAfterAnError()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Ledger = Path.Combine(Root, "NLGDLEDG.001");
				byte[] Saved = File.ReadAllBytes(Ledger);
				string[] Folders = Directory.GetDirectories(Root);
				string[] Aside = null;
				FileStream Held = null;
				using (ModalDriver Driver = Answering(Dialog => Dialog.Close()))
				{
					string Zip = Backup(Root, Folder.Combine("backups"));
					// Held open with read sharing only, so the restore cannot replace this file
					// and reports an unexpected error.
					Held = new FileStream(Path.Combine(Root, "NLGDTRAN.001"), FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				// Progress forms are left to run while other dialogs are closed. Messages other
				// than the unexpected-error one get No.
				using (ModalDriver Driver = new ModalDriver(Dialog => { if (!(Dialog is frmBackupRestoreProgressBase)) Dialog.Close(); }, Message =>
				{
					if (!Is(Message, "RESTORE_BOOKS_UNEXPECTED_ERROR_TEXT"))
					{
						return DialogResult.No;
					}
					// At the error, the files set aside are those in folders that did not exist
					// before. The ledger is then overwritten, the held file released and Cancel
					// chosen, so the set-aside files must replace what the restore wrote.
					Aside = Directory.GetDirectories(Root).Except(Folders).SelectMany(Directory.GetFiles).Select(Path.GetFileName).OrderBy(Name => Name, StringComparer.Ordinal).ToArray();
					File.WriteAllText(Ledger, "half restored");
					Held.Dispose();
					return DialogResult.Cancel;
				}))
				using (ZipFile Zip = new ZipFile(Directory.GetFiles(Folder.Combine("backups"))[0]))
				using (frmBooksRestoreProgress Progress = new frmBooksRestoreProgress(Zip, Root, "Root", "NLG", "001", "Main Company"))
				{
					Assert.Equal(DialogResult.Abort, Progress.ShowDialog());
					Sandbox.Call(Progress, "WaitForWorkerToEnd");
				}
				Assert.Equal(new string[] { "NLGDLEDG.001", "NLGDTRAN.001", "NLGdcomp.000", "NLGdparm", "NLGdtit.001", "NLGdxmn.001" }, Aside);
				// The ledger matches its original bytes rather than "half restored", so the
				// set-aside copies were put back.
				Assert.Equal(Saved, File.ReadAllBytes(Ledger));
			}
		}

		[Fact]
		public void RestoreIntoANewPortfolioFromTheMainWindowRestoresEveryFileOfTheZip()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string Backups = Folder.Combine("backups");
				string Restored = Path.Combine(Root, "restored");
				using (ModalDriver Driver = Answering(Dialog =>
				{
					if (Dialog is frmBooksRestore)
					{
						TheApp.LastBackupPathSelected = Backups;
						// cmdNewRestore restores into a new portfolio instead of over the focused
						// books.
						Sandbox.Click(Dialog, "cmdNewRestore");
					}
					else if (Dialog is frmSelectBackupFile)
					{
						Sandbox.Field<ListView>(Dialog, "lvValidBackupDetails").Items[0].Checked = true;
						Sandbox.Click(Dialog, "cmdOK");
					}
					else
					{
						Sandbox.Field<TextBox>(Dialog, "txtFolderName").Text = "restored";
						Sandbox.Click(Dialog, "cmdOK");
					}
				}))
				{
					string Zip = Backup(Root, Backups);
					using (frmMDIMain Main = OpenRoot(Root, Driver))
					{
						Sandbox.Click(Main, "mnuRestore");
						Assert.Equal(new string[] { Text("RESTORE_FOLDER_NOW_AVAILABLE_TEXT") }, Driver.Messages.ToArray());
						Main.Close();
					}
					// The new folder holds exactly the zip's entries as files, with no subfolders.
					Assert.Equal(Entries(Zip), Directory.GetFiles(Restored).Select(Path.GetFileName).OrderBy(Name => Name, StringComparer.Ordinal).ToArray());
					using (ZipFile Backup = new ZipFile(Zip))
					{
						// manbooks.smt is left out of the byte comparison, so it is not required
						// to match its zipped copy.
						foreach (string Restore in Directory.GetFiles(Restored).Where(Name => !Name.EndsWith("manbooks.smt")))
						{
							Assert.Equal(Entry(Backup, Path.GetFileName(Restore)), File.ReadAllBytes(Restore));
						}
					}
					Assert.Empty(Directory.GetDirectories(Restored));
				}
			}
		}

		[Fact]
		public void NewPortfolioNameRefusesBadCharactersReservedAndExistingNames()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				Type NewFolder = typeof(frmBooksRestore).Assembly.GetType("Calteto.EvviRio.Admin.frmNewRestoreFolder");
				// The form's type and constructor are not public, so it is found by name and built
				// through reflection with the data root.
				using (Form Name = (Form)Activator.CreateInstance(NewFolder, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { new DirectoryInfo(Root) }, null))
				using (ModalDriver Driver = new ModalDriver(Dialog =>
				{
					TextBox Box = Sandbox.Field<TextBox>(Dialog, "txtFolderName");
					// The bad-character message appears without a click here, so the check runs
					// when the text changes.
					Box.Text = "bad/name";
					// Each name is confirmed in turn. A reserved name and an existing folder are
					// refused with a message, and "fresh" is accepted, which closes the form with
					// OK.
					foreach (string Refused in new string[] { "Programs", "branch", "fresh" })
					{
						Box.Text = Refused;
						Sandbox.Click(Dialog, "cmdOK");
					}
				}))
				{
					Assert.Equal(DialogResult.OK, Name.ShowDialog());
					Assert.Equal(new string[] { Text("RESTORE_FOLDER_CONTAINS_BAD_CHARS_TEXT", "bad/name"), Text("RESTORE_FOLDER_IS_RESERVED_TEXT", "Programs"),
						Text("RESTORE_FOLDER_ALREADY_EXISTS_TEXT", "branch", Root) }, Driver.Messages.ToArray());
					Assert.Equal(Path.Combine(Root, "fresh"), Sandbox.Field<DirectoryInfo>(Name, "_SelectedFolder").FullName);
					// Accepting a name also creates the folder under the root.
					Assert.True(Directory.Exists(Path.Combine(Root, "fresh")));
				}
			}
		}
	}
}
