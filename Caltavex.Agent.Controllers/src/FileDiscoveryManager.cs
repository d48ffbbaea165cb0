/*
 * Runs a file-discovery scan. The constructor loads the crawl configuration and an incident XML
 * template, builds the crawler, hooks its per-file event and tracks the active user from the
 * service configuration. Scan starts the crawler. For each reported file the handler fills the
 * template with the escaped path, submits a lowest-priority inspection job with a fresh dispatcher
 * and the shared preprocessor, and waits until that job reaches a final status. A failure on one
 * file is logged and does not end the crawl.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

using Caltavex.Common.Agent;
using Caltavex.Common.DataInspector;
using Caltavex.Common.InspectionEngine;
using Caltavex.Common.InspectionEngine.InspectionJobs;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;


namespace Caltavex
{
    public class FileDiscoveryManager
    {
        private const string CONFIG_FILE_NAME = "DiscoveryConfig.xml";
        private const string INCIDENT_FILE_NAME = "DiscoveryIncident.xml";

        private Tracer tracer_;

        private DiscoveryConfiguration config_;
        private FileDiscoveryCrawler crawler_;

        private IDataInspector dataInspector_;
        private DiscoveryChannelPreProcessor preProcessor_;
        /// <summary>
        /// Used as a String.Format template, with the XML-escaped file path as argument {0}.
        /// </summary>
        private string discoveryXml_;

        private IConfiguration serviceConfig_;
        /// <summary>
        /// Stays null until the service configuration supplies ActiveUser or ActiveUserId, and is
        /// passed to every inspection job.
        /// </summary>
        private string activeUserName_;
        private string activeUserSID_;

        private IEventsDispatcher eventsDispatcher_;
        private IRawBytesRepository rawBytesRepository_;

        public FileDiscoveryManager(IDataInspector dataInspector, IConfiguration serviceConfig, 
            IEventsDispatcher eventsDispatcher, IRawBytesRepository rawBytesRepos, Tracer tracer)
        {
            tracer_ = tracer;

            dataInspector_ = dataInspector;
            eventsDispatcher_ = eventsDispatcher;
            rawBytesRepository_ = rawBytesRepos;
            preProcessor_ = new DiscoveryChannelPreProcessor();

            // The configuration must load before the crawler is built, since the crawler receives
            // config_.
            LoadDiscoveryConfig_();
            LoadDiscoveryXml_();

            crawler_ = new FileDiscoveryCrawler(config_, tracer);
            crawler_.FileHandlerEvent += crawlerFileHandler_;

            // Assigned before the handler is invoked below, because the handler reads it; the
            // immediate call picks up the current active user.
            serviceConfig_ = serviceConfig;
            serviceConfig_.OnConfigurationChange += config_OnConfigurationChange;
            config_OnConfigurationChange();
        }

        #region Public

        public void Scan()
        {
            crawler_.Start();
        }

        #endregion

        #region Event Handlers

        private void config_OnConfigurationChange()
        {
            // Update active user
            if (serviceConfig_.HasItem("ActiveUser"))
            {
                // A missing item leaves the previous value in place rather than clearing it.
                activeUserName_ = Convert.ToString(serviceConfig_["ActiveUser"]);
            }
            if (serviceConfig_.HasItem("ActiveUserId"))
            {
                activeUserSID_ = Convert.ToString(serviceConfig_["ActiveUserId"]);
            }
        }

        #endregion

        #region Private

        private void LoadDiscoveryConfig_()
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var doc = new XmlDocument();
            // A null resolver stops external entities and DTD references from being fetched while
            // parsing.
            doc.XmlResolver = null;

            // Check if xml file exists in Bin folder
            string cfgFile = Path.Combine(folder, CONFIG_FILE_NAME);
            if (File.Exists(cfgFile))
            {
                // Load from file
                tracer_.Info("Loading configuration from file");
                doc.Load(cfgFile);
            }
            else
            {
                // Load default from within assembly (use namespace name as resource folder)
                tracer_.Info("Couldn't find config file, loading default config");
                // With namespace Caltavex this yields
                // Caltavex.DiscoveryController.DiscoveryConfig.xml.
                string resourceFile = String.Format("{0}.{1}.{2}", 
                    GetType().Namespace, "DiscoveryController", CONFIG_FILE_NAME);
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceFile))
                {
                    var reader = new XmlTextReader(stream);
                    reader.XmlResolver = null;
                    doc.Load(reader);
                }
            }

            // Load parameters from xml
            config_ = DiscoveryConfiguration.FromXml(doc.DocumentElement);
        }

        private void LoadDiscoveryXml_()
        {
            // Use namespace name as resource folder
            string resourceFile = string.Format("{0}.{1}.{2}", GetType().Namespace, "DiscoveryController", INCIDENT_FILE_NAME);

            // Unlike the configuration, the template has no on-disk override and is always read
            // from the assembly resource.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceFile))
            using (var reader = new StreamReader(stream))
            {
                discoveryXml_ = reader.ReadToEnd();
            }
        }

        private void crawlerFileHandler_(object sender, string filePath)
        {
            try
            {
                tracer_.Info("crawlerFileHandler_:Inspecting (creating) file {0}", filePath);

                // SecurityElement.Escape turns <, >, &, quote and apostrophe into entities so the
                // path cannot break the XML; any literal braces in the template must be doubled
                // for String.Format.
                var message = string.Format(discoveryXml_, System.Security.SecurityElement.Escape(filePath));
                // A new dispatcher is built for every file, while the preprocessor is shared by
                // all jobs.
                var dispatcher = CreateInspectionEventDispatcher_();

                var job = new InspectionJob(activeUserName_, activeUserSID_, preProcessor_, 
                    dispatcher, null, null, new DummyMessageHandler(), "$$$discovery", tracer_)
                {
                    Priority = SchedulerPriority.Lowest,
                    YMData = message
                };
                dataInspector_.Inspect(job);

                // The handler returns only after the job's final status, so a status change that
                // never arrives stalls the crawl.
                WaitForCompletion_(job.Status);
            }
            catch (Exception e)
            {
                // Catching per file keeps one failing file from ending the crawl.
                tracer_.Warning(e, "Failed to inspect file {0}", filePath);
            }
        }

        private IInspectionEventDispatcher CreateInspectionEventDispatcher_()
        {
            return new DiscovererInspectionEventDispatcher(eventsDispatcher_, rawBytesRepository_, tracer_);
        }

        /// <summary>
        /// Blocks until the job is completed, failed, terminated or threw. A job that never reaches
        /// one of these states blocks the crawler thread.
        /// </summary>
        private void WaitForCompletion_(IInspectionStatus status)
        {
            // The status is re-read after each wait, so the loop exits on the first final state it
            // observes.
            while (status.Status != JobStatus.InspectionCompleted
                   && status.Status != JobStatus.InspectionFailed
                   && status.Status != JobStatus.InspectionTerminated
                   && status.Status != JobStatus.ExceptionOccured)
            {
                status.WaitForNewStatus();
            }
        }

        #endregion
    }
}
