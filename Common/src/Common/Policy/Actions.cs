/*
 * Defines event actions and a delegate mapping a client event to one; Alert is Log * 2 = 4.
 */
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;

namespace Caltavex.Common.Policy
{
	public enum EventActions
	{
		NotDefined,
		Unknown = NotDefined,
		Ignore,
		Log,
		Alert = Log * 2
	}

	public delegate EventActions GetClientEventActionDelegate(ClientEvents clientEvent);
}
