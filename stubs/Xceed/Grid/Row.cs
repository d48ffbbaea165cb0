// Stand-in for Xceed's rows and groups (Xceed.Grid; paid library): the row base with its height,
// visibility, selection and paint and click hooks; data rows holding a cell per column; the column
// title row; text rows; group header rows and the groups that gather data rows by a field's value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid.Collections;

namespace Xceed.Grid
{
    public abstract class Row : VisualGridElement, ISupportInitialize
    {
        private int height_ = -1;
        private bool visible_ = true;
        private GridControl grid_;
        internal Group Group;

        public override GridControl ParentGrid
        {
            get { return grid_; }
        }

        internal override GridElement ParentElement
        {
            get { return null; }
        }

        public int Height
        {
            get { return height_ >= 0 ? height_ : DefaultHeight; }
            set { height_ = value; Invalidate(); }
        }

        public bool Visible
        {
            get { return visible_; }
            set { visible_ = value; Invalidate(); }
        }

        /// <summary>Whether the row is among the grid's selected rows; setting it adds or removes it.</summary>
        public bool IsSelected
        {
            get { return grid_ != null && grid_.SelectedRows.Contains(this); }
            set
            {
                if (grid_ == null || value == IsSelected) return;
                if (value) grid_.SelectedRows.Add(this); else grid_.SelectedRows.Remove(this);
            }
        }

        /// <summary>True for the grid's current row (the one last clicked or moved to).</summary>
        public bool IsCurrent
        {
            get { return grid_ != null && grid_.CurrentRow == this; }
        }

        /// <summary>The group the row is shown in, or null.</summary>
        public Group ParentGroup
        {
            get { return Group; }
        }

        internal virtual int DefaultHeight
        {
            get { return Font.Height + 5; }
        }

        /// <summary>A copy of this row, used when the row serves as a template (a group's header rows).</summary>
        protected virtual Row CreateInstance()
        {
            Row copy = (Row)MemberwiseClone();
            copy.grid_ = null;
            copy.Group = null;
            return copy;
        }

        protected virtual void PaintBackground(GridPaintEventArgs e)
        {
            using (Brush brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brush, e.DisplayRectangle);
            }
        }

        protected virtual void PaintForeground(GridPaintEventArgs e)
        {
        }

        /// <summary>A click on the row; the arguments are MouseEventArgs relative to the row.</summary>
        protected virtual void OnClick(EventArgs e)
        {
        }

        protected virtual void OnDoubleClick(EventArgs e)
        {
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        internal Row NewInstance()
        {
            return CreateInstance();
        }

        internal virtual void Attach(GridControl grid)
        {
            grid_ = grid;
        }

        internal void CopyFrom(Row template)
        {
            CopyLookFrom(template);
            height_ = template.height_;
        }

        internal void Paint(Graphics graphics, Rectangle bounds)
        {
            GridPaintEventArgs e = new GridPaintEventArgs(graphics, new Rectangle(Point.Empty, bounds.Size));
            PaintBackground(e);
            PaintForeground(e);
        }

        internal void RaiseClick(MouseEventArgs e)
        {
            OnClick(e);
        }

        internal void RaiseDoubleClick(MouseEventArgs e)
        {
            OnDoubleClick(e);
        }
    }

    /// <summary>A row that shows a cell under each column.</summary>
    public abstract class CellRow : Row
    {
        private readonly CellList cells_;

        internal CellRow()
        {
            cells_ = new CellList(this);
        }

        public CellList Cells
        {
            get { return cells_; }
        }

        internal override int DefaultHeight
        {
            get { return Font.Height + 4; }
        }

        protected override void PaintForeground(GridPaintEventArgs e)
        {
            GridControl grid = ParentGrid;
            if (grid == null) return;
            foreach (KeyValuePair<Column, Rectangle> place in grid.ColumnPlaces(this))
            {
                Cell cell = cells_[place.Key.Index];
                GraphicsStateKeeper_ keep = new GraphicsStateKeeper_(e.Graphics, place.Value);
                try
                {
                    cell.Paint(e.Graphics, place.Value.Size);
                }
                finally
                {
                    keep.Restore();
                }
                grid.PaintCellLines(e.Graphics, place.Value);
            }
        }

