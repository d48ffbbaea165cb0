using Caltavex.Utils.MutexUtils;
using Mutex = Caltavex.Utils.MutexUtils.NamedMutex;

using Caltavex.Utils.Debug;

using Caltavex.ClientConstants;

namespace Caltavex {
    /// <summary>
    /// Adds the sending side of the custom command channel.
    /// </summary>
    public interface ICustomCommandsControl : ICustomCommands {
    	void SendCommand(ServerControlCommands command);
	}
}
