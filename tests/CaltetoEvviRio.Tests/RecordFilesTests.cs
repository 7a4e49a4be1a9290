/*
 * Checks the fixed-record file classes against the bytes on disk: lock records, books and package
 * lists, security users, Base36 record numbers and the printers dataset. WriteManBooks and
 * WritePackages build books and package files for this class and other test classes. Each test
 * uses its own temporary folder.
 */
using System;
using System.IO;
using System.Text;
using Calteto.EvviRio.IO;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	public class RecordFilesTests
	{
		/// <summary>
		/// Each "PREFIX:Title" is appended in argument order with Ignore set to N. Text after a
		/// second colon in a title is dropped by the split.
		/// </summary>
		internal static void WriteManBooks(string Folder, params string[] PrefixAndTitles)
		{
			using (ManBooks Books = new ManBooks(Folder))
			{
				foreach (string Entry in PrefixAndTitles)
				{
					string[] Parts = Entry.Split(':');
					Books.PackagePrefix = Parts[0];
					Books.BooksShortTitle = Parts[1];
					Books.Ignore = 'N';
					Books.AppendRecord();
				}
			}
		}

		internal static void WritePackages(string RootFolder, params string[] PrefixAndTitles)
		{
			string Programs = Path.Combine(RootFolder, "Programs");
			Directory.CreateDirectory(Programs);
			StringBuilder Records = new StringBuilder();
			foreach (string Entry in PrefixAndTitles)
			{
				string[] Parts = Entry.Split(':');
				// A record is a 3-character prefix, a 20-character title and 12 spaces, 35
				// characters in all. PadRight never truncates, so a longer value shifts every
				// later record.
				Records.Append(Parts[0].PadRight(3)).Append(Parts[1].PadRight(20)).Append("".PadRight(12));
			}
			// Written in ASCII with no line breaks between records, replacing any existing file.
			File.WriteAllText(Path.Combine(Programs, "MANPACKS.SMT"), Records.ToString(), Encoding.ASCII);
		}

		[Fact]
		public void ManlockRecordIsWrittenAndReadAtItsNumber()
		{
			using (TestFolder Folder = new TestFolder())
			{
				using (Manlock Lock = new Manlock(Folder.Path))
				{
					// "00B" is record 11 in Base36.
					Lock.RecordPosition = Base36.FromBase36("00B");
					Lock.Occupied = Manlock.OCCUPIED_BY_CALTETO;
					Lock.LockedBy = "DOMAIN\\PC\\someone";
					Lock.WriteRecord();
				}
				byte[] Raw = File.ReadAllBytes(Folder.Combine(Manlock.LOCK_FILENAME));
				// Records are 80 bytes and 1-based, so record 11 starts at 10 × 80 = 800. That
				// byte must hold 'A', the value the occupied flag is expected to write.
				Assert.Equal((byte)'A', Raw[10 * 80]);
				using (Manlock Lock = new Manlock(Folder.Path))
				{
					Lock.RecordPosition = 11;
					Assert.Equal("DOMAIN\\PC\\someone", Lock.LockedBy);
					Lock.RecordPosition = 10;
					// A record never written may read as NUL, which is mapped to a space before it
					// is compared with NOT_OCCUPIED.
					Assert.Equal(Manlock.NOT_OCCUPIED, Lock.Occupied == '\0' ? ' ' : Lock.Occupied);
				}
			}
		}

		[Fact]
		public void ManBooksIgnoreIsSetThroughTheIndexerAsItsFieldTypeSays()
		{
			using (TestFolder Folder = new TestFolder())
			{
				WriteManBooks(Folder.Path, "NLG:Ledger");
				CaltetoDataFields.CaltetoDataField Ignore = ManBooks.DataFields["Ignore"];
				using (ManBooks Books = new ManBooks(Folder.Path))
				{
					Books.RecordPosition = 1;
					// The field metadata gives the position and declared type. Convert.ChangeType
					// turns the byte 'Y' into that type, and the Ignore property then reads 'Y'.
					Books[Ignore.FieldPosition] = Convert.ChangeType((byte)'Y', Ignore.FieldType);
					Books.WriteRecord();
				}
				using (ManBooks Books = new ManBooks(Folder.Path))
				{
					Books.RecordPosition = 1;
					Assert.Equal('Y', Books.Ignore);
				}
			}
		}

		[Fact]
		public void UsageLockFileThatCannotBeOpenedIsNotTakenAsHeld()
		{
			using (TestFolder Folder = new TestFolder())
			{
				// A folder that does not exist, or a lock name that is a directory, makes the
				// constructor throw rather than open anything.
				Assert.Throws<DirectoryNotFoundException>(() => new UsageLockFile(Folder.Combine("gone"), FileShare.ReadWrite));
				Directory.CreateDirectory(Folder.Combine(UsageLockFile.LOCK_FILE_NAME));
				Assert.Throws<UnauthorizedAccessException>(() => new UsageLockFile(Folder.Path, FileShare.ReadWrite));
			}
		}

		[Fact]
		public void NewManlockFileHoldsTwoThousandRecords()
		{
			using (TestFolder Folder = new TestFolder())
			{
				using (Manlock Lock = new Manlock(Folder.Path))
				{
					// Creating the lock file fills it with 2000 records of 80 bytes, 160000 bytes
					// in all.
					Assert.Equal(2000, Lock.RecordCount);
				}
				Assert.Equal(2000 * 80, new FileInfo(Folder.Combine(Manlock.LOCK_FILENAME)).Length);
			}
		}

		[Fact]
		public void SecurityRecordUserNameDecodes()
		{
			using (TestFolder Folder = new TestFolder())
			{
				string Name = "permitall";
				byte[] Record = new byte[63];
				for (int i = 0; i < Name.Length; i++)
				{
					Record[Name.Length + i] = 1;
					// Each name character is stored as code − 64 + index + 32; for example, 'p'
					// (112) at index 0 becomes 80. The next Name.Length bytes are set to 1.
					Record[i] = (byte)(Name[i] - 64 + i + 32);
				}
				// Byte 59 is the name length, byte 60 the group level and byte 62 the user type.
				// The file holds this one 63-byte record, so a second read returns false.
				Record[59] = (byte)Name.Length;
				Record[60] = 3;
				Record[62] = (byte)'L';
				File.WriteAllBytes(Folder.Combine(CaltetoUser.FILE_NAME), Record);
				using (CaltetoUser Users = new CaltetoUser(Folder.Path))
				{
					Assert.True(Users.ReadNextRecord());
					Assert.Equal("permitall", Users.Username);
					Assert.Equal(3, Users.GroupLevel);
					Assert.Equal('L', Users.UserType);
					Assert.False(Users.ReadNextRecord());
				}
			}
		}

		[Fact]
		public void Base36ConvertsBothWays()
		{
			Assert.Equal("001", Base36.ToBase36(1));
			Assert.Equal("00Z", Base36.ToBase36(35));
			Assert.Equal("010", Base36.ToBase36(36));
			// Three digits, zero-padded, using 0-9 then letters. "1a0" = 1 × 1296 + 10 × 36 + 0 =
			// 1656, and letter case does not matter.
			Assert.Equal(36 * 36 + 10 * 36, Base36.FromBase36("1a0"));
			Assert.Equal(Base36.FromBase36("1A0"), Base36.FromBase36("1a0"));
		}

		[Fact]
		public void ReadNextRecordVisitsEveryBooksOnce()
		{
			using (TestFolder Folder = new TestFolder())
			{
				WriteManBooks(Folder.Path, "ACC:First", "PAY:Second", "ACC:Third");
				using (BooksFile Books = new BooksFile(Folder.Combine("manbooks.smt")))
				{
					StringBuilder Seen = new StringBuilder();
					while (Books.ReadNextRecord())
					{
						Seen.Append(Books.RecordPosition).Append(Books.BooksShortTitle).Append(';');
					}
					// Positions are 1-based and records come back in write order, duplicates of a
					// prefix included.
					Assert.Equal("1First;2Second;3Third;", Seen.ToString());
					Assert.Equal(Folder.Combine("manbooks.smt"), Books.FileName);
				}
			}
		}

		[Fact]
		public void MoveFirstThenReadNextRecordListsEachPackage()
		{
			using (TestFolder Root = new TestFolder())
			{
				WritePackages(Root.Path, "ACC:Accounts", "pay:Payroll");
				using (PackagesFile Packages = new PackagesFile(Root.Combine("Programs", "MANPACKS.SMT")))
				{
					StringBuilder Seen = new StringBuilder();
					// MoveFirst makes the first record current and ReadNextRecord moves on, so the
					// loop is do-while.
					Packages.MoveFirst();
					do
					{
						Seen.Append(Packages.PackagePrefix).Append('=').Append(Packages.PackageTitle).Append(';');
					} while (Packages.ReadNextRecord());
					// The prefix is returned as written and the title without its padding.
					Assert.Equal("ACC=Accounts;pay=Payroll;", Seen.ToString());
				}
				// The table finds Payroll under PAY although the record was written as pay.
				Assert.Equal("Payroll", PackagesFile.GetPackagesAsHashTable(Root.Path)["PAY"]);
			}
		}

		[Fact]
		public void PrintersXmlIsReadInItsNamespace()
		{
			using (TestFolder Folder = new TestFolder())
			{
				File.WriteAllText(Folder.Combine("Printers.xml"),
					"<?xml version='1.0' standalone='yes'?><Printers xmlns='http://tempuri.org/PrintersDef.xsd'>" +
					"<Printer><PrinterName>lp</PrinterName><PrinterTitle>Office</PrinterTitle><Layout>L</Layout>" +
					"<PageLength>66</PageLength><Narrow>W</Narrow><Default>true</Default></Printer></Printers>");
				Printers Read = new Printers();
				Read.ReadXml(Folder.Combine("Printers.xml"));
				Assert.Single(Read.Printer.Rows);
				// Select returns DataRow[], which is cast to the typed rows.
				Printers.PrinterRow Row = ((Printers.PrinterRow[])Read.Printer.Select("Default = true"))[0];
				Assert.Equal("lp", Row.PrinterName);
				Assert.Equal((short)66, Row.PageLength);
				// A new row's Layout defaults to P.
				Assert.Equal("P", Read.Printer.NewPrinterRow().Layout);
			}
		}
	}
}
