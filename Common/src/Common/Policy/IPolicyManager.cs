using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Config;
using Caltavex.Utils.Tasks;
using Caltavex.Common.Domain;


namespace Caltavex.Common.Policy
{
    /// <summary>
    /// The IPolicyManager interface is providing an intermediate layer for accessing Caltavex's policeis located in
    /// CaltavexRepository. It assumes the policy is datailed in the xml format called SAF.
    /// </summary>
    public interface IPolicyManager : IDefinitionManager, IApplicationInfoManager, IDisposable
    {
        #region Policies General Method
        // *************************** Policies General Method **************************** //

        /// <summary>
        /// Returns the special identifier that is attached to the default built-in policy.
        /// Never throws an exception.
        /// </summary>
        object BuiltinDefaultPolicyId { get; }

        /// <summary>
        /// Returns the special identifier that is attached to the default custom policy.
        /// Never throws an exception.
        /// </summary>
        object CustomDefaultPolicyId { get; }

        /// <summary>
        /// Returns a list of all the policies existing in the SafeBox.
        /// Returned policies are the latest versions checked-in also known as release.
        /// If no policies are available, the list length will be zero.
        /// Never throws an exception.
        /// </summary>
        /// <returns>array of DlpPolicy</returns>
        DlpPolicy[] GetPoliciesMetadata();

        /// <summary>
        /// Returns a list of all the policies existing in the SafeBox
        /// that are relevant to the specified feature.
        /// Returned policies are the latest versions checked-in also known as release.
        /// If no policies are available or no policies that are relevant
        /// for the specified feature, the list length will be zero.
        /// Never throws an exception.
        /// </summary>
        /// <returns>array of DlpPolicy</returns>
        DlpPolicy[] GetPoliciesMetadata(string feature);

        /// <summary>
        /// Returns the latest checked in version of a policy with the specified input name.
        /// Throws exception if the was no policy found by the input name.
        /// </summary>
        [Throws(Errors.PolicyByNameNotFound, @"Failed to find a policy of the input name")]
        DlpPolicy GetPolicyMetadata(string policyName);

        /// <summary>
        /// Fetches the policy from the safebox by its ID. All the information related to the
        /// policy is fetched except for the actual policy body, please see GetPolicyBody to fetch
        /// a policy body.
        /// The returned policy can either be 'checked in' or 'checked out' policy.
        /// Throws exception if a policy is not found.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy ID is invalid")]
        DlpPolicy GetPolicyMetadata(object policyId);

        /// <summary>
        /// Returns a policy with a specified revision number. This method takes into account a previous revision
        /// policy that was 'checked-out' (and is not yet 'checked-in') and does not have a revision number.
        /// Throws exception if a policy is not found.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy ID is invalid")]
        [Throws(Errors.PolicyRevisionNotFound, @"No policy found for the required revision")]
        DlpPolicy GetPolicyMetadata(object policyId, uint revision);

        /// <summary>
        /// Returns the custom default policy. If the default policy "Caltavex Default Policy" does not exists it is
        /// created based on the factory default policy file.
        /// </summary>
        [Throws(Errors.DefaultPolicyNotFound, @"Default policy is corrupted")]
		[Throws(Errors.InvalidPolicyId, @"Could not find default policy")]
		DlpPolicy GetDefaultPolicy(string featureName);


        /// <summary>
        /// Variant of GetDefaultPolicy that also chooses whether the default is built from the
        /// template body; it carries the same failure codes as the overload above.
        /// </summary>
        [Throws(Errors.DefaultPolicyNotFound, @"Default policy is corrupted")]
		[Throws(Errors.InvalidPolicyId, @"Could not find default policy")]
		DlpPolicy GetDefaultPolicy(bool useTemplate, string featureName);


        /// <summary>
        /// Determines if the input policy a default policy.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, "Input policy does not have a valid ID")]
        bool IsDefaultPolicy(DlpPolicy policy);


