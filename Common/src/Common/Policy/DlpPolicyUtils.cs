/*
 * Static helpers over DLP policies. They merge settings bodies, work out and trim feature flags,
 * check policies against licensing, read rule definitions through a policy manager, and read or
 * rewrite small XML documents kept in settings and legacy policy bodies. Most helpers take a
 * DlpPolicy and pick one feature body by its SecurityFeatures name. They then either wrap the
 * body's legacy text in a SecurityPolicyFormatter to query or change device and file-type
 * security, or find the body's security-rule definition and load its items through IPolicyManager.
 * License checks take a fast path when every relevant feature is licensed; otherwise they walk the
 * policy's rules and predicates recursively and fail only where an unlicensed feature is actually
 * used. The flags from GetFeaturesImpliedByPublishedPolicy can be narrowed for an agent with
 * AdjustPolicyFeaturesByAgentInfo and AdjustFeaturesToAgentCapabilities.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Caltavex.Common.Domain;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Xml;

#endregion

namespace Caltavex.Common.Policy
{
    /// <summary>
    /// Holds no mutable state: the static fields are read-only tag names and one constant prefix,
    /// so each method depends only on its arguments and the objects they reach.
    /// </summary>
    public static class DlpPolicyUtils
    {
        #region Constants

        /// <summary>
        /// Root element name of the search-provider argument XML.
        /// WriteSearchProviderArgsFromFingerPrintsRule writes it, but the reader only uses
        /// DocumentElement, so the root name is not checked when reading.
        /// </summary>
        public static readonly string FingerprintsArgsRootTag = "Configuration";
        /// <summary>
        /// Child of the root that holds the fingerprint configuration as inner XML. The writer and
        /// the reader both find it by this name, so renaming it stops stored arguments from being
        /// read back.
        /// </summary>
        public static readonly string FingerprintsConfigTag = "FPConfig";
        /// <summary>
        /// Container element for scan roots; the reader collects every ScanRootPathTag element
        /// below it through GetElementsByTagName.
        /// </summary>
        public static readonly string ScanRootPathsTag = "RootPaths";
        public static readonly string ScanRootPathTag = "Path";

        /// <summary>
        /// A security-rule definition in a feature body is found by a key that starts with this
        /// prefix. GetAllPolicySecurityRulesReferences and GetAllPolicySecurityRules take the first
        /// such key in dictionary enumeration order.
        /// </summary>
        private const string SecurityRulesDefinitionPrefix = "$7-^$SecRules";

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a clone of the global settings body with each specific policy's settings body
        /// applied through FillFromConfig, in list order. Policies without a settings body are
        /// skipped. All changes go to the clone that is returned. Only globalBody is guarded
        /// against null, but enumerating a null specificPolicies would throw as well.
        /// </summary>
        public static SettingsPolicyBody MergeSettingsPolicies(SettingsPolicyBody globalBody,
            IList<DlpPolicy> specificPolicies)
        {
            ArgumentGuard.NotNull(globalBody, "globalBody");
            var merged = (SettingsPolicyBody)globalBody.Clone();
            foreach (var p in specificPolicies)
            {
                var specificBody = (SettingsPolicyBody)p.GetBody(SecurityFeatures.SETTINGS);

                // A null GetBody result means the policy has no settings body and contributes
                // nothing to the merge.
                if (specificBody != null)
                {
                    // Round-tripping through ToConfig lets FillFromConfig copy the specific body's
                    // values into the merged clone. When the list comes from
                    // SortPoliciesFromGeneralToSpecific, the most specific policy is applied last.
                    merged.FillFromConfig(specificBody.ToConfig());
                }
            }
            return merged;
        }

        /// <summary>
        /// Combines the encryptor policies' actions for the Internal built-in storage group into
        /// one result. The first Allow wins at once; otherwise the result is Encrypt if any policy
        /// asks for it, and otherwise NotDefined. For example, [Encrypt, NotDefined, Allow] gives
        /// Allow and [NotDefined, Encrypt] gives Encrypt. Policies without an encryptor body are
        /// ignored.
        /// </summary>
        public static SecurityActions GetHdeSecurityAction(IList<DlpPolicy> policies)
        {
            SecurityActions res = SecurityActions.NotDefined;
            foreach (var p in policies)
            {
                var encryptorBody = (EncryptorPolicyBody)p.GetBody(SecurityFeatures.ENCRYPTOR);
                if (encryptorBody != null)
                {
                    // The formatter is built from the encryptor body's text and is only read here,
                    // never written back.
                    SecurityPolicyFormatter formatter = new SecurityPolicyFormatter(encryptorBody.ToString());

                    SecurityActions action = formatter
                        .GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Internal);
                    // Encrypt is only recorded while Allow returns immediately, so an Allow in any
                    // later policy overrides an Encrypt seen earlier.
                    if (action == SecurityActions.Allow)
                    {
                        return SecurityActions.Allow;
                    }
                    if (action == SecurityActions.Encrypt)
                    {
                        res = SecurityActions.Encrypt;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Applies the same Internal-group action to each protector policy in order. The first
        /// policy without a protector body throws ArgumentException, and the policies before it
        /// have already been changed.
        /// </summary>
        public static void SetProtectorHdeSecurityAction(SecurityActions hdeSecurityAction,
            IEnumerable<DlpPolicy> protectorPolicies)
        {
            foreach (var p in protectorPolicies)
            {
                SetProtectorHdeSecurityAction(hdeSecurityAction, p);
            }
        }

        /// <summary>
        /// Rewrites one protector policy so that its Internal built-in storage group uses
        /// hdeSecurityAction; the rest of the legacy body is kept as the formatter reproduces it.
        /// </summary>
        public static void SetProtectorHdeSecurityAction(SecurityActions hdeSecurityAction,
            DlpPolicy protectorPolicy)
        {
            var protectBody = (ProtectorPolicyBody)protectorPolicy.GetBody(SecurityFeatures.PROTECTOR);
            // A non-protector policy is rejected before anything is changed.
            if (protectBody == null)
            {
                throw new ArgumentException("input policy is not a protector policy");
            }

            SecurityPolicyFormatter formatter = new SecurityPolicyFormatter(protectBody.GetLegacyBody());
            formatter.SetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Internal, hdeSecurityAction);
            // The formatter edits only its own text, so the change takes effect only through this
            // SetBody call. The call replaces the whole protector body with a new one stamped with
            // ProtectorPolicyBody.Version.
            protectorPolicy.SetBody(SecurityFeatures.PROTECTOR,
                new ProtectorPolicyBody(formatter.ToString()), ProtectorPolicyBody.Version);
        }

        /// <summary>
        /// Sorts the list in place: larger Distance comes first, and among equal distances lower
        /// Priority comes first. For example, (Distance 2, Priority 5), (Distance 0, Priority 1)
        /// and (Distance 2, Priority 1) end up as (2,1), (2,5), (0,1). List.Sort is not stable, so
        /// items that tie on both keys may come out in any order.
        /// </summary>
        public static void SortPoliciesFromGeneralToSpecific(List<DlpPolicy> policies)
        {
            policies.Sort(delegate(DlpPolicy x, DlpPolicy y) {
                if (x.Distance != y.Distance) {
                    // Comparing y against x, rather than x against y, gives descending Distance.
                    return y.Distance.CompareTo(x.Distance);
                }
                return x.Priority.CompareTo(y.Priority);
            });
        }

        /// <summary>
        /// Finds the channel of a data security rule by walking its predicate tree depth-first. For
        /// an application-group channel, the group's value id comes back in appGroupId; otherwise
        /// appGroupId is null. Returns null when no Channel context predicate exists.
        /// </summary>
        public static Channels? GetSecurityRuleChannel(DataSecurityRule rule, out object appGroupId)
        {
            return GetComplexPredicateChannel_(rule.Predicate, out appGroupId);
        }

        /// <summary>
        /// A rule with no predicate, or a predicate without children, needs no license, and every
        /// rule passes when content-based classification is licensed. Otherwise each top-level
        /// child must pass ValidatePredicateLicense, which recurses back here through tag
        /// predicates.
        /// </summary>
        public static bool ValidateClassificationLicense(ClassificationRule rule, ILicensingInfo licensingInfo)
        {
            if (rule == null || rule.Predicate == null || rule.Predicate.Children.Count == 0)
            {
                return true;
            }

            // Checking the license here returns early without walking the predicate tree at all.
            if (licensingInfo.IsFeatureEnabled(ApplicationFeatures.ContentBasedDataClassification.ToString()))
            {
                return true;
            }

            foreach (BasePredicate child in rule.Predicate.Children)
            {
                if (!ValidatePredicateLicense(child, licensingInfo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether a predicate can be used without the content-based classification
        /// license. Token predicates cannot, tag predicates depend on their classification rule,
        /// complex predicates need every child to pass, and any other type passes. A null predicate
        /// passes.
        /// </summary>
        public static bool ValidatePredicateLicense(BasePredicate predicate, ILicensingInfo licensingInfo)
        {
            if (predicate == null)
            {
                return true;
            }
            if (licensingInfo.IsFeatureEnabled(ApplicationFeatures.ContentBasedDataClassification.ToString()))
            {
                return true;
            }

            switch (predicate.Type)
            {
                case PredicateTypes.Tokens:
                    return false;

                case PredicateTypes.Tags:
                    // The recursion runs through ValidateClassificationLicense, so a tag whose
                    // rule contains token predicates fails as well.
                    return ValidateClassificationLicense(((TagPredicate)predicate).Rule, licensingInfo);

                case PredicateTypes.Complex:
                    var complexPred = (ComplexPredicate)predicate;
                    foreach (BasePredicate child in complexPred.Children)
                    {
                        if (!ValidatePredicateLicense(child, licensingInfo))
                        {
                            return false;
                        }
                    }

                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Collects the application features a published policy needs by OR-ing one flag per
        /// feature body; settings and protector-agent bodies both map to BuiltIn. A protector body
        /// also adds MediaEncryption, ProtectorFileShadowing and RedirectedStorage when its legacy
        /// body uses them. Any body whose inline definitions include tokenization rules or token
        /// predicates adds ContentBasedDataClassification. For example, settings and protector
        /// bodies with one device group set to Encrypt give BuiltIn | Protector | MediaEncryption.
        /// </summary>
        public static ApplicationFeatures GetFeaturesImpliedByPublishedPolicy(DlpPolicy policy)
        {
            ApplicationFeatures res = ApplicationFeatures.None;

            // DlpPolicy enumerates its feature bodies. Each body is examined on its own, and flags
            // are only ever added, never removed.
            foreach (BasePolicyBody policyBody in policy)
            {
                if (policyBody.FeatureName == SecurityFeatures.DISCOVERY)
                {
                    res = res | ApplicationFeatures.Discoverer;
                }
                else if (policyBody.FeatureName == SecurityFeatures.ENCRYPTOR)
                {
                    res = res | ApplicationFeatures.Encryptor;
                }
                else if (policyBody.FeatureName == SecurityFeatures.INSPECTOR)
                {
                    res = res | ApplicationFeatures.InspectorEndpoint;
                }
                else if (policyBody.FeatureName == SecurityFeatures.SETTINGS)
                {
                    res = res | ApplicationFeatures.BuiltIn; 
                }
                else if(policyBody.FeatureName == SecurityFeatures.PROTECTOR_AGENT)
                {
                    res = res | ApplicationFeatures.BuiltIn; 
                }
                else if (policyBody.FeatureName == SecurityFeatures.PROTECTOR)
                {
                    res = res | ApplicationFeatures.Protector;

                    var formatter = new SecurityPolicyFormatter(policyBody.GetLegacyBody());

                    if (IsMediaEncryptionRequired_(formatter))
                    {
                        res = res | ApplicationFeatures.MediaEncryption;
                    }

                    if (IsProtectorFileShadowingRequired_(formatter))
                    {
                        res = res | ApplicationFeatures.ProtectorFileShadowing;
                    }

                    if (IsProtectorRedirectedStorageRequired_(formatter))
                    {
                        res = res | ApplicationFeatures.RedirectedStorage;
                    }
                }

                // Inline definitions are checked for every body type. The break stops at the first
                // hit within this body, since the flag is already set.
                foreach (PolicyDefinition def in policyBody.InlineDefinitions)
                {
                    if ((def.Name == ReservedDefinitions.TokenizationRules.ToString()) || (def.Name == ReservedDefinitions.TokenPredicates.ToString()))
                    {
                        res = res | ApplicationFeatures.ContentBasedDataClassification;
                        break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Changes flags only for Mac agents: Protector becomes ProtectorMac with MediaEncryption
        /// dropped, and Discoverer becomes DiscovererMac. For example, Protector | MediaEncryption
        /// | Discoverer | BuiltIn becomes ProtectorMac | DiscovererMac | BuiltIn. MediaEncryption
        /// is removed only when Protector was present.
        /// </summary>
        public static ApplicationFeatures AdjustPolicyFeaturesByAgentInfo(AgentTypes agentTypes, AgentVersion agentVersion, ApplicationFeatures features)
        {
            if (agentTypes != AgentTypes.Mac)
                return features;

            // Comparing the masked value with 0 tests whether the Protector bit is set in the flag
            // combination.
            if (0 != (features & ApplicationFeatures.Protector))
            {
                features = features & ~ApplicationFeatures.Protector;
                features = features & ~ApplicationFeatures.MediaEncryption;
                features = features | ApplicationFeatures.ProtectorMac;
            }
            if (0 != (features & ApplicationFeatures.Discoverer))
            {
                features = features & ~ApplicationFeatures.Discoverer;
                features = features | ApplicationFeatures.DiscovererMac;
            }

            return features;
        }

        /// <summary>
        /// Removes the features the agent version cannot handle, then for Mac agents keeps only
        /// BuiltIn, ContentBasedDataClassification, ProtectorMac and DiscovererMac. The version
        /// checks are independent and cumulative: each threshold that agentVersion falls below
        /// removes its own flags. For example, an agent below V5_3 and V6_0 but not below V5_2
        /// loses DataBackup and MobileAuthorization and keeps SdeZonePattern.
        /// </summary>
        public static ApplicationFeatures AdjustFeaturesToAgentCapabilities(AgentTypes agentType, AgentVersion agentVersion,
            ApplicationFeatures features)
        {
            if (agentVersion < AgentVersion.V6_1)
            {
                features = features & ~(ApplicationFeatures.QuarantineCommand);
            }

            if (agentVersion < AgentVersion.V6_0_10) 
            {
                features = features & ~(ApplicationFeatures.MediaEncryption);
                features = features & ~(ApplicationFeatures.ContentBasedDataClassification);
            }

            if (agentVersion < AgentVersion.V6_0) 
            {
                features = features & ~(ApplicationFeatures.MobileAuthorization);
            }

            if (agentVersion < AgentVersion.V5_3) 
            {
                features = features & ~(ApplicationFeatures.DataBackup);             
            }

            if (agentVersion < AgentVersion.V5_2) 
            {
                features = features & ~(ApplicationFeatures.SdeZonePattern);
            }

            if (agentVersion < AgentVersion.V5_1) 
            {
                features = features & ~(ApplicationFeatures.TrayIconNotificationBubble);
                features = features & ~(ApplicationFeatures.KeyboardMonitoring);
                features = features & ~(ApplicationFeatures.PrinterMonitoring);
            }

            if (agentVersion < AgentVersion.V5) 
            {
                features = features & ~(ApplicationFeatures.MiscCommandsSupport);
                features = features & ~(ApplicationFeatures.Discoverer);
                features = features & ~(ApplicationFeatures.ProtectorFileShadowing);
                features = features & ~(ApplicationFeatures.RedirectedStorage);
                features = features & ~(ApplicationFeatures.DiscovererMac);
            }

            if (agentType == AgentTypes.Mac) 
            {
                // The Mac mask runs after the version checks, so it can only narrow the result.
                // Protector, Discoverer and MediaEncryption never get through it; to be kept for a
                // Mac agent, they must already be mapped to the Mac flags, as
                // AdjustPolicyFeaturesByAgentInfo does.
                features = features & (ApplicationFeatures.BuiltIn | ApplicationFeatures.ContentBasedDataClassification | ApplicationFeatures.ProtectorMac | ApplicationFeatures.DiscovererMac);
            }

            return features;
        }

        /// <summary>
        /// Dispatches the license check by policy category. Any category other than the five
        /// handled here passes without a check.
        /// </summary>
        public static bool ValidatePolicyLicense(DlpPolicy policy, PolicyCategory category, ILicensingInfo licensingInfo,
            IPolicyManager policyManager)
        {
            switch (category)
            {
                case PolicyCategory.Protector:
                    return ValidatePolicyLicenseProtector_(policy, licensingInfo);
                case PolicyCategory.Encryptor:
                    return ValidatePolicyLicenseEncryptor_(policy, licensingInfo);
                case PolicyCategory.DataControl:
                    return ValidatePolicyLicenseInspector_(policy, licensingInfo, policyManager);
                case PolicyCategory.Discovery:
                    return ValidatePolicyLicenseDiscovery_(policy, licensingInfo, policyManager);
                case PolicyCategory.Mobile:
                    return ValidatePolicyLicenseMobile_(policy, licensingInfo, policyManager);
            }

            return true;
        }
        /// <summary>
        /// Loads every item of the classification-rules definition across all chunks and wraps each
        /// one in a ClassificationRule, keeping the returned order.
        /// </summary>
        public static IList<ClassificationRule> GetAllClassificationRules(IPolicyManager policyManager)
        {
            IList<DefItem> classificationRules = GetAllItems_(ReservedDefinitions.ClassificationRules, policyManager);
            var res = new List<ClassificationRule>(classificationRules.Count);
            foreach (DefItem classification in classificationRules)
            {
                res.Add(new ClassificationRule(classification));
            }
            return res;
        }

        /// <summary>
        /// Loads every context-predicate item across all chunks and wraps each one in a
        /// ContextPredicate, keeping the returned order.
        /// </summary>
        public static IList<ContextPredicate> GetAllContextPredicates(IPolicyManager policyManager)
        {
            IList<DefItem> contextPredicates = GetAllItems_(ReservedDefinitions.ContextPredicates, policyManager);
            var res = new List<ContextPredicate>(contextPredicates.Count);
            foreach (DefItem contextPredicate in contextPredicates)
            {
                res.Add(new ContextPredicate(contextPredicate));
            }
            return res;
        }
        /// <summary>
        /// Returns named predicates in the order token, context, complex. Token predicates are
        /// included only when content-based classification is licensed, and the private helpers
        /// leave out items with an empty name.
        /// </summary>
        public static IList<BasePredicate> GetAllNamedPredicates(IPolicyManager policyManager, ILicensingInfo licensingInfo)
        {
            var res = new List<BasePredicate>();

            if (licensingInfo.IsFeatureEnabled(ApplicationFeatures.ContentBasedDataClassification.ToString()))
            {
                res.AddRange(GetAllNamedTokenPredicates_(policyManager));
            }

            res.AddRange(GetAllNamedContextPredicates_(policyManager));
            res.AddRange(GetAllNamedComplexPredicates_(policyManager));
            return res;
        }

        /// <summary>
        /// Each CreateNew method asks the policy manager for the metadata of one reserved
        /// definition, passing null as the second argument, and wraps it in a new object of the
        /// matching rule or predicate type.
        /// </summary>
        public static TokenizationRule CreateNewTokenizationRule(IPolicyManager policyManager)
        {
            var definition = policyManager.GetDefMetadata(ReservedDefinitions.TokenizationRules, null);
            return new TokenizationRule(definition);
        }

        public static ClassificationRule CreateNewClassificationRule(IPolicyManager policyManager)
        {
            var definition = policyManager.GetDefMetadata(ReservedDefinitions.ClassificationRules, null);
            return new ClassificationRule(definition);
        }

        public static DataSecurityRule CreateNewDataSecurityRule(IPolicyManager policyManager)
        {
            var definition = policyManager.GetDefMetadata(ReservedDefinitions.DataSecurityRules, null);
            return new DataSecurityRule(definition);
        }

        public static TokenPredicate CreateNewTokenPredicate(IPolicyManager policyManager)
        {
            var definition = policyManager.GetDefMetadata(ReservedDefinitions.TokenPredicates, null);
            return new TokenPredicate(definition);
        }

        public static ComplexPredicate CreateNewComplexPredicate(IPolicyManager policyManager)
        {
            var definition = policyManager.GetDefMetadata(ReservedDefinitions.ComplexPredicates, null);
            return new ComplexPredicate(definition);
        }

        public static ContextPredicate CreateNewContextPredicate(IPolicyManager policyManager)
        {
            var definition = policyManager.GetDefMetadata(ReservedDefinitions.ContextPredicates, null);
            return new ContextPredicate(definition);
        }

        /// <summary>
        /// Returns null when the policy has no body for the feature. Otherwise returns the first
        /// definition whose name starts with prefix, with its recorded modifications cleared.
        /// </summary>
        public static PolicyDefinition GetPolicyDefinition(DlpPolicy policy, string feature, string prefix)
        {
            BasePolicyBody body = policy.GetBody(feature);
            if (body == null)
                return null;

            return GetPolicyDefinition(body, prefix);
        }

        /// <summary>
        /// Sets clearModifications to true, so a lookup through this overload also discards the
        /// definition's recorded modifications.
        /// </summary>
        public static PolicyDefinition GetPolicyDefinition(BasePolicyBody body, string prefix)
        {
            return GetPolicyDefinition(body, prefix, true);
        }

        /// <summary>
        /// Scans definition keys in dictionary enumeration order and returns the first that starts
        /// with prefix, or null. When clearModifications is true, the ModificationsDescriptor of
        /// the definition taken from the body is cleared as a side effect.
        /// </summary>
        public static PolicyDefinition GetPolicyDefinition(BasePolicyBody body, string prefix, bool clearModifications)
        {
            foreach (string defName in body.Definitions.Keys)
            {
                if (defName.StartsWith(prefix))
                {
                    var def = body.Definitions[defName];
                    if (clearModifications)
                        def.ModificationsDescriptor.Clear();
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the reference to the security rule whose top-level Channel context predicate
        /// names the given channel, or null. Nested complex predicates are not searched, and
        /// predicates drawn from the application-groups repository are skipped. The outer loop
        /// continues after a match, so when several rules match, the last one is returned.
        /// </summary>
        public static DefItemRef GetPolicySecurityRuleRefByChannel(DlpPolicy policy, Channels channel, IPolicyManager policyManager)
        {
            DefItemRef securityReference = null;
            IList<DefItemRef> references = GetAllPolicySecurityRulesReferences(policy, policyManager);

            foreach (var reference in references)
            {
                DataSecurityRule securityRule = new DataSecurityRule(reference.TargetItem);
                foreach(var node in securityRule.Predicate.Children)
                {
                    if (PredicateTypes.Context == node.Type)
                    {
                        ContextPredicate channelPred = node as ContextPredicate;
                        // Skips another context parameter, an empty value list, or values drawn
                        // from the application-groups repository, which are not Channels names.
                        if (channelPred.ContextParameter != "Channel" || channelPred.Values == null || channelPred.Values.Count == 0 || CompareIds(channelPred.ParameterValuesDefinition.Id, ReservedDefinitions.ApplicationGroupsRepository))
                        {
                            continue;
                        }
                        // Only the first value is read. Enum.Parse here is case-sensitive and
                        // throws ArgumentException for a name that is not a Channels member.
                        Channels ruleChannel = (Channels)Enum.Parse(typeof(Channels), channelPred.Values[0].Value);
                        if (ruleChannel == channel)
                        {
                            securityReference = reference;
                            // This break leaves only the loop over predicates; the loop over
                            // references continues.
                            break;
                        }
                    }
                }
            }

            return securityReference;
        }

        /// <summary>
        /// Uses the inspector body, or else the discovery body, and throws ArgumentException when
        /// the policy has neither. The first definition key with the security-rules prefix
        /// identifies the rule definition; if there is none, an empty list is returned. Only the
        /// first chunk is read, up to UInt16.MaxValue items, and each item is wrapped in a
        /// DefItemRef.
        /// </summary>
        public static IList<DefItemRef> GetAllPolicySecurityRulesReferences(DlpPolicy policy, IPolicyManager policyManager)
        {
            BasePolicyBody policyBody = null;
            if (policy.HasBody(SecurityFeatures.INSPECTOR))
            {
                policyBody = policy.GetBody(SecurityFeatures.INSPECTOR);
            }
            else if (policy.HasBody(SecurityFeatures.DISCOVERY))
            {
                policyBody = policy.GetBody(SecurityFeatures.DISCOVERY);
            }

            if (policyBody == null)
            {
                throw new ArgumentException("policy is not an Inspector Policy");
            }

            PolicyDefinition def = null;
            foreach (String defName in policyBody.Definitions.Keys)
            {
                if (defName.StartsWith(SecurityRulesDefinitionPrefix))
                {
                    def = policyBody.Definitions[defName];
                    break;
                }
            }

            if (def == null)
            {
                return new List<DefItemRef>();
            }
            bool hasMoreChunks;
            uint defRevision;
            PolicyDefinition definitionNode;
            IList<DefItem> securityRules = policyManager.GetAllDefItemsFirstChunk(def.Id, UInt16.MaxValue, null, out hasMoreChunks, out defRevision, out definitionNode);

            var res = new List<DefItemRef>(securityRules.Count);
            foreach (DefItem securityRule in securityRules)
            {
                var securityReference = new DefItemRef(securityRule);
                res.Add(securityReference);
            }

            return res;
        }

        /// <summary>
        /// Same lookup as GetAllPolicySecurityRulesReferences, but it also accepts protector and
        /// mobile bodies, checked in the order inspector, discovery, protector, mobile. Each item
        /// is returned as a DataSecurityRule built from its DefItemRef target.
        /// </summary>
        public static IList<DataSecurityRule> GetAllPolicySecurityRules(DlpPolicy policy, IPolicyManager policyManager)
        {
            BasePolicyBody policyBody = null;
            if (policy.HasBody(SecurityFeatures.INSPECTOR))
            {
                policyBody = policy.GetBody(SecurityFeatures.INSPECTOR);
            }
            else if (policy.HasBody(SecurityFeatures.DISCOVERY))
            {
                policyBody = policy.GetBody(SecurityFeatures.DISCOVERY);
            }
            else if (policy.HasBody(SecurityFeatures.PROTECTOR))
            {
                policyBody = policy.GetBody(SecurityFeatures.PROTECTOR);
            }
            else if (policy.HasBody(SecurityFeatures.MOBILE))
            {
                policyBody = policy.GetBody(SecurityFeatures.MOBILE);
            }

            if (policyBody == null)
            {
                throw new ArgumentException("policy is not an Inspector Policy");
            }

            PolicyDefinition def = null;
            foreach (String defName in policyBody.Definitions.Keys)
            {
                if (defName.StartsWith(SecurityRulesDefinitionPrefix))
                {
                    def = policyBody.Definitions[defName];
                    break;
                }
            }

            if (def == null)
            {
                return new List<DataSecurityRule>();
            }
            bool hasMoreChunks;
            uint defRevision;
            PolicyDefinition definitionNode;
            IList<DefItem> securityRules = policyManager.GetAllDefItemsFirstChunk(def.Id, UInt16.MaxValue, null, out hasMoreChunks, out defRevision, out definitionNode);
           
            DefItemRef securityReference;
            var res = new List<DataSecurityRule>(securityRules.Count);
            foreach (DefItem securityRule in securityRules)
            {
                securityReference = new DefItemRef(securityRule);
                res.Add(new DataSecurityRule(securityReference.TargetItem));
            }
            return res;
        }

        /// <summary>
        /// A policy counts as new when its Id is null.
        /// </summary>
        public static bool IsNew(DlpPolicy policy)
        {
            return policy.Id == null;
        }

        /// <summary>
        /// An item counts as new when its Id is null.
        /// </summary>
        public static bool IsNew(DefItem obj)
        {
            return obj.Id == null;
        }

        /// <summary>
        /// Compares two ids as numbers after converting each with Convert.ToUInt64, so ids of
        /// different types can match: the int 5 and the string "5" both become 5. A
        /// ReservedDefinitions member converts to its underlying number the same way. A null on
        /// either side, or a value that cannot be converted, such as a negative number or
        /// non-numeric text, gives false instead of throwing.
        /// </summary>
        public static bool CompareIds(object x, object y)
        {
            if (x == null || y == null)
                return false;

            try
            {
                return System.Convert.ToUInt64(x) == System.Convert.ToUInt64(y);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the classification rule of the first tag predicate directly under the rule's
        /// predicate, or null. Unlike the overload that takes an id, it does not look inside
        /// complex children.
        /// </summary>
        public static ClassificationRule GetSecurityRuleClassification(DataSecurityRule rule)
        {
            foreach (var node in rule.Predicate.Children)
            {
                if (node.Type == PredicateTypes.Tags)
                {
                    return ((TagPredicate)node).Rule;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches direct children and one level inside complex children for a tag predicate whose
        /// rule id matches classificationId through CompareIds. Deeper nesting is not searched, and
        /// null is returned when nothing matches.
        /// </summary>
        public static ClassificationRule GetSecurityRuleClassification(DataSecurityRule rule, object classificationId)
        {
            foreach (var node in rule.Predicate.Children)
            {
                if (node.Type == PredicateTypes.Tags && CompareIds(((TagPredicate)node).Rule.Id, classificationId))
                {
                    return ((TagPredicate)node).Rule;
                }
                if (node.Type == PredicateTypes.Complex)
                {
                    var node_ = (ComplexPredicate)node;
                    foreach (var node2 in node_.Children)
                    {
                        if (node2.Type == PredicateTypes.Tags && CompareIds(((TagPredicate)node2).Rule.Id, classificationId))
                            return ((TagPredicate)node2).Rule;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the classification rules of tag predicates at the top level and one level
        /// inside complex predicates, in tree order. Duplicates are kept.
        /// </summary>
        public static IList<ClassificationRule> GetSecurityRuleClassifications(DataSecurityRule rule)
        {
            var res = new List<ClassificationRule>();

            foreach (var node in rule.Predicate.Children)
            {
                if (node.Type == PredicateTypes.Tags)
                {
                    res.Add(((TagPredicate)node).Rule);
                }
                else if (node.Type == PredicateTypes.Complex)
                {
                    var node_ = (node as ComplexPredicate);
                    foreach (var node2 in node_.Children)
                    {
                        if (node2.Type == PredicateTypes.Tags)
                        {
                            res.Add(((TagPredicate)node2).Rule);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Serialises a fingerprint configuration and its scan roots into Configuration, FPConfig
        /// and RootPaths elements that ReadSearchProviderArgsFromFingerPrintsRule parses back.
        /// fpConfig.ToString() is set as inner XML, so it must be well-formed markup or the
        /// assignment throws XmlException.
        /// </summary>
        public static string WriteSearchProviderArgsFromFingerPrintsRule(FingerPrintsConfig fpConfig, ICollection<String> rootPaths)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            XmlElement rootNode = doc.CreateElement(FingerprintsArgsRootTag);
            doc.AppendChild(rootNode);


            XmlElement configNode = doc.CreateElement(FingerprintsConfigTag);
            rootNode.AppendChild(configNode);
            configNode.InnerXml = fpConfig.ToString();

            XmlElement rootPathsNode = doc.CreateElement(ScanRootPathsTag);
            rootNode.AppendChild(rootPathsNode);

            foreach (string rootPath in rootPaths)
            {
                XmlElement pathNode = doc.CreateElement(ScanRootPathTag);
                rootPathsNode.AppendChild(pathNode);
                // Each path is escaped with XmlEscape before being set as inner XML, so characters
                // such as & or < in a path do not break the document.
                pathNode.InnerXml = rootPath.XmlEscape();
            }

            return rootNode.ToString(true);
        }

        /// <summary>
        /// Parses the arguments stored in the tokenization rule's SearchProviderArgs.
        /// </summary>
        public static FingerPrintsConfig ReadSearchProviderArgsFromFingerPrintsRule(TokenizationRule rule, out IList<string> rootPaths)
        {
            String args = rule.SearchProviderArgs;
            return ReadSearchProviderArgsFromFingerPrintsRule(args, out rootPaths);
        }

        /// <summary>
        /// Parses the argument XML back into a FingerPrintsConfig and a list of root paths. Any
        /// exception while loading or reading the elements is rethrown as an
        /// SOperationAbortedException with Errors.InvalidData.
        /// </summary>
        public static FingerPrintsConfig ReadSearchProviderArgsFromFingerPrintsRule(String args, out IList<String> rootPaths)
        {
            
            try
            {
                XmlDocument doc = XmlUtils.LoadXml(args);
                XmlElement configNode = doc.DocumentElement.GetFirstMatchingChildXmlElement(FingerprintsConfigTag);
                var res = new FingerPrintsConfig(configNode.InnerXml);

                XmlElement rootPathsNode = doc.DocumentElement.GetFirstMatchingChildXmlElement(ScanRootPathsTag);

                rootPaths = new List<String>();
                // GetElementsByTagName matches Path elements at any depth below RootPaths, in
                // document order.
                foreach (XmlNode pathNode in rootPathsNode.GetElementsByTagName(ScanRootPathTag))
                {
                    // XmlDecodeValue pairs with the XmlEscape call the writer applies to each
                    // path.
                    rootPaths.Add(pathNode.InnerText.XmlDecodeValue());
                }
                return res;
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.InvalidData,
                    "The received rule is not a valid Data fingerprinting rule");
            }
        }

        /// <summary>
        /// Removes each item from def by first setting the item's Definition to def, replacing
        /// whatever definition it carried, and then calling RemoveFromDefinition. Both arguments
        /// are guarded against null.
        /// </summary>
        public static void RemoveDefItemsFromDef(IList<DefItem> itemsToRemove, PolicyDefinition def)
        {
            ArgumentGuard.NotNull(itemsToRemove, "itemsToRemove");
            ArgumentGuard.NotNull(def, "def");
            foreach (DefItem item in itemsToRemove)
            {
                item.Definition = def;
                item.RemoveFromDefinition();
            }
        }

        /// <summary>
        /// Removes each item through the definition it already holds; only the list itself is
        /// guarded against null.
        /// </summary>
        public static void RemoveDefItemsFromDef(IList<DefItem> itemsToRemove)
        {
            ArgumentGuard.NotNull(itemsToRemove, "itemsToRemove");
            foreach (DefItem item in itemsToRemove)
            {
                item.RemoveFromDefinition();
            }
        }

        /// <summary>
        /// Searches a definition's items for an exact name, fetching 1000 at a time: the first
        /// chunk comes from GetAllDefItemsFirstChunk, and later chunks use index 1, 2 and so on
        /// while hasMoreChunks stays true. The search stops at the first match, so with the match
        /// at position 2100 only three chunks are fetched. Returns null when no item has that name.
        /// </summary>
        public static DefItem GetItemByName(object defId, string itemName, IPolicyManager policyManager)
        {
            IList<DefItem> itemNodes;
            bool hasMoreChunks;
            uint defRevision;
            PolicyDefinition definitionNode;

            ulong count = 1000;

            itemNodes = policyManager.GetAllDefItemsFirstChunk(
                defId, count, null, out hasMoreChunks, out defRevision, out definitionNode);
            foreach (DefItem itemNode in itemNodes)
            {
                if (itemNode.Name == itemName)
                    return itemNode;
            }
            uint indexOfChunkToRetrieve = 1;
            while (hasMoreChunks)
            {
                // Later chunks are requested with the definition node and revision returned by the
                // first call. The index increases after each request.
                itemNodes = policyManager.GetAllDefItems(
                    definitionNode, count, indexOfChunkToRetrieve++, defRevision, true, null, out hasMoreChunks);
                foreach (DefItem itemNode in itemNodes)
                {
                    if (itemNode.Name == itemName)
                        return itemNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Requests exactly one item by id and returns the first entry of the result.
        /// </summary>
        public static DefItem GetItemById(object defId, object itemId, IPolicyManager policyManager)
        {
            PolicyDefinition definitionNode;
            return policyManager.GetDefItems(
                defId, new List<object> { itemId }, null, false, out definitionNode)[0];
        }

        /// <summary>
        /// Same chunked search as GetItemByName, but it matches on Value instead of Name and
        /// returns null when nothing matches.
        /// </summary>
        public static DefItem GetItemByValue(object defId, string value, IPolicyManager policyManager)
        {
            IList<DefItem> itemNodes;
            bool hasMoreChunks;
            uint defRevision;
            PolicyDefinition definitionNode;

            ulong count = 1000;

            itemNodes = policyManager.GetAllDefItemsFirstChunk(
                defId, count, null, out hasMoreChunks, out defRevision, out definitionNode);
            foreach (DefItem itemNode in itemNodes)
            {
                if (itemNode.Value == value)
                    return itemNode;
            }
            uint indexOfChunkToRetrieve = 1;
            while (hasMoreChunks)
            {
                itemNodes = policyManager.GetAllDefItems(
                    definitionNode, count, indexOfChunkToRetrieve++, defRevision, true, null, out hasMoreChunks);
                foreach (DefItem itemNode in itemNodes)
                {
                    if (itemNode.Value == value)
                        return itemNode;
                }
            }
            return null;
        }
		
		/// <summary>
		/// Public entry to the chunked full load that the GetAll helpers use.
		/// </summary>
		public static IList<DefItem> GetAllItems(object defId, IPolicyManager policyManager)
		{
			return GetAllItems_(defId, policyManager);
		}

        /// <summary>
        /// Splits the custom content-inspection settings XML into three parallel lists, with one
        /// entry per child of the root at the same index in each list. Returns three empty lists
        /// when the setting is absent. Each child must carry name and vendorXPath attributes.
        /// </summary>
        public static void GetCustomContentInspectionProperties(SettingsPolicyBody settingsBody,
            out IList<String> propertyNames, out IList<String> propertyValues, out IList<string> propertyXPaths)
        {
            propertyNames = new List<String>();
            propertyValues = new List<String>();
            propertyXPaths = new List<String>();

            if (!settingsBody.HasItem(SettingsPolicyBody.CustomContentInspectionProperties))
            {
                return;
            }

            string customProperties = Convert.ToString(settingsBody[SettingsPolicyBody.CustomContentInspectionProperties]);
            XmlDocument doc = new XmlDocument();
            // LoadXml throws XmlException when the stored string is not well-formed XML.
            doc.LoadXml(customProperties);

            foreach (XmlNode propNode in doc.DocumentElement.ChildNodes)
            {
                propertyNames.Add(propNode.Attributes["name"].Value);
                propertyValues.Add(propNode.InnerText);
                propertyXPaths.Add(propNode.Attributes["vendorXPath"].Value);
            }
        }

        /// <summary>
        /// Sets one custom content-inspection property. An existing element with the same name
        /// attribute gets the new value and vendorXPath; otherwise a property element is appended.
        /// When the setting does not exist, a contentInspection root is created first. The whole
        /// document is then written back to the setting.
        /// </summary>
        public static void SetCustomContentInspectionProperty(SettingsPolicyBody settingsBody,
           String propertyName, String propertyValue, String propertyXPath)
        {
            XmlDocument doc = new XmlDocument();
            if (settingsBody.HasItem(SettingsPolicyBody.CustomContentInspectionProperties))
            {
                String customProperties = Convert.ToString(settingsBody[SettingsPolicyBody.CustomContentInspectionProperties]);
                doc.LoadXml(customProperties);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("contentInspection"));
            }

            bool propertyExists = false;
            // try replacing existing property value
            foreach (XmlElement node in doc.DocumentElement.ChildNodes)
            {
                // String.Compare here is case-sensitive, so names that differ only in case are
                // treated as different properties.
                if (String.Compare(node.GetAttributeValue("name"), propertyName) == 0)
                {
                    node.InnerText = propertyValue;
                    node.SetAttributeValue("vendorXPath", propertyXPath);
                    propertyExists = true;
                    break;
                }
            }

            // if could not find existing property, add it.
            if (!propertyExists)
            {
                XmlElement newPropertyNode = doc.CreateElement("property");
                newPropertyNode.SetAttributeValue("name", propertyName);
                newPropertyNode.SetAttributeValue("vendorXPath", propertyXPath);
                // A new value is set through InnerText and escaped, the same as an existing
                // value, so the same string is stored identically on both paths.
                newPropertyNode.InnerText = propertyValue;
                doc.DocumentElement.AppendChild(newPropertyNode);
            }

            settingsBody[SettingsPolicyBody.CustomContentInspectionProperties] = doc.DocumentElement.ToString(true);
        }

        /// <summary>
        /// Returns the text of the notification element whose source and trigger attributes match
        /// the enum names. Returns null when the setting or the element is missing.
        /// </summary>
        public static string GetTrayIconNotificationBubbleText(SettingsPolicyBody settingsBody, TrayIconSources source, TrayIconTriggers trigger)
        {
            if (!settingsBody.HasItem(SettingsPolicyBody.TrayIconNotifications))
            {
                return null;
            }

            string notifications = Convert.ToString(settingsBody[SettingsPolicyBody.TrayIconNotifications]);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(notifications);

            XmlElement element = doc.DocumentElement.GetFirstMatchingChildXmlElement(
                "notification",
                "source", source.ToString(),
                "trigger", trigger.ToString());

            if (element == null)
            {
                return null;
            }

            return element.InnerText;
        }

        /// <summary>
        /// Replaces the bubble text for one source and trigger pair. Null text and the
        /// Storage-with-Encrypt pair are rejected before any change. The old element is removed and
        /// a new one appended, so an updated entry moves to the end of the list.
        /// </summary>
        public static void SetTrayIconNotificationBubbleText(SettingsPolicyBody settingsBody,
            TrayIconSources source, TrayIconTriggers trigger, string bubbleText)
        {
            if (bubbleText == null)
            {
                throw new ArgumentNullException("bubbleText");
            }
            if (source == TrayIconSources.Storage && trigger == TrayIconTriggers.Encrypt)
            {
                throw new InvalidOperationException("This tray icon configuration is not supported.");
            }

            XmlDocument doc = new XmlDocument();
            if (settingsBody.HasItem(SettingsPolicyBody.TrayIconNotifications))
            {
                string notifications = settingsBody[SettingsPolicyBody.TrayIconNotifications] as String;
                doc.LoadXml(notifications);
            }
            else
            {
                doc.AppendChild(doc.CreateElement("notifications"));
            }

            XmlElement oldNotification = doc.DocumentElement.GetFirstMatchingChildXmlElement(
                "notification",
                "source", source.ToString(),
                "trigger", trigger.ToString());

            if (oldNotification != null)
            {
                doc.DocumentElement.RemoveChild(oldNotification);
            }

            XmlElement newElement = doc.CreateElement("notification");
            newElement.SetAttributeValue("source", source.ToString());
            newElement.SetAttributeValue("trigger", trigger.ToString());
            // Storing the text as a text node escapes it on serialisation, and InnerText returns
            // it unchanged when read.
            newElement.AppendChild(doc.CreateTextNode(bubbleText));
            doc.DocumentElement.AppendChild(newElement);
            settingsBody[SettingsPolicyBody.TrayIconNotifications] = doc.DocumentElement.ToString(true);
        }

        /// <summary>
        /// Element and attribute names of the legacy protector-policy XML. Of these, this class
        /// uses only TAG_PROTECTOR_POLICY, TAG_BODY, TAG_METADATA and ATTR_NAME.
        /// </summary>
        public static class LegacyPolicyXmlTags
        {
            public const string TAG_PROTECTOR_POLICY = "protectorPolicy";
            public const string TAG_BODY = "body";
            public const string TAG_METADATA = "metadata";
            public const string TAG_CUSTOM_ATTRIBUTES = "customAttributes";
            public const string ATTR_NAME = "name";
            public const string ATTR_UNCLASSIFIED_DEVICES_SECURITY = "unclassifiedDevicesSecurity";
            public const string ATTR_LAST_SAVED = "lastSaved";
            public const string ATTR_REVISION = "revision";
            public const string ATTR_VERSION = "version";
            public const string ATTR_IS_PUBLISHED = "isPublished";
            public const string ATTR_SOURCE = "source";
            public const string ATTR_POLICY_OPTIONS = "policyOptions";
            public const string ATTR_POLICY_VISIBILITY = "policyVisibility";
            public const string ATTR_USE_GLOBAL_POLICY_VISIBILITY = "useGlobalPolicyVisibility";
        }

        /// <summary>
        /// Reads the whole file and tests its root element. A missing file raises
        /// SOperationAbortedException with Errors.FileNotFound, while content that does not parse
        /// returns false.
        /// </summary>
        public static bool IsLegacyPolicyFile(string path)
        {
            ArgumentGuard.NotNullOrEmpty(path);

            if (!File.Exists(path))
            {
                throw new SOperationAbortedException(Errors.FileNotFound,
                    "The file {0} was not found", path);
            }

            return IsLegacyPolicyMetadata(File.ReadAllText(path));
        }

        /// <summary>
        /// True only when the text parses as XML and its root element is protectorPolicy; a parse
        /// error returns false rather than throwing.
        /// </summary>
        public static bool IsLegacyPolicyMetadata(string policyMetadata)
        {
            ArgumentGuard.NotNullOrEmpty(policyMetadata);
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(policyMetadata);
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
            return doc.DocumentElement.Name == LegacyPolicyXmlTags.TAG_PROTECTOR_POLICY;
        }

        /// <summary>
        /// Reads a legacy policy file and splits it into metadata, body and name. A missing path is
        /// reported as Errors.InvalidData before IsLegacyPolicyFile runs, and a file that is not in
        /// legacy format is also reported as InvalidData.
        /// </summary>
        public static void ReadLegacyPolicyFields(string path, out string metadata, out string body, out string name)
        {
            ArgumentGuard.NotNullOrEmpty(path);
            if (!File.Exists(path))
            {
                throw new SOperationAbortedException(Errors.InvalidData, "input path doesn't exist {0}", path);
            }

            if (!IsLegacyPolicyFile(path))
            {
                throw new SOperationAbortedException(Errors.InvalidData,
                    "input path isn't legacy policy format {0}", path);
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(path));
            ReadLegacyPolicyFields(doc.DocumentElement, out metadata, out body, out name);
        }

        /// <summary>
        /// Works on a clone, and XmlNode.Clone copies deeply, so the caller's element is not
        /// changed. name comes from the metadata element's name attribute and body is the body
        /// element's inner XML. metadata is the whole policy serialised after the body has been
        /// emptied.
        /// </summary>
        public static void ReadLegacyPolicyFields(XmlElement policyElement,
            out string metadata, out string body, out string name)
        {
            ArgumentGuard.NotNull(policyElement);
            if (policyElement.Name != LegacyPolicyXmlTags.TAG_PROTECTOR_POLICY)
            {
                throw new SOperationAbortedException(Errors.InvalidData,
                    "policyElement is not a valid legacy policy XML");
            }

            XmlElement policyClone = (XmlElement)policyElement.Clone();
            XmlElement metadataElement = (XmlElement)policyClone.GetNode(LegacyPolicyXmlTags.TAG_METADATA);
            name = metadataElement.GetAttributeValue(LegacyPolicyXmlTags.ATTR_NAME);

            XmlElement bodyElement = (XmlElement)policyClone.GetNode(LegacyPolicyXmlTags.TAG_BODY);
            body = bodyElement.InnerXml;
            // Emptying the body in the clone before serialising keeps the body content out of
            // metadata, so it appears only in body.
            bodyElement.InnerXml = string.Empty;
            metadata = policyClone.ToString(true);
        }

        /// <summary>
        /// Gathers the file-port settings of every protector policy into one FilePortsManager;
        /// policies without a protector body add nothing.
        /// </summary>
        public static FilePortsManager GetFilePortsData(IList<DlpPolicy> policies)
        {
            var res = new FilePortsManager();

            foreach (var policy in policies)
            {
                GetFilePortsData_(res, policy);
            }
            return res;
        }
        /// <summary>
        /// Parses the predicate's Tag into PredicateTagValues, ignoring case. An empty tag, an
        /// unknown name or any other exception gives None; a null predicate also gives None,
        /// because its access throws inside the try.
        /// </summary>
        public static PredicateTagValues GetPredicateTag(BasePredicate predicate)
        {
            try
            {
                if (string.IsNullOrEmpty(predicate.Tag))
                {
                    return PredicateTagValues.None;
                }
                return (PredicateTagValues)Enum.Parse(typeof(PredicateTagValues), predicate.Tag, true);
            }
            catch
            {
                return PredicateTagValues.None;
            }
        }

        /// <summary>
        /// Looks only at items added in the definition's recorded modifications, not at items
        /// already stored. Returns the first whose related channel equals channel, or null.
        /// </summary>
        public static DataSecurityRule FindChannelSecurityRuleFromDefinition(
            PolicyDefinition securityRuleDefinition, Channels channel)
        {
            foreach (DefItem item in securityRuleDefinition.ModificationsDescriptor.AddedItems)
            {
                DataSecurityRule securityRule = new DataSecurityRule(item);
                Channels relatedChannel = RulesUtils.GetRelatedChannel(securityRule);
                if (relatedChannel == channel)
                {
                    return securityRule;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the logging-restriction setting with a single restrict element whose attributes
        /// are the ToString forms of the arguments. Any earlier value is overwritten, not merged.
        /// </summary>
        public static void SetLegacyLoggingRestrictions(SettingsPolicyBody settingsBody,
            bool enabled, EventActions actions, ScheduleTime from, ScheduleTime to, int maxDelay)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("restrict");
            doc.AppendChild(node);
            node.SetAttributeValue("enabled", enabled.ToString());
            node.SetAttributeValue("actions", actions.ToString());
            node.SetAttributeValue("from", from.ToString());
            node.SetAttributeValue("to", to.ToString());
            node.SetAttributeValue("maxDelay", maxDelay.ToString());

            settingsBody[SettingsPolicyBody.LoggingRestrictions] = node.ToString(true);
        }

        /// <summary>
        /// Finds the stored item for a node's entry by definition id and item id. Returns null for
        /// a null node or when the manager returns no items.
        /// </summary>
        public static DefItem GetDefItem(IDefItemNode defItemNode, IPolicyManager policyManager)
        {
            if (defItemNode == null)
            {
                return null;
            }

            PolicyDefinition pd = null;
            IList<DefItem> defItems = policyManager.GetDefItems(defItemNode.Entry.DefId,
                new List<object> { defItemNode.Entry.ItemId }, null, false, out pd);

            if ((defItems == null) || (defItems.Count <= 0))
            {
                return null;
            }
            return defItems[0];
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Builds one formatter from the protector body's legacy text and passes it to both the
        /// raw-port and the whitelist passes, which add entries to the same handler.
        /// </summary>
        private static void GetFilePortsData_(FilePortsManager handler, DlpPolicy policy)
        {
            if (!policy.HasBody(SecurityFeatures.PROTECTOR))
            {
                return;
            }

            SecurityPolicyFormatter formatter = new SecurityPolicyFormatter(policy.GetBody(SecurityFeatures.PROTECTOR).GetLegacyBody());

            // raw ports
            GetRawFilePortsData_(formatter, handler);
            // white lists
            GetWhitelistFilePortsData_(formatter, handler);
        }

        /// <summary>
        /// For each custom storage device group, adds a read entry and a write entry based on that
        /// group's file-type-control action.
        /// </summary>
        private static void GetWhitelistFilePortsData_(SecurityPolicyFormatter policyFormatter, FilePortsManager handler)
        {
            // Custom groups ports
            string[] groups = policyFormatter.GetCustomStorageDeviceGroupNames();

            foreach (string group in groups)
            {
                FileTypeControlActions fileTypeControl = policyFormatter.GetFileTypeControlActionOfStorageDevicesActivity(group);

                // Each flag is FTC when the matching bit is set and 0 (Allow) otherwise; true marks
                // the read entry and false the write entry.
                handler.AddPortWhitelistToList(((fileTypeControl & FileTypeControlActions.Read) == 0) ? 0 : FileStoragePorts.FTC, group, true);
                handler.AddPortWhitelistToList(((fileTypeControl & FileTypeControlActions.Write) == 0) ? 0 : FileStoragePorts.FTC, group, false);
            }
        }

        /// <summary>
        /// Checks three raw ports in a fixed order, maps each to its built-in device group, and
        /// adds a read entry and a write entry per port. A set bit gives FTC and a clear bit gives
        /// 0; for example, an action with only Write set yields 0 for read and FTC for write.
        /// </summary>
        private static void GetRawFilePortsData_(SecurityPolicyFormatter policyFormatter, FilePortsManager handler)
        {

            RawPorts[] portsToCheck = new RawPorts[] { RawPorts.EXTERNAL_HARD_DRIVES, RawPorts.DISK_ON_KEYS, RawPorts.DVD_CDROM_DRIVES_PORT };
            foreach (RawPorts port in portsToCheck)
            {
                // Each port in portsToCheck has a case in GetDeviceFromPort_, so this loop does
                // not reach its default branch.
                FileTypeControlActions fileTypeControl = policyFormatter.GetFileTypeControlActionOfStorageDevicesActivity(GetDeviceFromPort_(port));

                handler.AddPortToList(((fileTypeControl & FileTypeControlActions.Read) == 0) ? 0 : FileStoragePorts.FTC, port, true);
                handler.AddPortToList(((fileTypeControl & FileTypeControlActions.Write) == 0) ? 0 : FileStoragePorts.FTC, port, false);
            }
        }

        /// <summary>
        /// Maps a raw port to its built-in storage group. Any port other than these three throws
        /// SOperationAbortedException with Errors.InvalidData.
        /// </summary>
        private static BuiltinStorageDeviceGroups GetDeviceFromPort_(RawPorts port)
        {
            switch (port)
            {
                case RawPorts.EXTERNAL_HARD_DRIVES:
                    return BuiltinStorageDeviceGroups.External;
                case RawPorts.DISK_ON_KEYS:
                    return BuiltinStorageDeviceGroups.Removable;
                case RawPorts.DVD_CDROM_DRIVES_PORT:
                    return BuiltinStorageDeviceGroups.CdDvd;

                default:
                    throw new SOperationAbortedException(Errors.InvalidData);
            }
        }

        /// <summary>
        /// True when any built-in file type group is configured with AllowAndShadow under either
        /// value of the boolean argument. Groups are checked in enum order, and the first hit
        /// returns.
        /// </summary>
        private static bool IsProtectorFileShadowingRequired_(SecurityPolicyFormatter formatter)
        {
            foreach (RawBuiltinFileTypeGroups fileType in Enum.GetValues(typeof(RawBuiltinFileTypeGroups)))
            {
                if (formatter.IsBuiltInFileGroupConfigured(fileType, true) &&
                    formatter.GetSecurityOfBuiltInFileTypeGroup(fileType, true) == SecurityActions.AllowAndShadow)
                {
                    return true;
                }

                if (formatter.IsBuiltInFileGroupConfigured(fileType, false) &&
                    formatter.GetSecurityOfBuiltInFileTypeGroup(fileType, false) == SecurityActions.AllowAndShadow)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Redirected storage counts as required once its group is configured and either its
        /// logging is something other than Ignore or NotDefined, or its security is something other
        /// than Allow or NotDefined. For example, security Allow with logging Ignore is not
        /// required, while security Allow with any other logging action is required.
        /// </summary>
        private static bool IsProtectorRedirectedStorageRequired_(SecurityPolicyFormatter formatter)
        {
            if (!formatter.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Redirected))
            {
                return false;
            }

            SecurityActions securityAction = formatter.GetSecurityOfBuiltinStorageDeviceGroup(
                        BuiltinStorageDeviceGroups.Redirected);
            EventActions eventAction = formatter.GetLoggingOfStorageDevicesActivity(BuiltinStorageDeviceGroups.Redirected);
            if (((eventAction == EventActions.Ignore) || (eventAction == EventActions.NotDefined))
                 && ((securityAction == SecurityActions.Allow) || (securityAction == SecurityActions.NotDefined)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when any configured built-in storage group or any custom storage group has security
        /// Encrypt. Built-in groups are checked before custom ones, and the first Encrypt returns.
        /// </summary>
        private static bool IsMediaEncryptionRequired_(SecurityPolicyFormatter formatter) 
        {
            //Check if at least one of the builtin devices is encrypted
            foreach (BuiltinStorageDeviceGroups group in Enum.GetValues(typeof(BuiltinStorageDeviceGroups)))
            {
                if (formatter.IsSecurityOfBuiltinStorageDeviceGroupConfigured(group))
                {
                    if (formatter.GetSecurityOfBuiltinStorageDeviceGroup(group) == SecurityActions.Encrypt)
                        return true;
                }
            }

            //Check if at least one of the custom devices is encrypted
            CustomGroup[] customDevices = formatter.GetAllCustomStorageDeviceGroups();
            foreach (CustomGroup customDevice in customDevices)
            {
                if (formatter.GetSecurityOfCustomStorageDeviceGroup(customDevice.Name) ==  SecurityActions.Encrypt) 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When Protector, file shadowing and media encryption are all licensed, the policy passes
        /// at once. Otherwise a policy without a protector body passes, and one with it fails only
        /// if it uses a feature whose license is missing. For example, with shadowing unlicensed, a
        /// policy that marks any built-in file type AllowAndShadow fails.
        /// </summary>
        private static bool ValidatePolicyLicenseProtector_(DlpPolicy policy, ILicensingInfo licensingInfo)
        {
            if (licensingInfo.IsFeatureEnabled(ApplicationFeatures.Protector.ToString()) &&
                licensingInfo.IsFeatureEnabled(ApplicationFeatures.ProtectorFileShadowing.ToString()) &&
                licensingInfo.IsFeatureEnabled(ApplicationFeatures.MediaEncryption.ToString()))
            {
                return true;
            }
                

            if (!policy.HasBody(SecurityFeatures.PROTECTOR))
            {
                return true;
            }

            SecurityPolicyFormatter formatter = new SecurityPolicyFormatter(
                policy.GetBody(SecurityFeatures.PROTECTOR).GetLegacyBody());

            if (!licensingInfo.IsFeatureEnabled(ApplicationFeatures.ProtectorFileShadowing.ToString()))
            {
                if (IsProtectorFileShadowingRequired_(formatter))
                {
                    return false;
                }
            }
            if (!licensingInfo.IsFeatureEnabled(ApplicationFeatures.MediaEncryption.ToString()))
            {
                if (IsMediaEncryptionRequired_(formatter))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Encryptor policies depend only on the Encryptor license; the policy content is not
        /// inspected.
        /// </summary>
        private static bool ValidatePolicyLicenseEncryptor_(DlpPolicy policy, ILicensingInfo licensingInfo)
        {
            return licensingInfo.IsFeatureEnabled(ApplicationFeatures.Encryptor.ToString());
        }

        /// <summary>
        /// Takes a fast path when content classification, endpoint and network inspection and media
        /// encryption are all licensed. Otherwise every security rule is checked: an Encrypt action
        /// needs MediaEncryption, an Email or Web channel needs InspectorNetwork, and the predicate
        /// tree must pass ValidatePredicateLicense. GetAllPolicySecurityRules throws
        /// ArgumentException for a policy that has none of the bodies it accepts.
        /// </summary>
        private static bool ValidatePolicyLicenseInspector_(DlpPolicy policy, ILicensingInfo licensingInfo, IPolicyManager policyManager)
        {
            if (licensingInfo.IsFeatureEnabled(ApplicationFeatures.ContentBasedDataClassification.ToString()) &&
                licensingInfo.IsFeatureEnabled(ApplicationFeatures.InspectorEndpoint.ToString()) &&
                licensingInfo.IsFeatureEnabled(ApplicationFeatures.MediaEncryption.ToString()) &&
                licensingInfo.IsFeatureEnabled(ApplicationFeatures.InspectorNetwork.ToString()))
            {
                return true;
            }

            IList<DataSecurityRule> securityRules= GetAllPolicySecurityRules(policy, policyManager);
            foreach (var securityRule in securityRules)
            {
                if (securityRule.Action == SecurityActions.Encrypt &&
                    !licensingInfo.IsFeatureEnabled(ApplicationFeatures.MediaEncryption.ToString()))
                {
                    return false;
                }

                if (!licensingInfo.IsFeatureEnabled(ApplicationFeatures.InspectorNetwork.ToString()))
                {
                    object appGroupId;
                    Channels? channel = GetSecurityRuleChannel(securityRule, out appGroupId);
                    // Only Email and Web count as network channels here; application-group and
                    // other channels need no InspectorNetwork license.
                    if (channel != null && (channel == Channels.Email || channel == Channels.Web))
                    {
                        return false;
                    }
                }

                if (!ValidatePredicateLicense(securityRule.Predicate, licensingInfo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A mobile policy with no security rules passes even without the MobileAuthorization
        /// license. Once rules exist, that license is required, and each rule's predicates must
        /// also pass the content-classification check.
        /// </summary>
        private static bool ValidatePolicyLicenseMobile_(DlpPolicy policy, ILicensingInfo licensingInfo, IPolicyManager policyManager)
        {
            IList<DataSecurityRule> securityRules = GetAllPolicySecurityRules(policy, policyManager);
            if (securityRules.Count == 0)
            {
                // no mobile policy was defined
                return true;
            }

            if (!licensingInfo.IsFeatureEnabled(ApplicationFeatures.MobileAuthorization.ToString()))
            {
                return false;
            }

            foreach (var securityRule in securityRules)
            {
                if (!ValidatePredicateLicense(securityRule.Predicate, licensingInfo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes at once when content classification and Discoverer are both licensed. Otherwise
        /// each rule's predicate tree is checked with ValidatePredicateLicense.
        /// </summary>
        private static bool ValidatePolicyLicenseDiscovery_(DlpPolicy policy, ILicensingInfo licensingInfo, IPolicyManager policyManager)
        {
            if (licensingInfo.IsFeatureEnabled(ApplicationFeatures.ContentBasedDataClassification.ToString()) &&
                licensingInfo.IsFeatureEnabled(ApplicationFeatures.Discoverer.ToString()))
            {
                return true;
            }

            IList<DataSecurityRule> securityRules = GetAllPolicySecurityRules(policy, policyManager);
            foreach (var securityRule in securityRules)
            {
                if (!ValidatePredicateLicense(securityRule.Predicate, licensingInfo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Searches depth-first for the first Channel context predicate and skips other context
        /// parameters. Values from the Channels reserved definition are parsed by name into
        /// Channels. Values from any other definition count as an application group: the result is
        /// ApplicationGroup, with appGroupId set to the first value's id.
        /// </summary>
        private static Channels? GetComplexPredicateChannel_(ComplexPredicate pred, out object appGroupId)
        {
            appGroupId = null;
            foreach (var node in pred.Children)
            {
                if (node.Type == PredicateTypes.Context)
                {
                    var channelPred = node as ContextPredicate;
                    if (channelPred.ContextParameter != "Channel")
                    {
                        continue;
                    }

                    Channels channel;
                    // CompareIds lets the definition id, whatever type it is stored as, be
                    // compared numerically with the reserved enum member.
                    if (CompareIds(channelPred.ParameterValuesDefinition.Id, ReservedDefinitions.Channels))
                    {
                        channel = (Channels)Enum.Parse(typeof(Channels), channelPred.Values[0].Value);
                    }
                    else
                    {
                        channel = Channels.ApplicationGroup;
                        appGroupId = channelPred.Values[0].Id;
                    }

                    return channel;
                }
                else if (node.Type == PredicateTypes.Complex)
                {
                    // The recursive call first sets appGroupId to null, so a nested branch with no
                    // channel leaves it null and the search moves on to the next sibling.
                    Channels? channel = GetComplexPredicateChannel_((ComplexPredicate)node, out appGroupId);
                    if (channel.HasValue)
                    {
                        return channel;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Loads all items of a definition, up to UInt16.MaxValue (65535) per chunk. After the
        /// first chunk it follows hasMoreChunks with chunk indexes 1, 2 and so on. The initial
        /// capacity of 100 only sizes the list, which grows as needed.
        /// </summary>
        private static IList<DefItem> GetAllItems_(object defId, IPolicyManager policyManager)
        {
            bool hasMoreChunks;
            uint defRevision;
            PolicyDefinition definitionNode;
            var res = new List<DefItem>(100);
            IList<object> allIds;
            res.AddRange(policyManager.GetAllDefItemsFirstChunk(defId,
                UInt16.MaxValue, null, out hasMoreChunks, out defRevision, out definitionNode,
                out allIds));
            UInt32 indexOfChunkToRetrieve = 1;
            while (hasMoreChunks)
            {
                res.AddRange(policyManager.GetAllDefItems(
                    definitionNode, UInt16.MaxValue, indexOfChunkToRetrieve++, defRevision, true, null, out hasMoreChunks,
                    out allIds));
            }
            return res;
        }

        /// <summary>
        /// Loads all token predicates and keeps only those whose Name is not the empty string.
        /// </summary>
        private static IList<BasePredicate> GetAllNamedTokenPredicates_(IPolicyManager policyManager)
        {
            IList<DefItem> predicates = GetAllItems_(ReservedDefinitions.TokenPredicates, policyManager);
            var res = new List<BasePredicate>(predicates.Count);
            foreach (DefItem pred in predicates)
            {
                if (pred.Name != "")
                {
                    res.Add(new TokenPredicate(pred));
                }
            }
            return res;
        }

        /// <summary>
        /// Loads all context predicates and keeps only those whose Name is not the empty string.
        /// </summary>
        private static IList<BasePredicate> GetAllNamedContextPredicates_(IPolicyManager policyManager)
        {
            IList<DefItem> contextPredicates = GetAllItems_(ReservedDefinitions.ContextPredicates, policyManager);
            var res = new List<BasePredicate>(contextPredicates.Count);

            foreach (DefItem item in contextPredicates)
            {
                if (item.Name != "")
                {
                    res.Add(new ContextPredicate(item));
                }
            }
            return res;
        }

        /// <summary>
        /// Loads all complex predicates and keeps only those whose Name is not the empty string.
        /// </summary>
        private static IList<BasePredicate> GetAllNamedComplexPredicates_(IPolicyManager policyManager)
        {
            IList<DefItem> complexPredicates = GetAllItems_(ReservedDefinitions.ComplexPredicates, policyManager);
            var res = new List<BasePredicate>(complexPredicates.Count);

            foreach (DefItem item in complexPredicates)
            {
                if (item.Name != "")
                {
                    res.Add(new ComplexPredicate(item));
                }
            }
            return res;
        }

        #endregion
    }
}
