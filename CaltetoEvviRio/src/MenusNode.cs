using System.IO;
using System.Windows.Forms;
using System.Xml;
using Calteto.Diagnostics;

namespace Calteto.EvviRio
{
	/// <summary>
	/// A node of the menu tree of a books. The menu XML ({PFX}pmnu.sec merged with the
	/// books' {PFX}dxmn.{SFX}) makes one node per element, captioned by its
	/// <code>displaytext</code> with the tip <code>tooltiptext</code>.
	/// </summary>
	public class MenusNode : TreeNode
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		public MenusNode (string DisplayText, string ToolTipText) : base (DisplayText)
		{
			this.ToolTipText = ToolTipText;
		}

		/// <summary>
		/// Performs all actions necessary before a command under this node is launched:
		/// asks the parent menu node, so that a date node above a command prompts for its dates.
		/// </summary>
		/// <returns>Returns <code>true</code> at the top of the tree.</returns>
		public virtual bool PreLaunch()
		{
			MenusNode ParentNode = Parent as MenusNode;
			return ParentNode == null || ParentNode.PreLaunch();
		}

		/// <summary>
		/// Makes the node for one menu element; the caller adds it to <code>Parent</code> and
		/// makes the nodes of the child elements. The attributes choose the class:
		/// <code>parameter_datemax</code> gives a date node, with <code>parameter_datemin</code>
		/// a date range node (containers whose dates go to the commands under them);
		/// otherwise an element without child elements is a command: <code>inactive="Y"</code>
		/// an inactive one, <code>print="Y"</code> a print one, else a plain one, with the
		/// <code>parameter</code> value as its parameter and <code>exclusive="1"</code> for
		/// exclusive access; any other element is a plain menu node.
		/// </summary>
		public static MenusNode CreateMenusNode (XmlElement Element, TreeNode Parent, DirectoryInfo PortfolioFolder, string BooksSuffix)
		{
			CaltetoDiag.ProgTraceEnter();
			try
			{
				string Text = Element.GetAttribute ("displaytext");
				string Tip = Element.GetAttribute ("tooltiptext");
				if (Element.HasAttribute (CaltetoMenuParamDate.FIRST_DATE_PARAM_NAME))
				{
					if (Element.HasAttribute (CaltetoMenuParamDateRange.LAST_DATE_PARAM_NAME))
						return new CaltetoMenuParamDateRange (Text, Tip, PortfolioFolder.FullName, BooksSuffix);
					return new CaltetoMenuParamDate (Text, Tip, PortfolioFolder.FullName, BooksSuffix);
				}
				if (Element.SelectSingleNode ("*") != null)
					return new MenusNode (Text, Tip);

				string Param = Element.GetAttribute (CaltetoMenuParamNode.BASIC_PARAM_NAME);
				string[] Params = Param == string.Empty ? null : new string[] {Param};
				CaltetoMenuCommandNode Command;
				if (Element.GetAttribute ("inactive") == "Y")
					Command = new CaltetoMenuInactiveCommandNode (Text, Tip);
				else if (Element.GetAttribute ("print") == "Y")
					Command = new CaltetoMenuCommandPrintNode (Text, Tip, Params);
				else
					Command = new CaltetoMenuCommandNode (Text, Tip, Params);
				if (Element.GetAttribute ("exclusive") == "1")
					Command.ExclusiveAccess = '1';
				return Command;
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
		}
	}
}
