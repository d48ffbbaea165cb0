/*
 * Two host kinds, Computer (0) and Mobile (1), with implicit values.
 */
namespace Caltavex.Common.Domain
{
    public enum HardwareTypes
    {
        Computer,
        Mobile
    }
}
