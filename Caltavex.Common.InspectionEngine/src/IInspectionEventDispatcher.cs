using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    /// <summary>
    /// Dispatches events to listeners.
    /// </summary>
    public interface IInspectionEventDispatcher
    {
        /// <summary>
        /// Send: log violations, incident and event handler
        /// </summary>
        /// <param name="incident">incident</param>
        void SendEvent(AgentIncidentInfo incident);
    }
}
