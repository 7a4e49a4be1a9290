/*
 * A typed DataSet holding one table, Directory, with string columns Path and Title and a bool
 * column Include that defaults to false. Every row the table creates is a DirectoryRow, whose
 * properties read and write those columns by name. Rows are added either as a detached row from
 * NewDirectoryRow, filled and then passed to AddDirectoryRow, or in one call from the three
 * values.
 */
using System;
using System.Data;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// The portfolios of a data root, folders.dat under the root's Title in the user's folder:
	/// one Directory row per portfolio folder with its Path, its Title and whether the user
	/// Includes it among the portfolios to open.
	/// </summary>
	[Serializable]
	public class ManagedDirectories : DataSet
	{
		private DirectoryDataTable _TableDirectory;

		public ManagedDirectories()
		{
			DataSetName = "ManagedDirectories";
			_TableDirectory = new DirectoryDataTable();
			Tables.Add( _TableDirectory );
		}

		public DirectoryDataTable Directory
		{
			get { return _TableDirectory; }
		}

		public override DataSet Clone()
		{
			ManagedDirectories Cloned = (ManagedDirectories)base.Clone();
			// The copy's tables come from base.Clone, so the field is pointed at the copy's own
			// table named Directory; otherwise the typed property could return a table that is not
			// in the copy's Tables.
			Cloned._TableDirectory = (DirectoryDataTable)Cloned.Tables[ "Directory" ];
			return Cloned;
		}

		public class DirectoryDataTable : DataTable
		{
			public DirectoryDataTable() : base( "Directory" )
			{
				Columns.Add( "Path", typeof( string ) );
				Columns.Add( "Title", typeof( string ) );
				// The false default gives each new row an Include value, so a new portfolio is
				// left out until it is set.
				Columns.Add( "Include", typeof( bool ) ).DefaultValue = false;
			}

			public int Count
			{
				get { return Rows.Count; }
			}

			public DirectoryRow this[ int Index ]
			{
				get { return (DirectoryRow)Rows[ Index ]; }
			}

			public DirectoryRow NewDirectoryRow()
			{
				return (DirectoryRow)NewRow();
			}

			public void AddDirectoryRow( DirectoryRow Row )
			{
				Rows.Add( Row );
			}

			public DirectoryRow AddDirectoryRow( string Path, string Title, bool Include )
			{
				DirectoryRow Row = NewDirectoryRow();
				Row.Path = Path;
				Row.Title = Title;
				Row.Include = Include;
				Rows.Add( Row );
				return Row;
			}

			public void RemoveDirectoryRow( DirectoryRow Row )
			{
				Rows.Remove( Row );
			}

			protected override DataTable CreateInstance()
			{
				return new DirectoryDataTable();
			}

			/// <summary>
			/// Every row the table creates is built here, which is what makes the casts in the
			/// indexer and NewDirectoryRow hold.
			/// </summary>
			protected override DataRow NewRowFromBuilder( DataRowBuilder Builder )
			{
				return new DirectoryRow( Builder );
			}

			protected override Type GetRowType()
			{
				return typeof( DirectoryRow );
			}
		}

		public class DirectoryRow : DataRow
		{
			internal DirectoryRow( DataRowBuilder Builder ) : base( Builder )
			{
			}

			public string Path
			{
				get { return (string)this[ "Path" ]; }
				set { this[ "Path" ] = value; }
			}

			public string Title
			{
				get { return (string)this[ "Title" ]; }
				set { this[ "Title" ] = value; }
			}

			public bool Include
			{
				get { return (bool)this[ "Include" ]; }
				set { this[ "Include" ] = value; }
			}
		}
	}
}
