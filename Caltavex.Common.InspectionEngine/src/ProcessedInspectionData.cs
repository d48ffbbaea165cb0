/*
 * Builds, once at construction, an index of data security rules for one principal and one security
 * feature, then answers queries against it. The constructor stores its inputs and runs
 * ProcessPolicies_. That step fetches the effective policies from the repository and collects each
 * policy's rules from inline definitions or from a referenced rules dictionary. It files every
 * rule under a channel or an application group id, and under each classification the rule tests.
 * While filing, it folds each rule's action, message, file-property needs and token needs into
 * ChannelRestrictions flag sets, then sorts every rule list. The public methods only read these
 * tables afterwards; for the ApplicationGroup channel they expect secondaryId to be a string array
 * of numeric group ids.
 */
namespace Caltavex
{
	public class ProcessedInspectionData
	{
		private readonly Caltavex.Utils.Trace.Tracer tracer_;
		private readonly string principal_;
		private readonly string securityFeature_;
		private readonly Caltavex.StorageType storage_;
		/// <summary>
		/// Maps each effective policy's name to its distance, NoOverride flag and priority. It is
		/// filled while policies are fetched, decides which rules get processed, and supplies the
		/// sort keys used in SortInspectorRules_.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, Caltavex.ProcessedInspectionData.PolicyMergingInfo> policyNameToMergeInfo_;
		private readonly Caltavex.IReadOnlyPolicyRepository repository_;
		/// <summary>
		/// Starts true and is cleared by the first processed rule that CheckRuleAllowed_ rejects,
		/// whatever that rule's channel or group; only InitDataStructures_ sets it back to true.
		/// </summary>
		private bool allAllowed_ = true;
		/// <summary>
		/// Holds one flag set per Channels value, each starting at Allowed. The ApplicationGroup
		/// entry is the union over all groups plus any rules that have no group id.
		/// </summary>
		private System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.Channels, Caltavex.ProcessedInspectionData.ChannelRestrictions> channelRestrictions_;
		/// <summary>
		/// Keys are boxed ulong group ids produced by DrillDownRule_. Lookups convert the caller's
		/// strings with Convert.ToUInt64, so keys and lookups compare equal only as ulong values. A
		/// group with no entry counts as unrestricted.
		/// </summary>
		private System.Collections.Generic.Dictionary<object, Caltavex.ProcessedInspectionData.ChannelRestrictions> appGroupRestrictions_;
		/// <summary>
		/// For each channel, lists the rules filed under each classification, with classifications
		/// compared by Id through ClassificationComparer. After processing, each list is in
		/// evaluation order.
		/// </summary>
		private System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.Channels, System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>>> rulesPerChannelAndClassification_;
		/// <summary>
		/// Has the same shape as the per-channel table but is keyed by group id. Entries exist only
		/// for groups that at least one rule names.
		/// </summary>
		private System.Collections.Generic.Dictionary<object, System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>>> rulesPerAppGroupAndClassification_;
		/// <summary>
		/// Shared classification under which rules without any classification are filed, so those
		/// rules still appear in the per-classification tables.
		/// </summary>
		private static readonly Caltavex.Common.Policy.Inspector.ClassificationRule ALL_DATA_RULE = InitDummyAllDataClassification_ ();

		/// <summary>
		/// Does all processing eagerly, so once the constructor returns every query reads finished
		/// tables. Exceptions from fetching or sorting are logged and rethrown, so construction
		/// fails rather than returning a partly built object.
		/// </summary>
		public ProcessedInspectionData (Caltavex.IReadOnlyPolicyRepository repository, string securityFeature, Caltavex.StorageType fromStorage, string principal, Caltavex.Utils.Trace.Tracer tracer)
		{
			tracer_ = tracer;
			repository_ = repository;
			securityFeature_ = securityFeature;
			principal_ = principal;
			storage_ = fromStorage;
			ProcessPolicies_ ();
		}

		/// <summary>
		/// Delegates to the static TokenDictionaryFetcher, which received the token predicates
		/// found while classifications were scanned during construction.
		/// </summary>
		public Caltavex.TokenDictionary GetDictionary (object dictionaryId, long tokenRuleId)
		{
			return Caltavex.TokenDictionaryFetcher.GetDictionary (dictionaryId, tokenRuleId);
		}

		/// <summary>
		/// True when the repository returned at least one effective policy, even if none of those
		/// policies contributed rules.
		/// </summary>
		public bool IsPolicyExist ()
		{
			return policyNameToMergeInfo_.Count > 0;
		}

		public bool IsAllAllowed ()
		{
			return allAllowed_;
		}

		/// <summary>
		/// For ApplicationGroup the answer depends on the listed groups: a null secondaryId gives
		/// false, an empty array gives true, and otherwise every listed group must still have the
		/// Allowed bit. Other channels read their own flag set, which loses Allowed as soon as any
		/// rule on that channel is not allowed.
		/// </summary>
		public bool IsChannelAllowed (Caltavex.Common.Policy.Inspector.Channels channel, object secondaryId)
		{
			if (channel == Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup) {
				return IsAllApplicationGroupsAllowed_ (secondaryId);
			}
			return (channelRestrictions_[channel] & ChannelRestrictions.Allowed) == ChannelRestrictions.Allowed;
		}

		public bool ChannelRequiresMonitoring (Caltavex.Common.Policy.Inspector.Channels channel)
		{
			return ChannelRequiresMonitoring (channel, null);
		}

		public bool ChannelRequiresMonitoring (Caltavex.Common.Policy.Inspector.Channels channel, object secondaryId)
		{
			// With a null secondaryId, ApplicationGroup falls through to the aggregate channel flags
			// rather than returning false as the other queries do.
			if (channel == Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup && secondaryId != null) {
				tracer_.Info ("ChannelRequiresMonitoring:calling  CheckApplicationGroupsForRestrication_ with secondaryId cannot print");
				return CheckApplicationGroupsForRestrication_ (secondaryId, ChannelRestrictions.Monitored);
			}
			bool monitored = (channelRestrictions_[channel] & ChannelRestrictions.Monitored) == ChannelRestrictions.Monitored;
			tracer_.Info ("ChannelRequiresMonitoring:calling  CheckApplicationGroupsForRestrication: doing default.  probably={0}", new object[] { monitored });
			return monitored;
		}

