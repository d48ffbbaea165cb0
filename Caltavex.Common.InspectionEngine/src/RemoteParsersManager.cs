/*
 * Runs text extraction in a separate SDPExtractor.exe process and exchanges objects with it over
 * IPC remoting. Init stores the tracer and helper, and must run first because the lazy setup in
 * LateInit_ uses them. On the first use of RemoteFactory or TestRemotingException, LateInit_
 * registers the IPC channel, publishes this object and the helper, then starts the extractor. The
 * extractor calls back through the RemoteFactory setter, which signals the event the launcher is
 * waiting on. TestRemotingException lets callers decide whether to retry after a remoting failure,
 * restarting the extractor when needed. The finalizer kills the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security;
using System.Threading;
using Caltavex.Utils;
using Caltavex.Utils.Remoting;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	public class RemoteParsersManager : MarshalByRefObject, IRemoteParsersManager
	{
		public void Init(Tracer tracer, IDataParserHelper helper)
		{
			// Once LateInit_ has marked the instance initialized, later Init calls leave the
			// tracer and helper unchanged.
			lock (syncObj_)
			{
				if (initialized_) return;

				tracer_ = tracer;
				helper_ = helper;	
			}
		}

		~RemoteParsersManager()
		{
			this.Dispose_();
		}

		public void SuccessfulRemoteCall()
		{
		}


		public bool TestRemotingException(Exception ex, bool recreateExtractor)
		{
			LateInit_();
			// These three exception types are treated as connection failures. Returning true tells
			// the caller the call may be retried, and the extractor is recreated first if the
			// caller asks for it or the process is missing or has exited.
			if (ex is TargetInvocationException || ex is RemotingException || ex is SecurityException)   // Couldn't connect to the server, issue the relevant exception.
			{
				tracer_.Warning(ex, "Test remoting:Failed to connect to the server!");

				if (recreateExtractor || extractor_ == null || extractor_.HasExited)
				{
					tracer_.Warning("TestRemotingException: creating new extractor process");
					this.CreateExtractorProcess_();
				}
				else
				{
					tracer_.Warning("TestRemotingException: NO NEED TO CREATE A NEW extractor process. still returning true");
				}

				return true;
			}
			
			tracer_.Warning("TestRemotingException: returning false because previous exception class is unknown.ex={0}" ,ex.ToString());
			
			// False means the exception is not a recognised connection failure, so it should not
			// be retried here.
			return false;
		}

		
		/// <summary>
		/// Called by extractor when created
		/// </summary>
		public IParserFactory RemoteFactory
		{
			get
			{
				// The first read triggers registration and extractor startup. If every start
				// attempt failed, factory_ is still null and null is returned.
				LateInit_();
				return factory_;
			}

			set 
			{ 
				// The setter runs during the extractor's remoting call. Setting the event releases
				// WaitForRemoteFactory_ in CreateExtractorProcess_.
				factory_ = value;
				tracer_.Info("New factory object was set by the Extractor process");
				remoteFactoryRegisterEvent_.Set();
			}
		}
		
		/// <summary>
		/// Used by extractor (called by extractor via remoting)
		/// </summary>
		public IDataParserHelper Helper
		{
			get { return helper_; }
		}
		
		
		#region Helpers
		private void LateInit_()
		{
			// This is a double-checked lock. initialized_ becomes true once registration and
			// CreateExtractorProcess_ return without throwing, even if no extractor came up. If
			// registration throws, it stays false and the next call retries everything.
			if (initialized_) return;
			
			lock (syncObj_)
			{
				if (initialized_) return;

				try
				{
					RemotingUtils.RegisterIpcServerChannel(tracer_, DataParsersRemotingConsts.IPCRemotingExtractorIntrfacePort,
					                                       "SDPAgentExctractorChannel");
					RemotingUtils.RegisterImmortalRemotingInstance(tracer_, this, "ParserManager");
					tracer_.Info("RemoteParsersManager was registered");

					// The helper must derive from MarshalByRefObject. Otherwise the cast throws,
					// and the exception is logged by the catch below.
					RemotingUtils.RegisterImmortalRemotingInstance(tracer_, (MarshalByRefObject)helper_);
					tracer_.Info("DataParserHelper was registered");

					CreateExtractorProcess_();
					initialized_ = true;
				}
				catch (Exception ex)
				{
					tracer_.Error(ex, "Failed to register RemoteParsersManager!");
				}
			}
		}

		private void CreateExtractorProcess_()
		{
			// Any earlier extractor is killed and disposed before a new one starts. A failure here
			// is only logged, and startup continues.
			if (extractor_ != null)
			{
				tracer_.Info("CreateExtractorProcess_: CreateExtractorProcess.  there was extractor, and removing resources");
				try
				{
					if (!extractor_.HasExited)
					{
						extractor_.Kill();
					}
					extractor_.Dispose();
					extractor_ = null;
				}
				catch (Exception ex)
				{
					tracer_.Error(ex, "Exception in attempt to kill extractor process");
				}
			}
			var startInfo = new ProcessStartInfo();

			tracer_.Info("CreateExtractorProcess_: CreateExtractorProcess. from scratch");
			
			startInfo.CreateNoWindow = true;
			if (Environment.GetCommandLineArgs().Length > 1)
			{
				startInfo.Arguments = Environment.GetCommandLineArgs()[1];
			}
			startInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDPExtractor.exe");
			// The extractor receives the current process id as its argument.
			startInfo.Arguments = Process.GetCurrentProcess().Id.ToString();

			ExecUtils.AdjustStartInfoForAssembly(startInfo);
			// Clearing the factory and resetting the event before launching keeps a stale signal
			// or factory from a previous extractor from counting as success for the new one.
			factory_ = null;
			remoteFactoryRegisterEvent_.Reset();

			// There are up to three launch attempts, each waiting up to about 45 seconds. In the
			// worst case that is roughly 135 seconds before giving up with factory_ still null.
			for (int i = 0; i < EXTRACTOR_INIT_TRIES; i++)
			{
				try
				{
					extractor_ = new Process();
					extractor_.StartInfo = startInfo;
					extractor_.EnableRaisingEvents = true;
					// The Exited handler only logs the exit code. Restarting is left to
					// TestRemotingException.
					extractor_.Exited += ExtractorExited_;
					extractor_.Start();

					if (WaitForRemoteFactory_())
					{
						tracer_.Info("CreateExtractorProcess_: CreateExtractorProcess:  extractor and remotefactory created SUCCESSFULLY");
						break;
					}
					tracer_.Warning("CreateExtractorProcess_: CreateExtractorProcess:  FAILED TO CREATE  REMOTE FACTORY");
					if (!extractor_.HasExited)
					{
						tracer_.Info("CreateExtractorProcess_: CreateExtractorProcess.  extractor was created badly, and removing resources");
						extractor_.Kill();	
					}

					extractor_.Dispose();
					extractor_ = null;
				}
				catch (Win32Exception ex)
				{
					tracer_.Error(ex, "Win32Exception caught at Extractor process creation!");
				}
				catch (InvalidOperationException ex)
				{
					tracer_.Error(ex, "Error at Extractor process creation!");
				}
			}
		}

		private void Dispose_()
		{
			try
			{
				if (extractor_ != null)
				{
					extractor_.Kill();
					extractor_.Dispose();
				}
			}
			catch (Exception ex)
			{
				tracer_.Error(ex, "Failed to dispose the extractor process");
			}
		}
		
		private void ExtractorExited_(object sender, EventArgs e)
		{
			try
			{
				// Reading ExitCode can throw, so the catch logs a generic message instead.
				tracer_.Warning("Extractor process has exited. Exit Code {0}!", ((Process)sender).ExitCode);
			}
			catch 
			{
				tracer_.Warning("Extractor process has exited with an unknown exit code!");
			}
		}

		private bool WaitForRemoteFactory_()
		{
			DateTime start = DateTime.Now;
			do
			{
				// The process is checked before each wait, so an extractor that crashes on startup
				// fails fast instead of using the full timeout.
				if (extractor_.HasExited)
				{
					tracer_.Error("Failed to start SDPExtractor - the process exited prematurely.");
					return false;
				}

				// The AutoResetEvent clears itself after a successful wait, so one Set satisfies
				// exactly one wait.
				if (remoteFactoryRegisterEvent_.WaitOne(EXTRACTOR_INIT_WAIT_STEP, false))
				{
					tracer_.Info("Extractor Process was registered successfully!");
					return true;
				}

				DateTime now = DateTime.Now;
				TimeSpan elapsed = now.Subtract(start);
				// The timeout is checked only after each 5000 ms step. The total wait is therefore
				// about nine steps of 5 seconds, reaching 45000 ms.
				if (elapsed.TotalMilliseconds >= EXTRACTOR_INIT_TIMEOUT)
				{
					tracer_.Error("Failed to wait for SDPExtractor initialization - timeout is expired.");
					return false;
				}
			}
			while (true);
		}
		#endregion

		#region Members
		/// <summary>
		/// All three timing values are in milliseconds.
		/// </summary>
		const int EXTRACTOR_INIT_TIMEOUT = 45000;
		const int EXTRACTOR_INIT_WAIT_STEP = 5000;
		const int EXTRACTOR_INIT_TRIES = 3;

		readonly object syncObj_ = new object();
		readonly AutoResetEvent remoteFactoryRegisterEvent_ = new AutoResetEvent(false);

		Process extractor_ = null;
		IParserFactory factory_ = null;
		IDataParserHelper helper_ = null;
		Tracer tracer_ = null;
		bool initialized_ = false;
		#endregion
	}
}
