namespace Caltavex.Utils.Broadcast
{
    /// <summary>Receives a message that sourceName broadcast, through the client it was registered on.</summary>
    public delegate void MessageBroadcastHandler(IMessageBroadcaster broadcaster, string sourceName, string message, object arg);
}
