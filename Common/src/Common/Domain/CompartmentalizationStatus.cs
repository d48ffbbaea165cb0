namespace Caltavex.Common.Domain
{
	/// <summary>
	/// The compartmentalization status of a directory object, as IDomainManager reports it.
	/// No caller names a value yet.
	/// </summary>
	public enum CompartmentalizationStatus
	{
	}
}
