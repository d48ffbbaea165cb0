using Caltavex.Utils.MutexUtils;
using Mutex = Caltavex.Utils.MutexUtils.NamedMutex;

using Caltavex.Utils.Debug;
using Caltavex.ClientConstants;

namespace Caltavex {
    /// <summary>
    /// Raised when a server control command arrives.
    /// </summary>
    public interface ICustomCommands {
        event OnCustomCommandArrived CustomCommandArrived;
    }
}
