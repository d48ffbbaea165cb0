using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.Remoting;
using System.Security.Principal;

using Agent.UI;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Trace;

namespace Agent.App.UI.TrayIconApplication
{
    /// <summary>
    /// The tray application's business logic: it registers the agent UI features (the names of
    /// AgentUIFeatures, which the tray menu and the Options window run), each through the
    /// ISecurityAgent call of the same name for this session; "ShowOptionFrom" opens the Options
    /// window and "Exit" asks the application to end. A lost connection to the agent is reported by
    /// ConnectionError, a change of the tray icon's visibility by VisibilityChanged.
    /// </summary>
    internal class AppLogic : IDisposable
    {
        private readonly ISecurityAgent agent_;
        private readonly uint sessionId_;
        private readonly Tracer tracer_;
        private readonly List<Feature> features_ = new List<Feature>();
        private SettingsPolicyProperties.TrayIconVisibility visibilityLevel_ = SettingsPolicyProperties.TrayIconVisibility.Full;
        private string userName_;
        private string appName_;

        public event EventHandler ExitApplication;
        public event EventHandler ConnectionError;
        public event EventHandler VisibilityChanged;

        public AppLogic(ISecurityAgent agent, uint sessionId, Tracer tracer)
        {
            agent_ = agent;
            sessionId_ = sessionId;
            tracer_ = tracer;
            userName_ = WindowsIdentity.GetCurrent().Name;

            AddFeature_(AgentUIFeatures.GetConfiguration, args => agent_.GetConfiguration(sessionId_));
            AddFeature_(AgentUIFeatures.UpdatePolicy, args => { agent_.UpdatePolicy(sessionId_); return null; });
            AddFeature_(AgentUIFeatures.SendLogs, args => { agent_.SendLogs(sessionId_); return null; });
            AddFeature_(AgentUIFeatures.SuspendProtection, args =>
            {
                long duration;
                SecurityAgentErrors error = agent_.SuspendProtection(sessionId_, (string)args[0], (bool)args[1], out duration);
                return new SecurityAgentResponse(error, duration);
            });
            AddFeature_(AgentUIFeatures.ResumeProtection, args => agent_.ResumeProtection(sessionId_));
            AddFeature_(AgentUIFeatures.ValidateAdministrativeRights, args => agent_.ValidateAdministrativeRights(sessionId_, (string)args[0]));
            AddFeature_(AgentUIFeatures.ResetKeyboards, args => agent_.ResetKeyboards(sessionId_, (string)args[0]));
            AddFeature_(AgentUIFeatures.PerformOta, args => agent_.PerformOta((string)args[0], (string)args[1]));
            AddFeature_(AgentUIFeatures.ShowOptionsForm, args => { ShowOptionsForm_(); return null; });
            AddFeature_(AgentUIFeatures.Exit, args => { Raise_(ExitApplication); return null; });

            ConfigurationUpdated();
        }

        public ResourceManager ResourceManager { private get; set; }

        /// <summary>The title of the Options window.</summary>
        public string AppName
        {
            set { appName_ = value; }
        }

        /// <summary>The tray icon's visibility, as the agent's configuration last gave it.</summary>
        public SettingsPolicyProperties.TrayIconVisibility VisibilityLevel
        {
            get { return visibilityLevel_; }
        }

        /// <summary>Reads the agent's configuration again; a new tray icon visibility raises VisibilityChanged.</summary>
        public void ConfigurationUpdated()
        {
            AgentState state;
            try
            {
                state = (AgentState)FeatureManager.GetFeature(AgentUIFeatures.GetConfiguration).Execute(true);
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Failed to read the agent's configuration");
                return;
            }

            if (state.Visibility != visibilityLevel_)
            {
                tracer_.Info("Tray icon visibility changed from {0} to {1}", visibilityLevel_, state.Visibility);
                visibilityLevel_ = state.Visibility;
                Raise_(VisibilityChanged);
            }
        }

        /// <summary>Tells the agent the session's user name when it has changed.</summary>
        public void UpdateUserName()
        {
            string userName = WindowsIdentity.GetCurrent().Name;
            if (userName != userName_)
            {
                tracer_.Info("User name changed from {0} to {1}", userName_, userName);
                agent_.UpdateUserName(sessionId_, userName);
                userName_ = userName;
            }
        }

        /// <summary>The features end with the logic: they are no longer available.</summary>
        public void Dispose()
        {
            foreach (Feature feature in features_)
            {
                feature.Available = false;
            }
        }

        private void AddFeature_(string name, Func<object[], object> call)
        {
            Feature feature = new Feature(name, args =>
            {
                tracer_.Debug("Feature {0}", name);
                try
                {
                    return call(args);
                }
                catch (RemotingException e)
                {
                    tracer_.Error(e, "Feature {0}: the agent cannot be reached", name);
                    Raise_(ConnectionError);
                    throw;
                }
            });
            features_.Add(feature);
            FeatureManager.AddFeature(feature);
        }

        private void ShowOptionsForm_()
        {
            using (AgentOptionForm form = new AgentOptionForm(appName_, tracer_.Clone(typeof(AgentOptionForm))))
            {
                form.ShowDialog();
            }
        }

        private void Raise_(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
