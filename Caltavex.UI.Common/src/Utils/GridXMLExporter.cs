using System;
using System.Windows.Forms;
using System.Xml;
using Xceed.Grid;
using Xceed.Grid.Collections;
namespace Caltavex.UI.Common.Utils
{
	/// <summary>
	///Utility class for exporting a grid contents in XML format.
	///Data is written into an XmlTextWriter object.
	///Grid cells values are formatted according to a user defined delegate
	/// </summary>
	public class GridXMLExporter
	{
		///<summary>User defined delegate for controlling the values of the exported cells</summary>
		public delegate string CellsFormatter (int columnIndex, object columnValue);
		///<summary>Auxiliary start string to be appended to a cell</summary>
		private const string _START_XML_ATTR =" = \"";
		///<summary> Auxiliary end string to be appended to a cell</summary>
		private const string _END_XML_ATTR  ="\" ";

		private GridControl _grid=null;
		private string _startElement;
		private string _rowElement;

		private XmlTextWriter _xmlWriter=null;

		private int _currentRowIndex;
		private DataRowList _rows = null;
		private DataRow _currentRow = null;
		private int _numRows;
		private int _numColumns;

		private CellsFormatter _cellsFormatterDelegate=null;
		public CellsFormatter GridCellFormatter
		{
			get{return _cellsFormatterDelegate;}
			set{_cellsFormatterDelegate=value;}
		}
		public GridXMLExporter(GridControl grid,string startElement, string rowElement, ref XmlTextWriter xmlWriter,CellsFormatter cellsFormatter)
		{
			_grid = grid;
			_startElement=startElement;
			_rowElement=rowElement;

			_xmlWriter= xmlWriter;
			_rows = _grid.DataRows;
			// Row and column counts are fixed here, so rows added to the grid later are not
			// exported.
			_numRows = _rows.Count;
			_numColumns = _grid.Columns.Count;
			_currentRowIndex=0;
			_currentRow=null;
			if (cellsFormatter==null)
				_cellsFormatterDelegate= new CellsFormatter(this._DefaultCellsFormatter);
			else
				_cellsFormatterDelegate= cellsFormatter;
		}

		private string _DefaultCellsFormatter(int columnIndex, object columnValue)
		{
			// A null value becomes an empty attribute.
			return (columnValue == null ? string.Empty : columnValue.ToString());
		}

		private void _WriteRow()
		{

			// With no rows, each call writes a complete empty wrapper element and leaves the index
			// unchanged.
			if (_numRows == 0)
			{
				_xmlWriter.WriteStartElement(_startElement);
				_xmlWriter.WriteEndElement();
				return;
			}

			// The wrapper opens only before the first row and stays open until HasNextRow returns
			// false.
			if ((_currentRowIndex == 0) && (_numRows > 0))
			{
				_xmlWriter.WriteStartElement(_startElement);
			}

			_xmlWriter.WriteStartElement(_rowElement);

			int columnIndex;
			string fieldName = null;
			object fieldValue = null;
		
			_currentRow = _rows[_currentRowIndex];
			
			for (int j = 0; j < _numColumns; j++)
			{
				Cell cell = _currentRow.Cells[j];
				// Hidden cells are skipped. Each visible cell becomes an attribute named after its
				// field.
				if ( cell.Visible)
				{
					columnIndex = cell.ParentColumn.Index;
					fieldName = cell.FieldName;
					fieldValue = cell.Value;
					string formattedValue=_cellsFormatterDelegate(columnIndex,fieldValue);
					_xmlWriter.WriteAttributeString( fieldName, formattedValue );
				}
			}
			_xmlWriter.WriteEndElement();
			_currentRowIndex++;
			
		}

		public bool HasNextRow()
		{
			bool hasNextRow= (_currentRowIndex < _numRows);
			// Once every row is written, this closes the wrapper element and flushes. Each further
			// false result closes one more element. Empty grids are skipped because their wrapper
			// was already closed when it was written.
			if ((!hasNextRow) && (_numRows > 0))
			{
				_xmlWriter.WriteEndElement();
				_xmlWriter.Flush();
			}
			return(hasNextRow);
		}

		/// <summary>
		/// Does not check bounds, so call HasNextRow first.
		/// </summary>
		public void WriteNextRow()
		{
			_WriteRow();
		}

		public void WriteAll()
		{
			while (HasNextRow())
			{
				_WriteRow();
			}
		}
	}
}
