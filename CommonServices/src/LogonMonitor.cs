using System;
using System.Text;
using System.Security.Principal;
using System.Threading;
using Caltavex.Utils.NamedPipes;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using Caltavex.Utils.WinOS;
using System.Xml;

namespace Caltavex
{
    /// <summary>
    /// Listens on a local named pipe for Unicode XML logon notices, tracks the current user name
    /// and raises UserChanged asynchronously when it changes.
    /// </summary>
    public class LogonMonitor : ILogonMonitor
    {
        //************************************************************************/
        //***************************** Local Definitions ************************/
        //************************************************************************/


        #region class constants

        const string PIPE_NAME = "SUM_SDPAgentLogonPipe";
        /// <summary>
        /// Named event in the Global namespace, so it is shared across sessions; setting it asks
        /// the credential tool to resend the current logon.
        /// </summary>
        const string SESAMI_ASK_CREDENTIALS_EVENT = @"Global\SesamiEvent";
        /// <summary>
        /// DACL with a single ACE granting generic all access to SYSTEM and inheriting to children;
        /// no other account gets an ACE.
        /// </summary>
        const string PIPE_SECURITY_DESCRIPTOR_STRING = @"D:(A;OICI;GA;;;SY)"; //grant access to SYSTEM
        /// <summary>
        /// Status value for a deleted user session; a message carrying it is handled as a logoff.
        /// </summary>
        const long STATUS_USER_SESSION_DELETED = -1073741309;
        const long STATUS_SUCCESS = 0;
        const long STATUS_LOGON_FAILURE = -1073741715;

        abstract class SumMessageXml
        {
            public const string ROOT_TAG = "SumMessage";
            public const string TYPE_ATTR = "Type";
            public const string LOGON_VALUE = "Logon";
            public const string LOGON_TAG = "Logon";
            public const string ERROR_TAG = "Error";
            public const string ERROR_ATTR = "Number";
            public const string SID_ATTR = "Sid";
            public const string STATUS_ATTR = "Status";
        }

        //Copy of enum SESPROVIDER_SUBMIT_TYPE in WinSESAMICLT.h
        enum LogonSubmitType
        {
            /// <summary>
            /// Values must keep matching the numbering the sender uses, since the Type attribute is
            /// cast straight to this enum; 2 starts the sequence.
            /// </summary>
            InteractiveLogon = 2,
            Lm20Logon,
            NetworkLogon,
            SubAuthLogon,
            SmartCardLogon,
            WorkstationUnlockLogon,
            SmartCardUnlockLogon,
            ProxyLogon,
            TicketLogon,
            TicketUnlockLogon,
            S4ULogon,
            CertificateLogon,
            CertificateS4ULogon,
            CertificateUnlockLogon,
        }

        #endregion class constants


        #region delegates

        public delegate void UserChangedEventHandler(LogonTypes.EventTypes type, LogonTypes.UserData userData);

        #endregion delegates


        #region events

        public event LogonTypes.UserChangedEventHandler UserChanged;

        #endregion events


        #region member fields

        private NamedPipeServer pipeServer_ = null;
        private Tracer tracer_ = null;
        private string currentUser_ = null;
        #endregion member fields


        //************************************************************************/
        //***************************** Public Members ***************************/
        //************************************************************************/


        #region methods

        public LogonMonitor(Tracer tracer)
        {
            // A tracer clone named after the type keeps this class's trace lines identifiable.
            tracer_ = tracer.Clone(GetType().Name);
            pipeServer_ = new NamedPipeServer(PIPE_NAME, false, PIPE_SECURITY_DESCRIPTOR_STRING, tracer_.Clone("LogonPipeServer"));
            pipeServer_.Error += new NamedPipeServer.ErrorEventHandler(pipeServer_Error_);
            pipeServer_.ProcessMessageAndGetResponse += new NamedPipeServer.ProcessMessageAndGetResponseEventHandler(pipeServer_ProcessMessageAndGetResponse_);
        }

