using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Broadcast
{
    /// <summary>
    /// A named client of a broadcaster server: it registers for messages, hands the messages it
    /// receives to its handlers, and broadcasts messages under its name. It may live in another
    /// process than the server; the sponsor keeps its remoting lease.
    /// </summary>
    public class MessageBroadcasterClient : MarshalByRefObject, IMessageBroadcaster, IDisposable
    {
        private readonly Tracer tracer_;
        private readonly IMessageBroadcasterServer server_;
        private readonly string name_;
        private readonly ISponsor sponsor_;
        private readonly List<KeyValuePair<MessageBroadcastHandler, bool>> handlers_ = new List<KeyValuePair<MessageBroadcastHandler, bool>>();

        public MessageBroadcasterClient(Tracer tracer, IMessageBroadcasterServer server, string name, ISponsor sponsor)
        {
            tracer_ = tracer;
            server_ = server;
            name_ = name;
            sponsor_ = sponsor;
        }

        public string Name
        {
            get { return name_; }
        }

        /// <summary>Adds a handler of received messages; an asynchronous one runs on the thread pool.</summary>
        public void AddMessageBroadcastHandler(MessageBroadcastHandler handler, bool asynchronous)
        {
            lock (handlers_)
            {
                handlers_.Add(new KeyValuePair<MessageBroadcastHandler, bool>(handler, asynchronous));
            }
        }

        public void Register(string message)
        {
            server_.Register(this, message);
        }

        public void Unregister(string message)
        {
            server_.Unregister(name_, message);
        }

        public bool BroadcastMessage(string message, object argument)
        {
            return server_.BroadcastMessage(name_, message, argument);
        }

        /// <summary>Unregisters the client from every message.</summary>
        public void Dispose()
        {
            server_.Unregister(name_);
        }

        /// <summary>Called by the server with a message another client broadcast.</summary>
        public void ReceiveMessage(string sourceName, string message, object arg)
        {
            List<KeyValuePair<MessageBroadcastHandler, bool>> handlers;
            lock (handlers_)
            {
                handlers = new List<KeyValuePair<MessageBroadcastHandler, bool>>(handlers_);
            }
            foreach (KeyValuePair<MessageBroadcastHandler, bool> handler in handlers)
            {
                MessageBroadcastHandler callback = handler.Key;
                if (handler.Value)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate { Invoke_(callback, sourceName, message, arg); });
                }
                else
                {
                    Invoke_(callback, sourceName, message, arg);
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease != null && sponsor_ != null)
            {
                lease.Register(sponsor_);
            }
            return lease;
        }

        private void Invoke_(MessageBroadcastHandler handler, string sourceName, string message, object arg)
        {
            try
            {
                handler(this, sourceName, message, arg);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Handler of message {0} from {1} failed", message, sourceName);
            }
        }
    }
}
