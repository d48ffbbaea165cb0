using System;
using Caltavex.Common.Queries;


namespace Caltavex.Common.Agent
{
	/// <summary>
	/// DataRepositoryConsts - The names consts used as column and table names for the local sqlite DB
	/// </summary>
	public static class DataRepositoryConsts
	{
		//Format strings - these are FORMATS used for props by the client to create a template
		public const string PoliciesTableNameFormat = "policies_{0}";
		/// <summary>
		/// The placeholder is filled by the caller to produce a per-instance table name.
		/// </summary>
		public const string PolicyDefinitionsTableNameFormat = "policydefinitions_{0}";
		public const string DefinitionItemsTableNameFormat = "definitionitems_{0}";

		public static readonly int SccVersion = ClientConstants.SccVersion;

		/// <summary>
		/// The table names here and the enum member names below are used as schema identifiers, so
		/// renaming one changes which table or column is addressed.
		/// </summary>
		public const string MachineTablesNaming = "machine";
		public const string DataStorageTableName = "datastorage";

		// columns inside all tables
		public enum AllTablesColumns
		{
			Id, Revision, Metadata, Name, Feature, DefId, Value, Info, Children, Body,
			UserSID
		}

		// columns inside DataStorage table
		public enum DataTableColumns
		{
			Key, Data
		}

		// keys in data table
		public static class Keys
		{
			/// <summary>
			/// These are key values in the Key column of the datastorage table.
			/// </summary>
			public const string Version = "version";
			public const string EventDispatcherRsaConfig = "eventDispatcherRsaConfig";
			public const string PolicyEncryptionKey = "policyEncryptionKey";
			public const string PolicySymmetricKey = "policySymmetricKey";
			public const string DefaultProtectorAgentPolicy = "defaultProtectorAgentPolicy";
			public const string DefaultProtectorPolicy = "defaultProtectorPolicy";
		}
	}
}
