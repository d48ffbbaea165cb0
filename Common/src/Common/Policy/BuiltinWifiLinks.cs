/*
 * Flags for the two built-in link kinds, each a single bit.
 */
using System;

namespace Caltavex.Common.Policy
{
	[Flags]
	public enum BuiltinWifiLinks
	{
		PeerToPeer							= 0x00080000,
		AccessPoint							= 0x00100000,
	}
}
