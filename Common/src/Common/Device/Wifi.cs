/*
 * Describes one Wi-Fi network from an inventory report: its SSID, MAC, link type, authentication
 * and encryption. FromXml reads these from the attributes of a "WifiInfo" element without moving
 * the reader. It maps both the report's display phrases and the enum member names to flag values,
 * and uses defaults when an attribute is absent. Encryption is parsed before authentication
 * because one authentication phrase is resolved by it. Equality and hashing use only the MAC
 * address, which lets a shared dictionary drop repeated networks, and the IPort identity is
 * delegated to PortId.
 */
using System;
using System.Xml;

namespace Caltavex.Common.Device
{
	/// <summary>
	/// Represents a single Wi-Fi network connection.
	/// </summary>
    public class Wifi : IPort
    {
        #region Public Interface
        /// <summary>
        /// Each member is a distinct bit, but the parser below only ever produces a single member,
        /// never a combination.
        /// </summary>
        [Flags]
        public enum AuthenticationType
        {
            Open = 0x1,
            Shared = 0x2,
            Radius = 0x4,
            WPA_RADIUS = 0x8,
            WPA_PSK = 0x10,
            WPA2_RADIUS = 0x20,
            WPA2_PSK = 0x40
        }

        [Flags]
        public enum EncryptionType
        {
            None = 0x1,
            WEP = 0x2,
            TKIP = 0x4,
            AES = 0x8
        }
        [Flags]
        public enum LinkType
        {
            Peer2Peer = 0x000080000,
            AccessPoint = 0x000100000
        }

        public string Ssid { get { return _ssid;}}
		public string Mac { get { return _mac;}}
		public EncryptionType Encryption { get { return _encryption;}}
		public AuthenticationType Authentication { get { return _authentication;}}
        public LinkType Link { get { return _linkType; } }

        public override string ToString()
        {
            return string.Format("Wifi: {0} {1} {2}, {3}, {4}", _linkType, _ssid, _mac, _authentication, _encryption);
        }

        /// <summary>
        /// Two networks are equal when their exact runtime types match and their MAC strings are
        /// equal ordinally; SSID, link and security settings are ignored, so one MAC seen with two
        /// different SSIDs counts as one network.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (Object.ReferenceEquals(this, obj)) return true;
            if (!obj.GetType().Equals(GetType())) return false;

            Wifi wifi = obj as Wifi;

            return _mac == wifi._mac;
        }

        public override int GetHashCode()
        {
            // Matches Equals; _mac is never null here because both the field initializer and the
            // attribute reader supply an empty string.
            return _mac.GetHashCode();
        }
        #endregion

        #region Internal Functions

        #region Constants

        //Wifi XML constants
        private abstract class XmlNames
        {
            //The names of Wifi's XML attributes and elements
            public const string Wifi = "WifiInfo";
            public const string SSID = "Ssid";
            public const string MAC = "MacAddress";
            public const string AUTH = "Authentication";
            public const string ENCRYPT = "Encryption";
            public const string LINK_TYPE = "LinkType";
        }
        #endregion


        /// <summary>
        /// The reader must be on a WifiInfo start element, otherwise ArgumentException is thrown.
        /// Only attributes are read and the reader is not advanced, so the caller moves it on.
        /// Unknown attribute values also throw ArgumentException with the line and column.
        /// </summary>
        internal static Wifi FromXml(XmlTextReader xr)
        {
            if (XmlNodeType.Element != xr.NodeType || XmlNames.Wifi != xr.Name)
                throw new ArgumentException(string.Format(EXCEPTION_STRING, xr.LineNumber, xr.LinePosition));

            Wifi wifi = new Wifi();

            wifi._ssid = _GetStringAttribute(xr, Wifi.XmlNames.SSID);
            wifi._mac = _GetStringAttribute(xr, Wifi.XmlNames.MAC);
            wifi._encryption = _GetEncryptAttribute(xr);
            // Runs after the encryption is known, because the "Radius Server" phrase is resolved
            // by it.
            wifi._authentication = _GetAuthAttribute(xr, wifi._encryption);
            wifi._linkType = _GetLinkTypeAttribute(xr);
            return wifi;
        }

