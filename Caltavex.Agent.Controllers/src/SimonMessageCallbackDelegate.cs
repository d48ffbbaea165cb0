/*
 * Handler signature receiving a sender and SimonMessageCallbackEventArgs.
 */
namespace Caltavex
{
	public delegate void SimonMessageCallbackDelegate(object sender, SimonMessageCallbackEventArgs args);
}
