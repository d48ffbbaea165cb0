/*
 * Draws a grid cell's integer value as the string at that position in a list of strings. It also
 * reports the size the cell needs, taken from the widest and the tallest string in that list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid;

using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Controls.Gridable
{
	/// <summary>
	/// Summary description for GridableStringList.
	/// </summary>
	public class GridableStringList : ICellViewer
	{
		/// <summary>
		/// Strings looked up by the cell's integer value; the Strings setter replaces the whole
		/// list.
		/// </summary>
		private ArrayList _strings;

		public GridableStringList()
		{
			_strings = new ArrayList();
		}

		public Size PreferredSize( Graphics graphics, Font font )
		{
			// Width and height are maximums taken separately, so the result fits the largest
			// single string rather than all strings stacked; an empty list gives 0 x 0.
			int Width = 0;
			int Height = 0;
			System.Drawing.RectangleF textFormSize;

			for (int i=0;i< _strings.Count;i++ )
			{
				textFormSize = ControlUtils.MeasureDisplayStringWidth(graphics, (string)_strings[i], font);
				Width = Math.Max(Width,(int)textFormSize.Width);
				Height = Math.Max(Height,(int)textFormSize.Height);
			}
			
			return new Size(Width,Height);
		}

		/// <summary> appoints the list of strings for the cell viewer, these string corresponds with the cell
		/// hodling integer values 0..n-1 (n = length of list) appointed by cell.Value
		/// </summary>
		public ArrayList Strings
		{
			get{return _strings;}
			set{_strings = value;}
		}
				
		#region ICellViewer members
		public int GetFittedHeight(Cell cell, AutoHeightMode mode)
		{
			// Measures with a Graphics made from the grid's window handle and disposed right
			// after. The result depends only on the list and the cell font, not on the cell's
			// value or the mode.
			using (Graphics graphics = Graphics.FromHwnd(cell.GridControl.Handle))
				return PreferredSize(graphics,cell.Font).Height;
		}
		#endregion

		#region ICellViewer members
		public int GetFittedWidth(Cell cell)
		{
			using (Graphics graphics = Graphics.FromHwnd(cell.GridControl.Handle))
				return PreferredSize(graphics,cell.Font).Width;
		}
		#endregion

		#region members
		public bool PaintCellValue(GridPaintEventArgs e, Cell cell)
		{
			string Text = string.Empty;
			// A DBNull value returns false and draws nothing.
			if (cell.Value is System.DBNull)
				return false;
			int index = Convert.ToInt32(cell.Value);
			
			// An index equal to or past the count, or -1, leaves Text empty, so nothing visible is
			// drawn; with 3 strings, a value of 3 draws nothing.
			if(index < _strings.Count && index != -1)
				Text = (string)_strings[index];
			Color ForeColor;
			// A selected row is drawn in the grid's selection fore colour, any other row in the
			// row's own fore colour.
			if( ((Xceed.Grid.Row)cell.ParentRow).IsSelected)
				ForeColor = ((Xceed.Grid.GridElement)cell).ParentGrid.SelectionForeColor;
			else
				ForeColor = ((Xceed.Grid.Row)cell.ParentRow).ForeColor;

			(e.Graphics).DrawString(Text,cell.Font,new SolidBrush(ForeColor),0,0);
			return true;
		}
		#endregion
	}
}
