// Stand-in for Xceed's GridControl (Xceed.Grid; paid library): an owner-drawn WinForms grid. It
// shows its fixed header rows, its data rows (sorted by the columns' sort keys, gathered into
// collapsible groups when group templates are set) and its fixed footer rows, scrolls vertically,
// selects rows with the mouse and keys, raises the cells' and rows' mouse events, and edits a cell
// in place on a double click (or F2) unless the grid, row, column or cell is read-only.
// No licence key is needed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Grid.Collections;

namespace Xceed.Grid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        private const int SELECTOR_WIDTH = 12;
        private const int GROUP_INDENT = 12;
        private readonly VScrollBar scrollBar_ = new VScrollBar();
        private readonly TextBox editor_ = new TextBox();
        private Cell edited_;
        private Row current_;
        private Row anchor_;
        private Cell hovered_;
        private Row pressedRow_;
        private Cell pressedCell_;
        private int sortOrder_;
        private bool initializing_;
        private GridScrollBars scrollBars_ = GridScrollBars.Vertical;
        private SelectionMode selectionMode_ = SelectionMode.MultiExtended;
        private Color gridLineColor_ = SystemColors.ControlLight;

        public GridControl()
        {
            Columns = new ColumnList(this);
            DataRows = new DataRowList(this);
            FixedHeaderRows = new RowList(this);
            FixedFooterRows = new RowList(this);
            GroupTemplates = new GroupList(this);
            Groups = new GroupList(this);
            SelectedRows = new SelectedRowList(this);
            RowSelectorPane = new RowSelectorPane(this);
            SelectionForeColor = SystemColors.HighlightText;
            SelectionBackColor = SystemColors.Highlight;
            HideSelection = true;
            AllowCellNavigation = true;
            BackColor = SystemColors.Window;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.UserPaint, true);
            scrollBar_.Dock = DockStyle.Right;
            scrollBar_.Visible = false;
            scrollBar_.ValueChanged += (s, e) => Invalidate();
            editor_.Visible = false;
            editor_.BorderStyle = BorderStyle.FixedSingle;
            editor_.KeyDown += Editor_KeyDown_;
            editor_.LostFocus += (s, e) => EndCellEdit_(true);
            Controls.Add(scrollBar_);
            Controls.Add(editor_);
        }

        public event EventHandler SelectedRowsChanged;

        /// <summary>Raised when the sort keys change.</summary>
        public event EventHandler Sorted;

        public event EventHandler DataRowsChanged;

        public ColumnList Columns { get; private set; }

        public DataRowList DataRows { get; private set; }

        /// <summary>The pattern (height, colours, font) of new data rows.</summary>
        public DataRow DataRowTemplate { get; set; }

        public RowList FixedHeaderRows { get; private set; }

        public RowList FixedFooterRows { get; private set; }

        /// <summary>The groups to gather the data rows in; UpdateGrouping applies them.</summary>
        public GroupList GroupTemplates { get; private set; }

        /// <summary>The groups shown, one per value of the grouping field.</summary>
        public GroupList Groups { get; private set; }

        public SelectedRowList SelectedRows { get; private set; }

        public RowSelectorPane RowSelectorPane { get; private set; }

        public SelectionMode SelectionMode
        {
            get { return selectionMode_; }
            set { selectionMode_ = value; if (value == SelectionMode.None) SelectedRows.Clear(); }
        }

        public Color SelectionForeColor { get; set; }

        internal Color SelectionBackColor { get; set; }

        /// <summary>When set, the selection is not shown while the grid has no focus.</summary>
        public bool HideSelection { get; set; }

        /// <summary>When cleared, cells are not edited in place.</summary>
        public bool AllowCellNavigation { get; set; }

        public bool ReadOnly { get; set; }

        public Color GridLineColor
        {
            get { return gridLineColor_; }
            set { gridLineColor_ = value; Invalidate(); }
        }

        public GridScrollBars ScrollBars
        {
            get { return scrollBars_; }
            set { scrollBars_ = value; UpdateScroll_(); }
        }

        public void BeginInit()
        {
            initializing_ = true;
        }

        public void EndInit()
        {
            initializing_ = false;
            UpdateScroll_();
            Invalidate();
        }

        /// <summary>The data rows in the order they are shown (sorted; by group when grouped).</summary>
        public IList<DataRow> GetSortedDataRows(bool recursive)
        {
            List<DataRow> rows = new List<DataRow>();
            if (Groups.Count > 0)
            {
                foreach (Group group in Groups) rows.AddRange(group.Rows);
            }
            else
            {
                rows.AddRange(Sorted_());
            }
            return rows;
        }

        /// <summary>The cell (of a data row) or row at a point of the grid, or null.</summary>
        public VisualGridElement GetVisualGridElementAtPoint(Point point)
        {
            foreach (KeyValuePair<Row, Rectangle> line in Lines_())
            {
                if (!line.Value.Contains(point)) continue;
                Cell cell = CellAt_(line.Key, line.Value, point);
                return cell != null ? (VisualGridElement)cell : line.Key;
            }
            return null;
        }

        /// <summary>Gathers the data rows into groups again, by the first group template's field.</summary>
        public void UpdateGrouping()
        {
            Dictionary<string, bool> collapsed = new Dictionary<string, bool>();
            foreach (Group old in Groups) collapsed[old.Title] = old.Collapsed;
            foreach (DataRow row in DataRows) row.Group = null;
            List<Group> groups = new List<Group>();
            if (GroupTemplates.Count > 0 && Columns[GroupTemplates[0].GroupBy] != null)
            {
                Group template = GroupTemplates[0];
                Dictionary<string, Group> byTitle = new Dictionary<string, Group>();
                foreach (DataRow row in Sorted_())
                {
                    string title = row.Cells[template.GroupBy].Text;
                    Group group;
                    if (!byTitle.TryGetValue(title, out group))
                    {
                        group = new Group(template.GroupBy) { Title = title, Grid = this };
                        group.SideMargin.Visible = template.SideMargin.Visible;
                        foreach (Row header in template.HeaderRows)
                        {
                            Row copy = header.NewInstance();
                            copy.Attach(this);
                            copy.Group = group;
                            group.HeaderRows.Add(copy);
                        }
                        bool wasCollapsed;
                        if (collapsed.TryGetValue(title, out wasCollapsed)) group.Collapsed = wasCollapsed;
                        byTitle[title] = group;
                        groups.Add(group);
                    }
                    row.Group = group;
                    group.Rows.Add(row);
                }
                groups.Sort((a, b) => string.Compare(a.Title, b.Title, StringComparison.CurrentCulture));
            }
            Groups.Set(groups);
            OnGroupsChanged();
        }

        // ---- used by the rows, cells, columns and lists ----

        internal Row CurrentRow
        {
            get { return current_; }
        }

        internal bool ShowsSelected(Row row)
        {
            return SelectedRows.Contains(row) && (!HideSelection || ContainsFocus);
        }

        internal int NextSortOrder()
        {
            return ++sortOrder_;
        }

        internal void OnSortChanged()
        {
            if (Groups.Count > 0) UpdateGrouping(); else Changed_();
            if (Sorted != null) Sorted(this, EventArgs.Empty);
        }

        internal void SortBy(Column column)
        {
            bool ascending = column.SortDirection != SortDirection.Ascending || Columns.SortKeys().Count > 1;
            foreach (Column other in Columns)
            {
                if (other != column && other.SortDirection != SortDirection.None) other.SortDirection = SortDirection.None;
            }
            column.SortDirection = ascending ? SortDirection.Ascending : SortDirection.None;
        }

        internal void OnColumnsChanged()
        {
            Changed_();
        }

        internal void OnDataRowsChanged()
        {
            Changed_();
            if (DataRowsChanged != null) DataRowsChanged(this, EventArgs.Empty);
        }

        internal void OnRowEdited(DataRow row)
        {
            if (Groups.Count > 0) UpdateGrouping(); else Changed_();
        }

        internal void OnGroupsChanged()
        {
            Changed_();
        }

        internal void OnSelectionChanged()
        {
            Invalidate();
            if (SelectedRowsChanged != null) SelectedRowsChanged(this, EventArgs.Empty);
        }

        /// <summary>The places of a row's shown columns, relative to the row.</summary>
        internal IEnumerable<KeyValuePair<Column, Rectangle>> ColumnPlaces(Row row)
        {
            int x = (RowSelectorPane.Visible ? SELECTOR_WIDTH : 0) + Indent_(row);
            int height = row.Height;
            foreach (Column column in Columns.Shown())
            {
                if (!column.Visible) continue;
                yield return new KeyValuePair<Column, Rectangle>(column, new Rectangle(x, 0, column.Width, height));
                x += column.Width;
            }
        }

        internal void PaintCellLines(Graphics graphics, Rectangle cell)
        {
            if (gridLineColor_.A == 0) return;
            using (Pen pen = new Pen(gridLineColor_))
            {
                graphics.DrawLine(pen, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom - 1);
                graphics.DrawLine(pen, cell.Left, cell.Bottom - 1, cell.Right - 1, cell.Bottom - 1);
            }
        }

        /// <summary>The cell's area in the grid.</summary>
        internal Rectangle BoundsOf(Cell cell)
        {
            foreach (KeyValuePair<Row, Rectangle> line in Lines_())
            {
                if (line.Key != cell.ParentRow) continue;
                foreach (KeyValuePair<Column, Rectangle> place in ColumnPlaces(line.Key))
                {
                    if (place.Key == cell.ParentColumn)
                    {
                        return new Rectangle(line.Value.X + place.Value.X, line.Value.Y, place.Value.Width, place.Value.Height);
                    }
                }
            }
            return Rectangle.Empty;
        }

        // ---- painting ----

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            List<KeyValuePair<Row, Rectangle>> lines = Lines_();
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                KeyValuePair<Row, Rectangle> line = lines[i];
                if (!line.Value.IntersectsWith(e.ClipRectangle)) continue;
                System.Drawing.Drawing2D.GraphicsState state = e.Graphics.Save();
                e.Graphics.SetClip(line.Value, System.Drawing.Drawing2D.CombineMode.Intersect);
                e.Graphics.TranslateTransform(line.Value.X, line.Value.Y);
                line.Key.Paint(e.Graphics, line.Value);
                if (RowSelectorPane.Visible && line.Key is DataRow)
                {
                    Rectangle selector = new Rectangle(0, 0, SELECTOR_WIDTH, line.Value.Height);
                    ControlPaint.DrawBorder3D(e.Graphics, selector, Border3DStyle.RaisedInner);
                    if (line.Key == current_)
                    {
                        int y = line.Value.Height / 2;
                        e.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(3, y - 4), new Point(8, y), new Point(3, y + 4) });
                    }
                }
                e.Graphics.Restore(state);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScroll_();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            Changed_();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        // ---- mouse and keys ----

        protected override void OnMouseDown(MouseEventArgs e)
        {
            EndCellEdit_(true);
            Focus();
            pressedRow_ = null;
            pressedCell_ = null;
            foreach (KeyValuePair<Row, Rectangle> line in Lines_())
            {
                if (!line.Value.Contains(e.Location)) continue;
                pressedRow_ = line.Key;
                if (line.Key is DataRow && (e.Button == MouseButtons.Left || !SelectedRows.Contains(line.Key)))
                {
                    Select_((DataRow)line.Key, ModifierKeys);
                }
                pressedCell_ = CellAt_(line.Key, line.Value, e.Location);
                if (pressedCell_ != null)
                {
                    pressedCell_.RaiseMouseDown(Relative_(e, BoundsOf(pressedCell_)));
                }
                break;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            foreach (KeyValuePair<Row, Rectangle> line in Lines_())
            {
                if (!line.Value.Contains(e.Location) || line.Key != pressedRow_) continue;
                line.Key.RaiseClick(Relative_(e, line.Value));
                Cell cell = CellAt_(line.Key, line.Value, e.Location);
                if (cell != null && cell == pressedCell_) cell.RaiseClick(Relative_(e, BoundsOf(cell)));
                break;
            }
            pressedRow_ = null;
            pressedCell_ = null;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            foreach (KeyValuePair<Row, Rectangle> line in Lines_())
            {
                if (!line.Value.Contains(e.Location)) continue;
                line.Key.RaiseDoubleClick(Relative_(e, line.Value));
                Cell cell = CellAt_(line.Key, line.Value, e.Location);
                if (cell != null && e.Button == MouseButtons.Left) BeginCellEdit_(cell);
                break;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            VisualGridElement element = GetVisualGridElementAtPoint(e.Location);
            Hover_(element as Cell);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Hover_(null);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!scrollBar_.Visible) return;
            int value = scrollBar_.Value - Math.Sign(e.Delta) * 3 * Font.Height;
            scrollBar_.Value = Math.Max(scrollBar_.Minimum, Math.Min(value, scrollBar_.Maximum - scrollBar_.LargeChange + 1));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            List<DataRow> rows = ShownDataRows_();
            int at = current_ is DataRow ? rows.IndexOf((DataRow)current_) : -1;
            if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) && rows.Count > 0)
            {
                at = Math.Max(0, Math.Min(rows.Count - 1, at + (e.KeyCode == Keys.Down ? 1 : -1)));
                Select_(rows[at], e.Modifiers);
                ScrollTo_(rows[at]);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F2 && at >= 0)
            {
                foreach (Column column in Columns.Shown())
                {
                    if (column.Visible && !column.ReadOnly) { BeginCellEdit_(rows[at].Cells[column.Index]); break; }
                }
                e.Handled = true;
            }
        }

        // ---- inner workings ----

        private void Changed_()
        {
            if (initializing_) return;
            UpdateScroll_();
            Invalidate();
        }

        private int Indent_(Row row)
        {
            if (row is DataRow) return row.Group != null && row.Group.SideMargin.Visible ? GROUP_INDENT : 0;
            if (row.Group != null) return 0;
            return Groups.Count > 0 && Groups[0].SideMargin.Visible ? GROUP_INDENT : 0;
        }

        private List<DataRow> Sorted_()
        {
            List<DataRow> rows = new List<DataRow>(DataRows);
            List<Column> keys = Columns.SortKeys();
            if (keys.Count == 0) return rows;
            Dictionary<DataRow, int> order = new Dictionary<DataRow, int>();
            for (int i = 0; i < rows.Count; i++) order[rows[i]] = i;
            rows.Sort((a, b) =>
            {
                foreach (Column key in keys)
                {
                    int compare = Compare_(a.Cells[key.Index].Value, b.Cells[key.Index].Value);
                    if (compare != 0) return compare;
                }
                return order[a].CompareTo(order[b]);
            });
            return rows;
        }

        private static int Compare_(object a, object b)
        {
            if (a == null || a is DBNull) return b == null || b is DBNull ? 0 : -1;
            if (b == null || b is DBNull) return 1;
            if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
        }

        private List<Row> Body_()
        {
            List<Row> rows = new List<Row>();
            if (Groups.Count > 0)
            {
                foreach (Group group in Groups)
                {
                    foreach (Row header in group.HeaderRows) if (header.Visible) rows.Add(header);
                    if (!group.Collapsed) rows.AddRange(group.Rows.FindAll(r => r.Visible && r.ParentGrid == this));
                }
            }
            else
            {
                rows.AddRange(Sorted_().FindAll(r => r.Visible));
            }
            return rows;
        }

        private List<DataRow> ShownDataRows_()
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (Row row in Body_()) if (row is DataRow) rows.Add((DataRow)row);
            return rows;
        }

        private int Width_()
        {
            return ClientSize.Width - (scrollBar_.Visible ? scrollBar_.Width : 0);
        }

        // Every shown row and its area: fixed headers at the top, fixed footers at the bottom, then the
        // data rows between them moved by the scroll bar (listed last: found last, painted first).
        private List<KeyValuePair<Row, Rectangle>> Lines_()
        {
            List<KeyValuePair<Row, Rectangle>> lines = new List<KeyValuePair<Row, Rectangle>>();
            int width = Width_();
            int top = 0;
            foreach (Row row in FixedHeaderRows)
            {
                if (!row.Visible) continue;
                lines.Add(new KeyValuePair<Row, Rectangle>(row, new Rectangle(0, top, width, row.Height)));
                top += row.Height;
            }
            int bottom = ClientSize.Height;
            List<KeyValuePair<Row, Rectangle>> footers = new List<KeyValuePair<Row, Rectangle>>();
            for (int i = FixedFooterRows.Count - 1; i >= 0; i--)
            {
                Row row = FixedFooterRows[i];
                if (!row.Visible) continue;
                bottom -= row.Height;
                footers.Insert(0, new KeyValuePair<Row, Rectangle>(row, new Rectangle(0, bottom, width, row.Height)));
            }
            List<KeyValuePair<Row, Rectangle>> body = new List<KeyValuePair<Row, Rectangle>>();
            int y = top - (scrollBar_.Visible ? scrollBar_.Value : 0);
            foreach (Row row in Body_())
            {
                Rectangle area = new Rectangle(0, y, width, row.Height);
                y += row.Height;
                if (area.Bottom > top && area.Top < bottom) body.Add(new KeyValuePair<Row, Rectangle>(row, area));
            }
            lines.AddRange(footers);
            lines.AddRange(body);
            return lines;
        }

        private void UpdateScroll_()
        {
            if (initializing_) return;
            int fixedHeight = 0;
            foreach (Row row in FixedHeaderRows) if (row.Visible) fixedHeight += row.Height;
            foreach (Row row in FixedFooterRows) if (row.Visible) fixedHeight += row.Height;
            int body = 0;
            foreach (Row row in Body_()) body += row.Height;
            int room = Math.Max(0, ClientSize.Height - fixedHeight);
            bool show = scrollBars_ != GridScrollBars.None && body > room;
            scrollBar_.Visible = show;
            if (show)
            {
                scrollBar_.Minimum = 0;
                scrollBar_.Maximum = Math.Max(0, body - 1);
                scrollBar_.LargeChange = Math.Max(1, room);
                scrollBar_.SmallChange = Math.Max(1, Font.Height);
                scrollBar_.Value = Math.Min(scrollBar_.Value, Math.Max(0, body - room));
            }
            else
            {
                scrollBar_.Value = 0;
            }
        }

        private void ScrollTo_(Row row)
        {
            if (!scrollBar_.Visible) return;
            int y = 0;
            foreach (Row shown in Body_())
            {
                if (shown == row) break;
                y += shown.Height;
            }
            int room = scrollBar_.LargeChange;
            if (y < scrollBar_.Value) scrollBar_.Value = y;
            else if (y + row.Height > scrollBar_.Value + room) scrollBar_.Value = Math.Min(scrollBar_.Maximum - room + 1, y + row.Height - room);
        }

        private Cell CellAt_(Row row, Rectangle line, Point point)
        {
            DataRow dataRow = row as DataRow;
            if (dataRow == null) return null;
            foreach (KeyValuePair<Column, Rectangle> place in ColumnPlaces(row))
            {
                if (point.X >= line.X + place.Value.Left && point.X < line.X + place.Value.Right) return dataRow.Cells[place.Key.Index];
            }
            return null;
        }

        private static MouseEventArgs Relative_(MouseEventArgs e, Rectangle area)
        {
            return new MouseEventArgs(e.Button, e.Clicks, e.X - area.X, e.Y - area.Y, e.Delta);
        }

        private void Hover_(Cell cell)
        {
            if (cell == hovered_) return;
            Cell old = hovered_;
            hovered_ = cell;
            if (old != null) old.RaiseMouseLeave();
            if (cell != null) cell.RaiseMouseEnter();
        }

        private void Select_(DataRow row, Keys modifiers)
        {
            current_ = row;
            switch (selectionMode_)
            {
                case SelectionMode.None:
                    break;
                case SelectionMode.One:
                    if (SelectedRows.Count != 1 || SelectedRows[0] != row)
                    {
                        SelectedRows.Clear();
                        SelectedRows.Add(row);
                    }
                    break;
                case SelectionMode.MultiSimple:
                    Toggle_(row);
                    break;
                default:
                    if ((modifiers & Keys.Shift) != 0 && anchor_ is DataRow)
                    {
                        List<DataRow> rows = ShownDataRows_();
                        int from = rows.IndexOf((DataRow)anchor_), to = rows.IndexOf(row);
                        SelectedRows.Clear();
                        for (int i = Math.Min(from, to); i <= Math.Max(from, to) && i >= 0; i++) SelectedRows.Add(rows[i]);
                        Invalidate();
                        return;
                    }
                    if ((modifiers & Keys.Control) != 0) Toggle_(row);
                    else if (SelectedRows.Count != 1 || SelectedRows[0] != row)
                    {
                        SelectedRows.Clear();
                        SelectedRows.Add(row);
                    }
                    break;
            }
            anchor_ = row;
            Invalidate();
        }

        private void Toggle_(Row row)
        {
            if (SelectedRows.Contains(row)) SelectedRows.Remove(row); else SelectedRows.Add(row);
        }

        private void BeginCellEdit_(Cell cell)
        {
            DataRow row = cell.ParentRow as DataRow;
            if (ReadOnly || !AllowCellNavigation || row == null || row.ReadOnly || cell.ParentColumn.ReadOnly || cell.ReadOnly) return;
            Rectangle bounds = BoundsOf(cell);
            if (bounds.IsEmpty) return;
            edited_ = cell;
            editor_.Font = cell.Font;
            editor_.Text = cell.Text;
            editor_.Bounds = bounds;
            editor_.Visible = true;
            editor_.BringToFront();
            editor_.Focus();
            editor_.SelectAll();
        }

        private void EndCellEdit_(bool keep)
        {
            Cell cell = edited_;
            if (cell == null) return;
            edited_ = null;
            editor_.Visible = false;
            if (!keep) return;
            Type type = cell.ParentColumn.DataType;
            try
            {
                object value = type == null || type == typeof(string) || type == typeof(object)
                    ? editor_.Text
                    : TypeDescriptor.GetConverter(type).ConvertFromString(editor_.Text);
                DataRow row = (DataRow)cell.ParentRow;
                row.BeginEdit();
                cell.Value = value;
                row.EndEdit();
            }
            catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex.InnerException is FormatException)
            {
                // A text that is no value of the column's type leaves the cell as it was.
            }
        }

        private void Editor_KeyDown_(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                EndCellEdit_(e.KeyCode == Keys.Enter);
                Focus();
                e.SuppressKeyPress = true;
            }
        }
    }

    /// <summary>The strip at the left of the data rows that marks the current row.</summary>
    public class RowSelectorPane
    {
        private readonly GridControl grid_;
        private bool visible_ = true;

        internal RowSelectorPane(GridControl grid)
        {
            grid_ = grid;
        }

        public bool Visible
        {
            get { return visible_; }
            set { visible_ = value; grid_.Invalidate(); }
        }
    }
}
