/*
 * Extends the broadcaster server with switching on external use and registering messages for
 * export one at a time.
 */
using Caltavex.Utils.Broadcast;

namespace Caltavex {
    public interface IBroadcastService : IMessageBroadcasterServer {
        void EnableExternal();

        void RegisterForExport(string message);

        void UnregisterForExport(string message);
    }
}
