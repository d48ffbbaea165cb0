/*
 * Signature for handlers of the SimonRunError event, taking sender and arguments.
 */
namespace Caltavex
{
    public delegate void SimonRunErrorEventHandler(object sender, SimonRunErrorEventArgs args);
}