		/// <summary>
		/// For ApplicationGroup one listed group carrying the flag is enough, and a null
		/// secondaryId gives false. The end-user message and tokenization queries below follow the
		/// same pattern.
		/// </summary>
		public bool ChannelRequiresFilePropertiesExtraction (Caltavex.Common.Policy.Inspector.Channels channel, object secondaryId)
		{
			if (channel == Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup) {
				return CheckApplicationGroupsForRestrication_ (secondaryId, ChannelRestrictions.FilePropertiesMonitored);
			}
			return (channelRestrictions_[channel] & ChannelRestrictions.FilePropertiesMonitored) == ChannelRestrictions.FilePropertiesMonitored;
		}

		public bool ChannelRequiresEndUserMessages (Caltavex.Common.Policy.Inspector.Channels channel, object secondaryId)
		{
			if (channel == Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup) {
				return CheckApplicationGroupsForRestrication_ (secondaryId, ChannelRestrictions.EndUserMessageExists);
			}
			return (channelRestrictions_[channel] & ChannelRestrictions.EndUserMessageExists) == ChannelRestrictions.EndUserMessageExists;
		}

		public bool ChannelRequiresTokenization (Caltavex.Common.Policy.Inspector.Channels channel, object secondaryId)
		{
			if (channel == Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup) {
				return CheckApplicationGroupsForRestrication_ (secondaryId, ChannelRestrictions.TokenizationRequired);
			}
			return (channelRestrictions_[channel] & ChannelRestrictions.TokenizationRequired) == ChannelRestrictions.TokenizationRequired;
		}

		/// <summary>
		/// For a normal channel this returns the stored sorted dictionary itself, not a copy, so
		/// callers must not change it. For ApplicationGroup it builds a new merged dictionary from
		/// the per-group tables of the listed ids.
		/// </summary>
		public System.Collections.Generic.IDictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> GetAllDataSecurityRulesForChannel (Caltavex.Common.Policy.Inspector.Channels channel, object secondaryId)
		{
			if (channel != Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup) {
				return rulesPerChannelAndClassification_[channel];
			}
			return GetAllDataSecurityRulesForApplicationGroups_ (secondaryId);
		}

		/// <summary>
		/// Builds the synthetic "All Data" classification in three steps: a ComplexPredicates
		/// definition, then a root OR predicate with one child predicate, then a
		/// ClassificationRules definition whose rule takes that root as its predicate. It runs
		/// once, when the static field is initialized. ClassificationComparer compares Id values,
		/// so the Id this rule gets from CreateDefItem decides which bucket all unclassified rules
		/// share.
		/// </summary>
		private static Caltavex.Common.Policy.Inspector.ClassificationRule InitDummyAllDataClassification_ ()
		{
			Caltavex.Common.Policy.Inspector.PolicyDefinition definition = Caltavex.Common.Policy.Inspector.PolicyDefinition.CreateOfflineDefinition (false);
			definition.Name = Caltavex.Common.Policy.Inspector.ReservedDefinitions.ComplexPredicates.ToString ();
			definition = Caltavex.Common.Policy.Inspector.PolicyDefinition.CreateDefinition (definition, (long)Caltavex.Common.Policy.Inspector.ReservedDefinitions.ComplexPredicates, 1u);
			Caltavex.Common.Policy.Inspector.ComplexPredicate rootPredicate = new Caltavex.Common.Policy.Inspector.ComplexPredicate (definition);
			rootPredicate = new Caltavex.Common.Policy.Inspector.ComplexPredicate (Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem (0, rootPredicate.ToDefItem (), definition, false));
			Caltavex.Common.Policy.Inspector.ComplexPredicate childPredicate = new Caltavex.Common.Policy.Inspector.ComplexPredicate (definition);
			childPredicate = new Caltavex.Common.Policy.Inspector.ComplexPredicate (Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem (2147483646, childPredicate.ToDefItem (), definition, false));
			rootPredicate.Children.Add (childPredicate);
			rootPredicate.Operator = Caltavex.Common.Policy.Inspector.PredicateOps.OR;
			definition.ModificationsDescriptor = null;
			definition = Caltavex.Common.Policy.Inspector.PolicyDefinition.CreateDefinition (definition, (long)Caltavex.Common.Policy.Inspector.ReservedDefinitions.ClassificationRules, 1u);
			definition.Name = Caltavex.Common.Policy.Inspector.ReservedDefinitions.ClassificationRules.ToString ();
			Caltavex.Common.Policy.Inspector.ClassificationRule template = new Caltavex.Common.Policy.Inspector.ClassificationRule (definition);
			template.Predicate = rootPredicate;
			Caltavex.Common.Policy.Inspector.ClassificationRule rule = new Caltavex.Common.Policy.Inspector.ClassificationRule (Caltavex.Common.Policy.Inspector.DefItem.CreateDefItem (0L, template.ToDefItem (), definition, false));
			rule.Name = rule.Tag = "All Data";
			return rule;
		}

		/// <summary>
		/// Order matters here. InitDataStructures_ must reset the tables before
		/// FetchEffectivePoliciesAndRules_ adds to the policy map, and sorting runs only after
		/// every rule has been filed. Both early returns leave the defaults in place: every channel
		/// Allowed, empty rule tables, and allAllowed_ true.
		/// </summary>
		private void ProcessPolicies_ ()
		{
			tracer_.Info ("ProcessPolicies()");
			InitDataStructures_ ();
			try {
				System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> dRules;
				FetchEffectivePoliciesAndRules_ (out dRules);
				if (policyNameToMergeInfo_.Count == 0) {
					tracer_.Info ("No effective policies for: {0} and feature: {1}", new object[] { principal_, securityFeature_ });
					return;
				}
				if (dRules.Count == 0) {
					tracer_.Info ("No security rules for principal: {0}, feature: {1}", new object[] { principal_, securityFeature_ });
					return;
				}
				foreach (Caltavex.AgentDataSecurityRule dRule in dRules) {
					ProcessSecurityRule_ (dRule);
				}
				SortRulesForChannels_ ();
				SortRulesForAppGroups_ ();
			} catch (System.Exception ex) {
				tracer_.Error (ex, "Failed to evaluate security rules");
				// The bare throw keeps the original exception and its stack trace after logging.
				throw;
			}
		}

