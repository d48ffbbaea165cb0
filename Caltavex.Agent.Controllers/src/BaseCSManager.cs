using System;
using System.Collections.Generic;
using System.Text;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Users;

namespace Caltavex
{
    /// <summary>
    /// Base class for Cloud Storage configuration management.
    /// </summary>
    internal abstract class BaseCSManager
    {
        #region Events

        /// <summary>
        /// Triggered by monitors when cloud configuration changes.
        /// </summary>
        public event EventHandler Changed = delegate { };

        #endregion

        #region Data Members

        protected readonly List<BaseOSMonitor> monitors_;
        protected readonly Tracer tracer_;
        protected readonly IApplicationResolver resolver_;
        protected readonly CloudStorageInfo info_;

        #endregion

        #region Construction

        protected BaseCSManager()
        {
            resolver_ = DIUtils.GetComponent<IApplicationResolver>();
            tracer_ = TracerFactory.GetTracer(GetType());
            monitors_ = new List<BaseOSMonitor>();
            info_ = new CloudStorageInfo();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Name of the corresponding MSI, from Installer.msi (ProductName in other parts)
        /// </summary>
        public abstract string MSIName { get; }

        /// <summary>
        /// Updates the manager (and its monitors) with respect to the current configuration.
        /// </summary>
        /// <param name="info">The cloud configuration info updated by the underlying manager implementation.</param>
        /// <param name="profiles">List of user profiles for which the update is done.</param>
        public void Update(CloudStorageInfo info, List<UserProfile> profiles)
        {
            Clear_();

            try
            {
                Update_(profiles);

                // Merged into the caller's info before monitors start. If Update_ throws, nothing
                // is appended.
                info.Append(info_);

                 tracer_.Info("Repositories ({0}): {1}", info_.Repositories.Count, BuildStringList_(info_.Repositories));
                tracer_.Info("Executables ({0}): {1}", info_.Executables.Count, BuildStringList_(info_.Executables));

                StartMonitors_();
            }
            catch (Exception e)
            {
                tracer_.Error(e, "Error updating cloud storage configuration");
            }
        }

        public void Stop()
        {
            Clear_();
        }

        /// <summary>
        /// Stops monitors and clears all information.
        /// </summary>
        protected virtual void Clear_()
        {
            // Each monitor is stopped on its own, so one failing to stop doesn't keep the rest
            // from stopping or the list from being cleared.
            foreach (var monitor in monitors_)
            {
                try
                {
                    monitor.Stop();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Error stopping monitor");
                }
            }
            monitors_.Clear();

            info_.Clear();
        }

        /// <summary>
        /// Starts all configured monitors.
        /// </summary>
        protected virtual void StartMonitors_()
        {
            foreach (var monitor in monitors_)
            {
                try
                {
                    // Monitors are newly created on each update, so subscribing here happens once
                    // per monitor instance.
                    monitor.Signalled += OnMonitorSignalled_;
                    monitor.Start();
                }
                catch (Exception e)
                {
                    tracer_.Error(e, "Error starting monitor");
                }
            }
        }

        protected void OnMonitorSignalled_(BaseOSMonitor sender, EventArgs e)
        {
            Changed(this, EventArgs.Empty);
        }

        protected abstract void Update_(List<UserProfile> profiles);

        private static string BuildStringList_(List<string> strings)
        {
            var sb = new StringBuilder();
            strings.ForEach(str =>
                            {
                                sb.AppendLine(str);
                            });

            if (sb.Length > 0)
            {
                // Removes only the final character, which is the '\n' of Environment.NewLine. The
                // '\r' before it stays.
                sb.Length -= 1; // get rid of last EOL
            }

            return sb.ToString();
        }

        #endregion
    }
}
