using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using Caltavex.Utils.Trace;

namespace Caltavex.Utils.Broadcast
{
    /// <summary>
    /// The in-process broadcaster: it delivers a broadcast message to every client registered
    /// for it except the sender. A client that fails to take a message is tried maxRetries times,
    /// retryDelay seconds apart, and is then considered gone and removed.
    /// </summary>
    public class MessageBroadcasterServer : MarshalByRefObject, IMessageBroadcasterServer
    {
        private readonly Tracer tracer_;
        private readonly ISponsor sponsor_;
        private readonly int maxRetries_;
        private readonly int retryDelay_;
        private readonly Dictionary<string, Dictionary<string, MessageBroadcasterClient>> consumers_ =
            new Dictionary<string, Dictionary<string, MessageBroadcasterClient>>();

        public MessageBroadcasterServer(Tracer tracer, ISponsor sponsor, int maxRetries, int retryDelay)
        {
            tracer_ = tracer;
            sponsor_ = sponsor;
            maxRetries_ = maxRetries;
            retryDelay_ = retryDelay;
        }

        public void Register(MessageBroadcasterClient consumer, string message)
        {
            lock (consumers_)
            {
                Dictionary<string, MessageBroadcasterClient> byName;
                if (!consumers_.TryGetValue(message, out byName))
                {
                    consumers_[message] = byName = new Dictionary<string, MessageBroadcasterClient>();
                }
                byName[consumer.Name] = consumer;
            }
        }

        public void Unregister(string consumerName, string message)
        {
            lock (consumers_)
            {
                Dictionary<string, MessageBroadcasterClient> byName;
                if (consumers_.TryGetValue(message, out byName))
                {
                    byName.Remove(consumerName);
                }
            }
        }

        public void Unregister(string consumerName)
        {
            lock (consumers_)
            {
                foreach (Dictionary<string, MessageBroadcasterClient> byName in consumers_.Values)
                {
                    byName.Remove(consumerName);
                }
            }
        }

        public bool BroadcastMessage(string clientName, string message, object arg)
        {
            List<MessageBroadcasterClient> targets = new List<MessageBroadcasterClient>();
            lock (consumers_)
            {
                Dictionary<string, MessageBroadcasterClient> byName;
                if (consumers_.TryGetValue(message, out byName))
                {
                    foreach (KeyValuePair<string, MessageBroadcasterClient> pair in byName)
                    {
                        if (pair.Key != clientName)
                        {
                            targets.Add(pair.Value);
                        }
                    }
                }
            }
            bool allDelivered = true;
            foreach (MessageBroadcasterClient target in targets)
            {
                if (!Deliver_(target, clientName, message, arg))
                {
                    allDelivered = false;
                    tracer_.Warning("Consumer {0} did not take message {1} and is removed", target.Name, message);
                    Unregister(target.Name);
                }
            }
            return allDelivered;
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

        private bool Deliver_(MessageBroadcasterClient target, string sourceName, string message, object arg)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    target.ReceiveMessage(sourceName, message, arg);
                    return true;
                }
                catch (Exception e)
                {
                    tracer_.Warning(e, "Delivering message {0} failed (attempt {1})", message, attempt + 1);
                    if (attempt >= maxRetries_)
                    {
                        return false;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(retryDelay_));
                }
            }
        }
    }
}
