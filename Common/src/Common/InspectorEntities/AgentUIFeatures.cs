namespace Caltavex.Common.InspectorEntities
{
	/// <summary>
	/// Summary description for UIFeatures.
	/// </summary>
	/// <remarks>
	/// in Agent UIFeatures can have ExecuteByDevice too,
	/// since the used process is the agent process, hence GetDeclaringType returns the agent type,
	/// but in Server, we will want the <c>UIFeaturesEnum</c> attrs as from <see cref="Inspector.Raw.cs UIFeatures"/>
	/// </remarks>
	public abstract class AgentUIFeatures
	{

		/// <summary>
		/// Feature names are matched as strings, so a value must not change even where it differs
		/// from its name.
		/// </summary>
		public const string	GetConfiguration = "GetConfiguration";
		public const string	UpdatePolicy     = "UpdatePolicy";

		public const string	SendLogs           = "SendLogs";
		public const string	SuspendProtection  = "SuspendProtection";
		public const string	ResumeProtection   = "ResumeProtection";

		public const string	ValidateAdministrativeRights  = "ValidateAdministrativeRights";

		public const string ResetKeyboards   = "ResetKeyboards";
	
		public const string Exit             = "Exit";

		/// <summary>
		/// The value is spelled "ShowOptionFrom", unlike the constant's name; callers match the
		/// value, not the name.
		/// </summary>
		public const string	ShowOptionsForm  = "ShowOptionFrom"; 
		public const string PerformOta      = "PerformOta"; 

	}
}
