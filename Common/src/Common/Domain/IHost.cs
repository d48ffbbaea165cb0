using System;

namespace Caltavex.Common.Domain
{
    /// <summary>
    /// Flags; values are not in declaration order (Mac is 8, BlockMaster is 4), so keep the bit
    /// values when adding members.
    /// </summary>
    [Flags]
    public enum AgentTypes
    {
        /// <summary>
        /// Indicates an unknown client type
        /// </summary>
        Unknown = 0x00,
        /// <summary>
        /// Indicates a Direct Access agent client type
        /// </summary>
        [AgentTypesAttributes(Legacy = "Generic")]
        Generic = 0x01,
        /// <summary>
        /// Indicates a Windows agent client type (deprecated)
        /// </summary>
        [AgentTypesAttributes(Legacy = "WinClient")]
        Windows = 0x02,
        /// <summary>
        /// Indicates a Mac OS X/MacClient agent client type
        /// </summary>
        Mac = 0x08,
        /// <summary>
        /// Indicates a BlockMaster client type
        /// </summary>
        BlockMaster = 0x04,
        /// <summary>
        /// Indicates a Laptop Connector (UAG) client type
        /// </summary>
        UAG = 0x10,
        /// <summary>
        /// Indicates the gateway (DataTunnel) that sends events and reads policies for its clients
        /// </summary>
        DataTunnel = 0x20
    }

    /// <summary>
    /// The kinds of hosts to search for
    /// </summary>
    [Serializable]
    public enum HostSearchType
    {
        /// <summary>
        /// Without explicit values, SearchAll is 0.
        /// </summary>
        SearchAll,
        SearchComputer,
        SearchMobileDevice
    }       
}
