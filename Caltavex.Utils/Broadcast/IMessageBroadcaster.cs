namespace Caltavex.Utils.Broadcast
{
    /// <summary>Sends a named message with an argument to the listeners of a broadcaster.</summary>
    public interface IMessageBroadcaster
    {
        /// <returns>Whether the message was delivered.</returns>
        bool BroadcastMessage(string message, object argument);
    }
}
