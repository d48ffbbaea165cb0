namespace Caltavex
{
    /// <summary>
    /// One inspection's scheduling priority, status and the services that act on its verdict.
    /// </summary>
    public interface IInspectionJob
    {
        Utils.SchedulerPriority Priority { get; }

        Common.DataInspector.IInspectionStatus Status { get; }
        IInspectionEventDispatcher InspectionEventDispatcher { get; }
        IInspectionMessageHandler InspectionMessageHandler { get; }
        IDataLabeler DataLabeler { get; }
        IDataEncryptor DataEncryptor { get; }
        string SecurityFeature { get; }

        /// <summary>
        /// Builds the incident from the job, reading any raw data it needs from the given
        /// repository.
        /// </summary>
        AgentIncidentInfo GetAgentIncidentInfo(Utils.IRawBytesRepository repos);
    }

    public interface IInspectionMessageHandler
    {
        /// <summary>
        /// passes a message to the handling machine
        /// </summary>
        /// <param name="context"></param>
        /// <param name="incident"></param>
        /// <param name="message"></param>
        /// <param name="messageType"></param>
        /// <returns>true if the message has been passed successfully to the program</returns>
        bool DisplayMessage(Common.Policy.Inspector.Context context, AgentIncidentInfo incident, string message, InspectionMessageType messageType);
    }
}
