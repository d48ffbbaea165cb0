/*
 * Tracks the logged-on user's name and SID from logon monitor events and republishes each change
 * through CurrentUserChanged. The constructor subscribes to the monitor; Start then starts it,
 * except in dev mode, where the constructor seeds the user from the current process environment
 * and the monitor is never started. The name and SID are written and read together under one lock,
 * so Credentials always returns a matching pair.
 */
using System;
using Caltavex.Utils.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;
using Caltavex.Common.Agent;

namespace Caltavex
{
    public class UserManagementHelper : IUserManagementHelper
    {
        public UserManagementHelper(ILogonMonitor logonMonitor, Tracer tracer)
        {
            tracer_ = tracer.Clone(GetType());
            logonMonitor_ = logonMonitor;

            // Subscribed in the constructor, before Start runs the monitor, so no change event can
            // arrive unhandled.
            logonMonitor_.UserChanged += logonMonitor_UserChanged_;
            if (AgentEnvironmentUtils.DevMode)
            {
                currentUser_ = WinEnvUtils.GetCurrentUserFullName();
                // With no name found, currentUser_ is left null and the SID stays empty.
                if (currentUser_ == null)
                {
                    return;
                }
                string user;
                string domain;
                GetUserAndDomainFromString_(currentUser_, out user, out domain);                
                currentUserSID_ = Win32PrincipalUtils.GetSidForUser(user, domain);

            }
        }
        

        #region Implementation of IUserManagementHelper

        public void Start()
        {
            // In dev mode the monitor is not started, so the user seeded by the constructor never
            // changes.
            if (AgentEnvironmentUtils.DevMode)
            {
                return;
            }

            try
            {
                logonMonitor_.Start();
            }
            catch (Exception ex)
            {
                // Wraps the failure as an ExternalAPI error, logs it as fatal and throws it, so
                // Start fails to its caller.
                SOperationAbortedException ex2 = SOperationAbortedException.WithFormat(ex, Errors.ExternalAPI, "LogonMonitor Start method failed!");
                tracer_.Fatal(ex2);
                throw ex2;
            }
        }

        public void Stop()
        {
            // Errors are logged rather than thrown, so Stop can be called during shutdown even
            // after a failed Start.
            try
            {
                if (logonMonitor_ != null)
                {
                    logonMonitor_.Stop();
                    tracer_.Info("LogonMonitor object was stopped");
                }                
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed to stop LogonMonitor object");
            }
        }

        /// <summary>
        /// Gets the current user name in format - "DOMAIN\USER".
        /// </summary>
        public UserCredentials Credentials
        {
            get
            {
                lock (syncObject_)
                {
                    // Returns a new snapshot each time; later user changes do not alter an object
                    // already handed out.
                    return new UserCredentials
                               {
                                   UserName = currentUser_,
                                   UserNameSID = currentUserSID_
                               };
                }
            }
        }

        public event CurrentUserChangedDelegate CurrentUserChanged;

        #endregion


        #region Private

        private void logonMonitor_UserChanged_(LogonTypes.EventTypes type, LogonTypes.UserData userData)
        {
            lock (syncObject_)
            {
                // Any type other than Logon is handled as a logoff and clears both values to empty
                // strings.
                if (type == LogonTypes.EventTypes.Logon)
                {
                    currentUser_ = userData.User;
                    currentUserSID_ = userData.Sid;
                }
                else
                { //Logoff event
                    tracer_.Info("User Logoff");
                    //nullify the user name cache
                    currentUser_ = string.Empty; 
                    currentUserSID_ = string.Empty;
                }
                
            }
            // Raised after the lock is released, so handlers may read Credentials without
            // deadlocking.
            FireCurrentUserChangedEvent_();
        }

        private void FireCurrentUserChangedEvent_()
        {
            try
            {
                // Copying the delegate first keeps the null check and the call on the same handler
                // list; handler exceptions are logged and never reach the monitor.
                CurrentUserChangedDelegate handlerCopy = CurrentUserChanged;
                if (handlerCopy != null)
                {
                    handlerCopy(currentUser_, currentUserSID_);
                }
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed to update current user!!!");
            }
        }

        readonly object syncObject_ = new object();
        string currentUser_ = string.Empty;
        string currentUserSID_ = string.Empty;
        readonly ILogonMonitor logonMonitor_;
        readonly Tracer tracer_;

        #endregion

        #region Private Helpers

        /// <summary>
        /// Gets user & domain from a full name
        /// </summary>
        /// <param name="str">Full name - Domain\User</param>
        /// <param name="user">User</param>
        /// <param name="domain">Domain</param>
        private void GetUserAndDomainFromString_(string str, out string user, out string domain)
        {
            domain = string.Empty;
            user = string.Empty;
            // Splits at the first backslash: "DOMAIN\USER" gives domain "DOMAIN" and user "USER";
            // "A\B\C" gives domain "A" and user "B\C"; with no backslash the whole string is the
            // user and the domain is empty.
            int indexOfSlash = str.IndexOf('\\');
            if (indexOfSlash == -1)
            {
                user = str;
                return;
            }            
            user = str.Substring(indexOfSlash + 1);
            domain = str.Substring(0, indexOfSlash);
        }       

        #endregion
    }
}
