/*
 * Holds the key strings for the message window's three button texts; each value is the same as its
 * field name.
 */
namespace Caltavex.UI.Common.Messaging
{
    public static class LocalizationItems
    {
        public static readonly string MessageWindow_MoreInfoButtonText = "MessageWindow_MoreInfoButtonText";
        public static readonly string MessageWindow_DismissButtonText = "MessageWindow_DismissButtonText";        
        public static readonly string MessageWindow_SubmitButtonText = "MessageWindow_SubmitButtonText";
    }
}
