/*
 * Implements the agent's options window, which shows protection, policy, encryption and
 * authentication state, a language picker, and an admin area that opens after a password is
 * validated. Work that talks to the service goes onto serviceTasksQueue_ and runs on a background
 * thread started at the end of the main constructor. The load handler runs
 * RefreshConfigurationImpl_ directly, queues RefreshTabs_, and starts a timer that fires every ten
 * seconds. The display methods read the shared agentState_ snapshot, and the encryption and
 * authentication sections take the protector state from its ClientStates under the "$$$protector"
 * key. Dispose releases the queue's wait, gives the worker thread up to three seconds to end, then
 * disposes the timer and components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Threading;
using Syncfusion.Windows.Forms.Tools;
using Caltavex;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Messaging;
using Caltavex.Utils.Collections;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Platform.Features;
using Caltavex.Common;
using Caltavex.Common.Encryptor;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;

namespace Agent.UI
{
    public partial class AgentOptionForm : Form
    {
        /// <summary>
        /// Tasks queued here run in order on tasksThread_. RefreshConfiguration and the load
        /// handler add to it, and Dispose calls DisableWait on it before joining the thread.
        /// </summary>
        private readonly SynchQueue<ServiceTask> serviceTasksQueue_ = new SynchQueue<ServiceTask>();

        private const string RESOURCE_NAME = "Agent.UI.Strings";
        private const string WARNING_IMAGE_PATH = "Agent.UI.Resources.Warning.gif";
        private const string HDE_STATUS_ENCRYPTED_IMAGE_PATH = "Agent.UI.Resources.Encryption-Action.gif";
        private const string HDE_STATUS_NOT_ENCRYPTED_IMAGE_PATH = "Agent.UI.Resources.DoNotEncrypt-Action.gif";

        /// <summary>
        /// Used as both the due time and the period of timer_, so the first status callback fires
        /// ten seconds after load and then every ten seconds.
        /// </summary>
        private const int CONFIG_REFRESH_TIMER_INTERVAL = 10000; // 10 seconds
        /// <summary>
        /// Maximum milliseconds Dispose waits in Join for the worker thread; because the thread is
        /// a background thread, a worker still running does not keep the process alive.
        /// </summary>
        private const int SERVICE_TASK_TIMEOUT = 3000;  // 3 seconds

        private ResourceManager resourceManager_;
        private readonly Image smallLogo_;
        private readonly Image largeLogo_;
        private readonly SolidBrush topStripBrush_;
        private readonly Tracer tracer_;
        private string lastPolicyUpdateDefaultValue_;
        private string lastHandshakeDefaultValue_;
        /// <summary>
        /// Set to true in adminBtn_Click_ after a successful validation; while it is false,
        /// RefreshAdministrationTab_ hides the admin status and key logger boxes.
        /// </summary>
        private bool isAdminMode_ = false;
        /// <summary>
        /// Holds the validated admin password so adminSuspendBtn_Click_ and
        /// resetKeyLoggerBtn_Click_ can pass it to Suspend_ and ResetKeyboards_ without asking
        /// again.
        /// </summary>
        private string adminPassword_;
        private System.Threading.Timer timer_;
        /// <summary>
        /// When false, IsDuringHde_ returns false at once, and FillEncryptorTaskBar_ shows the
        /// encryption box only if the disk status is something other than NotEncrypted.
        /// </summary>
        private bool encryptorPolicyExists_;

        /// <summary>
        /// Loaded once for the type in the static constructor and shared by every form instance;
        /// SetEncryptionStatus_ assigns these to the status picture box.
        /// </summary>
        private static readonly Image ENCRYPTED_IMAGE;
        private static readonly Image NOT_ENCRYPTED_IMAGE;

        /// <summary>
        /// Snapshot of agent state read by the display and click handlers; its ClientStates map
        /// supplies the protector state under "$$$protector".
        /// </summary>
        private AgentState agentState_;
        private static string policyRevisionFormat_ = string.Empty;
        private readonly Thread tasksThread_;
        private bool disposed_;
        /// <summary>
        /// When positive, AgentOptionForm_Layout forces the form to this width on every layout
        /// pass; zero leaves the width unchanged. localizedHight_ follows the same rule for height.
        /// </summary>
        private int localizedWidth_;
        private int localizedHight_;

        private IContainer components;
        private GridBagLayout mainGridBagLayout_;
        private Panel bottomPanel_;
        private TransparentTabControl mainTabControl_;
        private TabPageAdv generalTab_;
        private TabPageAdv toolTab_;
        private TabPageAdv aboutTab_;
        private LayoutXPButton closeBtn_;
        private GridBagLayout bottomGridBagLayout_;
        private XPTaskBar generalTaskBarPanel_;
        private XPTaskBarBox agentStatusTaskBox_;
        private Panel agentStatusPanel_;
        private XPTaskBarBox effectivePoliciesTaskBarBox_;
        private Panel effectivePoliciesPnl_;
        private ImageList generalTabTasksBarImages_;
        private XPTaskBarBox encryptionTaskBarBox_;
        private Panel encryptionTaskBarPanel_;
        private LayoutLabel titleLabel_;
        private GridBagLayout agentStatusGridBagLayout_;
        private Panel statusPH_;
        private LayoutLabel protectionStatusLblValue_;
        private LayoutLabel protectionStatusLbl_;
        private LayoutXPButton suspendBtn_;
        private LayoutLabel serverNameLbl_;
        private LayoutXPButton sendLogsBtn_;
        private LayoutLabel policyMethodLbl_;
        private LayoutLabel lastHandshakeLbl_;
        private LayoutLabel lastHandshakeLblValue_;
        private LayoutLinkLabel serverNameLinkLbl_;
        private LayoutXPButton updatePolicyBtn_;
        private LayoutLabel policyMethodValue_;
        private LayoutLabel policyUpdateLbl_;
        private LayoutLabel policyUpdateLblValue_;
        private XPTaskBar toolsTaskBarPanel_;
        private XPTaskBarBox removableMediaTaskBox_;
        private Panel removableMediaPnl_;
        private GridBagLayout removableMediaPnlGridBagLayout_;
        private AutoHeightLabel removableMedialbl_;
        private Panel PHPanel_;
        private LayoutLinkLabel myComputerLinkedLbl_;
        private XPTaskBarBox languageTaskBox_;
        private Panel languagePnl_;
        private LayoutComboBox languageComboBox_;
        private Xceed.Editors.WinButton dropDownButton1;
        private LayoutLabel languagelbl_;
        private GridBagLayout languagePnlGridBagLayout_;
        private GridBagLayout aboutTabGridBagLayout_;
        private AutoHeightLabel aboutMainLbl_;
        private LayoutLabel aboutTopLbl_;
        private TabPageAdv administrationTab_;
        private XPTaskBar xpTaskBar1;
        private XPTaskBarBox adminModeTaskBox_;
        private XPTaskBarBox adminStatusTaskBox_;
        private Panel adminStatusPnl_;
        private Panel adminModePnl_;
        private XPTaskBarBox ahklTaskBox_;
        private GridBagLayout adminModeGridBagLayout_;
        private TextBox pwdTxtbox_;
        private LayoutLabel adminPwdLbl_;
        private LayoutLabel adminModeTopLbl_;
        private Panel panel1;
        private LayoutXPButton adminBtn_;
        private GridBagLayout adminStatusGridBagLayout_;
        private Panel ahklPnl_;
        private LayoutLabel adminProtectionStatusLbl_;
        private LayoutLabel adminProtectionStatusValue_;
        private LayoutXPButton adminSuspendBtn_;
        private AutoHeightLabel ahklLbl_;
        private GridBagLayout ahklPnlGridBagLayout_;
        private LayoutXPButton resetKeyLoggerBtn_;
        private GridBagLayout effectivePoliciesPnlGridBagLayout_;
        private ImageList policiesImageList_;
        private GridBagLayout encryptionTaskBarPanelLayout_;
        private LayoutLabel lblEncryptionStatusLabel_;
        private PictureBox pictureBoxEncryptionStatus_;
        private LayoutLabel lblEncryptionStatusDesc_;
        private LayoutLabel lblAuthenticationStatusDesc_;
        private LayoutLabel lblAuthenticationStatusLabel_;
        private LayoutXPButton btnCheckInNow_;
        private LayoutLabel suspensionTimeLeftLblValue_;
        private LayoutLabel adminSuspensionTimeLeftLblValue_;
        private Panel adminStatusPlaceHolderPnl_;
        private LayoutLabel emailLbl_;
        private LayoutLabel webSiteLbl_;
        private LayoutLabel phoneLbl_;
        private LinkLabel webLinkLbl_;
        private LayoutLabel phoneValueLbl_;
        private LinkLabel emailLinkLbl_;
        private TextBox oneServerNameTxtBox_;
        private TextBox machineNameTxtBox_;
        private LayoutLabel machineNameLbl_;
        private ToolTip toolTip_;
        private XPTaskBarBox quarantineLinkBox_;
        private Panel quarantineInnerPanel_;
        private Panel quarantineSpacePanel_;
        private LayoutLinkLabel quarantineLink_;
        private AutoHeightLabel quarantineTextLabel_;

        /// <summary>
        /// Loads the encrypted and not-encrypted status images from resources embedded in the
        /// executing assembly.
        /// </summary>
        static AgentOptionForm()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            ENCRYPTED_IMAGE = ControlUtils.GetImageFromResource(assembly, HDE_STATUS_ENCRYPTED_IMAGE_PATH);
            NOT_ENCRYPTED_IMAGE = ControlUtils.GetImageFromResource(assembly, HDE_STATUS_NOT_ENCRYPTED_IMAGE_PATH);
        }

        /// <summary>
        /// Builds only the designer controls; the logos, strip brush, tracer and worker thread stay
        /// unset with this constructor.
        /// </summary>
        public AgentOptionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here: the branding images and strip brush are created before
        /// InitializeComponent, PrepareForm_ and Localize_ run next, and the worker thread starts
        /// last, once the form is fully built.
        /// </summary>
        public AgentOptionForm(String title, Tracer tracer)
        {
            tracer.Info("new AgentOptionForm()");
            tracer_ = tracer;
            // The MemoryStream is left open, which Image.FromStream needs for as long as the image
            // is used.
            smallLogo_ =
                Image.FromStream(
                    new MemoryStream(
                        BrandingUtils.GetImage(
                            MessageCenterConstants.SMALL_LOGO)));
            largeLogo_ =
                Image.FromStream(
                    new MemoryStream(
                        BrandingUtils.GetImage(
                            MessageCenterConstants.LARGE_LOGO)));
            // The strip colour comes from branding text parsed by ControlUtils.ColorFromString;
            // OnPaintBackground fills the top band with this brush.
            topStripBrush_ =
                new SolidBrush(
                    ControlUtils.ColorFromString(
                        BrandingUtils.GetText(
                            MessageCenterConstants.MESSAGE_WINDOW_STRIP_COLOR)));

            InitializeComponent();
            PrepareForm_(title);
            Localize_();

            // Marked IsBackground so a worker still blocked on the queue does not stop the process
            // from exiting.
            tasksThread_ = new Thread(RunQueuedTasks_);
            tasksThread_.Name = "service tasks thread";
            tasksThread_.IsBackground = true;
            tasksThread_.Start();
        }

        /// <summary>
        /// Returns immediately; RefreshConfigurationImpl_ runs later on the worker thread, after
        /// any tasks queued before it.
        /// </summary>
        public void RefreshConfiguration()
        {
            this.serviceTasksQueue_.Enqueue(new ServiceTask(RefreshConfigurationImpl_));
        }

        /// <summary>
        /// An empty string means the build string has not been computed yet; BuildString fills it
        /// on first read.
        /// </summary>
        private static string build_ = string.Empty;

        public static string BuildString
        {
            get
            {
                if (build_.Equals(string.Empty))
                {
                    Version version = typeof(AgentOptionForm).Assembly.GetName().Version;
                    build_ =
                        string.Format("{0}.{1}.{2}.{3}",
                                      version.Major,
                                      version.Minor,
                                      version.Build,
                                      version.Revision);
                }
                return build_;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // disposed_ makes a second Dispose(true) call skip the queue, thread and timer
            // cleanup.
            if (disposing && !disposed_)
            {
                // DisableWait is called before Join, and the join is capped at
                // SERVICE_TASK_TIMEOUT, so disposal continues even if the worker has not finished.
                serviceTasksQueue_.DisableWait();
                tasksThread_.Join(SERVICE_TASK_TIMEOUT); // don't wait too long
                if (timer_ != null)
                    timer_.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
                disposed_ = true;
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The check-in click handler is attached here rather than in the designer, and the
            // button takes the encryption panel's background colour.
            btnCheckInNow_.Click += BtnCheckInNowClick_;
            btnCheckInNow_.BackColor = encryptionTaskBarPanel_.BackColor;
        }

        /// <summary>
        /// Opens the one-time access dialog for this computer. Only when it returns OK is the
        /// authentication display set to Authenticated, using the encryption status and technician
        /// flag from the cached protector state.
        /// </summary>
        private void BtnCheckInNowClick_(object sender, EventArgs e)
        {
            using (var oneTimeAccessForm = new OneTimeAccessForm(agentState_.ComputerName))
            {
                oneTimeAccessForm.Icon = ControlUtils.CompanyIcon;
                oneTimeAccessForm.Font = this.Font;
                oneTimeAccessForm.PerformOta +=
                    (challenge, response) =>
                    {
                        // The "PerformOta" feature is looked up each time the dialog submits a
                        // challenge and response, and its Execute result is cast to bool for the
                        // dialog.
                        var feature = FeatureManager.GetFeature("PerformOta");
                        return (bool)feature.Execute(challenge, response);
                    };

                if (oneTimeAccessForm.ShowDialog() != DialogResult.OK)
                    return;

                // The protector state is read from the cached agentState_ and is not fetched again
                // from the service.
                var pcs = (ProtectorControllerState)agentState_.ClientStates["$$$protector"];

                SetAuthenticationStatus_(AuthenticationStatus.Authenticated, pcs.EncryptionStatus, pcs.IsTechnicianUser);
            }
        }

        private void languageComboBox_SelectedItemChanged_(object sender, EventArgs e)
        {
            SuspendLayout();

            // Index 1 of the item's Values holds the CultureInfo that InitToolTab_ stored as the
            // item's second value. The notification appears only when SetCulture returns true.
            if (LocalizationUtils.SetCulture(languageComboBox_.SelectedItem.Values.GetValue(1) as CultureInfo))
            {
                MessageBox.Show(this,
                                LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_LanguageChangeNotification"),
                                Text,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
            }

            ResumeLayout();
        }

        private void serverNameLinkLbl_Click_(object sender, EventArgs e)
        {
            // The server list dialog gets this form's font, icon, window title and localized
            // button texts, plus the list from GetServers_.
            using (var servers = new ServerListForm())
            {
                servers.Font = this.Font;
                servers.Icon = Icon;
                servers.Localize(Text,
                              LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_ServersForm_Close"),
                              LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_ServersForm_Copy"));
                servers.Servers = this.GetServers_();
                servers.ShowDialog();
            }
        }

        private void adminSuspendBtn_Click_(object sender, EventArgs e)
        {
            // The same button toggles between states. Under Protected status it suspends with the
            // stored admin password; in any other state it resumes.
            if (agentState_.ProtectionStatus == ProtectionStatus.Protected)
            {
                this.Suspend_(adminPassword_, true);
            }
            else
            {
                this.ResumeProtection_();
            }
        }

        /// <summary>
        /// Reuses the admin password stored by adminBtn_Click_ instead of asking for it again.
        /// </summary>
        private void resetKeyLoggerBtn_Click_(object sender, EventArgs e)
        {
            this.ResetKeyboards_(adminPassword_);
        }

        /// <summary>
        /// Under Protected status the user must enter a one-time password in OtpForm to suspend; in
        /// any other status the button resumes protection without a dialog.
        /// </summary>
        private void suspendBtn_Click_(object sender, EventArgs e)
        {
            if (agentState_.ProtectionStatus == ProtectionStatus.Protected)
            {
                using (var frm = new OtpForm(Text, resourceManager_, agentState_.ComputerName))
                {
                    DialogResult dr = DialogResult.Cancel;
                    while (dr != DialogResult.OK)
                    {
                        dr = frm.ShowDialog(this);

                        // if suspending fails due to an incorrect OTP,
                        // the dialog is shown again
                        if (DialogResult.OK != dr || this.Suspend_(frm.Otp, false))
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                this.ResumeProtection_();
            }
        }

        private void sendLogsBtn_Click_(object sender, EventArgs e)
        {
            this.SendLogs_();
        }
        private void updatePolicyBtn_Click_(object sender, EventArgs e)
        {
            this.UpdatePolicy_();
        }

        private void pwdTxtbox_TextChanged_(object sender, EventArgs e)
        {
            // Enables the admin button and makes it the AcceptButton only while the box holds
            // text, so pressing Enter triggers validation only when there is something to
            // validate.
            if (pwdTxtbox_.Text.Length > 0)
            {
                adminBtn_.Enabled = true;
                this.AcceptButton = adminBtn_;
            }
            else
            {
                adminBtn_.Enabled = false;
                this.AcceptButton = null;
            }
        }

        private void mainTabControl_SelectedIndexChanged_(object sender, EventArgs e)
        {
            // Clears any typed admin password whenever the user switches tabs.
            pwdTxtbox_.Text = string.Empty;

        }

        private void AgentOptionForm_Layout(object sender, LayoutEventArgs e)
        {
            // Each task box is sized to its layout's preferred height plus 10 pixels. The policies
            // box is at least 25: a preferred height of 8 gives max(18, 25) = 25, and 40 gives 50.
            agentStatusTaskBox_.PreferredChildPanelHeight = agentStatusGridBagLayout_.PreferredLayoutSize().Height + 10;
            adminStatusTaskBox_.PreferredChildPanelHeight = adminStatusGridBagLayout_.PreferredLayoutSize().Height + 10;
            effectivePoliciesTaskBarBox_.PreferredChildPanelHeight = Math.Max(effectivePoliciesPnlGridBagLayout_.PreferredLayoutSize().Height + 10, 25);

            if (localizedWidth_ > 0)
            {
                this.Width = localizedWidth_;
            }

            if (localizedHight_ > 0)
            {
                this.Height = localizedHight_;
            }
        }

        /// <summary>
        /// Re-runs the layout sizing when a task box's visibility changes; the layout handler
        /// ignores both of its arguments, so passing nulls is harmless.
        /// </summary>
        private void taskBox_VisibleChanged_(object sender, EventArgs e)
        {
            this.AgentOptionForm_Layout(null, null);
        }

        /// <summary>
        /// Draw order: the large logo goes at the top right, then the strip is filled across the
        /// full width to the small logo's height, then the small logo is drawn at the right over
        /// the strip. The strip therefore covers the top band of the large logo.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            //draw the logos
            e.Graphics.DrawImage(largeLogo_,
                                 ClientSize.Width - largeLogo_.Width,
                                 0,
                                 largeLogo_.Width,
                                 largeLogo_.Height);

            e.Graphics.FillRectangle(topStripBrush_,
                                     0,
                                     0,
                                     ClientSize.Width,
                                     smallLogo_.Height);
            e.Graphics.DrawImage(smallLogo_,
                                 ClientSize.Width - smallLogo_.Width,
                                 0,
                                 smallLogo_.Width,
                                 smallLogo_.Height);
        }

        private void myComputerLinkedLbl_Click_(object sender, EventArgs e)
        {
            // open my computer window
            System.Diagnostics.Process.Start("explorer.exe", "/n,\"");
        }

        /// <summary>
        /// On success the admin password is kept, the admin status and key logger boxes become
        /// visible, their buttons are enabled, and the protection status is refreshed. On failure
        /// the error is shown and admin mode stays off.
        /// </summary>
        private void adminBtn_Click_(object sender, EventArgs e)
        {
            SecurityAgentErrors result = ValidateAdminPassword_(pwdTxtbox_.Text);
            if (result == SecurityAgentErrors.Success)
            {
                isAdminMode_ = true;
                this.tracer_.Info("Admin Password validated");
                adminPassword_ = pwdTxtbox_.Text;
                // The admin mode box is collapsed while its display is refreshed and the admin
                // boxes are shown, then expanded again.
                adminModeTaskBox_.Collapsed = true;

                this.RefreshAdminModeTaskBoxDisplay_();

                adminStatusTaskBox_.Visible = true;
                ahklTaskBox_.Visible = true;

                adminModeTaskBox_.Collapsed = false;

                adminSuspendBtn_.Enabled = true;
                resetKeyLoggerBtn_.Enabled = true;
                this.UpdateProtectionStatusUI_();
            }
            else
            {
                this.ShowSecurityAgentErrorMessageBox_(result);
            }

        }

        private void webLinkLbl_LinkClicked_(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchProcess_("http://" + webLinkLbl_.Text);
            e.Link.Visited = true;
        }

        private void emailLinkLbl_LinkClicked_(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Prefixes "mailto:" so the shell opens a mail client addressed to the label's text.
            LaunchProcess_("mailto:" + emailLinkLbl_.Text);
            e.Link.Visited = true;
        }

        private void closeBtn_Click_(object sender, EventArgs e)
        {

            // Sets DialogResult to OK before closing so a caller using ShowDialog sees OK.
            DialogResult = DialogResult.OK;
            Close();
        }
        void AgentOptionForm_Load(object sender, EventArgs e)
        {
            // The first configuration refresh runs synchronously on the UI thread, while the tab
            // refresh is queued to the worker. The timer callback runs on a thread-pool thread,
            // not the UI thread.
            this.RefreshConfigurationImpl_();
            this.serviceTasksQueue_.Enqueue(new ServiceTask(this.RefreshTabs_));
            timer_ = new System.Threading.Timer(this.UpdateProtectionStatusTimerCallback_, null, CONFIG_REFRESH_TIMER_INTERVAL, CONFIG_REFRESH_TIMER_INTERVAL);
        }

        private void agentStatusTaskBox_CollapsedStateChanged_(object sender, EventArgs e)
        {
            // Recomputes the height only on expand, with the same preferred-height-plus-10 rule as
            // the layout handler.
            if (!agentStatusTaskBox_.Collapsed)
                agentStatusTaskBox_.PreferredChildPanelHeight = agentStatusGridBagLayout_.PreferredLayoutSize().Height + 10;
        }

        private void effectivePoliciesTaskBarBox_CollapsedStateChanged_(object sender, EventArgs e)
        {
            // Same rule as the layout handler: preferred height plus 10, but at least 25 pixels.
            if (!effectivePoliciesTaskBarBox_.Collapsed)
                effectivePoliciesTaskBarBox_.PreferredChildPanelHeight = Math.Max(effectivePoliciesPnlGridBagLayout_.PreferredLayoutSize().Height + 10, 25);
        }

        /// <summary>
        /// Fills every General tab value from agentState_, including the protection status, dates,
        /// distribution method, policies, encryption box, machine name and server display.
        /// </summary>
        private void InitGeneralTab_()
        {
            protectionStatusLblValue_.Text = GetProtectionStatusString_();
            lastHandshakeLblValue_.Text = GetLastHandshakeDate_();
            policyUpdateLblValue_.Text = GetPolicyUpdateDate_();

            var method = GetDistributionMethodString_();
            policyMethodValue_.Text = method;

            FillEffectivePolicies_();

            FillEncryptorTaskBar_();

            machineNameTxtBox_.Text = this.agentState_.ComputerName;
            InitServerLabel_();
        }


        /// <summary>
        /// With exactly one server, its name is shown in a text box. With zero or several, the link
        /// label is shown instead and opens the server list dialog.
        /// </summary>
        private void InitServerLabel_()
        {
            var servers = GetServers_();
            bool oneServer = servers.Count == 1;
            oneServerNameTxtBox_.Visible = oneServer;
            serverNameLinkLbl_.Visible = !oneServer;

            if (oneServer)
                oneServerNameTxtBox_.Text = servers[0];
        }

        /// <summary>
        /// The provider name is itself used as the resource key; a null or empty provider falls
        /// back to the "no distribution method" text.
        /// </summary>
        private string GetDistributionMethodString_()
        {
            if (!String.IsNullOrEmpty(agentState_.PolicyDistributionProvider))
                return LocalizationUtils.GetString(resourceManager_, agentState_.PolicyDistributionProvider);
            return LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_NoDistributionMethod");
        }

        /// <summary>
        /// Any failure, whether a missing or null "$$$protector" entry or a state of the wrong
        /// type, lands in the catch, which logs a warning and hides the encryption box.
        /// </summary>
        private void FillEncryptorTaskBar_()
        {
            try
            {
                IClientState pcs;
                if (!this.agentState_.ClientStates.TryGetValue("$$$protector", out pcs) ||
                    pcs == null)
                {
                    throw new KeyNotFoundException("Protector state is unavailable");
                }
                var encControllerState = (ProtectorControllerState)pcs;

                HardDiskEncryptionStatus ideStatus = encControllerState.EncryptionStatus;
                // Set the visibility of the encryption tab depending if we have the relevant values
                // in the policy
                encryptionTaskBarBox_.Visible = encryptorPolicyExists_ || ideStatus != HardDiskEncryptionStatus.NotEncrypted;

                if (encryptionTaskBarBox_.Visible)
                {
                    SetEncryptionStatus_(ideStatus, encControllerState.EncryptionProgress);
                    SetAuthenticationStatus_(encControllerState.AuthenticationStatus, encControllerState.EncryptionStatus, encControllerState.IsTechnicianUser);
                }
            }
            catch (Exception ex)
            {
                tracer_.Warning(ex, "One of the configuration values was not provided.");
                encryptionTaskBarBox_.Visible = false;
            }
        }

        /// <summary>
        /// Encrypted, Encrypting and EncryptingRestartRequired show the encrypted image;
        /// Decrypting, DecryptingRestartRequired and NotEncrypted show the not-encrypted image.
        /// </summary>
        private void SetEncryptionStatus_(HardDiskEncryptionStatus hdeStatus, int hdeProgress)
        {
            // Statuses with no case leave the previous text and image unchanged.
            // Only the Encrypting and Decrypting texts include the progress value.
            switch (hdeStatus)
            {
                case HardDiskEncryptionStatus.Decrypting:
                    lblEncryptionStatusDesc_.Text =
                        LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblEncryptionStatusDescDecrypting", hdeProgress);
                    pictureBoxEncryptionStatus_.Image = NOT_ENCRYPTED_IMAGE;
                    break;
                case HardDiskEncryptionStatus.DecryptingRestartRequired:
                    lblEncryptionStatusDesc_.Text =
                        LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblEncryptionStatusDescDecryptingRestartRequired");
                    pictureBoxEncryptionStatus_.Image = NOT_ENCRYPTED_IMAGE;
                    break;
                case HardDiskEncryptionStatus.Encrypted:
                    lblEncryptionStatusDesc_.Text =
                        LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblEncryptionStatusDescEncrypted");
                    pictureBoxEncryptionStatus_.Image = ENCRYPTED_IMAGE;
                    break;
                case HardDiskEncryptionStatus.Encrypting:
                    lblEncryptionStatusDesc_.Text =
                        LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblEncryptionStatusDescEncrypting", hdeProgress);
                    pictureBoxEncryptionStatus_.Image = ENCRYPTED_IMAGE;
                    break;
                case HardDiskEncryptionStatus.EncryptingRestartRequired:
                    lblEncryptionStatusDesc_.Text =
                        LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblEncryptionStatusDescEncryptingRestartRequired");
                    pictureBoxEncryptionStatus_.Image = ENCRYPTED_IMAGE;
                    break;
                case HardDiskEncryptionStatus.NotEncrypted:
                    lblEncryptionStatusDesc_.Text =
                        LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblEncryptionStatusDescNotEncrypted");
                    pictureBoxEncryptionStatus_.Image = NOT_ENCRYPTED_IMAGE;
                    break;
            }
        }

        /// <summary>
        /// Example: Authenticated with an Encrypted disk and a technician user gives the
        /// authenticated text plus the technician suffix, keeps the label enabled, and disables
        /// check-in.
        /// </summary>
        private void SetAuthenticationStatus_(AuthenticationStatus authenticationStatus, HardDiskEncryptionStatus hdeStatus, bool isTechnicianUser)
        {
            var authTextResourceKey = "AgentOptionForm_lblAuthenticationStatusDescAuthenticated";
            var checkInBtnEnabled = false;
            var authenticationEnabled = true;

            // The checks go in priority order. LockedDown wins even when the disk is NotEncrypted,
            // and NotEncrypted greys the text out. Check-in is enabled only when the state is
            // NotAuthenticated and the disk is not NotEncrypted.
            if (authenticationStatus == AuthenticationStatus.LockedDown)
            {
                authTextResourceKey = "AgentOptionForm_lblAuthenticationStatusDescBlocked";
            }
            else if (hdeStatus == HardDiskEncryptionStatus.NotEncrypted)
            {
                authTextResourceKey = "AgentOptionForm_lblAuthenticationStatusDescNotApplicable";
                authenticationEnabled = false;
            }
            else if (authenticationStatus == AuthenticationStatus.NotAuthenticated)
            {
                checkInBtnEnabled = true;
                authTextResourceKey = "AgentOptionForm_lblAuthenticationStatusDescNotAuthenticated";
            }

            var authText = LocalizationUtils.GetString(resourceManager_, authTextResourceKey);
            // The technician suffix is appended in every branch, including the not-applicable case
            // where the label is greyed out.
            if (isTechnicianUser)
            {
                authText = authText + " " + LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_lblAuthenticationStatusDescTechnicianUser");
            }
            lblAuthenticationStatusDesc_.Text = authText;
            lblAuthenticationStatusDesc_.Enabled = authenticationEnabled;

            // For any state other than NotAuthenticated on an encrypted disk, the check-in button
            // is disabled.
            btnCheckInNow_.Enabled = checkInBtnEnabled;
        }

        /// <summary>
        /// Rebuilds the language list from LocalizationUtils.SupportedLanguages and selects the
        /// first entry whose culture equals the current culture; if none matches, the selection is
        /// left unset.
        /// </summary>
        private void InitToolTab_()
        {
            var languages = LocalizationUtils.SupportedLanguages;

            languageComboBox_.Items.Clear();

            CultureInfo current = LocalizationUtils.CultureInfo;
            Xceed.Editors.ComboBoxItem selectedItem = null;
            foreach (var kvp in languages)
            {
                CultureInfo culture = kvp.Value;
                var language = new Xceed.Editors.ComboBoxItem(LocalizationUtils.ExtractCultureDisplayName(culture),
                                                     culture);
                languageComboBox_.Items.Add(language);

                // Values index 1 is the CultureInfo passed as the item's second constructor
                // argument, so it is compared with the current culture.
                if (selectedItem == null && language.Values.GetValue(1).Equals(current))
                {
                    selectedItem = language;
                }
            }

            if (selectedItem != null)
                languageComboBox_.SelectedItem = selectedItem;
        }

        /// <summary>
        /// This method only hides the admin boxes when admin mode is off; adminBtn_Click_ is what
        /// makes them visible.
        /// </summary>
        private void RefreshAdministrationTab_()
        {
            if (isAdminMode_ == false)
            {
                adminStatusTaskBox_.Visible = false;
                ahklTaskBox_.Visible = false;
            }
        }

        /// <summary>
        /// Returns true only while the disk is Encrypting or Decrypting. The restart-required
        /// states, a missing encryptor policy, and any exception reading the protector state all
        /// give false.
        /// </summary>
        private bool IsDuringHde_()
        {
            if (!encryptorPolicyExists_)
            {
                return false;
            }

            try
            {
                IClientState pcs = this.agentState_.ClientStates["$$$protector"];
                ProtectorControllerState encControllerState =
                    (ProtectorControllerState)pcs;
                HardDiskEncryptionStatus ideStatus = encControllerState.EncryptionStatus;
                return ideStatus == HardDiskEncryptionStatus.Encrypting ||
                       ideStatus == HardDiskEncryptionStatus.Decrypting;
            }
            catch
            {
                return false;
            }
        }

    }
}
