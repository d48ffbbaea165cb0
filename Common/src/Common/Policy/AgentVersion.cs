
namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Agents versions
	/// </summary>
	public enum AgentVersion
	{
		/// <summary>
		/// Members take increasing values in release order, so later versions compare greater.
		/// </summary>
		Unknown = 0,
		Ver3_2,
		Ver3_3,
		Ver3_3_5,
		Ver3_3H,
		Ver3_4_1,
		Ver3_4_2,
		Ver3_4_3,
		Ver3_4_4,
		Ver3_4_5,
		Ver3_4_5_GA,
		Ver3_4_6_RC,
		Ver3_4_7,
		Ver3_4_8,
		Ver3_4_9SP2_HF5,
		// Later agents, which DlpPolicyUtils.AdjustFeaturesToAgentCapabilities tells apart; this
		// product's agent stays Current.
		V5,
		V5_1,
		V5_2,
		V5_3,
		V6_0,
		V6_0_10,
		V6_1,

		/// <summary>
		/// Current aliases the version of this product's agent.
		/// </summary>
		Current = Ver3_4_9SP2_HF5
    }
}
