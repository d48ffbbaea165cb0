/*
 * Runs one policy update pass as a fixed sequence whose network steps are left to subclasses.
 * GetPoliciesAndDefinitions calls GetPolicies_, where a subclass sets the fetched lists, the
 * received flag and the server snapshot and signature fields, since this class assigns them only
 * in the constructor. ProcessPolicies_ then compares those values with the ones in the shared
 * PolicyUpdaterSessionPool to set the updated flags. Next it collects the definition ids the
 * current policies reference and passes them, with stored revisions, to the subclass's
 * GetDefinitions_. PostProcess writes the new snapshots and signatures back to the pool and stamps
 * the update time; each attempt's result is saved in the data repository for the next attempt.
 */
using System;
using System.Collections.Generic;

using Caltavex.Common.Domain;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Trace;
using System.Text;
using Caltavex.Utils.Collections;
using System.Security.Cryptography;
using Caltavex.Utils.Exceptions;
using packetVersion_ = System.UInt32;
using macVersion_ = System.UInt64;
using xferSizeVersion_ = System.UInt32;

namespace Caltavex
{
    public abstract class BasePolicyUpdaterProvider : IPolicyUpdateProvider
    {
        #region IPolicyUpdateProvider Members

        public abstract bool MachinePoliciesProviderChanged { get; }

        public abstract bool UserPoliciesProviderChanged { get; }

        /// <summary>
        /// Empty signature arrays give comparisons and pool writes a non-null value until a
        /// subclass sets them. ApplyConfiguration_ must run after config_ is assigned because it
        /// reads from it. The key handle is only stored here, for later use by
        /// DecryptPolicyPayload_.
        /// </summary>
        public BasePolicyUpdaterProvider(
            Tracer tracer,
            IConfiguration config,
            IDataRepository dataRepository,
            PolicyUpdaterSessionContext sessionContext,
            IReadWritePolicyRepository policyDataSource,
            int policyEncryptionKeyHandle)
        {
            tracer_ = tracer;
            config_ = config;
            sessionContext_ = sessionContext;
            dataRepository_ = dataRepository;
            policyDataSource_ = policyDataSource;
            // Every instance takes the pool from the same static Instance property, which holds
            // snapshots, signatures and abort state.
            sessionPool_ = PolicyUpdaterSessionPool.Instance;

            userDlpPolicies_ = new List<DlpPolicy>();
            machineDlpPolicies_ = new List<DlpPolicy>();

            definitionsToFlush_ = new List<object>();
            definitionDeltas_ = new List<RawBytes>();
            fullDefinitions_ = new List<PolicyDefinition>();

            serverSignatureForMachineRequest_ = new byte[0];
            serverSignatureForUserRequest_ = new byte[0];

            ApplyConfiguration_();

            secureStorage_ = SecurityLayerFactory.GetInstance();

            tracer_.Debug("WSPolicyUpdater - Calling OpenKey in Secure Storage for PolicyServerSymetricKey");
            policyEncryptionKeyHandle_ = policyEncryptionKeyHandle;
            tracer_.Debug("WSPolicyUpdater - Called OpenKey in Secure Storage successfully");
        }

        /// <summary>
        /// Saves the snapshots and signatures from the last pass and stamps the time; it always
        /// reports Success, and exceptions propagate to the caller.
        /// </summary>
        public virtual ProviderReturnValues PostProcess()
        {
            SetSnapshotsAndSignatures_();
            SetLastUpdate_();
            return ProviderReturnValues.Success;
        }

        /// <summary>
        /// Gets policies from server using time and ID criteria
        /// </summary>
        public virtual ProviderReturnValues GetPoliciesAndDefinitions()
        {
            ProviderReturnValues rv = ProviderReturnValues.Fail;
            try
            {
                // Fail and RetryLater become DenialAtSource when the previous recorded attempt was
                // a denial or nothing is recorded yet. Example: on a first run GetPolicies_
                // returns RetryLater and the repository has no entry, so DenialAtSource is
                // returned and stored.
                rv = GetPolicies_();

                if (rv == ProviderReturnValues.Fail || rv == ProviderReturnValues.RetryLater)
                {
                    if (GetProviderLastAttempt_() == ProviderReturnValues.DenialAtSource)
                        rv = ProviderReturnValues.DenialAtSource;
                    return rv;
                }

                if (rv == ProviderReturnValues.DenialAtSource)
                {
                    return rv;
                }

                rv = ProcessPolicies_();

                if (rv != ProviderReturnValues.Success)
                {
                    return rv;
                }

                // This result is returned without being assigned to rv, so the finally block
                // records the Success left by ProcessPolicies_ whatever this call returns.
                return GetDefinitions_();
            }
            catch (Exception e)
            {
                // Any exception, including an unparsable stored value read by
                // GetProviderLastAttempt_, becomes Fail; rv is set first so that finally records
                // Fail.
                tracer_.Error(e);
                rv = ProviderReturnValues.Fail;
                return ProviderReturnValues.Fail;
            }
            finally
            {
                // Runs on every exit path, after the return value is decided, and stores whatever
                // rv holds at that moment.
                SetProviderLastAttempt_(rv);
            }
        }


