/*
 * Dispatches an event, optionally with raw data, an action, a user and a policy type, and returns
 * a DispatchResult; each shorter overload drops trailing arguments, down to the event alone.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy;
using Caltavex.Common.Events;

using Caltavex.Utils;
using Caltavex.Utils.Files;

namespace Caltavex {
    public interface IEventsDispatcher {
        /// <summary>
        /// The widest overload also takes a header dictionary of named values.
        /// </summary>
        DispatchResult Dispatch(Dictionary<string, object> header, Event eve,
            ICollection<RawBytes> eventData, EventActions action, string userName, PolicyTypes policyType);

        DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData,
            EventActions action, string userName, PolicyTypes policyType);

        DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData,
            EventActions action, string userName);

        DispatchResult Dispatch(Event eve, ICollection<RawBytes> eventData,
            EventActions action);

        DispatchResult Dispatch(Event eve);

        IFileRepository ShadowRepository { get; }
    }
}