		/// <summary>
		/// Copying the keys into an array first lets the loop replace each group's dictionary
		/// without enumerating the dictionary it is writing to.
		/// </summary>
		private void SortRulesForAppGroups_ ()
		{
			if (rulesPerAppGroupAndClassification_.Count <= 0) {
				return;
			}
			object[] groupIds = new object[rulesPerAppGroupAndClassification_.Count];
			rulesPerAppGroupAndClassification_.Keys.CopyTo (groupIds, 0);
			foreach (object groupId in groupIds) {
				rulesPerAppGroupAndClassification_[groupId] = SortRules_ (Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup, rulesPerAppGroupAndClassification_[groupId]);
			}
		}

		/// <summary>
		/// Iterates the enum rather than the table, which works because InitDataStructures_ created
		/// an entry for every Channels value. SortRules_ returns a fresh dictionary that replaces
		/// the old entry.
		/// </summary>
		private void SortRulesForChannels_ ()
		{
			foreach (Caltavex.Common.Policy.Inspector.Channels channel in System.Enum.GetValues (typeof (Caltavex.Common.Policy.Inspector.Channels))) {
				rulesPerChannelAndClassification_[channel] = SortRules_ (channel, rulesPerChannelAndClassification_[channel]);
			}
		}

		/// <summary>
		/// Add throws ArgumentException if two effective policies share a name, and
		/// ProcessPolicies_ logs and rethrows it. A policy's merge info is recorded before its
		/// rules are read, so the policy is recorded even when it yields no rules.
		/// </summary>
		private void FetchEffectivePoliciesAndRules_ (out System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> dRules)
		{
			dRules = new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> ();
			System.Collections.Generic.IList<Caltavex.Common.Policy.DlpPolicy> policies = repository_.GetPolicies (storage_, principal_, securityFeature_, true);
			tracer_.Info ("Collecting effective policies for {0}, total: {1} and they are {2} policies:", new object[] { securityFeature_, policies.Count, storage_ });
			foreach (Caltavex.Common.Policy.DlpPolicy policy in policies) {
				tracer_.Info (policy.Name);
				policyNameToMergeInfo_.Add (policy.Name, new PolicyMergingInfo (policy.Distance, policy.NoOverride, policy.Priority));
				dRules.AddRange (GetRulesFromPolicyBody_ (policy));
			}
		}

		/// <summary>
		/// Gives every channel an Allowed flag set and an empty classification table. The channel
		/// indexers used later rely on there being exactly one entry per Channels value.
		/// </summary>
		private void InitDataStructures_ ()
		{
			policyNameToMergeInfo_ = new System.Collections.Generic.Dictionary<string, PolicyMergingInfo> ();
			int channelCount = System.Enum.GetValues (typeof (Caltavex.Common.Policy.Inspector.Channels)).Length;
			allAllowed_ = true;
			appGroupRestrictions_ = new System.Collections.Generic.Dictionary<object, ChannelRestrictions> ();
			channelRestrictions_ = new System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.Channels, ChannelRestrictions> (channelCount);
			rulesPerChannelAndClassification_ = new System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.Channels, System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>>> (channelCount);
			rulesPerAppGroupAndClassification_ = new System.Collections.Generic.Dictionary<object, System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>>> ();
			foreach (Caltavex.Common.Policy.Inspector.Channels channel in System.Enum.GetValues (typeof (Caltavex.Common.Policy.Inspector.Channels))) {
				rulesPerChannelAndClassification_.Add (channel, new System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> (new ClassificationComparer ()));
				channelRestrictions_.Add (channel, ChannelRestrictions.Allowed);
			}
		}

		/// <summary>
		/// Inline definitions take precedence: when the body has any, the referenced definitions
		/// are never consulted, even if the inline path finds no rules. A missing body, or a body
		/// with neither kind of definition, yields an empty list, so the policy still counts as
		/// effective but adds no rules.
		/// </summary>
		private System.Collections.Generic.IEnumerable<Caltavex.AgentDataSecurityRule> GetRulesFromPolicyBody_ (Caltavex.Common.Policy.DlpPolicy policy)
		{
			System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> rules = new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> ();
			tracer_.Info ("Trying to get body for {0} from policy: {1}", new object[] { securityFeature_, policy.Name });
			Caltavex.Common.Policy.BasePolicyBody body = policy.GetBody (securityFeature_);
			if (body == null) {
				tracer_.Info ("Policy {0} doesn't have body for {1}", new object[] { policy.Name, securityFeature_ });
				return rules;
			}
			if (body.InlineDefinitions.Count > 0) {
				GetInlineRules_ (policy, rules, body);
				return rules;
			}
			tracer_.Info ("Policy {0} has no inline definitions - get the rules using the refs def", new object[] { policy.Name });
			if (body.Definitions.Count == 0) {
				tracer_.Warning ("Policy {0} has no inline definitions and full defs!", new object[] { policy.Name });
				return rules;
			}
			GetRulesFromRefs_ (policy, rules, body);
			return rules;
		}

