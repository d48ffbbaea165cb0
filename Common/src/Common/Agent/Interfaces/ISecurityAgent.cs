using Caltavex.Common.Agent;
using Caltavex.Common.InspectorEntities;

namespace Caltavex.Common.Agent.Interfaces
{
    /// <summary>
    /// Service calls made by the desktop agent for each user session. Register must come before
    /// keep-alive calls, and unregister comes at logoff.
    /// </summary>
    public interface ISecurityAgent
    {
		/// <summary>
		/// This method is called when the user logs in.
		/// </summary>
        /// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
        /// <param name="proxy">The instance of the ISecurityAgentClient interface exposed by the calling process.</param>
        /// <param name="proxyId">The UUID (in string format) identifying this service instance.</param>
        /// <param name="userSid">The security identifier (SID) of the calling user.</param>
        /// <param name="userName">The calling user's name, usable for logging and display purposes.</param>
        void RegisterInServer(uint userSessionId, ISecurityAgentClient proxy, string proxyId, string userSid, string userName);

		/// <summary>
		/// This method is called periodically by the service node to determine whether the SA is operational.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		/// <param name="proxyId">The UUID (in string format) identifying a specific user session.</param>
        bool SendKeepAlive(uint userSessionId, string proxyId);

		/// <summary>
		/// This method is called when the user's session ends, i.e. when the user logs off.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		/// <param name="proxyId">The UUID (in string format) identifying a specific user session.</param>
        void UnRegisterFromServer(uint userSessionId, string proxyId);

		/// <summary>
		/// This <a href="../../../how_it_works/#dynamic'>dynamically linked</a> method provides various configuration data to the caller.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		/// <returns>
		/// Returns a structure containing information about proxy's state and log level as well as indications about the mode (Caltavex or EZPM) 
		/// that this agent is required to run in.
		/// </returns>
        AgentState GetConfiguration(uint userSessionId);

		/// <summary>
		/// This <a href="../../../how_it_works/#dynamic'>dynamically linked</a> method initiates a policy update operation on the service node.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		void UpdatePolicy(uint userSessionId);

		/// <summary>
		/// This <a href="../../../how_it_works/#dynamic'>dynamically linked</a> method forces a policy update if the service is not in online state.
		/// </summary>
        void ForceUpdatePolicy();

		/// <summary>
		/// This <a href="../../../how_it_works/#dynamic'>dynamically linked</a> method suspends security protection on the service node, regardless of whether protection was initially in an active or suspended state.<br></br>
		/// A duration of zero indicates that the service may remain in the protection suspended state indefinitely, until a ResumeProtection call is issued.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		/// <param name="password">The administrative password. Requirement of password is configurable in the service registry.</param>
		/// <param name="administratorSuspend">Administrator suspend allows inserting devices but still prevents showing messages to the user.</param>
		/// <param name="duration">If zero - Protection Suspension will last until agent resumes it. Otherwise protection will be resumed once the time specified in this parameter lapses.</param>
		/// <returns>
		/// SecurityAgentErrors.RpcAccessDenied if the supplied password is invalid, SecurityAgentErrors.SecurityOperationFailed if the service is in offline state and thus cannot perform the requested operation.
		/// </returns>
        SecurityAgentErrors SuspendProtection(uint userSessionId, string password, bool administratorSuspend, out long duration);

		/// <summary>
		/// This dynamically linked method (defined in later product versions) attempts to resume a suspended security protection.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session</param>
		/// <returns>
		/// SecurityAgentErrors.SecurityOperationFailed if the service is in offline state and thus cannot perform the requested operation.
		/// </returns>
        SecurityAgentErrors ResumeProtection(uint userSessionId);

		/// <summary>
		/// This <a href="../../../how_it_works/#dynamic'>dynamically linked</a> method initiates a log flush operation on the service node.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		void SendLogs(uint userSessionId);

		/// <summary>
		/// This dynamically linked method provides third-party callers with a means of verifying administrative rights / credentials.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		/// <param name="password">The password to be validated</param>
        SecurityAgentErrors ValidateAdministrativeRights(uint userSessionId, string password);

		/// <summary>
		/// This dynamically linked method supplies an administrative password to the OTP calculation functionality on the service node.
		/// </summary>
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session</param>
		/// <param name="password">The password to be validated</param>
		/// <returns>SecurityAgentErrors.RpcAccessDenied if validation fails; SecurityAgentErrors.OperationSucceeded if validation successful</returns>
        SecurityAgentErrors ResetKeyboards(uint userSessionId, string password);

		/// <summary>
		/// As part of the One-Time-Password mechanism, the Operate service node needs to call this method as a means of supplying the change password command.
		/// </summary>
		/// <param name="challenge">A string representing the OTP challenge to be sent from Operate to Client.</param>
		/// <param name="response">A string representing the OTP response, to be sent from Client to Operate.</param>
		/// <returns>True if the service type is Caltavex Operate, False if it's EZPM.</returns>
        bool PerformOta(string challenge, string response);

		/// <summary>
		/// This <a href="../../../how_it_works/#dynamic'>dynamically linked</a> method instructs via Operate the gateway on the service node to open an encrypted removeable volume.
		/// </summary>
		/// <param name="volumePath">The path to the volume to be opened.</param>
		/// <param name="password">The passowrd with which to unlock the volume.</param>
		/// <param name="sessionId">The active session ID associated with the user.</param>
		/// <param name="threadId">The mounting thread ID assigned by the WMC agent.</param>		
		/// <param name="errorCode">The detailed error code of a failed mount operation.</param>
        bool OpenEncryptedVolume(string volumePath, string password, uint sessionId, uint threadId, out long errorCode);

		/// <summary>
		/// This method is called when the username of the connected user tab is changed.
		/// <param name="userSessionId">The window session ID assigned to the interactive user's session.</param>
		/// <param name="userName">A username assigned to the interactive user's session.</param>
		/// </summary>
        void UpdateUserName(uint userSessionId, string userName);
    }
}
