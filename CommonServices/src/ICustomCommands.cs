
/*
 * Exposes one event that delivers ServerControlCommands values to subscribers.
 */
using static ClientConstants;

namespace Caltavex {
    public interface ICustomCommands {
        event OnCustomCommandArrived CustomCommandArrived;
    }
}
