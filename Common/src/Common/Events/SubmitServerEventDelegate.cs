using Caltavex.Utils;
using System.Runtime.Remoting.Messaging;

namespace Caltavex.Common.Events
{
    //delegate for use with events telemetry
    public delegate void SubmitServerEventDelegate(Event.Scopes eventScope, Event.Ids eventId, string details);
}
