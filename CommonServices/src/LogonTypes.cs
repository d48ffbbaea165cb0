/*
 * Groups the pieces of a user logon change: a user name and SID pair, the two change kinds Logon
 * (0) and Logoff (1), and a handler delegate taking both.
 */
namespace Caltavex
{
    public abstract class LogonTypes
    {
        public class UserData
        {
            public string User;
            public string Sid;

            public UserData()
            {
            }

            public UserData(string user, string sid)
            {
                User = user;
                Sid = sid;
            }
        }

        public enum EventTypes
        {
            Logon = 0,
            Logoff = 1,
        }

        public delegate void UserChangedEventHandler(EventTypes type, UserData userData);
    }
}
