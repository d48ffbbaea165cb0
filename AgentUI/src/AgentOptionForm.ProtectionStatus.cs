/*
 * Keeps the option form's protection-status display in step with the agent and runs its background
 * service work. A timer callback only queues a task. A worker loop takes tasks off that queue and
 * runs them one at a time. The status task reloads the agent state through a feature call, then
 * refreshes the labels on the UI thread. Matching labels in the user and admin views are updated
 * together, and a layout pass runs only when the suspension time-left labels appear or disappear.
 * The file also shows error message boxes, opens the quarantine folder and applies branding colors
 * to section headers.
 */
namespace Agent.UI
{
    #region Using Directives
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;

    using System.Drawing;
    using System.IO;
    using System.Reflection;

    using Syncfusion.Windows.Forms.Tools;

    using Caltavex.Utils.Platform;
    using Caltavex.Utils.Platform.Features;
    using Caltavex.Utils.Collections;
    using Caltavex.Utils.Resources;
    using Caltavex.Utils.Trace;

    using Caltavex;
    using Caltavex.Common.InspectorEntities;

    using Caltavex.UI.Common.Controls.Layout;
    using Caltavex.UI.Common.Utils;

    #endregion

    public partial class AgentOptionForm : Form
    {
        #region Private Methods

        private void UpdateProtectionStatusUI_()
        {
            // This is reached from the service task thread through UpdateProtectionStatusImpl_.
            // BeginInvoke re-posts the call to the UI thread without blocking the worker, and the
            // else branch does the real work there.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateProtectionStatusUI_));
            }
            else
            {
                try
                {
                    LocalizeSuspensionButtons_();

                    // The chained assignment gives the user label and the admin label the same
                    // status string.
                    adminProtectionStatusValue_.Text = protectionStatusLblValue_.Text = GetProtectionStatusString_();

                    FillEncryptorTaskBar_();

                    // The time-left labels are shown only while protection is suspended. Their
                    // text is refreshed on every call in that state.
                    if (agentState_.ProtectionStatus == ProtectionStatus.Suspended)
                    {
                        adminSuspensionTimeLeftLblValue_.Text = suspensionTimeLeftLblValue_.Text = GetSuspensionTimeLeftString_();

                        // A layout pass is needed only when visibility actually flips. Repeated
                        // refreshes while suspended just change the text.
                        if (!adminSuspensionTimeLeftLblValue_.Visible || !suspensionTimeLeftLblValue_.Visible)
                        {
                            adminSuspensionTimeLeftLblValue_.Visible = suspensionTimeLeftLblValue_.Visible = true;

                            // The layout handler is called directly with a null sender and null
                            // event args, so it must not depend on them.
                            AgentOptionForm_Layout(null, null);
                        }
                    }
                    else if (adminSuspensionTimeLeftLblValue_.Visible || suspensionTimeLeftLblValue_.Visible)
                    {
                        adminSuspensionTimeLeftLblValue_.Visible = suspensionTimeLeftLblValue_.Visible = false;

                        AgentOptionForm_Layout(null, null);
                    }
                }
                catch(Exception e)
                {
                    // The exception is logged and not rethrown, so a failed refresh leaves the
                    // previous values on screen.
                    tracer_.Error(e); 
                }
            }
        }

        /// <summary>
        /// The state argument is ignored. The refresh is queued rather than run here, so the
        /// feature call happens on the service task thread instead of the timer thread.
        /// </summary>
        private void UpdateProtectionStatusTimerCallback_(object dummy)
        {
            serviceTasksQueue_.Enqueue(new ServiceTask(UpdateProtectionStatusImpl_));
        }

        private void UpdateProtectionStatusImpl_()
        {
            // The whole state object is replaced. It is written on the service thread and read
            // later on the UI thread. If the feature returns another type, the cast throws, and
            // RunQueuedTasks_ logs the error.
            agentState_ = (AgentState)FeatureManager.GetFeature("GetConfiguration").Execute(true);

            UpdateProtectionStatusUI_();
        }

        /// <summary>
        /// This is the body of the service task thread. DequeueWait blocks until an item arrives,
        /// and tasks run in queue order, one at a time.
        /// </summary>
        private void RunQueuedTasks_()
        {
            tracer_.Info("service tasks thread started");

            while (true)
            {
                ServiceTask task = serviceTasksQueue_.DequeueWait();

                // A null task is the stop signal: enqueuing null ends this loop and the thread.
                if (task == null)
                {
                    break;
                }

                try
                {
                    // A failing task is logged and the loop goes on, so one bad task does not stop
                    // later ones.
                    task.Run();
                }
                catch (Exception e)
                {
                    tracer_.Error(e);
                }
            }

            tracer_.Info("exiting service tasks thread");
        }

