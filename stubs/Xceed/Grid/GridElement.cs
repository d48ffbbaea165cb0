// Stand-in for Xceed's grid element types (Xceed.Grid; paid library): the common base of rows and
// cells with their inherited colours and font, the style a cell is painted with, the paint event
// arguments handed to rows and cell viewers (graphics moved to the element's corner), and the small
// enums and interfaces of the grid.
using System;
using System.Drawing;

namespace Xceed.Grid
{
    public enum AutoHeightMode
    {
        AllContent,
    }

    public enum SortDirection
    {
        None,
        Ascending,
    }

    public enum GridScrollBars
    {
        None,
        Vertical,
    }

    public enum VisualGridElementState
    {
        Normal,
    }

    /// <summary>Formatting context handed to a viewer's text hook.</summary>
    public class CellTextFormatInfo
    {
    }

    /// <summary>Formatting context handed to a viewer's image hook.</summary>
    public class CellImageFormatInfo
    {
    }

    /// <summary>A control that can edit a cell's value.</summary>
    public interface ICellEditor
    {
    }

    /// <summary>Measures and paints a cell's value; PaintCellValue returns true when it painted.</summary>
    public interface ICellViewer
    {
        int GetFittedHeight(Cell cell, AutoHeightMode mode);

        int GetFittedWidth(Cell cell);

        bool PaintCellValue(GridPaintEventArgs e, Cell cell);
    }

    public class GridPaintEventArgs : EventArgs
    {
        internal GridPaintEventArgs(Graphics graphics, Rectangle displayRectangle)
        {
            Graphics = graphics;
            DisplayRectangle = displayRectangle;
        }

        public Graphics Graphics { get; private set; }

        /// <summary>The element's area, its top left corner at (0, 0).</summary>
        public Rectangle DisplayRectangle { get; private set; }
    }

    /// <summary>The colours and font an element is shown with.</summary>
    public class GridElementStyle
    {
        internal GridElementStyle(Color foreColor, Color backColor, Font font)
        {
            ForeColor = foreColor;
            BackColor = backColor;
            Font = font;
        }

        public Color ForeColor { get; private set; }

        internal Color BackColor { get; private set; }

        internal Font Font { get; private set; }
    }

    /// <summary>A part of a grid; colours and font left unset come from its parent (cell, row, grid).</summary>
    public abstract class GridElement
    {
        private Color foreColor_ = Color.Empty;
        private Color backColor_ = Color.Empty;
        private Font font_;

        public abstract GridControl ParentGrid { get; }

        internal abstract GridElement ParentElement { get; }

        public Color ForeColor
        {
            get
            {
                if (!foreColor_.IsEmpty) return foreColor_;
                if (ParentElement != null) return ParentElement.ForeColor;
                return ParentGrid != null ? ParentGrid.ForeColor : SystemColors.WindowText;
            }
            set { foreColor_ = value; Invalidate(); }
        }

        public Color BackColor
        {
            get
            {
                if (!backColor_.IsEmpty) return backColor_;
                if (ParentElement != null) return ParentElement.BackColor;
                return ParentGrid != null ? ParentGrid.BackColor : SystemColors.Window;
            }
            set { backColor_ = value; Invalidate(); }
        }

        public Font Font
        {
            get
            {
                if (font_ != null) return font_;
                if (ParentElement != null) return ParentElement.Font;
                return ParentGrid != null ? ParentGrid.Font : System.Windows.Forms.Control.DefaultFont;
            }
            set { font_ = value; Invalidate(); }
        }

        internal void CopyLookFrom(GridElement other)
        {
            foreColor_ = other.foreColor_;
            backColor_ = other.backColor_;
            font_ = other.font_;
        }

        internal void Invalidate()
        {
            GridControl grid = ParentGrid;
            if (grid != null)
            {
                grid.Invalidate();
            }
        }
    }

    public abstract class VisualGridElement : GridElement
    {
        /// <summary>The colours and font the element is painted with; a selected row shows the selection colours.</summary>
        public GridElementStyle GetDisplayVisualStyle(VisualGridElementState state)
        {
            GridControl grid = ParentGrid;
            Row row = this as Row ?? (this is Cell ? ((Cell)this).ParentRow : null);
            if (grid != null && row != null && grid.ShowsSelected(row))
            {
                return new GridElementStyle(grid.SelectionForeColor, grid.SelectionBackColor, Font);
            }
            return new GridElementStyle(ForeColor, BackColor, Font);
        }
    }
}
