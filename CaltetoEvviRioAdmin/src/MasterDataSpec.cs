/*
 * A typed DataSet with one table, MasterDriveSpec, holding three string columns; each row is a
 * MasterDriveSpecRow whose properties read and write those columns by name. The table sets no key
 * itself: the cabinet editor adds a primary key on NetworkHome before loading the XML. Detached
 * rows come from NewMasterDriveSpecRow for the add dialog to fill.
 */
using System;
using System.Data;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// The data roots (cabinets) the user works with, MasterDataSpec.xml in the user's folder:
	/// one MasterDriveSpec row per root, with its Title (also its folder under the user's
	/// folder), NetworkHome (the data root itself) and LocalHome.
	/// </summary>
	[Serializable]
	public class MasterDataSpec : DataSet
	{
		private MasterDriveSpecDataTable _TableMasterDriveSpec;

		public MasterDataSpec()
		{
			DataSetName = "MasterDataSpec";
			_TableMasterDriveSpec = new MasterDriveSpecDataTable();
			Tables.Add( _TableMasterDriveSpec );
		}

		public MasterDriveSpecDataTable MasterDriveSpec
		{
			get { return _TableMasterDriveSpec; }
		}

		public override DataSet Clone()
		{
			MasterDataSpec Cloned = (MasterDataSpec)base.Clone();
			// Points the field at the copy's own MasterDriveSpec table, as ManagedDirectories
			// does, so the typed property on a clone returns a table the clone holds.
			Cloned._TableMasterDriveSpec = (MasterDriveSpecDataTable)Cloned.Tables[ "MasterDriveSpec" ];
			return Cloned;
		}

		public class MasterDriveSpecDataTable : DataTable
		{
			public MasterDriveSpecDataTable() : base( "MasterDriveSpec" )
			{
				Columns.Add( "Title", typeof( string ) );
				Columns.Add( "NetworkHome", typeof( string ) );
				Columns.Add( "LocalHome", typeof( string ) );
			}

			public MasterDriveSpecRow this[ int Index ]
			{
				get { return (MasterDriveSpecRow)Rows[ Index ]; }
			}

			public MasterDriveSpecRow NewMasterDriveSpecRow()
			{
				return (MasterDriveSpecRow)NewRow();
			}

			protected override DataTable CreateInstance()
			{
				return new MasterDriveSpecDataTable();
			}

			protected override DataRow NewRowFromBuilder( DataRowBuilder Builder )
			{
				// Every row the table creates is built here, which is what makes the casts in the
				// indexer and NewMasterDriveSpecRow hold.
				return new MasterDriveSpecRow( Builder );
			}

			protected override Type GetRowType()
			{
				return typeof( MasterDriveSpecRow );
			}
		}

		public class MasterDriveSpecRow : DataRow
		{
			internal MasterDriveSpecRow( DataRowBuilder Builder ) : base( Builder )
			{
			}

			public string Title
			{
				get { return (string)this[ "Title" ]; }
				set { this[ "Title" ] = value; }
			}

			public string NetworkHome
			{
				get { return (string)this[ "NetworkHome" ]; }
				set { this[ "NetworkHome" ] = value; }
			}

			public string LocalHome
			{
				get { return (string)this[ "LocalHome" ]; }
				set { this[ "LocalHome" ] = value; }
			}
		}
	}
}
