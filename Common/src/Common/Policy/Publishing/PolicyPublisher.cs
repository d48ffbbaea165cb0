using System.Globalization;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Publishing {

    /// <summary>
    /// Runs a policy through the ordered chain of sinks from the provider. Sink failures are
    /// collected per sink name instead of thrown.
    /// </summary>
    public class PolicyPublisher : IPolicyPublisher, IDisposable {
    #region Constants

        public static class ConfigItems {
            public const string PolicyType = "policyType";
            public const string SettingsPolicyBodyString = "globalPolicyBody";
            public const string SaharaInspectionEnabledBoolean = "SaharaInspectionEnabledBoolean";
            public const string ProcessFilteringEnabledBoolean = "ProcessFilteringEnabledBoolean";
            public const string CloudStorageInspectionEnabled = "CloudStorageInspectionEnabled";
            public const string ExternalStorageCustomGroups = "ExternalStorageCustomGroups";
            public const string HardDiskEncryptionEnabledBoolean = "hardDiskEncryptionEnabled";
            public const string ForceEncryptorCrawler = "ForceEncryptorCrawler";
            public const string SuspendedBoolean = "SuspendedBoolean";
            public const string ClusterIdentifierString = "clusterIdentifier";
            public const string LincensedApplicationFeatures = "licensedApplicationFeatures";
            public const string PoliciesDistances = "policiesDistances";
            /// <summary>
            /// Example: "a,1;b,2" holds the pairs (a,1) and (b,2).
            /// </summary>
            public const string PolicyDistanceSeparator = ",";//Separator inside a key-value pair
            public const string ListElementSeparator = ";"; //Separator between key-value pairs
        }
    #endregion

    #region Member Variables

        /// <summary>
        /// Holds log tracer
        /// </summary>
        private Tracer tracer_ = null;
        /// <summary>
        /// Provides the publishing chains used by this publisher.
        /// </summary>
        private IPublishChainProvider chainProvider_ = null;

    #endregion

	    #region Disposable

        public void Dispose() {
        }
	    #endregion

    #region Constructors

        /// <summary>
        /// Instantiates a new PolicyPublisher.
        /// </summary>
        /// <param name="tracer">Log Tracer</param>
        /// <param name="chainProvider">Publishing chain provider</param>
        /// <exception cref="System.ArgumentNullException">One or more provided
        ///     arguments are null.</exception>
        public PolicyPublisher(Tracer tracer, IPublishChainProvider chainProvider) {
            if (tracer == null) {
                throw new ArgumentNullException("tracer");
            }
            if ( chainProvider == null) {
                throw new ArgumentNullException("chainProvider");
            }
            
            // The tracer is cloned under this class's name so its log lines are tagged with it.
            this.tracer_ = tracer.Clone(this.GetType().Name);
            this.chainProvider_ = chainProvider;

        }
    #endregion

    #region Methods

        public IDictionary UnpublishPolicy(IConfiguration config, PolicyPublishTypes type, DlpPolicy policy, out IConfiguration persist) {

            try {
                // Set first so the out parameter is assigned even if validation throws.
                persist = null;
                //1. Validate params

                if (config == null) {
                    throw new ArgumentNullException("config");
                }
                if (policy == null) {
                    throw new ArgumentNullException("policy");
                }

                this.tracer_.Info("Attempting to unpublish policy {0} revision {1} ({2})", policy.Id, policy.Revision, policy.Name);

                // When sending policy to the sensor,
                // we need to verify whether to send user policies (for user sensor)
                // or both user and machine (for machine sensor)      

                // Added this as currently we are sending ONE Policy box, per registration, and is not to be used for the client
                //Policy Type will eventually be needed as External Storage policy  will not have the Machine policy type
                PolicyTypes policyType = (PolicyTypes)config["policyType"];

                Dictionary<PolicyTypes, PublishedPolicy> policies = new Dictionary<PolicyTypes, PublishedPolicy>();

                // Translator is reposibile for verifing whether request is valid
                if ((policyType & PolicyTypes.User) == PolicyTypes.User)
                    policies[PolicyTypes.User] = new PublishedPolicy(policy);

                if ((policyType & PolicyTypes.Machine) == PolicyTypes.Machine)
                    policies[PolicyTypes.Machine] = new PublishedPolicy(policy);

                // A later failure from a sink with the same name overwrites the earlier message.
                IDictionary errors = new HybridDictionary(); // key: name of publish-sink that failed Value: exception message
                IConfiguration persistConfig = new ReadWriteMemoryConfiguration();

                // Get Publlishing Chain
                IList<IPublishSink> publishChain = this.chainProvider_.GetPublishChain(policy, type);

                // Sinks run in chain order. A failing optional sink is recorded and the chain
                // continues. A failing mandatory sink stops all remaining sinks.
                foreach (IPublishSink sink in publishChain) {

                    try {
                        this.tracer_.Debug("Forwarding policies to {0} ...", sink.Name);
                        sink.Unpublish(config, policy, policies, persistConfig);
                    }
                    catch (Exception e) {
                        this.tracer_.Warning(e, "{0} sink {1} failed",
                            sink.IsMandatory ? "Mandatory un-publish" : "Un-publish",
                            sink.Name);

                        errors[sink.Name] = e.Message;
                        if (sink.IsMandatory) {
                            // stop route
                            break;
                        }
                    }
                }

                if (errors.Count > 0) {

                    this.tracer_.Error("{0} errors occured while unpublishing policy {1} revision {2} ({3})",
                        errors.Count,
                        policy.Id,
                        policy.Revision,
                        policy.Name);
                }
                else {

                    this.tracer_.Info("Successfully unpublished policy {0} revision {1} ({2})",
                                            policy.Id,
                                            policy.Revision,
                                            policy.Name);

                }

                // The persisted settings are returned even when some sinks failed. Callers must
                // check the returned errors.
                persist = persistConfig;
                return errors;
            }
            catch (SOperationAbortedException) {
                throw;
            }
            catch (Exception e) {
                this.tracer_.Error(e, "UnpublishPolicy failed");
                throw SOperationAbortedException.FromException(e, Errors.InternalError);
            }

        }

        public IDictionary PublishPolicy(IConfiguration config, PolicyPublishTypes type, DlpPolicy policy, out IConfiguration persist) {
            // Uses the calling thread's current culture as the target culture.
            return this.PublishPolicy(config, type, policy, CultureInfo.CurrentCulture, out persist);
        }

        public IDictionary PublishPolicy(IConfiguration config, PolicyPublishTypes type, DlpPolicy policy, CultureInfo targetCulture, out IConfiguration persist) {

            try {

                persist = null;
                //1. Validate params
                if (config == null) {
                    throw new ArgumentNullException("config");
                }

                if (policy == null) {
                    throw new ArgumentNullException("policy");
                }

                this.tracer_.Info("Attempting to publish policy {0} revision {1} ({2})", policy.Id, policy.Revision, policy.Name);
                // When sending policy to the sensor,
                // we need to verify whether to send user policies (for user sensor)
                // or both user and machine (for machine sensor)      

                // Added this as currently we are sending ONE Policy box, per registration, and is not to be used for the client
                //Policy Type will eventually be needed as External Storage policy  will not have the Machine policy type
                Dictionary<PolicyTypes, PublishedPolicy> policies = new Dictionary<PolicyTypes, PublishedPolicy>();

                PolicyTypes policyType = (PolicyTypes)config["policyType"];
                // Translator is reposibile for verifing whether request is valid
                if ((policyType & PolicyTypes.User) == PolicyTypes.User) {
                    policies[PolicyTypes.User] = new PublishedPolicy(policy);
                }
                if ((policyType & PolicyTypes.Machine) == PolicyTypes.Machine) {
                    policies[PolicyTypes.Machine] = new PublishedPolicy(policy);
                }

                // Same contract as in UnpublishPolicy: the key is the failing sink's name and the
                // value is its exception message.
                IDictionary errors = new HybridDictionary(); // key: name of publish-sink that failed Value: exception message
                IConfiguration persistConfig = new ReadWriteMemoryConfiguration();

                // Get Publlishing Chain
                IList<IPublishSink> publishChain = this.chainProvider_.GetPublishChain(policy, type);

                // Same ordering rule as for unpublishing: only a mandatory sink's failure stops
                // the chain.
                foreach (IPublishSink sink in publishChain) {

                    try {
                        this.tracer_.Debug("Forwarding policies to {0} ...", sink.Name);
                        sink.Publish(config, policy, policies, targetCulture, persistConfig);
                    }
                    catch (Exception e) {
                        this.tracer_.Warning(e, "{0} sink {1} failed",
                            sink.IsMandatory ? "Mandatory publish" : "Publish",
                            sink.Name);

                        errors[sink.Name] = e.Message;
                        if (sink.IsMandatory) {
                            // stop route
                            break;
                        }
                    }
                }

                if (errors.Count > 0) {

                    this.tracer_.Error("{0} errors occured while publishing policy {1} revision {2} ({3})",
                        errors.Count,
                        policy.Id,
                        policy.Revision,
                        policy.Name);
                }
                else {

                    this.tracer_.Info("Successfully published policy {0} revision {1} ({2})",
                                            policy.Id,
                                            policy.Revision,
                                            policy.Name);

                }

                persist = persistConfig;
                return errors;
            }
            catch (SOperationAbortedException) {
                throw;
            }
            catch (Exception e) {
                this.tracer_.Error(e, "PublishPolicy failed");
                throw SOperationAbortedException.FromException(e, Errors.InternalError);
            }
        }
    #endregion
    }
}
