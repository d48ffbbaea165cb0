/*
 * Gathers shared string keys for the message center: a placeholder token for the message count,
 * names of the large and small icon pairs, logo names, window colour names, and image names for
 * each state of the help and close buttons.
 */
namespace Caltavex.UI.Common.Messaging
{
    public static class MessageCenterConstants
    {
        /// <summary>
        /// Marks the spot in a text where the number of messages is inserted, and is matched
        /// literally as ##COUNT##.
        /// </summary>
        public static readonly string MessageCountPlaceholder = "##COUNT##";

        /// <summary>
        /// The icons come in pairs, one large and one small for each kind; every value equals its
        /// field name.
        /// </summary>
        public static readonly string MC_ALLOW_LARGE_ICON = "MC_ALLOW_LARGE_ICON";
        public static readonly string MC_ALLOW_SMALL_ICON = "MC_ALLOW_SMALL_ICON";
        public static readonly string MC_BLOCK_LARGE_ICON = "MC_BLOCK_LARGE_ICON";
        public static readonly string MC_BLOCK_SMALL_ICON = "MC_BLOCK_SMALL_ICON";
        public static readonly string MC_UATP_LARGE_ICON = "MC_UATP_LARGE_ICON";
        public static readonly string MC_UATP_SMALL_ICON = "MC_UATP_SMALL_ICON";
        public static readonly string MC_ENCRYPTION_LARGE_ICON = "MC_ENCRYPTION_LARGE_ICON";
        public static readonly string MC_ENCRYPTION_SMALL_ICON = "MC_ENCRYPTION_SMALL_ICON";
        public static readonly string MC_EXCLAMATION_LARGE_ICON = "MC_EXCLAMATION_LARGE_ICON";
        public static readonly string MC_EXCLAMATION_SMALL_ICON = "MC_EXCLAMATION_SMALL_ICON";
        public static readonly string MC_QUESTION_LARGE_ICON = "MC_QUESTION_LARGE_ICON";
        public static readonly string MC_QUESTION_SMALL_ICON = "MC_QUESTION_SMALL_ICON";
        public static readonly string MC_READ_ONLY_LARGE_ICON = "MC_READ_ONLY_LARGE_ICON";
        public static readonly string MC_READ_ONLY_SMALL_ICON = "MC_READ_ONLY_SMALL_ICON";
        public static readonly string MC_SCAN_AV_LARGE_ICON = "MC_SCAN_AV_LARGE_ICON";
        public static readonly string MC_SCAN_AV_SMALL_ICON = "MC_SCAN_AV_SMALL_ICON";
        public static readonly string MC_CLASSIFY_LARGE_ICON = "MC_CLASSIFY_LARGE_ICON";
        public static readonly string MC_CLASSIFY_SMALL_ICON = "MC_CLASSIFY_SMALL_ICON";
        /// <summary>
        /// Unlike the other fields, these two values lack the MC_ prefix that their field names
        /// carry, so any lookup must use the value and not the field name.
        /// </summary>
        public static readonly string MC_HIDE_FILE_MESSAGE_ICON = "HIDE_FILE_MESSAGE_ICON";
        public static readonly string MC_SHOW_FILE_MESSAGE_ICON = "SHOW_FILE_MESSAGE_ICON";

        /// <summary>
        /// Keys for the two logos and the three colours used by the message window; the values
        /// match their field names.
        /// </summary>
        public static readonly string SMALL_LOGO = "SMALL_LOGO";
        public static readonly string LARGE_LOGO = "LARGE_LOGO";
        public static readonly string MESSAGE_WINDOW_BACK_COLOR = "MESSAGE_WINDOW_BACK_COLOR";
        public static readonly string MESSAGE_WINDOW_STRIP_COLOR = "MESSAGE_WINDOW_STRIP_COLOR";
        public static readonly string MESSAGE_WINDOW_SEPARATOR_COLOR = "MESSAGE_WINDOW_SEPARATOR_COLOR";
        /// <summary>
        /// Each button has one key per visual state: disabled, mouse-over, pressed and normal.
        /// </summary>
        public static readonly string HELP_BTN_DISABLED = "HELP_BTN_DISABLED";
        public static readonly string HELP_BTN_MOVER = "HELP_BTN_MOVER";
        public static readonly string HELP_BTN_PRESSED = "HELP_BTN_PRESSED";
        public static readonly string HELP_BTN_NORMAL = "HELP_BTN_NORMAL";
        public static readonly string CLOSE_BTN_DISABLED = "CLOSE_BTN_DISABLED";
        public static readonly string CLOSE_BTN_MOVER = "CLOSE_BTN_MOVER";
        public static readonly string CLOSE_BTN_PRESSED = "CLOSE_BTN_PRESSED";
        public static readonly string CLOSE_BTN_NORMAL = "CLOSE_BTN_NORMAL";

    }
}
