using System;
using System.Collections;
using System.Collections.Generic;
using Caltavex.Common.Policy;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Config;

namespace Caltavex
{
    /// <summary>
    /// This interface defines the minimum set of services required for data access to be used by parts of the PM library. 
    /// </summary>
    public interface IPolicyDataSource : IDefinitionDataSource, IApplicationInfoDataSource
    {
		#region Policy Transaction

		/// <summary>
		/// Starts a SQL transaction on the common policy server objects (Policy, DLP Definitions and Device Classes)
		/// </summary>
		/// <remarks>Once called, all policy and definitions service method calls must be made using the same PMServerDS instance</remarks>
		/// <seealso cref="PolicyDataSource.EndPolicyTransaction"/>
		/// <returns>A transcation context, should be supplied to any additional transacted method calls</returns>
		object StartPolicyTransaction();

		/// <summary>
		/// Ends a SQL transaction on the common policy server objects (Policy, DLP Definitions and Device Classes)
		/// </summary>
		/// <seealso cref="PolicyDataSource.StartPolicyTransaction"/>
		/// <param name="transactionContext">An object returned from <see cref="PolicyDataSource.StartPolicyTransaction"/></param>
		/// <param name="commit">The SQL transaction is committed if set to true</param>
		void EndPolicyTransaction(object transactionContext, bool commit);

		#endregion

        #region Policy Services

		/// <summary>
		/// Inserted placed holder to reserve the next Id of a policy
		/// </summary>
        object ReservedId
        {
            // Reading this reserves an id that can later be passed to CreatePolicy.
            get;
        }

        /// <summary>
        /// Retrieve all the existing policies, exluded policy by Id, 
        /// </summary>
        /// <param name="feature">Select only Policies of this Feature. When feature is null or 0 all policies are checked</param>
        /// <param name="loadBody">If set the policy body will be included in the policy</param>
        /// <param name="excluded">A list of policy Ids to exclude from this method, could by comma seperated IDs or a single Id</param>
        /// <returns>All policies that meet the criteria</returns>
		DlpPolicy[] GetAllPolicies(string feature, bool loadBody, params object[] excluded);

        /// <summary>
        /// Retrieves all the policies with the specified names along with the SMART list policies that reference any of them.
        /// </summary>
        /// <param name="policyNames">List of exact names of the policies whose info should be returned</param>
		/// <param name="loadBody">If set the policy body will be included in the policy</param>
        /// <param name="excluded">A list of policy Ids to exclude from this method, could by comma seperated IDs or a single Id</param>
        /// <returns>Array of policies matching the provided names</returns>
        /// <remarks>If global parameter smartReportsEnabled is set to 0, the SMART lists will not be included in the result.</remarks>
        DlpPolicy[] GetAllPolicies(IList policyNames, bool loadBody, params object[] excluded);
        
        /// <summary>
        /// Retrieves a policy object corresponding to the input name.
        /// </summary>
		/// <remarks>
        /// If 'checkout' parameter is set to true, the policy will be locked on the server for exclusive editting and it must be committed back with <see cref="PolicyDataSource.CommitPolicy"/> at the end of editting.
        /// </remarks>
        /// <param name="policyName">Policy friendly name</param>
        /// <param name="checkout">Indicates whether the policy should be checkout</param>
        /// <param name="force">Indicates whether the policy should be force re-checkout, taking control away from the user on whos behalf it's checked out when force is true</param> 
        /// <returns>The policy corresponding to the name <paramref name="policyName"/>.</returns>
        [Throws(Errors.PolicyStale, "Policy is marked as checked out")]
        [Throws(Errors.WrongIdentifier, "Failed to find a policy of the input name")]
        DlpPolicy GetPolicy(string policyName, bool checkout, bool force);

        /// <summary>
        /// Retrieves a policy corresponding to the input PolicyId.
        /// </summary>
        /// <remarks>
        /// If 'checkout' parameter is set to true, the policy will be locked on the server for exclusive editting and it must be committed back with <see cref="PolicyDataSource.CommitPolicy"/> at the 
        /// end of editting</remarks>
        /// <param name="policyId">Policy id</param>
		/// <param name="checkout">Indicates whether the policy should be checkout</param>
        /// <param name="force">Indicates whether the policy should be force re-checkout, taking control away from the user on whos behalf it's checked out when force is true</param> 
        /// <returns>The policy with the designated id</returns>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid or unknown")]
		[Throws(Errors.PolicyStale, "Policy is marked as checked out")]
        DlpPolicy GetPolicy(object policyId, bool checkout, bool force);

		/// <summary>
		/// Retrieves a policy corresponding to the input PolicyId and revision.
		/// </summary>
		/// <remarks>
		/// Unlike <see cref="GetPolicy(object,bool,bool)"/> no locking/unlocking is performed on this method, just a fetching of informetion 
		/// </remarks>
		/// <param name="policyId">Policy id</param>
		/// <param name="revision">The revision of the policy to load</param>
		/// <returns>The policy with the designated id and revision</returns>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid or unknown")]
		[Throws(Errors.WrongRevision, "Input revision does not exist")]
		DlpPolicy GetPolicy(object policyId, uint revision);

