/*
 * Contract for a named server that starts, stops and sends messages to a client pointer.
 */
namespace Caltavex
{
    using System;

    public interface IMessageServer
    {
        void Start();
        void Stop();
        void SendToClient(IntPtr client, IMessage message);

        string Name { get; }
    }
}
