namespace Caltavex.Utils.Users
{
    /// <summary>A Windows user's profile: the user's SID and local application-data folder.</summary>
    public class UserProfile
    {
        public UserProfile(string sid, string localAppData)
        {
            SID = sid;
            LocalAppData = localAppData;
        }

        public string SID { get; private set; }

        public string LocalAppData { get; private set; }
    }
}
