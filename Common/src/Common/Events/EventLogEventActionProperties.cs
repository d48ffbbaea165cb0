namespace Caltavex.Common.Events
{
	/// <summary>
	/// Event Log Event Actions property names
	/// </summary>
	public static class EventLogEventActionProperties
	{
		/// <summary>
		/// Property key string matched exactly.
		/// </summary>
		public const string HostName = "hostName";
	}
}
