/*
 * Lower-case names of the event log tables, with implicit values from 0.
 */
namespace Caltavex.Common.Events
{
	public enum LogTables
	{
		deviceevents,               
		hdeevents,
		adminevents,
		serverevents,
		shadowdata,
		dataevents,
		userclassificationevents
	}
}
