using System.Collections;
using System.Windows.Forms;

namespace Calteto.EvviRio
{
	/// <summary>
	/// Compares books list items by the text of one column; the order is the one last chosen,
	/// <code>LastSort</code>, shared by all the lists.
	/// </summary>
	public class ListViewItemComparer : IComparer
	{
		private readonly int _Column;

		public ListViewItemComparer (int column)
		{
			_Column = column;
		}

		public static SortOrder LastSort {get; set;}

		public int Compare (object x, object y)
		{
			int result = string.Compare (((ListViewItem)x).SubItems[_Column].Text, ((ListViewItem)y).SubItems[_Column].Text);
			return LastSort == SortOrder.Descending ? -result : result;
		}
	}
}
