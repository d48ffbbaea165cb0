/*
 * Names the policy store's schema: an ordinal enum of policy table columns and string constants
 * for association columns and table names.
 */
using System;
using Caltavex.Utils.DB;

namespace Caltavex
{
	#region Enum Defintions
	
	public enum PoliciesTablesColumns : int
	{
		Id,
		Revision,
		Metadata,
		Body,
		Name,
		IsCheckedOut,
		PublishConfig,
        Archived,
        Feature,
        BuiltIn,
		DefId,
		Description,
        Value,
        Info,
        Children,
        Action,
        /// <summary>
        /// Last is 16, one past Action; adding a column before it raises its value.
        /// </summary>
        Last
	}

	public static class PolicyAssociationsColumns
	{
		public const string PolicyId = "PolicyId";
		public const string EntityId = "EntityId";
		public const string EntityType = "EntityType";
		public const string EntityName = "EntityName";
	}

	internal static class TablesNames
	{
		public const string PolicyAssociations = "policyassociations";
        public const string Policies = "policies";
	}
	#endregion
}
