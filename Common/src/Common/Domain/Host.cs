/*
 * Base for host objects that carry a host name and an accessible name, checked once at
 * construction and read-only afterwards. Equality and hashing use only the host name, so two IHost
 * objects with the same name compare equal even when their accessible names or concrete types
 * differ. Subclasses supply the agent type and the visitor dispatch.
 */
using System;

namespace Caltavex.Common.Domain {
    /// <summary>
    /// Summary description for Host.
    /// </summary>
    [Serializable]
    public abstract class Host : IHost {
        private string _hostName;
        private string _accessibleName;

        public Host(IHost host) : this(host.HostName, host.AccessibleName) {
        }

        public Host(string hostName, string accessibleName) {
            if (hostName == null) {
                throw new ArgumentNullException("hostName");
            }

            if (accessibleName == null) {
                throw new ArgumentNullException("accessibleName");
            }

            // Only the host name is trimmed: " srv1 " is stored as "srv1" and a whitespace-only
            // name is rejected. The accessible name is kept as given, and only the empty string is
            // refused.
            hostName = hostName.Trim();
            if (hostName.Length == 0) {
                throw new ArgumentException("Empty host name", "hostName");
            }
            _hostName = hostName;

            if (accessibleName.Length == 0) {
                throw new ArgumentException("Empty accessible name", "accessibleName");
            }
            _accessibleName = accessibleName;
        }

        public override bool Equals(object obj) {
            if (this == obj) {
                return true;
            }

            IHost host = obj as IHost;
            if (host == null) {
                return false;
            }

            return this.HostName.Equals(host.HostName);
        }

        public override int GetHashCode() {
            return this.HostName.GetHashCode();
        }

        public string HostName {
            get { return _hostName; }
        }

        public string AccessibleName {
            get { return _accessibleName; }
        }

        public abstract bool Visit(IHostVisitor visitor);

        public abstract AgentTypes Type { get; }
    }
}