        /// <summary>
        /// Fetches one of the fixed policies listed in ReservedPolicyIds.ReservedIds rather than a
        /// policy looked up by name or stored ID.
        /// </summary>
        DlpPolicy GetReservedPolicy(ReservedPolicyIds.ReservedIds reservedId);
        /// <summary>
        /// Commits a reserved policy and returns the stored copy; callers should keep working with
        /// the returned instance, not the one they passed in.
        /// </summary>
        DlpPolicy CommitReservedPolicy(DlpPolicy policy);


        /// <summary>
        /// Returns the policy definition for the input policy metadata class.
        /// This definition is in Xml format.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy is unknown")]
        string GetPolicyBody(DlpPolicy policy);

        /// <summary>
        /// Creates a policy. If checkout is true, creates a new 'checked out' policy,
        /// otherwise will create 'checked in version 1' policy.
        /// </summary>
        [Throws(Errors.PolicyByNameExist, @"A policy of the input name already exists")]
		[Throws(Errors.IllegalPolicyName, @"Input name is not a valid policy name")]
		DlpPolicy CreatePolicy(string name, string author, string description, string body, PolicyOptions options, IList associations, bool checkout, bool policyVisibility, bool useGlobalPolicyVisibility);

        /// <summary>
        /// Creates a policy from a prepared DlpPolicy object; it has the same name checks as the
        /// overload that takes separate fields.
        /// </summary>
        [Throws(Errors.IllegalPolicyName, @"Input name is not a valid policy name")]
        [Throws(Errors.PolicyByNameExist, @"A policy of the input name already exists")]
        DlpPolicy CreatePolicy(DlpPolicy policy, bool checkout);

        /// <summary>
        /// Deletes a policy from the SafeBox. The policy identification is extracted from the input
        /// policy (policy.Id). In case of successful removal the policy Id of the input policy is
        /// set to null in order to indicated that the input policy is not in use any longer.
        /// In case the input policy is part of an associations it is removed as well.
        /// </summary>
        [Throws(Errors.DeleteDefaultUIPolicy, @"Attempt to delete the default UI policy")]
        void DeletePolicy(DlpPolicy policy);

		/// <summary>
		/// Checkout the policy as a draft or updates existing checkout
		/// *** Can't checkout the ONLY existing built-in default policy***
		/// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy is unknown")]
        DlpPolicy CheckoutPolicy(DlpPolicy policy, bool updateOnly);

        /// <summary>
        /// Returns true if the policy is currently 'checked-out'.
        /// Throws exceptions if an illegal policy id is provided.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy is unknown")]
        bool IsCheckedOut(DlpPolicy policy);

		/// <summary>
		/// Lets the caller check a name before CreatePolicy or CommitPolicy, which throw
		/// PolicyByNameExist on a name that is already taken.
		/// </summary>
		bool IsPolicyNameUsed(string policyName);

        /// <summary>
        /// Commits changes for the input policy. The changes must be extracted from the policy
        /// body (byte[] policy.Body). The comment is in order to simplify the format sent to the back - end.
        /// If commit succeeds, the method returns an un-dirty policy metadata, otherwise it returns null.
        /// In case force is false, the method will succeed only if the input policy revision number is bigger
        /// than the revision number in the safebox;
        /// The user name argument is not being used since the back-end fetches the user name on his own.
        /// </summary>
        [Throws(Errors.PolicyRevisionNewer, @"Stored policy has higher revision")]
        [Throws(Errors.InvalidPolicyId, @"Input policy is unknown")]
		[Throws(Errors.PolicyByNameExist, @"Policy's new name is already used by another policy")]
        [Throws(Errors.IllegalPolicyName, @"Policy name is invalid")]
        DlpPolicy CommitPolicy(DlpPolicy policy, bool force, bool release);

        /// <summary>
        /// Bulk form of CommitPolicy. Note that release and force come in the opposite order to the
        /// single-policy overload, so positional bool arguments are easy to swap by mistake.
        /// </summary>
        IList<DlpPolicy> CommitPolicies(IList<DlpPolicy> policies, bool release, bool force);

        /// <summary>
        /// Releases a push policy. Can be called only if the target policy is of type push.
        /// Once the method is called a new hyper secret string is
        /// generated as an ID for the pushed policy. The
        /// newly generated ID is assigned to the policy member
        /// Id which is kept identical to the new policy ID.
        /// Throws an exception if release failed.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy is unknown")]
        void ReleasePolicy(DlpPolicy policy);