		/// <summary>
		/// Inquire whether the specified policy is checked out or not
		/// </summary>
		/// <param name="policy">The policy to query</param>
		/// <returns>True if the policy is checked out</returns>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid or unknown")]
		bool IsCheckedOut(DlpPolicy policy);

		/// <summary>
		/// Retrieves the policy's body (the security definition associations) as an XmlDocument object.
		/// </summary>
		/// <param name="policy">The policy to retrieve the body of (must be checked out)</param>
		/// <returns>An XML document object representing the policy's body</returns>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid or unknown")]
		string GetPolicyBody(DlpPolicy policy);

		/// <summary>
		/// Inquires the server whether the input policy name already exists
		/// </summary>
		/// <param name="policyName">The policy name to test for</param>
		/// <returns>True if the input policy name exists on the server</returns>
		bool IsPolicyNameUsed(string policyName);

		/// <summary>
		/// Inquires the server whether the input policy name already exists
		/// </summary>
		/// <param name="transactionContext">Transaction context to operate within, <see cref="StartPolicyTransaction"/>
		/// <param name="policyName">The policy name to test for</param>
		/// <returns>True if the input policy name exists on the server</returns>
		bool IsPolicyNameUsed(object transactionContext, string policyName);

		/// <summary>
		/// Create a new policy with the given name. The policy is automatically checked out.
		/// </summary>
		/// <param name="policyName">The new policy name</param>
		/// <returns>The new policy</returns>
		[Throws(Errors.PolicyNameTaken, "A policy of the input name already exists")]
		DlpPolicy CreatePolicy(DlpPolicy templatePolicy, bool checkout);

		/// <summary>
		/// Create a new policy with the given name
		/// </summary>
		/// <param name="policyName">The new policy name</param>
		/// <param name="checkout">If true the policy is checked out</param>
		/// <returns>The new policy</returns>
        [Throws(Errors.PolicyNameTaken, "A policy of the input name already exists")]
        DlpPolicy CreatePolicy(object transactionContext, DlpPolicy templatePolicy, bool checkout);

        /// <summary>
        /// Create a new policy with the given name
        /// </summary>
        /// <param name="transactionContext">Transaction context to operate within, <see cref="StartPolicyTransaction"/>
        /// <param name="policyName">The new policy name</param>
        /// <param name="checkout">If true the policy is checked out</param>
        /// <returns>The new policy</returns>
        DlpPolicy CreatePolicy(DlpPolicy templatePolicy, bool checkout, object reservedId);

        /// <summary>
        /// Create a new policy with the given name
        /// </summary>
        /// <param name="transactionContext">Transaction context to operate within, <see cref="StartPolicyTransaction"/>
        /// <param name="policyName">The new policy name</param>
        /// <param name="checkout">If true the policy is checked out</param>
        /// <returns>The new policy</returns>
        DlpPolicy CreatePolicy(object transactionContext, DlpPolicy templatePolicy, bool checkout, 
            object reservedId);

		/// <summary>
		/// Releases the lock on the input policy.
		/// </summary>
		/// <param name="policy">PPolicy</param>
		/// <exception cref="ArgumentException">Policy is not checked out or Policy is null</exception>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid")]
		void ReleasePolicy(DlpPolicy policy);

		/// <summary>
		/// Commits a policy onto the server. Method will fail if the input body is not released.
		/// </summary>
        /// <remarks>
		/// If the policy name was changed (relative to the last known value on the server) then this method checks against a possible
		/// name collision. If there is one, the method will fail.
		/// If the flag 'release' is set to true, the input policy will be auto-released and metadata will updated accordingly.
		/// </remarks>
		/// <param name="policy">The policy</param>
		/// <param name="release">Indicates whether a commit should be a release as well</param>
		/// <returns>The same input policy, additional information might have been set, i.e. if the input policy name is different</returns>
		[Throws(Errors.PolicyStale, "Stored policy has higher revision")]
		[Throws(Errors.PolicyNameTaken, "Policy's new name is already used by another policy")]
		[Throws(Errors.InvalidArgument, "Policy ID is invalid or unknown")]
		DlpPolicy CommitPolicy(DlpPolicy policy, bool release, bool force);

		/// <summary>
		/// Commits a policy onto the server. Method will fail if the input body is not released.
		/// </summary>
        /// <remarks>Refer for <see cref="IPolicyDataSource.CommitPolicy"/></remarks>
		/// <param name="transactionContext">Transaction context to operate within, <see cref="StartPolicyTransaction"/>
		/// <param name="policy">The policy</param>
		/// <param name="release">Indicates whether a commit should be a release as well</param>
		/// <param name="force">Indicates whether the commit should be forced, ignoring check out state or revision</param>
		/// <returns>The same input policy, additional information might have been set, i.e. if the input policy name is different</returns>
		DlpPolicy CommitPolicy(object transactionContext, DlpPolicy policy, bool release, bool force);

