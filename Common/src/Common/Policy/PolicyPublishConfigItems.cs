namespace Caltavex.Common.Policy
{
	/// <summary>
	/// The service hosts define the publish logic, each service publishes its own
	/// set of policies - services which are responsible for the Inspector publishing
	/// - should be able to extract only the Inspector related configuration items.
	/// Same applies for Protector and so on...
	/// 
	/// For that - we need a common class which will not change between the services
	/// </summary>
	public abstract class PolicyPublishConfigItems
	{
		/// <summary>
		/// These are key names that every service must read the same way, so renaming a value
		/// breaks publishing between services that were built separately.
		/// </summary>
		public const string PublishMachineSectionBoolean = "publishMachineSection";
		public const string PublishUserSectionBoolean = "publishUserSection";
		public const string PublishAllFlagBoolean = "publishAllFlag";
		public const string PublishingToSharedFolder = "PublishingToSharedFolder";
	}
}
