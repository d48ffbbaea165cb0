/*
 * Message kinds, sent to native code as int and read back by Message.Type.
 */
namespace Caltavex
{
    public enum MessageType
    {
        Request = 0,
        Response = 1,
        Error = 2,
        Test = 3
    }
}
