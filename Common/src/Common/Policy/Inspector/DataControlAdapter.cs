/*
 * Builds and edits DlpPolicy objects and the classification rules they reference, talking to the
 * server only through IPolicyManager. DataControlAdapter holds the policy manager and licensing
 * info and passes both to every builder it creates. A builder starts empty, from an item looked up
 * by id or name, or from a template object. Policy builders work on a copy of a DlpPolicy and keep
 * its data security rules in memory until CommitPolicy writes them back. Classification builders
 * assemble predicate trees and dictionary entries locally, load committed entries lazily in
 * chunks, and send the tree through CommitItemTree when CommitRule or CommitClassification is
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Messaging;
using Caltavex.Utils.Licensing;

namespace Caltavex.Common.Policy.Inspector
{
    public class DataControlAdapter
    {
        #region members_
        /// <summary>
        /// Passed unchanged into every builder. The adapter itself uses it only to list policies
        /// and to resolve policies and definition items by id or name for the factory overloads.
        /// </summary>
        private IPolicyManager policyManager_;
        private ILicensingInfo licensingInfo_;
        #endregion members_

        #region ctor.
        /// <summary>
        /// Neither argument is checked for null. A null policy manager only shows up when a factory
        /// or builder first calls through it.
        /// </summary>
        public DataControlAdapter(IPolicyManager policyManager, ILicensingInfo licensingInfo)
        {
            this.policyManager_ = policyManager;
            this.licensingInfo_ = licensingInfo;
        }
        #endregion ctor.

        #region Public policies_ methods.
        /// <summary>
        /// Passes the same literal that InspectorPolicyBuilder.FeatureName_ returns, so this
        /// listing and the body that builder reads and writes share one key.
        /// </summary>
        public IList<DlpPolicy> GetAllInspectorPolicies()
        {
            return policyManager_.GetPoliciesMetadata("$$$inspector");
        }
        /// <summary>
        /// Uses the same literal as DiscovererPolicyBuilder.FeatureName_ and the body lookups in
        /// its settings properties.
        /// </summary>
        public IList<DlpPolicy> GetAllDiscovererPolicies()
        {
            return policyManager_.GetPoliciesMetadata("$$$discovery");
        }

        /// <summary>
        /// New inspector policy. The builder starts from DlpPolicy.CreateOfflinePolicy, and if that
        /// policy reports IsNew it gets an empty inspector body plus one NotDefined rule per
        /// default channel.
        /// </summary>
        public InspectorPolicyBuilder CreateInspectorPolicyBuilder()
        {
            return new InspectorPolicyBuilder(policyManager_, licensingInfo_);
        }
        /// <summary>
        /// Resolves an existing policy by id and hands it to the builder as a template, which the
        /// builder copies, so edits stay local until CommitPolicy. The string overload below
        /// differs only in which GetPolicyMetadata overload is used; C# picks it for any string
        /// argument.
        /// </summary>
        public InspectorPolicyBuilder CreateInspectorPolicyBuilder(object policyId)
        {
            return new InspectorPolicyBuilder(policyManager_, licensingInfo_, policyManager_.GetPolicyMetadata(policyId));
        }
        public InspectorPolicyBuilder CreateInspectorPolicyBuilder(string policyName)
        {
            return new InspectorPolicyBuilder(policyManager_, licensingInfo_, policyManager_.GetPolicyMetadata(policyName));
        }
        /// <summary>
        /// The template object is not changed. PolicyBuilderBase works on
        /// template.Copy(template.Id), keeping the Id so an existing policy is edited rather than
        /// created again.
        /// </summary>
        public InspectorPolicyBuilder CreateInspectorPolicyBuilder(DlpPolicy template)
        {
            return new InspectorPolicyBuilder(policyManager_, licensingInfo_, template);
        }

        /// <summary>
        /// Same four entry points as the inspector factories. The resulting builder manages a
        /// single discovery rule instead of one rule per channel.
        /// </summary>
        public DiscovererPolicyBuilder CreateDiscovererPolicyBuilder()
        {
            return new DiscovererPolicyBuilder(policyManager_, licensingInfo_);
        }
        public DiscovererPolicyBuilder CreateDiscovererPolicyBuilder(object policyId)
        {
            // A policy loaded this way has an Id, so the builder reads its one stored rule instead
            // of creating the default one.
            return new DiscovererPolicyBuilder(policyManager_, licensingInfo_, policyManager_.GetPolicyMetadata(policyId));
        }
        public DiscovererPolicyBuilder CreateDiscovererPolicyBuilder(string policyName)
        {
            return new DiscovererPolicyBuilder(policyManager_, licensingInfo_, policyManager_.GetPolicyMetadata(policyName));
        }
        public DiscovererPolicyBuilder CreateDiscovererPolicyBuilder(DlpPolicy template)
        {
            return new DiscovererPolicyBuilder(policyManager_, licensingInfo_, template);
        }
        #endregion Public policies_ methods.

        #region Public rules_ and dictionaries_ methods
        /// <summary>
        /// The following methos, for each predicate type create a builder. The builder can either create a brand new predicate (without parent, anything) or build 
        /// on top of an exist predicate, this could be existing predicate that is not committed (i.e. the one received from CreateXXXXBuilder().ToRule()) or committed
        /// </summary>
        public DataClassificationBuilder CreateDataClassificationBuilder()
        {
            // New classification with the default tree: an AND of an inclusion group and a NOT
            // that wraps an exclusion group, both empty AND groups.
            return new DataClassificationBuilder(policyManager_, licensingInfo_);
        }
        public DataClassificationBuilder CreateDataClassificationBuilder(object classificationId)
        {
            // Looks the classification up in the ClassificationRules reserved definition and wraps
            // the item. DataClassificationBuilder then deep-clones it, so the wrapper built here
            // is not edited in place.
            DefItem ruleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.ClassificationRules, classificationId, policyManager_);
            return new DataClassificationBuilder(policyManager_, licensingInfo_, new ClassificationRule(ruleItem));
        }
        public DataClassificationBuilder CreateDataClassificationBuilder(string classificationName)
        {
            DefItem ruleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.ClassificationRules, classificationName, policyManager_);
            return new DataClassificationBuilder(policyManager_, licensingInfo_, new ClassificationRule(ruleItem));
        }
        public DataClassificationBuilder CreateDataClassificationBuilder(ClassificationRule template)
        {
            // The template is cloned by the builder. Later edits made through the builder do not
            // reach the caller's ClassificationRule.
            return new DataClassificationBuilder(policyManager_, licensingInfo_, template);
        }

        public KeywordsClassificationRuleBuilder CreateKeywordsClassificationRuleBuilder()
        {
            return new KeywordsClassificationRuleBuilder(policyManager_, licensingInfo_);
        }
        public KeywordsClassificationRuleBuilder CreateKeywordsClassificationRuleBuilder(object ruleId)
        {
            // Keyword, pattern and fingerprint rules are all looked up in TokenPredicates. Nothing
            // here checks that the item found is actually a keyword rule.
            DefItem tokRuleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.TokenPredicates, ruleId, policyManager_);
            // The TokenPredicate is passed as a template, so ClassificationRuleBuilderBase
            // deep-clones it and wires the builder's shortcuts to the clone's token rule.
            return new KeywordsClassificationRuleBuilder(policyManager_, licensingInfo_, new TokenPredicate(tokRuleItem));
        }
        public KeywordsClassificationRuleBuilder CreateKeywordsClassificationRuleBuilder(string ruleName)
        {
            DefItem tokRuleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.TokenPredicates, ruleName, policyManager_);
            return new KeywordsClassificationRuleBuilder(policyManager_, licensingInfo_, new TokenPredicate(tokRuleItem));
        }
        public KeywordsClassificationRuleBuilder CreateKeywordsClassificationRuleBuilder(TokenPredicate template)
        {
            return new KeywordsClassificationRuleBuilder(policyManager_, licensingInfo_, template);
        }

        public FileTypeClassificationRuleBuilder CreateFileTypeClassificationRuleBuilder()
        {
            // New file type rule on the "DataFormat" context parameter. Its values come from the
            // shared FileTypes list rather than from a private dictionary.
            return new FileTypeClassificationRuleBuilder(policyManager_, licensingInfo_);
        }
        public FileTypeClassificationRuleBuilder CreateFileTypeClassificationRuleBuilder(object ruleId)
        {
            // File type and file property rules are both read from ContextPredicates. Only the
            // file property builders validate the loaded ContextParameter, so a file type rule
            // passed to them throws ArgumentException.
            DefItem ctxRuleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.ContextPredicates, ruleId, policyManager_);
            return new FileTypeClassificationRuleBuilder(policyManager_, licensingInfo_, new ContextPredicate(ctxRuleItem));
        }
        public FileTypeClassificationRuleBuilder CreateFileTypeClassificationRuleBuilder(string ruleName)
        {
            DefItem ctxRuleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.ContextPredicates, ruleName, policyManager_);
            return new FileTypeClassificationRuleBuilder(policyManager_, licensingInfo_, new ContextPredicate(ctxRuleItem));
        }
        public FileTypeClassificationRuleBuilder CreateFileTypeClassificationRuleBuilder(ContextPredicate template)
        {
            return new FileTypeClassificationRuleBuilder(policyManager_, licensingInfo_, template);
        }

        public TextBasedFilePropertyClassificationRuleBuilder CreateTextBasedFilePropertyClassificationRuleBuilderByContext(string propertyType)
        {
            // Creates a new text property rule. propertyType must be one of the names accepted by
            // TextBasedFilePropertyClassificationRuleBuilder.ValidatePropertyType_; otherwise the
            // constructor throws ArgumentException after the predicate has already been built.
            return new TextBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, propertyType);
        }
        public TextBasedFilePropertyClassificationRuleBuilder CreateTextBasedFilePropertyClassificationRuleBuilder(object ruleId)
        {
            DefItem ctxRuleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.ContextPredicates, ruleId, policyManager_);
            // The loaded predicate's ContextParameter is validated by the same list, so a boundary
            // rule such as one on "FileSize" throws here.
            return new TextBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, new ContextPredicate(ctxRuleItem));
        }
        public TextBasedFilePropertyClassificationRuleBuilder CreateTextBasedFilePropertyClassificationRuleBuilder(string ruleName)
        {
            DefItem ctxRuleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.ContextPredicates, ruleName, policyManager_);
            return new TextBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, new ContextPredicate(ctxRuleItem));
        }
        public TextBasedFilePropertyClassificationRuleBuilder CreateTextBasedFilePropertyClassificationRuleBuilder(ContextPredicate template)
        {
            return new TextBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, template);
        }

        public BoundaryBasedFilePropertyClassificationRuleBuilder CreateBoundaryBasedFilePropertyClassificationRuleBuilderByContext(string propertyType)
        {
            // Only "FileSize" passes validation for boundary rules; any other propertyType throws
            // ArgumentException.
            return new BoundaryBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, propertyType);
        }
        public BoundaryBasedFilePropertyClassificationRuleBuilder CreateBoundaryBasedFilePropertyClassificationRuleBuilder(object ruleId)
        {
            DefItem ctxRuleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.ContextPredicates, ruleId, policyManager_);
            return new BoundaryBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, new ContextPredicate(ctxRuleItem));
        }
        public BoundaryBasedFilePropertyClassificationRuleBuilder CreateBoundaryBasedFilePropertyClassificationRuleBuilder(string ruleName)
        {
            DefItem ctxRuleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.ContextPredicates, ruleName, policyManager_);
            return new BoundaryBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, new ContextPredicate(ctxRuleItem));
        }
        public BoundaryBasedFilePropertyClassificationRuleBuilder CreateBoundaryBasedFilePropertyClassificationRuleBuilder(ContextPredicate template)
        {
            return new BoundaryBasedFilePropertyClassificationRuleBuilder(policyManager_, licensingInfo_, template);
        }

        public PatternClassificationRuleBuilder CreatePatternClassificationRuleBuilder()
        {
            // New pattern rule. The pattern itself is stored as the single dictionary entry
            // written by SetPattern.
            return new PatternClassificationRuleBuilder(policyManager_, licensingInfo_);
        }
        public PatternClassificationRuleBuilder CreatePatternClassificationRuleBuilder(object ruleId)
        {
            DefItem tokRuleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.TokenPredicates, ruleId, policyManager_);
            return new PatternClassificationRuleBuilder(policyManager_, licensingInfo_, new TokenPredicate(tokRuleItem));
        }
        public PatternClassificationRuleBuilder CreatePatternClassificationRuleBuilder(string ruleName)
        {
            DefItem tokRuleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.TokenPredicates, ruleName, policyManager_);
            return new PatternClassificationRuleBuilder(policyManager_, licensingInfo_, new TokenPredicate(tokRuleItem));
        }
        public PatternClassificationRuleBuilder CreatePatternClassificationRuleBuilder(TokenPredicate template)
        {
            return new PatternClassificationRuleBuilder(policyManager_, licensingInfo_, template);
        }

        /// <summary>
        /// Every fingerprint overload needs a FingerPrintsConfig because the builder creates its
        /// crawler from it in the constructor. The config is also written into the search provider
        /// args after each Scan.
        /// </summary>
        public FingerprintsClassificationRuleBuilder CreateFingerprintsClassificationRuleBuilder(FingerPrintsConfig fpConfig)
        {
            return new FingerprintsClassificationRuleBuilder(policyManager_, licensingInfo_, fpConfig);
        }
        public FingerprintsClassificationRuleBuilder CreateFingerprintsClassificationRuleBuilder(object ruleId, FingerPrintsConfig fpConfig)
        {
            DefItem tokRuleItem = DlpPolicyUtils.GetItemById(ReservedDefinitions.TokenPredicates, ruleId, policyManager_);
            // As with the other token rules, the looked-up predicate is cloned, and the
            // fingerprint builder then resets its MinWeight to 1.
            return new FingerprintsClassificationRuleBuilder(policyManager_, licensingInfo_, new TokenPredicate(tokRuleItem), fpConfig);
        }
        public FingerprintsClassificationRuleBuilder CreateFingerprintsClassificationRuleBuilder(string ruleName, FingerPrintsConfig fpConfig)
        {
            DefItem tokRuleItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.TokenPredicates, ruleName, policyManager_);
            return new FingerprintsClassificationRuleBuilder(policyManager_, licensingInfo_, new TokenPredicate(tokRuleItem), fpConfig);
        }
        public FingerprintsClassificationRuleBuilder CreateFingerprintsClassificationRuleBuilder(TokenPredicate template, FingerPrintsConfig fpConfig)
        {
            return new FingerprintsClassificationRuleBuilder(policyManager_, licensingInfo_, template, fpConfig);
        }
        #endregion Public rules_ and dictionaries_ methods

        #region Builder classes
        // Base class for builders
        public abstract class BaseBuilder
        {
            /// <summary>
            /// Shared by every builder subclass. It is assigned once in the constructor and used
            /// for every server call the builder makes.
            /// </summary>
            protected IPolicyManager policyManager_;
            protected ILicensingInfo licensingInfo_;

            public BaseBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
            {
                this.policyManager_ = policyManager;
                this.licensingInfo_ = licensingInfo;
            }
        }
        // Policy builders base class
        public abstract class PolicyBuilderBase : BaseBuilder
        {
            #region members_
            /// <summary>
            /// Working copy of the policy. It is set from template.Copy in the constructor and
            /// replaced by the objects that CreatePolicy and CommitPolicy return, so ToPolicy after
            /// a commit gives the returned version.
            /// </summary>
            protected DlpPolicy policy_;
            #endregion members_

            #region required implementation_ methods
            /// <summary>
            /// Called once from the base constructor, after policy_ and its body are in place but
            /// before any subclass constructor body runs. Overrides can therefore rely only on
            /// policy_, the base fields and field initializers.
            /// </summary>
            protected abstract void Init_();
            /// <summary>
            /// Key under which the policy body is stored and read. Both subclasses return the same
            /// literal their DataControlAdapter listing method passes.
            /// </summary>
            protected abstract string FeatureName_ { get; }
            protected abstract int FeatureBodyVersion_ { get; }
            /// <summary>
            /// Called only when the policy IsNew, to supply the empty body that gets attached under
            /// FeatureName_ with FeatureBodyVersion_.
            /// </summary>
            protected abstract BasePolicyBody GetNewPolicyBody_();
            #endregion required implementation_ methods

            #region declared_ public methods
            public PolicyBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : this(policyManager, licensingInfo, DlpPolicy.CreateOfflinePolicy(false))
            {
                // In this instance we're creating a new policy, create a new body and add it to the policy
                // If you need to apply extra operations on the new body use the GetNewPolicyBody_() method to
                // create a new body and add it to the policy, done.
                // For instances that load an exisitng policy, the body is already there :-)
                
                // Init_() does all the die casting necessary for subclasses to be able to work
                // easily with there policy bodies
            }
            public PolicyBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo, DlpPolicy template)
                : base(policyManager, licensingInfo)
            {
                // Copy keeps the template's Id, which is what IsNew inspects. A template without
                // an Id is treated as a new policy and gets a fresh body.
                policy_ = template.Copy(template.Id);
                // Only new policies get a fresh body. An existing policy already carries its body,
                // which the subclass Init_ then reads to rebuild its rules.
                if (IsNew())
                {
                    policy_.SetBody(FeatureName_, GetNewPolicyBody_(), FeatureBodyVersion_);
                }
                // Must come after the body is set, because the subclass initializers read the body
                // or branch on IsNew.
                Init_();
            }
            /// <summary>
            /// Like the name and description setters below, association changes only touch policy_.
            /// They reach the server on the next CommitPolicy.
            /// </summary>
            public void AddAssociations(uint[] entityIds, uint[] entityTypes, string[] entityNames, bool[] readOnly)
            {
                policy_.AddAssociations(entityIds, entityTypes, entityNames, readOnly);
            }
            public void AddAssociation(EntityDescriptor entity)
            {
                policy_.AddAssociation(entity);
            }
            public void ClearAssociations()
            {
                policy_.ClearAssociations();
            }

            public void SetPolicyName(string name)
            {
                policy_.Name = name;
            }
            public void SetPolicyDescription(string description)
            {
                policy_.Description = description;
            }
            /// <summary>
            /// Both name checks ask the policy manager and do not look at policy_, so they can vet
            /// a candidate name before SetPolicyName.
            /// </summary>
            public bool IsNameValid(string name)
            {
                return policyManager_.IsValidPolicyName(name);
            }
            public bool IsNameAlreadyUsed(string name)
            {
                return policyManager_.IsPolicyNameUsed(name);
            }

            /// <summary>
            /// A policy counts as new until CreatePolicy returns it with an Id. The flag setters
            /// and both CommitPolicy overrides branch on this.
            /// </summary>
            public bool IsNew()
            {
                return policy_.Id == null;
            }
            /// <summary>
            /// Returns the live working copy, not a snapshot, so later builder calls keep changing
            /// the object the caller holds until the next commit replaces policy_.
            /// </summary>
            public virtual DlpPolicy ToPolicy()
            {
                return policy_;
            }

            /// <summary>
            /// Unlike the name and description setters, NoOverride, ReadOnly and
            /// UseGlobalPolicyVisibility commit immediately on an existing policy. Because
            /// CommitPolicy is virtual, that runs the subclass's full commit, rule rewrite
            /// included. For a new policy the value waits for the first explicit commit.
            /// </summary>
            public bool NoOverride
            {
                get
                { return policy_.NoOverride; }
                set 
                { 
                    policy_.NoOverride = value;
                    if (!IsNew())
                    {
                        CommitPolicy();
                    }
                }
            }
            public bool ReadOnly
            {
                get 
                {
                    return policy_.ReadOnly;
                }
                set 
                {
                    policy_.ReadOnly = value;
                 if (!IsNew())
                    {
                        CommitPolicy();
                    }
                }
            }
            public bool UseGlobalPolicyVisibility
            {
                get { return policy_.UseGlobalPolicyVisibility; }
                set 
                {
                    policy_.UseGlobalPolicyVisibility = value;
                    if (!IsNew())
                    {
                        CommitPolicy();
                    }
                }
            }
            /// <summary>
            /// Two-step commit: a new policy is first created so it gets an Id, then the result is
            /// committed, and policy_ takes each returned object. Subclass overrides do their rule
            /// work first and call this last.
            /// </summary>
            public virtual void CommitPolicy()
            {
                // If a new policy, first create the Policy on the server...
                if (IsNew())
                {
                    policy_ = policyManager_.CreatePolicy(policy_, false);
                }
                // ...commit all new / changed rules ... (not implemented_)
                // ...Update policy
                policy_ = policyManager_.CommitPolicy(policy_, true, false);
            }
            #endregion declared_ public methods
        }
        // Policy builders sub classes
        public class InspectorPolicyBuilder : PolicyBuilderBase
        {
            /// <summary>
            /// One data security rule per channel, filled by CreateDefaultRules_ or MapRule_.
            /// SetChannelSettings indexes this map directly, so a channel with no rule makes the
            /// indexer throw KeyNotFoundException.
            /// </summary>
            private IDictionary<Channels, DataSecurityRule> channelToRule_;
            /// <summary>
            /// Rules for application groups, keyed by the group item's Id. Adding the same group
            /// again replaces its rule.
            /// </summary>
            private IDictionary<Object, DataSecurityRule> appGroupIdToRule_;
            /// <summary>
            /// The one TagPredicate instance placed under every rule's root, so changing its Rule
            /// changes the classification of all rules at once. It stays null until
            /// SetClassification runs or an existing policy's rule supplies one.
            /// </summary>
            private TagPredicate tagPred_ = null;

            public InspectorPolicyBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : base(policyManager, licensingInfo)
            {
            }
            public InspectorPolicyBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, DlpPolicy template)
                : base(policyManager, licensingInfo, template)
            {
            }

            /// <summary>
            /// Set target channel settings
            /// </summary>
            /// <param name="channel">Target channel</param>
            /// <param name="securityAction">Set to null to not change the value</param>
            /// <param name="monitoringAction">Set to null to not change the value</param>
            /// <param name="monitoringLevel">Set to null to not change the value</param>
            public void SetChannelSettings(Channels channel, SecurityActions? securityAction, EventActions? monitoringAction, MonitoringLevels? monitoringLevel)
            {
                SetChannelSettings(channel, securityAction, monitoringAction, monitoringLevel, null);
            }
            /// <summary>
            /// Set target channel settings
            /// </summary>
            /// <param name="channel">Target channel</param>
            /// <param name="securityAction">Set to null to not change the value</param>
            /// <param name="monitoringAction">Set to null to not change the value</param>
            /// <param name="monitoringLevel">Set to null to not change the value</param>
            /// <param name="customMessage">Custom message to use (if not null)</param>
            public void SetChannelSettings(Channels channel, SecurityActions? securityAction, EventActions? monitoringAction, MonitoringLevels? monitoringLevel, DefItem customMessage)
            {
                // Only arguments that have a value overwrite the rule's fields. For example,
                // SetChannelSettings(Channels.Web, SecurityActions.NotDefined, null, null) changes
                // only the action and then looks up a message for Web with that action.
                DataSecurityRule rule = channelToRule_[channel];
                if (securityAction.HasValue)
                {
                    rule.Action = securityAction.Value;
                }
                if (monitoringAction.HasValue)
                {
                    rule.EventAction = monitoringAction.Value;
                }
                if (monitoringLevel.HasValue)
                {
                    rule.MonitoringLevel = monitoringLevel.Value;
                }
                // A null customMessage makes SetChannelEndUserMessage_ search for the default
                // layout matching this channel and security action.
                SetChannelEndUserMessage_(rule, channel, securityAction, customMessage, null);
            }
            /// <summary>
            /// Set settings for all channels in policy
            /// </summary>
            /// <param name="securityAction">Set to null to not change the value</param>
            /// <param name="monitoringAction">Set to null to not change the value</param>
            /// <param name="monitoringLevel">Set to null to not change the value</param>
            public void SetAllChannelsSettings(SecurityActions? securityAction, EventActions? monitoringAction, MonitoringLevels? monitoringLevel)
            {
                SetAllChannelsSettings(securityAction, monitoringAction, monitoringLevel, null);
            }
            /// <summary>
            /// Set settings for all channels in policy
            /// </summary>
            /// <param name="securityAction">Set to null to not change the value</param>
            /// <param name="monitoringAction">Set to null to not change the value</param>
            /// <param name="monitoringLevel">Set to null to not change the value</param>
            /// <param name="customMessage">Custom message to use (if not null)</param>
            public void SetAllChannelsSettings(SecurityActions? securityAction, EventActions? monitoringAction, MonitoringLevels? monitoringLevel, DefItem customMessage)
            {
                // Goes through the per-channel method, so each channel gets its own default
                // message lookup when customMessage is null. Application group rules are not
                // touched.
                foreach (Channels channel in channelToRule_.Keys)
                {
                    SetChannelSettings(channel, securityAction, monitoringAction, monitoringLevel, customMessage);
                }
            }
            /// <summary>
            /// Add a badge of applications to the policy
            /// </summary>
            /// <param name="groupName">Name of badge to add</param>
            /// <param name="securityAction">Security action to apply to channel</param>
            /// <param name="monitoringAction">Event action to apply to channel</param>
            /// <param name="monitoringLevel">Monitoring level to apply to channel</param>
            public void AddApplicationGroup(string groupName, SecurityActions securityAction, EventActions monitoringAction, MonitoringLevels monitoringLevel)
            {
                // Resolves the group by name in ApplicationGroupsRepository. The three metadata
                // calls supply the definitions that the rule and its predicates are built on.
                DefItem appItem = DlpPolicyUtils.GetItemByName(ReservedDefinitions.ApplicationGroupsRepository, groupName, policyManager_);
                PolicyDefinition secDef = policyManager_.GetDefMetadata(ReservedDefinitions.DataSecurityRules, null);
                PolicyDefinition ctxDef = policyManager_.GetDefMetadata(ReservedDefinitions.ContextPredicates, null);
                PolicyDefinition cmplxDef = policyManager_.GetDefMetadata(ReservedDefinitions.ComplexPredicates, null);

                DataSecurityRule r = new DataSecurityRule(secDef);
                // The group is matched like a channel: a Channel context predicate using Equals
                // and All, whose value list holds the group item and whose value definition is
                // that item's own definition.
                ContextPredicate allAppPred = new ContextPredicate(ctxDef);
                allAppPred.ContextParameter = "Channel";
                allAppPred.CompareMode = CompareModes.Equals;
                allAppPred.ConditionalOperator = ConditionalOperators.All;
                allAppPred.ParameterValuesDefinition = appItem.Definition;
                allAppPred.Values.Add(appItem);

                // The root is an AND, so the tag predicate that SetClassificationToRule_ later
                // adds beside the channel condition must hold as well.
                ComplexPredicate rootPred = new ComplexPredicate(cmplxDef);
                rootPred.Children.Add(allAppPred);
                rootPred.Operator = PredicateOps.AND;
                r.Predicate = rootPred;
                r.Action = securityAction;
                r.EventAction = monitoringAction;
                r.MonitoringLevel = monitoringLevel;
                r.ToDefItem();

                // Keyed by the group Id, the same key MapRule_ uses when it reads group rules back
                // from an existing policy.
                appGroupIdToRule_[appItem.Id] = r;

                // Attaches the current classification, so a group added after SetClassification
                // still carries it.
                SetClassificationToRule_(r);
            }
            /// <summary>
            /// Set classification to use in the policy
            /// </summary>
            /// <param name="classification"></param>
            public void SetClassification(ClassificationRule classification)
            {
                // The shared tag predicate is created once. Later calls only swap its Rule.
                if (tagPred_ == null)
                {
                    PolicyDefinition tagDef = policyManager_.GetDefMetadata(ReservedDefinitions.TagPredicates, null);
                    tagPred_ = new TagPredicate(tagDef);
                }
                tagPred_.Rule = classification;
                // Reapplies to every rule. This adds the tag condition to rules that lack it and,
                // for a null classification, removes it from all of them.
                foreach (DataSecurityRule rule in channelToRule_.Values)
                {
                    SetClassificationToRule_(rule);
                }
                foreach (DataSecurityRule rule in appGroupIdToRule_.Values)
                {
                    SetClassificationToRule_(rule);
                }
            }

            /// <summary>
            /// Set global options for policy
            /// </summary>
            public PolicyOptions Options
            {
                get { return policy_.Options; }
                set
                {
                    // Setting options on an existing policy commits at once, like the flags in
                    // PolicyBuilderBase.
                    policy_.Options = value;
                    
                    if (!IsNew())
                    {
                        CommitPolicy();
                    }
                }
            }
            public override void CommitPolicy()
            {
                // Note, this code is unfortunate and needs to be fixed, currently every commit wipes out all the rules and u
                // creates brand new ones, this is required since there isn't't currently a way to manage editing / deleting rules

                // If a new policy, first create the Policy on the server...
                if (IsNew())
                {
                    policy_ = policyManager_.CreatePolicy(policy_, false);
                }

                // Commit new / changed rules
                // Unfortunatley we need to wipe out the data security rules every time we commit though we probablay didn't change all the rules, 
                // this is due to a limitation in the api, Caltavex.Utils.Policies.DefinitionManager.CommitItemTree_() cannot handle a new rule and an unchanged 
                // rule in the same operation...

                int numOfRules = channelToRule_.Count + appGroupIdToRule_.Count;
                // Rules are collected under sequential int keys so that matched ones can be
                // removed as they pair up with existing references. For example, nine channel
                // rules and one group rule give keys 0 to 9; if three match existing references,
                // the other seven keys are left and get new references below.
                Dictionary<int, DefItem> securityRuleItems = new Dictionary<int, DefItem>(numOfRules);
                int i = 0;
                DataSecurityRule rule;
                foreach (Channels channel in channelToRule_.Keys)
                {
                    rule = channelToRule_[channel];
                    // Each rule is stamped with the current policy name before its DefItem is
                    // produced, so the item carries the name.
                    rule.PolicyName = policy_.Name;
                    securityRuleItems.Add(i++, rule.ToDefItem());

                }
                foreach (Object appGroupId in appGroupIdToRule_.Keys)
                {
                    rule = appGroupIdToRule_[appGroupId];
                    rule.PolicyName = policy_.Name;
                    securityRuleItems.Add(i++, rule.ToDefItem());
                }

                bool isFound;
                // Get all existing DefItemRefs in the $7-^$SecRules definition, edit non new items whiche are still needed
                PolicyDefinition secTreeDef = DlpPolicyUtils.GetPolicyDefinition(policy_, FeatureName_, "$7-^$SecRules");
                bool allItemsRetrived = false;
                uint lastItemRetrived = 0;
                // Only the first chunk of up to 20 references is fetched. References beyond it are
                // neither edited nor removed in this pass.
                IList<DefItem> existingDummyItems = policyManager_.GetAllDefItemsFirstChunk(secTreeDef, 20, null, out allItemsRetrived, out lastItemRetrived);
                IList<DefItemRef> existingDummyItemRefs = new List<DefItemRef>(existingDummyItems.Count);
                foreach (DefItem dummyItem in existingDummyItems)
                {
                    existingDummyItemRefs.Add(new DefItemRef(dummyItem));
                }
                // ...for existing dummy items check if rule exist in run
                foreach (DefItemRef dummyItemRef in existingDummyItemRefs)
                {
                    isFound = false;
                    foreach (int id in securityRuleItems.Keys)
                    {
                        if (DlpPolicyUtils.CompareIds(securityRuleItems[id].Id, dummyItemRef.TargetItem.Id))
                        {
                            dummyItemRef.TargetItem = securityRuleItems[id];
                            dummyItemRef.ToDefItem().Definition = secTreeDef;
                            secTreeDef.ModificationsDescriptor.EditItem(dummyItemRef.ToDefItem());
                            securityRuleItems.Remove(id);
                            isFound = true;
                            break;
                        }
                    }
                    if (!isFound)
                    {
                        // A reference whose target matches no current rule is taken out of the
                        // definition.
                        dummyItemRef.ToDefItem().RemoveFromDefinition();
                    }
                }
                // Create non exisitng sec rules...
                foreach (int id in securityRuleItems.Keys)
                {
                    DefItemRef dummyItemRef = new DefItemRef(secTreeDef);
                    dummyItemRef.TargetItem = securityRuleItems[id];
                }
                // By now the policy has an Id, so the base call skips CreatePolicy and only
                // commits policy_ with the queued rule changes.
                base.CommitPolicy();
            }
            #region privates_
            // Initializer
            protected override void Init_()
            {
                // Init_ runs from the base constructor, so both maps are created here before
                // anything fills them.
                channelToRule_ = new Dictionary<Channels, DataSecurityRule>();
                appGroupIdToRule_ = new Dictionary<Object, DataSecurityRule>();

                if (IsNew())
                {
                    // A new policy gets one NotDefined rule per default channel, options for
                    // machine and user, and PolicyVisibility set to true.
                    CreateDefaultRules_();
                    policy_.Options = PolicyOptions.ApplyToMachineAndUser;
                    policy_.PolicyVisibility = true;
                }
                else
                {
                    // An existing policy's rules are read back from the server and sorted into the
                    // two maps.
                    FetchExistingRules_();
                }
            }
            // Abstracts (PolicyBuilderBase) implementation
            protected override string FeatureName_
            {
                get { return "$$$inspector"; }
            }
            protected override int FeatureBodyVersion_
            {
                get { return InspectorPolicyBody.Version; }
            }
            protected override BasePolicyBody GetNewPolicyBody_()
            {
                return new InspectorPolicyBody();
            }
            // Create default behaviour rules
            private void CreateDefaultRules_()
            {
                // Metadata for the rule and predicate definitions. Together with channelsDef,
                // which GetDefItems returns alongside the channel items, these are the definitions
                // the objects below are built on.
                PolicyDefinition secRuleDef = policyManager_.GetDefMetadata(ReservedDefinitions.DataSecurityRules, null);
                PolicyDefinition channelsDef;
                PolicyDefinition ctxDef = policyManager_.GetDefMetadata(ReservedDefinitions.ContextPredicates, null);
                PolicyDefinition complexDef = policyManager_.GetDefMetadata(ReservedDefinitions.ComplexPredicates, null);

                List<Object> channelsIds = new List<Object>();
                // First add all channels, according to PM this is what wanted as the default policy
                // no need for a new DB_ / USB storage etc. differentiation.
                channelsIds.Add(Channels.Email);
                channelsIds.Add(Channels.ExternalStorage);
                channelsIds.Add(Channels.CloudStorage);
                channelsIds.Add(Channels.LocalPrinter);
                channelsIds.Add(Channels.NetworkPrinter);
                channelsIds.Add(Channels.NetworkShare);
                channelsIds.Add(Channels.Web);
                channelsIds.Add(Channels.WPD);
                channelsIds.Add(Channels.FTP);

                IList<DefItem> channels = policyManager_.GetDefItems(ReservedDefinitions.Channels, channelsIds, null, false, out channelsDef);
                foreach (DefItem channelDefItem in channels)
                {
                    // Enum.Parse maps the item's Value back to a Channels key; a Value that is not
                    // a Channels name throws ArgumentException.
                    Channels channel = (Channels)Enum.Parse(typeof(Channels), channelDefItem.Value);

                    DataSecurityRule r = new DataSecurityRule(secRuleDef);
                    ContextPredicate channelWildcard = new ContextPredicate(ctxDef);
                    channelWildcard.ContextParameter = "Channel";
                    channelWildcard.CompareMode = CompareModes.Equals;
                    channelWildcard.ConditionalOperator = ConditionalOperators.All;
                    channelWildcard.ParameterValuesDefinition = channelsDef;
                    channelWildcard.Values.Add(channelDefItem);

                    ComplexPredicate rootPred = new ComplexPredicate(complexDef);
                    rootPred.Children.Add(channelWildcard);
                    rootPred.Operator = PredicateOps.AND;
                    r.Predicate = rootPred;
                    // All three settings start as NotDefined. Callers fill them through
                    // SetChannelSettings or SetAllChannelsSettings.
                    r.Action = SecurityActions.NotDefined;
                    r.EventAction = EventActions.NotDefined;
                    r.MonitoringLevel = MonitoringLevels.NotDefined;

                    // Rules are not turned into DefItems here; that happens in CommitPolicy. A
                    // duplicate channel item would overwrite the earlier rule.
                    channelToRule_[channel] = r;
                }
            }
            // Fetch rules from PolicyBody
            private void FetchExistingRules_()
            {
                // Finds the security rule definition in the stored body by the same name prefix
                // CommitPolicy uses. It then reads the references held there, up to 65535 in the
                // first chunk, and rebuilds a DataSecurityRule from each reference's target.
                PolicyDefinition secRuleDef = null;
                BasePolicyBody body = policy_.GetBody(FeatureName_);
                foreach (string name in body.Definitions.Keys)
                {
                    // The name of the security rule definition starts with the security rules root name
                    if (name.StartsWith("$7-^$SecRules"))
                    {
                        secRuleDef = body.Definitions[name];
                        break;
                    }
                }
                bool allDefItemFetched = false;
                uint lastItemRetrived;
                PolicyDefinition itemsDef;
                DefItemRef defItemRef;
                IList<DefItem> dummyItems = policyManager_.GetAllDefItemsFirstChunk(secRuleDef.Id, 65535, null, out allDefItemFetched, out lastItemRetrived, out itemsDef);
                DataSecurityRule rule = null;
                // MapRule_ files each rule under its channel or application group. Rules for which
                // no channel is found are dropped.
                foreach (DefItem di in dummyItems)
                {
                    defItemRef = new DefItemRef(di);
                    rule = new DataSecurityRule(defItemRef.TargetItem);
                    MapRule_(rule);
                }
                // Only the last rule read is searched for a tag predicate. If one is found,
                // SetClassification reapplies its classification to every mapped rule, so they all
                // share one TagPredicate instance again. With no rules read, tagPred_ stays null.
                if (rule != null)
                {
                    foreach (BasePredicate pred in rule.Predicate.Children)
                    {
                        if (PredicateTypes.Tags == pred.Type)
                        {
                            tagPred_ = pred as TagPredicate;
                            break;
                        }
                    }
                    if (tagPred_ != null)
                    {
                        SetClassification(tagPred_.Rule);
                    }
                }
            }
            private void MapRule_(DataSecurityRule rule)
            {
                Object itemReposId;
                // Returns the rule's channel and, through itemReposId, the repository item Id that
                // serves as the application group key.
                Channels? channel = DlpPolicyUtils.GetSecurityRuleChannel(rule, out itemReposId);

                if (channel.HasValue)
                {
                    if (channel.Value == Channels.ApplicationGroup)
                    {
                        appGroupIdToRule_[itemReposId] = rule;
                    }
                    else
                    {
                        channelToRule_[channel.Value] = rule;
                    }
                }
            }
            private void SetClassificationToRule_(DataSecurityRule rule)
            {
                // Removes the first Tags child of the rule's root, then adds the shared tagPred_
                // only if it has a classification. Calling this twice still leaves a single tag
                // condition, as long as the shared predicate reports PredicateTypes.Tags.
                BasePredicate tagPred = null;
                // First remove any existing classification condition
                foreach (BasePredicate pred in rule.Predicate.Children)
                {
                    if (PredicateTypes.Tags == pred.Type)
                    {
                        tagPred = pred;
                        break;
                    }
                }
                if (tagPred != null)
                {
                    rule.Predicate.Children.Remove(tagPred);
                }
                // Add classification rule
                if (tagPred_ != null && tagPred_.Rule != null)
                {
                    rule.Predicate.Children.Add(tagPred_);
                }
            }
            private void SetChannelEndUserMessage_(DataSecurityRule rule, Channels channel, SecurityActions? securityAction, DefItem message, DefItem messageOnProceed)
            {
                // Without a security action no message is chosen, so the rule's current Message
                // stays.
                if (!securityAction.HasValue)
                {
                    return;
                }
                // A specific message was defined, use it.
                if (message != null)
                {
                    // An explicit message wins and skips the layout lookup entirely.
                    rule.Message = message;
                    return;
                }

                // If no message is defined we look for the default message and use it.
                bool allDefItemFetched;
                uint lastItemRetrived;
                PolicyDefinition ctxDef;

                // Scans the first chunk of up to 100 end-user message layouts. Only Inspector-type
                // layouts count; their "channel" and "securityAction" fields are parsed into
                // enums, and the first layout matching both is used. With no match the rule keeps
                // its previous Message, and a field that is not a valid enum name throws.
                IList<DefItem> messageLayouts = policyManager_.GetAllDefItemsFirstChunk(ReservedDefinitions.EndUserMessagesLayouts,
                    100, true, out allDefItemFetched, out lastItemRetrived, out ctxDef);
                foreach (DefItem layout in messageLayouts)
                {
                    MessageCenterLayout layoutData = new MessageCenterLayout(layout);
                    if ((int)MessageCenterLayoutTypes.Inspector == (int)layoutData.LayoutType)
                    {
                        Channels messageChannel = (Channels)Enum.Parse(typeof(Channels), layoutData["channel"]);
                        SecurityActions messageAction = (SecurityActions)Enum.Parse(typeof(SecurityActions), layoutData["securityAction"]);
                        if (messageChannel == channel && messageAction == securityAction)
                        {
                            rule.Message = layout;
                            break;
                        }
                    }
                }
            }
            #endregion privates_

        }
        /// <summary>
        /// Manages a discovery policy that has exactly one data security rule: a Channel predicate
        /// for the discovery channel ANDed with an OR group of tag predicates, one per
        /// classification. Monitoring settings live on that rule, while rescan and log settings
        /// live in the DiscoveryPolicyBody.
        /// </summary>
        public class DiscovererPolicyBuilder : PolicyBuilderBase
        {
            /// <summary>
            /// The single rule, built by CreateDefaultRule_ or read by FetchExistingRule_. It stays
            /// null if neither finds anything.
            /// </summary>
            private DataSecurityRule rule_;
            /// <summary>
            /// The OR group under the rule's root that holds one TagPredicate per classification.
            /// </summary>
            private ComplexPredicate complexPredOfTags_;

            public DiscovererPolicyBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : base(policyManager, licensingInfo)
            {
            }
            public DiscovererPolicyBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, DlpPolicy template)
                : base(policyManager, licensingInfo, template)
            {
            }

            /// <summary>
            /// Both monitoring properties change rule_ only. They reach the server on CommitPolicy.
            /// </summary>
            public EventActions MonitoringAction
            {
                get
                {
                    return rule_.EventAction;
                }
                set
                {
                    rule_.EventAction = value;
                }
            }
            public MonitoringLevels MonitoringLevel
            {
                get
                {
                    return rule_.MonitoringLevel;
                }
                set
                {
                    rule_.MonitoringLevel = value;
                }
            }
            /// <summary>
            /// Each get and set rebuilds a DiscoveryPolicyBody from the stored body's string form.
            /// The setter writes the whole body back with DiscoveryPolicyBody.Version. Nothing is
            /// committed until CommitPolicy.
            /// </summary>
            public int RescanRevision
            {
                get
                {
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    return body.Settings.RescanRevision;
                }
                set
                {
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    // Settings is read, changed and assigned back as a whole before the body is
                    // stored; the other two setters follow the same sequence.
                    DiscoveryPolicySettings settings = body.Settings;
                    settings.RescanRevision = value;
                    body.Settings = settings;
                    policy_.SetBody(body, DiscoveryPolicyBody.Version);
                }
            }
            public bool IsToLimitLogs
            {
                get
                {
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    return body.Settings.IsToLimitLogs;
                }
                set
                {
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    DiscoveryPolicySettings settings = body.Settings;
                    settings.IsToLimitLogs = value;
                    body.Settings = settings;
                    policy_.SetBody(body, DiscoveryPolicyBody.Version);
                }
            }
            public long LogLimit
            {
                get
                {
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    return body.Settings.LogLimit;
                }
                set
                {
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    DiscoveryPolicySettings settings = body.Settings;
                    settings.LogLimit = value;
                    body.Settings = settings;
                    policy_.SetBody(body, DiscoveryPolicyBody.Version);
                }
            }
            /// <summary>
            /// Classifications are deduplicated by Name. If a tag predicate in the OR group already
            /// has a rule with that name, nothing is added. Every child of the group is read as a
            /// TagPredicate.
            /// </summary>
            public void AddClassification(ClassificationRule classification)
            {
                foreach (BasePredicate pred in complexPredOfTags_.Children)
                {
                    TagPredicate tagPred = pred as TagPredicate;
                    if (tagPred.Rule.Name == classification.Name)
                        return;
                }
                PolicyDefinition tagDef = policyManager_.GetDefMetadata(ReservedDefinitions.TagPredicates, null);
                TagPredicate newTagPred = new TagPredicate(tagDef);
                newTagPred.Rule = classification;
                complexPredOfTags_.Children.Add(newTagPred);
            }
            /// <summary>
            /// Removes only the first tag predicate whose rule has this name. Returning right after
            /// Remove keeps the foreach from continuing over the changed list. An unknown name does
            /// nothing.
            /// </summary>
            public void RemoveClassification(string classificationName)
            {
                foreach (BasePredicate pred in complexPredOfTags_.Children)
                {
                    TagPredicate tagPred = pred as TagPredicate;
                    if (tagPred.Rule.Name == classificationName)
                    {
                        complexPredOfTags_.Children.Remove(tagPred);
                        return;
                    }
                }
            }
            public override void CommitPolicy()
            {
                // The name is stamped on the rule before ToDefItem, so the item sent below carries
                // it.
                this.rule_.PolicyName = policy_.Name;
                DefItem dummyDefItem = rule_.ToDefItem();
                PolicyDefinition secTreeDef = null;
                // If a new policy, first create the Policy on the server...
                if (IsNew())
                {
                    // New discovery policies are always created with ApplyToMachine, whatever
                    // Options held before.
                    this.policy_.Options = PolicyOptions.ApplyToMachine;
                    policy_ = policyManager_.CreatePolicy(policy_, false);

                    // Set 'non-rule' settings to dpolicy_ (this take preceence on creation)
                    DiscoveryPolicyBody body = new DiscoveryPolicyBody(policy_.GetBody("$$$discovery").ToString());
                    // The settings are reset after creation. RescanRevision 0 and IsToLimitLogs
                    // false replace any values set before this first commit, and LogLimit takes
                    // whatever a new DiscoveryPolicySettings holds.
                    DiscoveryPolicySettings settings = new DiscoveryPolicySettings();
                    settings.RescanRevision = 0;
                    settings.IsToLimitLogs = false;
                    body.Settings = settings;
                    policy_.SetBody(body, DiscoveryPolicyBody.Version);

                    // The rule definition is looked up on the newly created policy; the reference
                    // created next targets the rule item.
                    secTreeDef = DlpPolicyUtils.GetPolicyDefinition(policy_, FeatureName_, "$7-^$SecRules");
                    // Create the dummy item ref (in all cases, this never adds anything to the DB)
                    DefItemRef dummyRef = new DefItemRef(secTreeDef);
                    dummyRef.TargetItem = dummyDefItem;
                }
                // ...or, commit all new / changed rules
                // For discoverer there is only one rule so commiting curront rule / item is all we need to do,
                // To achive this we fetch one item, it doesn't matter which for discoverer and replace it (if something
                // is there it will get replace, if not a new one will be created.
                else
                {
                    // For an existing policy, the first stored reference is fetched, retargeted to
                    // the current rule item and queued as an edit on the definition.
                    secTreeDef = DlpPolicyUtils.GetPolicyDefinition(policy_, FeatureName_, "$7-^$SecRules");
                    bool allDefItemFetched = false;
                    uint lastItemRetrived = 0;

                    IList<DefItem> dummyItems = policyManager_.GetAllDefItemsFirstChunk(secTreeDef, 1, null, out allDefItemFetched, out lastItemRetrived);
                    DefItemRef refItem = new DefItemRef(dummyItems[0]);
                    refItem.TargetItem = dummyDefItem;
                    refItem.ToDefItem().Definition = secTreeDef;
                    secTreeDef.ModificationsDescriptor.EditItem(refItem.ToDefItem());
                }
                // The policy has an Id on both paths by now, so the base only commits.
                base.CommitPolicy();
            }
            #region privates_
            // Initializer
            protected override void Init_()
            {
                if (IsNew())
                {
                    CreateDefaultRule_();
                }
                else
                {
                    FetchExistingRule_();
                }
            }
            // Abstracts (PolicyBuilderBase) implementation
            protected override string FeatureName_
            {
                get { return "$$$discovery"; }
            }
            protected override int FeatureBodyVersion_
            {
                get { return DiscoveryPolicyBody.Version; }
            }
            protected override BasePolicyBody GetNewPolicyBody_()
            {
                // Fresh body with rescan revision 0, log limiting off and a log limit of 0.
                DiscoveryPolicyBody body = new DiscoveryPolicyBody();
                DiscoveryPolicySettings settings = new DiscoveryPolicySettings();
                settings.RescanRevision = 0;
                settings.IsToLimitLogs = false;
                settings.LogLimit = 0;
                body.Settings = settings;
                return body;
            }
            // Create default behaviour rules
            private void CreateDefaultRule_()
            {
                // Builds rule_ from the first item returned for the discovery channel and stops
                // there. If the lookup returns nothing, rule_ and complexPredOfTags_ stay null.
                PolicyDefinition secRuleDef = policyManager_.GetDefMetadata(ReservedDefinitions.DataSecurityRules, null);
                PolicyDefinition channelsDef;
                PolicyDefinition ctxDef = policyManager_.GetDefMetadata(ReservedDefinitions.ContextPredicates, null);
                PolicyDefinition complexDef = policyManager_.GetDefMetadata(ReservedDefinitions.ComplexPredicates, null);

                List<Object> channelsIds = new List<Object>();
                // Discoverer uses the discovery channel only
                channelsIds.Add(Channels.Discovery);
                IList<DefItem> channels = policyManager_.GetDefItems(ReservedDefinitions.Channels, channelsIds, null, false, out channelsDef);
                foreach (DefItem channelDefItem in channels)
                {
                    rule_ = new DataSecurityRule(secRuleDef);
                    ContextPredicate channelWildcard = new ContextPredicate(ctxDef);
                    channelWildcard.ContextParameter = "Channel";
                    channelWildcard.CompareMode = CompareModes.Equals;
                    channelWildcard.ConditionalOperator = ConditionalOperators.All;
                    channelWildcard.ParameterValuesDefinition = channelsDef;
                    channelWildcard.Values.Add(channelDefItem);

                    // The OR group starts empty. Under the root AND, the rule's tag condition
                    // holds when any tag added through AddClassification holds.
                    complexPredOfTags_ = new ComplexPredicate(complexDef);
                    complexPredOfTags_.Operator = PredicateOps.OR;

                    ComplexPredicate rootPred = new ComplexPredicate(complexDef);
                    rootPred.Children.Add(channelWildcard);
                    rootPred.Children.Add(complexPredOfTags_);
                    rootPred.Operator = PredicateOps.AND;
                    rule_.Predicate = rootPred;
                    rule_.Action = SecurityActions.NotDefined;
                    rule_.EventAction = EventActions.NotDefined;
                    rule_.MonitoringLevel = MonitoringLevels.NotDefined;
                    break;
                }
            }
            // Fetch rules from PolicyBody
            private void FetchExistingRule_()
            {
                // Reads only the first reference under the security rule definition and rebuilds
                // rule_ from its target. The first Complex child of its root is taken as the tag
                // group, which is the shape CreateDefaultRule_ builds.
                PolicyDefinition secRuleDef = null;
                BasePolicyBody body = policy_.GetBody(FeatureName_);
                foreach (string name in body.Definitions.Keys)
                {
                    // The name of the security rule definition starts with the security rules root name
                    if (name.StartsWith("$7-^$SecRules"))
                    {
                        secRuleDef = body.Definitions[name];
                        break;
                    }
                }
                bool allDefItemFetched = false;
                uint lastItemRetrived;
                PolicyDefinition itemsDef;
                DefItemRef defItemRef;
                IList<DefItem> dummyItems = policyManager_.GetAllDefItemsFirstChunk(secRuleDef.Id, 65535, null, out allDefItemFetched, out lastItemRetrived, out itemsDef);
                rule_ = null;
                foreach (DefItem di in dummyItems)
                {
                    defItemRef = new DefItemRef(di);
                    rule_ = new DataSecurityRule(defItemRef.TargetItem);
                    break; // For discoverer we only need the first one
                }
                if (rule_ != null)
                {
                    foreach (BasePredicate childPred in rule_.Predicate.Children)
                    {
                        if (PredicateTypes.Complex == childPred.Type)
                        {
                            complexPredOfTags_ = childPred as ComplexPredicate;
                            break;
                        }
                    }
                }
            }
            #endregion privates_
        }
        public class EncryptorPolicyBuilder
        {
            public EncryptorPolicyBuilder()
            {
            }
        }
        // Rule builder
        public class DataClassificationBuilder : BaseBuilder
        {

            /// <summary>
            /// Working classification: a clone of the template or a new tree from Init_.
            /// CommitClassification replaces it with the committed version.
            /// </summary>
            private ClassificationRule classification_;
            /// <summary>
            /// Cached lookups into classification_'s tree, found on first use by the properties
            /// below.
            /// </summary>
            private ComplexPredicate inclusionPred_;
            private ComplexPredicate exclusionPred_;

            public DataClassificationBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : this(policyManager, licensingInfo, null)
            { 
            }
            /// <summary>
            /// A null template builds the default tree. Any other template is deep-cloned, so the
            /// caller's object is not changed.
            /// </summary>
            public DataClassificationBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, ClassificationRule template)
                : base(policyManager, licensingInfo)
            {
                Init_(template);
            }

            /// <summary>
            /// Name and Tag are kept equal.
            /// </summary>
            public void SetClassificationName(string name)
            {
                classification_.Name = name;
                classification_.Tag = name;
            }
            public void SetClassificationDescription(string description)
            {
                classification_.Description = description;
            }
            /// <summary>
            /// Name checks go to the policy manager, not to classification_. IsNameAlreadyUsed
            /// looks only in ClassificationRules.
            /// </summary>
            public bool IsNameValid(string name)
            {
                return policyManager_.IsValidDefName(name);
            }
            public bool IsNameAlreadyUsed(string name)
            {
                return policyManager_.IsItemNameUsed(ReservedDefinitions.ClassificationRules, name);
            }
            public bool IsNew()
            {
                return classification_.Id == null;
            }
            /// <summary>
            /// The predicate object itself is added to the group, so later changes to it show up in
            /// the classification.
            /// </summary>
            public void AddInclusionRule(BasePredicate classificationRule)
            {
                this.InclusionPred_.Children.Add(classificationRule);
            }
            public void AddExclusionRule(BasePredicate classificationRule)
            {
                this.ExclusionPred_.Children.Add(classificationRule);
            }
            /// <summary>
            /// true makes the group an AND, where all children must hold; false makes it an OR,
            /// where any child is enough.
            /// </summary>
            public void SetInclusionAllOrAny(bool all)
            {
                this.InclusionPred_.Operator = (all ? PredicateOps.AND : PredicateOps.OR);
            }
            public void SetExclusionAllOrAny(bool all)
            {
                this.ExclusionPred_.Operator = (all ? PredicateOps.AND : PredicateOps.OR);
            }
            /// <summary>
            /// Returns the live classification, not a copy.
            /// </summary>
            public ClassificationRule ToDataClassification()
            {
                return classification_;
            }
            /// <summary>
            /// Sends the whole tree through CommitItemTree and rebuilds classification_ from the
            /// returned item. inclusionPred_ and exclusionPred_ are not reset here, so they keep
            /// pointing into the tree held before the commit.
            /// </summary>
            public void CommitClassification()
            {
                classification_ = new ClassificationRule(policyManager_.CommitItemTree(classification_.ToDefItem(), true, true));
            }

            #region privates_
            /// <summary>
            /// Default shape: a root AND with two children, an inclusion AND group and a NOT group
            /// wrapping an exclusion AND group. A match needs the inclusion group to hold and the
            /// exclusion group not to. ClassificationLevel is set only for new classifications.
            /// </summary>
            private void Init_(ClassificationRule template)
            {
                if (null == template)
                {
                    PolicyDefinition ruleDef = policyManager_.GetDefMetadata(ReservedDefinitions.ClassificationRules, null);
                    classification_ = new ClassificationRule(ruleDef);
                    classification_.ClassificationLevel = ClassificationLevels.IncidentClassification;

                    PolicyDefinition complexDef = policyManager_.GetDefMetadata(ReservedDefinitions.ComplexPredicates, null);
                    classification_.Predicate = new ComplexPredicate(complexDef);
                    classification_.Predicate.Operator = PredicateOps.AND;
                    ComplexPredicate inclusionPred = new ComplexPredicate(complexDef);
                    inclusionPred.Operator = PredicateOps.AND;
                    classification_.Predicate.Children.Add(inclusionPred);

                    ComplexPredicate exclusionNot = new ComplexPredicate(complexDef);
                    exclusionNot.Operator = PredicateOps.NOT;
                    classification_.Predicate.Children.Add(exclusionNot);
                    ComplexPredicate exclusionPred = new ComplexPredicate(complexDef);
                    exclusionPred.Operator = PredicateOps.AND;
                    exclusionNot.Children.Add(exclusionPred); 
                }
                else
                {
                    classification_ = (template.Clone(true) as ClassificationRule);
                }
            }

            /// <summary>
            /// Takes the first root child whose operator is not NOT. For a template, this finds
            /// whatever group sits in that position.
            /// </summary>
            private ComplexPredicate InclusionPred_
            {
                get
                {
                    if (null == inclusionPred_)
                    {
                        foreach(BasePredicate pred in classification_.Predicate.Children)
                        {
                            if ((pred as ComplexPredicate).Operator != PredicateOps.NOT)
                            {
                                inclusionPred_ = (pred as ComplexPredicate);
                                break;
                            }
                        }
                    }
                    return inclusionPred_;
                }
            }
            /// <summary>
            /// Looks inside each NOT child of the root for its first non-NOT child. The outer loop
            /// does not stop, so with several NOT groups the last match wins.
            /// </summary>
            private ComplexPredicate ExclusionPred_
            {
                get
                {
                    if (null == exclusionPred_)
                    {
                        foreach(BasePredicate pred in classification_.Predicate.Children)
                        {
                            if ((pred as ComplexPredicate).Operator == PredicateOps.NOT)
                            {
                                ComplexPredicate notPred = (pred as ComplexPredicate);
                                foreach (ComplexPredicate pred2 in notPred.Children)
                                {
                                    if (pred2.Operator != PredicateOps.NOT)
                                    {
                                        exclusionPred_ = pred2;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    return exclusionPred_;
                }
            }
            #endregion privates_
        }

        // Base for rule (and dictionary ) builders
        public abstract class ClassificationRuleBuilderBase : BaseBuilder
        {
            /// <summary>
            /// Predicate being built: a deep clone of the template, or null until the subclass
            /// Init_ creates one.
            /// </summary>
            protected BasePredicate pred_;
            /// <summary>
            /// Definition that holds the dictionary entries. Subclasses set it, and
            /// LoadCommittedItems_ replaces it with the first loaded item's definition.
            /// </summary>
            protected PolicyDefinition policyDef_;
            /// <summary>
            /// Dictionary entries. Null means not loaded yet, which each entry operation resolves
            /// by calling LoadCommittedItems_ first.
            /// </summary>
            protected List<DefItem> items_;
            public abstract void CommitRule();
            protected abstract PolicyDefinition ParameterValuesDefinition_ { get; }
            protected abstract ReservedDefinitions PredDefinition_ { get; }

            /// <summary>
            /// Default chunk size for loading entries from the server.
            /// </summary>
            private ulong chunkSize_ = 5000;

            public ClassificationRuleBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : this(policyManager, licensingInfo, null)
            {
            }
            /// <summary>
            /// Subclass constructors finish building pred_ after this returns.
            /// </summary>
            public ClassificationRuleBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo, BasePredicate template)
                : base(policyManager, licensingInfo)
            {
                if (null != template)
                {
                    pred_ = (template.Clone(true) as BasePredicate);
                }
            }
            /// <summary>
            /// Returns the live predicate, not a copy. After CommitRule it is the predicate rebuilt
            /// from the committed item.
            /// </summary>
            public BasePredicate ToRule()
            {
                return pred_;
            }
            public void SetRuleName(string name)
            {
                pred_.Name = name;
            }
            public void SetRuleDescription(string description)
            {
                pred_.Description = description;
            }
            public bool IsNameValid(string name)
            {
                return policyManager_.IsValidDefName(name);
            }
            public bool IsNameAlreadyUsed(string name)
            {
                return policyManager_.IsItemNameUsed(PredDefinition_, name);
            }

            /// <summary>
            /// Only affects loads that happen after it is set. Already loaded items_ are refetched
            /// only through ReloadItems.
            /// </summary>
            public ulong ChunkSize
            {
                get 
                {
                    return chunkSize_;
                }
                set 
                {
                    chunkSize_ = value;
                }
            }
            /// <summary>
            /// Drops the local list and loads again, discarding entries added locally since the
            /// last load.
            /// </summary>
            public void ReloadItems()
            {
                items_ = null;
                LoadCommittedItems_();
            }
            /// <summary>
            /// Committed means pred_ has an Id.
            /// </summary>
            public bool IsCommitted
            {
                get 
                {
                    return null != pred_.Id;
                }
            }
            /// <summary>
            /// Compares ParameterValuesDefinition_.Id with every ReservedDefinitions value through
            /// CompareIds. A match lets LoadCommittedItems_ fetch a reserved list for a predicate
            /// that is not committed, which is how FileTypeClassificationRuleBuilder finds file
            /// types for a new rule. Reading ParameterValuesDefinition_ here can run a subclass
            /// getter that creates the definition.
            /// </summary>
            public bool IsBuiltIn
            {
                get 
                {
                    // Already committed?
                    if ((null == ParameterValuesDefinition_) || (null == ParameterValuesDefinition_.Id))
                    {
                        return false;
                    }
                    // Are we dealing with one of the ReservedDefinitions?
                    foreach (ReservedDefinitions reserved in Enum.GetValues(typeof(ReservedDefinitions)))
                    {
                        if (DlpPolicyUtils.CompareIds(reserved, ParameterValuesDefinition_.Id))
                        {

                            return true;
                        }
                    }
                    return false;
                }
            }
            /// <summary>
            /// Null until something triggers LoadCommittedItems_.
            /// </summary>
            public IList<DefItem> Items
            {
                get 
                {
                    return items_;
                }
            }
            // Privates ......................................
            protected void LoadCommittedItems_()
            {
                // Fetch existing items from the seerver
                if (null != items_)
                {
                    return; // Items_ are already loaded, no need to refetch
                }
                // Loads in chunks of ChunkSize. The first call returns the first chunk and whether
                // more remain; then chunk numbers 1, 2 and so on are requested while more are
                // reported. With the default 5000 and 12000 entries that is the first call plus
                // chunks 1 and 2, if each call fills its chunk.
                if (IsCommitted || IsBuiltIn)
                {
                    bool hasMoreItems;
                    uint lastItemRetrieved;
                    IList<object> fetchedItems;
                    items_ = new List<DefItem>(
                        policyManager_.GetAllDefItemsFirstChunk(ParameterValuesDefinition_, ChunkSize, null, out hasMoreItems, out lastItemRetrieved, out fetchedItems));
                    uint nextChunk = 1;
                    while (hasMoreItems)
                    {
                        IList<DefItem> moreItems = policyManager_.GetAllDefItems(ParameterValuesDefinition_, ChunkSize, nextChunk++, lastItemRetrieved, false, null, out hasMoreItems, out fetchedItems);
                        items_.AddRange(moreItems);
                    }
                    if (items_.Count > 0)
                    {
                        // The loaded entries' own definition replaces policyDef_, so entries added
                        // later are generated on the same definition as the loaded ones.
                        policyDef_ = items_[0].Definition;
                    }
                }
                //....otherwise there is nothing to load, mark items as empty
                else
                {
                    // An uncommitted, non-reserved predicate starts with an empty list and no
                    // server call.
                    items_ = new List<DefItem>();
                }
            }
            // Empty value have no meaning in the pm_ dictionary, it is purely a UI thing (but it still map to the DefItem PublicInfo param)
            protected void AddDictionaryEntry_(string value, string publicInfo)
            {
                AddDictionaryEntry_(value, publicInfo, CompareModes.Equals);
            }
            protected void AddDictionaryEntry_(string value, string publicInfo, CompareModes compareMode)
            {
                // Loading first keeps committed entries in items_, so the new entry is appended to
                // them instead of a later load replacing the list.
                LoadCommittedItems_();
                DefItem newItem = ParameterValuesDefinition_.GenerateDefItem(value, publicInfo, string.Empty);
                newItem.ComparisonMode = compareMode;
                items_.Add(newItem);
            }
            /// <summary>
            /// Removes only the first entry whose Value equals value under string.Compare, which is
            /// culture-sensitive and case-sensitive. The entry is also detached from its
            /// definition. break is required because items_ is changed inside its own foreach.
            /// </summary>
            protected void RemoveDictionaryEntry_(string value)
            {
                LoadCommittedItems_();
                foreach (DefItem item in items_)
                {
                    if (string.Compare(item.Value, value) == 0)
                    {
                        item.RemoveFromDefinition();
                        items_.Remove(item);
                        break;
                    }
                }
            }
            /// <summary>
            /// Without a compare mode, the entry's current ComparisonMode is kept.
            /// </summary>
            protected void EditDictionaryEntry_(string oldValue, string newValue, string publicInfo)
            {
                EditDictionaryEntry_(oldValue, newValue, publicInfo, null);
            }
            /// <summary>
            /// Changes every entry whose Value equals oldValue, not only the first. A null or empty
            /// publicInfo and a null compareMode leave those fields as they are.
            /// </summary>
            protected void EditDictionaryEntry_(string oldValue, string newValue, string publicInfo, CompareModes? compareMode)
            {
                LoadCommittedItems_();
                foreach (DefItem item in items_)
                {
                    if (string.Compare(item.Value, oldValue) == 0)
                    {
                        item.Value = newValue;
                        if (!string.IsNullOrEmpty(publicInfo))
                        {
                            item.PublicInfo = publicInfo;
                        }
                        if (compareMode.HasValue)
                        {
                            item.ComparisonMode = compareMode.Value;
                        }
                    }
                }
            }
            /// <summary>
            /// Loads first so committed entries are detached too, then empties the list.
            /// </summary>
            protected void ClearDictionary_()
            {
                LoadCommittedItems_();
                foreach (DefItem item in items_)
                {
                    item.RemoveFromDefinition();
                }
                items_.Clear();
            }
        }
        // Content rules base class
        public abstract class ContentClassificationRuleBuilderBase : ClassificationRuleBuilderBase
        {
            /// <summary>
            /// Shortcuts into pred_, refreshed whenever pred_ is replaced.
            /// </summary>
            protected TokenizationRule tokRule_;
            protected TokenPredicate tokPred_;

            /// <summary>
            /// Read during the base constructor through Init_, before subclass constructors run, so
            /// overrides must not depend on subclass fields; all three return constants.
            /// </summary>
            protected abstract TokenizationRule.SearchTypes SearchType_ { get; }
            protected abstract SearchProvidersIds SearchProviderId_ { get; }

            public ContentClassificationRuleBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : base(policyManager, licensingInfo)
            {
                Init_();
            }
            public ContentClassificationRuleBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo, BasePredicate template)
                : base(policyManager, licensingInfo, template)
            {
                Init_();
            }

            /// <summary>
            /// Commits pred_ together with its token rule and rebuilds the shortcuts from the
            /// returned item. items_ is cleared so the next entry operation reloads.
            /// </summary>
            public override void CommitRule()
            {
                DefItem committedItem = policyManager_.CommitItemTree(pred_.ToDefItem(), true, true);
                pred_ = new TokenPredicate(committedItem);
                tokPred_ = pred_ as TokenPredicate;
                tokRule_ = (tokPred_).TokenRule;
                items_ = null;
            }

            #region privates_
            /// <summary>
            /// For a new rule, a TokenPredicate on the PredDefinition_ metadata gets a new
            /// TokenizationRule. Its search type and provider come from the subclass, and its
            /// dictionary is ParameterValuesDefinition_. A template only needs the shortcuts
            /// pointed at its existing token rule.
            /// </summary>
            private void Init_()
            {
                if (null == pred_)
                {
                    PolicyDefinition tokDef = policyManager_.GetDefMetadata(PredDefinition_, null);
                    pred_ = new TokenPredicate(tokDef);
                    PolicyDefinition ruleDef = policyManager_.GetDefMetadata(ReservedDefinitions.TokenizationRules, null);
                    (pred_ as TokenPredicate).TokenRule = new TokenizationRule(ruleDef);
                    tokPred_ = pred_ as TokenPredicate;
                    tokRule_ = (tokPred_).TokenRule;
                    tokRule_.SearchType = SearchType_;
                    tokRule_.SearchProviderId = (int)SearchProviderId_;
                    // Reading ParameterValuesDefinition_ here creates the offline dictionary
                    // definition on first use.
                    tokRule_.AddDictionary(ParameterValuesDefinition_);
                }
                else
                {
                    tokPred_ = pred_ as TokenPredicate;
                    tokRule_ = (tokPred_).TokenRule;
                }
            }
            protected override ReservedDefinitions PredDefinition_
            {
                get { return ReservedDefinitions.TokenPredicates; }
            }
            /// <summary>
            /// Lazily creates an offline definition named "keyword_dictionary_" plus a GUID in N
            /// format (32 hex digits, no hyphens), so each new rule gets a distinct dictionary
            /// name. Pattern and fingerprint rules use the same prefix.
            /// </summary>
            protected override PolicyDefinition ParameterValuesDefinition_
            {
                get
                {
                    if (null == policyDef_)
                    {
                        policyDef_ = PolicyDefinition.CreateOfflineDefinition(false);
                        policyDef_.Name = "keyword_dictionary_" + Guid.NewGuid().ToString("N");
                    }
                    return policyDef_;
                }
            }
            /// <summary>
            /// MinWeight lives on the token predicate, not on the tokenization rule.
            /// </summary>
            protected void SetMinWeight_(int minWeight)
            {
                tokPred_.MinWeight = minWeight;
            }
            #endregion privates_
        }
        // Used for keyword builder. 
        // Only adds exta methods 
        public class KeywordsClassificationRuleBuilder : ContentClassificationRuleBuilderBase
        {
            public KeywordsClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : base(policyManager, licensingInfo)
            {
            }
            public KeywordsClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, TokenPredicate template)
                : base(policyManager, licensingInfo, template)
            {
            }

            /// <summary>
            /// Set the rule MinWeight_ param
            /// </summary>
            /// <param name="minWeight"></param>
            public void SetMinWeight(int minWeight)
            {
                // Keyword rules use MinWeight as the weight threshold their words contribute to;
                // the weights themselves are the entries' public info.
                SetMinWeight_(minWeight);
            }
            /// <summary>
            /// Add a new DefItem (in ReservedDefinitions.TokenPredicatesDictionary) to the DefItemsTree collection (as DefItemRef :-)
            /// </summary>
            /// <param name="word"></param>
            /// <param name="weight"></param>
            public void AddWord(string word, int weight)
            {
                // The weight is stored as decimal text in the entry's public info. For example,
                // AddWord("secret", 3) stores value "secret" with public info "3". Duplicates are
                // not checked here.
                AddDictionaryEntry_(word, weight.ToString());
            }
            /// <summary>
            /// Removes a word from the dictionary
            /// </summary>
            /// <param name="word"></param>
            public void RemoveWord(string word)
            {
                RemoveDictionaryEntry_(word);
            }
            public void EditWord(string originalWord, string newWord, int? newWeight)
            {
                // A null newWeight passes null public info, which keeps the existing weight.
                EditDictionaryEntry_(originalWord, newWord, newWeight.HasValue ? newWeight.ToString() : null);
            }
            public void ClearDictionary()
            {
                ClearDictionary_();
            }
            /// <summary>
            /// Import from CSV, format of CSV is "word, weight\n"
            /// </summary>
            /// <param name="csvPath">Path to CSV file</param>
            public void ImportWords(string csvPath, bool replaceExisting)
            {
                // Order matters. Loading first lets replaceExisting clear committed words too, and
                // existingWords is built after the clear, so with replaceExisting it starts empty.
                LoadCommittedItems_();
                
                if (replaceExisting)
                {
                    ClearDictionary_();
                }

                // Environment variables such as %TEMP% in the path are expanded before the file is
                // opened.
                csvPath = Environment.ExpandEnvironmentVariables(csvPath);

                string line;
                string[] tokens;
                string word;
                int weight;
                Dictionary<String, bool> existingWords = new Dictionary<string, bool>();
                foreach (DefItem item in items_)
                {
                    existingWords.Add(item.Value, true);
                }

                // The reader detects the encoding from a byte order mark and otherwise reads
                // UTF-8.
                using (FileStream fs = new FileStream(csvPath, FileMode.Open, FileAccess.Read))
                using (StreamReader sr = new StreamReader(fs, true))
                {
                    while (!sr.EndOfStream)
                    {
                        // Two line forms are handled. Unquoted, apple, 3 splits on commas into
                        // "apple" and " 3", giving word apple and weight 3. Quoted, "big apple",5
                        // loses its leading quote and splits on the quote-comma pair into big
                        // apple and 5.
                        line = sr.ReadLine().Trim();
                        try
                        {
                            if ('"' == line[0])
                            {
                                string nlessLine = line.Trim(new char[] { '"' });
                                tokens = nlessLine.Split(new string[] { "\"," }, StringSplitOptions.RemoveEmptyEntries);
                            }
                            else
                            {
                                tokens = line.Split(new char[] { ',' });
                            }
                            // Spaces and commas are trimmed from the word, and a missing second
                            // field gives weight 1.
                            word = tokens[0].Trim(new char[] { ' ', ',' });
                            weight = 1;
                            if (tokens.Length > 1)
                            {
                                // A weight that int.Parse rejects throws, and the catch below
                                // skips the whole line. An empty line fails the same way when its
                                // first character is read.
                                weight = int.Parse(tokens[1].Trim());
                            }
                            // Skip words that are already in the dictionary
                            if (existingWords.ContainsKey(word))
                            {
                                continue;
                            }
                            existingWords.Add(word, true);
                            AddDictionaryEntry_(word, weight.ToString());
                        }
                        catch (Exception)
                        { }
                    }
                }
                // Commit will be called from owner...
            }
            public void SetCaseSensitivity(bool caseSensitive)
            {
                if (caseSensitive)
                {
                    // The whole SearchProviderArgs string is replaced, so turning case sensitivity
                    // off also clears any other arguments.
                    tokRule_.SearchProviderArgs = "CaseSensetive" + "=" + "Y";
                }
                else
                {
                    tokRule_.SearchProviderArgs = string.Empty;
                }
            }
            protected override TokenizationRule.SearchTypes SearchType_
            {
                get { return TokenizationRule.SearchTypes.Keywords; }
            }
            protected override SearchProvidersIds SearchProviderId_
            {
                get { return SearchProvidersIds.SP_KEYWORD; }
            }
        }
        // Used for patterns
        // Extra methods
        public class PatternClassificationRuleBuilder : ContentClassificationRuleBuilderBase
        {
            public PatternClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : base(policyManager, licensingInfo)
            {
            }
            public PatternClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, TokenPredicate template)
                : base(policyManager, licensingInfo, template)
            {
            }

            /// <summary>
            /// Clearing first keeps exactly one entry, the pattern, with public info "1".
            /// </summary>
            public void SetPattern(string pattern)
            {
                // There should only be a single pattern in the dictionary.
                ClearDictionary_();
                AddDictionaryEntry_(pattern, "1");
            }
            /// <summary>
            /// Number of ocuurences to match to in keyword, alias of SetMinWeight
            /// Note that this will get called besides what ever calls are also made for
            /// SetMinWeight
            /// </summary>
            /// <param name="occurrences">minimum occurrences</param>
            public void SetNumberOfOccurrences(int occurrences)
            {
                // Maps to the predicate's MinWeight, the same field SetMinWeight sets on keyword
                // rules.
                SetMinWeight_(occurrences);
            }
            public void ClearDictionary()
            {
                ClearDictionary_();
            }
            /// <summary>
            /// Some special patterns might require a token verifc opration, set to TokenVerifair.None
            /// to disable
            /// </summary>
            /// <param name="tokenVerifier"></param>
            public void SetTokenVerifier(TokenizationRule.TokenVerifier tokenVerifier)
            {
                // Set on the token rule of the current predicate.
                tokPred_.TokenRule.TokenVerifer = tokenVerifier;
            }
            protected override TokenizationRule.SearchTypes SearchType_
            {
                get
                {
                    return TokenizationRule.SearchTypes.Pattern;
                }
            }
            protected override SearchProvidersIds SearchProviderId_
            {
                get
                {
                    return SearchProvidersIds.SP_PATTERN;
                }
            }
        }
        // Uses fingerprints dictionary scanner (FPL.dll)
        // Extra methods
        public class FingerprintsClassificationRuleBuilder : ContentClassificationRuleBuilderBase
        {
            /// <summary>
            /// Config used to create the crawler and, after each scan, to write the search provider
            /// args.
            /// </summary>
            private FingerPrintsConfig fpConfig_;
            private FingerPrintCrawler fpCrawler_;
            public FingerprintsClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, FingerPrintsConfig fpConfig)
                : base(policyManager, licensingInfo)
            {
                Init_(fpConfig);
            }
            public FingerprintsClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, TokenPredicate template, FingerPrintsConfig fpConfig)
                : base(policyManager, licensingInfo, template)
            {
                Init_(fpConfig);
            }
            /// <summary>
            /// Scan directories (and sub dirs of directories) 
            /// </summary>
            /// <param name="paths">Path to directory files (.doc, .xls etc..)</param>
            public void Scan(bool clearExisting, params string[] paths)
            {
                // clearExisting removes committed and local entries first. Otherwise results are
                // appended, and a key already present is added again as a second entry.
                if (clearExisting)
                {
                    ClearDictionary_();
                }
                string path;
                IDictionary<string, IList<string>> dictionaryRepositry;
                StringBuilder sb;
                foreach (string rawPath in paths)
                {
                    path = Environment.ExpandEnvironmentVariables(rawPath);
                    // Each path is expanded and crawled. The crawler returns a map from entry
                    // value to a list of strings.
                    dictionaryRepositry = fpCrawler_.Scan(path);
                    foreach (KeyValuePair<string, IList<string>> dictionary in dictionaryRepositry)
                    {
                        // The list is joined with commas into the entry's public info, so
                        // ["a","b","c"] becomes "a,b,c". The trailing comma is dropped, and an
                        // empty list gives an empty string.
                        sb = new StringBuilder();
                        foreach (string v in dictionary.Value)
                        {
                            sb.Append(v);
                            sb.Append(",");
                        }
                        if (sb.Length > 0)
                        {
                            sb.Remove(sb.Length - 1, 1);
                        }
                        AddDictionaryEntry_(dictionary.Key, sb.ToString());
                    }
                }
                // The args are written from the raw paths as passed in, before environment
                // expansion, and they replace any earlier args.
                tokRule_.SearchProviderArgs = DlpPolicyUtils.WriteSearchProviderArgsFromFingerPrintsRule(fpConfig_, paths);
                // Left to caller... CommitRule()
            }
            public void Clear()
            {
                ClearDictionary_();
            }
            public void AbortScan()
            {
                fpCrawler_.AbortScan();
            }
            public FingerPrintCrawler Crawler
            {
                get { return fpCrawler_; }
            }
            #region privates_
            protected override TokenizationRule.SearchTypes SearchType_
            {
                get
                {
                    return TokenizationRule.SearchTypes.Fingerprints;
                }
            }
            protected override SearchProvidersIds SearchProviderId_
            {
                get
                {
                    return SearchProvidersIds.SP_FINGERPRINTS;
                }
            }
            /// <summary>
            /// Runs after the base constructor, so SetMinWeight_(1) applies to templates too and
            /// replaces their MinWeight. The crawler's progress and error events are subscribed
            /// here.
            /// </summary>
            private void Init_(FingerPrintsConfig fpConfig)
            {
                SetMinWeight_(1);
                fpConfig_ = fpConfig;
                fpCrawler_ = new FingerPrintCrawler(fpConfig_);
                fpCrawler_.OnProgress += new ProgressHandler(fpCrawler_OnProgress_);
                fpCrawler_.OnError += new ErrorHandler(fpCrawler_OnError_);
            }

            private void fpCrawler_OnProgress_(uint completed, uint total)
            {
            }

            private void fpCrawler_OnError_(Exception ex, uint failedNum)
            {
            }
            #endregion privates_
        }
        // Base building block for context classes
        public abstract class ContextClassificationRuleBuilderBase : ClassificationRuleBuilderBase
        {
            /// <summary>
            /// Context parameter and compare mode for a new predicate. For a template they are read
            /// back from it.
            /// </summary>
            protected readonly string contextParameter_;
            protected CompareModes compareMode_;

            public ContextClassificationRuleBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo, string contextParameter, CompareModes compareMode)
                : base(policyManager, licensingInfo)
            {
                this.contextParameter_ = contextParameter;
                this.compareMode_ = compareMode;
                Init_();
            }
            public ContextClassificationRuleBuilderBase(IPolicyManager policyManager, ILicensingInfo licensingInfo, BasePredicate template)
                : base(policyManager, licensingInfo, template)
            {
                this.contextParameter_ = (template as ContextPredicate).ContextParameter;
                this.compareMode_ = (template as ContextPredicate).CompareMode;
                Init_();
            }

            /// <summary>
            /// Commits the tree and wraps the returned item. Unlike the content builders, items_ is
            /// kept.
            /// </summary>
            public override void CommitRule()
            {
                pred_ = new ContextPredicate(policyManager_.CommitItemTree(pred_.ToDefItem(), true, true));
            }
            /// <summary>
            /// The predicate definition is fetched on both paths. For a new predicate, pred_ must
            /// be assigned before ParameterValuesDefinition_ is read, because subclass getters
            /// write the definition and AnyOf into pred_. policyDef_ then mirrors the predicate's
            /// definition; for a template it comes straight from the predicate.
            /// </summary>
            private void Init_()
            {
                PolicyDefinition predDef = policyManager_.GetDefMetadata(PredDefinition_, null);
                // create pred and assign a node in definitions_
                if (null == pred_)
                {
                    pred_ = new ContextPredicate(predDef);
                    ContextPredicate castedPred = pred_ as ContextPredicate;
                    castedPred.ContextParameter = contextParameter_;
                    castedPred.CompareMode = compareMode_;
                    castedPred.ParameterValuesDefinition = ParameterValuesDefinition_;
                    this.policyDef_ = castedPred.ParameterValuesDefinition;
                }
                else
                {
                    this.policyDef_ = (pred_ as ContextPredicate).ParameterValuesDefinition;
                }
            }
            protected override ReservedDefinitions PredDefinition_
            {
                get { return ReservedDefinitions.ContextPredicates; }
            }
        }
        // Extra methods
        // Context predicate whose compare mode is don't care ad it prededefined to use 
        // ReservedDefinitions.FileTypes. Since it is using 
        // ReservedDefinitions.FileTypes, allow only addition / removal of 
        // ReservedDefinitions.FileTypes's DefItems
        public class FileTypeClassificationRuleBuilder : ContextClassificationRuleBuilderBase
        {
            /// <summary>
            /// Uses the "DataFormat" context parameter with Equals. The file type list itself comes
            /// from the reserved FileTypes definition.
            /// </summary>
            public FileTypeClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo)
                : base(policyManager, licensingInfo, "DataFormat", CompareModes.Equals)
            {
            }
            public FileTypeClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, ContextPredicate template)
                : base(policyManager, licensingInfo, template)
            {
            }

            /// <summary>
            /// Returns false if the predicate already holds the type, matching the enum name
            /// against each item's Value. Otherwise the full FileTypes list is loaded into items_,
            /// and the matching shared item is added to the predicate's values. No match throws
            /// ArgumentException.
            /// </summary>
            public bool AddFileType(FileFormats fileType)
            {
                List<DefItem> values = (pred_ as ContextPredicate).Values;
                foreach (DefItem item in values)
                {
                    if (item.Value == fileType.ToString())
                    {
                        return false;
                    }
                }
                LoadCommittedItems_();
                foreach (DefItem item in items_)
                {
                    if (item.Value == fileType.ToString())
                    {
                        values.Add(item);
                        return true;
                    }
                }
                throw new ArgumentException("Failed to find fileType '" + fileType.ToString() + "'");
            }
            /// <summary>
            /// Removes the first value whose Value equals the enum name. Returning right after
            /// Remove keeps the foreach off the changed list. Returns false when the type is
            /// absent.
            /// </summary>
            public bool RemoveFileType(FileFormats fileType)
            {
                ContextPredicate context = (pred_ as ContextPredicate);

                foreach (DefItem item in context.Values)
                {
                    if (item.Value == fileType.ToString())
                    {
                        context.Values.Remove(item);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// The first read fetches the FileTypes metadata and sets it, with AnyOf, on pred_. A
            /// template's definition arrives through Init_ instead and skips this.
            /// </summary>
            protected override PolicyDefinition ParameterValuesDefinition_
            {
                get
                {
                    if (null == policyDef_)
                    {
                        policyDef_ = policyManager_.GetDefMetadata(ReservedDefinitions.FileTypes, null);
                        (pred_ as ContextPredicate).ParameterValuesDefinition = policyDef_;
                        (pred_ as ContextPredicate).ConditionalOperator = ConditionalOperators.AnyOf;
                    }
                    return policyDef_;
                }
            }
        }
        // Base for context file property rules
        public abstract class FilePropertyClassificationRuleBuilder : ContextClassificationRuleBuilderBase
        {
            /// <summary>
            /// Runs after the base constructors, so pred_ already exists when an invalid property
            /// type throws.
            /// </summary>
            protected abstract void ValidatePropertyType_(string propertyType);
            /// <summary>
            /// New property rules use CompareModes.Custom on the predicate, and each entry carries
            /// its own compare mode.
            /// </summary>
            protected FilePropertyClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, string propertyType)
                : base(policyManager, licensingInfo, propertyType, CompareModes.Custom)
            {
                ValidatePropertyType_(propertyType);
            }
            public FilePropertyClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, ContextPredicate template)
                : base(policyManager, licensingInfo, template)
            {
                ValidatePropertyType_(contextParameter_);
            }

            /// <summary>
            /// Lazily creates an offline definition for the entries and sets pred_ to AnyOf over
            /// it.
            /// </summary>
            protected override PolicyDefinition ParameterValuesDefinition_
            {
                get
                {
                    if (null == policyDef_)
                    {
                        policyDef_ = PolicyDefinition.CreateOfflineDefinition(false);
                        (pred_ as ContextPredicate).ParameterValuesDefinition = policyDef_;
                        (pred_ as ContextPredicate).ConditionalOperator = ConditionalOperators.AnyOf;
                    }
                    return policyDef_;
                }
            }

        }
        /// <summary>
        /// Property rules over text file properties. Entries are added with CompareModes.Contains.
        /// </summary>
        public class TextBasedFilePropertyClassificationRuleBuilder : FilePropertyClassificationRuleBuilder
        {
            public TextBasedFilePropertyClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, string propertyType)
                : base(policyManager, licensingInfo, propertyType)
            {
            }
            public TextBasedFilePropertyClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, ContextPredicate template)
                : base(policyManager, licensingInfo, template)
            {
            }

            public void AddEntry(string entry)
            {
                // Entries get CompareModes.Contains and empty public info. Removal goes through
                // the same exact-value match as the base class.
                AddDictionaryEntry_(entry, string.Empty, CompareModes.Contains);
            }
            public void RemoveEntry(string entry)
            {
                RemoveDictionaryEntry_(entry);
            }
            protected override void ValidatePropertyType_(string propertyType)
            {
                // Accepts exactly these seven names, case-sensitive; anything else throws
                // ArgumentException.
                switch (propertyType)
                {
                    case "AuthorUserName":
                    case "FileCompany":
                    case "DataLocation":
                    case "FileSubject":
                    case "FileTemplate":
                    case "FileTitle":
                    case "FileName":
                        break;
                    default:
                        throw new ArgumentException("Invalid Property type: " + propertyType);
                }
            }

        }
        /// <summary>
        /// File size rule that keeps one boundary entry, written or overwritten by SetRange.
        /// </summary>
        public class BoundaryBasedFilePropertyClassificationRuleBuilder : FilePropertyClassificationRuleBuilder
        {
            // Set according to the boundaries given to SetRange()
            private CompareModes defItemCompareMode_ = CompareModes.Equals;

            public BoundaryBasedFilePropertyClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, string propertyType)
                : base(policyManager, licensingInfo, propertyType)
            {
            }
            public BoundaryBasedFilePropertyClassificationRuleBuilder(IPolicyManager policyManager, ILicensingInfo licensingInfo, ContextPredicate template)
                : base(policyManager, licensingInfo, template)
            {
            }

            //Eithr min or max can be null but not both
            public void SetRange(long? min, long? max)
            {
                string boundaryVal = string.Empty;
                string publicInfoVal = string.Empty;

                // Traced cases: SetRange(100, 500) gives value "100x500", public info "bxb" and
                // Between. SetRange(100, null) gives "100", "b" and LargerThan. SetRange(null,
                // 500) gives "500", "b" and SmallerThan.
                if (min.HasValue && max.HasValue)
                {
                    this.defItemCompareMode_ = CompareModes.Between;
                    boundaryVal = string.Format("{0}x{1}", min, max);
                    publicInfoVal = "bxb";
                }
                else if (min.HasValue && !max.HasValue)
                {
                    this.defItemCompareMode_ = CompareModes.LargerThan;
                    boundaryVal = min.ToString();
                    publicInfoVal = "b";
                }
                else if (!min.HasValue && max.HasValue)
                {
                    this.defItemCompareMode_ = CompareModes.SmallerThan;
                    boundaryVal = max.ToString();
                    publicInfoVal = "b";
                }
                else
                {
                    throw new InvalidOperationException("You must set at least 'min' or 'max' with a value");
                }

                // When items_ already has entries, only the first one is edited in place.
                // Otherwise a new entry is added, which loads committed entries first.
                if ((null == items_) || (items_.Count == 0))
                {
                    AddDictionaryEntry_(boundaryVal, publicInfoVal, defItemCompareMode_);
                }
                else
                {
                    string originalValue = items_[0].Value;
                    EditDictionaryEntry_(originalValue, boundaryVal, publicInfoVal, defItemCompareMode_);
                }

            }
            /// <summary>
            /// Only "FileSize" is accepted; any other name throws ArgumentException.
            /// </summary>
            protected override void ValidatePropertyType_(string propertyType)
            {
                switch (propertyType)
                {
                    case "FileSize":
                        break;
                    default:
                        throw new ArgumentException("Invalid Property type: " + propertyType);
                }
            }
        }
        #endregion Builder classes
    }
}