        private struct GraphicsStateKeeper_
        {
            private readonly Graphics graphics_;
            private readonly System.Drawing.Drawing2D.GraphicsState state_;

            public GraphicsStateKeeper_(Graphics graphics, Rectangle bounds)
            {
                graphics_ = graphics;
                state_ = graphics.Save();
                graphics.SetClip(bounds, System.Drawing.Drawing2D.CombineMode.Intersect);
                graphics.TranslateTransform(bounds.X, bounds.Y);
            }

            public void Restore()
            {
                graphics_.Restore(state_);
            }
        }
    }

    /// <summary>A row of values, one cell per column.</summary>
    public class DataRow : CellRow
    {
        private bool editing_;

        public object Tag { get; set; }

        public bool ReadOnly { get; set; }

        public void BeginEdit()
        {
            editing_ = true;
        }

        /// <summary>Ends the changes begun by BeginEdit and shows them (sorting and grouping again).</summary>
        public void EndEdit()
        {
            if (!editing_) return;
            editing_ = false;
            if (ParentGrid != null) ParentGrid.OnRowEdited(this);
        }
    }

    /// <summary>The cells of a row, one per grid column, by column index or field name.</summary>
    public class CellList : IEnumerable<Cell>
    {
        private readonly CellRow row_;
        private readonly Dictionary<Column, DataCell> cells_ = new Dictionary<Column, DataCell>();

        internal CellList(CellRow row)
        {
            row_ = row;
        }

        public int Count
        {
            get { return row_.ParentGrid == null ? 0 : row_.ParentGrid.Columns.Count; }
        }

        public Cell this[int index]
        {
            get { return Of_(row_.ParentGrid.Columns[index]); }
        }

        public Cell this[string fieldName]
        {
            get
            {
                Column column = row_.ParentGrid == null ? null : row_.ParentGrid.Columns[fieldName];
                if (column == null) throw new ArgumentException("No column " + fieldName, "fieldName");
                return Of_(column);
            }
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            if (row_.ParentGrid == null) yield break;
            foreach (Column column in row_.ParentGrid.Columns) yield return Of_(column);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private DataCell Of_(Column column)
        {
            DataCell cell;
            if (!cells_.TryGetValue(column, out cell))
            {
                cell = new DataCell(row_, column);
                cells_[column] = cell;
            }
            return cell;
        }
    }

    /// <summary>The row that shows the column titles; a click on a title sorts by that column.</summary>
    public class ColumnManagerRow : Row
    {
        internal override int DefaultHeight
        {
            get { return Font.Height + 6; }
        }

        protected override void PaintBackground(GridPaintEventArgs e)
        {
            e.Graphics.FillRectangle(SystemBrushes.Control, e.DisplayRectangle);
        }

