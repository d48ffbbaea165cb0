using System.Windows.Forms;
using Caltavex.UI.Common.Messaging.Controls;

namespace Caltavex.UI.Common.Messaging
{
    /// <summary>
    /// Enumeration representing all available control types (NOT CASE SENSITIVE)
    /// </summary>
    public enum TemplateControlTypes   
    {
        /// <summary>
        /// Names are matched without regard to case, so the template text must not rely on casing.
        /// </summary>
        Dropdown,
        Text,
        Password,
        Label,
        AssistanceInfo,
        CheckList
    }
}