		/// <summary>
		/// Only the first definition in the body is examined. The loop breaks at once if that
		/// definition's name lacks the prefix tested below, and it breaks after reading the
		/// definition otherwise. Each fetched item is a reference, so the rule is built from the
		/// item's target rather than from the item itself.
		/// </summary>
		private void GetRulesFromRefs_ (Caltavex.Common.Policy.DlpPolicy policy, System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> rules, Caltavex.Common.Policy.BasePolicyBody body)
		{
			foreach (Caltavex.Common.Policy.Inspector.PolicyDefinition definition in body) {
				if (!definition.Name.StartsWith ("$7-^$SecRules")) {
					break;
				}
				bool moreItems;
				System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.DefItem> items = repository_.GetAllDictionaryItems (definition.Id, 0u, 100000ul, out moreItems);
				if (items.Count == 0) {
					tracer_.Warning ("Could not fetch rule refs for policy {0}", new object[] { policy.Name });
					return;
				}
				foreach (Caltavex.Common.Policy.Inspector.DefItem item in items) {
					Caltavex.Common.Policy.Inspector.DefItemRef itemRef = new Caltavex.Common.Policy.Inspector.DefItemRef (item);
					rules.Add (new Caltavex.AgentDataSecurityRule (itemRef.TargetItem));
				}
				break;
			}
		}

		/// <summary>
		/// Reads only the first inline definition whose Id equals the reserved DataSecurityRules
		/// value; its added items supply the rule ids, which are then resolved in a single
		/// repository call. For example, a body listing 5 ids for which the repository returns 3
		/// items adds 3 rules and logs a 5-versus-3 warning. rules is a fresh list for each policy,
		/// so the count check covers this policy only.
		/// </summary>
		private void GetInlineRules_ (Caltavex.Common.Policy.DlpPolicy policy, System.Collections.Generic.ICollection<Caltavex.AgentDataSecurityRule> rules, Caltavex.Common.Policy.BasePolicyBody body)
		{
			tracer_.Info ("Policy {0} has inline definitions - read the security rules directly", new object[] { policy.Name });
			System.Collections.Generic.List<object> ruleIds = new System.Collections.Generic.List<object> ();
			foreach (Caltavex.Common.Policy.Inspector.PolicyDefinition definition in body.InlineDefinitions) {
				// Convert.ToUInt64 throws for a non-numeric Id, and that exception reaches
				// ProcessPolicies_, which logs and rethrows it.
				if (System.Convert.ToUInt64 (definition.Id) == (ulong)Caltavex.Common.Policy.Inspector.ReservedDefinitions.DataSecurityRules) {
					foreach (Caltavex.Common.Policy.Inspector.DefItem item in definition.ModificationsDescriptor.AddedItems) {
						ruleIds.Add (item.Id);
					}
					break;
				}
			}
			if (ruleIds.Count == 0) {
				tracer_.Warning ("Policy {0} has inline definitions - but no rules!", new object[] { policy.Name });
				return;
			}
			System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.DefItem> items = repository_.GetDefItems (storage_, principal_, Caltavex.Common.Policy.Inspector.ReservedDefinitions.DataSecurityRules, ruleIds);
			foreach (Caltavex.Common.Policy.Inspector.DefItem item in items) {
				rules.Add (new Caltavex.AgentDataSecurityRule (item));
			}
			if (rules.Count != ruleIds.Count) {
				tracer_.Warning ("Policy {0} has {1} rules in the body but only {2} were found!", new object[] { policy.Name, ruleIds.Count, rules.Count });
			}
		}

		/// <summary>
		/// Drops rules whose policy name is not among the fetched policies, which also ensures the
		/// policy-map lookups in SortInspectorRules_ find every remaining rule. A rule whose
		/// predicate names no classification is filed under ALL_DATA_RULE. A rule with a group id
		/// goes to the group tables; otherwise it goes to its channel.
		/// </summary>
		private void ProcessSecurityRule_ (Caltavex.AgentDataSecurityRule dRule)
		{
			tracer_.Debug ("Processing security rule ({0}) that belongs to policy {1}.", new object[] { dRule.Id.ToString (), dRule.PolicyName });
			if (!policyNameToMergeInfo_.ContainsKey (dRule.PolicyName)) {
				tracer_.Warning ("The inspected rule ({0}) refers to the policy {1} which is not available. The rule will be skipped.", new object[] { dRule.Id.ToString (), dRule.PolicyName });
				return;
			}
			bool classificationFound;
			System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.ClassificationRule> classifications;
			Caltavex.Common.Policy.Inspector.Channels relevantChannel;
			object relevantGroupId;
			bool checksFileProperties;
			bool tokenizationRequired;
			DrillDownRule_ (dRule.Predicate, out classificationFound, out classifications, out relevantChannel, out relevantGroupId, out checksFileProperties, out tokenizationRequired);
			if (!classificationFound) {
				classifications.Add (ALL_DATA_RULE);
			}
			bool ruleAllow = CheckRuleAllowed_ (dRule);
			if (!ruleAllow) {
				allAllowed_ = false;
			}
			if (relevantGroupId == null) {
				ProcessChannelRule_ (dRule, classifications, relevantChannel, checksFileProperties, ruleAllow, tokenizationRequired);
				return;
			}
			ProcessApplicationRule_ (dRule, classifications, relevantGroupId, checksFileProperties, ruleAllow, tokenizationRequired);
		}

