/*
 * Compares cells so that null and DBNull rank equal to each other and below any value, passing
 * each pair of two real values to the subclass's Compare_.
 */
using System.Collections;

namespace Caltavex.UI.Common.Controls.Gridable
{
	/// <summary>
	/// Base comparer that orders null and DBNull values before all others.
	/// </summary>
	public abstract class CustomBaseCellComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Called only when neither argument is null or DBNull.
		/// </summary>
		protected abstract int Compare_(object x, object y);

		public int Compare(object x, object y)
		{
			if (IsNull_(x) && !IsNull_(y))
			{
				return -1;
			}
			else if (!IsNull_(x) && IsNull_(y))
			{
				return 1;
			}
			else if (IsNull_(x) && IsNull_(y))
			{
				return 0;
			}
			
			return Compare_(x, y);
		}

		#endregion
	
		private bool IsNull_(object obj)
		{
			if (obj == null || obj is System.DBNull)
			{
				return true;
			}
			
			return false;
		}
	}
}