        #region Simple Getters

        public IList<DlpPolicy> UserDlpPolicies
        {
            get { return userDlpPolicies_; }
        }

        public IList<DlpPolicy> MachineDlpPolicies
        {
            get { return machineDlpPolicies_; }
        }

        public List<object> DefinitionsToFlush
        {
            get { return definitionsToFlush_; }
        }

        public List<RawBytes> DefinitionDeltas
        {
            get { return definitionDeltas_; }
        }

        public List<PolicyDefinition> FullDefinitions
        {
            get { return fullDefinitions_; }
        }

        public bool MachinePoliciesUpdated
        {
            get { return machinePoliciesUpdated_; }
        }

        public bool UserPoliciesUpdated
        {
            get { return userPoliciesUpdated_; }
        }

        public bool UserPoliciesRecieved
        {
            get { return userPoliciesRecieved_; }
        }

        public IConfiguration PublishConfig
        {
            get { return publishConfig_; }
        }

        #endregion

        #endregion

        #region Protected Virtuals (Template Methods)

        /// <summary>
        /// Overrides that replace this must call AnalyzeUpdateResults_ themselves, or the private
        /// updated flags keep their previous values, which start as false.
        /// </summary>
        protected virtual ProviderReturnValues ProcessPolicies_()
        {
            AnalyzeUpdateResults_();

            return ProviderReturnValues.Success;
        }

        protected abstract ProviderReturnValues GetPolicies_();

        /// <summary>
        /// Ids arrive in first-seen order; the map goes from definition id to stored revision and
        /// is empty when stored definitions are to be ignored.
        /// </summary>
        protected abstract ProviderReturnValues GetDefinitions_(
            IList<ulong> requestedDefs,
            IDictionary<ulong, uint> existingDefs);

        #endregion

        #region Protected And Private Tools

        /// <summary>
        /// Checks the RSA SHA-1 signature over the still-encrypted payload, using the key XML from
        /// config entry DlpPolicyAuthKey, before any decryption; a mismatch throws
        /// ArgumentException. Then it decrypts, inflates, hashes the inflated bytes into hash and
        /// decodes them as UTF-16 little-endian text.
        /// </summary>
        protected string ParsePayload_(
            byte[] payload,
            byte[] signature,
            out byte[] hash)
        {
            using (var policyCrypt = CryptoUtils.GetPolicyRsaCryptoProvider())
            {
                policyCrypt.FromXmlString(Convert.ToString(config_["DlpPolicyAuthKey"]));

                if (!BasicCryptoUtils.IsValidSHA1Signature(policyCrypt, payload, signature))
                {
                    tracer_.Error("Policy failed to authenticate by policy signature");
                    throw new ArgumentException("Payload authentication failed");
                }
            }

            byte[] decryptedPayload = DecryptPolicyPayload_(payload);
            tracer_.Info("Successfully decrypted policy");

            int decryptedPayloadSize;
            decryptedPayload = PolicyUtils.InflatePolicy(decryptedPayload, out decryptedPayloadSize);
            tracer_.Info("Successfully inflated policy");

            // The hash is taken over the inflated plaintext, so it does not depend on the IV or
            // the ciphertext.
            hash = BasicCryptoUtils.ComputeHash(decryptedPayload);

            return Encoding.Unicode.GetString(decryptedPayload);
        }

