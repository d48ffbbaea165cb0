/*
 * Holds one hardware device's identifiers and descriptive properties, and builds it from one of
 * three sources: a device report element with attributes, an older report with one child element
 * per property, or a policy group member. The static readers only ever assign fields and return a
 * finished object, so every property afterwards is a plain read, apart from HID and IID, which are
 * normalized when read. Equality and hashing look only at vendor, product and IIDPF. AreEqual
 * finds the port type of two group members and hands them to the per-port identifier class for
 * that port.
 */
using System;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Common.Policy;

namespace Caltavex.Common.Device
{
	/// <summary>
	/// Fields are protected and have no setters. In this file they are assigned only by the static
	/// factory methods, which work on a freshly constructed instance.
	/// </summary>
	public class Device : IPort
	{
		public enum DeviceType
		{
			None = 0,
			Device = 1,
			Storage = 2,
			Network = 3
		}

		/// <summary>
		/// Each member is a separate bit. The XML readers accept only a single exact member name,
		/// because Enum.IsDefined rejects a combined text such as "USB, FireWire".
		/// </summary>
		[Flags]
		public enum PortType
		{
			USB = 0x01,
			FireWire = 0x02,
			PCMCIA = 0x04,
			Serial = 0x08,
			Parallel = 0x10,
			WiFi = 0x20,
			IrDA = 0x40,
			Bluetooth = 0x80,
			SD = 0x100,
			Modem = 0x200
		}

		/// <summary>
		/// Text that marks an absent property in the older element format. _GetStringElement turns
		/// it into an empty string and _GetTypeElement into DeviceType.None, but _GetPortElement
		/// would reject it as an undefined port.
		/// </summary>
		private const string NO_PROPERTY = "__NOSuchProp__";

		protected string _hid = string.Empty;
		protected string _vid = string.Empty;
		protected string _pid = string.Empty;
		protected string _rev = string.Empty;
		protected string _iid = string.Empty;
		protected string _iidpf = string.Empty;
		protected string _class = string.Empty;
		protected Guid _classGuid;
		protected string _compatibleId = string.Empty;
		protected bool _connected;
		protected string _description = string.Empty;
		protected string _info = string.Empty;
		protected string _details = string.Empty;
		protected DeviceType _type;
		protected string _subType = string.Empty;
		protected string _enumerator = string.Empty;
		protected PortType _port;

		/// <summary>
		/// Filled with the reader's current LineNumber and LinePosition, so the error points at
		/// where parsing stopped.
		/// </summary>
		private const string _INVALID_DEVICE_EXCEPTION_FORMAT = "Report does not contain a device in line {0}, column {1}";

		/// <summary>
		/// Attribute names of the current format, where a single Device element carries every
		/// property as an attribute.
		/// </summary>
		private abstract class XmlNames
		{
			public const string Device = "Device";

			public const string HID = "HID";
			public const string VID = "VID";
			public const string PID = "PID";
			public const string Rev = "REV";
			public const string IID = "IID";
			public const string IIDPF = "IIDPF";
			public const string Class = "Class";
			public const string ClassGuid = "ClassGUID";
			public const string CompatibleId = "CompatibleID";
			public const string Connected = "Connected";
			public const string Description = "Desc";
			public const string Info = "Info";
			public const string Details = "Details";
			public const string Type = "Type";
			public const string SubType = "SubType";
			public const string Enumerator = "Enum";
			public const string Port = "Port";
		}

		/// <summary>
		/// Child element names of the older format, nested under a DeviceInfo element. Several
		/// differ from the current names, such as SetupClass for the class GUID and PortType for
		/// the port.
		/// </summary>
		private abstract class OldXmlNames
		{
			public const string Device = "DeviceInfo";

			public const string HID = "HID";
			public const string VID = "VID";
			public const string PID = "PID";
			public const string Rev = "REV";
			public const string IID = "IID";
			public const string IIDPF = "IIDPF";
			public const string Class = "Class";
			public const string ClassGuid = "SetupClass";
			public const string CompatibleId = "CompatibleID";
			public const string Connected = "Connected";
			public const string Description = "Description";
			public const string Info = "DeviceInfo";
			public const string Details = "Details";
			public const string Type = "Type";
			public const string SubType = "DeviceType";
			public const string Enumerator = "Enumerator";
			public const string Port = "PortType";
		}