        internal static bool IsWifiNode(XmlTextReader xr)
        {
            return XmlNodeType.Element == xr.NodeType && XmlNames.Wifi == xr.Name;
        }

        private static string _GetStringAttribute(XmlTextReader xr, string attr)
        {
            string val = xr.GetAttribute(attr);
            if (null == val)
                val = string.Empty;
            return val;
        }

        /// <summary>
        /// Mapping: missing gives Open, "Shared Key" gives Shared, and "Radius Server" gives Radius
        /// with WEP but WPA_RADIUS otherwise (so TKIP gives WPA_RADIUS). "WPA-PSK" gives WPA_PSK
        /// and "WPA-NONE" gives Open. Any other text must be an exact, case-sensitive member name
        /// such as "WPA2_PSK"; Enum.IsDefined rejects combinations like "Open, Shared" and numeric
        /// strings, which then throw.
        /// </summary>
        private static AuthenticationType _GetAuthAttribute(XmlTextReader xr, EncryptionType encryption)
        {
            string auth = xr.GetAttribute(XmlNames.AUTH);
            if (null == auth)
                return AuthenticationType.Open;

            if ("Shared Key" == auth)
                return AuthenticationType.Shared;

            if ("Radius Server" == auth)
            {
                if (EncryptionType.WEP == encryption)
                    return AuthenticationType.Radius;

                return AuthenticationType.WPA_RADIUS;
            }

            if ("WPA-PSK" == auth)
                return AuthenticationType.WPA_PSK;

            if ("WPA-NONE" == auth)
                return AuthenticationType.Open;

            if (!Enum.IsDefined(typeof(AuthenticationType), auth))
                throw new ArgumentException(string.Format(EXCEPTION_STRING, xr.LineNumber, xr.LinePosition));

            return (AuthenticationType)Enum.Parse(typeof(AuthenticationType), auth);
        }

        /// <summary>
        /// A missing attribute gives None; otherwise the value must be an exact member name such as
        /// "AES", and anything else throws.
        /// </summary>
        private static EncryptionType _GetEncryptAttribute(XmlTextReader xr)
        {
            string encrypt = xr.GetAttribute(XmlNames.ENCRYPT);
            if (null == encrypt)
                return EncryptionType.None;

            if (!Enum.IsDefined(typeof(EncryptionType), encrypt))
                throw new ArgumentException(string.Format(EXCEPTION_STRING, xr.LineNumber, xr.LinePosition));

            return (EncryptionType)Enum.Parse(typeof(EncryptionType), encrypt);
        }

        /// <summary>
        /// A missing attribute or "Access Point" gives AccessPoint, and "Peer To Peer" gives
        /// Peer2Peer; exact member names are also accepted, and anything else throws.
        /// </summary>
        private static LinkType _GetLinkTypeAttribute(XmlTextReader xr)
        {
            string linkType = xr.GetAttribute(XmlNames.LINK_TYPE);
            if (null == linkType)
                return LinkType.AccessPoint;

            if ("Access Point" == linkType)
                return LinkType.AccessPoint;

            if ("Peer To Peer" == linkType)
                return LinkType.Peer2Peer;

            if (!Enum.IsDefined(typeof(LinkType), linkType))
                throw new ArgumentException(string.Format(EXCEPTION_STRING, xr.LineNumber, xr.LinePosition));

            return (LinkType)Enum.Parse(typeof(LinkType), linkType);
        }

        private const string EXCEPTION_STRING = "Report does not contain a wifi net in line {0}, column {1}";

        #endregion

        #region Data Members
        private string _ssid = string.Empty;
		private string _mac = string.Empty;
		private EncryptionType _encryption;
		private AuthenticationType _authentication;
        private LinkType _linkType;
		#endregion

        #region IPort Members

        /// <summary>
        /// Computed through PortId.FromDevice on every read; nothing is cached.
        /// </summary>
        public Caltavex.Common.Device.PortId Id
        {
            get { return PortId.FromDevice(this); }
        }

        /// <summary>
        /// other must be non-null, because its Id is read directly; the comparison is
        /// PortId.Equals.
        /// </summary>
        public bool HasSameIdAs(IPort other)
        {
            return Id.Equals(other.Id);
        }

        #endregion
    }
}
