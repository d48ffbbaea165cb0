/*
 * Names the root element and the root attributes of the layout metadata XML that
 * MessageCenterLayout reads and writes; the abstract class only carries these constants.
 */
namespace Caltavex.Common.Messaging
{
	public abstract class LayoutMetadataXml
	{
		public const string ROOT_TAG = "layoutMetadata";
		public const string TYPE_ATTR = "type";
		public const string IS_GLOBAL_ATTR = "isGlobal";
		public const string SHOW_MESSAGE_ATTR = "showMessage";
		public const string CHANNEL_ATTR = "channel";
		public const string TRAY_ICON_SOURCE_ATTR = "trayIconSource";
		public const string SECURITY_ACTION_ATTR = "securityAction";
		public const string ADMIN_MESSAGE_GROUP_ATTR = "adminMessageGroup";
		public const string ADMIN_MESSAGE_TYPES_ATTR = "adminMessageType";
		public const string VERSION_ATTR = "version";
		public const string VISIBLE_ATTR = "visible";
		public const string ALWAYS_FIXED = "alwaysFixed";
	}
}