        /// <summary>
        /// Every failure, whether a bad signature, a missing id or an id that Convert.ToUInt32
        /// rejects, is rethrown as SOperationAbortedException with INVALID_POLICY_PAYLOAD.
        /// </summary>
        protected DlpPolicy ParsePolicyPayload_(
            byte[] payload,
            byte[] signature,
            out byte[] hash)
        {
            try
            {
                string xml = ParsePayload_(payload, signature, out hash);
                string id = DlpPolicy.ParsePolicyId(xml);
                if (id == null)
                {
                    tracer_.Error("A policy arrived without an ID - skipping");
                    throw new ArgumentException("Policy is missing ID");
                }
                DlpPolicy policy = DlpPolicy.CreatePolicy(xml, Convert.ToUInt32(id), false);
                tracer_.Info("Successfully Created DlpPolicy {0} from the string", policy.Name);

                return policy;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e,Errors.INVALID_POLICY_PAYLOAD,
                    "Invalid policy payload");
            }
        }
		

        /// <summary>
        /// A side counts as updated only when both the snapshot and the signature differ from what
        /// the pool holds. Example: stored snapshot 5, server 7 and equal signatures give false;
        /// stored 7 and server 7 give false whatever the signatures. With PurgeStoredData the
        /// stored values are read as 0 and null.
        /// </summary>
        protected void AnalyzeUpdateResults_()
        {
            int snapshot = sessionContext_.PurgeStoredData ? 0 : sessionPool_.GetSnapshot(computerName_, null, null);
            byte[] signature = sessionContext_.PurgeStoredData ? null : sessionPool_.GetSignature(computerName_, null, null);

            bool samePacket = serverSnapshotForMachineRequest_ == snapshot;
            machinePoliciesUpdated_ = !samePacket && !ListUtils.Equals(serverSignatureForMachineRequest_, signature);

            // The user side is evaluated only when user policies were received, keyed by the
            // session's SID and user name; otherwise userPoliciesUpdated_ keeps its previous
            // value.
            if (userPoliciesRecieved_)
            {
                snapshot = sessionContext_.PurgeStoredData ? 0 :
                    sessionPool_.GetSnapshot(computerName_, sessionContext_.UserSID, sessionContext_.UserName);

                signature =  sessionContext_.PurgeStoredData ? null: 
                    sessionPool_.GetSignature(computerName_, sessionContext_.UserSID, sessionContext_.UserName);

                samePacket = serverSnapshotForUserRequest_ == snapshot;
                userPoliciesUpdated_ = !samePacket && !ListUtils.Equals(serverSignatureForUserRequest_, signature);

            }
        }

        /// <summary>
        /// An empty or missing record reads as DenialAtSource; a stored text that is not a member
        /// name makes Enum.Parse throw.
        /// </summary>
        protected virtual ProviderReturnValues GetProviderLastAttempt_()
        {
            string res = dataRepository_.GetData(LastPolicyUpdateResult,false);
            if (string.IsNullOrEmpty(res))
            {
                return ProviderReturnValues.DenialAtSource;
            }
            return (ProviderReturnValues)Enum.Parse(typeof(ProviderReturnValues), res);
        }

        protected virtual void SetProviderLastAttempt_(ProviderReturnValues result)
        {
            dataRepository_.StoreData(LastPolicyUpdateResult, result.ToString(), true);
        }

        /// <summary>
        /// With no referenced definitions the subclass is not called and no abort check is made.
        /// The pool lock is held only for the ShouldAbort check, not for the fetch that follows.
        /// </summary>
        private ProviderReturnValues GetDefinitions_()
        {
            IList<ulong> requestedDefs = PrepareRequestedDefinitions_();

            if (requestedDefs.Count == 0)
            {
                return ProviderReturnValues.Success;
            }

            IDictionary<ulong, uint> existingDefs = GetExistingDefinitions_();

            lock (sessionPool_.SyncObject)
            {
                if (sessionPool_.ShouldAbort(sessionContext_.SessionId))
                {
                    tracer_.Info("Policy update session was aborted before Definitions were fetched.");
                    return ProviderReturnValues.Fail;
                }
            }

            return GetDefinitions_(requestedDefs, existingDefs);
        }

