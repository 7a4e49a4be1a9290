/*
 * Writes each of the two typed DataSets, MasterDataSpec and ManagedDirectories, to XML in a
 * temporary folder and reads it back, checking values both by index and through Select filters.
 */
using System.IO;
using Calteto.EvviRio.Admin;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	public class DataSetsTests
	{
		[Fact]
		public void MasterDataSpecIsWrittenAndReadBack()
		{
			using (TestFolder Folder = new TestFolder())
			{
				MasterDataSpec Written = new MasterDataSpec();
				MasterDataSpec.MasterDriveSpecRow Row = Written.MasterDriveSpec.NewMasterDriveSpecRow();
				Row.Title = "Sample";
				Row.NetworkHome = Folder.Combine("sample");
				Row.LocalHome = Folder.Combine("local");
				// NewMasterDriveSpecRow only creates the row; it joins the table, and so the
				// written file, only through Rows.Add.
				Written.MasterDriveSpec.Rows.Add(Row);
				Written.WriteXml(Folder.Combine("MasterDataSpec.xml"));

				MasterDataSpec Read = new MasterDataSpec();
				Read.ReadXml(Folder.Combine("MasterDataSpec.xml"));
				Assert.Equal(Folder.Combine("sample"), Read.MasterDriveSpec[0].NetworkHome);
				MasterDataSpec.MasterDriveSpecRow[] Found = (MasterDataSpec.MasterDriveSpecRow[])Read.MasterDriveSpec.Select("Title = 'Sample'");
				Assert.Equal(Folder.Combine("local"), Found[0].LocalHome);
			}
		}

		[Fact]
		public void FoldersDatIsWrittenReadBackAndCopied()
		{
			using (TestFolder Folder = new TestFolder())
			{
				ManagedDirectories Written = new ManagedDirectories();
				// Here AddDirectoryRow takes path, title and include flag, and the root is the
				// only row marked included.
				Written.Directory.AddDirectoryRow("/data/root", "Root", true);
				ManagedDirectories.DirectoryRow Row = Written.Directory.NewDirectoryRow();
				Row.Path = "/data/root/branch";
				Row.Title = "branch";
				Written.Directory.AddDirectoryRow(Row);
				Written.WriteXml(Folder.Combine("folders.dat"));

				ManagedDirectories Read = new ManagedDirectories();
				Read.ReadXml(Folder.Combine("folders.dat"));
				Assert.Equal(2, Read.Directory.Count);
				// The branch row never had Include set, and it reads back as false.
				Assert.False(Read.Directory[1].Include);
				ManagedDirectories.DirectoryRow[] Included = (ManagedDirectories.DirectoryRow[])Read.Directory.Select("Include = true");
				Assert.Equal("Root", Included[0].Title);

				ManagedDirectories Copied = (ManagedDirectories)Read.Copy();
				// The filter narrows only the default view, to the root row, while indexing the
				// table itself still reaches the unfiltered branch row.
				Copied.Directory.DefaultView.RowFilter = "include=true";
				Assert.Single(Copied.Directory.DefaultView);
				Assert.Equal("/data/root/branch", Copied.Directory[1].Path);
			}
		}
	}
}
