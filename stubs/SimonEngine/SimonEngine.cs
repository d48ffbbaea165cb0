// Stand-in for SimonPro.exe, the native protection engine (its drivers enforce the ports, devices
// and storage policy). 004's SimonController starts it beside the agent with the registry key of the
// published protector policies, and talks to it over its standard input and output, one XML line a
// request (<SimonRequest name=".."/>) and one a response (<SimonResponse error=".." result="..">
// <item key=".." value=".."/></SimonResponse>), the error being a SimonErrors number.
// It reads the machine's policies as the agent's publish chain wrote them (under <key>\Machine, a
// GUID subkey per policy: PolicySize, Policy1..n holding the IV and the cipher text, Signature),
// decrypts them with the policy key of the agent's security layer, and keeps the protection state:
// Protected once a policy is read, Suspended while the policy says so or while a suspension the
// user asked for with the admin password lasts. It enforces nothing.
//   SimonPro.exe "HKEY_LOCAL_MACHINE\SOFTWARE\<company>\Policies\<version>"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using Caltavex.Utils.Crypto;

using Microsoft.Win32;

namespace Caltavex.Stubs
{
    public class SimonEngine
    {
        // SimonErrors
        private const int SUCCESS = 0;
        private const int ERROR = 1;
        private const int NOT_SUPPORTED = 2;
        private const int WRONG_PASSWORD = 4;
        private const int SUSPEND_NO_PASSWORD = 5;

        // ProtectionStatus
        private const int STATUS_ERROR = 0;
        private const int STATUS_SUSPENDED = 1;
        private const int STATUS_PROTECTED = 2;

        // ClientConstants.HardDiskEncryptionStatus: not encrypted yet, and no disk encryption.
        private const int HDE_STATUS_MIN = 0;
        private const int HDE_STATUS_MAX = 7;

        /// <summary>How long a suspension the user asks for lasts.</summary>
        private static readonly TimeSpan SUSPENSION = TimeSpan.FromDays(1);

        private static readonly string[] NOT_POLICY_KEYS = { "__NOMERGE__", "DlpPolicies" };

        private readonly string policiesKey_;
        private readonly List<XmlElement> policies_ = new List<XmlElement>();
        private DateTime suspendedUntil_ = DateTime.MinValue;

        public SimonEngine(string policiesKey)
        {
            policiesKey_ = policiesKey;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: SimonPro.exe <registry key of the published policies>");
                return -1;
            }
            SimonEngine engine = new SimonEngine(args[0]);
            engine.ReadPolicies_();

