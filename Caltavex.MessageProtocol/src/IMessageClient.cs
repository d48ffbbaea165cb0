/*
 * Contract for a client that connects and disconnects. MessageClient implements it.
 */
namespace Caltavex
{
    public interface IMessageClient
    {
        void Connect();
        void Disconnect();
    }
}
