using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

using Microsoft.Win32;

namespace Caltavex.SimonMessageProtocol
{
    /// <summary>
    /// Runs the protection engine (SimonPro.exe, beside the agent) and talks to it. The engine reads
    /// the policies the protector controller publishes under the machine's policies key, which it
    /// gets as its argument. Each request is one line to the engine's standard input,
    /// &lt;SimonRequest name="ReadPolicy" .../&gt;, and each answer one line from its standard output,
    /// &lt;SimonResponse error="0" result=".."&gt;&lt;item key=".." value=".."/&gt;...&lt;/SimonResponse&gt;, where
    /// error is a SimonErrors number. A failure to start or to talk to the engine raises
    /// SimonRunError; an exit that StopSimon did not ask for raises SimonExitedUnexpectedly.
    /// </summary>
    public class SimonController : IPortAndDeviceController
    {
        /// <summary>The items of the engine's information (GetInfo).</summary>
        public static class SimonInfoConfigKeys
        {
            /// <summary>A ProtectionStatus.</summary>
            public const string ProtectionStatus = "ProtectionStatus";
            /// <summary>The milliseconds of suspension left, a long (the engine answers seconds).</summary>
            public const string SuspensionLeft = "SuspensionLeft";
            /// <summary>A ClientConstants.HardDiskEncryptionStatus number, as text.</summary>
            public const string HDEncryptionStatus = "HDEncryptionStatus";
            /// <summary>The percentage of the disk the encryption crawler has done.</summary>
            public const string CrawlerProgress = "CrawlerProgress";
            /// <summary>"1" when the logged-on user is a technician, who is not encrypted.</summary>
            public const string IsTechnicianUser = "IsTechnicianUser";
        }

        /// <summary>The names of the requests the engine answers.</summary>
        public static class Requests
        {
            public const string ReadPolicy = "ReadPolicy";
            public const string RefreshPolicy = "RefreshPolicy";
            public const string InitOtp = "InitOtp";
            public const string GetCIStatus = "GetCIStatus";
            public const string Command = "Command";
            public const string GetInfo = "GetInfo";
            public const string SuspendProtection = "SuspendProtection";
            public const string ResumeProtection = "ResumeProtection";
            public const string VerifyAdminPassword = "VerifyAdminPassword";
            public const string ResetKeyboards = "ResetKeyboards";
            public const string PerformOTA = "PerformOTA";
            public const string OpenEncryptedVolume = "OpenEncryptedVolume";
            public const string SendLogs = "SendLogs";
            public const string Stop = "Stop";
        }

        public static class Xml
        {
            public const string TAG_REQUEST = "SimonRequest";
            public const string TAG_RESPONSE = "SimonResponse";
            public const string TAG_ITEM = "item";
            public const string ATTR_NAME = "name";
            public const string ATTR_ERROR = "error";
            public const string ATTR_RESULT = "result";
            public const string ATTR_KEY = "key";
            public const string ATTR_VALUE = "value";
            public const string ATTR_CODE = "code";
            public const string ATTR_PASSWORD = "password";
            public const string ATTR_ADMIN = "admin";
            public const string ATTR_CHALLENGE = "challenge";
            public const string ATTR_RESPONSE = "response";
            public const string ATTR_VOLUME_PATH = "volumePath";
            public const string ATTR_SESSION_ID = "sessionId";
            public const string ATTR_THREAD_ID = "threadId";
        }

        public const string SIMON_EXECUTABLE = "SimonPro.exe";

        private const int START_TIMEOUT_MILLISECONDS = 30000;
        private const int REQUEST_TIMEOUT_MILLISECONDS = 30000;
        private const int STOP_TIMEOUT_MILLISECONDS = 10000;

        private readonly Tracer tracer_;
        private readonly object channelLock_ = new object();
        private Process simon_;
        private BlockingCollection<string> responses_;
        private volatile bool started_;
        private volatile bool stopping_;

        public event SimonRunErrorEventHandler SimonRunError = delegate { };
        public event SimonExitedUnexpectedlyEventHandler SimonExitedUnexpectedly = delegate { };

        /// <summary>
        /// The message handler and the time within which a repeated message is dropped serve the
        /// engine's user notifications (SimonMessage), which this controller does not relay.
        /// </summary>
        public SimonController(IConfiguration serviceConfig, uint duplicateMessageLifeDuration,
            IEndUserMessageHandler eumHandler, Tracer tracer)
        {
            tracer_ = tracer.Clone(typeof(SimonController).Name);
        }

        /// <summary>The key under HKEY_LOCAL_MACHINE that holds the machine's and the users' policies.</summary>
        public static string PoliciesKey
        {
            get { return AgentUtils.GetPortAndDevicePoliciesRegKey() + PublishConstants.RegistryKeys.VerLatest; }
        }

        public bool Started
        {
            get { return started_; }
        }

        #region Engine process