        private IDictionary<ulong, uint> GetExistingDefinitions_()
        {
            // A changed machine provider or a purge gives an empty map, so every requested
            // definition is treated as having no stored revision.
            if (MachinePoliciesProviderChanged || sessionContext_.PurgeStoredData)
            {
                return new Dictionary<ulong, uint>();
            }

            List<PolicyDefinition> definitions = new List<PolicyDefinition>();

            // Shared metadata goes in before the user-specific set, so for a duplicate id the
            // user-specific revision overwrites the shared one in the map below; for example,
            // shared id 12 at revision 3 and user id 12 at revision 5 give 12 mapped to 5.
            definitions.AddRange(policyDataSource_.GetDefsMetadata(StorageType.Shared, null));
            IList<PolicyDefinition> defsMetadata = policyDataSource_.GetDefsMetadata(StorageType.Specific, Convert.ToString(config_["UserName"]));
            if (defsMetadata != null)
            {
                definitions.AddRange(defsMetadata);
            }

            Dictionary<ulong, uint> retVal = new Dictionary<ulong, uint>(definitions.Count);

            foreach (object definitionAsObject in definitions)
            {
                PolicyDefinition currDef = definitionAsObject as PolicyDefinition;

                retVal[Convert.ToUInt64(currDef.Id)] = currDef.Revision;
            }

            return retVal;
        }

        /// <summary>
        /// Machine policies are always included; user policies only when some were received, read
        /// from storage under the configured UserName.
        /// </summary>
        private IList<ulong> PrepareRequestedDefinitions_()
        {
            List<DlpPolicy> allDlpPolicies = new List<DlpPolicy>();

            allDlpPolicies.AddRange(GetLastPolicies_(MachineDlpPolicies,
                MachinePoliciesUpdated, MachinePoliciesProviderChanged, StorageType.Shared, null));

            if (UserPoliciesRecieved)
            {
                allDlpPolicies.AddRange(GetLastPolicies_(UserDlpPolicies,
                    UserPoliciesUpdated, UserPoliciesProviderChanged, StorageType.Specific, Convert.ToString(config_["UserName"])));
            }

            return PrepareRequestedDefinitions_(allDlpPolicies);
        }

        // if policy was updated returning  policies as they came from network else returns the latest policies that were stored
        private IList<DlpPolicy> GetLastPolicies_(
            IList<DlpPolicy> fetchedDLPPolicies,
            bool policiesUpdated,
            bool clusterChanged,
            StorageType storageType,
            string principal)
        {
            // A non-empty fetched list is returned as is. An empty or null list that is not marked
            // updated falls back to the stored policies when the provider has not changed, and to
            // an empty list when it has. An empty list marked updated is returned empty. Example:
            // an empty fetch with both flags false reuses what is stored, so definitions are still
            // requested for unchanged policies.
            if (fetchedDLPPolicies == null ||
                fetchedDLPPolicies.Count == 0)
            {
                if (!policiesUpdated)
                {
                    if (!clusterChanged)
                    {
                        return policyDataSource_.GetPolicies(storageType, principal, string.Empty) ?? new List<DlpPolicy>();
                    }
                    return new List<DlpPolicy>();
                }
            }
            return fetchedDLPPolicies ?? new List<DlpPolicy>();
        }

