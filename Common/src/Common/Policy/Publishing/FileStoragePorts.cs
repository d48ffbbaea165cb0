/*
 * Two-valued enum whose zero value, and so its default, is Allow.
 */
using Caltavex.Common.Policy.Inspector;


namespace Caltavex.Common.Policy.Publishing
{
    public enum FileStoragePorts
    {
        Allow,
        FTC
    }
}