        public void Start()
        {
            // Start is a no-op while already listening, so repeated calls do not restart the pipe.
            if (pipeServer_.Listening)
            {
                return;
            }

            pipeServer_.Start();
            //Allow some time for the pipe server to open the pipe, thus avoiding Sesami getting ERROR_FILE_NOT_FOUND openning the pipe.
            System.Threading.Thread.Sleep(300);

            //Raising a named event that Sesami is listening to, which will then try to send a user self notification event
            //and will later be able to get an answer back from the agent.
            try
            {
                // Opens the named event if it already exists, otherwise creates it; AutoReset lets
                // only one waiter be released per Set.
                using (EventWaitHandle hEvent = new EventWaitHandle(false, EventResetMode.AutoReset, SESAMI_ASK_CREDENTIALS_EVENT))
                {
                    hEvent.Set();
                }
            }
            catch (Exception e)
            {
                //This is okay, just means no logged-on users, and when user will be logged on, then it will be sent
                tracer_.Warning(e, "Failed to create sesami event");
            }

        }

        public void Stop()
        {
            if (!pipeServer_.Listening)
            {
                return;
            }

            tracer_.Info("Stopping pipe server");
            pipeServer_.Stop();
        }

        #endregion methods


        //************************************************************************/
        //***************************** Local members ****************************/
        //************************************************************************/


        #region methods

        private byte[] pipeServer_ProcessMessageAndGetResponse_(byte[] data)
        {
            // Every message is answered with STATUS_SUCCESS, even one that failed to parse or was
            // ignored.
            ParseLogonMessage_(data);
            return CreateReplyMessage_(STATUS_SUCCESS);
        }
        private void pipeServer_Error_(string details)
        {
            tracer_.Error("NamesPipeServer error: " + details);

        }
        private void ParseLogonMessage_(byte[] dataBuffer)
        {
            try
            {
                // The sender writes UTF-16; decoding with another encoding would garble the XML.
                string xmlStr = UnicodeEncoding.Unicode.GetString(dataBuffer);
                tracer_.Info("Received SUM Message: {0}", xmlStr);

                XmlDocument logonMessage = new XmlDocument();
                // No resolver, so external entities or DTDs in the received XML are never fetched.
                logonMessage.XmlResolver = null;
                logonMessage.LoadXml(xmlStr);

                if (logonMessage[SumMessageXml.ROOT_TAG] == null)
                {
                    tracer_.Error("_ParseLogonMessage - Given SumMessage is in bad format, missing root node: " + xmlStr);
                    return;
                }

                XmlElement logonEle = logonMessage[SumMessageXml.ROOT_TAG][SumMessageXml.LOGON_TAG];
                if (logonEle == null)
                {
                    tracer_.Error("_ParseLogonMessage - Given SumMessage is in bad format, missing \"" + SumMessageXml.LOGON_TAG + "\" node: " + xmlStr);
                    return;
                }

                // Status is read as required and Sid as optional. If Status is missing or not a
                // number, the exception falls into the catch below and the message is dropped.
                long errorStatus = long.Parse(XmlUtils.GetAttributeValue(logonEle, SumMessageXml.STATUS_ATTR, true));
                string userSid = XmlUtils.GetAttributeValue(logonEle, SumMessageXml.SID_ATTR, false);
                tracer_.Info("user SID string: " + userSid);

                // A success status without a SID falls through to the final branch and is only
                // logged as unknown.
                if (errorStatus == STATUS_SUCCESS && !string.IsNullOrEmpty(userSid))
                {
                    HandleLogon_(logonEle, userSid);
                }
                else if (errorStatus == STATUS_LOGON_FAILURE)
                {
                    tracer_.Warning(@"Got logon failure message.");
                }
                else if (errorStatus == STATUS_USER_SESSION_DELETED)
                {
                    // userSid may be empty here; the logoff is still reported.
                    HandleLogoff_(userSid);
                }
                else
                {
                    //got invalid/unknown message
                    tracer_.Warning("Unknown Sesami message format: {0}", xmlStr);
                }
            }
            catch (Exception e)
            {
                // Any parse or handler failure is traced and swallowed so the pipe still replies.
                tracer_.Error(e);
            }

        }