		/// <summary>
		/// Validates the policy name according to file naming conventions
		/// </summary>
		bool IsValidPolicyName(string name);

		//Policy templates
		DlpPolicy[] GetPolicyTemplatesMetadata();
		/// <summary>
		/// Filters the templates by name; the overload with no arguments returns all of them.
		/// </summary>
		DlpPolicy[] GetPolicyTemplatesMetadata(string templateName);

		/// <summary>
		/// Body text used when a default policy is built from the template.
		/// </summary>
		string GetDefaultPolicyTemplateBody();

		/// <summary>
		/// Template form of CreatePolicy, without options, associations or visibility settings.
		/// </summary>
		DlpPolicy CreatePolicyTemplate(string name, string author, string description, string body, bool checkout);

		/// <summary>
		/// Template names are checked separately from policy names through IsValidPolicyName.
		/// </summary>
		bool IsValidPolicyTemplateName(string name);

		// Returns policy template file extension
		string PolicyTemplateFileExtension
		{
			// Read-only; callers cannot change the template file extension.
			get;		
		}

        #endregion

        #region Policy Configuration
        // *************************** Policy Configuration *************************** //

        IPolicyPublisher PolicyPublisher { get; set; }

        /// <summary>
        /// Returns the configuration that PublishPolicy expects for the given policy.
        /// </summary>
        IConfiguration GetPublishConfig(object policyId);

        /// <summary>
        /// Publish the policy according to the policy configuration.
        /// Throws exceptions if error occures in one of the publish targets
        /// argument may be provided containing the shortname and error descriptions of the failing publish targets.
        /// </summary>
        [Throws(Errors.InvalidPolicyId, @"Input policy id is invalid")]
        [Throws(Errors.PolicyPublishFailure, @"Failed to publish policy to all publish targets. Failing publish target names and error descriptions are provided as arguments (name1 (string), error1 (string), name2, error2, etc...")]
        void PublishPolicy(object policyId, IConfiguration publishConfig, out string policyName);

        /// <summary>
        /// Runs in the background; the returned sampler reports progress instead of the call
        /// blocking until every policy is published.
        /// </summary>
        IProgressSampler PublishAllPolicies(IConfiguration publishConfig);

        /// <summary>
        /// Same as PublishAllPolicies, but limited to the given list of policies.
        /// </summary>
        IProgressSampler PublishPolicies(IList policies, IConfiguration publishConfig);

        /// <summary>
        /// Un-publish the policy according to the policy configuration.
        /// Throws exceptions if error occures in one of the publish targets
        /// argument may be provided containing the shortname and error descriptions of the failing publish targets.
        /// </summary>
        [Throws(Errors.PolicyPublishFailure, @"Failed to un-publish policy from all publish targets. Failing publish target names and error descriptions are provided as arguments.")]
        [Throws(Errors.InvalidPolicyId, @"Input policy ID is invalid or unknown")]
        void UnpublishPolicy(object policyId, uint revision);
        #endregion

		#region Device List
		/// <summary>
		/// The bool result only reports whether the import started; the computers read from the
		/// file are retrieved later through GetDeviceListComputers.
		/// </summary>
		bool StartDeviceListImportFromFile(string deviceListFile, bool distinct);
		/// <summary>
		/// Returns the computers produced by the import started with StartDeviceListImportFromFile.
		/// </summary>
		IEnumerable GetDeviceListComputers();
		/// <summary>
		/// Reads a media list straight from the given file without going through the import.
		/// </summary>
		IEnumerable GetMediaListFromFile(string fileName);
        #endregion

		#region Repository