        protected override void PaintForeground(GridPaintEventArgs e)
        {
            GridControl grid = ParentGrid;
            if (grid == null) return;
            foreach (KeyValuePair<Column, Rectangle> place in grid.ColumnPlaces(this))
            {
                Rectangle box = place.Value;
                ControlPaint.DrawBorder3D(e.Graphics, box, Border3DStyle.RaisedInner);
                string title = place.Key.Title + (place.Key.SortDirection == SortDirection.Ascending ? " \u25B4" : "");
                TextRenderer.DrawText(e.Graphics, title, Font, Rectangle.Inflate(box, -3, 0), ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            MouseEventArgs mouse = e as MouseEventArgs;
            GridControl grid = ParentGrid;
            if (grid == null || mouse == null) return;
            foreach (KeyValuePair<Column, Rectangle> place in grid.ColumnPlaces(this))
            {
                if (place.Value.Contains(mouse.Location))
                {
                    grid.SortBy(place.Key);
                    return;
                }
            }
        }
    }

    /// <summary>A row that shows one text across the grid.</summary>
    public class TextRow : Row
    {
        private string text_;

        public TextRow()
            : this(string.Empty)
        {
        }

        public TextRow(string text)
        {
            text_ = text;
        }

        public string Text
        {
            get { return text_; }
            set { text_ = value; Invalidate(); }
        }

        /// <summary>The height that shows the whole text at the grid's width.</summary>
        public int GetFittedHeight(AutoHeightMode mode)
        {
            int width = ParentGrid != null ? Math.Max(1, ParentGrid.ClientSize.Width - 6) : 1000;
            return TextRenderer.MeasureText(text_ ?? string.Empty, Font, new Size(width, 0), TextFormatFlags.WordBreak).Height + 4;
        }

        internal override int DefaultHeight
        {
            get { return GetFittedHeight(AutoHeightMode.AllContent); }
        }

        protected override void PaintForeground(GridPaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, text_, Font, Rectangle.Inflate(e.DisplayRectangle, -3, -2), ForeColor,
                TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>The selector part of a row; grid rows have none of their own.</summary>
    public class RowSelector
    {
    }

    /// <summary>The header row of a group: a collapse box and the group's title; a click on the box or a double click collapses or expands it.</summary>
    public class GroupManagerRow : Row
    {
        public GroupManagerRow()
        {
        }

        public GroupManagerRow(RowSelector rowSelector)
        {
        }

        protected GroupManagerRow(GroupManagerRow template)
        {
            CopyFrom(template);
        }

        internal override int DefaultHeight
        {
            get { return Font.Height + 6; }
        }

        protected override Row CreateInstance()
        {
            return new GroupManagerRow(this);
        }

        protected override void PaintBackground(GridPaintEventArgs e)
        {
            e.Graphics.FillRectangle(SystemBrushes.Control, e.DisplayRectangle);
        }

        protected override void PaintForeground(GridPaintEventArgs e)
        {
            if (ParentGroup == null) return;
            Rectangle box = new Rectangle(3, (e.DisplayRectangle.Height - 9) / 2, 9, 9);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, box);
            e.Graphics.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.X + 6, box.Y + 4);
            if (ParentGroup.Collapsed) e.Graphics.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Y + 6);
            TextRenderer.DrawText(e.Graphics, ParentGroup.Title, Font, new Point(18, (e.DisplayRectangle.Height - Font.Height) / 2), ForeColor);
        }

        protected override void OnClick(EventArgs e)
        {
            MouseEventArgs mouse = e as MouseEventArgs;
            if (ParentGroup != null && mouse != null && mouse.X < 16) ParentGroup.Collapsed = !ParentGroup.Collapsed;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            if (ParentGroup != null) ParentGroup.Collapsed = !ParentGroup.Collapsed;
        }
    }

    /// <summary>
    /// Rows gathered by the value of one field. Put in a grid's GroupTemplates, it is the pattern
    /// (header rows, margin) of the groups UpdateGrouping makes, one per value, titled by the value.
    /// </summary>
    public class Group
    {
        private bool collapsed_;
        internal GridControl Grid;
        internal readonly List<DataRow> Rows = new List<DataRow>();

        public Group(string groupBy)
        {
            GroupBy = groupBy;
            HeaderRows = new RowList(null);
            SideMargin = new GroupMargin();
            Title = string.Empty;
        }

        internal string GroupBy { get; private set; }

        public string Title { get; internal set; }

        public RowList HeaderRows { get; private set; }

        /// <summary>The indent at the left of the group's rows.</summary>
        public GroupMargin SideMargin { get; private set; }

        public bool Collapsed
        {
            get { return collapsed_; }
            set
            {
                collapsed_ = value;
                if (Grid != null) Grid.OnGroupsChanged();
            }
        }

        public void Collapse()
        {
            Collapsed = true;
        }

        public void Expand()
        {
            Collapsed = false;
        }

        public class GroupMargin
        {
            internal GroupMargin()
            {
                Visible = true;
            }

            public bool Visible { get; set; }
        }
    }
}
