/*
 * Flags for storage groups; Internal (0x4001) contains External's 0x4000 bit, so
 * Internal.HasFlag(External) is true.
 */
using System;

namespace Caltavex.Common.Policy
{
	[Flags]
	public enum BuiltinStorageDeviceGroups
	{
		Removable							= 0x00000004,
		Internal							= 0x00004001,
		External							= 0x00004000,
		CdDvd								= 0x00010000,
		CdDvdBurning						= 0x40000001,
		Floppy								= 0x00008000,
		Tape								= 0x00020000,
		Redirected							= 0x00000005,
	}
}
