/*
 * Flags for file type control; Read | Write gives 0x03.
 */
using System;

namespace Caltavex.Common.Policy
{
    [Flags]
	public enum FileTypeControlActions
	{
		None = 0,
        Read = 0x01,
        Write = 0x02,
    };
}
