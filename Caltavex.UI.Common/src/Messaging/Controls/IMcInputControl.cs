/*
 * Contract for messaging input controls: an identifier, a current value and a default value.
 */
namespace Caltavex.UI.Common.Messaging.Controls
{
    public interface IMcInputControl
    {
        string Id { get; set; }

        object Value { get; set; }

        object DefaultValue { get; set; }
    }
}
