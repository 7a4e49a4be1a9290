/*
 * Exercises printer choice for print commands and the Maintain Printers dialog on a running main
 * form. ModalDriver answers each modal dialog and message box and records them for the assertions.
 * WritePrinters seeds the printers XML that the forms read. PrintRecord decodes one 50-byte record
 * of the SMTPRINT.SMT file that the dialog writes next to that XML, so a test can check both saved
 * copies. Private fields and handlers are reached through Sandbox by name, so renaming those
 * members in the forms breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>Printers: print commands and Maintain Printers. Mono lists the printers of CUPS (the calteto-null queue).</summary>
	public class PrinterTests
	{
		/// <summary>
		/// Expected messages are built from the same format strings the admin forms use, taken from
		/// the assembly of frmPrintersSelection.
		/// </summary>
		private static readonly ResourceManager AdminStrings = new ResourceManager("Calteto.EvviRio.Admin.MessageBoxTextStrings", typeof(frmPrintersSelection).Assembly);

		private static string PrintersXml
		{
			get { return Path.Combine(TheApp.UserAppRootFolderForWindows, frmPrintersSelection.PRINTERS_XML_FILENAME); }
		}

		/// <summary>
		/// Each name becomes one row whose name and title are both that name. Default is true only
		/// where the name equals Default, so a null Default marks no row. With no names, an empty
		/// printer list is written.
		/// </summary>
		private static void WritePrinters(string Default, params string[] Names)
		{
			Printers List = new Printers();
			foreach (string Name in Names)
			{
				Printers.PrinterRow Row = List.Printer.NewPrinterRow();
				Row.PrinterName = Row.PrinterTitle = Name;
				Row.Default = Name == Default;
				List.Printer.Rows.Add(Row);
			}
			// Overwrites the file, so the list read next holds only these rows.
			List.WriteXml(PrintersXml);
		}

		/// <summary>An SMTPRINT.SMT record: title, printer, layout, page length, narrow, default.</summary>
		private static string PrintRecord(byte[] Records, int At)
		{
			// Record layout as read here: bytes 0-19 are the title and 20-44 the printer name,
			// both trimmed of trailing spaces and NULs. Byte 45 is the layout, bytes 46-47 the
			// page length as a UInt16 in the machine's byte order, byte 48 narrow and byte 49
			// default. For example, "Null calteto-null P 66 N Y" comes from one such record.
			return string.Join(" ", Encoding.ASCII.GetString(Records, At, 20).TrimEnd(' ', '\0'), Encoding.ASCII.GetString(Records, At + 20, 25).TrimEnd(' ', '\0'),
				(char)Records[At + 45], BitConverter.ToUInt16(Records, At + 46), (char)Records[At + 48], (char)Records[At + 49]);
		}

		[Fact]
		public void PrintCommandUsesTheOnlyPrinterAtOnceAndAsksWhenThereAreSeveral()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = SessionTests.Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver(ModalDriver.ThenCancel(Dialog =>
				{
					if (Dialog is frmPrintersSelection)
					{
						// Position 2 is the third row, "third"; the second launch's log line shows
						// it as .prP3.
						Sandbox.Field<CurrencyManager>(Dialog, "_CM").Position = 2;
						Sandbox.Call(Dialog, "InvokeSelection");
					}
					else
					{
						Sandbox.Field<DateTimePicker>(Dialog, "dtpStartDate").Value = new DateTime(2026, 3, 31);
						Sandbox.Click(Dialog, "cmdOK");
					}
				})))
				{
					// The first launch runs before any printers are written here, and only the
					// date dialog appears for it, so the existing printer is used without asking.
					Form Portfolio = Main.MdiChildren[0];
					SessionTests.Launch(Portfolio, "NLG", "001", "Reports", "Day Book", "Print Day Book");
					SessionTests.WaitForSessions(Portfolio);
					// Written only after the first session has ended, so only the second launch
					// sees three printers. It asks even though "second" is marked default.
					WritePrinters("second", "first", "second", "third");
					SessionTests.Launch(Portfolio, "NLG", "001", "Reports", "Day Book", "Print Day Book");
					SessionTests.WaitForSessions(Portfolio);
					Assert.Equal(new Type[] { typeof(frmDateSelection), typeof(frmPrintersSelection), typeof(frmDateSelection) }, Driver.Dialogs.Select(Dialog => Dialog.GetType()));
					string[] Log = SessionTests.LauncherLog(Root);
					Assert.Equal(2, Log.Length);
					// The date set in the dialog reaches the launcher as dc followed by day, month
					// and two-digit year.
					Assert.Contains(" 2.1.1.", Log[0]);
					Assert.Contains("dc310326", Log[0]);
					Assert.Contains(".prP1", Log[0]);
					Assert.Contains(".prP3", Log[1]);
					Main.Close();
				}
			}
		}

		[Fact]
		public void PrintCommandWithNoPrintersDefinedSaysSoThenOpensMaintainPrinters()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Root;
				using (frmMDIMain Main = SessionTests.Start(Folder, out Root))
				using (ModalDriver Driver = new ModalDriver())
				{
					// No names, so the printer list is empty.
					WritePrinters(null);
					Form Portfolio = Main.MdiChildren[0];
					SessionTests.Launch(Portfolio, "NLG", "001", "Reports", "Day Book", "Print Day Book");
					// The no-printers text is the only message, and Maintain Printers follows it.
					Assert.Equal(new string[] { new CaltetoNoPrintersDefinedException().Message }, Driver.Messages.ToArray());
					// The dialog that opens is the maintenance form, whose OK button reads Save
					// rather than selecting a printer.
					Assert.Equal("Save", Sandbox.Field<Button>(Assert.IsType<frmPrintersSelection>(Assert.Single(Driver.Dialogs)), "cmdOK").Text);
					// No session was started for the command.
					Assert.Empty(Sandbox.Field<ListView>(Portfolio, "lvSessions").Items);
					Main.Close();
				}
			}
		}

		[Fact]
		public void MaintainPrintersAddsEditsAndRemovesPrintersThenSavesBothFiles()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				Sandbox.SelectRoot(Sandbox.SampleRoot(Folder), "sample");
				// Counts definition dialogs: 0 and 1 are the two new printers, 2 is the edit.
				int Definitions = 0;
				using (ModalDriver Driver = new ModalDriver(ModalDriver.ThenCancel(Dialog =>
				{
					if (Dialog is frmPrintersSelection)
					{
						Sandbox.Call(Dialog, "InvokeNewPrinter");
						Sandbox.Call(Dialog, "InvokeNewPrinter");
						CurrencyManager Rows = Sandbox.Field<CurrencyManager>(Dialog, "_CM");
						Rows.Position = 2;
						Sandbox.Call(Dialog, "InvokeEditPrinter");
						Rows.Position = 0;
						Sandbox.Call(Dialog, "InvokeDeletePrinter");
						Sandbox.Call(Dialog, "InvokeSelection");
						return;
					}
					// The handler also sees other modal forms; only the definition dialog is
					// filled in.
					if (!(Dialog is frmPrintersDefinition))
					{
						return;
					}
					TextBox Title = Sandbox.Field<TextBox>(Dialog, "txtPrinterTitle");
					TextBox Length = Sandbox.Field<TextBox>(Dialog, "txtPageLength");
					// calteto-null is the queue that Mono lists from CUPS in this environment.
					Sandbox.Field<ComboBox>(Dialog, "cbPrinters").Text = "calteto-null";
					switch (Definitions++)
					{
						case 0:
							Title.Text = "Null";
							// 75 is refused with the page-length message built from "75", 70 and
							// 40. The length is then set to 66 and OK is pressed again below.
							Length.Text = "75";
							Sandbox.Field<CheckBox>(Dialog, "chDefault").Checked = true;
							Sandbox.Click(Dialog, "cmdOK");
							Length.Text = "66";
							break;
						case 1:
							Title.Text = "Spare";
							break;
						default:
							Title.Text = "Desk";
							// Only this entry is set to W; the others keep N.
							Sandbox.Field<ComboBox>(Dialog, "cbNarrow").SelectedValue = 'W';
							break;
					}
					Sandbox.Click(Dialog, "cmdOK");
				}), Text => DialogResult.Yes))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Sandbox.Click(Main, "mnuMaintainPrinters");
					// Each message box is answered Yes by the second handler, which also confirms
					// the removal prompt.
					Assert.Equal(new string[] {
						new CaltetoPageLengthException("75", 70, 40).Message,
						string.Format(AdminStrings.GetString("PRINTER_ADDED_TEXT"), "Null"),
						string.Format(AdminStrings.GetString("PRINTER_ADDED_TEXT"), "Spare"),
						string.Format(AdminStrings.GetString("PRINTER_UPDATED_TEXT"), "Desk"),
						string.Format(AdminStrings.GetString("PROMPT_REMOVE_PRINTER_TEXT"), "Default"),
						string.Format(AdminStrings.GetString("PRINTER_REMOVED_TEXT"), "Default") }, Driver.Messages.ToArray());
				}
			}
			// Both files are read back after the forms have closed. The XML keeps Null as default
			// with 66, and Desk with 64 and W; the removed Default entry is gone.
			Printers Saved = new Printers();
			Saved.ReadXml(PrintersXml);
			Assert.Equal(new string[] { "calteto-null Null P 66 N True", "calteto-null Desk P 64 W False" },
				Saved.Printer.Rows.Cast<Printers.PrinterRow>().Select(Row => string.Join(" ", Row.PrinterName, Row.PrinterTitle, Row.Layout, Row.PageLength, Row.Narrow, Row.Default)));
			byte[] Records = File.ReadAllBytes(Path.Combine(TheApp.UserAppRootFolderForDOS, "SMTPRINT.SMT"));
			// Two 50-byte records, in the same order as the XML rows, with the default flag
			// written as Y or N.
			Assert.Equal(100, Records.Length);
			Assert.Equal("Null calteto-null P 66 N Y", PrintRecord(Records, 0));
			Assert.Equal("Desk calteto-null P 64 W N", PrintRecord(Records, 50));
		}

		[Fact]
		public void SavingAnEntryLackingLayoutNarrowOrPageLengthWritesWhatTheGridShows()
		{
			Sandbox.NewUser();
			using (TestFolder Folder = new TestFolder())
			{
				Sandbox.SelectRoot(Sandbox.SampleRoot(Folder), "sample");
				// The namespace is needed for the Printers dataset to read the row. Layout,
				// PageLength and Narrow are left out on purpose.
				File.WriteAllText(PrintersXml, "<Printers xmlns=\"http://tempuri.org/PrintersDef.xsd\"><Printer><PrinterName>calteto-null</PrinterName><PrinterTitle>Old</PrinterTitle><Default>true</Default></Printer></Printers>");
				string[] Shown = null, Edited = null;
				using (ModalDriver Driver = new ModalDriver(ModalDriver.ThenCancel(Dialog =>
				{
					// The edit form's values are captured so they can be compared with what the
					// grid displayed.
					if (Dialog is frmPrintersDefinition)
					{
						Edited = new string[] { Sandbox.Field<Calteto.EvviRio.GUI.OrientationCombo>(Dialog, "cbOrientation").Orientation.ToString(), Sandbox.Field<TextBox>(Dialog, "txtPageLength").Text,
							Sandbox.Field<ComboBox>(Dialog, "cbNarrow").SelectedValue.ToString() };
						return;
					}
					// The grid shows a missing value as its column's NullText, and so does its edit.
					GridColumnStylesCollection Columns = Sandbox.Field<DataGrid>(Dialog, "dgPrinters").TableStyles[0].GridColumnStyles;
					Shown = new string[] { Columns["Layout"].NullText, Columns["PageLength"].NullText, Columns["Narrow"].NullText };
					// Editing and saving without changes must write the shown defaults rather than
					// leaving the fields empty.
					Sandbox.Call(Dialog, "InvokeEditPrinter");
					Sandbox.Call(Dialog, "InvokeSelection");
				})))
				using (frmMDIMain Main = new frmMDIMain())
				{
					Sandbox.Click(Main, "mnuMaintainPrinters");
					Assert.Empty(Driver.Messages);
					// The list dialog and the definition dialog opened; the list closing with OK
					// means it saved.
					Assert.Equal(2, Driver.Dialogs.Count);
					Assert.Equal(DialogResult.OK, Driver.Dialogs[0].DialogResult);
				}
				// A missing layout, page length and narrow are shown as P, 70 and W, and the edit
				// form offers the same values.
				Assert.Equal(new string[] { "P", "70", "W" }, Shown);
				Assert.Equal(Shown, Edited);
				byte[] Records = File.ReadAllBytes(Path.Combine(TheApp.UserAppRootFolderForDOS, "SMTPRINT.SMT"));
				// One record, with the shown values written into it.
				Assert.Equal(50, Records.Length);
				Assert.Equal("Old calteto-null P 70 W Y", PrintRecord(Records, 0));
			}
		}
	}
}
