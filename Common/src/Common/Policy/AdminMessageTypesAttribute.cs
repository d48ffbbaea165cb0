/*
 * Marks a single field, not inherited and at most once, with an admin message group that is read
 * through Group.
 */
using System;

namespace Caltavex.Common.Policy
{
	#region AdminMessageTypesAttribute

	[AttributeUsage(AttributeTargets.Field, AllowMultiple= false, Inherited=false)]
	public sealed class AdminMessageTypesAttribute : Attribute
	{
		/// <summary>
		/// Fields tagged without setting Group report UpdatePolicy.
		/// </summary>
		private AdminMessageGroups group_ = AdminMessageGroups.UpdatePolicy;
	
		public AdminMessageGroups Group
		{
			get { return group_;  }
			set { group_ = value; }
		}
		
	}//class AdminMessageTypesAttribute
	#endregion //AdminMessageTypesAttribute

}
