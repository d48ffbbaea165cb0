/*
 * Callback receiving one ServerControlCommands value; the ICustomCommands event uses it.
 */
using static ClientConstants;

namespace Caltavex {
    public delegate void OnCustomCommandArrived(ServerControlCommands command);
}
