/*
 * Typed DataSet holding one "Printer" table whose rows expose the six printer columns as typed
 * properties. The table overrides the DataTable factory methods, so every row it creates,
 * including through NewRow, is a PrinterRow, and table copies stay PrinterDataTable. The data set
 * keeps a field pointing at its table, and Clone rebinds that field on the copy.
 */
using System;
using System.Data;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// The printers the user has defined, Printers.xml in the user's folder:
    /// one Printer row per printer, in the namespace of the printers definition.
    /// SMTPRINT.SMT (PrintersFile) is written from it in the same order.
    /// </summary>
    [Serializable]
    public class Printers : DataSet
    {
        private PrinterDataTable _TablePrinter;

        public Printers()
        {
            DataSetName = "Printers";
            // The namespace is carried into XML written from or read into this data set, so XML in
            // another namespace does not map onto the Printer table.
            Namespace = "http://tempuri.org/PrintersDef.xsd";
            _TablePrinter = new PrinterDataTable();
            Tables.Add(_TablePrinter);
        }

        public PrinterDataTable Printer
        {
            get { return _TablePrinter; }
        }

        public override DataSet Clone()
        {
            Printers Cloned = (Printers)base.Clone();
            // The field must point at the table inside the clone's own Tables collection, looked
            // up by the name "Printer". Otherwise the clone's Printer property would not return
            // the table that holds its data.
            Cloned._TablePrinter = (PrinterDataTable)Cloned.Tables["Printer"];
            return Cloned;
        }

        public class PrinterDataTable : DataTable
        {
            public PrinterDataTable() : base("Printer")
            {
                // Every column has a default, so a row from NewPrinterRow has a value in each
                // cell: a new printer is layout "P", page length 64, Narrow "N" and not the
                // default.
                Columns.Add("PrinterName", typeof(string)).DefaultValue = string.Empty;
                Columns.Add("PrinterTitle", typeof(string)).DefaultValue = string.Empty;
                Columns.Add("Layout", typeof(string)).DefaultValue = "P";
                Columns.Add("PageLength", typeof(short)).DefaultValue = (short)64;
                Columns.Add("Narrow", typeof(string)).DefaultValue = "N";
                Columns.Add("Default", typeof(bool)).DefaultValue = false;
            }

            public PrinterRow NewPrinterRow()
            {
                // The cast holds because NewRowFromBuilder makes every row of this table a
                // PrinterRow.
                return (PrinterRow)NewRow();
            }

            protected override DataTable CreateInstance()
            {
                // DataTable calls this when it clones or copies the table, so the copy keeps this
                // class and its typed rows.
                return new PrinterDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder Builder)
            {
                return new PrinterRow(Builder);
            }

            protected override Type GetRowType()
            {
                // Tells DataTable which row class to use for its row arrays, matching what
                // NewRowFromBuilder creates.
                return typeof(PrinterRow);
            }
        }

        public class PrinterRow : DataRow
        {
            internal PrinterRow(DataRowBuilder Builder) : base(Builder)
            {
            }

            public string PrinterName
            {
                // Each getter casts the stored object straight to the column's type; the defaults
                // set on new rows keep these cells filled.
                get { return (string)this["PrinterName"]; }
                set { this["PrinterName"] = value; }
            }

            public string PrinterTitle
            {
                get { return (string)this["PrinterTitle"]; }
                set { this["PrinterTitle"] = value; }
            }

            public string Layout
            {
                get { return (string)this["Layout"]; }
                set { this["Layout"] = value; }
            }

            public short PageLength
            {
                get { return (short)this["PageLength"]; }
                set { this["PageLength"] = value; }
            }

            public string Narrow
            {
                get { return (string)this["Narrow"]; }
                set { this["Narrow"] = value; }
            }

            public bool Default
            {
                get { return (bool)this["Default"]; }
                set { this["Default"] = value; }
            }
        }
    }
}