		/// <summary>
		/// Commit a collection of policies
		/// </summary>
		/// <param name="policies">The policies</param>
        /// <param name="release">Indicates whether a commit should be a release as well</param>
		/// <param name="force">Indicates whether the commit should be forced, ignoring check out state or revision</param>
		/// <returns>The policies committed, some may have been modified during the method call, i.e. policy names that have changed</returns>
		IList<DlpPolicy> CommitPolicies(IList<DlpPolicy> policies, bool release, bool force);

		/// <summary>
		/// Deletes the input policy from the database. If policy does not exist no error is thrown..
		/// </summary>
		/// <param name="policyId">The policy</param>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid")]
        void DeletePolicy(DlpPolicy policy);

		/// <summary>
		/// Normalizes any type of object id type. The input id can be either Guid id, long id, string ref 'localhost', 
		/// </summary>
		/// <param name="id">Policy Id</param>
		/// <returns>A normalized policy id of the type the server uses internally</returns>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid")]
		object NormalizeId(object id);

        #endregion

        #region Publishing

        /// <summary>
        /// Acquires the policy publish lock. The lock sustains until itis released by fireReleasePublishLock API.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If another process already has the log this method waits until the lock is released and then it acquires the lock itself.
		/// There is a time-out of 5 minutes for waiting to obtain the lock (see <see cref="AcquireLockTimeout"/>)
		/// </para>
		/// <para>
		/// <b>After calling this method once the <see cref="StartPolicyTransaction"/> starts returning a context it is imparetive that
		/// no other calls are made and the orignal PMServerDS instance is uses. Otherwise you will get a database connection deadlock.</b>
		/// </para>
		/// <para>
		/// <b>Important:</b> Eventually method <see cref="ReleasePublishLock"/> must be called, use a try/finally block 
		/// </para>
		/// </remarks>
        /// <returns>The lock context ot be used in subsequent calls to set/get publish configuration</returns>
        object AcquirePublishLock();

        /// <summary>
		/// Releases the policy publish lock
		/// </summary>
		/// <param name="commit">Determine whether the changes performed to the publish configuration are committed or rolled back.
		/// (Changes are performed passively without the call to this method have no effect)</param>
		/// <param name="context">Policy context returned from <see cref="AcquirePublishLock"/></param>
        void ReleasePublishLock(object context, bool commit);

        /// <summary>
        /// Gets published config attribute of a policy.
        /// </summary>
        /// <param name="policyId">policy id</param>
        /// <returns>Array if configs if the policy was not published retuns null</returns>
        IConfiguration GetPublishConfig(object policyId);

        /// <summary>
        /// Gets published config attribute of a policy, additionally the publish config is updated in the in pass lock
        /// </summary>
        /// <param name="context">Context from the AcquirePublishLock method's lock context</param>
        /// <param name="id">policy id</param>
        /// <returns>Array if configs if the policy was not published retuns null</returns>
        IConfiguration GetPublishConfig(object context, object policyId);

        /// <summary>
        /// Sets published config attribute of a policy, additionally the publish config is updated in the in pass lock
        /// </summary>
        /// <param name="context">Context from the AcquirePublishLock method's lock context</param>
        /// <param name="id">policy id</param>
        void SetPublishConfig(object context, object policyId, IConfiguration config);

        /// <summary>
        /// Saves a policy that was published by the in pass <see cref="AcquirePublishLock"/> to the database
        /// </summary>
        /// <param name="context">The policy publish lock context, must be acquired from the Obtain Lock method</param>
        /// <param name="policy">The policy to commit</param>
        [Throws(Errors.PoliciesNotLocked, "Publish lock has not been acquired")]
        DlpPolicy AddPublishedPolicy(object context, DlpPolicy policy);

		/// <summary>
		/// Gets the input policy from the database assuming it has been published by the inpas object.
		/// </summary>
		/// <param name="context">Policy context returned from <see cref="AcquirePublishLock"/></param>
		/// <param name="id">The policy id to get</param>
		/// <param name="revision">The revision of the policy the caller wishes to get</param>
		/// <returns>The requested policy from the database</returns>
		/// <exception cref="ArgumentException">Policy id or revision are incorrect</exception>
		/// <exception cref="KeyNotFoundException">Input policy was not found in the database</exception>
		[Throws(Errors.InvalidArgument, "Policy ID is invalid")]
		[Throws(Errors.PolicyNotFound, "Failed to find a published policy of the input id and revision")]
		DlpPolicy GetPublishedPolicy(object context, object id, uint revision);

        #endregion
    }
}
