/*
 * Bit-flag node roles. None is 0, so a node holding both roles has the value 3 (Management |
 * Mobile).
 */
using System;

namespace Caltavex.Common.Cluster
{
    [Flags]
    public enum ClusterNodeRole
    {
        None = 0x00,
        Management = 0x01,
        Mobile = 0x02
    }
}
