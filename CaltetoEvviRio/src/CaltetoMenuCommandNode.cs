using System.Windows.Forms;
using Calteto.EvviRio;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;
using Calteto.EvviRio.GUI;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Describes a menu tree node implementation that allows launch
	/// of commands.
	/// </summary>
	public class CaltetoMenuCommandNode :
		CaltetoMenuParamNode
	{
		protected char _ExclusiveAccess = '0';

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		public CaltetoMenuCommandNode (string DisplayText, string ToolTipText) : base (DisplayText, ToolTipText)
		{}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		public CaltetoMenuCommandNode (string DisplayText, string ToolTipText, string[] Params) : base (DisplayText, ToolTipText, Params)
		{}

		/// <summary>
		/// Performs all actions necessary before this node node is
        /// launched.
		/// </summary>
		/// <returns>Returns <code>true</code> if there were no problems or none were detected.</returns>
		public override bool PreLaunch()
		{
			return base.PreLaunch();
		}

		/// <summary>
		/// Determines whether a command node can be launched.
		/// </summary>
		public virtual bool CanLaunch
		{ get { return true;} }

		public virtual char ExclusiveAccess
		{
			get {return _ExclusiveAccess;}
			set {_ExclusiveAccess = value;}
		}

	}
}