        /// <summary>
        /// Validates access to a repository. If the given user name,
        /// and password do not match a valid domain user, an exception is thrown.
        /// Note: user will be validated as administrator only in repositories located under: <system drive>:\Program Files\Caltavex or <system drive>:\Program Files (x86)\Caltavex
        /// </summary>
        /// <param name="logRepositoyPath">The path to the repository.</param>
        /// <param name="domain">Domain name.</param>
        /// <param name="name">User name</param>
        /// <param name="password">User password</param>
        /// <returns>True if sucessful, false if failed</returns>
        [Throws(Errors.LogonFailed, @"Failed to login")]
        [Throws(Errors.ArchivePathNotFound, @"Could not find log repository folder")]
        bool ValidateLogRepositoryAccess(string logRepositoyPath, string domain, string name, string password);

		#endregion

		#region Association

        /// <summary>
        /// Gets all the associations defined in the SafeBox.
        /// Each row represents single association between an entity's path and a policy.
        /// Throws exceptions if there is a problem with the data source.
        /// </summary>
        [Throws(Errors.DataSourceError, @"If there was some problem with the data source")]
        DataTable GetAllAssociations();

        /// <summary>
        /// Returns the associations of the input policy.
        /// Throws exceptions if there is a problem with the data source.
        /// </summary>
        [Throws(Errors.DataSourceError, @"If there was some problem with the data source")]
        IList GetPolicyAssociations(object policyId);

        /// <summary>
        /// Returns a list with the associated polices in the input entity level. The ordering of the list is
        /// from the highest priority policy id to the lowest priority. The following method will not search any
        /// container hirerarchy but only in the exact match. Each policy is described by a hash table containing the
        /// following fields: path, pathType, entityType, and policyId.
        /// Throws exceptions if there is a problem with the data source.
        /// </summary>
        [Throws(Errors.DataSourceError, @"If there was some problem with the data source")]
        object[] GetEntityAssociations(uint entityId, uint entityType);

        /// <summary>
        /// Checks if the input entity is associated to the input policy.
        /// Throws exceptions if there is a problem with the data source.
        /// </summary>
        [Throws(Errors.DataSourceError, @"If there was some problem with the data source")]
        bool IsEntityAssociatedToPolicy(uint entityId, uint entityType, object policyId);

        /// <summary>
        /// Finds the associations for the input entity among the given list of groups and directory containers.
        /// In a group the method checks for exact match. In a directory container the method checks for an entry
        /// with an ancestor relationship.
        /// </summary>
        /// <param name="entityId">Id of entity to search association</param>
        /// <param name="entityType">Type of entity to search association for</param>
        /// <param name="groupsIds">The group IDs to search the entity for</param>
        /// <param name="pathIds">The paths ids to search the entity for</param>
        /// <param name="pathTypes">The paths types for each path id</param>
        /// <returns> The found association entries in descending order according to the priority mechanism.
        /// KEYS - For each entry return, a hashtable is returned with the following fields.
        /// policyId. VALUES - A list of policy ids that the entity relates to.
        /// </returns>
        [Throws(Errors.DataSourceError, @"If there was some problem with the data source")]
        IDictionary FindEntityAssociations(uint entityId, uint entityType, uint[] groupsIds, uint[] pathIds, uint[] pathTypes, string feature);

        /// <summary>
        /// Gets a list of objects with the following types and ids list, and fills the associaitons of these
        /// objects along with details about each object.
        /// </summary>
		/// <param name="objTypes">The types of objects</param>
		/// <param name="objIds">The ids of the objects</param>
		/// <returns>List of objects with details</returns>
        [Throws(Errors.NotEnoughPermissions, "If the user does not have permissions to some of the specified objects.")]
        DirectoryObject[] GetDirectoryObjects(DirectoryObject.ObjectType[] objTypes, uint[] objIds, string[] objNames);

		/// <summary>
		/// Resolves a user by name rather than by entity ID, filtered by feature; results use the
		/// same dictionary shape as FindEntityAssociations.
		/// </summary>
		[Throws(Errors.NotEnoughPermissions, "If the user does not have permissions to ask about the specified user.")]
		IDictionary ProvideUserAssociations(string userName, string feature);

		/// <summary>
		/// Computer counterpart of ProvideUserAssociations.
		/// </summary>
		[Throws(Errors.NotEnoughPermissions, "If the user does not have permissions to ask about the specified computer.")]
		IDictionary ProvideComputerAssociations(string computerName, string feature);

        #endregion
		}
	}
