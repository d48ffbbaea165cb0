namespace Caltavex.UI.Common.Help
{
    /// <summary>
    /// The HTML Help commands ChmUtils passes to HtmlHelp (values of the HTML Help API).
    /// </summary>
    internal static class HhCommands
    {
        public const uint HH_DISPLAY_TOPIC = 0x0000;
        public const uint HH_DISPLAY_TOC = 0x0001;
        public const uint HH_DISPLAY_INDEX = 0x0002;
        public const uint HH_DISPLAY_SEARCH = 0x0003;
        public const uint HH_SYNC = 0x0009;
        public const uint HH_KEYWORD_LOOKUP = 0x000D;
        public const uint HH_HELP_CONTEXT = 0x000F;
        public const uint HH_CLOSE_ALL = 0x0012;
        public const uint HH_ALINK_LOOKUP = 0x0013;
    }
}
