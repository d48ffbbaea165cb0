/*
 * Immutable pair of a column name and its order value, both fixed in the constructor.
 */
namespace Caltavex.UI.Common.Utils.Platform
{
	public class ColumnConfig
	{
		private string	_columnName;
		private int		_order;

		public ColumnConfig(string columnName, int order)
		{
			_columnName = columnName;
			_order = order;
		}

		public string ColumnName
		{
			get { return _columnName; }
		}

		public int Order
		{
			get { return _order; }
		}
	}
}
