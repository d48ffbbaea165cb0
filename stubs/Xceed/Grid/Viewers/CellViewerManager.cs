// Stand-in for Xceed's cell viewers (Xceed.Grid.Viewers; paid library): a viewer paints a cell's
// value as text and/or image through overridable text and image hooks, or hands the painting to an
// inner viewer; ImageViewer shows the value as an image.
using System;
using System.Drawing;
using System.Windows.Forms;
using Xceed.UI;

namespace Xceed.Grid.Viewers
{
    /// <summary>Where the image goes in the cell: ImageAlignment is its usual place (left, middle).</summary>
    public enum ViewerImageAlignment
    {
        ImageAlignment,
        BottomRight,
    }

    public enum ImageArea
    {
        Cell,
        None,
    }

    public enum ImageStyle
    {
        Zoom,
    }

    public class CellViewerManager : ICellViewer
    {
        private readonly ICellViewer inner_;
        private bool zoom_;

        public CellViewerManager()
        {
            ImagePadding = new Margins(0);
            TextPadding = new Margins(2);
        }

        /// <summary>A manager that lets another viewer paint the cell's value (named by valueName).</summary>
        public CellViewerManager(ICellViewer viewer, string valueName)
            : this()
        {
            inner_ = viewer;
        }

        public ViewerImageAlignment ImageAlignment { get; set; }

        public ImageArea ImageArea { get; set; }

        /// <summary>Zoom scales the image to the cell, keeping its proportions.</summary>
        public ImageStyle ImageStyle
        {
            set { zoom_ = value == ImageStyle.Zoom; }
        }

        public Margins ImagePadding { get; set; }

        public Margins TextPadding { get; set; }

        protected virtual string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value);
        }

        protected virtual Image GetImageCore(object value, CellImageFormatInfo formatInfo, GridElement gridElement)
        {
            return value as Image;
        }

        public virtual int GetFittedHeight(Cell cell, AutoHeightMode mode)
        {
            if (inner_ != null) return inner_.GetFittedHeight(cell, mode);
            Image image = Image_(cell);
            int text = TextRenderer.MeasureText(Text_(cell), cell.Font).Height + 2 * TextPadding.All;
            return Math.Max(text, image == null ? 0 : image.Height + 2 * ImagePadding.All);
        }

        public virtual int GetFittedWidth(Cell cell)
        {
            if (inner_ != null) return inner_.GetFittedWidth(cell);
            Image image = Image_(cell);
            return TextRenderer.MeasureText(Text_(cell), cell.Font).Width + 2 * TextPadding.All
                + (image == null ? 0 : image.Width + 2 * ImagePadding.All);
        }

        public virtual bool PaintCellValue(GridPaintEventArgs e, Cell cell)
        {
            if (inner_ != null) return inner_.PaintCellValue(e, cell);
            Rectangle area = e.DisplayRectangle;
            Rectangle textArea = Rectangle.Inflate(area, -TextPadding.All, -TextPadding.All);
            Image image = Image_(cell);
            if (image != null)
            {
                Rectangle room = Rectangle.Inflate(area, -ImagePadding.All, -ImagePadding.All);
                Size size = image.Size;
                if (zoom_ || size.Width > room.Width || size.Height > room.Height)
                {
                    float scale = Math.Min(room.Width / (float)Math.Max(1, size.Width), room.Height / (float)Math.Max(1, size.Height));
                    size = new Size((int)(size.Width * scale), (int)(size.Height * scale));
                }
                Point at = ImageAlignment == ViewerImageAlignment.BottomRight
                    ? new Point(room.Right - size.Width, room.Bottom - size.Height)
                    : new Point(room.Left, room.Top + (room.Height - size.Height) / 2);
                e.Graphics.DrawImage(image, new Rectangle(at, size));
                if (ImageAlignment != ViewerImageAlignment.BottomRight)
                {
                    textArea = Rectangle.FromLTRB(at.X + size.Width + TextPadding.All, textArea.Top, textArea.Right, textArea.Bottom);
                }
            }
            GridElementStyle style = cell.GetDisplayVisualStyle(VisualGridElementState.Normal);
            TextRenderer.DrawText(e.Graphics, Text_(cell), style.Font, textArea, style.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            return true;
        }

        private string Text_(Cell cell)
        {
            return GetTextCore(cell.Value, new CellTextFormatInfo(), cell) ?? string.Empty;
        }

        private Image Image_(Cell cell)
        {
            return ImageArea == ImageArea.None ? null : GetImageCore(cell.Value, new CellImageFormatInfo(), cell);
        }
    }

    /// <summary>Shows a cell's value (an Image, or what GetImageCore makes of it) as an image, without text.</summary>
    public class ImageViewer : CellViewerManager
    {
        protected override string GetTextCore(object value, CellTextFormatInfo formatInfo, GridElement gridElement)
        {
            return string.Empty;
        }
    }
}
