using System;
using System.Windows.Forms;

namespace Calteto.EvviRio.GUI
{
	/// <summary>
	/// Sizes the column styles of a grid to shares of its width: column i gets
	/// proportions[i] of the width left beside the row headers and the scroll bar,
	/// and never less than minimumWidths[i].
	/// </summary>
	public class GridLayoutHelper
	{
		private DataGrid			_Grid;
		private DataGridTableStyle	_TableStyle;
		private decimal[]			_Proportions;
		private int[]				_MinimumWidths;

		public GridLayoutHelper( DataGrid Grid, DataGridTableStyle TableStyle, decimal[] Proportions, int[] MinimumWidths )
		{
			_Grid = Grid;
			_TableStyle = TableStyle;
			_Proportions = Proportions;
			_MinimumWidths = MinimumWidths;
		}

		public void SizeTheGrid()
		{
			int UsableWidth = _Grid.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 4;
			if( _TableStyle.RowHeadersVisible )
			{
				UsableWidth -= _TableStyle.RowHeaderWidth;
			}

			for( int i = 0; i < _TableStyle.GridColumnStyles.Count && i < _Proportions.Length; i++ )
			{
				_TableStyle.GridColumnStyles[ i ].Width = Math.Max( _MinimumWidths[ i ], (int)( _Proportions[ i ] * UsableWidth ) );
			}
		}
	}
}
