/*
 * Gives each message center layout an explicit numeric id from 0 through 5.
 */
namespace Caltavex.Common.Messaging
{
    public enum MessageCenterLayoutTypes
    {
        Inspector = 0,
        Protector = 1,
        Administration = 2,
        HardDiskEncryption = 3,
        MediaEncryption = 4,
        Mobile = 5,
    }
}
