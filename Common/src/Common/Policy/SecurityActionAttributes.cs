/*
 * Attaches a Weight to enum fields and reads it back by reflecting on the SecurityActions member
 * whose name matches the given value.
 */
using System;
using System.Reflection;

namespace Caltavex.Common.Policy
{
	#region SecurityActionAttributes

	[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=false)]
	public sealed class SecurityActionAttributes : Attribute
	{
		private int weight_;
		public int Weight
		{
			get { return weight_;  }
			set { weight_ = value; }
		}

		public static SecurityActionAttributes Get(SecurityActions action)
		{
			// The lookup goes by name, so a value with no named member yields an empty array and
			// indexing fails.
			MemberInfo[] fieldInfoArray = typeof(SecurityActions).GetMember(action.ToString());
			MemberInfo fieldInfo = fieldInfoArray[0];
			
			return (SecurityActionAttributes)fieldInfo.GetCustomAttributes(typeof(SecurityActionAttributes), false)[0];
		}
	}
	#endregion //SecurityActionAttributes
}
