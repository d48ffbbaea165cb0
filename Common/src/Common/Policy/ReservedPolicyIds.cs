using System;

namespace Caltavex.Common.Policy
{
	public static class ReservedPolicyIds
	{
        public enum ReservedIds : uint
		{
			/// <summary>
			/// These values sit just below the top of the signed 32-bit range and run consecutively
			/// upward from GlobalSettingsPolicy.
			/// </summary>
			GlobalSettingsPolicy = 0x7ffffc17,
			DefaultProtectorAgentPolicy = 0x7ffffc18,
            DefaultProtectorPolicy = 0x7ffffc19,
			/// <summary>The applications installed on the machines, a source of every legacy protector encoding.</summary>
			SystemInstalledApplications = 0x7ffffc1a,
			EncryptionAgentSettingsPolicyId = GlobalSettingsPolicy,
			/// <summary>The empty policy that stands for a deleted one.</summary>
			DLP_VIRTUAL_POLICY_ID = 0x7ffffc1b,
		}

		/// <summary>
		/// GlobalSettingsPolicy is the smallest reserved id, so an id at or above this value falls
		/// in the reserved range.
		/// </summary>
		public static readonly UInt64 ReservedIdsLowerLimit = (UInt64)ReservedIds.GlobalSettingsPolicy;
	}
}
