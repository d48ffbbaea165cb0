/*
 * Web service outcome flags, each on its own bit so outcomes combine, e.g. Unlicensed | RetryLater
 * = 0x00A.
 */
using System;

namespace Caltavex.Common
{
    [Flags]
    public enum WebServiceStatus : int
    {
        Success = 0x001,
        Unlicensed = 0x002,
        RetryNow = 0x004,
        RetryLater = 0x008,
        Failed = 0x010,
        InvalidArgument = 0x020,
        ReregisterMachine = 0x040,
        AccessDenied = 0x080,
        ReregisterUser = 0x100,
    }
}
