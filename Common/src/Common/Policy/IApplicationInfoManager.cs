/*
 * Contract for reading and changing application information and application groups. Results come
 * back as ADO.NET DataRow, DataTable or IDictionary. Ids are passed as object, so callers must
 * match the id type the implementation uses.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Caltavex.Common.Policy.Inspector;
using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Common.Policy
{
	public interface IApplicationInfoManager
	{
		DataRow GetApplicationInfoBySignature(object appSignature);
		DataTable GetApplicationsInfoByGroup(object groupDefId);
		DataTable GetExecutablesInfoByGroup(object groupDefId);
		DataTable GetApplicationsInfoByVendor(string vendor);
		/// <summary>
		/// chunkNumber and chunkSize select one page, and the moreItems out value tells the caller
		/// whether to ask for another.
		/// </summary>
		DataTable GetAllApplicationsInfo(uint chunkNumber, ulong chunkSize, out bool moreItems);

		IDictionary GetApplicationsCountByGroupId();

		void MoveApplicationsToGroup(IList<object> exeIds, IList<object> appIds, object targetGroup);
		void AddBulkApplicationInfo(DataTable applicationData);
		void DeleteApplicationGroup(object groupId);

		ApplicationGroup CommitApplicationGroupChanges(ApplicationGroup group, IList<object> appIdsToAdd, IList<object> appIdsToRemove, IList<object> exeIdsToAdd, IList<object> exeIdsToRemove);
		ApplicationGroup CreateNewApplicationGroup(IList<object> appIdsInGroup, IList<object> exeIdsInGroup, string groupName, string groupDescription);
	}
}
