/*
 * Runs the agent either as a Windows service or, with the -debug argument, as a console process,
 * and Main picks the mode. In service mode OnStart tells the service control manager the service
 * is start-pending, launches a background startup thread, then reports it running without waiting
 * for that thread. The startup thread sets up branding, tracing and localization, registers common
 * services, loads controllers, registers each with the state manager and enables online mode with
 * the collected security features. Stopping aborts the startup thread and stops each controller
 * and the common services, using the tracer_ that the startup thread creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceProcess;
using System.IO;
using Caltavex;
using static ClientConstants;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Resources;
using Caltavex.Utils.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Interop = Caltavex.Utils.WinOS.ServiceUtils.Interop;

namespace SDPAgent
{
    public partial class SDPAgent : ServiceBase
    {
        // This service name must match the one defined in the installer
        public const string MyServiceName = "SDPAgent";
        /// <summary>
        /// The only accepted command-line argument; Main compares it to args[0] with an exact,
        /// case-sensitive string match.
        /// </summary>
        public const string CmdLineDebug = "-debug";
        private const string AGENT_LOCALIZATION_FILE_NAME = "AgentLocalization.config";
        /// <summary>
        /// Custom command code that OnCustomCommand turns into a stop request instead of forwarding
        /// it as a ServerControlCommands value.
        /// </summary>
        private const int ServiceStopCommand = 239;

        #region Members

        /// <summary>
        /// Assigned by InitService_ on the startup thread, or by WriteErrorToNewTracer_ if
        /// reporting service status fails before that.
        /// </summary>
        private Tracer tracer_;

        /// <summary>
        /// Set only in debug mode, where RunDebug_ uses it to start and later stop the agent.
        /// </summary>
        static SDPAgent agentObj_;

        /// <summary>
        /// Runs StartService_; StopInspector aborts it whether it is still initializing or has
        /// already finished.
        /// </summary>
        private Thread mainThread_;

        /// <summary>
        /// Starts as an empty list so StopInspector has something to iterate even if loading never
        /// happened; RegisterComponents_ replaces it with the loaded controllers.
        /// </summary>
        private ICollection<Caltavex.IAgentController> controllers_;

        #endregion

        #region Ctor

        public SDPAgent() : base()
        {
            // With CanStop false the service control manager offers no plain Stop, so stopping
            // goes through custom command 239, which calls Stop().
            CanStop = false;
            ServiceName = MyServiceName;

            // Populated later after Controllers are loaded.
            controllers_ = new List<Caltavex.IAgentController>();

            // The container must exist before OnCustomCommand or RegisterComponents_ resolve
            // components from it; OnStop closes it.
            DIUtils.InitializeContainer();
        }

        #endregion

        #region Overrides
        protected override void OnStart(string[] args)
        {
            StartInspector();
        }

        protected override void OnCustomCommand(int command)
        {
            // Reference of custom commands numbers: http://msdn.microsoft.com/en-us/library/windows/desktop/ms685049(v=vs.85).aspx

            try
            {
                if (command == ServiceStopCommand)
                {
                    Stop();
                    return; // return from this function, there is no purpose in trying to handle this
                }

                // Every other code is resolved against the container on each call and cast
                // straight to ServerControlCommands before sending.
                ICustomCommandsControl customCommandsControl = DIUtils.GetComponent<ICustomCommandsControl>();
                customCommandsControl.SendCommand((ServerControlCommands)command);
            }
            catch (Exception exp)
            {
                tracer_.Error(exp, "Command processing of code {0} failed at InspectorService", command);
            }
        }

        protected override void OnStop()
        {
            // Agent work is stopped first, then the container is closed, and tracing is shut down
            // last so the earlier steps can still log.
            StopInspector();

            DIUtils.CloseContainer();

            TracerFactory.Shutdown();
        }

        #endregion

        #region Methods

        internal void StartInspectorThread()
        {
            try
            {
                mainThread_ = new Thread(new ThreadStart(StartService_));
                mainThread_.Name = "Service Init/Start";
                mainThread_.Start();
            }
            catch (Exception exp)
            {
                tracer_.Fatal(exp, "Failed to start inspector service");
            }
        }

        internal void StartInspector()
        {
            IntPtr serviceHandle = this.ServiceHandle;
            // Reports start-pending before any work so the service control manager waits while the
            // startup thread is launched.
            Interop.SERVICE_STATUS serviceStatus = ServiceUtils.GetInitializedServiceStatus(Interop.ServiceState.SERVICE_START_PENDING);
            if (!Interop.SetServiceStatus(serviceHandle, ref serviceStatus))
            {
                WriteErrorToNewTracer_(String.Format("Unable to change service state to {0}; GLE: {1}", Interop.ServiceState.SERVICE_START_PENDING, WinEnvUtils.GetLastError()));
                throw new SOperationAbortedException(Errors.Fail, "SetServiceStatus failed");
            }

            // The thread is only started, not joined, so RUNNING is reported while initialization
            // may still be in progress; errors there are only logged by StartService_.
            StartInspectorThread();

            // Tell SCM that the service is now running            
            serviceStatus.dwCurrentState = (int)Interop.ServiceState.SERVICE_RUNNING;
            if (!Interop.SetServiceStatus(serviceHandle, ref serviceStatus))
            {
                WriteErrorToNewTracer_(String.Format("Unable to change service state to {0}; GLE: {1}", Interop.ServiceState.SERVICE_RUNNING, WinEnvUtils.GetLastError()));
                throw new SOperationAbortedException(Errors.Fail, "SetServiceStatus failed");
            }
        }

        public void StopInspector()
        {
            tracer_.Info(">>> Exiting inspector service");

            try
            {
                // Aborting raises ThreadAbortException inside StartService_, which catches it and
                // logs an info message instead of a fatal one.
                mainThread_.Abort();
            }
            catch (Exception exp)
            {
                tracer_.Fatal(exp, "Failed to abort initialization thread");
            }

            tracer_.Info("<<< Exiting inspector service");

            // If loading had not finished, this is still the empty list from the constructor and
            // no controller is stopped.
            foreach (Caltavex.IAgentController controller in controllers_)
            {
                controller.Stop();
            }

            ServiceManager.StopCommonServices(tracer_);

            //We don't uninitialize the registered components here (unlike Server) as this is an external process
            //We just let CLR take care of the resources

            ExitCode = 0;
        }
        private void InitService_()
        {
            BrandingUtils.InitBranding();
            // The tracer is named after the class, the same name used by WriteErrorToNewTracer_
            // and RunDebug_.
            tracer_ = AgentUtils.CreateTracer(typeof(SDPAgent).Name);

            // Set SDPAgent localization file path
            LocalizationUtils.InitLocalizationFromConfigFile(AGENT_LOCALIZATION_FILE_NAME, tracer_);
        }

        /// <summary>
        /// Needed because StartInspector can fail before the startup thread has created tracer_,
        /// leaving nothing to log with.
        /// </summary>
        private void WriteErrorToNewTracer_(string error)
        {
            // If there was a failure while initializing the tracer, create a new Tracer
            if (tracer_ == null)
            {
                BrandingUtils.InitBranding();
                tracer_ = AgentUtils.CreateTracer(typeof(SDPAgent).Name);
            }

            tracer_.Error(error);
        }

        private void StartService_()
        {
            try
            {
                // Must come before registration, since RegisterComponents_ passes tracer_ to the
                // logon monitor, the common services and online mode.
                InitService_();

                RegisterComponents_();
            }
            catch (ThreadAbortException exp)
            {
                tracer_.Info(exp, "_StartService thread aborted");
            }
            catch (Exception exp)
            {
                tracer_.Fatal(exp, "Failed to initialize InspectorService");
                Console.Write(exp.ToString());
            }
        }

        private void RegisterComponents_()
        {
            ILogonMonitor logonMonitor = new LogonMonitor(tracer_);

            // Both the work mode and the configuration file path come from AgentConfig.xml in the
            // application's base directory.
            var application_path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            // Register common ones
            IConfiguration config = ServiceManager.RegisterCommonServices(
                logonMonitor,
                ControllerLoader.GetAgentWorkMode(application_path, "AgentConfig.xml"),
                Path.Combine(application_path, "AgentConfig.xml"),
                MyServiceName);

            // Replaces the empty list, making the loaded controllers visible to StopInspector.
            controllers_ = ControllerLoader.Load(application_path, config);

            var stateManager = DIUtils.GetComponent<IStateManager>();

            var securityFeatures = new List<string>();

            foreach (var controller in controllers_)
            {
                stateManager.Register(controller);

                // Keeps each feature once: controllers reporting features A, A and B give the list
                // A, B.
                if (!securityFeatures.Contains(controller.SecurityFeature))
                {
                    securityFeatures.Add(controller.SecurityFeature);
                }
            }

            // Protector is a special case, it has special features: SaveAgentDuringOfflineTemporaryAccess and EncryptEventsBeforeSendingToServer
            if (securityFeatures.Contains("$$$protector"))
            {
                // A list of x and $$$protector becomes x, $$$protector, $$$agentprotector,
                // $$$encryptor.
                securityFeatures.Add("$$$agentprotector");
                securityFeatures.Add("$$$encryptor");
            }

            ServiceManager.InitOnlineMode(
                config,
                tracer_,
                HandleDefinitionsDispatcherUrls_,
                securityFeatures.ToArray());
        }

        /// <summary>
        /// Adapter handed to InitOnlineMode as a callback; it forwards the policies and tracer to
        /// SettingsController and returns its result.
        /// </summary>
        static string HandleDefinitionsDispatcherUrls_(
            IList<Caltavex.Common.Policy.DlpPolicy> policies,
            Tracer tracer)
        {
            return SettingsController.HandleDefinitionsDispatcherUrls(
                policies,
                tracer);
        }

        /// <summary>
        /// Console mode: builds the agent, starts the startup thread, waits for Enter, then stops;
        /// each failure path waits for a line so the message stays readable and returns -1.
        /// </summary>
        static int RunDebug_(string[] args)
        {
            // Branding initialization is done in InitBranding()
            BrandingUtils.InitBranding();
            Tracer tracer = AgentUtils.CreateTracer(typeof(SDPAgent).Name);

            try
            {
                Console.Title = @"SDPAgent (D)";
                agentObj_ = new SDPAgent();
            }
            catch (Exception exp)
            {
                Console.WriteLine("SDPAgent initialization failed ({0})", exp.ToString());
                Console.ReadLine();
                return -1;
            }

            try
            {
                tracer.Info(">>> Starting inspector service.");
                // Calls the thread starter directly instead of StartInspector, which reports
                // status through the service handle.
                agentObj_.StartInspectorThread();
                tracer.Info("<<< Inspector service started.");
            }
            catch (Exception exp)
            {
                Console.WriteLine("SDPAgent Start() failed ({0})", exp.ToString());
                Console.ReadLine();
                return -1;
            }

            Console.WriteLine("\n*** SDPAgent running (hit Enter to terminate) ***");
            Console.ReadLine();

            Console.WriteLine("Terminating...");
            agentObj_.StopInspector();
            return 0;
        }

        #endregion

        #region Program entry point

        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == CmdLineDebug)
            {
                try
                {
                    return RunDebug_(args);
                }
                finally
                {
                    // The finally shuts tracing down whether RunDebug_ returns or throws.
                    TracerFactory.Shutdown();
                }
            }
            else if (args.Length > 0)
            {
                // We don't support custom args in the regular agent (run as a service), so if the user provided an
                // argument, it is most likely incorrect (perhaps tried to use the '-debug' option, but forgot the '-')
                Console.WriteLine("Input argument is invalid, please use the -debug option to start the service in console mode");
                // Waits for a key so the console message can be read before the process exits with
                // -1.
                Console.ReadKey();
                return -1;
            }
            else
            {
                // Run blocks until the service stops, after which Main returns 0.
                ServiceBase.Run(new SDPAgent());
                return 0;
            }
        }

        #endregion
    }
}
