using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Users;

namespace Caltavex
{
    /// <summary>
    /// Finds the cloud storage clients of the machine's users (Box, Dropbox, Google Drive,
    /// SkyDrive), keeps their executables and sync folders as one CloudStorageInfo in the service
    /// configuration (the item that TranslationSink translates into the protector policy) and
    /// asks the protector to publish again whenever a manager reports a change.
    /// </summary>
    public class CloudStorageManager
    {
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(CloudStorageManager));

        private readonly IConfiguration serviceConfig_;
        private readonly List<BaseCSManager> managers_;
        private readonly object lock_ = new object();

        public CloudStorageManager(IConfiguration serviceConfig)
        {
            serviceConfig_ = serviceConfig;
            managers_ = new List<BaseCSManager>
            {
                new Box3CSManager(),
                new Box4CSManager(),
                new DropboxCSManager(),
                new GoogleDriveCSManager(),
                new SkyDriveCSManager()
            };
        }

        public void StartMonitoring()
        {
            foreach (BaseCSManager manager in managers_)
            {
                manager.Changed += OnManagerChanged_;
            }
            Update_();
        }

        public void StopMonitoring()
        {
            lock (lock_)
            {
                foreach (BaseCSManager manager in managers_)
                {
                    manager.Changed -= OnManagerChanged_;
                    manager.Stop();
                }
            }
        }

        private void OnManagerChanged_(object sender, EventArgs e)
        {
            TRACER.Info("Cloud storage configuration changed ({0})", sender.GetType().Name);
            Update_();
            IUnmanagedPolicyUpdater updater = null;
            string updaterKey = typeof(IUnmanagedPolicyUpdater).Name;
            if (DIUtils.HasCompenent(updaterKey))
            {
                updater = DIUtils.GetComponent(updaterKey) as IUnmanagedPolicyUpdater;
            }
            if (updater != null)
            {
                updater.ForceUpdate();
            }
        }

        private void Update_()
        {
            lock (lock_)
            {
                var info = new CloudStorageInfo();
                List<UserProfile> profiles = UserUtils.GetUserProfiles();
                foreach (BaseCSManager manager in managers_)
                {
                    manager.Update(info, profiles);
                }

                serviceConfig_.AcquireModificationLock();
                try
                {
                    serviceConfig_[TranslationSink.ConfigItems.CloudStorageInfo] = info;
                }
                finally
                {
                    serviceConfig_.ReleaseModificationLock();
                }
                TRACER.Info("Cloud storage: {0} executables, {1} repositories", info.Executables.Count, info.Repositories.Count);
            }
        }
    }
}
