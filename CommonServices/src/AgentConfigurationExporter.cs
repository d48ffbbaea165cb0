/*
 * Writes the current DLP policies out as XML files each time the policy repository signals an
 * update. The constructor takes the repository from the dependency-injection container and
 * subscribes to its PolicyUpdated event, and Dispose removes that subscription. On each update, if
 * policy output is turned on, the handler makes sure the policies folder exists. It then goes
 * through every security feature name, fetches that feature's policies and writes each one to its
 * own file.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Config;
using Caltavex.Common.Policy;

namespace Caltavex {
    public class AgentConfigurationExporter : IDisposable {
        IReadOnlyPolicyRepository policyDataSource_;
        Tracer tracer_;
        IConfiguration config_;

        public AgentConfigurationExporter(IConfiguration config) {
            policyDataSource_ = DIUtils.GetComponent<IReadOnlyPolicyRepository>();
            tracer_ = TracerFactory.GetTracer(typeof(AgentConfigurationExporter));
            config_ = config;

            // From here on the repository holds a reference to this instance and calls the handler
            // on every update until Dispose runs.
            policyDataSource_.PolicyUpdated += new EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs>(PolicyUpdated_);
        }

        public void Dispose() {
            // A new delegate built from the same instance and method compares equal to the one
            // added, so this removes the subscription.
            policyDataSource_.PolicyUpdated -= new EventHandler<PolicyRequestHandler.PolicyUpdatedEventArgs>(PolicyUpdated_);
        }

        void PolicyUpdated_(object sender, PolicyRequestHandler.PolicyUpdatedEventArgs e) {
            if (!AgentUtils.IsOutputPolicies())
                return;

            tracer_.Info("Exporting policies");
            if (!Directory.Exists(AgentUtils.GetPoliciesFolder())) {
                Directory.CreateDirectory(AgentUtils.GetPoliciesFolder());
            }

            IEnumerable<string> features = SecurityFeatures.GetAllNames();

            foreach (string feature in features) {
                IEnumerable<DlpPolicy> policies = GetPolicies_(feature);
                foreach (DlpPolicy policy in policies) {
                    tracer_.Info("Exporting policy {0}", policy.Name);
                    OutputPolicy_(policy);
                }
            }
        }

        /// <summary>
        /// For each feature, the user's own policies are used; the shared ones are used only when
        /// that list is null or empty, so the two sets are never merged.
        /// </summary>
        IEnumerable<DlpPolicy> GetPolicies_(string feature) {
            IList<DlpPolicy> retVal = policyDataSource_.GetPolicies(
                StorageType.Specific, Convert.ToString(config_[AgentConfigurationKeys.UserName]), feature
            );
            if (retVal != null && retVal.Count > 0)
                return retVal;

            return policyDataSource_.GetPolicies(StorageType.Shared, null, feature);
        }

        static void OutputPolicy_(DlpPolicy policy) {
            WriteToFile_(GetFileName_(policy), policy.ToString());
        }

        /// <summary>
        /// Example: a policy named Block at revision 3 becomes Block_3.xml in the policies folder,
        /// so an export under another feature with the same name and revision writes to the same
        /// file.
        /// </summary>
        static string GetFileName_(DlpPolicy policy) {
            string filename = string.Format(
                "{0}_{1}.xml", policy.Name, policy.Revision);

            return Path.Combine(AgentUtils.GetPoliciesFolder(), filename);
        }


        static void WriteToFile_(string filename, string text) {
            // Passing false overwrites any existing file instead of appending to it.
            using (StreamWriter sw = new StreamWriter(filename, false)) {
                sw.WriteLine(text);
            }
        }

    }
}
