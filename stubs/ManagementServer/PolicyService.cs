// Stand-in for the management server's policy web service (not in this tree): the SOAP operation
// GetDLPPolicies (namespace http://tempuri.org/) that 006's PolicyWebServiceClient calls, served from
// the policy XML files in the server's policies/ folder, read again on each call. Each policy runs
// through 006's publish chain (its text, EncodingSink deflating it, EncryptionSink encrypting and
// signing it with the server's keys) and the answer's buffer is 006's PolicyUtils publish buffer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Trace;
using Microsoft.Win32;

namespace Caltavex.Stubs
{
    public sealed class PolicyService
    {
        public const string TempuriNamespace = "http://tempuri.org/";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>The server's own settings policies, served to everyone at the farthest distance (as PolicyRequestHandler does).</summary>
        private static readonly uint[] ServerSettingsPolicyIds = { 2147482647u, 2147482648u };

        private readonly string policiesFolder_;
        private readonly ServerCrypto crypto_;
        private readonly Tracer tracer_;
        private readonly PublishChainProvider chains_ = new PublishChainProvider();

        public PolicyService(string serverFolder, ServerCrypto crypto, Tracer tracer)
        {
            policiesFolder_ = Path.Combine(serverFolder, "policies");
            crypto_ = crypto;
            tracer_ = tracer;
            List<IPublishSink> chain = new List<IPublishSink> { new PolicyTextSink(), new EncodingSink(true), new EncryptionSink(crypto, null) };
            foreach (string feature in SecurityFeatures.GetAllNames())
            {
                chains_.AddChain(PolicyPublishTypes.DLP, feature, chain);
            }
        }

        /// <summary>Whether GetDLPPolicies answers that the company has no licence.</summary>
        public bool CompanyLicenseUnavailable { get; set; }

        /// <summary>Answers one SOAP request; a request for another operation throws.</summary>
        public string Handle(Stream request)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.Load(request);
            XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
            ns.AddNamespace("t", TempuriNamespace);
            XmlElement call = envelope.SelectSingleNode("//t:GetDLPPolicies", ns) as XmlElement;
            if (call == null)
            {
                throw new NotSupportedException("The stand-in serves only GetDLPPolicies");
            }

            bool machine = int.Parse(Text_(call, "principalType")) == (int)ClientConstants.RequestType.Machine;
            string principal = machine ? Text_(call, "endPointId") : Text_(call, "userId");
            List<string> features = new List<string>();
            foreach (XmlNode feature in call.SelectNodes("t:requestedFeatures/t:string", ns))
            {
                features.Add(feature.InnerText);
            }

            StringBuilder answer = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(answer, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                writer.WriteStartElement("soap", "Body", SoapNamespace);
                writer.WriteStartElement("GetDLPPoliciesResponse", TempuriNamespace);
                if (CompanyLicenseUnavailable)
                {
                    tracer_.Info("GetDLPPolicies for {0} {1}: the company has no licence", machine ? "machine" : "user", principal);
                    writer.WriteElementString("GetDLPPoliciesResult", TempuriNamespace, ((int)ClientConstants.WebServiceStatus.CompanyLicenseUnavailable).ToString());
                }
                else
                {
                    WritePolicies_(writer, machine, principal, features.ToArray());
                }
                writer.WriteEndDocument();
            }
            return answer.ToString();
        }

