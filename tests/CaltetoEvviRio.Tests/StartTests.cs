/*
 * Exercises the program's start sequence through its own forms and static methods: defining data
 * roots, choosing one, editing the list, checking the security file for the current user, and
 * opening the main window. Each test resets the per-user folders with Sandbox.NewUser and works on
 * a copy of the sample root inside a TestFolder, so state from one test does not carry into the
 * next. Modal dialogs are answered by a ModalDriver whose answer fills in fields and clicks
 * buttons by reflection. Private members such as SelectDataRoot and CheckGroupFile are called
 * through Sandbox.Call.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>The start of the program: data roots, the security check and the main window.</summary>
	public class StartTests
	{
		/// <summary>
		/// Reads the message texts from the program assembly, so the main-window test can compare a
		/// message box with the exact text the program shows.
		/// </summary>
		internal static readonly ResourceManager ProgramStrings = new ResourceManager("EvviRio.MessageBoxTextStrings", typeof(frmMDIMain).Assembly);

		/// <summary>
		/// Opens the new-root dialog through InvokeNewDataRoot; a driver local to this call fills
		/// in the path and presses OK, and it is disposed when the call returns, which stops its
		/// timer.
		/// </summary>
		private static void AddDataRoot(Form Roots, string NetworkHome)
		{
			using (ModalDriver Driver = new ModalDriver(Add =>
			{
				Sandbox.Field<TextBox>(Add, "txtNetworkHome").Text = NetworkHome;
				Sandbox.Click(Add, "cmdOK");
			}))
			{
				Sandbox.Call(Roots, "InvokeNewDataRoot");
			}
		}

		/// <summary>
		/// Writes the security file as fixed 63-byte records, one per triple of name, level and
		/// type; for two users the array is 63*6/3 = 126 bytes.
		/// </summary>
		private static void WriteUsers(string Root, params object[] NameLevelType)
		{
			byte[] Records = new byte[63 * NameLevelType.Length / 3];
			for (int r = 0; r < NameLevelType.Length / 3; r++)
			{
				string Name = (string)NameLevelType[r * 3];
				for (int i = 0; i < Name.Length; i++)
				{
					// The bytes right after the name are set to 1, one per letter; the name takes
					// 0 to Name.Length-1 and these take Name.Length to 2*Name.Length-1, so a name
					// longer than 29 letters would reach the length byte at 59.
					Records[r * 63 + Name.Length + i] = 1;
					// Each letter is stored as its code minus 32 plus its position: 'A' (65) at
					// position 0 gives 33, and at position 1 gives 34.
					Records[r * 63 + i] = (byte)(Name[i] - 32 + i);
				}
				Records[r * 63 + 59] = (byte)Name.Length;
				// The arguments arrive boxed, so the level must be passed as an int and the type
				// as a char, or the unboxing cast throws.
				Records[r * 63 + 60] = (byte)(int)NameLevelType[r * 3 + 1];
				Records[r * 63 + 62] = (byte)(char)NameLevelType[r * 3 + 2];
			}
			File.WriteAllBytes(Path.Combine(Root, "Programs", "calteto-usr.sec"), Records);
		}

		[Fact]
		public void FirstStartDefinesADataRootAndRefusesARepeatedFolderName()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				string SameName = Folder.Combine("other", "sample");
				Directory.CreateDirectory(SameName);
				using (ModalDriver Driver = new ModalDriver(Roots =>
				{
					// Both folders end in "sample", so the second add brings the "already exists"
					// message, which the message answer below meets with Cancel; only the first
					// root is kept.
					AddDataRoot(Roots, Root);
					AddDataRoot(Roots, SameName);
					Sandbox.Click(Roots, "cmdOK");
				}, Text => Text.Contains("already exists") ? DialogResult.Cancel : DialogResult.OK))
				using (frmDefineDataRoots Roots = new frmDefineDataRoots(true))
				{
					// The first message names the added root and the second reports the repeated
					// name; any other message box would get OK.
					Assert.Equal(DialogResult.OK, Roots.ShowDialog());
					Assert.Equal(2, Driver.Messages.Count);
					Assert.Contains(Root, Driver.Messages[0]);
					Assert.Contains("sample already exists", Driver.Messages[1]);
				}
				MasterDataSpec Written = new MasterDataSpec();
				Written.ReadXml(frmDefineDataRoots.MASTER_SPEC_FILENAME);
				Assert.Equal(1, Written.MasterDriveSpec.Rows.Count);
				Assert.Equal("sample", Written.MasterDriveSpec[0].Title);

				// No driver is running at this point, and the call returns OK with the one defined
				// root selected.
				Assert.Equal(DialogResult.OK, Sandbox.Call(typeof(frmMDIMain), "SelectDataRoot"));
				Assert.Equal(Root, frmMDIMain.SelectedRootDataSpec.FullName);
			}
		}

		[Fact]
		public void WithTwoDataRootsTheUserChoosesOneAndAMissingFolderIsRefused()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				MasterDataSpec Spec = new MasterDataSpec();
				Spec.MasterDriveSpec.Rows.Add("sample", Root, "");
				Spec.MasterDriveSpec.Rows.Add("gone", Folder.Combine("gone"), "");
				Spec.WriteXml(frmDefineDataRoots.MASTER_SPEC_FILENAME);

				// The answer reads this each time the selection dialog opens, so changing it
				// between the two calls picks a different row.
				int Choice = 1;
				using (ModalDriver Driver = new ModalDriver(Roots =>
				{
					Sandbox.Field<CurrencyManager>(Roots, "_CM").Position = Choice;
					Sandbox.Call(Roots, "InvokeSelection");
				}))
				{
					// Row 1 points to a folder that was never created, so choosing it throws an
					// exception that names that path.
					CaltetoNoRootDataFolderException Refused = Assert.Throws<CaltetoNoRootDataFolderException>(() => Sandbox.Call(typeof(frmMDIMain), "SelectDataRoot"));
					Assert.Contains(Folder.Combine("gone"), Refused.Message);
					Choice = 0;
					Assert.Equal(DialogResult.OK, Sandbox.Call(typeof(frmMDIMain), "SelectDataRoot"));
					Assert.Equal(Root, frmMDIMain.SelectedRootDataSpec.FullName);
					// One selection dialog was opened for each SelectDataRoot call.
					Assert.Equal(2, Driver.Dialogs.Count);
				}
			}
		}

		[Fact]
		public void DefineCabinetsMenuRenamesAndRemovesAndAFailedSaveKeepsTheFormOpen()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				MasterDataSpec Spec = new MasterDataSpec();
				Spec.MasterDriveSpec.Rows.Add("sample", Root, "");
				Spec.MasterDriveSpec.Rows.Add("old", Folder.Combine("old"), "");
				Spec.WriteXml(frmDefineDataRoots.MASTER_SPEC_FILENAME);
				bool EditShown = false, OpenAfterFailure = false;
				// ThenCancel closes the dialog if a step throws. Dialogs other than the roots
				// form, such as the error dialog from the failed save, return early and so end as
				// Cancel.
				using (ModalDriver Driver = new ModalDriver(ModalDriver.ThenCancel(Roots =>
				{
					if (!(Roots is frmDefineDataRoots))
					{
						return;
					}
					DataGrid Grid = Sandbox.Field<DataGrid>(Roots, "dgManagedFolders");
					// Selects the "old" row; deleting it asks for confirmation, which the message
					// answer gives as Yes.
					Sandbox.Field<CurrencyManager>(Roots, "_CM").Position = 1;
					Sandbox.Click(Roots, "mnuDelete");
					// As after a click on the path: the title is not being edited.
					Grid.CurrentCell = new DataGridCell(0, 1);
					// Edit must still open the Title column's text box, which EditShown records.
					Sandbox.Click(Roots, "mnuEdit");
					DataGridTextBoxColumn Title = (DataGridTextBoxColumn)Grid.TableStyles[0].GridColumnStyles["Title"];
					EditShown = Title.TextBox.Visible;
					Title.TextBox.Text = "Main";
					Grid.EndEdit(Title, 0, false);
					// Replacing the spec file with a directory of the same name makes the save
					// fail; this must show the unexpected-error dialog and leave the form open
					// with no result.
					File.Delete(frmDefineDataRoots.MASTER_SPEC_FILENAME);
					Directory.CreateDirectory(frmDefineDataRoots.MASTER_SPEC_FILENAME);
					Sandbox.Click(Roots, "cmdOK");
					OpenAfterFailure = Roots.Visible && Roots.DialogResult == DialogResult.None;
					// With the directory gone, the second OK can write the file and close the form
					// with OK.
					Directory.Delete(frmDefineDataRoots.MASTER_SPEC_FILENAME);
					Sandbox.Click(Roots, "cmdOK");
				}), Text => DialogResult.Yes))
				using (frmDefineDataRoots Roots = new frmDefineDataRoots(true))
				{
					Assert.Equal(DialogResult.OK, Roots.ShowDialog());
					Assert.Contains("old", Driver.Messages[0]);
					// The error dialog is the only dialog other than the roots form.
					Assert.IsType<frmUnexpectedErrorDialog>(Assert.Single(Driver.Dialogs, Dialog => Dialog != Roots));
				}
				Assert.True(EditShown);
				Assert.True(OpenAfterFailure);
				MasterDataSpec Written = new MasterDataSpec();
				Written.ReadXml(frmDefineDataRoots.MASTER_SPEC_FILENAME);
				// The deleted row is not saved, and the kept row has its new title with its path
				// unchanged.
				Assert.Equal(1, Written.MasterDriveSpec.Rows.Count);
				Assert.Equal("Main", Written.MasterDriveSpec[0].Title);
				Assert.Equal(Root, Written.MasterDriveSpec[0].NetworkHome);
			}
		}

		[Fact]
		public void SecurityFileLetsInTheUserOrPermitallWithTheirLevel()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				Sandbox.SelectRoot(Root, "sample");

				// With the sample root as copied, the check gives level 1.
				Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
				Assert.Equal(1, TheApp.GroupLevel);

				// The second record is the current user's name in upper case with level 3 and type
				// 'L'; the first record is another name and is passed over.
				WriteUsers(Root, "someone", 5, ' ', Environment.UserName.ToUpper(), 3, 'L');
				Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
				Assert.Equal(3, TheApp.GroupLevel);
				Assert.Equal('L', TheApp.UserType);
			}
		}

		[Fact]
		public void SecurityFileWithoutTheUserOrWithLevelZeroRefusesAccess()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				Sandbox.SelectRoot(Root, "sample");
				// Two cases: a file that lacks the current user, and one where permitall has level
				// 0; both must be refused with the same message.
				foreach (object[] Users in new object[][] { new object[] { "someone", 2, ' ' }, new object[] { "permitall", 0, ' ' } })
				{
					// Resets the level, the type and the user folders before each case, so the
					// earlier case's result does not carry over.
					Sandbox.NewUser();
					WriteUsers(Root, Users);
					EvviRioExceptionBase Refused = (EvviRioExceptionBase)Assert.ThrowsAny<Exception>(() => Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile"));
					Assert.Equal(Environment.UserName + " does not have security access to Calteto-Manager. Please see your EvviRio Admin Manager", Refused.Message);
				}
			}
		}

		[Fact]
		public void MainWindowFirstAsksForPortfoliosThenOpensWithItsPositionKept()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				Sandbox.SelectRoot(Sandbox.SampleRoot(Folder), "sample");
				Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
				// Each modal form gets OK, starting with the portfolio dialog that the main window
				// opens when no folders are selected.
				using (ModalDriver Driver = new ModalDriver(Portfolios => Sandbox.Click(Portfolios, "cmdOK")))
				{
					using (frmMDIMain Main = new frmMDIMain())
					{
						Main.Show();
						// Before the portfolio dialog, a message box reports that no folders are
						// selected.
						Assert.Equal(new string[] { ProgramStrings.GetString("NO_SELECTED_DATA_FOLDERS_TEXT") }, Driver.Messages.ToArray());
						Assert.IsType<frmSelectedFolders>(Driver.Dialogs[0]);
						Assert.True(Main.IsMdiContainer);
						Assert.Equal("Calteto-Manager", Main.Text);
						Assert.Single(Main.MdiChildren);
						Main.Location = new System.Drawing.Point(40, 30);
						Main.Size = new System.Drawing.Size(500, 400);
						// After exit the window is hidden, and the folder choice is found on disk
						// for the selected root.
						Sandbox.Click(Main, "mnuExit");
						Assert.False(Main.Visible);
					}
					Assert.True(File.Exists(Path.Combine(TheApp.UserAppRootFolderForWindows, "sample", "folders.dat")));
					using (frmMDIMain Again = new frmMDIMain())
					{
						Again.Show();
						Assert.Equal(new System.Drawing.Point(40, 30), Again.Location);
						Assert.Equal(new System.Drawing.Size(500, 400), Again.Size);
						Again.Close();
					}
					// The second window finds the saved folders and asks nothing more, so the
					// portfolio dialog stays the only one.
					Assert.Single(Driver.Dialogs);
				}
			}
		}
	
		[Fact]
		public void HelpShowsAboutAndMySettings()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				string Root = Sandbox.SampleRoot(Folder);
				Sandbox.SelectRoot(Root, "sample");
				Sandbox.Call(typeof(frmMDIMain), "CheckGroupFile");
				// Each dialog is closed as soon as it shows, and the driver still records each one
				// in order.
				using (ModalDriver Driver = new ModalDriver(Dialog => Dialog.Close()))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Sandbox.Click(Main, "mnuAbout");
					Sandbox.Click(Main, "mnuMySettings");
					// Dialogs[0] is the About form and Dialogs[1] the settings form, in the order
					// of the clicks.
					Assert.Equal("Version " + Application.ProductVersion, Sandbox.Field<Label>(Driver.Dialogs[0], "lblVersion").Text);
					ListView Settings = Sandbox.Field<ListView>(Driver.Dialogs[1], "lvSettings");
					Assert.Equal("TESTDOMAIN\\testpc\\tester", Settings.Items[1].SubItems[1].Text);
					// Row 2 shows the group level, which is 1 after the check above, and row 4
					// shows the selected root's path.
					Assert.Equal("1", Settings.Items[2].SubItems[1].Text);
					Assert.Equal(Root, Settings.Items[4].SubItems[1].Text);
				}
			}
		}
	}
}
