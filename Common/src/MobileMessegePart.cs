/*
 * Integer codes for a mobile message's subject, body and attachment.
 */
namespace Caltavex
{
    public enum MobileMessegePart : int
    {
        Subject = 0x00,
        Body = 0x01,
        Attachement = 0x02
    }
}
