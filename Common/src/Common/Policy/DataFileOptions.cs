/*
 * Flags for data files; Compress | Encrypt gives 0x03.
 */
using System;

namespace Caltavex.Common.Policy
{
	[Flags]
	public enum DataFileOptions : ulong
	{
		None =  0,
		Compress = 0x01,
		Encrypt = 0x02
	}
}
