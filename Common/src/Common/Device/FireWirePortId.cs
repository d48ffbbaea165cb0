/*
 * Builds, parses, compares and validates IEEE 1394 device ids of the form 1394\vendor&model, with
 * an optional \serial suffix. The format methods build uppercased strings from vendor, model and
 * serial values. FireWireExtract splits such strings back into parts with two regexes, and
 * AreEqual and _AreIdsEqual compare policy members by extracting those parts and comparing them
 * case-insensitively. GetHardwareIdProperties and GetInstanceIdProperties give the shared dispatch
 * in PortId an uppercased id matched by Equality.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Member = Caltavex.Common.Policy.CustomGroup.Member;

namespace Caltavex.Common.Device
{
	public class FireWirePortId : PortId
	{
		#region Constants
		/// <summary>
		/// Group numbers used by both FireWire regexes. Group 3 is the whole backslash-and-serial
		/// suffix, so the serial itself is in group 4.
		/// </summary>
		private const int _VENDOR_GROUP_INDEX = 1;
		private const int _MODEL_GROUP_INDEX = 2;
		private const int _SN_GROUP_INDEX = 4;
		#endregion Constants

		#region Fields
		/// <summary>
		/// Matches a two-part hardware id. Because \S also matches backslashes, an instance id with
		/// a serial matches too, with the serial folded into the model group. That is why
		/// FireWireExtract tries the instance pattern first.
		/// </summary>
		private static readonly Regex _FIREWIRE_REGEX =
			new Regex(@"^1394\\(\S+)&(\S+)$",
			RegexOptions.Compiled);
		/// <summary>
		/// The greedy groups backtrack to the last backslash, so 1394\ABC&amp;DEF\123 yields vendor
		/// ABC, model DEF and serial 123.
		/// </summary>
		private static readonly Regex _FIREWIRE_INSTANCE_ID_REGEX =
			new Regex(@"^1394\\(\S+)&(\S+)(\\(\S+))$",
			RegexOptions.Compiled);
		private const string _FIRE_WIRE_ID_FORMAT = @"1394\{0}&{1}";
		private const string _FIRE_WIRE_INSTANCE_ID_FORMAT = @"1394\{0}&{1}\{2}";
		/// <summary>
		/// Same layout, with the ampersand escaped as &amp;amp; so the id can be placed inside XML
		/// text.
		/// </summary>
		private const string _FIRE_WIRE_INSTANCE_ID_XML_FORMAT = @"1394\{0}&amp;{1}\{2}";
		/// <summary>
		/// Accepts any non-empty run of non-whitespace characters.
		/// </summary>
		private static readonly Regex _VALIDATE_REGEX = new Regex(@"^\S+$", RegexOptions.Compiled);
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// FireWire devices are identified by their hardware id here, never by an instance id.
		/// </summary>
		internal FireWirePortId(Device device)
		{
			_id = device.HID;
			_idType = IdTypes.HarwareId;
		}
		#endregion // Constructors

		#region Methods

		/// <summary>
		/// With validate set, each part must be non-empty and free of whitespace, or
		/// ArgumentException is thrown. The result is uppercased, so vendor abc, model def and
		/// serial 12 give 1394\ABC&amp;DEF\12.
		/// </summary>
		internal static string FireWireFormatInstanceId(string vendorId, string productId, string serialNumber, bool xmlFormat, bool validate)
		{
			if (validate)
			{
				_ValidateVendorId(vendorId);
				_ValidateModelId(productId);
				_ValidateSerialNumber(serialNumber);
			}

			if (xmlFormat)
			{
				return string.Format(_FIRE_WIRE_INSTANCE_ID_XML_FORMAT, vendorId, productId, serialNumber).ToUpper();
			}

			return string.Format(_FIRE_WIRE_INSTANCE_ID_FORMAT, vendorId, productId, serialNumber).ToUpper();
		}

		internal static string FireWireFormatId(RestrictedPort port, Member member)
		{
			string vendorId = member.GetAttribute("vendor");
			string productId = member.GetAttribute("model");

			return FireWireFormatId(port, vendorId, productId);
		}

		/// <summary>
		/// Only RestrictedPort.FireWire is accepted; any other port throws ArgumentException. For
		/// example, vid 4007 and pid f1aa give 1394\4007&amp;F1AA.
		/// </summary>
		internal static string FireWireFormatId(RestrictedPort port, string vid, string pid)
		{
			if (port == RestrictedPort.FireWire)
			{
				return string.Format(_FIRE_WIRE_ID_FORMAT,
					vid, pid).ToUpper();
			}
			throw new ArgumentException(string.Format("Unsupported port: {0}", port), "port");
		}

		/// <summary>
		/// All outputs start as null, and revision is never assigned because FireWire ids carry no
		/// revision. A string that matches neither pattern leaves every output null.
		/// </summary>
		internal static void FireWireExtract(string portId, out string vendorId, out string productId, out string revision, out string serialNumber)
		{
			revision = vendorId = productId = serialNumber = null;

			Match match = _FIREWIRE_INSTANCE_ID_REGEX.Match(portId);
			if (match.Success)
			{
				vendorId = match.Groups[_VENDOR_GROUP_INDEX].Value;
				productId = match.Groups[_MODEL_GROUP_INDEX].Value;
				serialNumber = match.Groups[_SN_GROUP_INDEX].Value;
				return;
			}

			match = _FIREWIRE_REGEX.Match(portId);
			if (match.Success)
			{
				vendorId = match.Groups[_VENDOR_GROUP_INDEX].Value;
				productId = match.Groups[_MODEL_GROUP_INDEX].Value;
				return;
			}
		}

		/// <summary>
		/// Instance ids are compared when both members have one, and an empty value still counts as
		/// present here. Otherwise the deviceId attributes are compared.
		/// </summary>
		internal static bool AreEqual(Member lhs, Member rhs)
		{
			// Note that if the Port ID was a Firewire string, we take only VID, Model from it
			// Therefore, we should take Serial number from the DEVICE_IID in the OS
			string lhsId = lhs.GetAttribute("deviceInstanceId");
			string rhsId = rhs.GetAttribute("deviceInstanceId");
			if (lhsId != null && rhsId != null)
			{
				return _AreIdsEqual(lhsId, rhsId);
			}

			string lhsHid = lhs.GetAttribute("deviceId");
			string rhsHid = rhs.GetAttribute("deviceId");
			return _AreIdsEqual(lhsHid, rhsHid);
		}

		/// <summary>
		/// The hardware id is only uppercased, not reparsed, and must match exactly.
		/// </summary>
		internal static void GetHardwareIdProperties(string deviceId, out string id, out ComparisonOperator compOp, out IdTypes compareWith)
		{
			id = NormalizedHid(deviceId);
			compOp = ComparisonOperator.Equality;
			compareWith = IdTypes.HarwareId;
		}

		internal static void GetInstanceIdProperties(string deviceIid, out string id, out ComparisonOperator compOp, out IdTypes compareWith, bool validate)
		{
			if (validate)
			{
				// Rejects null or empty input before it reaches NormalizedIid.
				if ((deviceIid == null) || (deviceIid == string.Empty))
				{
					throw new ArgumentException(string.Format("Invalid id format: {0}", deviceIid), "deviceIid");
				}
			}

			id = NormalizedIid(deviceIid);
			compOp = ComparisonOperator.Equality;
			compareWith = IdTypes.DeviceInstanceId;
		}

		internal static string NormalizedHid(string hid)
		{
			return hid.ToUpper();
		}

		internal static string NormalizedIid(string iid)
		{
			return iid.ToUpper();
		}

		/// <summary>
		/// Returns an empty table when every part is valid. Each failing part adds its
		/// ValidationError key with reason ExpectedCharacters. The serial is optional, but a null
		/// vid or pid makes Regex.Match throw ArgumentNullException.
		/// </summary>
		internal static IDictionary ValidateFireWire(string vid, string pid, string sn)
		{
			IDictionary returnHash = new Hashtable();
			if (!_VALIDATE_REGEX.Match(vid).Success)
			{
				returnHash[ValidationError.VidError] = ValidationErrorsReason.ExpectedCharacters;
			}
			if (!_VALIDATE_REGEX.Match(pid).Success)
			{
				returnHash[ValidationError.PidError] = ValidationErrorsReason.ExpectedCharacters;
			}
			if (sn != null && sn != string.Empty && !_VALIDATE_REGEX.Match(sn).Success)
			{
				returnHash[ValidationError.SnError] = ValidationErrorsReason.ExpectedCharacters;
			}

			return returnHash;
		}

		#region Private Methods
		private static bool _AreIdsEqual(string lhsId, string rhsId)
		{
			string lhsVendorId, lhsProductId, lhsRevision, lhsSerialNumber;
			FireWireExtract(lhsId, out lhsVendorId, out lhsProductId, out lhsRevision, out lhsSerialNumber);
			string rhsVendorId, rhsProductId, rhsRevision, rhsSerialNumber;
			FireWireExtract(rhsId, out rhsVendorId, out rhsProductId, out rhsRevision, out rhsSerialNumber);
			// Revision is null on both sides, so that term always holds. Two ids that match
			// neither pattern compare equal, because all their parts are null.
			return string.Compare(lhsVendorId, rhsVendorId, true) == 0 &&
				string.Compare(lhsProductId, rhsProductId, true) == 0 &&
				string.Compare(lhsRevision, rhsRevision, true) == 0 &&
				string.Compare(lhsSerialNumber, rhsSerialNumber, true) == 0;
		}

		private static void _ValidateVendorId(string vendor)
		{
			if ((vendor == null) || (vendor.Equals(string.Empty)) || !_VALIDATE_REGEX.IsMatch(vendor))
			{
				throw new ArgumentException(string.Format("Invalid vendor id format: {0}", vendor), "vendor");
			}
		}

		private static void _ValidateModelId(string model)
		{
			if ((model == null) || (model.Equals(string.Empty)) || !_VALIDATE_REGEX.IsMatch(model))
			{
				throw new ArgumentException(string.Format("Invalid model id format: {0}", model), "model");
			}
		}

		/// <summary>
		/// Unlike ValidateFireWire, this path treats the serial as required.
		/// </summary>
		private static void _ValidateSerialNumber(string sn)
		{
			if ((sn == null) || (sn.Equals(string.Empty)) || !_VALIDATE_REGEX.IsMatch(sn))
			{
				throw new ArgumentException(string.Format("Invalid serial number format: {0}", sn), "sn");
			}
		}
		#endregion Private Methods
		#endregion // Methods
	}
}
