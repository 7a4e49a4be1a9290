using System.Windows.Forms;
using System.Drawing;
using Calteto.EvviRio;
using Calteto.EvviRio.Admin;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Describes a menu tree node implementation that is meant to be
	/// not activated.
	/// </summary>
	public class CaltetoMenuInactiveCommandNode :
		CaltetoMenuCommandNode
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		public CaltetoMenuInactiveCommandNode (string DisplayText, string ToolTipText) : base (DisplayText, ToolTipText)
		{
			base.ForeColor = Color.Gray;
		}

		/// <summary>
		/// Performs all actions necessary before this menu node is
		/// launched.
		/// </summary>
		/// <returns>Returns <code>false</code> always.</returns>
		public override bool PreLaunch()
		{
			return false;
		}

		/// <summary>
		/// Determines whether a command node is selectable.
		/// </summary>
		public override bool CanLaunch
		{ get { return false;} }
	}
}