		/// <summary>
		/// Files the rule under each of its classifications in the group's table, so a rule testing
		/// three classifications appears in three lists. Flag updates only clear Allowed or set
		/// other bits, on both the group entry and the aggregate ApplicationGroup channel entry, so
		/// the result does not depend on rule order. For example, a group with one Allow rule and
		/// one Block rule ends up without Allowed and with Monitored.
		/// </summary>
		private void ProcessApplicationRule_ (Caltavex.AgentDataSecurityRule dRule, System.Collections.Generic.IEnumerable<Caltavex.Common.Policy.Inspector.ClassificationRule> classifications, object relevantGroupId, bool checksFileProperties, bool ruleAllow, bool tokenizationReqired)
		{
			System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> rulesPerClassification;
			if (!rulesPerAppGroupAndClassification_.TryGetValue (relevantGroupId, out rulesPerClassification)) {
				rulesPerClassification = new System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> (new ClassificationComparer ());
				rulesPerAppGroupAndClassification_.Add (relevantGroupId, rulesPerClassification);
			}
			foreach (Caltavex.Common.Policy.Inspector.ClassificationRule classification in classifications) {
				System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule> rules;
				if (!rulesPerClassification.TryGetValue (classification, out rules)) {
					rules = new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> ();
					rulesPerClassification.Add (classification, rules);
				}
				rules.Add (dRule);
			}
			ChannelRestrictions groupRestrictions;
			// A group seen for the first time starts from Allowed, the same default every channel
			// starts from.
			if (!appGroupRestrictions_.TryGetValue (relevantGroupId, out groupRestrictions)) {
				groupRestrictions = ChannelRestrictions.Allowed;
			}
			// Each application rule also folds into the aggregate ApplicationGroup channel entry, so
			// channel-level queries reflect the union of all groups.
			ChannelRestrictions channelRestrictions = channelRestrictions_[Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup];
			if (!ruleAllow) {
				groupRestrictions &= ~ChannelRestrictions.Allowed;
				channelRestrictions &= ~ChannelRestrictions.Allowed;
			}
			if (CheckRuleRequiresMonitoring_ (dRule)) {
				groupRestrictions |= ChannelRestrictions.Monitored;
				channelRestrictions |= ChannelRestrictions.Monitored;
			}
			if (checksFileProperties) {
				groupRestrictions |= ChannelRestrictions.FilePropertiesMonitored;
				channelRestrictions |= ChannelRestrictions.FilePropertiesMonitored;
			}
			if (tokenizationReqired) {
				groupRestrictions |= ChannelRestrictions.TokenizationRequired;
				channelRestrictions |= ChannelRestrictions.TokenizationRequired;
			}
			// A message counts only when its layout says to show it, so a rule with a hidden
			// message does not set the end-user message flag.
			if (dRule.Message != null && new Caltavex.Common.Messaging.MessageCenterLayout (dRule.Message).ShowMessage) {
				groupRestrictions |= ChannelRestrictions.EndUserMessageExists;
				channelRestrictions |= ChannelRestrictions.EndUserMessageExists;
			}
			appGroupRestrictions_[relevantGroupId] = groupRestrictions;
			channelRestrictions_[Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup] = channelRestrictions;
		}

		/// <summary>
		/// Does the same filing and flag folding as ProcessApplicationRule_, but on the channel's
		/// own entry. relevantChannel is cast from a numeric id, so an id that is not a defined
		/// Channels value has no table entry and the indexer throws KeyNotFoundException.
		/// </summary>
		private void ProcessChannelRule_ (Caltavex.AgentDataSecurityRule dRule, System.Collections.Generic.IEnumerable<Caltavex.Common.Policy.Inspector.ClassificationRule> classifications, Caltavex.Common.Policy.Inspector.Channels relevantChannel, bool checksFileProperties, bool ruleAllow, bool tokenizationRequired)
		{
			System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> rulesPerClassification = rulesPerChannelAndClassification_[relevantChannel];
			foreach (Caltavex.Common.Policy.Inspector.ClassificationRule classification in classifications) {
				System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule> rules;
				if (!rulesPerClassification.TryGetValue (classification, out rules)) {
					rules = new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> ();
					rulesPerClassification.Add (classification, rules);
				}
				rules.Add (dRule);
			}
			ChannelRestrictions restrictions = channelRestrictions_[relevantChannel];
			if (!ruleAllow) {
				restrictions &= ~ChannelRestrictions.Allowed;
			}
			if (CheckRuleRequiresMonitoring_ (dRule)) {
				restrictions |= ChannelRestrictions.Monitored;
			}
			if (checksFileProperties) {
				restrictions |= ChannelRestrictions.FilePropertiesMonitored;
			}
			if (dRule.Message != null && new Caltavex.Common.Messaging.MessageCenterLayout (dRule.Message).ShowMessage) {
				restrictions |= ChannelRestrictions.EndUserMessageExists;
			}
			if (tokenizationRequired) {
				restrictions |= ChannelRestrictions.TokenizationRequired;
			}
			channelRestrictions_[relevantChannel] = restrictions;
		}

