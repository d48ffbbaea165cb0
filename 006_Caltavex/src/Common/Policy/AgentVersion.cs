using Caltavex.Utils.Helpers;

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

		/// <summary>
		/// Current aliases the newest member and must move when a version is added.
		/// </summary>
		Current = Ver3_4_9SP2_HF5
    }
}
