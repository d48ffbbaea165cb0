/*
 * Parses, normalizes, formats and compares PCMCIA device ids of two families: 16-bit ids of the
 * form PCMCIA\vendor-model with an optional four-hex-digit CRC, and 32-bit ids of the form
 * PCI\VEN_&DEV_ with optional SUBSYS, REV and instance suffixes. PcmciaExtract splits an id into
 * vendor, model, subsys, revision and serial, and PcmciaFormatId rebuilds an upper-case id from
 * those parts. GetHardwareIdProperties, GetInstanceIdProperties and NormalizedHid chain the two,
 * so an id is first parsed and then re-emitted in canonical form. AreEqual parses both members'
 * ids and compares the extracted parts, and ValidatePcmcia checks vendor and model lengths per
 * family.
 */
using System;
using System.Text.RegularExpressions;

using Caltavex.Common.Policy;
using Caltavex.Common;

namespace Caltavex.Common.Device
{
  /// <summary>
  /// An instance only holds the device's HID as a hardware id; the static helpers work on id
  /// strings and policy members.
  /// </summary>
  public class PcmciaPortId : PortId
  {
    #region Regular expressions

    /// <summary>
    /// Matches one of the following formats
    /// PCMCIA\MS_____SanDisk_Corporation_1Gcf-0F0D-0210
    /// PCMCIA\M___________CF_EZIO_MTS512CEObetronic__GmbH_512MB-5252-0210
    /// PCMCIA\M___________CF_EZIO_MTS512CE-7F17-0113
    /// </summary>
    private static readonly Regex _PCMCIA16_REGEX = new Regex(@"^PCMCIA\\([^-]{0,64})\-([^-]{0,64})(\-([0-9a-fA-F]{4}))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Matches the following pattern: PCI\VEN_1420&DEV_5412.
    /// </summary>
    private static readonly Regex _PCMCIA32_COMPATIBLE_ID_REGEX = new Regex(@"PCI\\VEN_([^&]{4})&DEV_([^&]{4})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Matches the following pattern: PCI\VEN_1420&DEV_5412&SUBSYS_00000000.
    /// </summary>
    private static readonly Regex _PCMCIA32_HARDWARE_ID_REGEX_NO_REV = new Regex(@"PCI\\VEN_([^&]{4})&DEV_([^&]{4})&SUBSYS_([^&]{8})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Matches the following pattern: PCI\VEN_1420&DEV_5412&SUBSYS_00000000&REV_00.
    /// </summary>
    private static readonly Regex _PCMCIA32_HARDWARE_ID_REGEX_WITH_REV = new Regex(@"PCI\\VEN_([^&]{4})&DEV_([^&]{4})&SUBSYS_([^&]{8})&REV_([^&]{2})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Matches the following pattern: PCI\VEN_1420&DEV_5412&SUBSYS_00000000&REV_00\100000018D5C77D2F.
    /// </summary>
    private static readonly Regex _PCMCIA32_DEVICE_INSTANCE_ID_REGEX = new Regex(@"PCI\\VEN_([^&]{4})&DEV_([^&]{4})&SUBSYS_([^&]{8})&REV_([^&]{2})\\([^\\]+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Unanchored and case-insensitive, so GetPort classes any id containing pcmcia anywhere as
    /// 16-bit and every other id as 32-bit.
    /// </summary>
    private static readonly Regex _PCMCIA16_PREFIX = new Regex(@"PCMCIA", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Accepts 0 to 64 characters other than a newline, so an empty vendor or model passes.
    /// </summary>
    private static readonly Regex _PCMCIA16_VENDOR_MODEL_REGEX = new Regex(@"^.{0,64}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Exactly four hex digits; decides whether the last dash-separated segment of a 16-bit id is a
    /// CRC or the model.
    /// </summary>
    private static readonly Regex _PCMCIA16_CRC_REGEX = new Regex(@"^[0-9a-fA-F]{4}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Exactly four characters other than an ampersand; hex digits are not required.
    /// </summary>
    private static readonly Regex _PCMCIA32_VENDOR_MODEL_REGEX = new Regex(@"^[^&]{4}$", RegexOptions.Compiled);
    #endregion

    #region Formatting consts

    /// <summary>
    /// Group numbers in _PCMCIA16_REGEX; group 3 is the optional dash-plus-CRC wrapper, so the CRC
    /// digits themselves are group 4.
    /// </summary>
    private const int _MANUFACTURER_GROUP_INDEX = 1;
    private const int _PRODUCT_GROUP_INDEX = 2;
    private const int _CRC_GROUP_INDEX = 4;
    
    /// <summary>
    /// Group numbers for the PCI regexes; subsys and revision sit at 3 and 4 in both the hardware
    /// and the instance patterns, and the serial at 5 exists only in the instance pattern.
    /// </summary>
    private const int _VEN_GROUP_INDEX = 1;
    private const int _DEV_GROUP_INDEX = 2;
    private const int _IID_SUBSYS_GROUP_INDEX = 3;
    private const int _IID_REV_GROUP_INDEX = 4;
    private const int _SN_GROUP_INDEX = 5;
    private const int _HID_SUBSYS_GROUP_INDEX = 3;
    private const int _HID_REV_GROUP_INDEX = 4;

    /// <summary>
    /// These mirror the PCI regexes, so a formatted id matches the pattern it was built for; the
    /// 16-bit format has no slot for a CRC.
    /// </summary>
    private const string _PCMCIA16_ID_FORMAT = @"PCMCIA\{0}-{1}";
    private const string _PCMCIA32_COMPATIBLE_ID_FORMAT = @"PCI\VEN_{0}&DEV_{1}";
    private const string _PCMCIA32_HARDWARE_ID_FORMAT_NO_REV = @"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}";
    private const string _PCMCIA32_HARDWARE_ID_FORMAT_WITH_REV = @"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}&REV_{3}";
    private const string _PCMCIA32_DEVICE_INSTANCE_ID_FORMAT = @"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}&REV_{3}\{4}";
    #endregion

    #region Constructors / PortId overridings

    internal PcmciaPortId(Device device)
    {
      _id = device.HID;
      _idType = IdTypes.HarwareId;
    }
    #endregion

    #region Protected static helper methods

    /// <summary>
    /// Returns the port by the id format
    /// </summary>
    internal static PortId.RestrictedPort GetPort(string id)
    {
      // An id not recognized as 16-bit is assumed to be 32-bit without any further check.
      if (_PCMCIA16_PREFIX.Match(id).Success)
        return PortId.RestrictedPort.Pcmcia16;
      else
        return PortId.RestrictedPort.Pcmcia32;
    }

    /// <summary>
    /// Formats a string for a device connected by the PCMCIA port, by a member of a port group
    /// </summary>	
    internal static string PcmciaFormatId(PortId.RestrictedPort port, Policy.CustomGroup.Member member)
    {
      // Absent attributes are passed on as returned; PcmciaFormatId treats null and empty alike.
      string vid = member.GetAttribute("vendor");
      string pid = member.GetAttribute("model");
      string subsys = member.GetAttribute("subsys");
      string rev = member.GetAttribute("revision");
      string sn = member.GetAttribute("serialNumber");
      return PcmciaFormatId(port, vid, pid, subsys, rev, sn);
    }

    /// <summary>
    /// Formats a string for a device connected by the PCMCIA port, by separate parameters
    /// </summary>	
    internal static string PcmciaFormatId(PortId.RestrictedPort port, string vid, string pid, string subsys, string revision, string sn)
    {
      // Picks the most specific format whose parts are present. For 32-bit, vid 1420, pid 5412,
      // subsys 00000000 and no revision or serial give PCI\VEN_1420&DEV_5412&SUBSYS_00000000;
      // adding revision 00 appends &REV_00, and adding a serial then appends a backslash and the
      // serial. For 16-bit only vendor and model are used, so a CRC is dropped. Every returned
      // string is upper-cased.
      if (port == PortId.RestrictedPort.Pcmcia16)
        return String.Format(_PCMCIA16_ID_FORMAT, vid, pid).ToUpper();
      else if (port == PortId.RestrictedPort.Pcmcia32)
      {
        // When serial, subsys and revision are all null or empty, the compatible-id form is used.
        if (((sn == null) || (sn == String.Empty)) && ((subsys == null) || (subsys == String.Empty)) && ((revision == null) || (revision == String.Empty)))
          return String.Format(_PCMCIA32_COMPATIBLE_ID_FORMAT, vid, pid).ToUpper();
                
        if (((sn == null) || (sn == String.Empty)) && ((revision == null) || (revision == String.Empty)))
          return String.Format(_PCMCIA32_HARDWARE_ID_FORMAT_NO_REV, vid, pid, subsys).ToUpper();
        
        if ((sn == null) || (sn == String.Empty))
          return String.Format(_PCMCIA32_HARDWARE_ID_FORMAT_WITH_REV, vid, pid, subsys, revision).ToUpper();

        return String.Format(_PCMCIA32_DEVICE_INSTANCE_ID_FORMAT, vid, pid, subsys, revision, sn).ToUpper();
      }
      else
        throw new ArgumentException("The port must be Pcmcia16 or Pcmcia32", "port");
    }

    /// <summary>
    /// When both members carry a non-empty deviceInstanceId, the comparison includes the serial.
    /// Otherwise each member's deviceId, or its deviceCompatibleId when deviceId is empty, is
    /// compared on port, vendor and model only. Both paths call PcmciaExtract and so throw
    /// ArgumentException if an id matches no known format.
    /// </summary>
    internal static bool AreEqual(Policy.CustomGroup.Member lhs, Policy.CustomGroup.Member rhs)
    {
      string lhsInstId = lhs.GetAttribute("deviceInstanceId");
      string rhsInstId = rhs.GetAttribute("deviceInstanceId");

      //if id exists and it's for an instance - this is an enforcement of approved device
      //in this case we have strict equality
      if (lhsInstId != null && !lhsInstId.Equals(String.Empty) && rhsInstId != null && !rhsInstId.Equals(String.Empty))
        return _AreIdsEqual(lhsInstId, rhsInstId, true);

      string lhsId = _GetId(lhs);
      string rhsId = _GetId(rhs);
      return _AreIdsEqual(lhsId, rhsId, false);
    }

    /// <summary>
    /// Returns the port and extracts info such as port, vendor id, product id, crc, serial number
    /// </summary>
    internal static PortId.RestrictedPort PcmciaExtract(
      string portId, 
      out string vendorId, 
      out string productId, 
      out string revision, 
      out string serialNumber,
      out string subsys)
    {
      Match match;
      int lastDashIndex;
      int dashAmount;

      //initialization
      subsys = null;
      // Out parameters must be set on every path, and parts a format lacks stay null. A strict
      // 16-bit match without a CRC instead yields an empty serial, because an unmatched group's
      // Value is the empty string.
      vendorId = productId = revision = serialNumber = null;
      
      // The strict 16-bit form is tried first. PCMCIA\MS_____SanDisk_Corporation_1Gcf-0F0D-0210
      // gives vendor MS_____SanDisk_Corporation_1Gcf, model 0F0D and serial 0210.
      match = _PCMCIA16_REGEX.Match(portId);
      if (match.Success)
      {
        vendorId = match.Groups[_MANUFACTURER_GROUP_INDEX].Value;
        productId = match.Groups[_PRODUCT_GROUP_INDEX].Value;
        serialNumber = match.Groups[_CRC_GROUP_INDEX].Value;
        return PortId.RestrictedPort.Pcmcia16;
      }

      //this if is not stripped off into separate method to avoid unnecessary work done, for efficency reasons
      //in other words: we do regex job only if it's worth it - based on port identification
      if (PcmciaPortId.GetPort(portId) == PortId.RestrictedPort.Pcmcia16)
      {
        // Reached for 16-bit-looking ids that the strict regex rejects, such as ids whose vendor
        // holds dashes or whose parts exceed 64 characters. With fewer than two dashes this block
        // is skipped, and the id falls through to the PCI patterns below, which throw if none
        // matches.
        dashAmount = _CountDashes(portId);
        
        //this is how we identify if the device has SerialNumber or CRC
        //if the id contains two or more dashes, we know that the id either contains SerialNumber or CRC
        //if the id contains only one dash, then the id is of the form: PCMCIA\{0}-{1}
        if (dashAmount >= 2)//SerialNumber or CRC
        {
          lastDashIndex = portId.LastIndexOf("-");
          // A trailing dash with nothing after it returns Pcmcia16 with every part still null.
          if (lastDashIndex != -1 && lastDashIndex + 1 < portId.Length)
          {
            serialNumber = portId.Substring(lastDashIndex + 1, (portId.Length - (lastDashIndex + 1)));

            // Segments are peeled off from the right. For PCMCIA\A-B-C-1234 the last segment 1234
            // is a CRC, so the serial is 1234, the model is C, and the vendor is everything after
            // the backslash, A-B.
            if (_PCMCIA16_CRC_REGEX.IsMatch(serialNumber))//does it match CRC format?
            {
              portId = portId.Substring(0, lastDashIndex);//Getting rid of CRC
              
              lastDashIndex = portId.LastIndexOf("-");
              if (lastDashIndex != -1 && lastDashIndex + 1 < portId.Length)
              {
                productId = portId.Substring(lastDashIndex + 1, (portId.Length - (lastDashIndex + 1)));

                portId = portId.Substring(0, lastDashIndex);//Getting rid of Model

                // If no backslash precedes the vendor, nothing is returned here and the id falls
                // through to the PCI patterns.
                lastDashIndex = portId.LastIndexOf(@"\");
                if (lastDashIndex != -1 && lastDashIndex + 1 < portId.Length)
                {
                  vendorId = portId.Substring(lastDashIndex + 1, (portId.Length - (lastDashIndex + 1)));
                  return PortId.RestrictedPort.Pcmcia16;
                }
              }
            }
            else//not a CRC format - the last part is the model
            {
              // For PCMCIA\A-B-C the last segment C is not a CRC, so it becomes the model, the
              // serial is cleared and the vendor is A-B.
              productId = serialNumber;
              serialNumber = null;

              portId = portId.Substring(0, lastDashIndex);//Getting rid of Model
              
              lastDashIndex = portId.LastIndexOf(@"\");
              if (lastDashIndex != -1 && lastDashIndex + 1 < portId.Length)
              {
                vendorId = portId.Substring(lastDashIndex + 1, (portId.Length - (lastDashIndex + 1)));
                return PortId.RestrictedPort.Pcmcia16;
              }
            }
          }
          else//lastDashIndex == -1
            return PortId.RestrictedPort.Pcmcia16;
        }
      }
      
      // The PCI patterns are tried from the longest form to the shortest, each anchored at the end
      // but not at the start. PCI\VEN_1420&DEV_5412&SUBSYS_00000000&REV_00\100000018D5C77D2F
      // yields vendor 1420, device 5412, subsys 00000000, revision 00 and serial
      // 100000018D5C77D2F.
      match = _PCMCIA32_DEVICE_INSTANCE_ID_REGEX.Match(portId);
      if (match.Success)
      {
        vendorId = match.Groups[_VEN_GROUP_INDEX].Value;
        productId = match.Groups[_DEV_GROUP_INDEX].Value;
        subsys = match.Groups[_IID_SUBSYS_GROUP_INDEX].Value;
        revision = match.Groups[_IID_REV_GROUP_INDEX].Value;
        serialNumber = match.Groups[_SN_GROUP_INDEX].Value;

        return PortId.RestrictedPort.Pcmcia32;
      }

      match = _PCMCIA32_HARDWARE_ID_REGEX_WITH_REV.Match(portId);
      if (match.Success)
      {
        vendorId = match.Groups[_VEN_GROUP_INDEX].Value;
        productId = match.Groups[_DEV_GROUP_INDEX].Value;
        subsys = match.Groups[_HID_SUBSYS_GROUP_INDEX].Value;
        revision = match.Groups[_HID_REV_GROUP_INDEX].Value;
        return PortId.RestrictedPort.Pcmcia32;
      }

      match = _PCMCIA32_HARDWARE_ID_REGEX_NO_REV.Match(portId);
      if (match.Success)
      {
        vendorId = match.Groups[_VEN_GROUP_INDEX].Value;
        productId = match.Groups[_DEV_GROUP_INDEX].Value;
        subsys = match.Groups[_HID_SUBSYS_GROUP_INDEX].Value;
        return PortId.RestrictedPort.Pcmcia32;
      }

      match = _PCMCIA32_COMPATIBLE_ID_REGEX.Match(portId);
      if (match.Success)
      {
        vendorId = match.Groups[_VEN_GROUP_INDEX].Value;
        productId = match.Groups[_DEV_GROUP_INDEX].Value;
        return PortId.RestrictedPort.Pcmcia32;
      }

      // AreEqual, NormalizedHid and both properties methods call this without catching, so the
      // exception reaches their callers.
      throw new ArgumentException("Invalid id format", "portId");
    }

    /// <summary>
    /// Parses the id, rebuilds it canonically and chooses how matching uses it. A 32-bit id with a
    /// subsys, with or without revision, is matched for equality against a hardware id, and one
    /// with only vendor and device against a compatible id. Every other case, including 16-bit ids
    /// and 32-bit instance ids, uses a prefix match on the hardware id; for 16-bit this lets
    /// PCMCIA\V-M match a device id that ends in a CRC.
    /// </summary>
    internal static void GetHardwareIdProperties(string deviceId, out string id, out ComparisonOperator compOp, out IdTypes compareWith)
    {
      RestrictedPort port;
      string vendor;
      string model;
      string revision;
      string sn;
      string subsys;

      port = PcmciaExtract(deviceId, out vendor, out model, out revision, out sn, out subsys);
      bool isPcmcia32 = (port == RestrictedPort.Pcmcia32);
      RestrictedPort restrictedPort = (isPcmcia32) ? RestrictedPort.Pcmcia32 : RestrictedPort.Pcmcia16;
      id = PcmciaFormatId(restrictedPort, vendor, model, subsys, revision, sn);

      if (isPcmcia32)
      {
        if (_PCMCIA32_HARDWARE_ID_REGEX_NO_REV.IsMatch(id) || _PCMCIA32_HARDWARE_ID_REGEX_WITH_REV.IsMatch(id))
        {
          compOp = ComparisonOperator.Equality;
          compareWith = IdTypes.HarwareId;
          return;
        }
        if (_PCMCIA32_COMPATIBLE_ID_REGEX.IsMatch(id))
        {
          compOp = ComparisonOperator.Equality;
          compareWith = IdTypes.CompatibleId;
          return;
        }
      }

      compOp = ComparisonOperator.StartsWith;
      compareWith = IdTypes.HarwareId;
    }

    /// <summary>
    /// Formats in the form of the port the id was parsed as.
    /// </summary>
    internal static void GetInstanceIdProperties(string deviceId, out string id, out ComparisonOperator compOp, out IdTypes compareWith)
    {
      RestrictedPort port;
      string vendor;
      string model;
      string revision;
      string sn;
      string subsys;

      // Keeps the parsed port, and every id, whatever its family, gets equality against the device
      // instance id.
      port = PcmciaExtract(deviceId, out vendor, out model, out revision, out sn, out subsys);
      id = PcmciaFormatId(port, vendor, model, subsys, revision, sn);

      compOp = ComparisonOperator.Equality;
      compareWith = IdTypes.DeviceInstanceId;
    }

    /// <summary>
    /// Returns the canonical upper-case form; pcmcia\a-b-0210 matches the case-insensitive strict
    /// regex and becomes PCMCIA\A-B, dropping the CRC.
    /// </summary>
    internal static string NormalizedHid(string hid)
    {
      string vendorId, productId, revision, serialNumber, subsys;
      if (PcmciaPortId.PcmciaExtract(hid, out vendorId, out productId, out revision, out serialNumber, out subsys) == PortId.RestrictedPort.Pcmcia16)
        return PcmciaPortId.PcmciaFormatId(RestrictedPort.Pcmcia16, vendorId, productId, subsys, revision, serialNumber);
      else
        return PcmciaPortId.PcmciaFormatId(RestrictedPort.Pcmcia32, vendorId, productId, subsys, revision, serialNumber);
    }

    /// <summary>
    /// Validates port and given params
    /// </summary>
    internal static System.Collections.IDictionary ValidatePcmcia(PortId.RestrictedPort port, string vid, string pid)
    {
      // An empty dictionary means both values passed; each failure adds an entry keyed by the
      // field, with the reason as its value. Any port other than Pcmcia16 is checked by the 32-bit
      // rule.
      System.Collections.IDictionary validationErrors = new System.Collections.Hashtable();

      if (port == PortId.RestrictedPort.Pcmcia16)
      {
        if (!_PCMCIA16_VENDOR_MODEL_REGEX.Match(vid).Success)
          validationErrors[PortId.ValidationError.VidError] = PortId.ValidationErrorsReason.Expected64Characters;

        if (!_PCMCIA16_VENDOR_MODEL_REGEX.Match(pid).Success)
          validationErrors[PortId.ValidationError.PidError] = PortId.ValidationErrorsReason.Expected64Characters;
      }
      else
      {
        if (!_PCMCIA32_VENDOR_MODEL_REGEX.Match(vid).Success)
          validationErrors[PortId.ValidationError.VidError] = PortId.ValidationErrorsReason.Expected4Characters;

        if (!_PCMCIA32_VENDOR_MODEL_REGEX.Match(pid).Success)
          validationErrors[PortId.ValidationError.PidError] = PortId.ValidationErrorsReason.Expected4Characters;
      }

      return validationErrors;
    }
    #endregion

    #region Private static helper methods

    /// <summary>
    /// PCMCIA helper method, counts the amount of dashes in a string.
    /// </summary>
    private static int _CountDashes(string str)
    {
      // Split yields one more piece than there are separators, so a-b--c gives four pieces and
      // therefore three dashes.
      if ((str == null) || (str == String.Empty))
        return 0;
      
      string[] split = str.Split(new char[] { '-' });
      if (split.Length > 0)
        return split.Length - 1;
      else//means the amount of dashes is 0
        return 0;
    }

    /// <summary>
    /// Returns device id from a policy, checking both deviceId and deviceCompatibleId
    /// </summary>
    private static string _GetId(Policy.CustomGroup.Member member)
    {
      // Falls back to deviceCompatibleId only when deviceId is null or empty; the result is still
      // null if both are absent.
      string idStr = member.GetAttribute("deviceId");
      if (idStr == null || idStr == String.Empty)
        idStr = member.GetAttribute("deviceCompatibleId");
      return idStr;
    }

    /// <summary>
    /// The ports must agree first. Subsys and revision are never compared, so hardware ids that
    /// differ only in revision count as equal. Vendor, model and serial are compared with
    /// case-sensitive string equality.
    /// </summary>
    private static bool _AreIdsEqual(string lhsId, string rhsId, bool isInstanceIds)
    {
      string vendorId, productId, revision, serialNumber, subsys;

      RestrictedPort port = PcmciaExtract(lhsId, out vendorId, out productId, out revision, out serialNumber, out subsys);
      
      string vidRight, pidRight, revisionRight, serialNumberRight, subsysRight;
      RestrictedPort portRight = PcmciaExtract(rhsId, out vidRight, out pidRight, out revisionRight, out serialNumberRight, out subsysRight);

      if (port != portRight)
        return false;

      if (!isInstanceIds)//aka hid/cid
        return ((vendorId == vidRight) && (productId == pidRight));
      else//aka iid
        return ((vendorId == vidRight) && (productId == pidRight) && (serialNumber == serialNumberRight));
    }

    #endregion
  }
}
