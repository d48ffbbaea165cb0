/*
 * Signature for handlers of the SimonExitedUnexpectedly event, taking sender and arguments.
 */
namespace Caltavex
{
    public delegate void SimonExitedUnexpectedlyEventHandler(object sender, SimonExitedUnexpectedlyEventArgs args);
}
