/*
 * String names of the event action kinds, such as "Email" and "Syslog".
 */
namespace Caltavex.Common.Events
{
	public static class EventActionTypes
	{
		public const string EventLog = "EventLog";
		public const string Email = "Email";
		public const string SnmpTrap = "SnmpTrap";
		public const string Exe = "Exe";
		public const string Syslog = "Syslog";
	}
}
