using System.Windows.Forms;
using Calteto.EvviRio;
using Calteto.EvviRio.Admin;
using Calteto.Diagnostics;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Implementation of an <see cref="CaltetoMenu">CaltetoMenu</see> node
	/// that launches a printing operation.
	/// </summary>
	public class CaltetoMenuCommandPrintNode :
		CaltetoMenuCommandNode
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		public CaltetoMenuCommandPrintNode (string DisplayText, string ToolTipText, string[] Params) : base (DisplayText, ToolTipText, Params)
		{}

		/// <summary>
		/// Performs all actions necessary before this menu node is
		/// launched.
		/// </summary>
		/// <returns>Returns <code>true</code> if there were no problems or none were detected.</returns>
		public override bool PreLaunch()
		{
			bool ret = false;
			frmPrintersSelection frmPrintSelection = null;
			CaltetoDiag.ProgTraceEnter ();
			try
			{
				int printerNumber = -1;
				frmPrintSelection = new frmPrintersSelection (false);
				if (frmPrintSelection.PrinterDataSource.Printer.Rows.Count == 1)
					printerNumber = 1;
				else if (frmPrintSelection.ShowDialog() == DialogResult.OK)
					printerNumber = frmPrintSelection.SelectedRow;
				
				if (printerNumber != -1)
				{
					_Params["prP"] = "prP" + printerNumber.ToString();
					ret = base.PreLaunch();
				}
			}
			finally 
			{
				if (frmPrintSelection != null)
				{
					frmPrintSelection.Dispose();
					frmPrintSelection = null;
				}
				CaltetoDiag.ProgTraceLeave ();
			}
			return ret;
		}
	}
}
