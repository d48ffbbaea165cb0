/*
 * Abstract base for port ids, and home of the static entry points that detect a raw id's or policy
 * member's port type and pass it to the USB, FireWire or PCMCIA helper classes. Port type is
 * detected in one of two ways: by unanchored, case-insensitive regex searches for USB, 1394 and
 * PCMCIA or PCI anywhere in the id text, or by taking the text before the first backslash of a
 * member's deviceId. Each instance holds an id string and its IdTypes, set by the subclass
 * constructor that FromDevice picks, and these two values alone drive equality and hashing.
 * GetHardwareIdProperties and GetInstanceIdProperties produce the id, comparison operator and id
 * type used to match devices against members.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Member = Caltavex.Common.Policy.CustomGroup.Member;

namespace Caltavex.Common.Device
{
	public abstract class PortId
	{
		#region Fields
		/// <summary>
		/// Port name that GetPortOfMember returns for 32-bit PCMCIA members; IsPcmcia32 and
		/// IsSupportedPort test for it.
		/// </summary>
		public const string PCMCIA32 = "PCI";
		//Free Text Regex - '\S+' = consecutive non-space chars, '{4,}' = at least 4
		private static readonly Regex _FREE_TEXT_REGEX = new Regex(@"^\S{4,}$", RegexOptions.Compiled);
		#endregion // Fields

		#region Enums

		/// <summary>
		/// port types
		/// PCI32 is for members from CGL and means 32-bits PCMCIA
		/// </summary>
		public enum RestrictedPort
		{
			Usb,
			FireWire,
			Pcmcia16,
			Pcmcia32,
			Wifi,			
		}

		/// <summary>
		/// validation error flags
		/// </summary>
		[Flags]
		public enum ValidationError
		{
			/// <summary>
			/// Used as separate keys in the tables returned by Validate, not combined into one
			/// value.
			/// </summary>
			VidError = 0x1, //bit 1
			PidError = 0x2, //bit 2
			SnError = 0x4   //bit 3
		}

		/// <summary>
		/// validation errors
		/// </summary>
		public enum ValidationErrorsReason
		{
			/// <summary>
			/// Stored as values in the Validate tables: USB uses Expected4Hexa and FireWire uses
			/// ExpectedCharacters.
			/// </summary>
			Expected4Hexa = 0x1,      //bit 1
			Expected4Characters = 0x2,//bit 2
			ExpectedCharacters = 0x4, //bit 3
                        Expected64Characters = 0x8//bit 4
		}
		#endregion // Enums

		/// <summary>
		/// Assigned by subclass constructors; the base class never sets these two fields.
		/// </summary>
		protected string _id;
		protected IdTypes _idType;

		public string Id
		{
			get
			{
				return _id;
			}
		}

		public IdTypes IdType
		{
			get
			{
				return _idType;
			}
		}

		#region Overrides
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			// Exact type check, so a UsbPortId and a FireWirePortId never compare equal, even with
			// the same id text.
			if (this.GetType() != obj.GetType())
			{
				return false;
			}

			PortId lhs = obj as PortId;
			// The id text is compared ordinally and case-sensitively, together with the id type.
			return _id.Equals(lhs._id) && _idType == lhs._idType;
		}

		public override int GetHashCode()
		{
			// Combines the same two fields that Equals compares, so equal instances get equal hash
			// codes.
			return (_id.GetHashCode() ^ _idType.GetHashCode());
		}

		public override string ToString()
		{
			return _id;
		}
		#endregion // Overrides

		#region Methods
		/// <summary>
		/// Validates a free text PID.
		/// A valid free text is defined to be all non-whitespace characters - (\S), at least 4 (<4,> - {4,})
		/// </summary>
		/// <param name="freeText"></param>
		/// <returns></returns>
		public static bool IsValidFreeTextId(string freeText)
		{
			if (freeText == null)
			{
				return false;
			}

			// For example, ABCD passes, while ABC and AB C fail.
			return _FREE_TEXT_REGEX.IsMatch(freeText);
		}

		/// <summary>
		/// extracts vid pid and serial number from a PortId
		/// it is assumed that the port id is of XML format
		/// </summary>
		public static void Extract(string portId, out string vendorId, out string productId, out string revision, out string serialNumber, out string subsys, out RestrictedPort port)
		{
			// Uppercased once here, so the helper extractors receive an uppercase id and return
			// uppercase parts. The branches test for USB, then 1394, then PCMCIA or PCI as
			// substrings anywhere in the id, and the first match wins. An id that matches none
			// yields Usb with every part null.
			string hid = portId.ToUpper();
			if (_USB_REGEX.IsMatch(hid))
			{
				port = RestrictedPort.Usb;
				subsys = null;
				UsbPortId.UsbExtract(hid, out vendorId, out productId, out revision, out serialNumber);
				return;
			}
			else if (_FIREWIRE_REGEX.IsMatch(hid))
			{
				port = RestrictedPort.FireWire;
				subsys = null;
				FireWirePortId.FireWireExtract(hid, out vendorId, out productId, out revision, out serialNumber);
				return;
			}
			else if (_PCMCIA_REGEX.IsMatch(hid))
			{
				port = PcmciaPortId.GetPort(hid);
				PcmciaPortId.PcmciaExtract(hid, out vendorId, out productId, out revision, out serialNumber, out subsys);
				// When the PCMCIA parser finds neither vendor nor product, port falls back to Usb,
				// the same value used for an unrecognised id.
				if (vendorId == null && productId == null)
                                {
                                        port = RestrictedPort.Usb;
                                }

                                return;
			}

			port = RestrictedPort.Usb;
			subsys = vendorId = productId = revision = serialNumber = null;
			return;
		}

		/// <summary>
		/// Retrieves port from member according to known formats of port types.
		/// </summary>
		public static string GetPortOfMember(Member member)
		{
			string deviceId, port;
			Device.PortType portType;
			deviceId = member.GetAttribute("deviceId");
			RestrictedPort restrictedPort;
			// Free-text members get no port.
			if (IsFreeTextMember(member))
			{
				return string.Empty;
			}
			// A missing deviceId, or one containing PCI anywhere (case-insensitive), falls back to
			// the member's port attribute. That attribute yields PCI only when it names
			// Device.PortType.PCMCIA or RestrictedPort.Pcmcia32, and Enum.IsDefined matches those
			// names case-sensitively.
			if (!(_Valid(deviceId)) || _PCMCIA32_REGEX.Match(deviceId).Success)
			{
				port = member.GetAttribute("port");
				if (!(_Valid(port)))
					return string.Empty;
				if (Enum.IsDefined(typeof(Device.PortType), port))
				{
					portType = (Device.PortType)Enum.Parse(typeof(Device.PortType), port);
					if (portType != Device.PortType.PCMCIA)
						return string.Empty;
					return PCMCIA32;
				}
				else if (Enum.IsDefined(typeof(RestrictedPort), port))
				{
					restrictedPort = (RestrictedPort)Enum.Parse(typeof(RestrictedPort), port);
					if (restrictedPort != RestrictedPort.Pcmcia32)
						return string.Empty;
					return PCMCIA32;
				}
				return string.Empty;
			}
			else
			{
				// Otherwise the port is the text before the first backslash: USB\VID_04B4&PID_1234
				// gives USB, and 1394\4007&F1AA gives 1394. No backslash, or a backslash at index
				// 0, gives an empty string.
				int index = deviceId.IndexOf("\\");
				if (index <= 0)
				{
					return string.Empty;
				}
				return deviceId.Substring(0, index);
			}
		}

		/// <summary>
		/// Determines if a member is free text
		/// </summary>
		/// <param name="member"></param>
		/// <returns></returns>
		public static bool IsFreeTextMember(Member member)
		{
			bool isFreeText = false;
			string attr = member.GetAttribute("isFreeText");
			// A missing or non-boolean isFreeText attribute leaves the result false. bool.TryParse
			// ignores case, so True and true both count.
			bool.TryParse(attr, out isFreeText);
			return isFreeText;
		}

		/// <summary>
		/// Formats Wifi Id: "ADHOC|SSID|MAC|ENCTYPE|ENCRYPT|AUTH|RADIOTYPE|BSSID" is a full Wifi ID.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static string FormatWifiId(Member member)
		{
			return WifiPortId.WifiFormatId(member);
		}

		/// <summary>
		/// see another FormatWifiId for documentation
		/// </summary>
		/// <returns></returns>
		public static string FormatWifiId(string linkType, string ssid, string mac, string encrypt, string authentication)
		{
			return WifiPortId.WifiFormatId(linkType, ssid, mac, encrypt, authentication);
		}

		/// <summary>
		/// Format the member device id when found
		/// </summary>
		/// <returns></returns>
		public static string FormatHardwareId(RestrictedPort port, Member member)
		{
			string id = string.Empty;

			// Ports without a case here, such as Wifi, yield an empty string; the vid/pid overload
			// below yields null instead.
			switch (port)
			{
				case RestrictedPort.Usb:
					id = UsbPortId.FormatUsbHardwareId(member);
					break;
				case RestrictedPort.FireWire:
					id = FireWirePortId.FireWireFormatId(port, member);
					break;
				case RestrictedPort.Pcmcia16:
				case RestrictedPort.Pcmcia32:
					id = PcmciaPortId.PcmciaFormatId(port, member);
					break;
			}

			return id;
		}

		/// <summary>
		/// Format the hardware id of the port.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="vid">The VID.</param>
		/// <param name="pid">The PID.</param>
		/// <returns></returns>
		public static string FormatHardwareId(RestrictedPort port, string vid, string pid)
		{
			string id = null;
			switch (port)
			{
				case RestrictedPort.Usb:
					// USB ids are built with validation here, so a VID or PID that is not four hex
					// digits throws ArgumentException. The member overload above does not validate
					// USB values.
					id = UsbPortId.FormatUsbHardwareId(vid, pid, false, true);
					break;
				case RestrictedPort.FireWire:
					id = FireWirePortId.FireWireFormatId(port, vid, pid);
					break;
				case RestrictedPort.Pcmcia16:
				case RestrictedPort.Pcmcia32:
					id = PcmciaPortId.PcmciaFormatId(port, vid, pid, null, null, null);
					break;
			}
			return id;
		}

		/// <summary>
		/// Both branches validate their input and throw ArgumentException on bad parts; every other
		/// port returns null.
		/// </summary>
		public static string FormatInstanceId(RestrictedPort port, string vid, string pid, string sn)
		{
			// Only relevant for USB or Firewire
			if (port == RestrictedPort.Usb)
			{
				return UsbPortId.FormatUsbInstanceId(vid, pid, sn, false, true);
			}
			else if (port == RestrictedPort.FireWire)
			{
				return FireWirePortId.FireWireFormatInstanceId(vid, pid, sn, false, true);
			}

			return null;
		}

		/// <summary>
		/// A missing serialNumber attribute makes the USB and FireWire branches throw during
		/// validation.
		/// </summary>
		public static string FormatInstanceId(RestrictedPort port, Member member)
		{
			// Only relevant for USB or Firewire
			string sn = member.GetAttribute("serialNumber");
			string vid = member.GetAttribute("vendor");
			string pid = member.GetAttribute("model");

			return FormatInstanceId(port, vid, pid, sn);
		}

		/// <summary>
		/// Detection order here is USB, then PCMCIA or PCI, then 1394, unlike Extract, which checks
		/// 1394 before PCMCIA. An id that matches none throws ArgumentException.
		/// </summary>
		public static string NormalizeHid(string hid)
		{
			if (_USB_REGEX.Match(hid).Success)
			{
				return UsbPortId.NormalizedHid(hid);
			}

			if (_PCMCIA_REGEX.Match(hid).Success)
			{
				return PcmciaPortId.NormalizedHid(hid);
			}

			if (_FIREWIRE_REGEX.Match(hid).Success)
			{
				return FireWirePortId.NormalizedHid(hid);
			}

			throw new ArgumentException("Unexpected hid format", "hid");
		}

		/// <summary>
		/// Only USB and 1394 are recognised for instance ids; anything else throws.
		/// </summary>
		public static string NormalizeIid(string iid)
		{
			if (_USB_REGEX.Match(iid).Success)
			{
				return UsbPortId.NormalizedIid(iid);
			}

			if (_FIREWIRE_REGEX.Match(iid).Success)
			{
				return FireWirePortId.NormalizedIid(iid);
			}

			throw new ArgumentException(string.Format("Unexpected iid format: {0}", iid), "iid");
		}

		/// <summary>
		/// Validates the specified vendor ID, product ID and serial number.
		/// </summary>
		/// <param name="vendor">The vendor ID.</param>
		/// <param name="product">The product ID.</param>
		/// <param name="sn">The serial number.</param>
		/// <returns>
		/// The ports from which the validation failed.
		/// </returns>
		public static IDictionary Validate(RestrictedPort port, Member member)
		{
			return Validate(port, member.GetAttribute("vendor"), member.GetAttribute("model"), member.GetAttribute("serialNumber"));
		}

		/// <summary>
		/// Returns a table keyed by ValidationError with ValidationErrorsReason values. An empty
		/// table means the input is valid, and null means the port, such as Wifi, has no
		/// validation.
		/// </summary>
		public static IDictionary Validate(RestrictedPort port, string vid, string pid, string sn)
		{
			switch (port)
			{
				case RestrictedPort.Usb:
					return UsbPortId.ValidateUsb(vid, pid, sn);

				case RestrictedPort.FireWire:
					return FireWirePortId.ValidateFireWire(vid, pid, sn);

				case RestrictedPort.Pcmcia16:
				case RestrictedPort.Pcmcia32:
					return PcmciaPortId.ValidatePcmcia(port, vid, pid);
			}
			return null;
		}

		/// <summary>
		/// Compares case-insensitively against the port names GetPortOfMember can return for
		/// supported buses.
		/// </summary>
		public static bool IsSupportedPort(string port)
		{
			return string.Compare("USB", port, true) == 0 ||
				string.Compare("PCMCIA", port, true) == 0 ||
				string.Compare(PortId.PCMCIA32, port, true) == 0 ||
				string.Compare("1394", port, true) == 0;
		}

		public static bool IsPcmcia(Member device)
		{
			// True when the member's port name is PCMCIA (16-bit) or PCI (32-bit).
			return !IsFreeTextMember(device) && (IsPcmcia16(device) || IsPcmcia32(device));
		}

		public static bool IsPcmcia32(Member device)
		{
			string port = PortId.GetPortOfMember(device);
			return string.Compare(PortId.PCMCIA32, port, true) == 0;
		}

		public static bool IsPcmcia16(Member device)
		{
			string port = PortId.GetPortOfMember(device);
			return string.Compare("PCMCIA", port, true) == 0;
		}

		public static bool IsFirewire(Member device)
		{
			string port = PortId.GetPortOfMember(device);
			return string.Compare("1394", port, true) == 0;
		}

		public static bool IsUsb(Member device)
		{
			string port = PortId.GetPortOfMember(device);
			return string.Compare("USB", port, true) == 0;
		}

		internal static void GetHardwareIdProperties(Member member, out string id, out ComparisonOperator compOp, out IdTypes compareWith, bool validate)
		{
			// USB	        \\VID_04B4&PID_1234&REV_0044     --- x
			// USB	        \\VID_04B4&PID_1234              --- x
			// USBSTORAGE	\USB\VID_04B4&PID_1234&REV_0044  --- *
			// USBSTORAGE	\USB\VID_04B4&PID_1234           --- *
			// USBSTORAGE	\USB\VID_04B4&PID_1234&REV_0044\* --- *
			// USBSTORAGE	\USB\VID_04B4&PID_1234\*         --- *
			// 1394	        \1394\004007&00F1AA              --- x
			// 1394	        \1394\1394_C2000000004007aa&00f1aa\0000815fece46080	--- x
			// PCMCIA	    \PCMCIA\KINGSTON_KINGBUS_____-003E5B81010300-0000000000000000\CF_+_CompactFlash
			// VID_1081&PID_C120
			// PCI&VID_1081&PID_C120
			// PCI&VID_1081&PID_C120&SUBSYS_1215105A
			//            &REV_??

			_SetDefaultValues(out id, out compOp, out compareWith);

			// The outputs start as a null id, operator 0 and HarwareId, and keep those values for
			// a null member or a missing deviceId.
			if (member == null)
			{
				return;
			}

			string deviceId = member.GetAttribute("deviceId");
			if (deviceId == null)
			{
				return;
			}
			deviceId = deviceId.ToUpper();

	    // Free-text ids are matched by prefix against the uppercased text as entered, with no
	    // parsing.
	    if (IsFreeTextMember(member))
	    {
        id = deviceId;
        compOp = ComparisonOperator.StartsWith;
        compareWith = IdTypes.HarwareId;
        return;
      }
      else if (_USB_REGEX.Match(deviceId).Success)
			{
				string v = member.GetAttribute("IsStorage");
				// An IsStorage value that is neither empty nor a boolean makes bool.Parse throw
				// FormatException.
				bool isStorage = (v != null && v != string.Empty && bool.Parse(v));
				UsbPortId.GetHardwareIdProperties(isStorage, deviceId, out id, out compOp, out compareWith);
			}
			else if (_PCMCIA_REGEX.Match(deviceId).Success)
			{
				PcmciaPortId.GetHardwareIdProperties(deviceId, out id, out compOp, out compareWith);
			}
			else if (_FIREWIRE_REGEX.Match(deviceId).Success)
			{
				FireWirePortId.GetHardwareIdProperties(deviceId, out id, out compOp, out compareWith);
			}
			else if (validate)
			{
				// Reached only with validate set; with validate off, an unrecognised deviceId
				// keeps the default outputs.
				throw new ArgumentException(
					string.Format("Unexpected DEVICE_ID format: {0}", deviceId), "member");
			}
		}

		internal static void GetInstanceIdProperties(Member member, out string id, out ComparisonOperator compOp, out IdTypes compareWith, bool validate)
		{
			_SetDefaultValues(out id, out compOp, out compareWith);

			if (member == null)
			{
				return;
			}

			string deviceIid = member.GetAttribute("deviceInstanceId");
			if (deviceIid == null)
			{
				return;
			}
			deviceIid = deviceIid.ToUpper();

			// Same order as for hardware ids, except that PCMCIA comes last and is found only
			// through the PCI substring, so an id containing PCMCIA but not PCI matches none of
			// these branches.
			if (IsFreeTextMember(member))
			{
				id = deviceIid;
				compOp = ComparisonOperator.StartsWith;
				compareWith = IdTypes.DeviceInstanceId;
			}
			else if (_USB_REGEX.Match(deviceIid).Success)
			{
				UsbPortId.GetInstanceIdProperties(deviceIid, out id, out compOp, out compareWith, validate);
			}
			else if (_FIREWIRE_REGEX.Match(deviceIid).Success)
			{
				FireWirePortId.GetInstanceIdProperties(deviceIid, out id, out compOp, out compareWith, validate);
			}
			else if (_PCMCIA32_REGEX.Match(deviceIid).Success)
			{
                                PcmciaPortId.GetInstanceIdProperties(deviceIid, out id, out compOp, out compareWith);
			}
			else if (validate)
			{
				throw new ArgumentException(
					string.Format("'{0}' is not a valid device instance ID", deviceIid));
			}
		}
		#endregion // Methods

		#region Protected Methods
		/// <summary>
		/// Device objects are dispatched by their Port type. Any other Device port type, or a port
		/// that is neither a Device nor a Wifi, throws ArgumentException.
		/// </summary>
		internal static PortId FromDevice(IPort port)
		{
			Device device = port as Device;
			if (device != null)
			{
				if (device.Port == Device.PortType.USB)
				{
					return new UsbPortId(device);
				}
				if (device.Port == Device.PortType.FireWire)
				{
					return new FireWirePortId(device);
				}
				if (device.Port == Device.PortType.PCMCIA)
				{
					return new PcmciaPortId(device);
				}
			}
			else
			{
				Wifi wifi = port as Wifi;
				if (wifi != null)
				{
				        return new WifiPortId(wifi);
				}
			}

			throw new ArgumentException("Unsupported port", "port");
		}

		/// <summary>
		/// Includes WiFi, unlike IsSupportedPort, which works on members' port names.
		/// </summary>
		internal static bool IsSupported(Device.PortType portType)
		{
			return (portType == Device.PortType.USB || portType == Device.PortType.FireWire
				|| portType == Device.PortType.PCMCIA 
				|| portType == Device.PortType.WiFi );
		}
		#endregion

		#region Private Methods
		private static bool _Valid(string id)
		{
			return (id != null && id != string.Empty);
		}

		private static void _SetDefaultValues(out string id, out ComparisonOperator compOp, out IdTypes compareWith)
		{
			id = null;
			compOp = 0;
			compareWith = IdTypes.HarwareId;
		}

		#region Private Members
		/// <summary>
		/// These regexes search anywhere in the text, with no anchors, so any id containing USB is
		/// treated as USB.
		/// </summary>
		private static readonly Regex _USB_REGEX = new Regex("USB", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex _FIREWIRE_REGEX = new Regex("1394", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Matches both 16-bit PCMCIA and 32-bit PCI ids; _PCMCIA32_REGEX below picks out only the
		/// PCI form.
		/// </summary>
		private static readonly Regex _PCMCIA_REGEX = new Regex("(PCMCIA|PCI)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex _PCMCIA32_REGEX = new Regex("PCI", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		#endregion // Private Members
		#endregion // Private Methods
	}
}
