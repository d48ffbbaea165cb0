// Stand-in for Xceed's Cell and DataCell (Xceed.Grid; paid library): a row's value under a column,
// with its own colours, font, viewer and mouse events, painted by its viewer or as text.
using System;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid.Viewers;

namespace Xceed.Grid
{
    public class Cell : VisualGridElement
    {
        private readonly CellRow row_;
        private readonly Column column_;
        private object value_;
        private bool visible_ = true;
        private CellViewerManager viewerManager_;

        internal Cell(CellRow row, Column column)
        {
            row_ = row;
            column_ = column;
        }

        public event EventHandler Click;

        public event MouseEventHandler MouseDown;

        public event EventHandler MouseEnter;

        public event EventHandler MouseLeave;

        public override GridControl ParentGrid
        {
            get { return row_.ParentGrid; }
        }

        internal override GridElement ParentElement
        {
            get { return row_; }
        }

        public GridControl GridControl
        {
            get { return row_.ParentGrid; }
        }

        public CellRow ParentRow
        {
            get { return row_; }
        }

        public Column ParentColumn
        {
            get { return column_; }
        }

        public string FieldName
        {
            get { return column_.FieldName; }
        }

        public object Value
        {
            get { return value_; }
            set { value_ = value; Invalidate(); }
        }

        public object Tag { get; set; }

        public bool Visible
        {
            get { return visible_; }
            set { visible_ = value; Invalidate(); }
        }

        public bool ReadOnly { get; set; }

        /// <summary>Long text wraps onto more lines instead of being cut.</summary>
        public bool WordWrap { get; set; }

        /// <summary>The viewer of this cell alone; the column's viewer otherwise.</summary>
        public CellViewerManager CellViewerManager
        {
            get { return viewerManager_; }
            set { viewerManager_ = value; Invalidate(); }
        }

        /// <summary>A point of the cell (its corner at 0, 0) on the screen.</summary>
        public Point PointToScreen(Point point)
        {
            Rectangle bounds = GridControl.BoundsOf(this);
            return GridControl.PointToScreen(new Point(bounds.X + point.X, bounds.Y + point.Y));
        }

        internal ICellViewer Viewer
        {
            get { return (ICellViewer)viewerManager_ ?? column_.CellViewer; }
        }

        internal string Text
        {
            get { return value_ == null || value_ is DBNull ? string.Empty : Convert.ToString(value_); }
        }

        internal void Paint(Graphics graphics, Size size)
        {
            GridElementStyle style = GetDisplayVisualStyle(VisualGridElementState.Normal);
            Rectangle area = new Rectangle(Point.Empty, size);
            using (Brush brush = new SolidBrush(style.BackColor))
            {
                graphics.FillRectangle(brush, area);
            }
            if (!visible_) return;
            ICellViewer viewer = Viewer;
            if (viewer != null && viewer.PaintCellValue(new GridPaintEventArgs(graphics, area), this)) return;
            Image image = value_ as Image;
            if (image != null)
            {
                graphics.DrawImage(image, new Rectangle(2, (size.Height - Math.Min(image.Height, size.Height)) / 2,
                    Math.Min(image.Width, size.Width), Math.Min(image.Height, size.Height)));
                return;
            }
            TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.EndEllipsis
                | (WordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            TextRenderer.DrawText(graphics, Text, style.Font, Rectangle.Inflate(area, -2, 0), style.ForeColor, flags);
        }

        internal void RaiseClick(MouseEventArgs e)
        {
            if (Click != null) Click(this, e);
        }

        internal void RaiseMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null) MouseDown(this, e);
        }

        internal void RaiseMouseEnter()
        {
            if (MouseEnter != null) MouseEnter(this, EventArgs.Empty);
        }

        internal void RaiseMouseLeave()
        {
            if (MouseLeave != null) MouseLeave(this, EventArgs.Empty);
        }
    }

    /// <summary>A cell of a data row.</summary>
    public class DataCell : Cell
    {
        internal DataCell(CellRow row, Column column)
            : base(row, column)
        {
        }
    }
}
