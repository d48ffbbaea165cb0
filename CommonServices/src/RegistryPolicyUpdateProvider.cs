using System;
using System.Linq;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Resources;

using Microsoft.Win32;
using Caltavex.Common;
using Caltavex.Common.Agent;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

using System.Threading;

namespace Caltavex
{
    public class RegistryPolicyUpdateProvider : BasePolicyUpdaterProvider
    {
        #region members
        // local policy 
        DlpPolicy globalSettingsPolicy_;

        // retry timing during a user hive wait
        private const int USER_HIVE_WAIT_TIMEOUT_MILLISECONDS = 60 * 1000;
        private const int USER_HIVE_WAIT_INTERVAL_MILLISECONDS = 1 * 1000;
        #endregion

        public RegistryPolicyUpdateProvider(Tracer tracer,
                                    IConfiguration config,
                                    IDataRepository dataRepository,
                                    PolicyUpdaterSessionContext sessionContext,
                                    IReadWritePolicyRepository policyDataSource,
                                    int policyEncryptionKeyHandle)
            : base(tracer.Clone(typeof(RegistryPolicyUpdateProvider).Name), config, dataRepository, sessionContext,
                policyDataSource, policyEncryptionKeyHandle)
        {
            SetGlobalSettingsPolicy_();
        }

        #region Base Provider implementation
        // Function for getting the policies from the source location
        protected override ProviderReturnValues GetPolicies_()
        {
            try
            {
                GetUserPoliciesFromRegistry_();
                GetMachinePoliciesFromRegistry_();

                // compare the new publish with the snapshot. we're only interested in the user's. if this particular policy
                // wasn't published we may not have one for the machine

                if (this.machineDlpPolicies_.Count == 1 &&
                     DlpPolicyUtils.CompareIds(this.machineDlpPolicies_[0].Id,
                                               ReservedPolicyIds.ReservedIds.EncryptionAgentSettingsPolicyId) &&
                     this.userDlpPolicies_.Count == 0)
                {
                    return ProviderReturnValues.Fail;
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                return ProviderReturnValues.Fail;
            }

            return ProviderReturnValues.Success;
        }

        // Function for getting the definitions from the source location
        protected override ProviderReturnValues GetDefinitions_(IList<ulong> requestedDefs,
            IDictionary<ulong, uint> existingDefs)
        {
            try
            {
                // get machine defs
                GetDefinitionsFromRegistry_(requestedDefs, Registry.LocalMachine,
                    AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.ProtectorKey));

                // get user defs
                RegistryKey userKey = GetUserRegKey_();
                if (userKey != null)
                {
                    GetDefinitionsFromRegistry_(requestedDefs, userKey,
                        AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.ProtectorKey));
                }
            }
            catch (Exception e)
            {
                tracer_.Error(e);
                return ProviderReturnValues.Fail;
            }

            return ProviderReturnValues.Success;
        }

        // Function to process the policies that this source retrieved
        protected override ProviderReturnValues ProcessPolicies_()
        {
            AnalyzeUpdateResults_();

            // now we're ready to publish a new config. we have all we want in place

            // create a non-persistable configuration to publish
            publishConfig_ = new ReadWriteMemoryConfiguration();
            publishConfig_.AcquireModificationLock();
            publishConfig_["policiesDistances"] = GetPolicyDistances_();
            publishConfig_["licensedApplicationFeatures"] = GetLicensedFeatures_();
            publishConfig_["clusterIdentifier"] = string.Empty;
            publishConfig_.ReleaseModificationLock();

            return ProviderReturnValues.Success;
        }

        public override bool MachinePoliciesProviderChanged
        {
            get
            {
                // check whether there said no news - just committee
                return false;
            }
        }

        public override bool UserPoliciesProviderChanged
        {
            get
            {
                // check whether there said no news - just committee
                return false;
            }
        }

        protected override void SetProviderLastAttempt_(ProviderReturnValues result)
        {
            // Regsitry provider has no Last attempt
        }
        #endregion

        private string GetPolicyDistances_()
        {
            StringBuilder distances = new StringBuilder();

            BuildPolicyDistances_(distances, userDlpPolicies_);
            BuildPolicyDistances_(distances, machineDlpPolicies_);

            if (distances.Length > 0)
            {
                // remove last comma
                return distances.ToString(0, distances.Length - 1);
            }

            return string.Empty;
        }

