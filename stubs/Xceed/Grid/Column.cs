// Stand-in for Xceed's Column (Xceed.Grid; paid library): a grid column bound to a field name, with
// its title, width, place, visibility, read-only flag, sorting and cell viewer.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Grid
{
    public class Column
    {
        private string title_;
        private int width_ = 100;
        private int visibleIndex_;
        private bool visible_ = true;
        private SortDirection sortDirection_ = SortDirection.None;
        private ICellViewer cellViewer_;
        internal GridControl Grid;
        internal int SortOrder = int.MaxValue;

        public Column(string fieldName, Type dataType)
        {
            FieldName = fieldName;
            DataType = dataType;
        }

        public event EventHandler WidthChanged;

        public event EventHandler VisibleIndexChanged;

        public string FieldName { get; private set; }

        internal Type DataType { get; private set; }

        /// <summary>The header text; the field name when none is set.</summary>
        public string Title
        {
            get { return title_ ?? FieldName; }
            set { title_ = value; Invalidate_(); }
        }

        public int Width
        {
            get { return width_; }
            set
            {
                value = Math.Max(0, value);
                if (value == width_) return;
                width_ = value;
                Invalidate_();
                if (WidthChanged != null) WidthChanged(this, EventArgs.Empty);
            }
        }

        public bool Visible
        {
            get { return visible_; }
            set { visible_ = value; Invalidate_(); }
        }

        /// <summary>The column's place among the shown columns, from the left.</summary>
        public int VisibleIndex
        {
            get { return visibleIndex_; }
            set
            {
                if (value == visibleIndex_) return;
                if (Grid != null)
                {
                    Grid.Columns.MoveVisible(this, value);
                }
                else
                {
                    visibleIndex_ = value;
                }
                Invalidate_();
            }
        }

        public bool ReadOnly { get; set; }

        /// <summary>Sorting the rows by this column; the sort keys apply in the order they were set.</summary>
        public SortDirection SortDirection
        {
            get { return sortDirection_; }
            set
            {
                if (value == sortDirection_) return;
                sortDirection_ = value;
                SortOrder = value == SortDirection.None ? int.MaxValue : (Grid != null ? Grid.NextSortOrder() : 0);
                if (Grid != null) Grid.OnSortChanged();
            }
        }

        /// <summary>The column's place among the sort keys, or -1 when it does not sort.</summary>
        public int SortIndex
        {
            get { return Grid == null || sortDirection_ == SortDirection.None ? -1 : Grid.Columns.SortKeys().IndexOf(this); }
        }

        public ICellViewer CellViewer
        {
            get { return cellViewer_; }
            set { cellViewer_ = value; Invalidate_(); }
        }

        public int Index
        {
            get { return Grid == null ? -1 : Grid.Columns.IndexOf(this); }
        }

        /// <summary>The width that shows the title and every value of the column.</summary>
        public int GetFittedWidth()
        {
            Font font = Grid != null ? Grid.Font : Control.DefaultFont;
            int width = TextRenderer.MeasureText(Title, font).Width;
            if (Grid != null)
            {
                foreach (DataRow row in Grid.DataRows)
                {
                    Cell cell = row.Cells[Index];
                    ICellViewer viewer = cell.Viewer;
                    width = Math.Max(width, viewer != null ? viewer.GetFittedWidth(cell) : TextRenderer.MeasureText(cell.Text, cell.Font).Width);
                }
            }
            return width + 6;
        }

        internal void SetVisibleIndex(int index)
        {
            if (index == visibleIndex_) return;
            visibleIndex_ = index;
            if (VisibleIndexChanged != null) VisibleIndexChanged(this, EventArgs.Empty);
        }

        private void Invalidate_()
        {
            if (Grid != null) Grid.Invalidate();
        }
    }
}