        private void HandleLogon_(XmlElement logonEle, string userSid)
        {
            string userName = Win32PrincipalUtils.GetUserOrGroupNameFromSid(userSid);
            LogonSubmitType type = (LogonSubmitType)int.Parse(XmlUtils.GetAttributeValue(logonEle, SumMessageXml.TYPE_ATTR, true));
            tracer_.Info("New user logon {0}, previous user {1}, logonType {2}", userName, currentUser_, type);
            // Compares names, not SIDs. A repeat logon by the same user, such as an unlock, raises
            // no event.
            if (currentUser_ == userName)
            {
                //same user as before. Probably Unlock.
                tracer_.Debug("User is the same user as before {0}, probably unlock", userName);
                return;
            }

            //If a user is connecting using non-strandard SMB name: 
            //1. Trying to connect to the computer with the user rather than with the domain does not work. 
            //2. If you connect to the machine with the domain and password, then log out and log in with the user and password fails too. 
            try
            {
                // Only reachable when userSid is empty. ParseLogonMessage_ never calls this with
                // an empty SID, so this lookup does not run from there.
                if (!string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(userSid))
                {
                    NTAccount acct = new NTAccount(userName);
                    SecurityIdentifier sid = (SecurityIdentifier)acct.Translate(typeof(SecurityIdentifier));
                    userSid = sid.Value;
                    tracer_.Info("Got user SID from user account: " + userSid);
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to translate user name to SID");
            }

            // Set before raising the event, so a reentrant notice for the same user is treated as
            // unchanged.
            currentUser_ = userName;
            OnUserChanged_(LogonTypes.EventTypes.Logon, new LogonTypes.UserData(userName, userSid));
        }

        private void HandleLogoff_(string userSid)
        {
            if (!string.IsNullOrEmpty(userSid))
            {
                string user = Win32PrincipalUtils.GetUserOrGroupNameFromSid(userSid);
                tracer_.Info("User logoff: previous user: {0}, Sesami reported user: {1}", currentUser_, user);
            }
            // Empty rather than null after logoff; a later logon whose name resolves to null still
            // counts as a change.
            currentUser_ = string.Empty;
            // Logoff events always carry null user data; handlers must not dereference it.
            OnUserChanged_(LogonTypes.EventTypes.Logoff, null);
        }

        /// <summary>
        /// Create the message that will return to Sesami process
        /// </summary>
        /// <param name="errorStatus">submit status</param>
        /// <returns>submit message to sesami process</returns>
        private byte[] CreateReplyMessage_(long errorStatus)
        {
            tracer_.Info("Sending response message to Sesami with error code: " + errorStatus);
            XmlDocument message = new XmlDocument();

            XmlElement sumMessageEle = message.CreateElement(SumMessageXml.ROOT_TAG);
            sumMessageEle.SetAttribute(SumMessageXml.TYPE_ATTR, SumMessageXml.LOGON_VALUE);

            XmlElement errorEle = message.CreateElement(SumMessageXml.ERROR_TAG);
            errorEle.SetAttribute(SumMessageXml.ERROR_ATTR, errorStatus.ToString());
            sumMessageEle.AppendChild(errorEle);

            // Only the root element is serialized, with no XML declaration, and encoded as UTF-16
            // to match what the pipe receives.
            return UnicodeEncoding.Unicode.GetBytes(sumMessageEle.OuterXml);
        }

        private void OnUserChanged_(LogonTypes.EventTypes eventTypes, LogonTypes.UserData userData)
        {
            // UserChanged is read once into a local copy, so a handler removed after the test
            // cannot leave it null.
            LogonTypes.UserChangedEventHandler handlers = UserChanged;
            if (handlers != null)
            {
                // BeginInvoke runs handlers on a thread-pool thread, so the pipe reply is not held
                // up by them. This delegate form of BeginInvoke requires exactly one subscriber, so
                // each subscriber is invoked on its own.
                foreach (LogonTypes.UserChangedEventHandler handler in handlers.GetInvocationList())
                {
                    handler.BeginInvoke(eventTypes, userData, new AsyncCallback(UserChangedAsyncCallback_), handler);
                }
            }
        }

        private void UserChangedAsyncCallback_(IAsyncResult ar)
        {
            // EndInvoke rethrows any exception a handler threw, here on the thread-pool callback
            // thread.
            try
            {
                ((LogonTypes.UserChangedEventHandler)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "UserChanged handler failed");
            }
        }

        #endregion methods
    }

}
