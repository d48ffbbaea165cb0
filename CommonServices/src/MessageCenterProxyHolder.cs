/*
 * Holds one message center client proxy together with its id, the user it belongs to, the time it
 * was last used and a locked flag. LastCommunicationTime and IsLocked are read and written under a
 * private lock object, so threads updating them take turns. The proxy and ProxyId are fixed at
 * construction. UserSid and UserName can be replaced without taking that lock.
 */
using System;
using System.Runtime.Remoting;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Utils.DB;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    public class MessageCenterProxyHolder
    {
        private DateTime lastCommunicationTime_;
        private ISecurityAgentClient messageCenterProxy_;
        private Object lock_;
        private bool isLocked_;
        private string proxyId_;
        private string userSid_;
        private string userName_;

        /// <summary>
        /// A new holder starts with IsLocked set to true and LastCommunicationTime set to the local
        /// time of construction.
        /// </summary>
        public MessageCenterProxyHolder(ISecurityAgentClient proxy, string proxyId, string userSid, string userName)
        {
            messageCenterProxy_ = proxy;
            lastCommunicationTime_ = DateTime.Now;
            lock_ = new Object();
            isLocked_ = true;
            proxyId_ = proxyId;
            userSid_ = userSid;
            userName_ = userName;
        }

        public ISecurityAgentClient MessageCenterProxy
        {
            get
            {
                return messageCenterProxy_;
            }
        }

        public DateTime LastCommunicationTime
        {
            get
            {
                // The value is copied inside the lock and returned after it, so the lock is held
                // only for the read itself.
                DateTime value;
                lock (lock_)
                {
                    value = lastCommunicationTime_;
                }
                return value;
            }
            set
            {
                lock (lock_)
                {
                    lastCommunicationTime_ = value;
                }
            }
        }

        public bool IsLocked
        {
            get
            {
                bool value;
                lock (lock_)
                {
                    value = isLocked_;
                }
                return value;
            }
            set
            {
                lock (lock_)
                {
                    isLocked_ = value;
                }
            }
        }

        public string ProxyId
        {
            get
            {
                return proxyId_;
            }
        }

        public string UserSid
        {
            get
            {
                return userSid_;
            }
            set
            {
                userSid_ = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName_;
            }
            set
            {
                userName_ = value;
            }
        }
    }
}
