/*
 * Runs the tray-icon application: it connects to a per-session security agent over .NET remoting,
 * exposes a message-center proxy back to that agent, and shows inspection activity and visibility
 * on the tray icon. The constructor localizes the UI and starts two background threads. One waits
 * on a named event and opens the options dialog. The other loops every ten seconds: while
 * disconnected it opens a remote connection, registers proxy_ and builds AppLogic once; while
 * connected it sends keep-alives and drops back to disconnected on failure. Both loops poll
 * disposing_, and connectedState_ is read and written only under its lock. Dispose closes the
 * event, disposes the logic and unregisters the pipe from the server factory.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.Remoting;
using System.Threading;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Resources;
using System.Security.Principal;
using Microsoft.Win32;

using Caltavex;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Policy;
using Caltavex.UI.Common;
using Caltavex.UI.Common.Messaging;
using Caltavex.Utils;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;
using Caltavex.Utils.WinOS;


namespace Agent.App.UI.TrayIconApplication
{
    /// <summary>
    /// Context class for application
    /// </summary>
    class AppContext : ApplicationContext
    {
        #region Constants

        /// <summary>
        /// Name of application's resource that will be loaded
        /// </summary>
        private const string RESOURCE_NAME = "Agent.App.UI.TrayIconApplication.Strings";

        /// <summary>
        /// Time span to sleep between server keep alive attempts, in milliseconds
        /// </summary>
        private const int TIMER_INTERVAL = 10000;

        /// <summary>
        /// Strings used in the UI of the app
        /// </summary>
        private enum Strings
        {
            /// <summary>
            /// Members serve as resource identifiers for LocalizationUtils.GetString.
            /// CreateDurationString_ picks one of the three Duration entries by the largest nonzero
            /// unit.
            /// </summary>
            AppName = 0,
            DurationDaysHoursMinutes,
            DurationHoursMinutes,
            DurationMinutes
        }

        /// <summary>
        /// Identifiers used to retrieve font parameters from installer logo .ini file
        /// </summary>
        private static class FontItems
        {
            /// <summary>
            /// Resource keys read by SetAppFonts_ from resourceManager_. Size values are parsed as
            /// floats in the invariant culture, and bold values go through bool.Parse, so they must
            /// read "true" or "false".
            /// </summary>
            public const string TINY_FONT_FAMILY = "tinyFontFamily";
            public const string TINY_FONT_SIZE = "tinyFontSize";
            public const string TINY_FONT_BOLD = "tinyFontBold";

            public const string SMALL_FONT_FAMILY = "smallFontFamily";
            public const string SMALL_FONT_SIZE = "smallFontSize";
            public const string SMALL_FONT_BOLD = "smallFontBold";

            public const string NORMAL_FONT_FAMILY = "normalFontFamily";
            public const string NORMAL_FONT_SIZE = "normalFontSize";
            public const string NORMAL_FONT_BOLD = "normalFontBold";

            public const string LARGE_FONT_FAMILY = "largeFontFamily";
            public const string LARGE_FONT_SIZE = "largeFontSize";
            public const string LARGE_FONT_BOLD = "largeFontBold";

            public const string HUGE_FONT_FAMILY = "hugeFontFamily";
            public const string HUGE_FONT_SIZE = "hugeFontSize";
            public const string HUGE_FONT_BOLD = "hugeFontBold";
        }
        #endregion

        #region Data members

        /// <summary>
        /// The main window of the application.
        /// </summary>
        private readonly MainForm mainForm_;

        /// <summary>
        /// ResourceManager for localization
        /// </summary>
        private ResourceManager resourceManager_;

        /// <summary>
        /// Application business logic layer
        /// </summary>
        private AppLogic logic_;

        /// <summary>
        /// Log output
        /// </summary>
        private readonly Tracer tracer_;

        /// <summary>
        /// The server application
        /// </summary>
        private ISecurityAgent agent_;

        /// <summary>
        /// Proxy object that expose the application to the server
        /// </summary>
        private ISecurityAgentClient proxy_;

        /// <summary>
        /// Session id that the application is registered to.
        /// </summary>
        private uint currentSessionId_;

        /// <summary>
        /// Flag that synchronize access to ConnectedState
        /// </summary>
        private readonly object connectedStateLock_ = new object();

        /// <summary>
        /// Flag for connection state
        /// </summary>
        private bool connectedState_;

        /// <summary>
        /// Event for notifying show dialog request
        /// </summary>
        private EventWaitHandle showDialogEvent_;

        /// <summary>
        /// Lock for synchronizing call to ShowOptionsDialog_.
        /// </summary>
        private readonly object showOptionsLock_ = new object();

        /// <summary>
        /// Default localization configuration delegate that enables app to update when out-side world is changing.
        /// </summary>
        private readonly LocalizationUtils.DefaultConfigurationChangeHandler localizationConfigChangeHandler_;

        /// <summary>
        /// Keeps a count for number of "Show Notification" requests currently handeled by logic.
        /// </summary>
        private int notificationRefCounter_;

        /// <summary>
        /// Syncronization object for notifications - to make visibility updates safe across multiple threads.
        /// </summary>
        private readonly object notificationSyncObject_ = new object();

        /// <summary>
        /// A thread handling server connection
        /// </summary>
        private readonly Thread connectionThread_;

        /// <summary>
        /// Indicates when context is disposing
        /// </summary>
        private bool disposing_ = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AppContext class.
        /// </summary>
        public AppContext(bool showOptionsDialog) :
            base(new MainForm(RESOURCE_NAME))
        {
            // The tracer is created first because Localize_ calls SetAppFonts_, which logs through
            // tracer_.
            tracer_ = AgentUtils.CreateTracer("DataProtectionAgent");

            // The base constructor already built the MainForm; casting it back reaches the form's
            // own members. A double-click on the icon leads to ShowOptionsDialog_.
            mainForm_ = (MainForm)MainForm;
            mainForm_.IconDoubleClick += OnNotifyIconDoubleClick_;

            // Localize_ sets resourceManager_ and the icon text. CreateMessageCenter_ below and
            // InitAppLogic_ later both read these, so this call must come first.
            Localize_();
            // When the default localization configuration changes, the handler reruns Localize_
            // and relocalizes the tray menu.
            localizationConfigChangeHandler_ = LocalizationUpdated_;
            LocalizationUtils.AddDefaultConfigurationChangeHandler(localizationConfigChangeHandler_);

            // Named manual-reset event. It starts signaled when showOptionsDialog is true, so the
            // options dialog opens as soon as the app logic exists. Because the event is named,
            // any process opening the same name can signal it. It stays signaled until
            // HandleShowDialogEvent_ resets it.
            showDialogEvent_ = new EventWaitHandle(showOptionsDialog, EventResetMode.ManualReset, ClientConstants.DlpTrayIconAppShowDialogEventName);
            Thread handleShowDialogEventThread = new Thread(HandleShowDialogEvent_);
            // STA apartment because this thread ends up showing the options dialog. It is a
            // background thread, so it does not keep the process alive.
            handleShowDialogEventThread.SetApartmentState(ApartmentState.STA);
            handleShowDialogEventThread.IsBackground = true;
            handleShowDialogEventThread.Name = "HandleShowDialogEvent";
            handleShowDialogEventThread.Start();

            // This must run before the connection thread starts, because it assigns proxy_ and
            // currentSessionId_, and ConnectToService_ reads both.
            CreateMessageCenter_(resourceManager_);
            // Ending the Windows session disposes this context, which stops both loops through
            // disposing_.
            SystemEvents.SessionEnded += SystemEvents_SessionEnded;

            // The keep-alive thread owns every connect and reconnect; the other code paths only
            // clear ConnectedState_.
            connectionThread_ = new Thread(ServiceKeepAliveTimerMethod_);
            connectionThread_.IsBackground = true;
            connectionThread_.Name = "ServiceKeepAliveTimerMethod";
            connectionThread_.Start();

            // Make sure the main form is not visible, since the app should be in the tray. 
            MainForm.Visible = false;
        }

        //****************************************************************************
        public static long OpenEncryptedVolume(string fileName, Tracer tracer)
        {
            // Opens its own remote connection under a fresh GUID proxy id, independent of any
            // AppContext instance, then asks the agent to open the volume. It passes an empty
            // second argument and returns the drive letter index from the out parameter.
            long driveLetterIndex;

            uint currentSessionId = WinEnvUtils.GetCurrentWindowsSessionId();
            uint currentThreadId = WinEnvUtils.Interop.GetCurrentThreadId();
            string proxyId = Guid.NewGuid().ToString();
            ISecurityAgent agent = AppContext.OpenRemoteConnection_(tracer, currentSessionId, proxyId);

            agent.OpenEncryptedVolume(fileName, string.Empty, currentSessionId, currentThreadId, out driveLetterIndex);

            return driveLetterIndex;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Clean-up all resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Logged on every call, including calls with disposing false.
            tracer_.Info("AppContext.Dispose(" + disposing + ")");

            // disposing_ keeps the cleanup from running twice, for example after SessionEnded has
            // already called Dispose. Setting it also makes both background loops exit at their
            // next check.
            if (disposing && !disposing_)
            {
                disposing_ = true;
                // The event is closed and nulled so no further dialog requests are serviced.
                if (showDialogEvent_ != null)
                {
                    showDialogEvent_.Close();
                    showDialogEvent_ = null;
                }
                if (logic_ != null)
                {
                    logic_.Dispose();
                    logic_ = null;
                }
                // Unregistering is attempted only when agent_ was set by a connection attempt. A
                // failure here is logged so that base.Dispose still runs.
                if (agent_ != null)
                {
                    try
                    {
                        tracer_.Info("UnRegister from server");
                        UnregisterFactory_(currentSessionId_, proxy_.ProxyId);
                        agent_ = null;
                    }
                    catch (Exception ce)
                    {
                        tracer_.Error(ce);
                    }
                }

                // Detaches the handler, so a later SessionEnded no longer reaches this disposed
                // instance.
                SystemEvents.SessionEnded -= SystemEvents_SessionEnded;
            }

            // The base class disposes the main form.
            base.Dispose(disposing);
        }

        //****************************************************************************
        private static void UnregisterFactory_(uint sessionId, string proxyId)
        {
            // Reaches the same factory at the fixed IPC path that OpenRemoteConnection_ uses, and
            // asks it to remove the pipe that GetSecurityAgentPipe created for this session and
            // proxy id.
            ISecurityAgentFactory proxy = (ISecurityAgentFactory)RemotingUtils.GetMarshaledRemoteObject(
                typeof(ISecurityAgentFactory), SecurityAgentConsts.IPCFullServicePath);

            // Remove the server side factory
            proxy.RemoveSecurityAgentPipe(sessionId, proxyId);
        }

        //****************************************************************************
        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            // The reason, such as logoff or system shutdown, is logged before disposing.
            tracer_.Info("Caught SessionEnded event, reason: " + e.Reason);
            // Dispose() ends up in Dispose(true), which performs the full cleanup.
            this.Dispose();
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// LocalizationUpdated_ is invoked when localization is updated.
        /// </summary>
        //****************************************************************************
        private void LocalizationUpdated_()
        {
            // The resources are reloaded before the menu is relocalized, so the menu reads the new
            // resourceManager_.
            Localize_();
            mainForm_.LocalizeMenu();
        }

        //****************************************************************************
        private void Localize_()
        {
            // Replaces resourceManager_ on every call. The fonts and the icon text below are taken
            // from the new set.
            resourceManager_ = LocalizationUtils.OpenResource(RESOURCE_NAME);
            SetAppFonts_();
            mainForm_.SetIconText(LocalizationUtils.GetString(resourceManager_, Strings.AppName));
        }

        //****************************************************************************
        private void OnNotifyIconDoubleClick_(object sender, EventArgs e)
        {
            // Double-clicks go through the same lock-guarded path as the named event.
            ShowOptionsDialog_();
        }

        //****************************************************************************
        private void ShowOptionsDialog_()
        {
            // Waits only 10 ms for the lock. The lock is held for the whole Execute call, so a
            // second request made during that time, from a double-click or the event thread, is
            // logged and dropped rather than queued.
            if (!Monitor.TryEnter(showOptionsLock_, 10))
            {
                tracer_.Warning("Options dialog is already open.");
                return;
            }

            try
            {
                try
                {
                    // The dialog is reached through the "ShowOptionFrom" feature. Any exception
                    // from the lookup or from Execute is swallowed, so the caller's thread never
                    // sees it.
                    Feature ft = FeatureManager.GetFeature("ShowOptionFrom");

                    if (ft.Available)
                        ft.Execute();
                }
                catch
                {
                }
            }
            finally
            {
                Monitor.Exit(showOptionsLock_);
            }
        }

        /// <summary>
        /// OnlogicExitApplication_
        /// </summary>
        //****************************************************************************
        private void OnlogicExitApplication_(object sender, EventArgs e)
        {
            // ExitThread ends this context's message loop, which lets the application shut down.
            ExitThread();
        }

        /// <summary>
        /// OnLogicConnectionError_
        /// </summary>
        //****************************************************************************
        private void OnLogicConnectionError_(object sender, EventArgs e)
        {
            // Reconnect_ only clears the connected flag. The keep-alive thread reconnects on its
            // next pass, up to TIMER_INTERVAL later.
            Reconnect_();
        }

        /// <summary>
        /// OnLogicVisibilityChanged_
        /// </summary>
        //****************************************************************************
        private void OnLogicVisibilityChanged_(object sender, EventArgs e)
        {
            // The level is pushed to proxy_ so the server sees it. The icon is shown only for
            // ShowNotificationAlways, and the two enum values are compared as integers.
            proxy_.VisibilityLevel = logic_.VisibilityLevel;
            bool showNotification =
                ((int)logic_.VisibilityLevel == (int)ClientConstants.IconVisibilityLevels.ShowNotificationAlways);

            mainForm_.SetIconVisibility(showNotification);

            tracer_.Info("Notification icon visible = {0}", showNotification);
        }

        /// <summary>
        /// Sets the fonts for the application.
        /// </summary>
        //****************************************************************************
        private void SetAppFonts_()
        {
            // All five fonts are parsed before any is applied. A missing or malformed entry
            // throws, LocalizationUtils.SetFonts is skipped entirely and the earlier fonts stay.
            // With the invariant culture, "9.5" reads as 9.5 whatever the user's decimal
            // separator.
            tracer_.Info("Setting application fonts");

            try
            {
                String fontFamily = LocalizationUtils.GetString(resourceManager_, FontItems.TINY_FONT_FAMILY);
                float fontSize = float.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.TINY_FONT_SIZE), CultureInfo.InvariantCulture);
                bool fontBold = bool.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.TINY_FONT_BOLD));
                Font tinyFont = CreateFont_(fontFamily, fontSize, fontBold);

                fontFamily = LocalizationUtils.GetString(resourceManager_, FontItems.SMALL_FONT_FAMILY);
                fontSize = float.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.SMALL_FONT_SIZE), CultureInfo.InvariantCulture);
                fontBold = bool.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.SMALL_FONT_BOLD));
                Font smallFont = CreateFont_(fontFamily, fontSize, fontBold);

                fontFamily = LocalizationUtils.GetString(resourceManager_, FontItems.NORMAL_FONT_FAMILY);
                fontSize = float.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.NORMAL_FONT_SIZE), CultureInfo.InvariantCulture);
                fontBold = bool.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.NORMAL_FONT_BOLD));
                Font normalFont = CreateFont_(fontFamily, fontSize, fontBold);

                fontFamily = LocalizationUtils.GetString(resourceManager_, FontItems.LARGE_FONT_FAMILY);
                fontSize = float.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.LARGE_FONT_SIZE), CultureInfo.InvariantCulture);
                fontBold = bool.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.LARGE_FONT_BOLD));
                Font largeFont = CreateFont_(fontFamily, fontSize, fontBold);

                fontFamily = LocalizationUtils.GetString(resourceManager_, FontItems.HUGE_FONT_FAMILY);
                fontSize = float.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.HUGE_FONT_SIZE), CultureInfo.InvariantCulture);
                fontBold = bool.Parse(LocalizationUtils.GetString(resourceManager_, FontItems.HUGE_FONT_BOLD));
                Font hugeFont = CreateFont_(fontFamily, fontSize, fontBold);

                LocalizationUtils.SetFonts(tinyFont, smallFont, normalFont, largeFont, hugeFont);

            }
            catch (Exception e)
            {
                tracer_.Warning(e, "Exception caught while parsing font information. Using defaults");
            }
        }

        //****************************************************************************
        private static Font CreateFont_(string family, float size, bool bold)
        {
            // bold chooses between FontStyle.Bold and FontStyle.Regular; no other style is
            // produced.
            return new Font(family, size, bold ? FontStyle.Bold : FontStyle.Regular);
        }

        //****************************************************************************
        private void CreateMessageCenter_(ResourceManager resourceManager)
        {
            // Test mode is on only when HKLM\Software\sdpagent holds loadTestMessageCenterProxy
            // with the integer value 1. A missing key or value leaves it off. A non-integer value
            // throws on the cast, which is caught and logged, and it stays off.
            bool loadTestMessageCenter = false;
            try
            {
                using (RegistryKey agentRegistryKey = Registry.LocalMachine.OpenSubKey("Software\\sdpagent"))
                {
                    if (agentRegistryKey != null)
                    {
                        object value = agentRegistryKey.GetValue("loadTestMessageCenterProxy");
                        if (value != null)
                            loadTestMessageCenter = (1 == (int)value);

                        tracer_.Info("loadTestMessageCenterProxy value is {0}", loadTestMessageCenter);
                    }
                }
            }
            catch (Exception e)
            {
                tracer_.Warning(e, "Could not read loadTestMessageCenterProxy");
            }

            // In test mode the proxy is loaded by reflection, and no MessageCenter or pre/post
            // handlers are wired.
            if (loadTestMessageCenter)
            {
                // Manipulate proxy for testing
                proxy_ = InitTestMessageCenterProxy_();
            }
            else
            {
                // Create bubbles handler and messages handling
                MessageCenter messageCenter = new MessageCenter(resourceManager,
                                                                MessageCenterHelpersProvider.GetAdditionalDataViewer());

                // Pre-processing fills session, window and thread defaults and formats durations;
                // post-processing handles the ID_ENCRYPT results.
                messageCenter.PreProcessMessage += messageCenter_PreProcessMessage;
                messageCenter.PostProcessMessage += messageCenter_PostProcessMessage;

                // Create messageCenterProxy
                proxy_ = new MessageCenterProxy(messageCenter,
                                                AgentConfigurationUpdated_,
                                                AgentBeginInspected_,
                                                AgentEndInspected_,
                                                tracer_);
            }

            // Get current session id
            currentSessionId_ = WinEnvUtils.GetCurrentWindowsSessionId();
        }

        //****************************************************************************

        private void messageCenter_PostProcessMessage(MessageContext message)
        {
            // Only messages whose template id is "ID_ENCRYPT" are acted on; the rest are just
            // logged.
            tracer_.Info("Post processing message with template ID {0}", message[MessageContextItems.TemplateId_String]);

            if (message[MessageContextItems.TemplateId_String].Equals("ID_ENCRYPT"))
            {
                // The dialog result is stored as a string, so it is compared with
                // DialogResult.OK's name.
                if (message[MessageContextItems.DialogResult_String].Equals(DialogResult.OK.ToString()))
                {
                    // For Smart Encryption 'OK' result - execute Secret with input parameters
                    string secretParams = null;
                    if (message.ContainsKey(MessageContextItems.SecretParams))
                    {
                        secretParams = (string)message[MessageContextItems.SecretParams];
                    }

                    // Without parameters the Secret executable is not started, and the handler
                    // returns.
                    if (string.IsNullOrEmpty(secretParams))
                    {
                        tracer_.Error("Cannot execute Secret, cmd arguments are not available");
                        return;
                    }

                    // The Secret executable is expected in the same directory as this assembly.
                    string processFilePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    processFilePath = Path.Combine(processFilePath, ClientFileNames.Secret);

                    tracer_.Info("Executing command: {0} {1}", processFilePath, secretParams);
                    ExecUtils.ExecuteShellCommand(processFilePath, secretParams);
                }
                else
                {
                    // For Smart Encryption 'no' or timeout - show fallback message
                    // If no original text - don't show
                    object originalText;
                    // The fallback bubble reuses the original bubble text. When that text is
                    // missing, or is not a non-empty string, nothing more is shown.
                    if (!message.TryGetValue(MessageContextItems.OriginalBubbleText, out originalText) ||
                        string.IsNullOrEmpty(originalText as string))
                    {
                        tracer_.Info("Not showing fallback action bubble, message text is empty.");
                        return;
                    }

                    // create new bubble
                    MessageContext newMessage = new MessageContext();
                    // Fills the session id, a parent window handle of 0 and the current thread id,
                    // because the new context has none of them.
                    FillMessageContextItems_(newMessage);
                    // The scope is set to the fixed value "Simon".
                    newMessage[MessageContextItems.Scope] = "Simon";
                    newMessage[MessageContextItems.Text] = message[MessageContextItems.OriginalBubbleText];
                    newMessage[MessageContextItems.Title] = message[MessageContextItems.Title];

                    // Enum.Parse throws when the stored icon value names no member of
                    // SimbaIconTypes.
                    ClientConstants.SimbaIconTypes policyActionIcon = (ClientConstants.SimbaIconTypes)Enum.Parse(typeof(ClientConstants.SimbaIconTypes), message[MessageContextItems.SimonIcon].ToString());

                    // ReadOnly and Allow mark the bubble as coming from a file and carry the
                    // matching security action. Block and BlockMtp only set the message type to
                    // "Block". Any other value is logged and no bubble is displayed.
                    if (ClientConstants.SimbaIconTypes.ReadOnly == policyActionIcon)
                    {
                        tracer_.Info("Encryption fallback action is ReadOnly");
                        newMessage[MessageContextItems.TrayIconSource] = TrayIconSources.File.ToString();
                        newMessage[MessageContextItems.SecurityAction] = SecurityActions.ReadOnly.ToString();
                    }
                    else if (ClientConstants.SimbaIconTypes.Allow == policyActionIcon)
                    {
                        tracer_.Info("Encryption fallback action is allow");
                        newMessage[MessageContextItems.TrayIconSource] = TrayIconSources.File.ToString();
                        newMessage[MessageContextItems.SecurityAction] = SecurityActions.Allow.ToString();
                    }
                    else if (ClientConstants.SimbaIconTypes.Block == policyActionIcon)
                    {
                        tracer_.Info("Encryption fallback action is Block");
                        newMessage[MessageContextItems.MessageType] = "Block";
                    }
                    else if (ClientConstants.SimbaIconTypes.BlockMtp == policyActionIcon)
                    {
                        tracer_.Info("Encryption fallback action is Block");
                        newMessage[MessageContextItems.MessageType] = "Block";
                    }
                    else
                    {
                        tracer_.Warning("Unknown SimbaIconTypes value: {0}", policyActionIcon.ToString());
                        return;
                    }

                    //display the bubble
                    proxy_.DisplayMessage(newMessage);
                }
            }
        }

        //****************************************************************************
        private void messageCenter_PreProcessMessage(MessageContext msgCtx)
        {
            // Existing session, window and thread entries are kept; only missing ones are filled.
            FillMessageContextItems_(msgCtx);

            // Create duration string
            if (msgCtx.ContainsKey(MessageContextItems.Duration))
                msgCtx[MessageContextItems.Duration] = CreateDurationString_((long)msgCtx[MessageContextItems.Duration]);
        }

        //****************************************************************************
        private string CreateDurationString_(long durationInMS)
        {
            // Splits the milliseconds into whole days, hours and minutes, dropping seconds. If the
            // constants are the usual 86,400,000, 3,600,000 and 60,000 ms, then 90,061,000 ms
            // gives 1 day, 1 hour and 1 minute and uses the days format. 3,720,000 ms gives 1 hour
            // and 2 minutes, and 30,000 ms gives 0 minutes.
            long durationInDays = durationInMS / ClientConstants.OneDayInMilliseconds;
            long durationInDaysRest = durationInMS % ClientConstants.OneDayInMilliseconds;
            long durationInHours = durationInDaysRest / ClientConstants.OneHourInMilliseconds;
            durationInDaysRest = durationInDaysRest % ClientConstants.OneHourInMilliseconds;
            long durationInMinutes = durationInDaysRest / ClientConstants.OneMinuteInMilliseconds;

            if (durationInDays > 0)
            {
                return LocalizationUtils.GetString(resourceManager_, Strings.DurationDaysHoursMinutes,
                                                  durationInDays, durationInHours, durationInMinutes);
            }
            if (durationInHours > 0)
            {
                return LocalizationUtils.GetString(resourceManager_, Strings.DurationHoursMinutes,
                                                  durationInHours, durationInMinutes);
            }

            return LocalizationUtils.GetString(resourceManager_, Strings.DurationMinutes, durationInMinutes);
        }

        //****************************************************************************
        private static void FillMessageContextItems_(MessageContext msgCtx)
        {
            // Each item is added only when absent. The thread id is that of the thread running
            // this call.
            if (!msgCtx.ContainsKey(MessageContextItems.WindowsSessionId_Uint))
            {
                msgCtx[MessageContextItems.WindowsSessionId_Uint] = WinEnvUtils.GetCurrentWindowsSessionId();
            }
            if (!msgCtx.ContainsKey(MessageContextItems.ParentWindowHandle_Int))
            {
                msgCtx[MessageContextItems.ParentWindowHandle_Int] = 0;
            }
            if (!msgCtx.ContainsKey(MessageContextItems.WindowsThreadId_Uint))
            {
                msgCtx[MessageContextItems.WindowsThreadId_Uint] = WinEnvUtils.Interop.GetCurrentThreadId();
            }
        }

        //****************************************************************************
        private void AgentBeginInspected_()
        {
            // A reference count keeps the busy icon up while any inspection is running. Only the
            // transition from zero switches the icon, and a stray negative count is reset to 0
            // first.
            lock (notificationSyncObject_)
            {
                // If this is the first request
                if (notificationRefCounter_ <= 0)
                {
                    tracer_.Debug("Setting DataProtectionAgent icon to \"Inspecting\" icon.");

                    mainForm_.SetBusyIcon();

                    // Setting it to 0 to make sure no negative balances. 
                    notificationRefCounter_ = 0;
                }
                // Increment the request counter.
                ++notificationRefCounter_;
            }
        }

        //****************************************************************************
        private void AgentEndInspected_()
        {
            // The normal icon comes back only when the count drops to zero or below. The count is
            // then clamped to 0, so an extra End call cannot leave a negative balance for the next
            // Begin.
            lock (notificationSyncObject_)
            {
                // Decrease The request counter
                --notificationRefCounter_;
                // If this is last request to show notification
                if (notificationRefCounter_ <= 0)
                {
                    tracer_.Debug("Setting DataProtectionAgent icon to \"Available\" icon.");

                    mainForm_.SetNormalIcon();

                    // Setting it to 0 to make sure no negative balances. 
                    notificationRefCounter_ = 0;
                }
            }
        }

        //****************************************************************************
        private void AgentConfigurationUpdated_()
        {
            // Configuration updates that arrive before AppLogic exists are ignored.
            if (logic_ != null)
            {
                logic_.ConfigurationUpdated();
            }
        }

        /// <summary>
        /// Register ourselves in the server, 
        /// NOTE: Must be called after OpenRemoteConnection_()
        /// </summary>
        private void RegisterInManager_()
        {
            // Create marshal object;
            RemotingServices.Marshal((MarshalByRefObject)proxy_);

            // Initialization immortality 
            ILease lease = (ILease)((MarshalByRefObject)proxy_).InitializeLifetimeService();
            // A null lease means the object already has an unlimited lifetime. Otherwise the
            // ImmortalitySponsor is registered with the lease.
            if (lease != null)
            {
                ImmortalitySponsor sponsor = new ImmortalitySponsor(tracer_);
                lease.Register(sponsor);
            }

            // SID and name stay null when there is no current Windows identity, and are passed to
            // the server as null.
            string userSid = null;
            string userName = null;
            WindowsIdentity myWindowsIdentity = WindowsIdentity.GetCurrent();
            if (myWindowsIdentity != null)
            {
                userSid = Win32PrincipalUtils.GetCurrentUserSid();
                userName = myWindowsIdentity.Name;
            }

            tracer_.Info("Register in Server");
            // Registers proxy_ under its ProxyId for this session, so the server can call back
            // into it.
            agent_.RegisterInServer(currentSessionId_, proxy_, proxy_.ProxyId, userSid, userName);
        }

        //****************************************************************************
        private void ServiceKeepAliveTimerMethod_()
        {
            // The loop runs once per TIMER_INTERVAL until Dispose sets disposing_. A sleeping
            // thread notices disposal only after its current sleep ends.
            while (!disposing_)
            {
                if (ConnectedState_)
                {
                    // If connected to service
                    try
                    {
                        // Send alive notification
                        if (!agent_.SendKeepAlive(currentSessionId_, proxy_.ProxyId))
                        {
                            // Server handle failed
                            tracer_.Error("Keep alive for session id: {0} have failed", currentSessionId_);
                            // A false reply clears the connected flag. UpdateUserName still runs
                            // in this same pass.
                            Reconnect_();
                        }

                        // Update logic
                        if (null != logic_)
                            logic_.UpdateUserName();
                    }
                    catch (RemotingException re)
                    {
                        // Remoting failures trigger a reconnect. Any other exception is logged and
                        // the connected state stays as it was.
                        tracer_.Error(re, "Keep alive for session id: {0} have failed", currentSessionId_);
                        Reconnect_();
                    }
                    catch (Exception e)
                    {
                        tracer_.Error(e, "Keep alive for session id: {0} have failed", currentSessionId_);
                    }
                }
                else
                {
                    // Try to connect
                    ConnectToService_();

                    // Empty dlagent.app working set once connected - the application is minimized to tray at this point
                    if (!WinEnvUtils.EmptyWorkingSet(Process.GetCurrentProcess()))
                    {
                        // Runs after every connect attempt, whether or not it succeeded.
                        tracer_.Warning("Failed to empty working set. Error " + WinEnvUtils.GetLastError());
                    }
                }

                // Go to sleep for a while and wake up in K milliseconds
                Thread.Sleep(TIMER_INTERVAL);
            }
        }

        //****************************************************************************
        private static ISecurityAgentClient InitTestMessageCenterProxy_()
        {
            // The simulator DLL must sit beside this assembly. The "as" cast yields null if the
            // created type is not an ISecurityAgentClient.
            string proxyFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                                "Caltavex.QA.MessageCenterSimulator.dll");
            Assembly proxyAssembly = Assembly.LoadFrom(proxyFilePath);
            return proxyAssembly.CreateInstance("Caltavex.QA.MessageCenterSimulator.TestMessageCenterProxy") as ISecurityAgentClient;
        }

        //****************************************************************************
        private bool ConnectedState_
        {
            // Both accessors lock, because the keep-alive thread and the AppLogic event handlers
            // read and write the flag.
            get
            {
                lock (connectedStateLock_)
                {
                    return connectedState_;
                }
            }

            set
            {
                lock (connectedStateLock_)
                {
                    connectedState_ = value;
                }
            }
        }

        //****************************************************************************
        private void Reconnect_()
        {
            // Reconnect_ performs no I/O; it only makes the next keep-alive pass call
            // ConnectToService_.
            ConnectedState_ = false;
        }

        //****************************************************************************
        private static ISecurityAgent OpenRemoteConnection_(Tracer tracer, uint sessionId, string proxyId)
        {
            // Steps: get the factory at the fixed path, ask it for this session's pipe name, bind
            // to the agent at that name, then register an IPC server channel named for this
            // session and proxy id so the server can reach the client proxy. Any failure is logged
            // and yields null.
            tracer.Info("Connect to server");

            try
            {
                // Get the server side factory
                ISecurityAgentFactory proxy = (ISecurityAgentFactory)RemotingUtils.GetMarshaledRemoteObject(
                    typeof(ISecurityAgentFactory), SecurityAgentConsts.IPCFullServicePath);

                // Get server side name
                string serverRemoteName = proxy.GetSecurityAgentPipe(sessionId, proxyId);

                // Gets this session remoting agent
                ISecurityAgent agent = (ISecurityAgent)RemotingUtils.GetMarshaledRemoteObject(
                    typeof(ISecurityAgent), serverRemoteName);

                // Register remoting channel
                string ipcPortName = SecurityAgentConsts.GetSpecificSessionName(SecurityAgentConsts.IPCRemotingMCPort, 
                    sessionId, proxyId);
                string ipcChannelName = SecurityAgentConsts.GetSpecificSessionName("MessageCenterChannel", 
                    sessionId, proxyId);
                tracer.Debug("Port name: '{0}', Channel name: '{1}'", ipcPortName, ipcChannelName);
                // The channel is registered only when no channel of that name exists, so repeated
                // reconnects under the same proxy id reuse the earlier one.
                if (!RemotingUtils.IsChannelExist(ipcChannelName))
                {
                    tracer.Info("Registering session channel");
                    RemotingUtils.RegisterIpcServerChannel(tracer,
                        ipcPortName,
                        ipcChannelName,
                        2000,
                        null,
                        Win32PrincipalUtils.GetWellKnownGroupName(WellKnownSidType.WorldSid),
                        false);
                }

                return agent;
            }
            catch (Exception ex)
            {
                // The same log message is used whichever step failed.
                tracer.Error(ex, "Failed to register remoting channel");
                return null;
            }
        }

        //****************************************************************************
        private void ConnectToService_()
        {
            // Get the server side agent
            agent_ = OpenRemoteConnection_(tracer_, currentSessionId_, proxy_.ProxyId);
            // On failure the connected flag stays false and the keep-alive loop retries after
            // TIMER_INTERVAL.
            if (agent_ == null)
            {
                return;
            }

            try
            {
                // Register in
                RegisterInManager_();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to initialize remoting services and connect to server");
                return;
            }

            // The connected state is set only after registration succeeds, so keep-alives are
            // never sent for a proxy the server has not registered.
            ConnectedState_ = true;

            // AppLogic is created once, on the first successful connection; later reconnects keep
            // the existing instance.
            if (logic_ == null)
            {
                InitAppLogic_();
            }
        }

        //****************************************************************************
        private void InitAppLogic_()
        {
            // AppLogic receives the agent_ from the connection that created it, and a cloned
            // tracer.
            logic_ = new AppLogic(agent_, currentSessionId_, tracer_.Clone(typeof(AppLogic)));

            logic_.ExitApplication += OnlogicExitApplication_;
            logic_.ConnectionError += OnLogicConnectionError_;
            logic_.VisibilityChanged += OnLogicVisibilityChanged_;

            logic_.ResourceManager = resourceManager_;
            // Reads back the icon text that Localize_ set from the AppName resource.
            logic_.AppName = mainForm_.GetIconText();

            // Read initial value
            OnLogicVisibilityChanged_(this, EventArgs.Empty);
        }

        //****************************************************************************
        private void HandleShowDialogEvent_()
        {
            // While logic_ is still null the event is not reset, so WaitOne returns at once and
            // the thread polls every 100 ms until a connection creates AppLogic. Then it shows the
            // dialog and resets the event. The reset happens only after ShowOptionsDialog_
            // returns, so any signal set before that point is cleared along with it.
            while (!disposing_)
            {
                // Wait for the show policy event to be fired
                showDialogEvent_.WaitOne();

                // If application is in the middle of disposing - get out
                if (disposing_)
                {
                    return;
                }

                AppLogic logic = null;

                // Takes a local snapshot of logic_ for the null check below.
                Interlocked.Exchange(ref logic, logic_);

                if (logic != null)
                {
                    ShowOptionsDialog_();
                    showDialogEvent_.Reset();
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }
        #endregion
    }
}
