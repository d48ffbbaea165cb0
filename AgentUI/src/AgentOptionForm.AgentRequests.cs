/*
 * Fetches agent state through named features and turns it into the text, buttons and rows of the
 * options form. RefreshConfigurationImpl_ loads an AgentState into agentState_ and then calls
 * RefreshTabs_, which moves itself onto the UI thread before any control is touched. The other
 * getters and fillers read that shared agentState_, so they are only meaningful after a load.
 * Localize_ opens resourceManager_ and fills the default and format strings that the date getters
 * and FillEffectivePolicies_ rely on, so it has to run before them. Long or state-changing
 * requests (logs, policy update, resume, status refresh after suspend) are wrapped in ServiceTask
 * objects and put on serviceTasksQueue_ rather than run inline.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.UI.Common.Controls.Layout;
using Caltavex.UI.Common.Utils;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Services;
using Caltavex;
using Syncfusion.Windows.Forms.Tools;
using System.Linq;
using Caltavex.Utils;

namespace Agent.UI
{
    public partial class AgentOptionForm : Form
    {
        /// <summary>
        /// Maps the current protection status to its localized label; any status other than Error,
        /// Suspended or Protected is logged and yields an empty string, so the caller shows a blank
        /// label instead of failing.
        /// </summary>
        private string GetProtectionStatusString_()
        {
            switch(agentState_.ProtectionStatus)
            {
                case ProtectionStatus.Error:
                    return LocalizationUtils.GetString(resourceManager_,
                                                        "AgentOptionForm_protectionStatusError");
                case ProtectionStatus.Suspended:
                    return LocalizationUtils.GetString(resourceManager_,
                                                        "AgentOptionForm_protectionStatusSuspended");
                case ProtectionStatus.Protected:
                    return LocalizationUtils.GetString(resourceManager_,
                                                        "AgentOptionForm_protectionStatusProtected");
                default:
                    // The unknown status value is written to the trace so an unexpected enum
                    // member can be identified from logs.
                    tracer_.Error(@"Unsupported protection status: " + agentState_.ProtectionStatus);
                    return string.Empty;
            }
        }

        private string GetSuspensionTimeLeftString_()
        {
            // The protector's client state is taken from ClientStates by its feature key and cast,
            // because only that state type carries SuspensionLeft.
            ProtectorControllerState protectorControllerState = (ProtectorControllerState)agentState_.ClientStates["$$$protector"];

            // SuspensionLeft is in milliseconds; for example 90,061,000 ms becomes a TimeSpan of 1
            // day, 1 hour, 1 minute and 1 second.
            TimeSpan timeLeft = TimeSpan.FromMilliseconds(protectorControllerState.SuspensionLeft);
            string suspention_time = LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_SuspensionTimeLeft");

            // Only days, hours and minutes are passed as format arguments 0, 1 and 2, so seconds
            // are dropped; the example above gives Days 1, Hours 1, Minutes 1.
            return string.Format(suspention_time, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);
        }

        /// <summary>
        /// Turns the semicolon-separated host name string into a list, one entry per segment.
        /// </summary>
        private List<String> GetServers_()
        {
            string serverList = agentState_.ServerHostNames;

            List<string> servers = new List<string>();
            // Split keeps empty segments, so "a;b" yields two names while "a;b;" yields three with
            // the last one empty.
            servers.AddRange(serverList.Split(';'));

            return servers;
        }

        /// <summary>
        /// Formats the last handshake time with the current culture's short date and short time,
        /// joined by a space; with no handshake recorded it returns the localized default set in
        /// Localize_.
        /// </summary>
        private string GetLastHandshakeDate_()
        {
            if (agentState_.LastHandshakeWithServer != null)
            {
                // The value is a nullable DateTime, so the cast after the null check unwraps it.
                DateTime lastHandshake = (DateTime)agentState_.LastHandshakeWithServer;
                return lastHandshake.ToShortDateString() + " " + lastHandshake.ToShortTimeString();
            } 
            else
            { 
                return lastHandshakeDefaultValue_;
            }
        }

        /// <summary>
        /// Same scheme as the handshake getter, for the last policy update time and its own
        /// localized default.
        /// </summary>
        private string GetPolicyUpdateDate_()
        {
            if(agentState_.LastPolicyUpdate != null)
            {
                DateTime lastUpdate = (DateTime)agentState_.LastPolicyUpdate;
                return lastUpdate.ToShortDateString() + " " + lastUpdate.ToShortTimeString();
            } 
            else
            {
                return lastPolicyUpdateDefaultValue_;
            }            
        }

        /// <summary>
        /// Loads the agent configuration and redraws every tab from it; a second, costlier load
        /// with the argument true is made only when the cheaper one is not enough.
        /// </summary>
        private void RefreshConfigurationImpl_()
        {
            // Captured before agentState_ is replaced, since afterwards it would never be null and
            // the first-load case could not be told apart.
            bool firstTime = agentState_ == null;

            agentState_ = (AgentState)FeatureManager.GetFeature("GetConfiguration")
                                                  .Execute(new object[]{false});

            // Perform expensive get again only if required
            if((firstTime && agentState_.ProtectionStatus == ProtectionStatus.Suspended) 
                || IsDuringHde_())
            {
                // The second load replaces the first result entirely; it runs on the first load
                // when protection is suspended, or whenever IsDuringHde_ reports true, for
                // instance on each refresh while that holds.
                agentState_ = (AgentState)FeatureManager.GetFeature("GetConfiguration")
                                                      .Execute(new object[]
                                                                   {
                                                                       true
                                                                   });
            }

            // RefreshTabs_ re-posts itself to the UI thread if needed, so this method may be
            // called from the service tasks thread.
            RefreshTabs_();
        }

        /// <summary>
        /// The request is only queued here; the SendLogs feature runs when the queued task is
        /// taken, not during this call, so the button handler returns at once.
        /// </summary>
        private void SendLogs_()
        {
            serviceTasksQueue_.Enqueue(new ServiceTask(SendLogsImpl_));
        }

        /// <summary>
        /// Static and free of form state, so running it away from the UI thread touches no
        /// controls.
        /// </summary>
        private static void SendLogsImpl_()
        {
            FeatureManager.GetFeature("SendLogs")
                          .Execute();
        }

        /// <summary>
        /// Queued like SendLogs_, so the click returns before the UpdatePolicy feature runs.
        /// </summary>
        private void UpdatePolicy_()
        {
            serviceTasksQueue_.Enqueue(new ServiceTask(UpdatePolicyImpl_));
        }

        // static because of Invoker (service in a separate context)
        private static void UpdatePolicyImpl_()
        {
            // The feature's return value, if any, is discarded; no result reaches the form from
            // this path.
            FeatureManager.GetFeature("UpdatePolicy")
                          .Execute();
        }

        /// <summary>
        /// The password goes to the feature unchanged. The caller reads the returned error code,
        /// and Success means the rights were accepted.
        /// </summary>
        private static SecurityAgentErrors ValidateAdminPassword_(string password)
        {            
            return (SecurityAgentErrors)FeatureManager.GetFeature("ValidateAdministrativeRights")
                                                      .Execute(password);
        }

        /// <summary>
        /// Returns true only when the feature reports Success. On failure, the error is shown to
        /// the user and nothing is queued.
        /// </summary>
        private bool Suspend_(string password, bool admin)
        {
            // Both the password and the admin flag go to the feature as separate arguments; the
            // response is cast to SecurityAgentResponse, whose Error field decides the outcome.
            SecurityAgentResponse response = (SecurityAgentResponse)FeatureManager.GetFeature("SuspendProtection")
                                                                                 .Execute(password, admin);
            // Any error code other than Success counts as a failed suspension.
            bool suspend = response.Error == SecurityAgentErrors.Success;
            if(suspend)
            {
                // No need in the agent state - the state has been switched
                serviceTasksQueue_.Enqueue(new ServiceTask(UpdateProtectionStatusImpl_));
            }
            else
            {
                // The error dialog is shown synchronously on the calling thread before false is
                // returned.
                ShowSecurityAgentErrorMessageBox_(response.Error);
            }

            return suspend;
        }

        /// <summary>
        /// Resuming is queued; the status reload and UI update happen later in
        /// ResumeProtectionImpl_, not during the click.
        /// </summary>
        private void ResumeProtection_()
        {
            serviceTasksQueue_.Enqueue(new ServiceTask(ResumeProtectionImpl_));
        }

        /// <summary>
        /// Not static because on success it replaces agentState_ and redraws the protection status;
        /// on failure the existing state is kept and only the error is shown.
        /// </summary>
        private void ResumeProtectionImpl_()
        {
            // The feature returns an error code directly, unlike suspension, which returns a
            // response object.
            var ret = (SecurityAgentErrors) FeatureManager.GetFeature("ResumeProtection")
                                                         .Execute();
            if(ret == SecurityAgentErrors.Success)
            {
                // State has been changed - no need to override it
                agentState_ =
                    (AgentState) FeatureManager.GetFeature("GetConfiguration")
                                               .Execute(true);
                // Redraws only the protection status, not all tabs, from the freshly loaded state.
                UpdateProtectionStatusUI_();
            }
            else
            {
                // The failure code is shown to the user; agentState_ is left as it was before the
                // request.
                ShowSecurityAgentErrorMessageBox_(ret);
            }
        }

        /// <summary>
        /// Runs the ResetKeyboards feature synchronously on the caller's thread, unlike resume, and
        /// reports only failures; success gives no message.
        /// </summary>
        private void ResetKeyboards_(string password)
        {
            var ret = (SecurityAgentErrors)FeatureManager.GetFeature("ResetKeyboards")
                                                        .Execute(password);

            if(ret != SecurityAgentErrors.Success)
            {
                ShowSecurityAgentErrorMessageBox_(ret);
            }
        }

        // Retrieve localization strings for resource
        private void Localize_()
        {
            // Must come first: every GetString call below, and RefreshAdminModeTaskBoxDisplay_ at
            // the middle of this method, reads resourceManager_.
            resourceManager_ = LocalizationUtils.OpenResource(RESOURCE_NAME);

            Font = LocalizationUtils.NormalFont;
            // The tab control's active tab font is kept equal to the form font so the selected tab
            // does not render differently.
            mainTabControl_.ActiveTabFont = Font;

            // If the resource text is missing or not an integer, TryParse leaves localizedWidth_
            // at 0 rather than throwing.
            int.TryParse(LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_FormWidth"),
                                                  out localizedWidth_);
            // Same rule for the height: a non-numeric resource value yields 0.
            int.TryParse(LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_FormHeight"),
                                                  out localizedHight_);

            generalTab_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_generalTab_name");
            toolTab_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_toolTab_name");
            aboutTab_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutTab_name");
            administrationTab_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_administrationTab_text");
            closeBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_closeBtn_text");

            // The title label copies the form's caption, and the About tab's top line below reuses
            // titleLabel_.Text, so this assignment has to precede it.
            titleLabel_.Text = Text;
            titleLabel_.Font = LocalizationUtils.HugeFont;

            // Placed after the resource manager is open because it reads the admin warning text
            // from it.
            RefreshAdminModeTaskBoxDisplay_();

            agentStatusTaskBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_agentStatusTaskBox_text");

            protectionStatusLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_protectionStatusLbl_text");
            serverNameLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_serverNameLbl_text");
            
            machineNameLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_machineNameLbl_text");
            

            lastHandshakeLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_lastHandshakeLbl_text");

            // The distribution method value starts as the localized "no method" text and is
            // replaced later if a method is known.
            policyMethodValue_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_NoDistributionMethod");
            policyMethodLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_policyMethodLbl_text");
            policyUpdateLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_policyUpdateLbl_text");
            serverNameLinkLbl_.Text = LocalizationUtils.GetString(resourceManager_, 
                                                  "AgentOptionForm_serverNameLinkLbl_text");

            sendLogsBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_sendLogsBtn_text");
            updatePolicyBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_updatePolicyBtn_text");

            effectivePoliciesTaskBarBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_effectivePoliciesTaskBarBox_text");

            encryptionTaskBarBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                    "AgentOptionForm_encryptionTaskBarBox_text");

            lblAuthenticationStatusLabel_.Text = LocalizationUtils.GetString(resourceManager_,
                                                    "AgentOptionForm_lblAuthenticationStatusLabelText");
            lblEncryptionStatusLabel_.Text = LocalizationUtils.GetString(resourceManager_,
                                                    "AgentOptionForm_lblEncryptionStatusLabelText");
            btnCheckInNow_.Text = LocalizationUtils.GetString(resourceManager_,
                                                    "AgentOptionForm_btnCheckInNowText");

            // Widths are equalized only after all three buttons have their localized text, since
            // the widest text sets the common width.
            ControlUtils.AdjustButtonsWidths(suspendBtn_, sendLogsBtn_, updatePolicyBtn_);


            removableMediaTaskBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_removableMediaTaskBox_text");
            removableMedialbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_removableMedialbl_text");

            myComputerLinkedLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_myComputerLinkedLbl_text");

            // Compute the proper removable media box size
            removableMediaTaskBox_.PreferredChildPanelHeight = 
                removableMedialbl_.Height + myComputerLinkedLbl_.Height + 15;

            quarantineLinkBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AGENT_OPTION_FORM_QUARANTINE_BOX_TITLE_KEY");
            quarantineTextLabel_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AGENT_OPTION_FORM_QUARANTINE_BOX_DESCRIPTION_KEY");
            quarantineLink_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AGENT_OPTION_FORM_QUARANTINE_BOX_LINK_KEY");

             // Compute the proper Quarantine link box size
            quarantineLinkBox_.PreferredChildPanelHeight =
                quarantineTextLabel_.Height + quarantineTextLabel_.Height + 15;

            // The language box gets its title and label text here; its content is not filled in
            // this method.
            languageTaskBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_languageTaskBox_text");
            languagelbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_languagelbl_text");
                                                  
            aboutMainLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutMainLbl_text");
            phoneLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutPhoneLbl_text");
            emailLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutEmailLbl_text");
            webSiteLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutWebSiteLbl_text");
            phoneValueLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutTab_phone");
            emailLinkLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutTab_email");
            webLinkLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutTab_website");
            // Format argument 0 is the form title and argument 1 is BuildString, so the About
            // heading carries both.
            aboutTopLbl_.Text = String.Format(LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_aboutTopLbl_text"), titleLabel_.Text, BuildString);
            aboutTopLbl_.Font = LocalizationUtils.LargeFont;


            adminModeTaskBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_adminModeTaskBox_text");
            adminStatusTaskBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_adminStatusTaskBox_text");
            ahklTaskBox_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_ahklTaskBox_text");

            adminModeTopLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_adminModeTopLbl_text");
            adminPwdLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_adminPwdLbl_text");
            adminBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_adminBtn_text");

            adminProtectionStatusLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_adminProtectionStatusLbl_text");

            ahklLbl_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_ahklLbl_text");

            resetKeyLoggerBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_resetKeyLoggerBtn_text");

            // Kept in fields because GetPolicyUpdateDate_ and GetLastHandshakeDate_ return these
            // when no date is recorded.
            lastPolicyUpdateDefaultValue_ = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_lastPolicyUpdateDefaultValue");
            lastHandshakeDefaultValue_ = LocalizationUtils.GetString(resourceManager_,
                                                  "AgentOptionForm_lastHandshakeDefaultValue");
            // Used by FillEffectivePolicies_ with the policy revision as argument 0.
            policyRevisionFormat_ =
                LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_PolicyRevisionFormat");

            // Equalized after both admin buttons have text; adminSuspendBtn_ text is set
            // elsewhere, so its width here reflects whatever it holds at this point.
            ControlUtils.AdjustButtonsWidths(resetKeyLoggerBtn_, adminSuspendBtn_);
        }

        /// <summary>
        /// Rebuilds the effective policies grid from every client state in agentState_, one row per
        /// policy whose feature maps to a known image, and records whether an encryptor policy is
        /// among them.
        /// </summary>
        private void FillEffectivePolicies_()
        {
            // Reset before the scan so a policy that disappeared since the last refresh no longer
            // counts.
            encryptorPolicyExists_ = false;

            SuspendLayout();
            // Controls are first copied to a list because disposing them while enumerating the
            // panel's collection would change it during the loop.
            List<Control> controls = new List<Control>();
            foreach(Control control in effectivePoliciesPnl_.Controls)
            {
                controls.Add(control);
            }
            effectivePoliciesPnl_.Controls.Clear();
            // Disposal happens only after Clear, so each old control is detached from the panel
            // before being released.
            controls.ForEach(control => control.Dispose());
            // Old tooltips are dropped together with the disposed controls before new ones are
            // registered.
            toolTip_.RemoveAll();

            // Now put a meaningfull values
            int row = 0;
            string localizedPolicyType; 
            Image image;
            List<LayoutLabel> policyNamesLabels = new List<LayoutLabel>();
            // Starts at the full panel width and only shrinks, ending at the smallest space left
            // for a name over all rows.
            int maxPolicyNameWidth = effectivePoliciesPnl_.ClientSize.Width;
            foreach(IClientState clientState in agentState_.ClientStates.Values)
            {
                foreach(EffectivePolicyInfo policyInfo in clientState.EffectivePolicies)
                {
                    GeneratePolicyPictureTextBox_(policyInfo.Feature, out localizedPolicyType, out image);
                    // A null image means the feature is unknown or has no image; such a policy
                    // gets no row and row is not advanced.
                    if(null != image)
                    {
                        // The check on the flag avoids repeating the comparison once one encryptor
                        // policy has been seen.
                        if(false == encryptorPolicyExists_ && @"$$$encryptor" == policyInfo.Feature)
                        {
                            encryptorPolicyExists_ = true;
                        }

                        // The policy type text uses the key prefix plus the type's name, so each
                        // type value needs a matching resource entry.
                        string policyType = LocalizationUtils.GetString(resourceManager_, @"AgentOptionForm_PolicyType_" + policyInfo.Type.ToString());
                        string revision = string.Format(policyRevisionFormat_, policyInfo.Revision);
                        // The tooltip joins localized type, colon, name immediately followed by
                        // the revision text, and the type in parentheses; every control of the row
                        // shares it.
                        string toolTipMessage = string.Format(@"{0}: {1}{2} ({3})", localizedPolicyType, policyInfo.Name, revision, policyType);

                        PictureBox pictureBox = new PictureBox();
                        pictureBox.Image = image;
                        pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
                        toolTip_.SetToolTip(pictureBox, toolTipMessage);
                        effectivePoliciesPnl_.Controls.Add(pictureBox);
                        // Column 0 holds the icon; columns 1 to 4 hold type, name, revision and
                        // bracketed type, all on the same grid row.
                        effectivePoliciesPnlGridBagLayout_.SetConstraints(pictureBox,
                                                    new GridBagConstraints(0, row, 1, 1, 0, 0,
                                                                           AnchorTypes.Left,
                                                                           FillType.None,
                                                                           new Insets(5, 0, 2, 5),
                                                                           0, 0, false));

                        LayoutLabel layoutLabel = new LayoutLabel();
                        layoutLabel.Text = localizedPolicyType + @":";
                        toolTip_.SetToolTip(layoutLabel, toolTipMessage);
                        effectivePoliciesPnl_.Controls.Add(layoutLabel);
                        effectivePoliciesPnlGridBagLayout_.SetConstraints(layoutLabel,
                                                    new GridBagConstraints(1, row, 1, 1, 0, 0,
                                                                           AnchorTypes.Left,
                                                                           FillType.None,
                                                                           new Insets(0, 0, 15, 5),
                                                                           0, 0, false));

                        LayoutLabel policyNameLabel = new LayoutLabel();
                        policyNameLabel.Text = policyInfo.Name;
                        toolTip_.SetToolTip(policyNameLabel, toolTipMessage);
                        effectivePoliciesPnl_.Controls.Add(policyNameLabel);
                        effectivePoliciesPnlGridBagLayout_.SetConstraints(policyNameLabel,
                                                    new GridBagConstraints(2, row, 1, 1, 0, 0,
                                                                           AnchorTypes.Left,
                                                                           FillType.None,
                                                                           new Insets(0, 0, 0, 5),
                                                                           0, 0, false));
                        LayoutLabel revisionLayoutLabel = new LayoutLabel();
                        revisionLayoutLabel.Text = revision;
                        toolTip_.SetToolTip(revisionLayoutLabel, toolTipMessage);
                        effectivePoliciesPnl_.Controls.Add(revisionLayoutLabel);
                        effectivePoliciesPnlGridBagLayout_.SetConstraints(revisionLayoutLabel,
                                                    new GridBagConstraints(3, row, 1, 1, 0, 0,
                                                                           AnchorTypes.Left,
                                                                           FillType.None,
                                                                           new Insets(0, 0, 5, 5),
                                                                           0, 0, false));
                        LayoutLabel policyTypeLayoutLabel = new LayoutLabel();
                        policyTypeLayoutLabel.Text = "(" + policyType + ")";
                        toolTip_.SetToolTip(policyTypeLayoutLabel, toolTipMessage);
                        effectivePoliciesPnl_.Controls.Add(policyTypeLayoutLabel);
                        effectivePoliciesPnlGridBagLayout_.SetConstraints(policyTypeLayoutLabel,
                                                    new GridBagConstraints(4, row, 1, 1, 0, 0,
                                                                           AnchorTypes.Left,
                                                                           FillType.None,
                                                                           new Insets(0, 0, 5, 5),
                                                                           0, 0, false));

                        // Space left for the name is the panel width minus the other four
                        // controls' widths as reported now; for example 400 - 16 - 80 - 40 - 60 =
                        // 204.
                        var usedPolicyNameWidth = effectivePoliciesPnl_.ClientSize.Width - pictureBox.Width - layoutLabel.Width - revisionLayoutLabel.Width - policyTypeLayoutLabel.Width;
                        // Keeps the narrowest result, so one row with long neighbours limits the
                        // name width of every row.
                        if (maxPolicyNameWidth > usedPolicyNameWidth)
                            maxPolicyNameWidth = usedPolicyNameWidth;
                        policyNamesLabels.Add(policyNameLabel);

                        row++;
                    }
                }
            }

            // A fixed 25-pixel margin is taken off; the example above ends at 179.
            maxPolicyNameWidth -= 25; //margin
            foreach (var label in policyNamesLabels)
            {
                // Ellipsis is turned on so a name cut by the maximum width shows a trailing
                // ellipsis.
                label.AutoEllipsis = true;
                // The height is limited to the label's one-line height, so a long name is clipped
                // with an ellipsis instead of wrapping onto a second line. (The font's GetHeight() + 1
                // is less than a drawn line under Mono, and a label shorter than its line draws no text.)
                label.MaximumSize = new Size(maxPolicyNameWidth, label.PreferredHeight);
            }

            // An empty 5 by 2 panel in column 5 below the last row takes weights 1 and 1 and
            // anchors right, absorbing spare space so the policy columns stay packed to the left
            // and top.
            Panel rightRuler = new Panel();
            rightRuler.Size = new Size(5, 2);
            effectivePoliciesPnl_.Controls.Add(rightRuler);
            effectivePoliciesPnlGridBagLayout_.SetConstraints(rightRuler,
                                    new GridBagConstraints(5, row, 1, 1, 1, 1,
                                                           AnchorTypes.Right,
                                                           FillType.None,
                                                           new Insets(0, 0, 0, 0),
                                                           0, 0, false));

            // Layout is resumed without an immediate pass and then run once explicitly, so all
            // rows added above are laid out in a single pass.
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Maps a feature key to its localized type name and image; unknown keys, and known keys
        /// whose image is not in the image list, produce a null image so the caller skips the
        /// policy.
        /// </summary>
        private void GeneratePolicyPictureTextBox_(string policyType, out string localizedPolicyType, out Image image)
        {
            localizedPolicyType = ""; // Just for the compiler

            PolicyTypes type;
            switch(policyType)
            {
                case @"$$$discovery":
                    type = PolicyTypes.Discovery;
                    localizedPolicyType = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_PolicyType_Discovery");
                    break;
                case @"$$$protector":
                    type = PolicyTypes.Protector;
                    localizedPolicyType = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_PolicyType_Protector");
                    break;
                case @"$$$inspector":
                    type = PolicyTypes.Inspector;
                    localizedPolicyType = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_PolicyType_Inspector");
                    break;
                case @"$$$encryptor":
                    type = PolicyTypes.Encryptor;
                    localizedPolicyType = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_PolicyType_Encryptor");
                    break;
                case @"$$$settings":
                    type = PolicyTypes.Settings;
                    localizedPolicyType = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_PolicyType_Settings");
                    break;
                case @"$$$mobile":
                    type = PolicyTypes.Mobile;
                    localizedPolicyType = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_PolicyType_Mobile");
                    break;
                default:
                    // On an unknown key localizedPolicyType stays empty; the caller ignores it
                    // because the image is null.
                    tracer_.Error(@"Invalid PolicyType {0}. Policy will not be displayed", policyType);
                    image = null;
                    return;
            }

            // Set the matching image
            if(policiesImageList_.Images.ContainsKey(type.ToString()))
            {
                image = policiesImageList_.Images[type.ToString()];
                return;
            }

            // The list size is logged to tell an empty image list apart from a single missing key.
            tracer_.Error(@"Cannot find policy image, (list size is {0})",
                policiesImageList_.Images.Count);
            image = null;
        }

        /// <summary>
        /// Shows the admin warning only in admin mode; when not in admin mode the panel is left as
        /// it is.
        /// </summary>
        private void RefreshAdminModeTaskBoxDisplay_()
        {
            if(isAdminMode_)
            {
                // Remove previous message is in on
                adminModePnl_.Controls.Clear();

                // The warning fills the whole panel at cell 0,0 with both weights 1, so it
                // stretches with the panel.
                LayoutPictureTextBox textBox = new LayoutPictureTextBox();
                adminModePnl_.Controls.Add(textBox);
                adminModeGridBagLayout_.SetConstraints(textBox,
                                        new GridBagConstraints(0, 0, 1, 1, 1, 1,
                                                               AnchorTypes.Center,
                                                               FillType.Both,
                                                               new Insets(0, 0, 0, 0),
                                                               0, 0, false));

                textBox.DisplayText = LocalizationUtils.GetString(resourceManager_,
                                                                    @"AgentOptionForm_adminWarningText");
                // The warning picture is read from a resource embedded in this form's assembly at
                // WARNING_IMAGE_PATH.
                textBox.Picture = new Bitmap(GetType().Assembly.GetManifestResourceStream(WARNING_IMAGE_PATH));
            }
        }

        /// <summary>
        /// Sets both suspend buttons for the current state: Protected offers suspend, Suspended
        /// offers resume on both, and any other state shows the suspend texts with both buttons
        /// disabled.
        /// </summary>
        private void LocalizeSuspensionButtons_()
        {
            switch(agentState_.ProtectionStatus)
            {
                case ProtectionStatus.Protected:
                    suspendBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                                    "AgentOptionForm_suspendBtn_text");
                    adminSuspendBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                                        "AgentOptionForm_adminSuspendBtn_text");
                    break;
                case ProtectionStatus.Suspended:
                    string resumeStr = LocalizationUtils.GetString(resourceManager_,
                                                                        "AgentOptionForm_resumeBtn_text");
                    // One resume string serves both buttons, unlike the Protected case where each
                    // has its own text.
                    suspendBtn_.Text = resumeStr;
                    adminSuspendBtn_.Text = resumeStr;
                    break;
                default: // Should not happen
                    suspendBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                                    "AgentOptionForm_suspendBtn_text");
                    adminSuspendBtn_.Text = LocalizationUtils.GetString(resourceManager_,
                                                                        "AgentOptionForm_adminSuspendBtn_text");
                    suspendBtn_.Enabled = false;
                    adminSuspendBtn_.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Redraws protection status, general, tool and administration tabs, then re-runs the form
        /// layout, on the UI thread only.
        /// </summary>
        private void RefreshTabs_()
        {
            // Controls can only be touched on the UI thread. When called from elsewhere, the
            // refresh is re-posted there without waiting for it. Under Mono InvokeRequired is false
            // while the form's handle is still being created (during Load, which queues this
            // refresh), so the service tasks thread is recognised by itself.
            if(InvokeRequired || System.Threading.Thread.CurrentThread == tasksThread_)
            {
                // BeginInvoke returns without waiting, so a caller on another thread continues
                // before the tabs are redrawn.
                BeginInvoke(new MethodInvoker(RefreshTabs_));
            }
            else
            {
                tracer_.Info(@"Refresh all tabs");

                // An exception in any step is logged and the steps after it are skipped, so the
                // form keeps whatever those tabs showed before.
                try
                {
                    //Protection status UI
                    UpdateProtectionStatusUI_();

                    //General Tab
                    InitGeneralTab_();

                    // Tool Tab
                    InitToolTab_();

                    // The administration tab is refreshed last of the tabs, after protection
                    // status, which is updated first.
                    RefreshAdministrationTab_();

                    //Resize components
                    AgentOptionForm_Layout(null, null);
                }
                catch(Exception e)
                {
                    // The exception is logged with its message; nothing is shown to the user from
                    // a failed refresh.
                    tracer_.Error(e, @"failed to refresh tabs");
                }
            }
        }
    }
}
