/*
 * Keeps one application's email plugin installed and watched for tampering, while subclasses
 * supply the install, uninstall and monitor-building steps. StartMonitoring checks the injected
 * permission delegate and installs the plugin if the application exists but the registry has no
 * entry for it. It then builds and starts the OS monitors and subscribes to the resolver, so that
 * a later first run of a supported application installs the plugin and rebuilds monitors on a new
 * thread. A monitor signal raises PluginTampered unless another was raised within five seconds.
 * Suppressed monitors are queued, and a one-shot timer restarts them thirty minutes later. lock_
 * guards install state, the monitor lists and the event timestamp, and subclasses take it too.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using Caltavex.Common.Agent.Plugins;
using Caltavex.Utils;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Users;
using Caltavex.Utils.WinOS;

namespace Caltavex
{
    public abstract class BasePluginHandler
    {
        public delegate void PluginTamperedEventHandler(BasePluginHandler sender);

        /// <summary>
        /// A signal arriving sooner than this after lastEventDateTime_ is queued instead of raised.
        /// </summary>
        private static readonly TimeSpan MINIMUM_TIME_BETWEEN_EVENTS = new TimeSpan(0, 0, 5);
        /// <summary>
        /// Delay before suppressed monitors are started again. The timer is armed once per batch,
        /// when the first suppressed monitor is queued.
        /// </summary>
        private static readonly TimeSpan MONITOR_REFRESH_TIMEOUT = new TimeSpan(0, 30, 0);

        /// <summary>
        /// Set at the end of StartMonitoring even when the application is absent, so a second call
        /// returns early. StopMonitoring clears it.
        /// </summary>
        protected bool running_;
        protected Tracer tracer_;
        protected IApplicationResolver resolver_;
        /// <summary>
        /// Consulted on every StartMonitoring. A false result leaves the handler unsubscribed and
        /// not running.
        /// </summary>
        protected PluginInstallManager.CanInstallDelegate canInstallMethod_;
        /// <summary>
        /// Becomes true once InitX86Location_ sees a 32-bit product on a 64-bit OS.
        /// </summary>
        protected bool isX86Location_;
        /// <summary>
        /// Created with no due time, so it stays idle until MonitorSignalled_ arms it. It then
        /// calls MonitorRefreshTimeoutHandler_ on a thread-pool thread.
        /// </summary>
        private readonly System.Threading.Timer monitorRefreshTimer_;

        protected readonly object lock_ = new object();
        /// <summary>
        /// MinValue lets the very first signal pass the five-second check.
        /// </summary>
        protected DateTime lastEventDateTime_ = DateTime.MinValue;
        /// <summary>
        /// Filled by the subclass's CreateMonitors_, and walked by StartAllMonitors_ and
        /// StopAllMonitors_.
        /// </summary>
        protected List<BaseOSMonitor> monitors_ = new List<BaseOSMonitor>();
        /// <summary>
        /// Monitors whose signal was suppressed and that are waiting for the timer. It is cleared
        /// whenever all monitors are started or stopped, so a rebuild drops the pending batch.
        /// </summary>
        private List<BaseOSMonitor> monitorsToRefresh_ = new List<BaseOSMonitor>();

        public event PluginTamperedEventHandler PluginTampered;

        public abstract string Application { get; }

        /// <summary>
        /// Product names probed in order by IsApplicationInstalled. First-run matching uses them as
        /// case-insensitive prefixes.
        /// </summary>
        protected abstract string[] ApplicationMsiName_ { get; }

        /// <summary>
        /// Returns the config string to persist. It is stored only when the result is Installed.
        /// </summary>
        protected abstract InstallResults Install_(out string config);

        protected abstract void Uninstall_();

        protected abstract void CreateMonitors_();

        /// <summary>
        /// Receives the resolver's product before Install runs on a first execution.
        /// </summary>
        protected abstract void UpdateApplicationProperties_(Product properties);

        protected BasePluginHandler(Tracer tracer, IApplicationResolver resolver, PluginInstallManager.CanInstallDelegate canInstallMethod)
        {
            tracer_ = tracer;
            resolver_ = resolver;
            canInstallMethod_ = canInstallMethod;
            isX86Location_ = false;
            monitorRefreshTimer_ = new System.Threading.Timer(MonitorRefreshTimeoutHandler_);
        }

        /// <summary>
        /// Runs the subclass install under lock_ and records its config under the Application value
        /// of the plugin-manager registry key. Exceptions from Install_ reach the caller.
        /// </summary>
        public InstallResults Install()
        {
            lock (lock_)
            {
                tracer_.Info("Installing plugin for application {0}", Application);
                string config;
                InstallResults result = Install_(out config);
                if (result == InstallResults.Installed)
                {
                    SavePluginInstallConfig_(config);
                }
                return result;
            }
        }

        /// <summary>
        /// Removes the plugin, then deletes the registry value by saving a null config. A failure
        /// is only traced, so callers see no error.
        /// </summary>
        public void Uninstall()
        {
            lock (lock_)
            {
                try
                {
                    tracer_.Info("Uninstalling plugin for application {0}", Application);
                    Uninstall_();
                    SavePluginInstallConfig_(null);
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex, "Failed uninstall of plugin for application {0}", Application);
                }
            }
        }

        /// <summary>
        /// Returns true on the first name the resolver knows, and that product also sets
        /// isX86Location_. For example, with names {A, B}, a hit on A ends the search without
        /// asking about B.
        /// </summary>
        public bool IsApplicationInstalled()
        {
            foreach (string msiName in ApplicationMsiName_)
            {
                Product product = resolver_.GetProduct(msiName, null, null);
                if (product != null)
                {
                    InitX86Location_(product);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads only the registry value written by SavePluginInstallConfig_, not files on disk. A
        /// missing key, a missing value or a read error all give false.
        /// </summary>
        public bool IsPluginInstalled()
        {
            try
            {
                string keyPath = AgentUtils.GetPluginManagerRegKey();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    return key.GetValue(Application, null) != null;
                }
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed to get install state of {0}", GetType().Name);
                return false;
            }
        }

        public virtual void StartMonitoring()
        {
            try
            {
                if (running_)
                {
                    return;
                }
                if (!canInstallMethod_(this))
                {
                    return;
                }

                // The plugin is installed only when its registry entry is missing, but monitors
                // are rebuilt and started on every start.
                if (IsApplicationInstalled())
                {
                    lock (lock_)
                    {
                        if (!IsPluginInstalled())
                        {
                            Install();
                        }
                        CreateMonitors_();
                        StartAllMonitors_();
                    }
                }
                else
                {
                    tracer_.Info("Application {0} is not installed - skipping tamper monitoring", Application);
                }

                // Subscribed even when the application is absent, so a later first run of it can
                // install the plugin.
                resolver_.FirstExecutionOfApplication += OnResolverFirstApplicationExecution_;
                running_ = true;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Error starting plugin monitor {0}, continuing", Application);
            }
        }

        /// <summary>
        /// Unsubscribes, clears running_ and stops the monitors under lock_. The entries stay in
        /// monitors_.
        /// </summary>
        public virtual void StopMonitoring()
        {
            try
            {
                if (!running_)
                {
                    return;
                }
                lock (lock_)
                {
                    tracer_.Info("Stop monitoring for {0}", GetType().Name);
                    resolver_.FirstExecutionOfApplication -= OnResolverFirstApplicationExecution_;
                    running_ = false;
                    StopAllMonitors_();
                }
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Error stopping plugin monitor {0}, continuing", Application);
            }
        }

        /// <summary>
        /// Stops, rebuilds and restarts every monitor under lock_. Errors are traced and not
        /// thrown.
        /// </summary>
        public void RefreshMonitoring()
        {
            lock (lock_)
            {
                try
                {
                    tracer_.Info("Refresh monitoring for {0}", GetType().Name);
                    StopAllMonitors_();
                    CreateMonitors_();
                    StartAllMonitors_();
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex, "Error while refreshing plugin tamper monitoring");
                }
            }
        }

        /// <summary>
        /// Does nothing by default. Subclasses override it to react when a user profile becomes
        /// ready.
        /// </summary>
        public virtual void SetCurrentUserProfile(UserProfile userProfile)
        {
        }

        protected void InitX86Location_(Product properties)
        {
            if (WinEnvUtils.Is64BitOperatingSystem() && !properties.Is64Bit)
            {
                isX86Location_ = true;
                tracer_.Info("OS is 64 bit; App is 32 bit");
            }
        }

        private void StartAllMonitors_()
        {
            tracer_.Info("Start all monitors for {0}", GetType().Name);
            // The pending batch is cleared because every monitor is about to start anyway.
            monitorsToRefresh_.Clear();
            foreach (BaseOSMonitor monitor in monitors_)
            {
                StartMonitor_(monitor);
            }
        }

        /// <summary>
        /// Tags the monitor with Application, which ShouldSignal_ receives through sender.Tag. A
        /// failure is caught for this monitor alone, so the others still start.
        /// </summary>
        protected void StartMonitor_(BaseOSMonitor monitor)
        {
            try
            {
                monitor.Signalled += MonitorSignalled_;
                monitor.Tag = Application;
                monitor.Start();
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Error starting monitor of {0}", GetType().Name);
            }
        }

        private void StopAllMonitors_()
        {
            tracer_.Info("Stop all monitors for {0}", GetType().Name);
            monitorsToRefresh_.Clear();
            // Each Stop is wrapped on its own, so one failing monitor does not leave the rest
            // running.
            foreach (BaseOSMonitor monitor in monitors_)
            {
                try
                {
                    monitor.Stop();
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex, "Error while stopping plugin tampering monitor");
                }
            }
        }

        /// <summary>
        /// Handles the resolver's first-execution event. For a supported product it updates
        /// properties and installs under lock_, then rebuilds monitors on a new thread, so the
        /// event call does not wait for the rebuild.
        /// </summary>
        private void OnResolverFirstApplicationExecution_(Product properties)
        {
            tracer_.Info("{0} FirstApplicationExecution: {1}", GetType().Name, properties.Name);
            bool supported = false;
            foreach (string msiName in ApplicationMsiName_)
            {
                // Prefix match ignoring case, so with listed name N, a product named N followed by
                // any suffix counts as supported.
                supported = supported || properties.Name.StartsWith(msiName, StringComparison.InvariantCultureIgnoreCase);
            }
            if (!supported)
            {
                tracer_.Info("Application is unsupported by {0}", GetType().Name);
                return;
            }

            tracer_.Info("Supported application '{0}' has been installed to '{1}'", properties.Name, properties.InstallLocation);
            lock (lock_)
            {
                try
                {
                    tracer_.Info("Application '{0}' has been installed to '{1}', installing plugin", properties.Name, properties.InstallLocation);
                    UpdateApplicationProperties_(properties);
                    Install();
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex, "Error while installing application plugin");
                    // A failed install skips the monitor rebuild.
                    return;
                }
            }

            Thread refreshThread = new Thread(RefreshMonitoring);
            refreshThread.Start();
        }

        /// <summary>
        /// PluginTampered is raised while holding lock_. Because the lock is reentrant, subscribers
        /// on this thread can call Install or RefreshMonitoring, which take it again.
        /// </summary>
        private void MonitorSignalled_(BaseOSMonitor sender, EventArgs e)
        {
            lock (lock_)
            {
                if (!ShouldSignal_(sender.Tag))
                {
                    monitorsToRefresh_.Add(sender);
                    if (monitorsToRefresh_.Count == 1)
                    {
                        // Due time of 1,800,000 ms with period -1 gives a single firing. The batch
                        // therefore restarts thirty minutes after its first suppressed signal, not
                        // its last.
                        monitorRefreshTimer_.Change((int)MONITOR_REFRESH_TIMEOUT.TotalMilliseconds, -1);
                    }
                    return;
                }

                // Stamped before raising, so other monitors signalling within five seconds are
                // queued.
                lastEventDateTime_ = DateTime.Now;
                if (PluginTampered != null)
                {
                    PluginTampered(this);
                }
            }
        }

        private bool ShouldSignal_(string appName)
        {
            // Example: with the last event at time t, a signal at t+3 s is suppressed, and one at
            // t+5 s passes.
            if (DateTime.Now.Subtract(lastEventDateTime_) < MINIMUM_TIME_BETWEEN_EVENTS)
            {
                tracer_.Info("Ignoring tampering signal for {0} because another event was recently sent", appName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each queued monitor that is still in monitors_ is started on its own thread, so a slow
        /// Start does not hold lock_. Monitors replaced by a rebuild are skipped.
        /// </summary>
        private void MonitorRefreshTimeoutHandler_(object state)
        {
            lock (lock_)
            {
                tracer_.Info("Restarting ignored plugin tampering monitors...");
                foreach (BaseOSMonitor monitor in monitorsToRefresh_)
                {
                    if (monitors_.Contains(monitor))
                    {
                        Thread restartThread = new Thread(monitorObj =>
                        {
                            try
                            {
                                ((BaseOSMonitor)monitorObj).Start();
                            }
                            catch (Exception ex)
                            {
                                tracer_.Error(ex, "Error while refreshing plugin tampering monitor");
                            }
                        });
                        restartThread.Start(monitor);
                    }
                }
                // Emptied so that the next suppressed signal arms the timer again.
                monitorsToRefresh_.Clear();
            }
        }

        /// <summary>
        /// A null or empty config deletes the value and ignores its absence; otherwise the config
        /// is written as a string. CreateSubKey creates the key path if needed, and errors are
        /// traced, not thrown.
        /// </summary>
        private void SavePluginInstallConfig_(string config)
        {
            string keyPath = AgentUtils.GetPluginManagerRegKey();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    if (key == null)
                    {
                        throw new NullReferenceException("Failed to create/open registry key");
                    }
                    if (string.IsNullOrEmpty(config))
                    {
                        key.DeleteValue(Application, false);
                    }
                    else
                    {
                        key.SetValue(Application, config, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed to update install config of {0} to {1}", Application, keyPath);
            }
        }
    }
}
