/*
 * Keeps recently viewed items and lists them in an Xceed grid. RecentlyViewedInformation is a
 * mutable record of a numeric type, a name, a last-viewed date and any attached object.
 * RecentViewedToXceedGrid replaces the grid's rows with one row per record from a SortedList, in
 * key order. It stops once the rows fill the grid's visible height. The grid needs at least three
 * columns.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Xceed.Grid;
using Qios.DevSuite.Components;
using Xceed.UI;
using Xceed.SmartUI;

namespace Caltavex.UI.Common.Utils
{
    /// <summary>
    /// This class holds the recently viewed item data
    /// </summary>
    public class RecentlyViewedInformation
    {        
        private ulong _type;
        private string _name;
        private object _internalObject;
        private DateTime _lastViewedDate;

        public RecentlyViewedInformation(ulong type, string name, DateTime lastViewedDate, object internalObject)
        {
            _type = type;
            _name = name;
            _lastViewedDate = lastViewedDate;
            _internalObject = internalObject;
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public DateTime LastViewedDate
        {
            get
            {
                return _lastViewedDate;
            }

            set
            {
                _lastViewedDate = value;
            }
        }

        public object InternalObject
        {
            get
            {
                return _internalObject;
            }

            set
            {
                _internalObject = value;
            }
        }

        public ulong Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }
    }

    /// <summary>
    /// General nuggets routines
    /// </summary>
    public class NuggetUtils
    {
        const int ROW_HEIGHT = 21;

        public static void RecentViewedToXceedGrid(
            Xceed.Grid.GridControl _grid,
            System.Collections.SortedList     _items)
        {
            _grid.BeginInit();

            try
            {
                // Earlier rows are dropped, so each call replaces the list rather than appending
                // to it.
                _grid.DataRows.Clear();

                // GetValueList yields values in the list's key order; a value that is not a
                // RecentlyViewedInformation throws InvalidCastException here.
                foreach (RecentlyViewedInformation info in _items.GetValueList())
                {
                    DataRow row = _grid.DataRows.AddNew();
                    row.Height = ROW_HEIGHT;
                    row.Cells[0].Value = info.Type;
                    row.Cells[1].Value = info.Name;
                    // Only the short date is shown and the time is dropped; the full value stays
                    // reachable through the row's Tag.
                    row.Cells[2].Value = info.LastViewedDate.ToShortDateString();

                    // Keep the full item on the row.
                    row.Tag = info;
                    row.EndEdit();

                    // don't add more items than can be seen in the grid
                    if (_grid.DataRows.Count * ROW_HEIGHT > _grid.DisplayRectangle.Height)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // In finally so the grid always leaves init mode, even when a cast or cell access
                // throws.
                _grid.EndInit();
            }
        }
    }
}
