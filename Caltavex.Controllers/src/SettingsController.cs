/*
 * Merges the settings policies that apply to this machine and user into one settings body and
 * writes it into the service configuration. It also registers any server certificates the body
 * names and records which policies took effect. The constructor resolves the policy repository and
 * service configuration through dependency injection, subscribes to policy updates and runs one
 * merge at once, so a failing first merge makes construction throw. The instance path and the
 * static HandleDefinitionsDispatcherUrls both pull out the global policy, sort the rest from
 * general to specific and merge them over the global body. Suspend, Resume, Stop and
 * UpdateClusterNodeInfo do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Caltavex.Common;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Cluster;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;

namespace Caltavex {
    public class SettingsController : IAgentController, IStateClient {
        /// <summary>
        /// Taken from dependency injection so the constructor's first merge can run, then replaced
        /// by Init with the configuration the loader passes, which later merges write into.
        /// </summary>
        protected IConfiguration serviceConfig_;
        protected readonly Tracer tracer_;
        private readonly DefaultContollerState state_;

        private IReadOnlyPolicyRepository policyRepository_;

        public SettingsController() {
            tracer_ = Caltavex.Utils.Trace.TracerFactory.GetTracer(typeof (SettingsController));
            // The state starts as Protected, and every merge refreshes its EffectivePolicies.
            state_ = new DefaultContollerState(SecurityFeature, ProtectionStatus.Protected);
            policyRepository_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            policyRepository_.PolicyUpdated += PolicyUpdated_;
            // Must be assigned before the call below, because ProcessPolicies_ reads UserName from
            // it and writes the merged settings into it.
            serviceConfig_ = DIUtils.GetComponent<IConfiguration>("ServiceConfig");

            // Runs the first merge directly; the handler ignores its arguments, so this empty id
            // list and every later update all trigger a full re-merge.
            PolicyUpdated_(null, new PolicyRequestHandler.PolicyUpdatedEventArgs(new uint[0]));
        }

        public virtual void Init(IConfiguration serviceConfig, IConfiguration controllerConfig) {
            serviceConfig_ = serviceConfig;
            tracer_.Info("SettingsPolicyConnector initialized");
        }

        public string Name {
            // Uses the runtime type, so a subclass reports its own name.
            get { return GetType().Name; }
        }

        public string SecurityFeature {
            get { return "$$$settings"; }
        }

        public void UpdateClusterNodeInfo(ClusterNode node) {
        }

        public IClientState GetState() {
            return state_;
        }

        public void Suspend() {
        }

        public void Resume() {
        }

        public void Stop() {
        }

        /// <summary>
        /// Returns the merged ServerHostNames value, or null when policies is null, the value is
        /// not a string, or any step throws, for example when no policy carries the global Id.
        /// Merging may also register server certificates.
        /// </summary>
        public static string HandleDefinitionsDispatcherUrls(IList<DlpPolicy> policies, Tracer tracer)
        {
            if (policies == null)
                return null;

            try
            {
                /*
                 * Retreive all policies from each source: Global, Group, User
                 * There should always be at least the global policy
                 */                                
                List<DlpPolicy> settingPolicies = new List<DlpPolicy>();
                // Filtering into a new list means the removal below never touches the caller's
                // list.
                foreach (DlpPolicy policy in policies)
                    if (policy.HasBody("$$$settings"))
                        settingPolicies.Add(policy);
                DlpPolicy globalPolicy = RemoveGlobalPolicy_(settingPolicies);

                // process group and user policies
                SettingsPolicyBody settings = ProcessPolicies_(globalPolicy, settingPolicies, tracer);
                return settings[SettingsPolicyProperties.DataTunnel.ServerHostNames.ToString()] as string;
            }
            catch (Exception e)
            {
                tracer.Error(e);
                return null;
            }
        }

        void PolicyUpdated_(object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e) {
            try {
                this.ProcessPolicies_();
            } catch (Exception e1) {
                tracer_.Error(e1);
                // Traced and rethrown, so an error in the constructor's first merge leaves the
                // constructor by this path.
                throw;
            }
        }

        protected static void RegisterCertificates_(string certsConcat, string certsThumbsConcat, Tracer tracer) {
            // This String.Compare overload is case-sensitive, so only the exact marker text skips
            // registration.
            if (String.Compare(certsConcat, "Not_Applicable") == 0) {
                // Server Certificate is turned off
                return;
            }

            tracer.Info("Registering server certificates");
            try {
                ArrayList certs = TextUtils.SplitByDelimiter(certsConcat, ";",
                                                             3,
                                                             true);
                ArrayList thumbs = TextUtils.SplitByDelimiter(certsThumbsConcat, ";",
                                                              3,
                                                              true);
                // Each certificate has its own try, so a failure is traced and the rest are still
                // checked; the i-th thumbprint is paired with the i-th certificate.
                for (int i = 0; i < certs.Count; i++) {
                    try {
                        CertificateUtils.CheckCertificate(StoreName.Root, (string) certs[i], (string) thumbs[i], true);
                    } catch (Exception e1) {
                        tracer.Error(e1, "Failed to register a certificate: {0}", (string) certs[i]);
                    }
                }
            } catch (Exception e) {
                // Errors are traced, never thrown, so the merged settings still reach the caller.
                tracer.Error(e, "An error occurred during certificate registration");
            }
        }

        private void ProcessPolicies_() {
            tracer_.Info("Process Policies()");

            // get the global policy
            IList<DlpPolicy> globalPolicies = policyRepository_.GetPolicies(StorageType.PolicyServer, null,
                                                                            "$$$settings");
            // An empty machine list throws, and PolicyUpdated_ traces and rethrows the error.
            if (globalPolicies.Count == 0) {
                throw new Exception("no machine settings policy available");
            }
            // Removes the global policy from globalPolicies itself, so if that list is used below
            // it holds only the other machine policies.
            DlpPolicy globalPolicy = RemoveGlobalPolicy_(globalPolicies);

            // get the group/user policies
            IList<DlpPolicy> groupUserPolicies =
                policyRepository_.GetPolicies(
                    StorageType.LdapServer, 
                    Convert.ToString(serviceConfig_["UserName"]),
                    "$$$settings");

            // Group or user policies, when there are any, replace the machine ones entirely. With
            // zero LDAP policies, the machine list minus the global policy is merged and the
            // result is recorded as Machine.
            IList<DlpPolicy> policies = groupUserPolicies.Count > 0 ? groupUserPolicies : globalPolicies;

            // process group and user policies
            SettingsPolicyBody settings = ProcessPolicies_(globalPolicy, policies, tracer_);

            // Save the result to the service config and notify our serviceConfig_ that there are changes
            serviceConfig_.AcquireModificationLock();
            // The lock is held across both writes and released in finally, so an exception in
            // either write does not leave it held.
            try {
                serviceConfig_.AddAllItems(settings.ToConfig());
                serviceConfig_["globalPolicyBody"] = settings.ToString();
            } finally {
                serviceConfig_.ReleaseModificationLock();
            }

            // The policy type follows the same choice as the list merged above.
            state_.EffectivePolicies = AgentUtils.GetEffectivePolicyList(
                policies,
                "$$$settings",
                groupUserPolicies.Count > 0 ? PolicyTypes.User : PolicyTypes.Machine);
        }

        private static DlpPolicy RemoveGlobalPolicy_(ICollection<DlpPolicy> policies) {
            DlpPolicy globalPolicy = null;
            foreach (DlpPolicy policy in policies) {
                // Takes the first policy whose Id converts to this fixed value; Convert.ToUInt64
                // throws if an Id cannot be converted, ending the search.
                if (Convert.ToUInt64(policy.Id) == 2147482647ul) {
                    globalPolicy = policy;
                    break;
                }
            }

            if (globalPolicy == null) {
                throw new Exception("couldn't find the global settings policy");
            }
            // Removing it from the caller's collection keeps the global body from being merged a
            // second time over itself.
            policies.Remove(globalPolicy);

            return globalPolicy;
        }

        private static SettingsPolicyBody ProcessPolicies_(DlpPolicy globalSettingsPolicy, 
            IList<DlpPolicy> policies, Tracer tracer)
        {
            // sort the policies:
            // 1) global settings
            List<DlpPolicy> sortedPolicies = new List<DlpPolicy>(policies);

            // 2) order the policies from most general to most specific
            DlpPolicyUtils.SortPoliciesFromGeneralToSpecific(sortedPolicies);

            // 3) merge all policies together
            SettingsPolicyBody mergedBody = DlpPolicyUtils.MergeSettingsPolicies(
                (SettingsPolicyBody) globalSettingsPolicy.GetBody("$$$settings"),
                sortedPolicies);

            // trust the server settings
            if (mergedBody.HasItem("ServerCertificate")) {
                // Either value is null when missing or not a string; any exception during
                // registration is caught and traced inside RegisterCertificates_.
                string certs = mergedBody["ServerCertificate"] as string;
                string thumbs = mergedBody["ServerCertificateThumbPrint"] as string;
                RegisterCertificates_(certs, thumbs, tracer);
            }
            return mergedBody;
        }

    }
}
