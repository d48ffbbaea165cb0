/*
 * Holds the data of one policy updater session: user name, SID and token, whether stored data is
 * purged, and a state. The constructor sets all of these once, starts the state at Running and
 * gives the session a new GUID string as its id.
 */
using System;
using System.Data.Common;
using System.Web.Services;
using Caltavex.Utils.DB;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;
using Caltavex.Common.InspectorEntities;
using static ClientConstants;
using Caltavex.Utils;
using Caltavex.Utils.Files;
using Caltavex.Utils.DependencyInjection;



namespace Caltavex
{
    /// <summary>
    /// SessionId the web service returnes when a session start is called (for identifying the session)
    /// </summary>
    public class PolicyUpdaterSessionContext
    {
        public string SessionId { get; private set; }
        public string UserName { get; private set; }
        public string UserSID { get; private set; }
        public string UserToken { get; private set; }
        public bool PurgeStoredData { get; private set; }
        /// <summary>
        /// Only property with a public setter, so callers can move the session to Completed or
        /// Aborted after construction.
        /// </summary>
        public SessionStates SessionState { get; set; }

        public PolicyUpdaterSessionContext(string userName, string userSID, string userToken, bool purgeStoredData)
        {
            UserName = userName;
            UserSID = userSID;
            UserToken = userToken;
            SessionState = SessionStates.Running;
            PurgeStoredData = purgeStoredData;
            // Each instance gets a distinct 36-character hyphenated id.
            SessionId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// PolicyUpdaterSessionContext states.
        /// </summary>
        public enum SessionStates { Running, Completed, Aborted };
    }
}
