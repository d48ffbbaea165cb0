using Caltavex.Common.Policy;

namespace Caltavex.UI.Common.Messaging.Controls
{
    /// <summary>
    /// Interface for all user message notification controls
    /// </summary>
    public interface IMcInputControl
    {
        /// <summary>
        /// Id names the control; DefaultValue holds the value apart from the entered Value.
        /// </summary>
        string Id { get; set; }
        object Value { get; set; }
        object DefaultValue { get; set; }
    }
}