        private void WritePolicies_(XmlWriter writer, bool machine, string principal, string[] features)
        {
            List<byte[]> payloads = new List<byte[]>(), signatures = new List<byte[]>(), hashes = new List<byte[]>();
            List<string> ids = new List<string>(), distances = new List<string>();
            foreach (PublishedPolicy published in Publish(machine, features))
            {
                payloads.Add(published.Payload);
                signatures.Add(published.Signature);
                hashes.Add(published.EncodindHash);
                ids.Add(published.Policy.Id.ToString());
                distances.Add(Distance_(published.Policy).ToString(CultureInfo.InvariantCulture));
            }
            tracer_.Info("GetDLPPolicies for {0} {1} ({2}): policies {3}", machine ? "machine" : "user", principal,
                         string.Join(",", features), string.Join(",", ids));

            // The snapshot and signature change whenever a served policy does.
            byte[] signature = BasicCryptoUtils.ComputeCombinedHash(hashes.ToArray());
            ReadWriteMemoryConfiguration publishConfig = new ReadWriteMemoryConfiguration();
            publishConfig.AcquireModificationLock();
            publishConfig[PolicyPublisher.ConfigItems.PoliciesDistances] = ids.Count == 0 ? string.Empty :
                string.Join(",", ids) + PolicyPublisher.ConfigItems.ListElementSeparator + string.Join(",", distances);
            // The stand-in holds no licence, so it grants no licensed feature: only the built-in
            // settings, which need none. The agent drops the policies that need more.
            publishConfig[PolicyPublisher.ConfigItems.LincensedApplicationFeatures] = ApplicationFeatures.BuiltIn.ToString();
            publishConfig[PolicyPublisher.ConfigItems.ClusterIdentifierString] = "management-server-stand-in";
            publishConfig.ReleaseModificationLock();

            writer.WriteElementString("GetDLPPoliciesResult", TempuriNamespace, ((int)ClientConstants.WebServiceStatus.Success).ToString());
            writer.WriteElementString("serverSnapshot", TempuriNamespace, BitConverter.ToInt32(signature, 0).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("serverSignature", TempuriNamespace, Convert.ToBase64String(signature));
            writer.WriteElementString("policies", TempuriNamespace, Convert.ToBase64String(PolicyUtils.CreatePoliciesPublishBuffer(signatures, payloads)));
            writer.WriteElementString("publishConfig", TempuriNamespace, ConfigurationUtils.WriteToString(publishConfig));
        }

        /// <summary>
        /// The policies of the folder that apply to the principal kind and have a requested body,
        /// published for it.
        /// </summary>
        public IList<PublishedPolicy> Publish(bool machine, string[] features)
        {
            List<PublishedPolicy> published = new List<PublishedPolicy>();
            PolicyOptions applyTo = machine ? PolicyOptions.ApplyToMachine : PolicyOptions.ApplyToUser;
            foreach (DlpPolicy policy in ReadPolicies())
            {
                if ((features == null || policy.HasBody(features)) &&
                    (policy.Options == PolicyOptions.ApplyToMachineAndUser || policy.Options == applyTo))
                {
                    published.Add(Publish_(policy, machine));
                }
            }
            return published;
        }

        public IList<DlpPolicy> ReadPolicies()
        {
            List<DlpPolicy> policies = new List<DlpPolicy>();
            if (!Directory.Exists(policiesFolder_))
            {
                return policies;
            }
            string[] files = Directory.GetFiles(policiesFolder_, "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string xml = File.ReadAllText(file);
                policies.Add(DlpPolicy.CreatePolicy(xml, Convert.ToUInt32(DlpPolicy.ParsePolicyId(xml)), false));
            }
            return policies;
        }

        /// <summary>
        /// Writes the machine policies of the folder where RegistryPolicyUpdateProvider reads them,
        /// as a domain's group policy would: one policy per key (settings, protector, encryptor,
        /// agent protector), in chunks, signed and encrypted as the web service serves them; the
        /// definitions go beside the protector policy.
        /// </summary>
        public IList<string> PublishToRegistry(DefinitionsService definitions)
        {
            List<string> written = new List<string>();
            foreach (PublishedPolicy published in Publish(true, null))
            {
                string key = published.Policy.HasBody(SecurityFeatures.PROTECTOR) ? PublishConstants.DPSRegistryKeys.ProtectorKey :
                             published.Policy.HasBody(SecurityFeatures.ENCRYPTOR) ? PublishConstants.DPSRegistryKeys.EncryptorKey :
                             published.Policy.HasBody(SecurityFeatures.SETTINGS) ? PublishConstants.DPSRegistryKeys.SettingsKey :
                             published.Policy.HasBody(SecurityFeatures.PROTECTOR_AGENT) ? PublishConstants.DPSRegistryKeys.ProtectorAgentKey : null;
                if (key == null)
                {
                    tracer_.Info("Policy {0} has no body that the registry carries; it is served by the web service only", published.Policy.Id);
                    continue;
                }
                using (RegistryKey policyKey = Registry.LocalMachine.CreateSubKey(key))
                {
                    WriteChunks_(policyKey, PublishConstants.PolicySizeValueName, PublishConstants.PolicyValueName, published.Payload);
                    policyKey.SetValue(PublishConstants.SignatureValueName, published.Signature, RegistryValueKind.Binary);
                    policyKey.SetValue(PublishConstants.PolicyDistanceValueName, Distance_(published.Policy), RegistryValueKind.DWord);
                    if (key == PublishConstants.DPSRegistryKeys.ProtectorKey)
                    {
                        byte[] payload = crypto_.EncryptPayload(PolicyUtils.DeflatePolicy(Encoding.Unicode.GetBytes(definitions.AllDefinitionsXml())));
                        WriteChunks_(policyKey, PublishConstants.DefinitionsSizeValueName, PublishConstants.DefinitionsValueName, payload);
                        policyKey.SetValue(PublishConstants.DefinitionsSignatureValueName, crypto_.SignMessage(payload), RegistryValueKind.Binary);
                    }
                    policyKey.Flush();
                }
                written.Add(string.Format("{0} -> HKLM\\{1}", published.Policy.Id, key));
            }
            return written;
        }

        private static void WriteChunks_(RegistryKey key, string sizeName, string valueName, byte[] payload)
        {
            key.SetValue(sizeName, payload.Length, RegistryValueKind.DWord);
            int chunk = PublishConstants.MaxPolicyChunkLengthInBytes;
            for (int i = 0; i <= payload.Length / chunk; i++)
            {
                byte[] part = new byte[Math.Min(chunk, payload.Length - i * chunk)];
                Buffer.BlockCopy(payload, i * chunk, part, 0, part.Length);
                key.SetValue(valueName + (i + 1), part, RegistryValueKind.Binary);
            }
        }

        private PublishedPolicy Publish_(DlpPolicy policy, bool machine)
        {
            PublishedPolicy published = new PublishedPolicy(policy);
            Dictionary<PolicyTypes, PublishedPolicy> policies = new Dictionary<PolicyTypes, PublishedPolicy>();
            policies[(machine ? PolicyTypes.Machine : PolicyTypes.User) | PolicyTypes.V3_4_9_SP2HF5] = published;
            foreach (IPublishSink sink in chains_.GetPublishChain(policy, PolicyPublishTypes.DLP))
            {
                sink.Publish(new ReadWriteMemoryConfiguration(), policy, policies, CultureInfo.CurrentCulture, new ReadWriteMemoryConfiguration());
            }
            return published;
        }

        private static int Distance_(DlpPolicy policy)
        {
            return Array.IndexOf(ServerSettingsPolicyIds, Convert.ToUInt32(policy.Id)) >= 0 ? PublishConstants.DefaultPolicyDistance : 0;
        }

        private static string Text_(XmlElement call, string name)
        {
            XmlElement element = call[name, TempuriNamespace];
            return element == null ? null : element.InnerText;
        }

        /// <summary>
        /// The policy text the agent reads: the policy's XML with its id (in place of 006's
        /// TranslationSink, which needs the native policy formatter and is not built).
        /// </summary>
        private sealed class PolicyTextSink : IPublishSink
        {
            public string Name { get { return "PolicyText"; } }

            public bool IsMandatory { get { return true; } }

            public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo culture, IConfiguration persist)
            {
                foreach (PublishedPolicy published in policies.Values)
                {
                    published.PlainText = published.Policy.ToString(false, true);
                }
            }

            public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist)
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
