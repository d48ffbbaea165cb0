using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.IO;

using Xceed.Grid;
using Xceed.Grid.Collections;

using Caltavex.Utils.AppStore;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// Keeps, persists and applies grid column styles (visible index, width and sorting).
	/// </summary>
	public class GridColumnsManager
	{
		#region Inner classes

		/// <summary>
		/// Helper class for holding column style.
		/// </summary>
		private class _ColumnStyle
		{
			#region Fields

			/// <summary>
			/// Visible index.
			/// </summary>
			private int				_visibleIndex;
			
			/// <summary>
			/// Column width.
			/// </summary>
			private int				_width;
			
			/// <summary>
			/// Column sort index.
			/// </summary>
			private int				_sortIndex;
			
			/// <summary>
			/// Column sort direction.
			/// </summary>
			private SortDirection	_sortDirection;

			#endregion	//	Fields

			#region Properties

			/// <summary>
			/// Gets or sets visible index.
			/// </summary>
			public int VisibleIndex
			{
				get {return _visibleIndex;}
				set {_visibleIndex = value;}
			}

			/// <summary>
			/// Gets or sets column width.
			/// </summary>
			public int Width
			{
				get {return _width;}
				set {_width = value;}
			}

			/// <summary>
			/// Gets or sets sort index.
			/// </summary>
			public int SortIndex
			{
				get {return _sortIndex;}
				set {_sortIndex = value;}
			}

			/// <summary>
			/// Gets or sets sort direction.
			/// </summary>
			public SortDirection SortDirection
			{
				get {return _sortDirection;}
				set {_sortDirection = value;}
			}

			#endregion	//	Properties
		}

		/// <summary>
		/// Constant names for Xml persistance.
		/// </summary>
		private abstract class _XmlNames
		{
			public const string Version						= "version";

			public const string TagColumns					= "columns";
			public const string TagColumn					= "column";

			public const string AttrName					= "name";
			public const string AttrSortDirection			= "sortDirection";
			public const string AttrSortIndex				= "sortIndex";
			public const string AttrVisibleIndex			= "visibleIndex";
			public const string AttrWidth					= "width";
		}

		#endregion	//	Inner classes

		#region Fields

		/// <summary>
		/// Hash of columns styles.
		/// </summary>
		private Hashtable							_ColumnStyles					= new Hashtable();

		/// <summary>
		/// Sorted columns changed handler.
		/// </summary>
		private EventHandler						_sortedColumnsChangedHandler;

		/// <summary>
		/// Width changed handler.
		/// </summary>
		private EventHandler						_widthChangedHandler;
		
		/// <summary>
		/// Visible index changed handler.
		/// </summary>
		private EventHandler						_visibleIndexChangedHandler;
		
		#endregion	//	Fields

		#region Accsessors
		/// <summary>
		/// Gets a value indicating if the hash is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				// Empty means no style has been loaded or recorded yet, which makes AddGrid
				// capture the grid's layout instead of applying one.
				return (0 == _ColumnStyles.Count);
			}
		}

		#endregion Accsessors

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public GridColumnsManager()
		{
			// The delegates are kept in fields so RemoveGrid can detach the same instances that
			// AddGrid attached.
			_sortedColumnsChangedHandler = new EventHandler(Grid_SortedColumnsChanged);
			_widthChangedHandler = new EventHandler(column_WidthChanged);
			_visibleIndexChangedHandler = new EventHandler(column_VisibleIndexChanged);
			
		}
		#endregion

		#region Methods

		/// <summary>
		/// Removes all columns definitions.
		/// </summary>
		public void Reset()
		{
			// Clearing the hash does not detach handlers from grids that were already added, so
			// they keep recording changes.
			_ColumnStyles.Clear();
		}

		/// <summary>
		/// Subscribes to grid's related events.
		/// </summary>
		/// <param name="grid">Grid control.</param>
		/// <param name="applyStyle">Apply the current style if it exists.</param>
		public void AddGrid(GridControl grid, bool applyStyle)
		{
			// If no style exists then set its current definitions, else try to load an existing style
			if (this.IsEmpty)
			{
				// With no stored style, the grid's current layout becomes the style, and nothing
				// is applied back to it.
				_SetGridWrapperStyle(grid);
			}
			else if (applyStyle)
			{
				// An existing style is applied before the handlers are attached, so the changes it
				// makes are not recorded back as edits.
				_SetGridStyle(grid);
			}

			// Subscribe for changes
			grid.Sorted += _sortedColumnsChangedHandler;

			// Subscribe for columns
			foreach (Column column in grid.Columns)
			{
				column.WidthChanged += _widthChangedHandler;
				column.VisibleIndexChanged += _visibleIndexChangedHandler;
			}
		}

		/// <summary>
		/// Unsubscribes the grid from this instance events.
		/// </summary>
		/// <param name="grid">Grid control.</param>
		public void RemoveGrid(GridControl grid)
		{
			// Unsubscribe to changes
			grid.Sorted -= _sortedColumnsChangedHandler;

			// Unsubscribe for columns
			foreach (Column column in grid.Columns)
			{
				// Columns subscribed later by _EnsureColumnExists are detached here only if they
				// are still in grid.Columns.
				column.WidthChanged -= _widthChangedHandler;
				column.VisibleIndexChanged -= _visibleIndexChangedHandler;
			}
		}

		/// <summary>
		/// Loads a grid style from the application store.
		/// </summary>
		/// <param name="key">Key to use.</param>
		/// <param name="manager">Store manager.</param>
		public void LoadGridStyle(string key, AppStoreManager manager)
		{
			XmlTextReader reader = null;
			try
			{
				XmlParserContext context = new XmlParserContext(null, null, string.Empty, XmlSpace.Default);
				// The stored string is parsed as an element fragment, so it must hold the columns
				// element written by SaveGridStyle.
				reader = new XmlTextReader(manager.LoadString(key), XmlNodeType.Element, context);
				reader.XmlResolver = null;
			
				// Load Xml
				reader.Read();
				// Read positions the reader on the root element; anything other than a columns
				// element leaves the hash unchanged.
				if (reader.NodeType != XmlNodeType.Element || reader.Name != _XmlNames.TagColumns) return;

				// 1st Test : version
				string version = reader.GetAttribute(_XmlNames.Version);
				// Only version "1" is accepted, which is the value SaveGridStyle writes; any other
				// or missing version drops the whole stored style.
				if (version == null || version != "1") return;

				// Columns
				while (reader.Read() && XmlNodeType.Element == reader.NodeType && _XmlNames.TagColumn == reader.Name)
				{
					// 2nd test : column definitions
					try
					{
						// Retrieve the needed attributes.
						string name = reader.GetAttribute(_XmlNames.AttrName);
						// Convert.ToInt32 of a missing attribute (null) gives 0 rather than
						// throwing, so an absent index, width or sort index loads as zero.
						int visibleIndex = Convert.ToInt32(reader.GetAttribute(_XmlNames.AttrVisibleIndex), CultureInfo.InvariantCulture);
						int width = Convert.ToInt32(reader.GetAttribute(_XmlNames.AttrWidth), CultureInfo.InvariantCulture);
						int sortIndex = Convert.ToInt32(reader.GetAttribute(_XmlNames.AttrSortIndex), CultureInfo.InvariantCulture);
						// Enum.Parse throws ArgumentException on a missing or unknown direction,
						// which the catch below turns into skipping just this column.
						SortDirection sortDirection = (SortDirection)Enum.Parse(typeof(SortDirection), reader.GetAttribute(_XmlNames.AttrSortDirection));
						
						// Buid column
						_ColumnStyle column = new _ColumnStyle();
						column.VisibleIndex = visibleIndex;
						column.Width = width;
						column.SortIndex = sortIndex;
						column.SortDirection = sortDirection;

						// Add to hash
						_ColumnStyles.Add(name, column);
					}
					catch (ArgumentException)	{/* Bad format, ignore */}
					catch (FormatException)		{/* Bad format, ignore */}
					catch (OverflowException)	{/* Bad format, ignore */}
				}
			}
			catch (XmlException)
			{
				/* Bad format, ignore */
			}
			finally
			{
				if (reader != null) reader.Close();
			}
		}

		/// <summary>
		/// Saves current grid style to the stroage.
		/// </summary>
		/// <param name="key">Key to use.</param>
		/// <param name="manager">Store manager.</param>
		public void SaveGridStyle(string key, AppStoreManager manager)
		{
			StringWriter strBuilder = null;
			XmlTextWriter writer = null;
			try
			{
				// Create the styles string
				strBuilder = new StringWriter();
				writer = new XmlTextWriter(strBuilder);
				writer.WriteStartElement(_XmlNames.TagColumns);
				writer.WriteAttributeString(_XmlNames.Version, "1");
				// Hashtable key order is not defined, so column elements may be written in any
				// order; loading does not depend on it.
				foreach (string key2 in _ColumnStyles.Keys)
				{
					writer.WriteStartElement(_XmlNames.TagColumn);
					writer.WriteAttributeString(_XmlNames.AttrName, key2);
					_ColumnStyle column = _ColumnStyles[key2] as _ColumnStyle;
					// These numbers are written with the current culture, while loading parses
					// them with the invariant culture.
					writer.WriteAttributeString(_XmlNames.AttrVisibleIndex, column.VisibleIndex.ToString());
					writer.WriteAttributeString(_XmlNames.AttrWidth, column.Width.ToString());
					writer.WriteAttributeString(_XmlNames.AttrSortIndex, column.SortIndex.ToString());
					writer.WriteAttributeString(_XmlNames.AttrSortDirection, column.SortDirection.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.Flush();

				// Save Xml in store
				manager.StoreString(key, strBuilder.ToString());
			}
			finally
			{
				if (writer != null) writer.Close();
				if (strBuilder != null) strBuilder.Close();
			}
		}

		/// <summary>
		/// Applies the current column definitions to the grid.
		/// </summary>
		/// <param name="grid">Grid to apply the style to.</param>
		public void ApplyGridStyle(GridControl grid)
		{
			// If a grid style exists
			if (!IsEmpty)
				_SetGridStyle(grid);
		}

		#endregion	//	Methods

		#region Events

		/// <summary>
		/// Handler responsible for updating the column style width when the width was changed.
		/// </summary>
		/// <param name="sender">Column instance.</param>
		/// <param name="e">Event arguments.</param>
		private void column_WidthChanged(object sender, EventArgs e)
		{
			Column column = sender as Column;
			_EnsureColumnExists(column);
			(_ColumnStyles[column.FieldName] as _ColumnStyle).Width = column.Width;
		}

		/// <summary>
		/// Handler responsible for updating the column style visible index when it has been changed.
		/// </summary>
		/// <param name="sender">Column instance.</param>
		/// <param name="e">Event arguments.</param>
		private void column_VisibleIndexChanged(object sender, EventArgs e)
		{
			Column column = sender as Column;
			_EnsureColumnExists(column);
			(_ColumnStyles[column.FieldName] as _ColumnStyle).VisibleIndex = column.VisibleIndex;
		}

		/// <summary>
		/// Handler responsible for updating the column sort index and direction when they have been changed.
		/// </summary>
		/// <param name="sender">Grid instance.</param>
		/// <param name="e">Event arguments.</param>
		private void Grid_SortedColumnsChanged(object sender, EventArgs e)
		{
			GridControl grid = sender as GridControl;
			// Every column's sort index and direction is refreshed, because one sort change can
			// reorder the priorities of several columns.
			_SetSorting(grid);
		}

		#endregion	//	Events

		#region Helpers

		/// <summary>
		/// Applies the style in the column definitions to the specified grid.
		/// </summary>
		/// <param name="grid">Grid to apply the style to.</param>
		private void _SetGridStyle(GridControl grid)
		{
			// Get columns
			ColumnList columns = grid.Columns;

			// 1st: set visibleIndex, width & retrieve sortIndex
			string[] fieldNameArray = new string[columns.Count];
			int[] sortIndexArray = new int[columns.Count];
			Column[] columnArray = new Column[columns.Count];
			int[] visibleIndexArray = new int[columns.Count];
			int i = 0;
			foreach (Column column in columns)
			{
				// A column missing from the loaded style is added from its own current values and
				// subscribed, so it keeps its present layout.
				_EnsureColumnExists(column);
				_ColumnStyle cs = _ColumnStyles[column.FieldName] as _ColumnStyle;
				// Stored visible indexes are read before any is applied, since applying one can
				// shift other columns and change their stored values through the handlers.
				columnArray[i] = column;
				visibleIndexArray[i] = cs.VisibleIndex;
				column.Width = cs.Width;
				fieldNameArray[i] = column.FieldName;
				sortIndexArray[i] = cs.SortIndex;
				i++;
			}

			// Visible indexes are applied in ascending order, so columns already placed keep their positions.
			Array.Sort(visibleIndexArray, columnArray);
			for (int j = 0; j < columnArray.Length; j++)
			{
				columnArray[j].VisibleIndex = visibleIndexArray[j];
			}

			// 2nd: set Sort
			Array.Sort(sortIndexArray, fieldNameArray);
			foreach (string fieldName in fieldNameArray)
			{
				_ColumnStyle cs = _ColumnStyles[fieldName] as _ColumnStyle;
				columns[fieldName].SortDirection = cs.SortDirection;
			}
		}

		/// <summary>
		/// Adds all columns to the hash.
		/// </summary>
		/// <param name="grid">Grid to save the style for.</param>
		private void _SetGridWrapperStyle(GridControl grid)
		{
			foreach (Column column in grid.Columns)
			{
				_Create_ColumnStyle(column);
			}
		}

		/// <summary>
		/// Saves sorting columns information.
		/// </summary>
		/// <param name="grid">Grid control instance.</param>
		private void _SetSorting(GridControl grid)
		{
			foreach (Column column in grid.Columns)
			{
				_EnsureColumnExists(column);
				_ColumnStyle cs = _ColumnStyles[column.FieldName] as _ColumnStyle;
				cs.SortIndex = column.SortIndex;
				cs.SortDirection = column.SortDirection;
			}
		}

		/// <summary>
		/// Helper method to ensure the specified column exists in the hash.
		/// </summary>
		/// <param name="column">Column to search for.</param>
		private void _EnsureColumnExists(Column column)
		{
			// Keyed by FieldName, so two grids sharing this manager share one style per field
			// name, and a name added twice would throw from Hashtable.Add.
			if (_ColumnStyles.ContainsKey(column.FieldName)) return;

			_Create_ColumnStyle(column);
			// Columns created here were not present when AddGrid subscribed, so they are
			// subscribed now to keep later width and order changes recorded.
			column.WidthChanged += _widthChangedHandler;
			column.VisibleIndexChanged += _visibleIndexChangedHandler;
		}

		/// <summary>
		/// Helper method to create a ColumnStyle object and to store it in the hash.
		/// </summary>
		/// <param name="column">Grid's column.</param>
		private void _Create_ColumnStyle(Column column)
		{
			_ColumnStyle ColumnStyle = new _ColumnStyle();
			ColumnStyle.VisibleIndex = column.VisibleIndex;
			ColumnStyle.Width = column.Width;
			ColumnStyle.SortIndex = column.SortIndex;
			ColumnStyle.SortDirection = column.SortDirection;
			_ColumnStyles.Add(column.FieldName, ColumnStyle);
		}
		#endregion	//	Helpers
	}
}
