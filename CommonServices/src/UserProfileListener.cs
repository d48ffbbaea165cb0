/*
 * Raises UserProfileReady once a newly configured user's profile can be read. Each configuration
 * change reads the UserId item, and a non-empty SID that differs from the last one is recorded and
 * handed to a background thread. That thread polls every second, for up to ten minutes, for the
 * user's key under HKEY_USERS and a non-null profile from GetUserProfile. If the wait ends without
 * a profile, one final GetUserProfile call decides whether the event is raised or a timeout is
 * traced.
 */
using System;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using System.Threading;
using Microsoft.Win32;
using Caltavex.Utils.Users;
using static Caltavex.Utils.Users.UserUtils;


namespace Caltavex
{
    public class UserProfileListener
        : IUserProfileListener
    {
        private const int USER_PROFILE_WAIT_STEP = 1000;
        private static readonly TimeSpan USER_PROFILE_MAX_WAIT = new TimeSpan(0, 10, 0);
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(UserProfileListener));

        /// <summary>
        /// Subscribes in the constructor. The current UserId is not read until the first change
        /// notification arrives.
        /// </summary>
        public UserProfileListener(IConfiguration serviceConfig)
        {
            config_ = serviceConfig;
            config_.OnConfigurationChange += OnConfigurationChange_;
        }

        public delegate void OnUserProfileDelegate(UserProfile profile);
        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does not throw.
        /// Handlers run on the polling thread.
        /// </summary>
        public event OnUserProfileDelegate UserProfileReady = delegate{};

        private void OnConfigurationChange_()
        {
            if (!config_.HasItem("UserId"))
            {
                return;
            }

            string userSID = (string)config_["UserId"];
            // The equality check comes first, so repeated notifications for the same user start no
            // new thread, and an empty SID never replaces the current one.
            if (userSID == currentUserSID_)
            {
                return;
            }

            if (string.IsNullOrEmpty(userSID))
            {
                return;
            }
            
            currentUserSID_ = userSID;

            // The SID is recorded before the thread starts. A different SID arriving later starts
            // its own thread while an earlier one may still be polling.
            new Thread(WaitForUserProfile_) { IsBackground = true }.Start(userSID);
        }

        private void WaitForUserProfile_(object threadParam)
        {
            string userSid = threadParam as string;
            UserProfile profile = null;
            DateTime waitStartTime = DateTime.Now;

            try
            {
                TRACER.Debug("Wait for user registry and profile to become available.");
                // With a 1000 ms step and a ten-minute limit this makes about 600 attempts.
                // GetUserProfile is tried only once the SID's registry key opens.
                while (DateTime.Now - waitStartTime < USER_PROFILE_MAX_WAIT)
                {
                    using (RegistryKey userRegKey = 
                        Registry.Users.OpenSubKey(userSid))
                    {
                        if (userRegKey != null)
                        {
                            profile = GetUserProfile(userSid);
                            if(profile != null)
                            {
                                break;
                            }
                        }
                    }
                    Thread.Sleep(USER_PROFILE_WAIT_STEP);
                }
                if (profile == null)
                {   // Failed to get registry info for profile - attempt best effort for in-session user logon
                    profile = GetUserProfile(userSid);
                    if (profile == null)
                    {
                        TRACER.Error("Timeout retrieving user profile information for {0}", userSid);
                        return;
                    }
                    else
                    {
                        TRACER.Warning("Got user's profile information, but user registry is N/A");
                    }
                }

                TRACER.Info("User profile is ready for {0}", userSid);

                // Raised on this background thread. An exception thrown by a handler is caught
                // below and traced as a retrieval error.
                UserProfileReady(profile);
            }
            catch (Exception e)
            {
                TRACER.Error(e, "Error retrieving user profile information for {0}", userSid);
            }
        }

        
        private IConfiguration config_;
        private string currentUserSID_;        
    }
}
