/*
 * Exposes policy-area actions as typed methods that forward a name from the nested Features
 * constants, the "policies" permission, the Read right and any call arguments to the inherited
 * ExecuteFeature. Arguments are positional and pass in the order each method lists them, so the
 * feature registered under that name must expect the same order. Only GetRecentPolicies hands the
 * feature's result back to its caller; every other method is void and drops it.
 */
using System.Collections;
using System.Collections.Generic;
using Caltavex.Common.Login;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.UI.Common.Features
{
	/// <summary>
	/// Each method starts one policy-area feature by its registered name, guarded by Read on
	/// the "policies" permission; ExecuteFeature's check and dispatch live in the base class.
	/// </summary>
	public class PolicyWorldFeaturesInvoker : BaseFeaturesInvoker
	{
		#region Consts
		/// <summary>
		/// These strings are the keys handed to ExecuteFeature, so each must match the name a
		/// feature was registered under exactly. The class is abstract, so it can't be instantiated
		/// and serves only to group the constants.
		/// </summary>
		public abstract class Features
		{
			public const string ImportClassification = "ImportClassification";
			public const string ImportPolicy = "ImportPolicy";
			public const string ImportLegacyPolicy = "ImportLegacyPolicy";
			public const string OpenGlobalEndUserDialogs = "OpenGlobalEndUserDialogs";
			public const string ActivatePolicyWorld = "ActivatePolicyWorld";
			public const string NewProtectorPolicy = "NewProtectorPolicy";
			public const string NewEncryptorPolicy = "NewEncryptorPolicy";
			public const string NewInspectorPolicy = "NewInspectorPolicy";
			public const string NewMobilePolicy = "NewMobilePolicy";
			public const string NewMediaEncryptionPolicy = "NewMediaEncryptionPolicy";
			public const string NewClassification = "NewClassification";
			public const string NewDiscoveryPolicy = "NewDiscoveryPolicy";
			public const string OpenDlpPolicy = "OpenDlpPolicy";
			public const string OpenDlpPanel = "OpenDlpPanel";
			public const string OpenClassificationRule = "OpenClassificationRule";
			public const string OpenClassification = "OpenClassification";
			public const string OpenPolicyByDataSecurityRule = "OpenPolicyByDataSecurityRule";
			public const string OpenPolicyByName = "OpenPolicyByName";
			public const string GetRecentPolicies = "GetRecentPolicies";
			public const string UpdateClassificationSensitivity = "UpdateClassificationSensitivity";
		}

		#endregion

		public void ActivatePolicyWorld()
		{
			// Every method passes the same "policies" permission and Read right, so a user
			// allowed to view the module may also create, open or update policies through here.
			this.ExecuteFeature(Features.ActivatePolicyWorld, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		public void NewProtectorPolicy()
		{
			this.ExecuteFeature(Features.NewProtectorPolicy, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		public void NewEncryptorPolicy()
		{
			this.ExecuteFeature(Features.NewEncryptorPolicy, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		public void NewInspectorPolicy()
		{
			this.ExecuteFeature(Features.NewInspectorPolicy, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		public void NewMobilePolicy()
		{
			this.ExecuteFeature(Features.NewMobilePolicy, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

        /// <summary>
        /// Unlike the creation and activation methods around it, this one forwards data: the
        /// sensitivity name map follows the right as an extra argument.
        /// </summary>
        public void UpdateClassificationSensitivity(Dictionary<string, string> sensitivityNames)
        {
            this.ExecuteFeature(Features.UpdateClassificationSensitivity, "policies", Caltavex.Common.Login.AccessRights.Rights.Read, sensitivityNames);
        }

		public void NewMediaEncryptionPolicy()
		{
			this.ExecuteFeature(Features.NewMediaEncryptionPolicy, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		public void NewClassification()
		{
			this.ExecuteFeature(Features.NewClassification, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		public void NewDiscoveryPolicy()
		{
			this.ExecuteFeature(Features.NewDiscoveryPolicy, "policies", Caltavex.Common.Login.AccessRights.Rights.Read);
		}

		/// <summary>
		/// Category comes before the policy object, and the receiving feature gets them by
		/// position, so reordering these parameters means changing the registered feature as well.
		/// </summary>
		public void OpenDlpPolicy(PolicyCategory category, object policy)
		{
			this.ExecuteFeature(Features.OpenDlpPolicy, "policies", AccessRights.Rights.Read, category, policy);
		}

		public void OpenDlpPanel(PolicyCategory category)
		{
			this.ExecuteFeature(Features.OpenDlpPanel, "policies", AccessRights.Rights.Read, category);
		}
        /// <summary>
        /// The predicate type, defId and itemId are forwarded with no checks, so null or a value of
        /// any type reaches ExecuteFeature unchanged. The same holds for the other Open methods
        /// below.
        /// </summary>
        public void OpenClassificationRule(PredicateTypes predicateType, object defId, object itemId)
        {
            this.ExecuteFeature(Features.OpenClassificationRule, "policies", AccessRights.Rights.Read, predicateType, defId, itemId);
        }

        public void OpenClassification(object defId, object itemId)
        {
            this.ExecuteFeature(Features.OpenClassification, "policies", AccessRights.Rights.Read, defId, itemId);
        }

		public void OpenPolicyByDataSecurityRule(object defId, object itemId)
		{
			this.ExecuteFeature(Features.OpenPolicyByDataSecurityRule, "policies", AccessRights.Rights.Read, defId, itemId);
		}

		/// <summary>
		/// policyName is forwarded without a null or empty check.
		/// </summary>
		public void OpenPolicyByName(string policyName)
		{
			this.ExecuteFeature(Features.OpenPolicyByName, "policies", AccessRights.Rights.Read, policyName);
		}

		/// <summary>
		/// A null result passes through the cast as null, while a result of any other type than
		/// SortedList throws InvalidCastException here, not inside the feature.
		/// </summary>
		public SortedList GetRecentPolicies()
		{
			return (SortedList)this.ExecuteFeature(Features.GetRecentPolicies, "policies", AccessRights.Rights.Read);
		}
	}
}
