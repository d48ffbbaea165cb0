/*
 * Marks a field with a single Legacy string; at most one is allowed per field and it is not
 * inherited.
 */
using System;

namespace Caltavex.Common.Domain
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	public sealed class AgentTypesAttributes : Attribute
	{
		private string _legacy;

		public string Legacy
		{
			get { return _legacy; }
			set { _legacy = value; }
		}
	}
}
