namespace Caltavex.Common.Policy.Publishing
{
	/// <summary>
	/// Element and attribute names of the agent policy, the XML form in which the protector engine
	/// reads its policy (the PolicyFormatter codec's encoding), as the downgrades edit them.
	/// </summary>
	public static class AgentPolicyXmlConsts
	{
		public const string NAME = "name";
		public const string PROPERTY = "property";
		public const string PROPERTY_ID = "propertyId";
		public const string PORT_DEF_NODE = "portDefinition";
		public const string PORT_POLICY = "portPolicy";
		public const string DEVICE_CATEGORY = "deviceCategory";
		public const string SECURITY_RULES = "securityRules";

		/// <summary>The name of the hard disk encryption port.</summary>
		public const string ENCRYPTION = "Encryption";

		public const string TRUE_LITERAL = "true";
		public const string FALSE_LITERAL = "false";

		// storageConfiguration
		public const string BLOCK_UNENCRYPTED_DEVICES = "blockUnencryptedDevices";
		public const string HIDE_ENCRYPTION_FEASIBILITY = "hideEncryptionFeasibility";
		public const string READ_ONLY_OUTSIDE_ORGANIZATION = "readOnlyOutsideOrganization";
		public const string FORCE_PASSWORD_IN_ORGANIZATION = "forcePasswordInOrganization";
		public const string HARD_DISK_ENCRYPTION_MODE_ATTR = "hdEncryptionMode";

		// hdEncryptionConfiguration
		public const string ENCRYPT_PAGE_FILE_ATTR = "encryptPageFile";
		public const string DELETE_PAGE_FILE_ATTR = "deletePageFile";
		public const string ENCRYPT_PASSWORD_STORE_ATTR = "encryptPasswordStore";
		public const string SSO_ALLOWED_ATTR = "ssoAllowed";
		public const string REBOOT_MSG_REQUIRED_ATTR = "rebootMessageRequired";
		public const string REBOOT_MSG_TOP_MOST_ATTR = "rebootMessageTopMost";
		public const string REBOOT_MSG_DRAGABLE_ATTR = "rebootMessageDragable";
		public const string REBOOT_MSG_CLOSABLE_ATTR = "rebootMessageClosable";
		public const string REBOOT_MSG_MINIMIZABLE_ATTR = "rebootMessageMinimizable";
	}
}