		public bool IsStorage
		{
			get { return DeviceType.Storage == _type; }
		}

		public PortType Port
		{ get { return _port; } }
		public string Description
		{ get { return _description; } }
		public string Info
		{ get { return _info; } }
		public string VID
		{ get { return _vid; } }
		public string PID
		{ get { return _pid; } }
		/// <summary>
		/// An empty value is returned unchanged. Any other value goes through PortId.NormalizeHid
		/// on every read, and the stored field is left as it was.
		/// </summary>
		public string HID
		{
			get 
			{
				if (null == _hid || string.Empty == _hid)
				{
					return _hid;
				}
				else
				{
					return PortId.NormalizeHid(_hid);
				}
			} 
		}
		public string IIDPF
		{ get { return _iidpf; } }
		/// <summary>
		/// Only USB instance ids go through PortId.NormalizeIid. Any other port just upper-cases
		/// the value, so "pci\ven_1" reads as "PCI\VEN_1".
		/// </summary>
		public string IID
		{
			get
			{
				if (null == _iid || string.Empty == _iid)
				{
					return _iid;
				}
				else
				if (PortType.USB == Port)
				{
					return PortId.NormalizeIid(_iid);
				}
				else
				{
					return _iid.ToUpper();
				}
			}
		}
		public bool Connected
		{ get { return _connected; } }
		public string Revision
		{ get { return _rev; } }
		public string Class
		{ get { return _class; } }
		public Guid ClassGuid
		{ get { return _classGuid; } }
		public string CompatibleId
		{ get { return _compatibleId; } }
		public string Details
		{ get { return _details; } }
		public DeviceType Type
		{ get { return _type; } }
		public string SubType
		{ get { return _subType; } }
		public string Enumerator
		{ get { return _enumerator; } }

		public override string ToString()
		{
			return string.Format("Device: {0} {1} {2}, {3}", _vid, _pid, _rev, _description);
		}

		/// <summary>
		/// The runtime type must match exactly, so a Device never equals an instance of a derived
		/// class. Only vendor, product and IIDPF are compared, so two devices that differ only in
		/// revision or description are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (null == obj)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			Device device = obj as Device;
			return (_vid == device._vid &&
				_pid == device._pid &&
				_iidpf == device._iidpf);
		}

