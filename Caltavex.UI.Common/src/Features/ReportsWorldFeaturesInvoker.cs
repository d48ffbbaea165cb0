/*
 * Wraps four report operations as calls to the inherited ExecuteFeature, each keyed by a string
 * constant from the nested Features class. RunReport passes its report on as the feature argument,
 * and only the recently-viewed lookup returns a value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Caltavex.Common.Reporting;

using Caltavex.Utils.Platform.Features;


namespace Caltavex.UI.Common.Features
{
    public class ReportsWorldFeaturesInvoker : BaseFeaturesInvoker
    {
        public void ActivateReportWorld()
        {
            ExecuteFeature(Features.ActivateReportWorld);
        }

        public void RunReport(ProtectorReport report)
        {
            ExecuteFeature(Features.RunReport, report);
        }

        public SortedList GetRecentlyViewedReports()
        {
            // The explicit cast throws if the feature returns anything other than a SortedList,
            // while a null result passes through as null.
            return (SortedList) ExecuteFeature(Features.GetRecentlyViewedReports);
        }

        public void OpenNewReport()
        {
            ExecuteFeature(Features.OpenNewReport);
        }

        public abstract class Features
        {
            public const string ActivateReportWorld = "ActivateReportWorld";
            
            public const string RunReport = "RunReport";
            
            public const string GetRecentlyViewedReports = "GetRecentlyViewedReports";

            public const string OpenNewReport = "OpenNewReport";
        }
    }
}
