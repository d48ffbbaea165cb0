

/*
 * Adds sending a command to the command-arrival event contract.
 */
using static ClientConstants;

namespace Caltavex {
    public interface ICustomCommandsControl : ICustomCommands {
    	void SendCommand(ServerControlCommands command);
	}
}
