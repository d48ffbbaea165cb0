/*
 * Runs as a helper process that hosts a KeyView-based parser factory and exposes it over IPC
 * remoting to a parser manager service. Main sets branding, localization and an
 * unhandled-exception hook, then builds an SDPExtractor. Its constructor must run in order:
 * resolve the parent process, get the remote manager and its helper, build the factory from one
 * parser config, then marshal the factory and hand it to the manager. In normal mode the process
 * then blocks until the parent exits, and in debug mode until Enter is pressed. The tracer is shut
 * down whenever Main returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using Caltavex;
using Caltavex.Utils;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Resources;
using Caltavex.Utils.Trace;

namespace SDPExtractor
{
  internal class SDPExtractor
  {
    #region CTOR

    /// <summary>
    /// Order matters: CreateParserFactory_ reads the remoteHelper_ that ConnectToService_ sets, and
    /// RegisterFactory_ needs both factory_ and remoteManager_. Errors registering the channel or
    /// reading the helper are only logged, so remoteHelper_ may still be null when the factory is
    /// built; RegisterFactory_ rethrows its failures out of the constructor.
    /// </summary>
    public SDPExtractor(Tracer tracer, int parentPorcessId)
    {
      tracer_ = tracer;
      tracer_.Info(">>> {0}()", GetType().Name);
      GetParentProcess_(parentPorcessId);
      ConnectToService_();
      CreateParserFactory_();
      RegisterFactory_();
    }

    /// <summary>
    /// When parentProcess_ is null (id 0 or lookup failed), the wait on an event that nothing
    /// signals blocks the calling thread indefinitely.
    /// </summary>
    public void WaitForParentProcessToExit()
    {
      if (parentProcess_ != null)
      {
        parentProcess_.WaitForExit();

        // Just in case .WaitForExit() doesn't work as expected (which happened once)
        while (!parentProcess_.HasExited)
          Thread.Sleep(500);
      }
      else
      {
        AutoResetEvent neverSignaledEvent = new AutoResetEvent(false);
        neverSignaledEvent.WaitOne();
      }

      tracer_.Info("Parent process exited.");
    }

    #endregion

    #region Private Methods

    private void CreateParserFactory_()
    {
      List<ParserConfig> config = new List<ParserConfig>();
      // Windows gets KeyViewFileParser and other platforms get KeyViewParser. Both configs point
      // at the same kv_lib directory and have empty context conditions, so the list always holds
      // exactly one entry.
      config.Add(EnvironmentUtils.IsWindows() ? CreateKVConfig_() : CreateKVAltConfig_());

      var helper = new RemoteDataParserHelper(remoteHelper_, tracer_);
      factory_ = new RemoteParserFactory(tracer_, config, helper);
    }

    private static ParserConfig CreateKVConfig_()
    {
      ParserConfig config = new ParserConfig();

      config.ContextConditions = new List<Dictionary<string, string>>();
      config.ParserAssembly = typeof(KeyViewFileParser).Assembly.FullName;
      config.ParserName = "KeyViewFileParser";
      config.ParserType = typeof(KeyViewFileParser).FullName;

      // Load native KeyView library required for the KeyView parser instance
      config.ParserInitInfo = new Dictionary<string, string>();
      // Resolved under the executable's base directory, so the native libraries must sit in a
      // kv_lib subfolder next to the program.
      config.ParserInitInfo.Add("KeyViewLibraryPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, KEYVIEW_LIBS_DIR_NAME));

      return config;
    }

    private static ParserConfig CreateKVAltConfig_()
    {
      ParserConfig config = new ParserConfig();

      config.ContextConditions = new List<Dictionary<string, string>>();
      config.ParserAssembly = typeof(KeyViewParser).Assembly.FullName;
      config.ParserName = "KeyViewParser";
      config.ParserType = typeof(KeyViewParser).FullName;

      // Load native KeyView library required for the KeyView parser instance
      config.ParserInitInfo = new Dictionary<string, string>();
      config.ParserInitInfo.Add("KeyViewLibraryPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, KEYVIEW_LIBS_DIR_NAME));

      return config;
    }

    private void GetParentProcess_(int parentProcessId)
    {
      // Id 0 is what Main passes in debug mode, or when the argument is missing or not an integer.
      // parentProcess_ then stays null.
      if (parentProcessId == 0)
      {
        tracer_.Error("Failed to find parent process id(SDPAgent)!");
        return;
      }

      try
      {
        parentProcess_ = Process.GetProcessById(parentProcessId);

        // The name check runs only on Windows and ignores case. A mismatch ends the process at
        // once with exit code 100.
        if (EnvironmentUtils.IsWindows() &&
            parentProcess_.ProcessName.ToLower() != PARENT_PROCESS_NAME.ToLower())
        {
          // Log it since in debug mode remoting tracer doesn't exist.
          tracer_.Fatal("The process was run by illegal process <{0}>! Exiting...", parentProcess_.ProcessName);
          Environment.Exit(100);
        }
      }
      catch (Exception ex)
      {
        // Also reached when GetProcessById finds no such process, for example a parent that
        // already exited. The null makes WaitForParentProcessToExit block indefinitely.
        tracer_.Error(ex, "Failed to find parent process (SDPAgent)!");
        parentProcess_ = null;
      }
    }

    private void ConnectToService_()
    {
      tracer_.Info("Connect to Remote Manager");
      // This call is outside any try, so a failure here propagates out of the constructor.
      remoteManager_ = (IRemoteParsersManager)RemotingUtils.GetMarshaledRemoteObject(typeof(IRemoteParsersManager), DataParsersRemotingConsts.IPCParserManagerServicePath);

      try
      {
        // The check avoids registering the same channel name twice in this process. The server
        // channel on the extractor port is set up before RegisterFactory_ marshals the factory.
        if (!RemotingUtils.IsChannelExist(CHANNEL_NAME))
        {
          RemotingUtils.RegisterIpcServerChannel(tracer_, DataParsersRemotingConsts.IPCRemotingExtractorPort, CHANNEL_NAME);
        }
      }
      catch (Exception ex)
      {
        tracer_.Error(ex, "Failed to register remoting channel");
      }

      try
      {
        // Reading Helper goes through the remote proxy. If it fails, remoteHelper_ stays null and
        // is still passed to RemoteDataParserHelper.
        remoteHelper_ = remoteManager_.Helper;
      }
      catch (Exception ex)
      {
        tracer_.Error(ex, "Failed to initialize remoting services and connect to server (DataParserHelper)");
      }
    }

    private void RegisterFactory_()
    {
      try
      {
        // Marshal publishes factory_ for remoting before the reference is handed to the manager.
        // An ImmortalitySponsor is registered only when the lifetime service returns a lease.
        RemotingServices.Marshal(factory_);
        ILease leaseMonitor = (ILease)factory_.InitializeLifetimeService();
        if (leaseMonitor != null)
        {
          leaseMonitor.Register(new ImmortalitySponsor(tracer_));
        }

        tracer_.Info("Register in Server");
        remoteManager_.RemoteFactory = factory_;
      }
      catch (Exception ex)
      {
        tracer_.Error(ex, "Failed to initialize remoting services and connect to server (Factory)");
        throw;
      }
    }

    #endregion

    #region Fields

    private readonly Tracer tracer_ = null;
    private RemoteParserFactory factory_ = null;
    private Process parentProcess_ = null;
    IRemoteParsersManager remoteManager_ = null;
    IDataParserHelper remoteHelper_ = null;

    #endregion

    #region Consts

    private const string CMD_LINE_DEBUG = "-debug";
    private const string CHANNEL_NAME = "SDPExtractorChannel";
    private const string PARENT_PROCESS_NAME = "SDPAgent";
    private const string KEYVIEW_LIBS_DIR_NAME = "kv_lib";


    #endregion

    #region Main

    public static void Main(string[] args)
    {
      try
      {
        // Sets "Caltavex.Utils.Resources" version.
        BrandingUtils.InitBranding();

        // Sets "Localization" resources globally but not to sub-domains.
        LocalizationUtils.ResourceAssembly = Assembly.GetExecutingAssembly();
        LocalizationUtils.CultureInfo = new CultureInfo("en-US");

        // The handler only logs the exception with its own tracer and flushes it. It does not stop
        // the runtime from ending the process.
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

        // Debug mode is chosen only when the first argument is exactly "-debug". The constructor
        // then gets parent id 0, which skips the parent-process check.
        if (args.Length > 0 && args[0] == CMD_LINE_DEBUG)
        {
          try
          {
            new SDPExtractor(GetTracer_(), 0);
          }
          catch (Exception ex)
          {
            Console.WriteLine("SDPExtractor initialization failed ({0})", ex.ToString());
            Console.ReadLine();

            // Must exit explicitly since remoting channel registration creates non-background threads.
            Environment.Exit(1);
          }
          Console.WriteLine("\n*** SDPExtractor running (hit Enter to terminate) ***");
          Console.ReadLine();

          Console.WriteLine("Terminating...");

          // Must exit explicitly since remoting channel registration creates non-background threads.
          Environment.Exit(0);
        }
        else
        {
          int parentProcessId = 0;
          try
          {
            // A non-numeric or out-of-range argument is swallowed and the id stays 0. For example,
            // "abc" gives 0.
            if (args.Length > 0)
              parentProcessId = Convert.ToInt32(args[0]);
          }
          catch { }

          SDPExtractor extractor = new SDPExtractor(GetTracer_(), parentProcessId);
          extractor.WaitForParentProcessToExit();
        }
      }
      finally
      {
        // This prevents the tracer file from being locked.
        TracerFactory.Shutdown();
      }
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Tracer tracer = GetTracer_();
      tracer.Warning((Exception)e.ExceptionObject, "Unhandled exception caught, restarting SDPExtractor");
      tracer.Flush();
    }

    /// <summary>
    /// Main and the exception handler each call this separately, so the handler does not depend on
    /// the tracer passed to the constructor.
    /// </summary>
    private static Tracer GetTracer_()
    {
      // We can't rely on remoting to push the master tracer at initialization.
      return Caltavex.AgentUtils.CreateTracer(typeof(SDPExtractor).Name);
    }

    #endregion
  }
}
