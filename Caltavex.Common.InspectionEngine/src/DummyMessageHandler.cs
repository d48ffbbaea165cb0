/*
 * Implements the inspection message handler by showing nothing and returning true for every
 * message.
 */
using Caltavex.Utils.TextExtraction;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.InspectionEngine.InspectionJobs
{
    public class DummyMessageHandler : IInspectionMessageHandler
    {
        #region IInspectionMessageHandler Members

        public bool DisplayMessage(Context context, AgentIncidentInfo incident, string message, InspectionMessageType messageType)
        {
            return true;
        }

        #endregion
    }
}