        public void StartSimon()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SIMON_EXECUTABLE);
            tracer_.Info("Starting {0} for the policies under {1}\\{2}", path, Registry.LocalMachine.Name, PoliciesKey);
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(path, "\"" + Registry.LocalMachine.Name + "\\" + PoliciesKey + "\"");
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                Process simon = new Process();
                simon.StartInfo = startInfo;
                simon.EnableRaisingEvents = true;
                simon.Exited += Simon_Exited_;
                stopping_ = false;
                responses_ = new BlockingCollection<string>();
                simon.Start();
                simon.StandardInput.AutoFlush = true;
                simon_ = simon;
                Thread reader = new Thread(ReadResponses_);
                reader.Name = "SimonResponses";
                reader.IsBackground = true;
                reader.Start(simon);

                // The engine answers its first request once it has read the policies.
                XmlElement response = Request_(Requests.GetInfo, START_TIMEOUT_MILLISECONDS, null);
                if (response == null || SimonErrors.Success != GetError_(response))
                {
                    throw new InvalidOperationException(SIMON_EXECUTABLE + " did not answer");
                }
                started_ = true;
                tracer_.Info("{0} started", SIMON_EXECUTABLE);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex, "Failed to start {0}", SIMON_EXECUTABLE);
                Kill_();
                SimonRunError(this, new SimonRunErrorEventArgs(string.Format("Failed to start {0}: {1}", SIMON_EXECUTABLE, ex.Message)));
            }
        }

        public void StopSimon()
        {
            Process simon = simon_;
            if (simon == null)
            {
                return;
            }
            stopping_ = true;
            started_ = false;
            Request_(Requests.Stop, STOP_TIMEOUT_MILLISECONDS, null);
            if (!simon.WaitForExit(STOP_TIMEOUT_MILLISECONDS))
            {
                tracer_.Warning("{0} did not stop, killing it", SIMON_EXECUTABLE);
                Kill_();
            }
            simon_ = null;
        }

        private void Kill_()
        {
            stopping_ = true;
            started_ = false;
            try
            {
                if (simon_ != null && !simon_.HasExited)
                {
                    simon_.Kill();
                }
            }
            catch (Exception ex)
            {
                tracer_.Warning(ex, "Failed to kill {0}", SIMON_EXECUTABLE);
            }
        }

        private void Simon_Exited_(object sender, EventArgs e)
        {
            Process simon = (Process)sender;
            started_ = false;
            if (stopping_)
            {
                return;
            }
            string details = string.Format("{0} exited unexpectedly with code {1}", SIMON_EXECUTABLE, simon.ExitCode);
            tracer_.Error(details);
            SimonExitedUnexpectedly(this, new SimonExitedUnexpectedlyEventArgs(details));
        }

        private void ReadResponses_(object state)
        {
            Process simon = (Process)state;
            BlockingCollection<string> responses = responses_;
            try
            {
                string line;
                while ((line = simon.StandardOutput.ReadLine()) != null)
                {
                    responses.Add(line);
                }
            }
            catch (Exception ex)
            {
                tracer_.Warning(ex, "Stopped reading {0}'s answers", SIMON_EXECUTABLE);
            }
            responses.CompleteAdding();
        }

        #endregion

        #region Requests

        /// <summary>Sends the request and waits for its answer; null when the engine does not answer.</summary>
        private XmlElement Request_(string name, int timeout, params string[] attributes)
        {
            XmlDocument request = new XmlDocument();
            XmlElement root = (XmlElement)request.AppendChild(request.CreateElement(Xml.TAG_REQUEST));
            root.SetAttribute(Xml.ATTR_NAME, name);
            for (int i = 0; attributes != null && i + 1 < attributes.Length; i += 2)
            {
                root.SetAttribute(attributes[i], attributes[i + 1]);
            }

            lock (channelLock_)
            {
                Process simon = simon_;
                if (simon == null)
                {
                    tracer_.Warning("{0} is not running; {1} is not sent", SIMON_EXECUTABLE, name);
                    return null;
                }
                string line;
                try
                {
                    simon.StandardInput.WriteLine(root.OuterXml);
                    if (!responses_.TryTake(out line, timeout))
                    {
                        line = null;
                    }
                }
                catch (Exception ex)
                {
                    tracer_.Error(ex, "Failed to send {0} to {1}", name, SIMON_EXECUTABLE);
                    line = null;
                }
                if (line == null)
                {
                    if (!stopping_)
                    {
                        SimonRunError(this, new SimonRunErrorEventArgs(string.Format("{0} did not answer {1}", SIMON_EXECUTABLE, name)));
                    }
                    return null;
                }
                XmlElement response = XmlUtils.LoadXml(line).DocumentElement;
                if (response.Name != Xml.TAG_RESPONSE)
                {
                    throw new FormatException(string.Format("Not an answer of {0}: {1}", SIMON_EXECUTABLE, line));
                }
                return response;
            }
        }

        private SimonErrors Send_(string name, params string[] attributes)
        {
            return GetError_(Request_(name, REQUEST_TIMEOUT_MILLISECONDS, attributes));
        }

        private static SimonErrors GetError_(XmlElement response)
        {
            return response == null ? SimonErrors.Error
                : (SimonErrors)int.Parse(XmlUtils.GetAttributeValue(response, Xml.ATTR_ERROR, true), CultureInfo.InvariantCulture);
        }

        private static string Result_(XmlElement response)
        {
            return response == null ? null : XmlUtils.GetAttributeValue(response, Xml.ATTR_RESULT, false);
        }

        public bool SendCommand(int commandCode)
        {
            return Send_(Requests.Command, Xml.ATTR_CODE, commandCode.ToString(CultureInfo.InvariantCulture)) == SimonErrors.Success;
        }

        public SimonErrors RefreshPolicy()
        {
            return Send_(Requests.RefreshPolicy);
        }

        public SimonErrors ReadPolicy()
        {
            return Send_(Requests.ReadPolicy);
        }

        public SimonErrors InitOtp()
        {
            return Send_(Requests.InitOtp);
        }

        public SimonErrors GetCIStatus()
        {
            return Send_(Requests.GetCIStatus);
        }

        public SimonErrors PerformOTA(string challenge, string response)
        {
            return Send_(Requests.PerformOTA, Xml.ATTR_CHALLENGE, challenge, Xml.ATTR_RESPONSE, response);
        }

        public SimonErrors VerifyAdminPassword(string password)
        {
            return Send_(Requests.VerifyAdminPassword, Xml.ATTR_PASSWORD, password);
        }

        public SimonErrors ResetKeyboards(string password)
        {
            return Send_(Requests.ResetKeyboards, Xml.ATTR_PASSWORD, password);
        }

        public bool OpenEncryptedVolume(string volumePath, string password, uint sessionId, uint threadId, out long errorCode)
        {
            XmlElement response = Request_(Requests.OpenEncryptedVolume, REQUEST_TIMEOUT_MILLISECONDS,
                Xml.ATTR_VOLUME_PATH, volumePath, Xml.ATTR_PASSWORD, password,
                Xml.ATTR_SESSION_ID, sessionId.ToString(CultureInfo.InvariantCulture),
                Xml.ATTR_THREAD_ID, threadId.ToString(CultureInfo.InvariantCulture));
            string result = Result_(response);
            errorCode = string.IsNullOrEmpty(result) ? (long)GetError_(response) : long.Parse(result, CultureInfo.InvariantCulture);
            return SimonErrors.Success == GetError_(response);
        }

        public SimonErrors SendLogs()
        {
            return Send_(Requests.SendLogs);
        }

        public SimonErrors SuspendProtection(string password, bool admin, out long duration)
        {
            XmlElement response = Request_(Requests.SuspendProtection, REQUEST_TIMEOUT_MILLISECONDS,
                Xml.ATTR_PASSWORD, password, Xml.ATTR_ADMIN, admin ? "1" : "0");
            string result = Result_(response);
            duration = string.IsNullOrEmpty(result) ? 0 : long.Parse(result, CultureInfo.InvariantCulture) * 1000;
            return GetError_(response);
        }

        public SimonErrors ResumeProtection()
        {
            return Send_(Requests.ResumeProtection);
        }

        /// <summary>The engine's state, as the SimonInfoConfigKeys items.</summary>
        public SimonErrors GetInfo(out IConfiguration info)
        {
            info = null;
            XmlElement response = Request_(Requests.GetInfo, REQUEST_TIMEOUT_MILLISECONDS, null);
            SimonErrors error = GetError_(response);
            if (SimonErrors.Success != error)
            {
                return error;
            }
            info = new ReadWriteMemoryConfiguration();
            info.AcquireModificationLock();
            try
            {
                foreach (XmlNode node in response.ChildNodes)
                {
                    XmlElement item = node as XmlElement;
                    if (item == null || item.Name != Xml.TAG_ITEM)
                    {
                        continue;
                    }
                    string key = XmlUtils.GetAttributeValue(item, Xml.ATTR_KEY, true);
                    string value = XmlUtils.GetAttributeValue(item, Xml.ATTR_VALUE, true);
                    // ProtectorController unboxes these two by their types.
                    if (key == SimonInfoConfigKeys.ProtectionStatus)
                    {
                        info[key] = (ProtectionStatus)int.Parse(value, CultureInfo.InvariantCulture);
                    }
                    else if (key == SimonInfoConfigKeys.SuspensionLeft)
                    {
                        info[key] = long.Parse(value, CultureInfo.InvariantCulture) * 1000;
                    }
                    else
                    {
                        info[key] = value;
                    }
                }
            }
            finally
            {
                info.ReleaseModificationLock();
            }
            return error;
        }

        #endregion
    }
}
