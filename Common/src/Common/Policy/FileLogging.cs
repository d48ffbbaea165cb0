/*
 * Flags for file access logging; Read | Write gives 0x18.
 */
using System;

namespace Caltavex.Common.Policy
{
	[Flags]
	public enum FileLogging
	{
		None = 0,
		Read = 0x08,
		Write = 0x10,
	}
}