		/// <summary>
		/// XORs the hashes of the same three fields Equals compares, which keeps equal devices on
		/// equal hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			return (_vid.GetHashCode() ^ _pid.GetHashCode() ^ _iidpf.GetHashCode());
		}

		/// <summary>
		/// Two nulls, or the same reference, count as equal, and a single null does not. Members on
		/// different ports are never equal. A port with no case below, including the IrDA fallback
		/// from _GetPort, throws ArgumentException.
		/// </summary>
		public static bool AreEqual(CustomGroup.Member lhs, CustomGroup.Member rhs)
		{
			if (ReferenceEquals(lhs, rhs))
			{
				return true;
			}
			if (null == lhs || null == rhs)
			{
				return false;
			}
			PortType lhsPort = _GetPort(lhs);
			PortType rhsPort = _GetPort(rhs);
			if (lhsPort != rhsPort)
			{
				return false;
			}
			switch (lhsPort)
			{
				case PortType.USB:
					return UsbPortId.AreEqual(lhs, rhs);

				case PortType.PCMCIA:
					return PcmciaPortId.AreEqual(lhs, rhs);

				case PortType.FireWire:
					return FireWirePortId.AreEqual(lhs, rhs);

				case PortType.WiFi:
					return WifiPortId.AreEqual(lhs, rhs);
			}
			throw new ArgumentException("Unsupported port type.", "lhs");
		}

		/// <summary>
		/// Reads the member's "port" attribute, first as a PortType name and then as a
		/// PortId.RestrictedPort name. Both Pcmcia16 and Pcmcia32 collapse to PCMCIA. If neither
		/// name matches, IrDA is returned rather than an error.
		/// </summary>
		private static PortType _GetPort(CustomGroup.Member member)
		{
			// Get the specific port
			object port = _GetEnumAttribute(member, "port", typeof(PortType));
			if (null != port)
			{
				return (PortType)port;
			}

			// Get the restricted port
			port = _GetEnumAttribute(member, "port", typeof(PortId.RestrictedPort));
			if (null != port)
			{
				PortId.RestrictedPort restrictedPort = (PortId.RestrictedPort)port;
				switch (restrictedPort)
				{
					case PortId.RestrictedPort.Usb:
						return PortType.USB;

					case PortId.RestrictedPort.Pcmcia16:
					case PortId.RestrictedPort.Pcmcia32:
						return PortType.PCMCIA;

					case PortId.RestrictedPort.FireWire:
						return PortType.FireWire;

					case PortId.RestrictedPort.Wifi:
						return PortType.WiFi;
				}
			}

			// Return default
			return PortType.IrDA;
		}

		/// <summary>
		/// A null member throws here. Every other check happens in _GetInstance.
		/// </summary>
		public static Device CreateDevice(CustomGroup.Member groupMember)
		{
			if (null == groupMember)
			{
				throw new ArgumentNullException("groupMember");
			}

			return _GetInstance(groupMember);
		}


		/// <summary>
		/// Forwards to PortId unchanged. The overload without validate passes false.
		/// </summary>
		public static void GetHardwareIdProperties(CustomGroup.Member member,
													out string id,
													out ComparisonOperator compOp,
													out IdTypes compareWith,
													bool validate)
		{
			PortId.GetHardwareIdProperties(member, out id, out compOp, out compareWith, validate);
		}

		public static void GetHardwareIdProperties(CustomGroup.Member member,
							out string id,
							out ComparisonOperator compOp,
							out IdTypes compareWith)
		{
			PortId.GetHardwareIdProperties(member, out id, out compOp, out compareWith, false);
		}

		public static void GetInstanceIdProperties(CustomGroup.Member member,
													out string id,
													out ComparisonOperator compOp,
													out IdTypes compareWith,
													bool validate)
		{
			PortId.GetInstanceIdProperties(member, out id, out compOp, out compareWith, validate);
		}

		public static void GetInstanceIdProperties(CustomGroup.Member member,
							out string id,
							out ComparisonOperator compOp,
							out IdTypes compareWith)
		{
			// Goes through the overload above, which passes false for validate to PortId.
			GetInstanceIdProperties(member, out id, out compOp, out compareWith, false);
		}

		/// <summary>
		/// The reader must be positioned on a Device start element. In the current format all
		/// values come from its attributes, so the reader is not advanced. ClassGUID must be
		/// present and well formed, because an empty string makes the Guid constructor throw
		/// FormatException.
		/// </summary>
		internal static Device FromXml(XmlTextReader xr, bool oldFormat)
		{
			if (oldFormat)
			{
				return _FromOldXml(xr);
			}

			if (XmlNodeType.Element != xr.NodeType || XmlNames.Device != xr.Name)
			{
				throw new ArgumentException(string.Format(_INVALID_DEVICE_EXCEPTION_FORMAT, xr.LineNumber, xr.LinePosition));
			}

			return new Device
				{
				_hid = _GetStringAttribute(xr, XmlNames.HID),
				_vid = _GetStringAttribute(xr, XmlNames.VID),
				_pid = _GetStringAttribute(xr, XmlNames.PID),
				_rev = _GetStringAttribute(xr, XmlNames.Rev),
				_iid = _GetStringAttribute(xr, XmlNames.IID),
				_iidpf = _GetStringAttribute(xr, XmlNames.IIDPF),
				_class = _GetStringAttribute(xr, XmlNames.Class),
				_classGuid = new Guid(_GetStringAttribute(xr, XmlNames.ClassGuid)),
				_compatibleId = _GetStringAttribute(xr, XmlNames.CompatibleId),
				_connected = _GetBoolAttribute(xr, XmlNames.Connected),
				_description = _GetStringAttribute(xr, XmlNames.Description),
				_info = _GetStringAttribute(xr, XmlNames.Info),
				_details = _GetStringAttribute(xr, XmlNames.Details),
				_type = _GetTypeAttribute(xr),
				_subType = _GetStringAttribute(xr, XmlNames.SubType),
				_enumerator = _GetStringAttribute(xr, XmlNames.Enumerator),
				_port = _GetPortAttribute(xr)
				};
		}

		/// <summary>
		/// Looks only at the node type and the element name expected by the chosen format, and
		/// never moves the reader.
		/// </summary>
		internal static bool IsDeviceNode(XmlTextReader xr, bool oldFormat)
		{
			if (XmlNodeType.Element != xr.NodeType)
			{
				return false;
			}
			if (oldFormat && OldXmlNames.Device == xr.Name)
			{
				return true;
			}
			if (!oldFormat && XmlNames.Device == xr.Name)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A missing attribute becomes an empty string, so no field read through here is ever null.
		/// </summary>
		private static string _GetStringAttribute(XmlTextReader xr, string attr)
		{
			string val = xr.GetAttribute(attr);
			if (null == val)
			{
				val = String.Empty;
			}
			return val;
		}

		/// <summary>
		/// Case-sensitive: only the exact text "True" gives true, and "true" or a missing attribute
		/// gives false.
		/// </summary>
		private static bool _GetBoolAttribute(XmlTextReader xr, string attr)
		{
			string val = xr.GetAttribute(attr);
			if (null == val)
			{
				return false;
			}
			return "True" == val;
		}

		/// <summary>
		/// A missing Type gives None, and "Adapter" maps to Network. Any other value must be an
		/// exact, case-sensitive DeviceType name: "Storage" parses, while "storage" or "2" throws.
		/// </summary>
		private static DeviceType _GetTypeAttribute(XmlTextReader xr)
		{
			string val = xr.GetAttribute(XmlNames.Type);
			if (null == val)
			{
				return DeviceType.None;
			}
			else
			if ("Adapter" == val)
			{
				return DeviceType.Network;
			}
			else
			if (!Enum.IsDefined(typeof(DeviceType), val))
			{
				throw new ArgumentException(string.Format(_INVALID_DEVICE_EXCEPTION_FORMAT, xr.LineNumber, xr.LinePosition));
			}
			return (DeviceType)Enum.Parse(typeof(DeviceType), val);
		}

		/// <summary>
		/// Both separator spellings of PCI/PCMCIA map to PCMCIA. A missing attribute reaches
		/// Enum.IsDefined as null, which throws ArgumentNullException.
		/// </summary>
		private static PortType _GetPortAttribute(XmlTextReader xr)
		{
			string val = xr.GetAttribute(XmlNames.Port);
			if ("PCI\\PCMCIA" == val)
			{
				return PortType.PCMCIA;
			}
			if ("PCI/PCMCIA" == val)
			{
				return PortType.PCMCIA;
			}
			if (!Enum.IsDefined(typeof(PortType), val))
			{
				throw new ArgumentException(string.Format(_INVALID_DEVICE_EXCEPTION_FORMAT, xr.LineNumber, xr.LinePosition));
			}
			return (PortType)Enum.Parse(typeof(PortType), val);
		}

		/// <summary>
		/// Reads the text node the reader is on. The absent-property placeholder becomes an empty
		/// string.
		/// </summary>
		private static string _GetStringElement(XmlTextReader xr)
		{
			string val = xr.Value;
			if (null == val || NO_PROPERTY == val)
			{
				val = String.Empty;
			}
			return val;
		}

		/// <summary>
		/// The older format marks true with the text "V". Anything else, including "True", gives
		/// false.
		/// </summary>
		private static bool _GetBoolElement(XmlTextReader xr)
		{
			string val = xr.Value;
			if (null == val)
			{
				return false;
			}
			return "V" == val;
		}

		/// <summary>
		/// Follows the same rules as _GetTypeAttribute, except that the placeholder also gives None
		/// and the error message is different.
		/// </summary>
		private static DeviceType _GetTypeElement(XmlTextReader xr)
		{
			string val = xr.Value;
			if (null == val || NO_PROPERTY == val)
			{
				return DeviceType.None;
			}
			else
			if ("Adapter" == val)
			{
				return DeviceType.Network;
			}
			else
			if (!Enum.IsDefined(typeof(DeviceType), val))
			{
				throw new ArgumentException(string.Format("Invalid device type at line {0}, column {1}", xr.LineNumber, xr.LinePosition));
			}

			return (DeviceType)Enum.Parse(typeof(DeviceType), val);
		}

		private static PortType _GetPortElement(XmlTextReader xr)
		{
			string val = xr.Value;
			if ("PCI\\PCMCIA" == val)
			{
				return PortType.PCMCIA;
			}
			if ("PCI/PCMCIA" == val)
			{
				return PortType.PCMCIA;
			}
			if (!Enum.IsDefined(typeof(PortType), val))
			{
				throw new ArgumentException(string.Format(_INVALID_DEVICE_EXCEPTION_FORMAT, xr.LineNumber, xr.LinePosition));
			}
			return (PortType)Enum.Parse(typeof(PortType), val);
		}

		/// <summary>
		/// The reader must be on a DeviceInfo start element. It steps to the first child, and each
		/// pass of the loop consumes one complete child element. On success the reader is left on
		/// the closing DeviceInfo tag.
		/// </summary>
		private static Device _FromOldXml(XmlTextReader xr)
		{
			if (XmlNodeType.Element != xr.NodeType || 
				OldXmlNames.Device != xr.Name)
			{
				throw new ArgumentException(string.Format(_INVALID_DEVICE_EXCEPTION_FORMAT, xr.LineNumber, xr.LinePosition));
			}

			Device dev = new Device();
			try
			{
				xr.Read(); //move to first element
				while (!_IsOldEndTag(xr))
				{
					_ProcessOldXmlElement(xr, dev);
				}
				return dev;
			}
			catch (XmlException xe)
			{
				// An XmlException from the reader becomes an ArgumentException with the position
				// attached. Other exceptions pass through unchanged.
				throw new ArgumentException(string.Format(_INVALID_DEVICE_EXCEPTION_FORMAT, xr.LineNumber, xr.LinePosition), xe);
			}
			finally
			{
				// On an early exit the reader is skipped forward to the closing DeviceInfo tag, so
				// the caller resumes after this device. Reaching the end of input first throws
				// XmlException, which replaces any exception already in flight.
				if (!_IsOldEndTag(xr))
				{
					while (xr.Read())
					{
						if (_IsOldEndTag(xr))
						{
							break;
						}
					}
					if (!_IsOldEndTag(xr))
					{
						throw new XmlException("This is not a valid device information file");
					}
				}
			}
		}

		/// <summary>
		/// Expects the reader on a child start tag and leaves it on the node after that child's end
		/// tag. For example, with VID containing 1234 the reader steps to the text, stores "1234"
		/// in _vid, reads on to the end tag and steps past it. Unknown element names are read past
		/// without being stored.
		/// </summary>
		private static void _ProcessOldXmlElement(XmlTextReader xr, Device dev)
		{
			//assuming that the reader is positioned on a start tag
			//advance to the text element (we assume the xml is well formed) or end tag to complete the element
			string current = xr.Name;
			// For a self-closing element such as an empty VID, the next Read already lands on the
			// following sibling, which must not be consumed as well.
			bool hasContent = XmlNodeType.Element == xr.NodeType && !xr.IsEmptyElement;
			xr.Read();
			if (XmlNodeType.Text != xr.NodeType)
			{
				if (hasContent && XmlNodeType.EndElement == xr.NodeType)
				{
					xr.Read();
				}
				return;
			}

			if (OldXmlNames.HID == current)
			{
				dev._hid = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.VID == current)
			{
				dev._vid = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.PID == current)
			{
				dev._pid = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Rev == current)
			{
				dev._rev = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.IID == current)
			{
				dev._iid = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.IIDPF == current)
			{
				dev._iidpf = _GetStringElement(xr);
			}
			else 
			if (OldXmlNames.Class == current)
			{
				dev._class = _GetStringElement(xr);
			}
			else 
			if (OldXmlNames.ClassGuid == current)
			{
				// The missing-property placeholder leaves Guid.Empty, as an empty element does; a
				// malformed SetupClass throws FormatException, which passes the catch unwrapped.
				string classGuid = _GetStringElement(xr);
				dev._classGuid = 0 == classGuid.Length ? Guid.Empty : new Guid(classGuid);
			}
			else 
			if (OldXmlNames.CompatibleId == current)
			{
				dev._compatibleId = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Connected == current)
			{
				dev._connected = _GetBoolElement(xr);
			}
			else
			if (OldXmlNames.Description == current)
			{
				dev._description = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Info == current)
			{
				dev._info = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Details == current)
			{
				dev._details = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Type == current)
			{
				dev._type = _GetTypeElement(xr);
			}
			else
			if (OldXmlNames.SubType == current)
			{
				dev._subType = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Enumerator == current)
			{
				dev._enumerator = _GetStringElement(xr);
			}
			else
			if (OldXmlNames.Port == current)
			{
				dev._port = _GetPortElement(xr);
			}

			// Skips any nodes left before the child's end tag and then steps past it, so the next
			// loop check sees either a sibling or the closing DeviceInfo tag.
			while (XmlNodeType.EndElement != xr.NodeType)
			{
				xr.Read();
			}
			xr.Read();
		}

		private static bool _IsOldEndTag(XmlTextReader xr)
		{
			return XmlNodeType.EndElement == xr.NodeType && OldXmlNames.Device == xr.Name;
		}

		/// <summary>
		/// Maps member attributes to fields: vendor becomes _vid, model becomes _pid, deviceId
		/// becomes _hid, deviceInstanceId becomes _iid and serialNumber becomes _iidpf. Revision,
		/// class, Connected and Type stay at their defaults, and ClassGuid stays Guid.Empty.
		/// </summary>
		private static Device _GetInstance(Policy.CustomGroup.Member groupMember)
		{
			Device device = new Device();

			// Common properties
			device._description = _GetStringAttribute(groupMember, "description");
			device._compatibleId = _GetStringAttribute(groupMember, "deviceCompatibleId");
			device._vid = _GetStringAttribute(groupMember, "vendor");
			device._pid = _GetStringAttribute(groupMember, "model");

			// Port
			object port = _GetPort(groupMember);
			if (null == port)
			{
				throw new ArgumentException("The specified member's port type is undefined", "groupMember");
			}
			PortType portType = (PortType)port;
			if (!PortId.IsSupported(portType))
			{
				throw new ArgumentException("The specified group member has unsupported port type", "groupMember");
			}
			device._port = portType;

			// Ids
			device._hid = _GetStringAttribute(groupMember, "deviceId");
			// The enumerator is the port's enum name, for example "USB" or "PCMCIA".
			device._enumerator = portType.ToString();
			device._iid = _GetStringAttribute(groupMember, "deviceInstanceId");
			device._iidpf = _GetStringAttribute(groupMember, "serialNumber");
			device._info = _GetStringAttribute(groupMember, "deviceInfo");
			return device;
		}

		/// <summary>
		/// A missing attribute becomes an empty string, which is not a defined name, so null is
		/// returned. Names are matched case-sensitively.
		/// </summary>
		private static object _GetEnumAttribute(Policy.CustomGroup.Member groupMember, string attributeName, Type enumType)
		{
			string attribute = _GetStringAttribute(groupMember, attributeName);
			if (Enum.IsDefined(enumType, attribute))
			{
				return Enum.Parse(enumType, attribute);
			}
			return null;
		}

		private static string _GetStringAttribute(CustomGroup.Member groupMember, string attributeName)
		{
			string attribute = groupMember.GetAttribute(attributeName);
			if (null == attribute)
			{
				attribute = String.Empty;
			}
			return attribute;
		}

		/// <summary>
		/// Built anew by PortId.FromDevice on every access, so it reflects the current normalized
		/// ids.
		/// </summary>
		public virtual PortId Id
		{
			get
			{
				return PortId.FromDevice(this);
			}
		}

		/// <summary>
		/// Compares the two ports' Id values with PortId.Equals. other must not be null, because
		/// its Id is read directly.
		/// </summary>
		public virtual bool HasSameIdAs(IPort other)
		{
			return Id.Equals(other.Id);
		}

		public Device()
		{
		}
	}
}
