// Stand-in for Xceed's grid collections (Xceed.Grid.Collections and the grid's row, group and
// selection lists; paid library): the columns, data rows, fixed rows, groups and selected rows of a
// grid, each telling the grid to repaint when it changes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Grid.Collections
{
    public class ColumnList : IEnumerable<Column>
    {
        private readonly GridControl grid_;
        private readonly List<Column> columns_ = new List<Column>();

        internal ColumnList(GridControl grid)
        {
            grid_ = grid;
        }

        public int Count
        {
            get { return columns_.Count; }
        }

        public Column this[int index]
        {
            get { return columns_[index]; }
        }

        /// <summary>The column of that field name, or null.</summary>
        public Column this[string fieldName]
        {
            get { return columns_.Find(c => c.FieldName == fieldName); }
        }

        public void Add(Column column)
        {
            column.Grid = grid_;
            column.SetVisibleIndex(columns_.Count);
            columns_.Add(column);
            if (column.SortDirection != SortDirection.None) column.SortOrder = grid_.NextSortOrder();
            grid_.OnColumnsChanged();
        }

        public void Remove(Column column)
        {
            if (!columns_.Remove(column)) return;
            column.Grid = null;
            Renumber_(Shown());
            grid_.OnColumnsChanged();
        }

        public void Clear()
        {
            foreach (Column column in columns_) column.Grid = null;
            columns_.Clear();
            grid_.OnColumnsChanged();
        }

        internal int IndexOf(Column column)
        {
            return columns_.IndexOf(column);
        }

        public IEnumerator<Column> GetEnumerator()
        {
            return columns_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The columns in their visible order (hidden ones included).</summary>
        internal List<Column> Shown()
        {
            List<Column> shown = new List<Column>(columns_);
            shown.Sort((a, b) => a.VisibleIndex != b.VisibleIndex ? a.VisibleIndex.CompareTo(b.VisibleIndex) : columns_.IndexOf(a).CompareTo(columns_.IndexOf(b)));
            return shown;
        }

        internal List<Column> SortKeys()
        {
            List<Column> keys = columns_.FindAll(c => c.SortDirection != SortDirection.None);
            keys.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
            return keys;
        }

        internal void MoveVisible(Column column, int index)
        {
            List<Column> shown = Shown();
            shown.Remove(column);
            shown.Insert(Math.Max(0, Math.Min(index, shown.Count)), column);
            Renumber_(shown);
        }

        private static void Renumber_(List<Column> shown)
        {
            for (int i = 0; i < shown.Count; i++) shown[i].SetVisibleIndex(i);
        }
    }

    public class DataRowList : IEnumerable<DataRow>
    {
        private readonly GridControl grid_;
        private readonly List<DataRow> rows_ = new List<DataRow>();

        internal DataRowList(GridControl grid)
        {
            grid_ = grid;
        }

        public int Count
        {
            get { return rows_.Count; }
        }

        public DataRow this[int index]
        {
            get { return rows_[index]; }
        }

        /// <summary>Adds a row made from the grid's row template, ready for its values (BeginEdit called).</summary>
        public DataRow AddNew()
        {
            DataRow row = new DataRow();
            if (grid_.DataRowTemplate != null) row.CopyFrom(grid_.DataRowTemplate);
            row.Attach(grid_);
            rows_.Add(row);
            row.BeginEdit();
            grid_.OnDataRowsChanged();
            return row;
        }

        public void Remove(DataRow row)
        {
            if (!rows_.Remove(row)) return;
            grid_.SelectedRows.Remove(row);
            row.Attach(null);
            grid_.OnDataRowsChanged();
        }

        public void Clear()
        {
            foreach (DataRow row in rows_)
            {
                grid_.SelectedRows.Remove(row);
                row.Attach(null);
            }
            rows_.Clear();
            grid_.OnDataRowsChanged();
        }

        public IEnumerator<DataRow> GetEnumerator()
        {
            return rows_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal int IndexOf(DataRow row)
        {
            return rows_.IndexOf(row);
        }
    }

    /// <summary>Rows kept in place: the fixed header and footer rows of a grid, or a group's header rows.</summary>
    public class RowList : IEnumerable<Row>
    {
        private readonly GridControl grid_;
        private readonly List<Row> rows_ = new List<Row>();

        internal RowList(GridControl grid)
        {
            grid_ = grid;
        }

        internal int Count
        {
            get { return rows_.Count; }
        }

        internal Row this[int index]
        {
            get { return rows_[index]; }
        }

        public void Add(Row row)
        {
            Insert(rows_.Count, row);
        }

        public void Insert(int index, Row row)
        {
            rows_.Insert(index, row);
            if (grid_ != null) row.Attach(grid_);
            Changed_();
        }

        public void Remove(Row row)
        {
            if (row != null && rows_.Remove(row)) Changed_();
        }

        public void Clear()
        {
            rows_.Clear();
            Changed_();
        }

        public IEnumerator<Row> GetEnumerator()
        {
            return rows_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Changed_()
        {
            if (grid_ != null) grid_.Invalidate();
        }
    }

    public class GroupList : IEnumerable<Group>
    {
        private readonly GridControl grid_;
        private readonly List<Group> groups_ = new List<Group>();

        internal GroupList(GridControl grid)
        {
            grid_ = grid;
        }

        public int Count
        {
            get { return groups_.Count; }
        }

        public Group this[int index]
        {
            get { return groups_[index]; }
        }

        public void Add(Group group)
        {
            groups_.Add(group);
            grid_.Invalidate();
        }

        public void Clear()
        {
            groups_.Clear();
            grid_.UpdateGrouping();
        }

        public IEnumerator<Group> GetEnumerator()
        {
            return groups_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Set(List<Group> groups)
        {
            groups_.Clear();
            groups_.AddRange(groups);
        }
    }

    public class SelectedRowList : IEnumerable<Row>
    {
        private readonly GridControl grid_;
        private readonly List<Row> rows_ = new List<Row>();

        internal SelectedRowList(GridControl grid)
        {
            grid_ = grid;
        }

        public int Count
        {
            get { return rows_.Count; }
        }

        public Row this[int index]
        {
            get { return rows_[index]; }
        }

        public void Add(Row row)
        {
            if (rows_.Contains(row)) return;
            rows_.Add(row);
            grid_.OnSelectionChanged();
        }

        public void Clear()
        {
            if (rows_.Count == 0) return;
            rows_.Clear();
            grid_.OnSelectionChanged();
        }

        public IEnumerator<Row> GetEnumerator()
        {
            return rows_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal bool Contains(Row row)
        {
            return rows_.Contains(row);
        }

        internal void Remove(Row row)
        {
            if (rows_.Remove(row)) grid_.OnSelectionChanged();
        }
    }
}
