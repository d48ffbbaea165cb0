/*
 * Adds a priority and a whitelist flag to DataSecurityRule; each constructor defers to the base
 * class, and both values start at zero and false.
 */
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
	/// <summary>
	/// This class adds Agent only properties to the DataSecurityRule class
	/// </summary>
	public class AgentDataSecurityRule : DataSecurityRule
	{
		long priority_ = 0;
        public AgentDataSecurityRule(DefItem item): base(item) {}
        public AgentDataSecurityRule(PolicyDefinition def): base(def) {}
		/// <summary>
		/// The body is empty, so a copy made here leaves Priority and IsWhitelistRule at their
		/// defaults.
		/// </summary>
		protected AgentDataSecurityRule(DataSecurityRule copyObject, bool keepId) : base(copyObject, keepId) {}

		public long Priority
		{
			get { return priority_;	}
			set { priority_ = value; }
		}

		bool isWhitelistRule_ = false;
		public bool IsWhitelistRule
		{
			get { return isWhitelistRule_; }
			set { isWhitelistRule_ = value; }
		}
	}
}
