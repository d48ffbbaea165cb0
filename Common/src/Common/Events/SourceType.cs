using System.Collections.Generic;
using Caltavex.Common.Domain;

namespace Caltavex.Common.Events
{
    /// <summary>
    /// Base class for the sources of events
    /// </summary>
    public abstract class EventSource
    {
       
    }
    /// <summary>
    /// Denote an event related to the server Guardian server self management
    /// </summary>
    public class ServerEventSource : EventSource
    {
        //Name of the host that should reported can be a string containing IP address or DNS name

        public ServerEventSource(string hostName)
        {
            // May hold an IP address or a DNS name.
            HostName = hostName;
        }

        public string HostName { get; set; }
    }

    /// <summary>
    /// Denote and event related to a management console actions
    /// </summary>
    public class ConsoleEventSource : EventSource
    {
        /// <summary>
        /// Carries no data; the type alone marks a console event.
        /// </summary>
        public ConsoleEventSource()
        {
        }
    }

    /// <summary>
    /// Denote an event originating from a client applicaiton (agent int this case)
    /// </summary>
    public class ClientEventSource : EventSource
    {
        /// <summary>
        /// Operating system name and service pack of the reporting client.
        /// </summary>
        public class OSInfo
        {
            public OSInfo(string osName, string servicePack)
            {
                Name = osName;
                ServicePack = servicePack;
            }

            public string Name { get; set; }
            public string ServicePack { get; set; }

            private static OSInfo unknown_;

            /// <summary>
            /// Lazily created shared instance with name and service pack "0"; the check is not
            /// locked, so concurrent first calls may each create one.
            /// </summary>
            public static OSInfo Unknown
            {
                get
                {
                    if (unknown_ == null)
                    {
                        unknown_ = new OSInfo(0.ToString(), "0");
                    }

                    return unknown_;
                }
            }
        }

        /// <summary>
        /// Defaults to an agent-reported event from a computer.
        /// </summary>
        public ClientEventSource(string clientId, string hostName, string clientVersion, string clientBuildNumber, AgentTypes agentType, OSInfo osInfo) :
            this(clientId, hostName, clientVersion, clientBuildNumber, agentType, osInfo, false, HardwareTypes.Computer)
        {
        }


        /// <summary>
        /// Defaults the hardware type to computer.
        /// </summary>
        public ClientEventSource(string clientId, string hostName, string clientVersion, string clientBuildNumber, AgentTypes agentType, OSInfo osInfo, bool isFromServer):
            this(clientId, hostName, clientVersion, clientBuildNumber, agentType, osInfo, isFromServer, HardwareTypes.Computer)
        {
            
        }

        public ClientEventSource(string clientId, string hostName, string clientVersion, string clientBuildNumber, AgentTypes agentType, OSInfo osInfo, bool isFromServer, HardwareTypes hardwareType)
        {
            ClientId = clientId;
            HostName = hostName;
            ClientVersion = clientVersion;
            ClientBuildNumber = clientBuildNumber;
            AgentType = agentType;
            ClientOS = osInfo;
            HardwareType = hardwareType;
            IsFromServer = isFromServer;
            // Starts with an empty event list so callers can add events without a null check.
            Events = new List<Event>();
        }

        public string ClientId { get; set; }
        public string HostName { get; set; }
        public string ClientVersion { get; set; }
        public string ClientBuildNumber { get; set; }
        /// <summary>
        /// Identifies the type (peropse-level) of the agent
        /// </summary>
        public AgentTypes AgentType { get; set; }
        /// <summary>
        /// Indication if the event was forwarded from the RFSE Guardian server. Default is false.
        /// </summary>
        public bool IsFromServer { get;private set; } 

        public OSInfo ClientOS { get; private set; }
        
        public HardwareTypes HardwareType { get; private set; }
        /// <summary>
        /// The actual events data
        /// </summary>
        public List<Event> Events { get;set; }
    }
}