        private void ShowSecurityAgentErrorMessageBox_(SecurityAgentErrors error)
        {
            if (this.InvokeRequired)
            {
                // The error value is boxed into the argument array and the method re-runs on the
                // UI thread.
                this.BeginInvoke(new ShowSecurityAgentErrorMessageBoxDelegate(ShowSecurityAgentErrorMessageBox_), new object[] { error });
                return;
            }

            // Each known error maps to its own resource string. All are shown as warnings, with
            // the form's title as the caption.
            switch (error)
            {
                case SecurityAgentErrors.Error:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_error"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.NotSupported:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_notSupported"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.InvalidParameter:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_invalidParameter"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.WrongPassword:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_wrongPassword"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.SuspendNoPassword:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_suspendNoPassword"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.PasswordExpired:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_passwordExpired"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.LicenseExpired:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_licenseExpired"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                case SecurityAgentErrors.MaxPasswordAttempts:
                    MessageBox.Show(this, LocalizationUtils.GetString(resourceManager_, "AgentOptionForm_securityAgentError_maxPasswordAttempts"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;

                default:
                    // Unrecognised values are only traced, and the user sees no message box.
                    tracer_.Error("unknown Security Agent error: " + error);
                    break;
            }
        }

        private static void LaunchProcess_(string value)
        {
            using (Process process = new Process())
            {
                // With EnableRaisingEvents false, no Exited event is raised. Disposing the Process
                // object after Start releases only the handle; the started program keeps running.
                process.EnableRaisingEvents = false;

                process.StartInfo.FileName = value;
                process.Start();
            }
        }

        private void QuarantineLinkClick_(object sender, EventArgs e)
        {
            // The quarantine folder is resolved under the user's profile folder, with its
            // subfolder name taken from branding text. The path is handed to Explorer without
            // checking that it exists.
            string quarantinePath = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            quarantinePath = Path.Combine(quarantinePath, BrandingUtils.GetText("AGENT_QUARANTINE_FOLDER"));
            Process.Start("explorer.exe", quarantinePath);
        }

        private void PrepareForm_(string title)
        {
            // Removing the background image and making the tab control transparent leaves the
            // section headers as the branded color elements.
            BackgroundImage = null;
            mainTabControl_.BackColor = Color.Transparent;

            // Both header colors come from branding strings parsed by
            // ControlUtils.ColorFromString. They are applied to every section box below.
            Color sectionBackColor = ControlUtils.ColorFromString(BrandingUtils.GetText("AgentUISectionBackColor"));
            Color sectionForeColor = ControlUtils.ColorFromString(BrandingUtils.GetText("AgentUISectionForeColor"));

            agentStatusTaskBox_.HeaderBackColor = sectionBackColor;
            agentStatusTaskBox_.HeaderForeColor = sectionForeColor;

            effectivePoliciesTaskBarBox_.HeaderBackColor = sectionBackColor;
            effectivePoliciesTaskBarBox_.HeaderForeColor = sectionForeColor;

            encryptionTaskBarBox_.HeaderBackColor = sectionBackColor;
            encryptionTaskBarBox_.HeaderForeColor = sectionForeColor;

            removableMediaTaskBox_.HeaderBackColor = sectionBackColor;
            removableMediaTaskBox_.HeaderForeColor = sectionForeColor;

			languageTaskBox_.HeaderBackColor = sectionBackColor;
			languageTaskBox_.HeaderForeColor = sectionForeColor;

			adminModeTaskBox_.HeaderBackColor = sectionBackColor;
			adminModeTaskBox_.HeaderForeColor = sectionForeColor;

			adminStatusTaskBox_.HeaderBackColor = sectionBackColor;
			adminStatusTaskBox_.HeaderForeColor = sectionForeColor;

			ahklTaskBox_.HeaderBackColor = sectionBackColor;
			ahklTaskBox_.HeaderForeColor = sectionForeColor;

            quarantineLinkBox_.HeaderBackColor = sectionBackColor;
            quarantineLinkBox_.HeaderForeColor = sectionForeColor;

            Icon = ControlUtils.AgentIcon;
			Text = title;
		}

		#endregion
    }
}
