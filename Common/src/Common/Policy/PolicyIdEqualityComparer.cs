/*
 * Compares policy ids of any boxed type through DlpPolicyUtils.CompareIds and hashes them by
 * converting to UInt64, so ids that compare equal must convert to the same number.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy;

namespace Caltavex.Common.Policy
{
	public class PolicyIdEqualityComparer : IEqualityComparer<Object>
	{
		#region IEqualityComparer<Object> Members

		bool IEqualityComparer<object>.Equals(object x, object y)
		{
			return DlpPolicyUtils.CompareIds(x, y);
		}

		int IEqualityComparer<object>.GetHashCode(object obj)
		{
			return Convert.ToUInt64(obj).GetHashCode();
		}

		#endregion
	}
}
