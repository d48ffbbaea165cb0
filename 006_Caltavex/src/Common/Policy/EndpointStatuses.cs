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
		NoPolicy
	}
}
