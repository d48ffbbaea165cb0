namespace Caltavex.Common.Events
{
	/// <summary>
	/// SnmpTrap Event Actions property names
	/// </summary>
    public static class SnmpTrapEventActionProperties
	{
		/// <summary>
		/// Property key strings matched exactly.
		/// </summary>
		public const string SnmpServer = "snmpServer";
		public const string SnmpServerPort = "snmpServerPort";
	}
}
