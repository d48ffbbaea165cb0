namespace Caltavex.Utils.Broadcast
{
    /// <summary>
    /// Delivers named messages between clients: a client registers for the messages it wants,
    /// and a message broadcast by one client reaches every other client registered for it.
    /// </summary>
    public interface IMessageBroadcasterServer
    {
        void Register(MessageBroadcasterClient consumer, string message);

        void Unregister(string consumerName, string message);

        /// <summary>Removes the consumer from every message.</summary>
        void Unregister(string consumerName);

        /// <returns>Whether every registered consumer got the message.</returns>
        bool BroadcastMessage(string clientName, string message, object arg);
    }
}
