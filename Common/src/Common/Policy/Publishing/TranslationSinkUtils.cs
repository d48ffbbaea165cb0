/*
 * Expands a device path template into one path per user profile by replacing a placeholder token
 * with a directory taken from each profile. ExpandDeviceStrings runs both expansions over the same
 * input and joins their lists. Each helper replaces only the first occurrence of its own token,
 * matched case-insensitively, and returns an empty list when the token is absent, so a string with
 * neither token yields no paths at all.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Users;

namespace Caltavex.Common.Policy.Publishing
{
    public class TranslationSinkUtils
    {
        private const string ALL_USER_PROFILES_TOKEN = "<AllUserProfiles>";
        private const string ALL_USER_APP_DATA_TOKEN = "<AllUserAppData>";

        public static List<string> ExpandDeviceStrings(string deviceString, IEnumerable<UserProfile> profiles)
        {
            List<string> result = new List<string>();

            // Both inserts go to the front of the list, so the app-data paths end up before the
            // profile-directory paths.
            result.InsertRange(0, ExpandUserProfiles(deviceString, profiles));
            result.InsertRange(0, ExpandUserAppData(deviceString, profiles));

            return result;
        }

        private static List<string> ExpandUserProfiles(string deviceString, IEnumerable<UserProfile> profiles)
        {
            List<string> result = new List<string>();

            int firstIndex = deviceString.IndexOf(ALL_USER_PROFILES_TOKEN, StringComparison.InvariantCultureIgnoreCase);
            if (firstIndex == -1) {
                return result;
            }
            // Example: for <AllUserProfiles>\Desktop and a profile whose ProfileDir is C:\Users\a,
            // the result is C:\Users\a\Desktop.
            foreach (UserProfile profile in profiles)
            {
                result.Add(String.Format("{0}{1}{2}",
                    deviceString.Substring(0, firstIndex),
                    profile.ProfileDir,
                    deviceString.Substring(firstIndex + ALL_USER_PROFILES_TOKEN.Length)));
            }

            return result;
        }

        private static List<string> ExpandUserAppData(string deviceString, IEnumerable<UserProfile> profiles)
        {
            List<string> result = new List<string>();

            int firstIndex = deviceString.IndexOf(ALL_USER_APP_DATA_TOKEN, StringComparison.InvariantCultureIgnoreCase);
            if (firstIndex == -1) {
                return result;
            }
            // Each profile yields two paths, LocalAppData then AppData. A third path from
            // AppDataLow is added on Vista or later when that value is set.
            foreach (UserProfile profile in profiles)
            {
                result.Add(String.Format("{0}{1}{2}",
                    deviceString.Substring(0, firstIndex),
                    profile.LocalAppData,
                    deviceString.Substring(firstIndex + ALL_USER_APP_DATA_TOKEN.Length)));
                result.Add(String.Format("{0}{1}{2}",
                    deviceString.Substring(0, firstIndex),
                    profile.AppData,
                    deviceString.Substring(firstIndex + ALL_USER_APP_DATA_TOKEN.Length)));
                // Vista
                if (EnvironmentUtils.IsWindowsVistaOrLater() && !String.IsNullOrEmpty(profile.AppDataLow))
                {
                    result.Add(String.Format("{0}{1}{2}",
                        deviceString.Substring(0, firstIndex),
                        profile.AppDataLow,
                        deviceString.Substring(firstIndex + ALL_USER_APP_DATA_TOKEN.Length)));
                }
            }

            return result;
        }
    }
}
