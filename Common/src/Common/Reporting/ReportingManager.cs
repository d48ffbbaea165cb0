/*
 * Declares the report export formats, publishing methods, schedule time units and common report
 * controls, plus the disposable report manager contract. The manager covers stored reports through
 * get, save, rename, delete, lock and release, and reads or sets their schedules. It also
 * generates, exports, cancels and disposes report output, each keyed by a string instance id.
 */
using System;
using System.Collections.Generic;

namespace Caltavex.Common.Reporting
{
	public enum ReportExportFormats
	{
		PDF,
		XLS,
		JPEG,
		RTF,
		MHT,
		CSV
	}

	/// <summary>
	/// Values are distinct bits, so Mailing and Archiving can be combined, giving 3, while None is
	/// 0.
	/// </summary>
	[Flags]
	public enum ReportPublishMethod
	{
		None = 0,
		Mailing = 1,
		Archiving = 2
	}

	public enum ScheduledReportsTimeUnits
	{
		Hours = 0,
		Days = 1,
		Weeks = 2,
		Months = 3
	}

	/// <summary>
	/// Each control has its own bit, so OrganizationalUnit plus TimeFrame is 3.
	/// </summary>
	[Flags]
	public enum ReportCommonControls
	{
		None = 0,
		OrganizationalUnit = 1,
		TimeFrame = 2,
		OrganizationSubTrees = 4,
		OrganizationalUnitsGrid = 8,
	}

	public interface IReportingManager : IDisposable
	{
		ProtectorReport[] GetAllReports();

		ProtectorReport GetReport(object reportId, object context);

        void PublishReport(ReportSchedule schedule);

        /// <summary>
        /// The compartmentalization flag is returned through an out parameter alongside the rights
        /// string.
        /// </summary>
        string GetReportAccessRights(string generatorId,out bool compartmentalization);

		string GetReportLicensedFeatures(string generatorId);

        /// <summary>
        /// The generated bytes are returned, and a directory path comes back through the out
        /// parameter; ExportReport also takes an instance id and a directory path.
        /// </summary>
        byte[] GenerateReport(string generatorId, string instanceId, string filter, string description, object reportId, out string dirPath);

        byte[] ExportReport(string instanceId, ReportExportFormats format, string dirPath);              

        void DisposeReport(string instanceId);

        void CancelReport(string instanceId);

		ProtectorReport SaveReport(ProtectorReport report, bool forceExisting, bool forceScheduled, object context);

		object GetIdByName(string reportName);

		void RenameReport(object reportId, string newName, bool forceOverwrite, object context);

		void DeleteReport(object reportId, bool force, object context);

		void SetReportSchedule(object reportId, ReportSchedule schedule);

		ReportSchedule GetReportSchedule(object reportId);

		object LockReport(object reportId, int timeout);

		void ReleaseReport(object reportId, object context);

		bool IsQueryAssociated(long queryId);

		Dictionary<long, List<string>> GetAllQueryAssociations();
    }
}
