namespace Caltavex
{
	/// <summary>
	/// A delegate for converting the host name to a unique GUID-like string
	/// </summary>
	public delegate string GetClientGuidHandler(string hostName);
}
