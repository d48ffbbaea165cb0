using System;
using System.Net;
using System.Net.Sockets;

namespace Caltavex.Utils
{
    /// <summary>Network addresses of hosts.</summary>
    public static class PortUtils
    {
        /// <summary>The host's first IPv4 address (else its first address); null for this machine.</summary>
        public static IPAddress GetIPAddress(string hostName)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(string.IsNullOrEmpty(hostName) ? Dns.GetHostName() : hostName);
            if (addresses.Length == 0)
            {
                throw new ArgumentException(string.Format("The host {0} has no address", hostName));
            }
            foreach (IPAddress address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address;
                }
            }
            return addresses[0];
        }
    }
}