        private static void BuildPolicyDistances_(StringBuilder sb, IEnumerable<DlpPolicy> policies)
        {
            foreach (DlpPolicy policy in policies)
            {
                sb.Append(policy.Id);
                sb.Append(",");
                sb.Append(policy.Distance);
                sb.Append(";");
            }
        }

        private static string GetLicensedFeatures_()
        {
            return ApplicationFeatures.DataProtection.ToString();
        }

        #region MachinePolicies
        private void GetMachinePoliciesFromRegistry_()
        {
            GetPolicyFromRegistry_(Registry.LocalMachine,
                AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.ProtectorKey));
            GetPolicyFromRegistry_(Registry.LocalMachine,
                AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.EncryptorKey));
            GetPolicyFromRegistry_(Registry.LocalMachine,
                AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.SettingsKey));
            GetPolicyFromRegistry_(Registry.LocalMachine,
                AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.ProtectorAgentKey));

            AddGlobalSettingsPolicy_();

            serverSnapshotForMachineRequest_ =
                this.sessionPool_.GetSnapshot(
                 this.computerName_, null, null) - 1;
        }
        #endregion

        #region UserPolicies
        private void GetUserPoliciesFromRegistry_()
        {
            RegistryKey userKey = GetUserRegKey_();

            if (userKey == null)
            {
                return;
            }
            GetPolicyFromRegistry_(userKey,
                AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.ProtectorKey));
            GetPolicyFromRegistry_(userKey,
                AgentEnvironmentUtils.AdaptPath(PublishConstants.DPSRegistryKeys.SettingsKey));
            userPoliciesRecieved_ = true;

            //we only get the user snapshot after the user logs on, so we don't have to deal with a missing user.... :)
            serverSnapshotForUserRequest_ =
                this.sessionPool_.GetSnapshot(
                 this.computerName_, this.sessionContext_.UserSID, this.sessionContext_.UserName) - 1;
        }
        #endregion

        #region UserRegKey Utilities
        // this function returns the current user SID. returns "" if the user is not logged in
        private string GetCurrentUserSid_()
        {
            // try to use the config
            if (config_.HasItem("UserId"))
            {
                return Convert.ToString(config_["UserId"]);
            }

            return string.Empty;
        }

        // this function opens and returns the registry key of the logged in user, or null if there's no user logged in
        private RegistryKey OpenUserRootKey_(string currentUserSid)
        {
            tracer_.Info("opening user root key: {0}\\{1}", Registry.Users.Name, currentUserSid);
            DateTime startTime = DateTime.Now;
            while ((DateTime.Now - startTime).TotalMilliseconds < USER_HIVE_WAIT_TIMEOUT_MILLISECONDS)
            {
                RegistryKey retKey = Registry.Users.OpenSubKey(currentUserSid);
                if (retKey != null)
                {
                    return retKey;
                }
                Thread.Sleep(USER_HIVE_WAIT_INTERVAL_MILLISECONDS);
            }

            throw new Exception("failed to open user root key");
        }

        private RegistryKey GetUserRegKey_()
        {
            // get the user from the config
            string currentUid = GetCurrentUserSid_();

            // check if the user is not logged in
            if (!String.IsNullOrEmpty(currentUid))
            {
                return OpenUserRootKey_(currentUid);
            }
            // user is not logged in
            return null;
        }

        #endregion

        #region Parsing and Payload

        #region Policies
        // this function receives a registry key (a HKLM root key, or a HKU\user id root key), and extracts the policy from there
        private void GetPolicyFromRegistry_(RegistryKey key, string subKey)
        {
            using (RegistryKey regKey = key.OpenSubKey(subKey))
            {
                if (regKey == null)
                {
                    tracer_.Info("There's no policy at {0}\\{1}", key.ToString(), subKey);
                    return;
                }

                tracer_.Info("Getting policy from {0}", regKey.ToString());
                int size = (int)regKey.GetValue("PolicySize");
                byte[] payload = GetPayload_(regKey, "Policy", size);
                byte[] signature = (byte[])regKey.GetValue("Signature");
                int distance = (int)regKey.GetValue("Distance");
                tracer_.Info("Parsing policy payload");
                byte[] hash;
                DlpPolicy policy = ParsePolicyPayload_(payload, signature, out hash);

                policy.Distance = distance;

                if (key == Registry.LocalMachine)
                {
                    // machine policy
                    machineDlpPolicies_.Add(policy);

                    this.serverSignatureForMachineRequest_ =
                        RegistryPolicyUpdateProvider.ComputeCombinedHashes_(serverSignatureForMachineRequest_, hash);
                }
                else
                {
                    // user policy
                    userDlpPolicies_.Add(policy);

                    this.serverSignatureForUserRequest_ =
                        RegistryPolicyUpdateProvider.ComputeCombinedHashes_(serverSignatureForUserRequest_, hash);
                }
            }
        }
        #endregion

        #region Definitions
        // this function receives a registry key (a HKLM root key, or a HKU\user id root key),
        // and extracts the provider's definitions from there
        private void GetDefinitionsFromRegistry_(ICollection<ulong> requestedDefs, RegistryKey key, string subKey)
        {
            using (RegistryKey regKey = key.OpenSubKey(subKey))
            {
                if (regKey == null)
                {
                    return;
                }

                int size = (int)regKey.GetValue("DefinitionsSize");
                byte[] payload = GetPayload_(regKey, "Definitions", size);
                byte[] signature = (byte[])regKey.GetValue("DefinitionsSignature");
                ParseDefinitionsPayload_(requestedDefs, payload, signature);
            }
        }
        #endregion

        // gets the full payload from the registry, concatenating its chunks
        private static byte[] GetPayload_(RegistryKey regKey, string valueName, int size)
        {
            byte[] policyXML = new byte[size];

            // start concatenating a whole lot of chunks

            for (int i = 0; i <= size / PublishConstants.MaxPolicyChunkLengthInBytes; i++)
            {
                byte[] chunk = (byte[])regKey.GetValue(
                   string.Format("{0}{1}", valueName, i + 1));

                Array.Copy(chunk, 0, policyXML, i * PublishConstants.MaxPolicyChunkLengthInBytes, chunk.Length);
            }
            // here's the payload. a blob
            return policyXML;
        }

        private static byte[] ComputeCombinedHashes_(byte[] prevHash, byte[] currentHash)
        {
            
            return BasicCryptoUtils.ComputeCombinedHash(
                    new byte[][] { prevHash, currentHash });
        }

        private void ParseDefinitionsPayload_(ICollection<ulong> requestedDefs, byte[] payload, byte[] signature)
        {
            byte[] hash;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(ParsePayload_(payload, signature, out hash));
                foreach (XmlElement child in doc.DocumentElement.ChildNodes)
                {
                    PolicyDefinition def = PolicyDefinition.ImportDefinition(child.OuterXml);

                    if (requestedDefs.Contains(Convert.ToUInt64(def.Id)))
                    {
                        // this is a requested definition
                        fullDefinitions_.Add(def);
                    }
                }
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e,
                     Errors.InformationXmlGeneralError,
                     "Invalid definitions payload");
            }
        }
        #endregion

        #region GlobalSettings Policy Methods
        private void AddGlobalSettingsPolicy_()
        {
            // there's no settings policy published by the server at the moment
            if (GetPolicyById_(machineDlpPolicies_, (uint)ReservedPolicyIds.ReservedIds.EncryptionAgentSettingsPolicyId) == null)
            {
                machineDlpPolicies_.Add(globalSettingsPolicy_);
            }
        }

        private void SetGlobalSettingsPolicy_()
        {
            // Get shared policy
            IList<DlpPolicy> sharedPolicy = this.policyDataSource_.GetPolicies(StorageType.Shared, null, "$$$settings");

            if (sharedPolicy.Count == 0)
            {
                throw new Exception("no machine settings policy available");
            }

            globalSettingsPolicy_ = GetPolicyById_(sharedPolicy, (uint)ReservedPolicyIds.ReservedIds.EncryptionAgentSettingsPolicyId);

            if (globalSettingsPolicy_ == null)
            {
                throw new Exception("no global settings policy available");
            }
        }

        private static DlpPolicy GetPolicyById_(IEnumerable<DlpPolicy> policies, ulong id)
        {
            foreach (DlpPolicy policy in policies)
            {
                if (Convert.ToUInt64(policy.Id) == id)
                {
                    return policy;
                }
            }
            return null;
        }
        #endregion
    }

}
