namespace Caltavex.Common.Events
{
	/// <summary>
	/// Syslog Event Actions property names
	/// </summary>
    public static class SyslogEventActionProperties
	{
		/// <summary>
		/// Property key strings matched exactly.
		/// </summary>
		public const string SyslogServer = "syslogServer";
		public const string SyslogServerPort = "syslogServerPort";
	}
}
