namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Implicit values 0-3 in declaration order.
	/// </summary>
	public enum EndpointStatuses
	{
		NotServed,
		Served,
		Unlicensed,
		NoPolicy,
		/// <summary>A mobile device that is not managed (not served).</summary>
		NOT_MANAGED = NotServed,
		/// <summary>A mobile device removed by the administrator.</summary>
		DELETED = 4,
		/// <summary>A mobile device registered before its agent is installed.</summary>
		UNINSTALLED = 5
	}
}