		/// <summary>
		/// Reads only the rule predicate's direct children and the children of any directly nested
		/// complex predicate. Tag predicates add their classification. A Channel context predicate
		/// sets either the channel or the group id from its first value, and a later one overwrites
		/// an earlier one. If both get set, the group id wins in ProcessSecurityRule_.
		/// </summary>
		private static void DrillDownRule_ (Caltavex.Common.Policy.Inspector.ComplexPredicate complexPredicate, out bool classificationFound, out System.Collections.Generic.IList<Caltavex.Common.Policy.Inspector.ClassificationRule> classifications, out Caltavex.Common.Policy.Inspector.Channels relevantChannel, out object relevantGroupId, out bool checksFileProperties, out bool tokenizationRequired)
		{
			classificationFound = false;
			checksFileProperties = false;
			tokenizationRequired = false;
			classifications = new System.Collections.Generic.List<Caltavex.Common.Policy.Inspector.ClassificationRule> ();
			relevantGroupId = null;
			// The default is ApplicationGroup. A rule with no channel predicate and no group id
			// therefore lands in the ApplicationGroup channel table, not in any group table.
			relevantChannel = Caltavex.Common.Policy.Inspector.Channels.ApplicationGroup;
			foreach (Caltavex.Common.Policy.Inspector.BasePredicate predicate in complexPredicate.Children) {
				if (predicate.Type == Caltavex.Common.Policy.Inspector.PredicateTypes.Tags) {
					Caltavex.Common.Policy.Inspector.ClassificationRule classification = ((Caltavex.Common.Policy.Inspector.TagPredicate)predicate).Rule;
					classifications.Add (classification);
					classificationFound = true;
					// The scan is skipped once both flags are true. The callee only ever sets the
					// flags, so later classifications cannot change them, but token predicates in
					// those later classifications are then not registered with
					// TokenDictionaryFetcher.
					if (!checksFileProperties || !tokenizationRequired) {
						GetClassificationInformationRequired_ (classification.Predicate, ref checksFileProperties, ref tokenizationRequired);
					}
				} else if (predicate.Type == Caltavex.Common.Policy.Inspector.PredicateTypes.Context) {
					Caltavex.Common.Policy.Inspector.ContextPredicate contextPredicate = (Caltavex.Common.Policy.Inspector.ContextPredicate)predicate;
					if (contextPredicate.ContextParameter == "Channel") {
						// Which field is read depends on the definition: for the reserved Channels
						// definition the channel comes from the value's Id, otherwise the group id
						// is parsed from the value's Value.
						if (Caltavex.Common.Policy.DlpPolicyUtils.CompareIds (contextPredicate.ParameterValuesDefinition.Id, Caltavex.Common.Policy.Inspector.ReservedDefinitions.Channels)) {
							relevantChannel = (Caltavex.Common.Policy.Inspector.Channels)System.Convert.ToUInt64 (contextPredicate.Values[0].Id);
						} else {
							relevantGroupId = System.Convert.ToUInt64 (contextPredicate.Values[0].Value);
						}
					}
				} else if (predicate.Type == Caltavex.Common.Policy.Inspector.PredicateTypes.Complex) {
					Caltavex.Common.Policy.Inspector.ComplexPredicate innerPredicate = (Caltavex.Common.Policy.Inspector.ComplexPredicate)predicate;
					foreach (Caltavex.Common.Policy.Inspector.BasePredicate child in innerPredicate.Children) {
						// Inside a nested complex predicate only the leading run of tag predicates
						// is read; the first child of any other type ends the inner scan.
						if (child.Type != Caltavex.Common.Policy.Inspector.PredicateTypes.Tags) {
							break;
						}
						Caltavex.Common.Policy.Inspector.ClassificationRule classification = ((Caltavex.Common.Policy.Inspector.TagPredicate)child).Rule;
						classifications.Add (classification);
						classificationFound = true;
						if (!checksFileProperties || !tokenizationRequired) {
							GetClassificationInformationRequired_ (classification.Predicate, ref checksFileProperties, ref tokenizationRequired);
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks a classification predicate recursively, descending into nested complex predicates
		/// and into classifications referenced by tag predicates. It only sets the two flags to
		/// true and never resets them. Token predicates set tokenizationRequired and are registered
		/// with TokenDictionaryFetcher. Context predicates on any of the seven document-property
		/// parameters listed below set filePropertiesRequired.
		/// </summary>
		private static void GetClassificationInformationRequired_ (Caltavex.Common.Policy.Inspector.ComplexPredicate classificationRulePred, ref bool filePropertiesRequired, ref bool tokenizationRequired)
		{
			foreach (Caltavex.Common.Policy.Inspector.BasePredicate predicate in classificationRulePred.Children) {
				switch (predicate.Type) {
				case Caltavex.Common.Policy.Inspector.PredicateTypes.Tokens:
					tokenizationRequired = true;
					Caltavex.TokenDictionaryFetcher.AddFromTokenPredicate ((Caltavex.Common.Policy.Inspector.TokenPredicate)predicate);
					break;
				case Caltavex.Common.Policy.Inspector.PredicateTypes.Tags:
					Caltavex.Common.Policy.Inspector.TagPredicate tagPredicate = (Caltavex.Common.Policy.Inspector.TagPredicate)predicate;
					GetClassificationInformationRequired_ (tagPredicate.Rule.Predicate, ref filePropertiesRequired, ref tokenizationRequired);
					break;
				case Caltavex.Common.Policy.Inspector.PredicateTypes.Context:
					Caltavex.Common.Policy.Inspector.ContextPredicate contextPredicate = (Caltavex.Common.Policy.Inspector.ContextPredicate)predicate;
					if (contextPredicate.ContextParameter == "AuthorUserName" || contextPredicate.ContextParameter == "FileCompany" || contextPredicate.ContextParameter == "FileCreationTime" || contextPredicate.ContextParameter == "FileModificationTime" || contextPredicate.ContextParameter == "FileSubject" || contextPredicate.ContextParameter == "FileTemplate" || contextPredicate.ContextParameter == "FileTitle") {
						filePropertiesRequired = true;
					}
					break;
				case Caltavex.Common.Policy.Inspector.PredicateTypes.Complex:
					Caltavex.Common.Policy.Inspector.ComplexPredicate complexPredicate = predicate as Caltavex.Common.Policy.Inspector.ComplexPredicate;
					GetClassificationInformationRequired_ (complexPredicate, ref filePropertiesRequired, ref tokenizationRequired);
					break;
				}
			}
		}

		/// <summary>
		/// Returns a new dictionary with the same classification keys and comparer, each list
		/// replaced by a sorted copy. The input lists keep their order.
		/// </summary>
		private System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> SortRules_ (Caltavex.Common.Policy.Inspector.Channels channel, System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> dict)
		{
			System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> sorted = new System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> (dict.Count, new ClassificationComparer ());
			foreach (Caltavex.Common.Policy.Inspector.ClassificationRule classification in dict.Keys) {
				// The protector's rules are ordered only by action. The other features' rules, on every channel, is ordered by policy distance, priority and whitelist status.
				sorted.Add (classification, securityFeature_ == "$$$protector" ? SortProtectorRules_ (dict[classification]) : SortInspectorRules_ (dict[classification]));
			}
			return sorted;
		}

		/// <summary>
		/// Moves Allow rules ahead of all others and treats every other pair as equal. List.Sort is
		/// not stable, so the order within the Allow group and within the rest need not follow the
		/// input.
		/// </summary>
		private static System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule> SortProtectorRules_ (System.Collections.Generic.IEnumerable<Caltavex.AgentDataSecurityRule> rules)
		{
			System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> sorted = new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> (rules);
			sorted.Sort ((r1, r2) => {
				if (r1.Action == r2.Action) {
					return 0;
				}
				if (r1.Action == Caltavex.Common.Policy.SecurityActions.Allow) {
					return -1;
				}
				if (r2.Action == Caltavex.Common.Policy.SecurityActions.Allow) {
					return 1;
				}
				return 0;
			});
			return sorted;
		}

		/// <summary>
		/// Buckets rules by distance in ascending order, then by priority in descending order
		/// through PriorityComparer, then emits each same-priority bucket by repeated selection.
		/// Rules from NoOverride policies get distance -1, so they come before any non-negative
		/// distance. For example, A (distance 2, priority 5), B (NoOverride, priority 1) and C
		/// (distance 2, priority 9) come out as B, C, A.
		/// </summary>
		private System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule> SortInspectorRules_ (System.Collections.Generic.ICollection<Caltavex.AgentDataSecurityRule> rules)
		{
			System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> sorted = new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> (rules.Count);
			System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.SortedDictionary<long, System.Collections.Generic.List<Caltavex.AgentDataSecurityRule>>> rulesByDistance = new System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.SortedDictionary<long, System.Collections.Generic.List<Caltavex.AgentDataSecurityRule>>> ();
			try {
				foreach (Caltavex.AgentDataSecurityRule rule in rules) {
					PolicyMergingInfo mergeInfo = policyNameToMergeInfo_[rule.PolicyName];
					// Stores the policy priority and the whitelist status on the rule objects
					// themselves. The same object can sit in several lists, and each pass writes
					// the same values.
					rule.Priority = mergeInfo.Priority;
					// IsWhitelistRule is true exactly when RulesUtils.GetBlacklistComplexPredicate
					// returns a predicate for the rule.
					rule.IsWhitelistRule = Caltavex.Common.Policy.Inspector.RulesUtils.GetBlacklistComplexPredicate (rule) != null;
					int distance = mergeInfo.Distance;
					if (mergeInfo.NoOverride) {
						distance = -1;
					}
					if (!rulesByDistance.ContainsKey (distance)) {
						rulesByDistance.Add (distance, new System.Collections.Generic.SortedDictionary<long, System.Collections.Generic.List<Caltavex.AgentDataSecurityRule>> (new PriorityComparer ()));
					}
					if (!rulesByDistance[distance].ContainsKey (mergeInfo.Priority)) {
						rulesByDistance[distance].Add (mergeInfo.Priority, new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> ());
					}
					rulesByDistance[distance][mergeInfo.Priority].Add (rule);
				}
				foreach (System.Collections.Generic.SortedDictionary<long, System.Collections.Generic.List<Caltavex.AgentDataSecurityRule>> rulesByPriority in rulesByDistance.Values) {
					foreach (System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> samePriorityRules in rulesByPriority.Values) {
						// Each pass picks the earliest whitelist rule with the highest Weight, or
						// index 0 when the bucket has no whitelist rule left, so non-whitelist
						// rules keep their input order after all whitelist rules. For example,
						// whitelist rules of weight 3 and 8 followed by a plain rule come out 8,
						// 3, plain. The selection is quadratic in the bucket size.
						while (samePriorityRules.Count > 0) {
							int best = 0;
							for (int i = 0; i < samePriorityRules.Count; i++) {
								if (samePriorityRules[i].IsWhitelistRule && !samePriorityRules[best].IsWhitelistRule) {
									best = i;
								} else if (samePriorityRules[i].IsWhitelistRule && samePriorityRules[best].IsWhitelistRule && samePriorityRules[i].Weight > samePriorityRules[best].Weight) {
									best = i;
								}
							}
							sorted.Add (samePriorityRules[best]);
							samePriorityRules.RemoveAt (best);
						}
					}
				}
			} catch (System.Exception ex) {
				tracer_.Error (ex, "_SortRules failed to sort security rules");
				// Any failure during sorting is logged and surfaced as an
				// SOperationAbortedException carrying InternalError, which replaces the original
				// exception type for callers.
				throw Caltavex.Utils.Exceptions.SOperationAbortedException.FromException (ex, Caltavex.Utils.Exceptions.Errors.InternalError);
			}
			return sorted;
		}

		/// <summary>
		/// Returns true as soon as one listed group has every bit of restriction set. Groups with
		/// no entry are skipped, and a null or empty list gives false. A secondaryId that is not a
		/// string array throws ArgumentException, and a non-numeric id throws from
		/// Convert.ToUInt64.
		/// </summary>
		private bool CheckApplicationGroupsForRestrication_ (object secondaryId, Caltavex.ProcessedInspectionData.ChannelRestrictions restriction)
		{
			if (secondaryId == null) {
				return false;
			}
			if (!(secondaryId is string[])) {
				throw new System.ArgumentException ("secondaryId");
			}
			string[] groupIds = (string[])secondaryId;
			foreach (string groupIdText in groupIds) {
				ulong groupId = System.Convert.ToUInt64 (groupIdText);
				tracer_.Info ("CheckApplicationGroupsForRestrication_id ={0}", new object[] { groupId });
				ChannelRestrictions groupRestrictions;
				if (appGroupRestrictions_.TryGetValue (groupId, out groupRestrictions) && (groupRestrictions & restriction) == restriction) {
					tracer_.Info ("CheckApplicationGroupsForRestrication_id ={0} found restriction TRUE", new object[] { groupId });
					return true;
				}
				tracer_.Info ("CheckApplicationGroupsForRestrication_id ={0} NO restriction false", new object[] { groupId });
			}
			tracer_.Info ("CheckApplicationGroupsForRestrication: appgroupid(secondaryid) is empty or missing criteria: returning false");
			return false;
		}

		/// <summary>
		/// Uses the opposite quantifier: returns false as soon as one listed group has lost
		/// Allowed. Groups with no entry count as allowed, so an empty array or an array of only
		/// unknown ids gives true, while null gives false.
		/// </summary>
		private bool IsAllApplicationGroupsAllowed_ (object secondaryId)
		{
			if (secondaryId == null) {
				return false;
			}
			if (!(secondaryId is string[])) {
				throw new System.ArgumentException ("secondaryId");
			}
			string[] groupIds = (string[])secondaryId;
			foreach (string groupIdText in groupIds) {
				ulong groupId = System.Convert.ToUInt64 (groupIdText);
				ChannelRestrictions groupRestrictions;
				if (appGroupRestrictions_.TryGetValue (groupId, out groupRestrictions) && (groupRestrictions & ChannelRestrictions.Allowed) != ChannelRestrictions.Allowed) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Concatenates the per-group lists in the order the ids are listed, without re-sorting
		/// across groups. For example, if groups 4 and 9 both hold rules for one classification,
		/// the result lists group 4's rules followed by group 9's. Unknown ids are skipped, and
		/// null yields an empty dictionary.
		/// </summary>
		private System.Collections.Generic.IDictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> GetAllDataSecurityRulesForApplicationGroups_ (object secondaryId)
		{
			System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> result = new System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> (new ClassificationComparer ());
			if (secondaryId == null) {
				return result;
			}
			if (!(secondaryId is string[])) {
				throw new System.ArgumentException ("secondaryId");
			}
			string[] groupIds = (string[])secondaryId;
			foreach (string groupIdText in groupIds) {
				System.Collections.Generic.Dictionary<Caltavex.Common.Policy.Inspector.ClassificationRule, System.Collections.Generic.IList<Caltavex.AgentDataSecurityRule>> groupRules;
				if (!rulesPerAppGroupAndClassification_.TryGetValue (System.Convert.ToUInt64 (groupIdText), out groupRules)) {
					continue;
				}
				foreach (Caltavex.Common.Policy.Inspector.ClassificationRule classification in groupRules.Keys) {
					if (!result.ContainsKey (classification)) {
						result.Add (classification, new System.Collections.Generic.List<Caltavex.AgentDataSecurityRule> ());
					}
					foreach (Caltavex.AgentDataSecurityRule rule in groupRules[classification]) {
						result[classification].Add (rule);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A rule counts as allowed only when its action is Allow or NotDefined, it carries no
		/// DataLabel label, and it has either no message or a message whose layout does not show
		/// it. For example, an Allow rule with a shown message is not allowed, which clears Allowed
		/// on its channel.
		/// </summary>
		private static bool CheckRuleAllowed_ (Caltavex.Common.Policy.Inspector.DataSecurityRule rule)
		{
			if (rule.Action == Caltavex.Common.Policy.SecurityActions.Allow || rule.Action == Caltavex.Common.Policy.SecurityActions.NotDefined) {
				if (!CheckRuleContainsDataLabel_ (rule)) {
					return rule.Message == null || !new Caltavex.Common.Messaging.MessageCenterLayout (rule.Message).ShowMessage;
				}
			}
			return false;
		}

		private static bool CheckRuleContainsDataLabel_ (Caltavex.Common.Policy.Inspector.DataSecurityRule rule)
		{
			return rule.DataLabel.HasValue && rule.DataLabel.Value == Caltavex.Common.Policy.DataLabeling.DataLabel;
		}

		/// <summary>
		/// Any blocking, asking, shadowing, encrypting or classifying action, or an Alert or Log
		/// event action, requires monitoring. An Allow or NotDefined rule requires it whenever it
		/// has a message object, shown or not, so an Allow rule with a hidden message is both
		/// allowed and monitored.
		/// </summary>
		private static bool CheckRuleRequiresMonitoring_ (Caltavex.AgentDataSecurityRule rule)
		{
			if (rule.Action == Caltavex.Common.Policy.SecurityActions.AskUser || rule.Action == Caltavex.Common.Policy.SecurityActions.AllowAndShadow || rule.Action == Caltavex.Common.Policy.SecurityActions.Block || rule.Action == Caltavex.Common.Policy.SecurityActions.Encrypt || rule.Action == Caltavex.Common.Policy.SecurityActions.Classify || rule.EventAction == Caltavex.Common.Policy.EventActions.Alert || rule.EventAction == Caltavex.Common.Policy.EventActions.Log) {
				return true;
			}
			return (rule.Action == Caltavex.Common.Policy.SecurityActions.Allow || rule.Action == Caltavex.Common.Policy.SecurityActions.NotDefined) && rule.Message != null;
		}

		/// <summary>
		/// Treats classification rules as equal when their Ids convert to the same Int64, so
		/// separate ClassificationRule objects for one classification share a bucket. Null equals
		/// only null and hashes as 0.
		/// </summary>
		internal class ClassificationComparer : System.Collections.Generic.IEqualityComparer<Caltavex.Common.Policy.Inspector.ClassificationRule> {
			public bool Equals (Caltavex.Common.Policy.Inspector.ClassificationRule x, Caltavex.Common.Policy.Inspector.ClassificationRule y)
			{
				if (x == null && y == null) {
					return true;
				}
				if (x == null || y == null) {
					return false;
				}
				return System.Convert.ToInt64 (x.Id) == System.Convert.ToInt64 (y.Id);
			}

			public int GetHashCode (Caltavex.Common.Policy.Inspector.ClassificationRule obj)
			{
				return (obj == null ? 0L : System.Convert.ToInt64 (obj.Id)).GetHashCode ();
			}
		}

		/// <summary>
		/// Reverses the natural order so larger priorities come first: Compare(9, 5) returns -1,
		/// which puts 9 before 5.
		/// </summary>
		private class PriorityComparer : System.Collections.Generic.IComparer<long> {
			public int Compare (long x, long y)
			{
				if (x == y) {
					return 0;
				}
				if (x <= y) {
					return 1;
				}
				return -1;
			}
		}

		/// <summary>
		/// Holds the per-policy sort keys copied from the DlpPolicy at fetch time. The this() chain
		/// initializes the struct before its auto-property setters run.
		/// </summary>
		private struct PolicyMergingInfo {
			public int Distance { get; private set; }
			public bool NoOverride { get; private set; }
			public long Priority { get; private set; }

			public PolicyMergingInfo (int distance, bool noOverride, long priority)
				: this ()
			{
				Distance = distance;
				NoOverride = noOverride;
				Priority = priority;
			}
		}

		/// <summary>
		/// Allowed is the starting state and is only ever cleared, while every other bit is only
		/// ever set, so each flag set is the union of its rules' needs. Queries test a bit by
		/// masking and comparing the result with that bit.
		/// </summary>
		[System.Flags]
		private enum ChannelRestrictions : ulong {
			None = 0x0,
			Allowed = 0x1,
			Monitored = 0x2,
			FilePropertiesMonitored = 0x4,
			EndUserMessageExists = 0x8,
			TokenizationRequired = 0x10,
		}
	}
}
