/*
 * Defines the storage and queries for application and executable records and the application
 * groups they belong to. Results come back as DataRow or DataTable objects, or as group objects,
 * and implementations must be disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
	public interface IApplicationInfoDataSource : IDisposable
	{
		DataRow GetApplicationInfoBySignature(object appSignature);
		DataTable GetApplicationsInfoByGroup(object groupDefId);
		DataTable GetExecutablesInfoByGroup(object groupDefId);

		DataTable GetApplicationsInfoByVendor(string vendor);
		/// <summary>
		/// Returns one chunk of all applications, chosen by chunk number and size; moreItems
		/// reports whether further chunks exist.
		/// </summary>
		DataTable GetAllApplicationsInfo(uint chunkNumber, ulong chunkSize, out bool moreItems);

		IDictionary GetApplicationsCountByGroupId();

		void MoveApplicationsToGroup(IList<object> exeIds, IList<object> appIds, object targetGroupId);

		void AddBulkApplicationInfo(DataTable applicationData);

		void DeleteApplicationGroup(object groupId);

		/// <summary>
		/// Applies add and remove lists of application ids and executable ids to a group in a
		/// single call and returns the resulting group.
		/// </summary>
		ApplicationGroup CommitApplicationGroupChanges(ApplicationGroup group, IList<object> appIdsToAdd, IList<object> appIdsToRemove, IList<object> exeIdsToAdd, IList<object> exeIdsToRemove);

		ApplicationGroup CreateNewApplicationGroup(IList<object>appIdsInGroup, IList<object> exeIdsInGroup, string groupName, string groupDescription);

		void InsertApplicationInformation(ApplicationProperties applicationInfo);

		void InsertExecutableInformation(ExeProperties fileInfo, CertificateProperties certificate);
	}
}
