using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Caltavex.Utils.Users
{
    /// <summary>The user profiles of the machine.</summary>
    public static class UserUtils
    {
        private const string PROFILE_LIST_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        private const string PROFILE_PATH_VALUE = "ProfileImagePath";
        // Domain and local users; the well-known service accounts (S-1-5-18 and so on) are left out.
        private const string USER_SID_PREFIX = "S-1-5-21-";

        /// <summary>The profile of the user with that SID; null when the machine lists none.</summary>
        public static UserProfile GetUserProfile(string sid)
        {
            foreach (UserProfile profile in GetUserProfiles())
            {
                if (string.Equals(profile.SID, sid, StringComparison.OrdinalIgnoreCase))
                {
                    return profile;
                }
            }
            return null;
        }

        /// <summary>
        /// The profiles listed in the machine's registry. Where the registry lists none (as under
        /// Mono on Unix), the list is empty.
        /// </summary>
        public static List<UserProfile> GetUserProfiles()
        {
            List<UserProfile> profiles = new List<UserProfile>();
            using (RegistryKey profileList = Registry.LocalMachine.OpenSubKey(PROFILE_LIST_KEY))
            {
                if (profileList == null)
                {
                    return profiles;
                }
                foreach (string sid in profileList.GetSubKeyNames())
                {
                    if (!sid.StartsWith(USER_SID_PREFIX, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    using (RegistryKey profileKey = profileList.OpenSubKey(sid))
                    {
                        string profilePath = profileKey == null ? null : profileKey.GetValue(PROFILE_PATH_VALUE) as string;
                        if (!string.IsNullOrEmpty(profilePath))
                        {
                            string localAppData = Path.Combine(Path.Combine(Environment.ExpandEnvironmentVariables(profilePath), "AppData"), "Local");
                            profiles.Add(new UserProfile(sid, localAppData));
                        }
                    }
                }
            }
            return profiles;
        }
    }
}