            TextReader input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            TextWriter output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false));
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.TrimStart('\uFEFF').Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                XmlDocument request = new XmlDocument();
                request.LoadXml(line);
                string name = request.DocumentElement.GetAttribute("name");
                output.WriteLine(engine.Answer(name, request.DocumentElement));
                output.Flush();
                if (name == "Stop")
                {
                    break;
                }
            }
            return 0;
        }

        /// <summary>The response to one request.</summary>
        public string Answer(string name, XmlElement request)
        {
            XmlDocument response = new XmlDocument();
            XmlElement root = (XmlElement)response.AppendChild(response.CreateElement("SimonResponse"));
            int error;
            string result = null;
            switch (name)
            {
                case "ReadPolicy":
                case "RefreshPolicy":
                    error = ReadPolicies_() ? SUCCESS : ERROR;
                    break;
                case "GetInfo":
                    error = SUCCESS;
                    AddItem_(root, "ProtectionStatus", Status_().ToString(CultureInfo.InvariantCulture));
                    AddItem_(root, "SuspensionLeft", ((long)SuspensionLeft_().TotalSeconds).ToString(CultureInfo.InvariantCulture));
                    AddItem_(root, "HDEncryptionStatus", (HardDiskEncryptionMode_() == 0 ? HDE_STATUS_MAX : HDE_STATUS_MIN).ToString(CultureInfo.InvariantCulture));
                    AddItem_(root, "CrawlerProgress", "0");
                    AddItem_(root, "IsTechnicianUser", "0");
                    break;
                case "GetCIStatus":
                    error = policies_.Count > 0 ? SUCCESS : ERROR;
                    break;
                case "SuspendProtection":
                    error = CheckAdminPassword_(request.GetAttribute("password"));
                    if (error == SUCCESS)
                    {
                        suspendedUntil_ = DateTime.UtcNow + SUSPENSION;
                        result = ((long)SUSPENSION.TotalSeconds).ToString(CultureInfo.InvariantCulture);
                    }
                    break;
                case "ResumeProtection":
                    suspendedUntil_ = DateTime.MinValue;
                    error = SUCCESS;
                    break;
                case "VerifyAdminPassword":
                case "ResetKeyboards":
                    error = CheckAdminPassword_(request.GetAttribute("password"));
                    break;
                case "Command":
                case "SendLogs":
                case "Stop":
                    error = SUCCESS;
                    break;
                default:
                    // One-time access, OTP and encrypted volumes need the engine's drivers and server.
                    error = NOT_SUPPORTED;
                    break;
            }
            root.SetAttribute("error", error.ToString(CultureInfo.InvariantCulture));
            if (result != null)
            {
                root.SetAttribute("result", result);
            }
            return root.OuterXml;
        }

        #region State

        private int Status_()
        {
            if (policies_.Count == 0)
            {
                return STATUS_ERROR;
            }
            return PolicySuspended_() || SuspensionLeft_() > TimeSpan.Zero ? STATUS_SUSPENDED : STATUS_PROTECTED;
        }

        private TimeSpan SuspensionLeft_()
        {
            TimeSpan left = suspendedUntil_ - DateTime.UtcNow;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }

        /// <summary>Whether a policy suspends protection (the agent's Suspend, in the agent protector settings).</summary>
        private bool PolicySuspended_()
        {
            foreach (XmlElement policy in policies_)
            {
                XmlElement settings = policy["agentProtectorConfiguration"];
                if (settings != null && settings.GetAttribute("suspended") == "true")
                {
                    return true;
                }
            }
            return false;
        }

        private int HardDiskEncryptionMode_()
        {
            foreach (XmlElement policy in policies_)
            {
                XmlElement storage = policy["storageConfiguration"];
                if (storage != null && storage.GetAttribute("hdEncryptionMode").Length > 0)
                {
                    return int.Parse(storage.GetAttribute("hdEncryptionMode"), CultureInfo.InvariantCulture);
                }
            }
            return 0;
        }

        private int CheckAdminPassword_(string password)
        {
            string adminPassword = null;
            foreach (XmlElement policy in policies_)
            {
                XmlElement general = policy["generalSettings"];
                if (general != null && general.GetAttribute("adminPassword").Length > 0)
                {
                    adminPassword = general.GetAttribute("adminPassword");
                }
            }
            if (adminPassword == null)
            {
                return SUSPEND_NO_PASSWORD;
            }
            return adminPassword == password ? SUCCESS : WRONG_PASSWORD;
        }

        private static void AddItem_(XmlElement response, string key, string value)
        {
            XmlElement item = (XmlElement)response.AppendChild(response.OwnerDocument.CreateElement("item"));
            item.SetAttribute("key", key);
            item.SetAttribute("value", value);
        }

        #endregion

        #region Policies

        /// <summary>Reads the machine's published policies; false when there is none to read.</summary>
        private bool ReadPolicies_()
        {
            policies_.Clear();
            string machineKey = policiesKey_.Substring(policiesKey_.IndexOf('\\') + 1) + "\\Machine";
            using (RegistryKey machine = Registry.LocalMachine.OpenSubKey(machineKey))
            {
                if (machine == null)
                {
                    Console.Error.WriteLine("No policies under {0}", machineKey);
                    return false;
                }
                foreach (string name in machine.GetSubKeyNames())
                {
                    if (Array.IndexOf(NOT_POLICY_KEYS, name) >= 0)
                    {
                        continue;
                    }
                    using (RegistryKey policyKey = machine.OpenSubKey(name))
                    {
                        try
                        {
                            policies_.Add(Decrypt_(ReadPayload_(policyKey)));
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("Failed to read the policy {0}: {1}", name, e.Message);
                        }
                    }
                }
            }
            return policies_.Count > 0;
        }

        private static byte[] ReadPayload_(RegistryKey policyKey)
        {
            int size = (int)policyKey.GetValue("PolicySize");
            byte[] payload = new byte[size];
            int offset = 0;
            for (int chunk = 1; offset < size; ++chunk)
            {
                byte[] part = (byte[])policyKey.GetValue("Policy" + chunk);
                Buffer.BlockCopy(part, 0, payload, offset, part.Length);
                offset += part.Length;
            }
            return payload;
        }

        /// <summary>The agent policy in the payload, decrypted with the agent's policy key.</summary>
        private static XmlElement Decrypt_(byte[] payload)
        {
            byte[] cipherText;
            byte[] iv;
            CryptoUtils.DecomposePolicyPayload(payload, out cipherText, out iv);
            ISecurityLayer securityLayer = SecurityLayerFactory.GetInstance();
            int key = securityLayer.OpenKey(EncryptionKeyIndexes.ProtectorPolicyEncryptionKey,
                ClientConstants.SSLEncryptionAlgorithms.TripleDES);
            try
            {
                securityLayer.SetIV(key, iv);
                XmlDocument policy = new XmlDocument();
                policy.LoadXml(Encoding.Unicode.GetString(securityLayer.Decrypt(key, cipherText)));
                return policy.DocumentElement;
            }
            finally
            {
                securityLayer.CloseKeyHandle(key);
            }
        }

        #endregion
    }
}
