/*
 * Picks and builds the event transmitter the service uses to send events, based on two boolean
 * logging settings. GetEventTransmitter reads both flags and hands off to one of two private
 * builders: one wires a DataTunnel client (local spool folders plus an HTTP provider) into a
 * DataTunnelTransmitter, the other builds a FileSystemEventTransmitter for a shared folder.
 * Missing string settings read as empty. The DataTunnel client is given a callback that posts a
 * certificate-store tampering event through the dispatcher resolved from DI at the time it fires.
 */
using Caltavex.Common.Events;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DataTunnel;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using System;
using System.IO;

namespace Caltavex
{
    public class EventTransmitterFactory
    {
        public static class DataTunnelConsts
        {
            public const string EventsTempFolderName = @"dt\ev_temp";
            public const string EventsLargeFilesFolderName = @"dt\ev_large";

            public const string PoliciesTempFolderName = @"dt\pl_temp";
            public const string PoliciesLargeFilesFolderName = @"dt\pl_large";

            /// <summary>
            /// 120 * 1000 = 120000 ms, passed to the HttpProvider built for the events client.
            /// </summary>
            public const int RequestTimeoutMilliseconds = 120 * 1000;  // 120 seconds.
        }

        public static IEventTransmitter GetEventTransmitter(IConfiguration serviceConfig, Tracer tracer)
        {
            // Each setting is unboxed straight to bool, so a missing key or a value that is not a
            // boxed bool makes this throw before any transmitter is chosen.
            bool submitEventsToWebService = (bool)serviceConfig[SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString()];
            bool submitEventsToSharedFolder = (bool)serviceConfig[SettingsPolicyProperties.Logging.SubmitEventsToSharedFolder.ToString()];
            tracer.Info("submitEventsToWebService is {0} submitEventsToSharedFolder is {1}",
                submitEventsToWebService.ToString(), submitEventsToSharedFolder.ToString());


            // The web service wins when both flags are true; the shared folder is used only when
            // the web service flag is false.
            if (submitEventsToWebService.Equals(true))
            {
                return CreateDataTunnelTransmitter_(serviceConfig, tracer);
            }
            else if (submitEventsToSharedFolder.Equals(true))
            {
                return CreateFileSystemTransmitter_(serviceConfig, tracer);
            }
            // Reached only when both flags are false.
            throw new SOperationAbortedException(Errors.InvalidParameter, "Submit events configuration is invalid, must be 'WebService' or 'SharedFolder'");
        }

        private static IEventTransmitter CreateDataTunnelTransmitter_(IConfiguration serviceConfig, Tracer tracer)
        {
            tracer.Info("Generate DataTunnel Transmitter");
            DataTunnelClientManager dtClientManager = CreateEventsDataTunnelClientManager_(serviceConfig, tracer);
            // Init runs before the manager is given to the transmitter, so the transmitter
            // receives an initialised client.
            dtClientManager.Init();
            return new DataTunnelTransmitter(dtClientManager, serviceConfig, "[$$$DemoToken$$$]", tracer.Clone("DataTunnelTransmitter"));
        }

        private static DataTunnelClientManager CreateEventsDataTunnelClientManager_(IConfiguration serviceConfig, Tracer tracer)
        {
            // Spool folders sit under the application base directory, e.g. the temp folder is
            // ApplicationBase combined with dt\ev_temp.
            string serviceDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            var eventsTempFolder = new RawBytesFSRepository(Path.Combine(serviceDir, DataTunnelConsts.EventsTempFolderName));
            var eventsLargeFilesFolder = new RawBytesFSRepository(Path.Combine(serviceDir, DataTunnelConsts.EventsLargeFilesFolderName));
            var provider = new HttpProvider(DataTunnelConsts.RequestTimeoutMilliseconds);
            var dtClientManager = new DataTunnelClientManager(eventsTempFolder,
                                                              eventsLargeFilesFolder,
                                                              provider,
                                                              serviceConfig,
                                                              tracer.Clone("EventsDataTunnelClient"))
                                      {
                                          CertificateStoreTamperedCallback = CertificateStoreTampered_
                                      };
            return dtClientManager;
        }

        private static IEventTransmitter CreateFileSystemTransmitter_(IConfiguration serviceConfig, Tracer tracer)
        {
            tracer.Info("Generate File System Transmitter");
            string sharedFolderPath = GetStringFromConfig_(serviceConfig, SettingsPolicyProperties.Logging.SharedFolderPath.ToString());
            string sharedFolderDomainName = GetStringFromConfig_(serviceConfig, SettingsPolicyProperties.Logging.SharedFolderUserDomain.ToString());
            string sharedFolderUser = GetStringFromConfig_(serviceConfig, SettingsPolicyProperties.Logging.SharedFolderUserName.ToString());
            string sharedFolderPass = GetStringFromConfig_(serviceConfig, SettingsPolicyProperties.Logging.SharedFolderUserPw.ToString());

            // Credentials are used only when both domain and password are non-empty; otherwise the
            // user name is ignored too. A missing path gives an empty string, and Path.Combine
            // then yields just "Shadows".
            if (sharedFolderDomainName.Equals(string.Empty) || sharedFolderPass.Equals(string.Empty))
            {
                return new FileSystemEventTransmitter(sharedFolderPath, Path.Combine(sharedFolderPath, "Shadows"));
            }
            else
            {
                return new FileSystemEventTransmitter(sharedFolderPath, Path.Combine(sharedFolderPath, "Shadows"), sharedFolderDomainName, sharedFolderUser, sharedFolderPass);
            }
        }

        private static string GetStringFromConfig_(IConfiguration config, string itemName)
        {
            // Absent keys give string.Empty rather than null, which the empty checks in
            // CreateFileSystemTransmitter_ rely on.
            if(config.HasItem(itemName))
            {
                return Convert.ToString(config[itemName]);
            }
            return string.Empty;
        }

        /// <summary>
        /// The flag arrives as the added argument and is stored as "True" or "False" via
        /// bool.ToString.
        /// </summary>
        private static void CertificateStoreTampered_(bool added)
        {
            var eventToPost = new Event(Event.Ids.CertificateStoreTampering,
                                     Event.Scopes.Service);

            eventToPost[Event.Attributes.CertificateStoreTamperingCertificateAdded] = added.ToString();

            // Resolved on each call, so the dispatcher must be registered with DI by the time the
            // client reports tampering.
            IEventsDispatcher eventsDispatcher = DIUtils.GetComponent<IEventsDispatcher>();

            eventsDispatcher.Dispatch(eventToPost);
        }

    }
}
