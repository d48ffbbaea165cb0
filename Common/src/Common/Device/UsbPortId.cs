/*
 * Builds, parses, normalises, compares and validates USB device ids of the form
 * USB\VID_xxxx&PID_xxxx, optionally followed by &REV_ and a revision or by a backslash and a
 * serial number. UsbExtract is the single parser: the hardware-id regex supplies VID, PID and
 * revision, and the instance-id regex supplies the serial when no revision is present. The
 * formatting methods rebuild ids from those parts, uppercased and without revision, so normalising
 * means parsing and then formatting. Equality compares the parsed VID, PID and serial
 * case-insensitively.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Member = Caltavex.Common.Policy.CustomGroup.Member;

namespace Caltavex.Common.Device
{
	public class UsbPortId : PortId
	{
		#region Constants
		/// <summary>
		/// In the hardware regex, groups 3 and 4 wrap the optional &amp;REV_ part and group 5 holds
		/// the revision digits. In the instance regex, group 3 is the backslash-and-serial suffix
		/// and group 4 is the serial.
		/// </summary>
		private const int _VID_GROUP_INDEX = 1;
		private const int _PID_GROUP_INDEX = 2;
		private const int _REV_GROUP_INDEX = 5;
		private const int _IID_GROUP_INDEX = 4;
		#endregion // Constants

		#region Fields
		/// <summary>
		/// Not anchored at the end, so trailing text such as a \serial suffix is allowed and left
		/// out of the match.
		/// </summary>
		private static readonly Regex _HARDWARE_ID_REGEX =
			new Regex("^USB\\\\VID_([0-9a-fA-F]{4})&PID_([0-9a-fA-F]{4})((&REV_([0-9a-fA-F]+)))?",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// The serial is everything after the backslash up to the first comma.
		/// </summary>
		private static readonly Regex _DEVICE_INSTANCE_ID_REGEX =
			new Regex("^USB\\\\VID_([0-9a-fA-F]{4})&PID_([0-9a-fA-F]{4})(\\\\([^,]+))?",
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public const string _HID_FORMAT = "USB\\VID_{0}&PID_{1}&REV_{2}";
		private const string _HID_FORMAT_XML = "USB\\VID_{0}&amp;PID_{1}&amp;REV_{2}";

		private const string _NO_REV_HID_FORMAT = "USB\\VID_{0}&PID_{1}";
		private const string _NO_REV_HID_FORMAT_XML = "USB\\VID_{0}&amp;PID_{1}";

		private const string _DEVICE_INSTANCE_ID_FORMAT = "USB\\VID_{0}&PID_{1}\\{2}";
		private const string _DEVICE_INSTANCE_ID_FORMAT_XML = "USB\\VID_{0}&amp;PID_{1}\\{2}";

		private static readonly Regex _VID_PID_REGEX = new Regex(@"^[0-9a-fA-F]{4}$", RegexOptions.Compiled);
		/// <summary>
		/// Any non-empty text without commas.
		/// </summary>
		private static readonly Regex _SN_REGEX = new Regex(@"^[^,]+$", RegexOptions.Compiled);

		#endregion // Fields

		#region Constructors
		internal UsbPortId(Device device)
		{
			// A non-empty instance id takes priority; the hardware id is used only when it is
			// empty.
			if (device.IID != string.Empty)
			{
				_id = device.IID;
				_idType = IdTypes.DeviceInstanceId;
				return;
			}
			// Keeps only the matched prefix, so any text after VID, PID and revision is dropped. A
			// HID that does not match gives an empty id, because a failed Match has an empty
			// Value.
			Match match = _HARDWARE_ID_REGEX.Match(device.HID);

			_id = match.Value;
			_idType = IdTypes.HarwareId;
		}
		#endregion // Constructors

		#region Methods
		/// <summary>
		/// With validate set, each id must be four hex digits. The revision is never included, so
		/// 04b4 and 1234 give USB\VID_04B4&amp;PID_1234.
		/// </summary>
		internal static string FormatUsbHardwareId(string vendorId, string productId, bool xmlFormat, bool validate)
		{
			if (validate)
			{
				_ValidateVendorId(vendorId);
				_ValidateProductId(productId);
			}

			if (xmlFormat)
			{
				return string.Format(_NO_REV_HID_FORMAT_XML, vendorId, productId).ToUpper();
			}

			return string.Format(_NO_REV_HID_FORMAT, vendorId, productId).ToUpper();
		}

		/// <summary>
		/// Appends the serial after a backslash. With validate set, the serial must be non-empty,
		/// but it is not checked for commas.
		/// </summary>
		internal static string FormatUsbInstanceId(string vendorId, string productId, string serialNumber, bool xmlFormat, bool validate)
		{
			if (validate)
			{
				_ValidateVendorId(vendorId);
				_ValidateProductId(productId);
				_ValidateSerialNumber(serialNumber);
			}

			if (xmlFormat)
			{
				return string.Format(_DEVICE_INSTANCE_ID_FORMAT_XML, vendorId, productId, serialNumber).ToUpper();
			}

			return string.Format(_DEVICE_INSTANCE_ID_FORMAT, vendorId, productId, serialNumber).ToUpper();
		}

		internal static void UsbExtract(string portId, out string vendorId, out string productId, out string revision, out string serialNumber)
		{
			Match match = _HARDWARE_ID_REGEX.Match(portId);
			if (match.Success)
			{
				vendorId = match.Groups[_VID_GROUP_INDEX].Value;
				productId = match.Groups[_PID_GROUP_INDEX].Value;
				// Groups.Count counts every group in the pattern, so this index always exists; an
				// unmatched optional group has an empty Value.
				revision = match.Groups.Count > _REV_GROUP_INDEX ? match.Groups[_REV_GROUP_INDEX].Value : string.Empty;
				// A revision marks a hardware id, which has no serial, so the instance regex is
				// skipped. USB\VID_04B4&PID_1234&REV_0044 gives revision 0044 and an empty serial;
				// USB\VID_04B4&PID_1234\ABC gives an empty revision and serial ABC.
				if (revision != string.Empty)
				{
					serialNumber = string.Empty;
					return;
				}

				match = _DEVICE_INSTANCE_ID_REGEX.Match(portId);
				if (match.Success)
				{
					serialNumber = match.Groups.Count > _IID_GROUP_INDEX ? match.Groups[_IID_GROUP_INDEX].Value : string.Empty;
					return;
				}
				else
				{
					serialNumber = string.Empty;
					return;
				}
			}
			else
			{
				match = _DEVICE_INSTANCE_ID_REGEX.Match(portId);
				if (match.Success)
				{
					vendorId = match.Groups[_VID_GROUP_INDEX].Value;
					productId = match.Groups[_PID_GROUP_INDEX].Value;
					revision = string.Empty;
					serialNumber = match.Groups.Count > _IID_GROUP_INDEX ? match.Groups[_IID_GROUP_INDEX].Value : string.Empty;
					return;
				}
			}

			// Text that matches neither pattern leaves all four outputs null.
			serialNumber = vendorId = productId = revision = null;
		}

		internal static bool AreEqual(Member lhs, Member rhs)
		{
			string lhsId = lhs.GetAttribute("deviceInstanceId");
			string rhsId = rhs.GetAttribute("deviceInstanceId");
			// Unlike the FireWire version, an empty instance id counts as absent here.
			if (lhsId != null && lhsId != string.Empty && rhsId != null && rhsId != string.Empty)
			{
				return _AreIdsEqual(lhsId, rhsId);
			}

			// Note that if the Port ID was a USB string, we take only VID, PID from it
			// Therefore, we should take the S/N from the DEVICE_IID in the OS
			string lhsHid = lhs.GetAttribute("deviceId");
			string rhsHid = rhs.GetAttribute("deviceId");
			return _AreIdsEqual(lhsHid, rhsHid);
		}

		internal static string FormatUsbHardwareId(Member member)
		{
			string vendorId = member.GetAttribute("vendor");
			string productId = member.GetAttribute("model");

			// No validation is done here; missing attributes format as empty parts, giving
			// USB\VID_&PID_.
			return string.Format(_NO_REV_HID_FORMAT, vendorId, productId).ToUpper();
		}

		internal static string NormalizedHid(string hid)
		{
			string vendorId, productId, revision, serialNumber;
			UsbExtract(hid, out vendorId, out productId, out revision, out serialNumber);
			// Validation is on, so a hid whose VID or PID cannot be extracted as four hex digits
			// throws ArgumentException. For example, usb\vid_04b4&pid_1234&rev_0044 normalises to
			// USB\VID_04B4&PID_1234.
			return FormatUsbHardwareId(vendorId, productId, false, true);
		}

		internal static string NormalizedIid(string iid)
		{
			string vendorId, productId, revision, serialNumber;
			UsbExtract(iid, out vendorId, out productId, out revision, out serialNumber);
			// Also requires a serial, so an id without a \serial suffix throws ArgumentException.
			return FormatUsbInstanceId(vendorId, productId, serialNumber, false, true);
		}

		internal static void GetHardwareIdProperties(bool isStorage, string deviceId, out string id, out ComparisonOperator compOp, out IdTypes compareWith)
		{
			string vendorId, productId, revision, serialNumber;
			UsbExtract(deviceId, out vendorId, out productId, out revision, out serialNumber);
			id = FormatUsbHardwareId(vendorId, productId, false, false);
			// Storage devices match on all but the last field, and other devices match by prefix
			// of the revision-less id. Validation is off, so unparsed input yields USB\VID_&PID_.
			compOp = isStorage ? ComparisonOperator.EqualExceptLastField : ComparisonOperator.StartsWith;
			compareWith = IdTypes.HarwareId;
		}

		internal static void GetInstanceIdProperties(string deviceIid, out string id, out ComparisonOperator compOp, out IdTypes compareWith, bool validate)
		{
			string vendorId, productId, revision, serialNumber;
			UsbExtract(deviceIid, out vendorId, out productId, out revision, out serialNumber);
			id = FormatUsbInstanceId(vendorId, productId, serialNumber, false, validate);
			compOp = ComparisonOperator.Equality;
			compareWith = IdTypes.DeviceInstanceId;
		}

		internal static IDictionary ValidateUsb(string vid, string pid, string sn)
		{
			IDictionary returnHash = new Hashtable();
			// A null vid or pid makes Regex.Match throw ArgumentNullException. An empty one fails
			// the four-hex test and is recorded as an error.
			if (!_VID_PID_REGEX.Match(vid).Success)
			{
				returnHash[ValidationError.VidError] = ValidationErrorsReason.Expected4Hexa;
			}
			if (!_VID_PID_REGEX.Match(pid).Success)
			{
				returnHash[ValidationError.PidError] = ValidationErrorsReason.Expected4Hexa;
			}
			// The serial is optional; only a present serial that contains a comma is flagged.
			if (sn != null && sn != string.Empty && !_SN_REGEX.Match(sn).Success)
			{
				returnHash[ValidationError.SnError] = ValidationErrorsReason.ExpectedCharacters;
			}
			return returnHash;
		}
		#endregion // Methods

		#region Private Methods
		private static bool _AreIdsEqual(string lhsId, string rhsId)
		{
			// Ignore revision as HWIDs does not get revision here
			// Combination VID & PID is unique for vendor
			string lhsVendorId, lhsProductId, lhsRevision, lhsSerialNumber;
			UsbExtract(lhsId, out lhsVendorId, out lhsProductId, out lhsRevision, out lhsSerialNumber);
			string rhsVendorId, rhsProductId, rhsRevision, rhsSerialNumber;
			UsbExtract(rhsId, out rhsVendorId, out rhsProductId, out rhsRevision, out rhsSerialNumber);
			// For example, USB\VID_04B4&PID_1234&REV_0044 and usb\vid_04b4&pid_1234 compare equal,
			// since both have empty serials. Two unparsable ids also compare equal, because all
			// their parts are null.
			return (string.Compare(lhsVendorId, rhsVendorId, true) == 0 &&
							string.Compare(lhsProductId, rhsProductId, true) == 0 &&
							string.Compare(lhsSerialNumber, rhsSerialNumber, true) == 0);
		}

		private static void _ValidateProductId(string productId)
		{
			if ((productId == null) || (productId.Equals(string.Empty)) || !_VID_PID_REGEX.IsMatch(productId))
			{
				throw new ArgumentException("Invalid product id format.", "productId");
			}
		}

		private static void _ValidateVendorId(string vendorId)
		{
			if ((vendorId == null) || (vendorId.Equals(string.Empty)) || !_VID_PID_REGEX.IsMatch(vendorId))
			{
				throw new ArgumentException("Invalid vendor id format.", "vendorId");
			}
		}

		private static void _ValidateSerialNumber(string serialNumber)
		{
			if ((serialNumber == null) || (serialNumber.Equals(string.Empty)))
			{
				// Only emptiness is checked here; commas are allowed.
				throw new ArgumentException("Invalid serial number format.", "enumerator");
			}
		}
		#endregion // Private Methods
	}
}
