using System;
using System.Drawing;

using Xceed.Grid;
using Xceed.Grid.Viewers;
using Xceed.UI;

namespace Caltavex.UI.Common.Controls.Gridable
{
	/// <summary>
	/// Custom base class for cell viewers.
	/// </summary>
	public abstract class CustomBaseCellViewer : CellViewerManager 
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="textOnly">True to display the text only in the cell.</param>
		protected CustomBaseCellViewer(bool textOnly)
		{
			this.ImagePadding	= new Margins( 1 );
			this.TextPadding	= new Margins( 1 );

			if( textOnly )
			{
				// Text-only viewers reserve no image area.
				this.ImageArea = ImageArea.None;
			}
			else
			{
				this.ImageAlignment	= ViewerImageAlignment.BottomRight;
				this.ImageArea		= ImageArea.Cell;
				// Images are zoomed into the cell and anchored to the bottom right.
				this.ImageStyle		= ImageStyle.Zoom;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		protected CustomBaseCellViewer():this(false)
		{
		}

		/// <summary>
		/// Called when the formatted text content of a cell will be made available.
		/// </summary>
		/// <param name="value">The value of the cell.</param>
		/// <param name="formatInfo">The formatting information of the cell.</param>
		/// <param name="gridElement">A reference to the grid element requesting the text.</param>
		/// <returns>The formatted text content of the cell.</returns>
		protected override string GetTextCore ( object value, CellTextFormatInfo formatInfo, GridElement gridElement )
		{
			// Null and DBNull show as empty, so GetText_ never receives them.
			if( value == null || value is System.DBNull )
				return string.Empty;

			return GetText_(value);
		}

		/// <summary>
		/// Called when the image content of a cell will be made available.
		/// </summary>
		/// <param name="value">The value of the cell.</param>
		/// <param name="formatInfo">The formatting information of the cell.</param>
		/// <param name="gridElement">A reference to the grid element requesting the image.</param>
		/// <returns>The image content of the cell or null to use the default Xceed grid image picker.</returns>
		protected override Image GetImageCore( object value, CellImageFormatInfo formatInfo, GridElement gridElement)
		{
			// Returning null here lets the grid pick its default image, and GetImage_ never
			// receives null or DBNull.
			if( value == null || value is System.DBNull )
				return null;

			return GetImage_(value);
		}

		/// <summary>
		/// Intended to be overridden to provide custom drawing text for cell viewers.
		/// </summary>
		/// <param name="cellValue">cell value.</param>
		/// <returns>Cell text.</returns>
		protected virtual string GetText_(object cellValue)
		{
			// By default, cells show no text unless a subclass overrides this.
			return string.Empty;
		} 

		/// <summary>
		/// Intended to be overridden to provide custom drawing image for cell viewers.
		/// </summary>
		/// <param name="cellValue">cell value.</param>
		/// <returns>Cell image.</returns>
		protected virtual Image GetImage_(object cellValue)
		{
			// Null means the grid's default image picker is used.
			return null;
		}
	}
}
