/*
 * Gives each column of the queries table a fixed explicit number, 0 through 9.
 */
using System;
using Caltavex.Utils.DB;
using Caltavex.Utils;

namespace Caltavex.Common.Queries
{
	#region EnumeratedTables

	public enum QueriesTableColumns
	{
		Id = 0,
		Type = 1,
		Name = 2,
		CreatedBy = 3,
		LastModifiedDate = 4,
		LastViewedDate = 5,
		Description = 6,
		Mutable = 7,
		Default = 8,
		Body = 9
	}

	#endregion
}