        private IList<ulong> PrepareRequestedDefinitions_(ICollection<DlpPolicy> fromPolicies)
        {
            List<ulong> retVal = new List<ulong>();

            // Walks policy, then body, then definition, keeping each id once in first-seen order
            // and skipping null definitions; List.Contains makes this quadratic in the number of
            // ids.
            if (fromPolicies == null || fromPolicies.Count == 0)
            {
                return retVal;
            }

            foreach (DlpPolicy policy in fromPolicies)
            {
                foreach (BasePolicyBody body in policy)
                {
                    foreach (PolicyDefinition definition in body)
                    {
                        if (definition != null &&
                            !retVal.Contains(Convert.ToUInt64(definition.Id)))
                        {
                            retVal.Add(Convert.ToUInt64(definition.Id));
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The server snapshot is always written, but the signature only when the snapshot differs
        /// from the stored one, matching the comparison in AnalyzeUpdateResults_; Commit is called
        /// once, after both sides are set.
        /// </summary>
        private void SetSnapshotsAndSignatures_()
        {
            int snapshot = sessionContext_.PurgeStoredData ? 0 :
                sessionPool_.GetSnapshot(computerName_, null, null);

            bool samePacket = serverSnapshotForMachineRequest_ == snapshot;
            sessionPool_.SetSnapshot(computerName_, null, null, serverSnapshotForMachineRequest_);
            if (!samePacket)
            {
                sessionPool_.SetSignature(computerName_, null, null, serverSignatureForMachineRequest_);
            }

            //handle the corner case of fetching user policy with no one logged on.
            if (userPoliciesRecieved_)
            {
                snapshot = sessionContext_.PurgeStoredData ? 0 :
                    sessionPool_.GetSnapshot(computerName_, sessionContext_.UserSID, sessionContext_.UserName);
                samePacket = serverSnapshotForUserRequest_ == snapshot;

                sessionPool_.SetSnapshot(computerName_, sessionContext_.UserSID, sessionContext_.UserName, serverSnapshotForUserRequest_);
                if (!samePacket)
                {
                    sessionPool_.SetSignature(computerName_, sessionContext_.UserSID, sessionContext_.UserName, serverSignatureForUserRequest_);
                }
            }

            sessionPool_.Commit();
        }

        private void SetLastUpdate_()
        {
            dataRepository_.StoreData(LastPolicyUpdateStoreKey, DateTime.Now.ToString(), true);
        }

        private void ApplyConfiguration_()
        {
            // The AgentType unboxing throws if the entry is missing or not that enum, which fails
            // the constructor.
            computerName_ = Convert.ToString(config_["ComputerName"]);
            agentVersion_ = (AgentVersion)config_["AgentVersion"];
            clientId_ = Convert.ToString(config_["AgentId"]);
            agentType_ = (AgentTypes)config_["AgentType"];
            machineToken_ = Convert.ToString(config_["MachineToken"]);
        }

        /// <summary>
        /// DecomposePolicyPayload splits the payload into ciphertext and IV; SetIV must come before
        /// Decrypt because the IV is applied to the key handle, not passed with the data.
        /// </summary>
        private byte[] DecryptPolicyPayload_(byte[] payload)
        {
            byte[] centerPayload, iv;
            CryptoUtils.DecomposePolicyPayload(payload, out centerPayload, out iv);

            tracer_.Debug("WSPolicyUpdater::_DecryptPolicyPayload - Calling SetIV in Secure Storage");
            secureStorage_.SetIV(policyEncryptionKeyHandle_, iv);
            tracer_.Debug("WSPolicyUpdater::_DecryptPolicyPayload - Called SetIV in Secure Storage successfully");

            tracer_.Debug("WSPolicyUpdater::_DecryptPolicyPayload - Calling Decrypt in Secure Storage");
            byte[] retVal = secureStorage_.Decrypt(policyEncryptionKeyHandle_, centerPayload);
            tracer_.Debug("WSPolicyUpdater::_DecryptPolicyPayload - Called Decrypt in Secure Storage successfully");

            return retVal;
        }
        #endregion

        #region Data

        /// <summary>
        /// Data repository keys: one holds the time PostProcess last ran, the other the text of the
        /// last attempt's result.
        /// </summary>
        private const string LastPolicyUpdateStoreKey = "LastPolicyUpdateStoreKey";
        private const string LastPolicyUpdateResult = "LastPolicyUpdateResult";

        protected Tracer tracer_;
        protected IConfiguration config_;
        protected IDataRepository dataRepository_;

        protected PolicyUpdaterSessionContext sessionContext_;
        protected PolicyUpdaterSessionPool sessionPool_;
        protected IReadWritePolicyRepository policyDataSource_;

        private ISecurityLayer secureStorage_;
        private int policyEncryptionKeyHandle_;

        protected IList<DlpPolicy> userDlpPolicies_;
        protected IList<DlpPolicy> machineDlpPolicies_;

        protected List<object> definitionsToFlush_;
        protected List<RawBytes> definitionDeltas_;
        protected List<PolicyDefinition> fullDefinitions_;

        protected IConfiguration publishConfig_;

        /// <summary>
        /// Not assigned in this class, so it stays false unless a subclass sets it; it gates all
        /// user-side snapshot, signature and definition handling.
        /// </summary>
        protected bool userPoliciesRecieved_;

        /// <summary>
        /// Server values for this pass, compared with the session pool and then saved to it; only a
        /// subclass assigns them after construction, and the snapshots start at 0.
        /// </summary>
        protected int serverSnapshotForUserRequest_;
        protected int serverSnapshotForMachineRequest_;

        protected byte[] serverSignatureForUserRequest_;
        protected byte[] serverSignatureForMachineRequest_;

        private bool userPoliciesUpdated_;
        private bool machinePoliciesUpdated_;

        protected string computerName_;
        protected Common.Policy.AgentVersion agentVersion_;
        protected string clientId_;
        protected Common.Domain.AgentTypes agentType_;
        protected string machineToken_;

        #endregion
    }
}
