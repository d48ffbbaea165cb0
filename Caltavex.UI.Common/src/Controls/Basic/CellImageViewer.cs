using System.Drawing;

using Xceed.Grid;
using Xceed.Grid.Viewers;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Cell viewer that shows one fixed image in its cell, whatever the cell's value.
	/// </summary>
	public class CellImageViewer : ImageViewer
	{
		private readonly Image image_;

		public CellImageViewer(Image image)
		{
			image_ = image;
		}

		protected override Image GetImageCore(object value, CellImageFormatInfo formatInfo, GridElement gridElement)
		{
			return image_;
		}
	}
}
