/*
 * Adds Init with a header dictionary, Stop, an explicit send and a sent-logs event.
 */
using System.Collections.Generic;

using Caltavex.Utils;

namespace Caltavex {
    public interface IEventsDispatcherControl : IEventsDispatcher {
        void Init(Dictionary<string, object> slgHeader);
        void Stop();
        void SendEvents();

        event ActionHandler LogsSentSuccessfully;
    }
}
