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

        /// <summary>The profile's folder, the one that holds AppData\Local.</summary>
        public string ProfileDir
        {
            get { return System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(LocalAppData)); }
        }

        /// <summary>The roaming application-data folder, AppData\Roaming.</summary>
        public string AppData
        {
            get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(LocalAppData), "Roaming"); }
        }

        /// <summary>The low-integrity application-data folder, AppData\LocalLow.</summary>
        public string AppDataLow
        {
            get { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(LocalAppData), "LocalLow"); }
        }
    }
}
