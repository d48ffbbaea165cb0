using System;
using System.Text;
using System.Text.RegularExpressions;

using Caltavex.Common.Policy;
using Caltavex.Common.Device;

namespace Caltavex.Common.Device
{
  /// <summary>
  /// WifiPortId
  /// </summary>
  public class WifiPortId : PortId
  {
    #region Regular expressions
    #region Regular expressions for normalizing an itemID string
    /// <summary>
    /// Removes spaces and hyphens so that the three MAC spellings normalise to the same text.
    /// </summary>
    private static readonly Regex _SpaceOrHyphenRegex = new Regex(@" |-", RegexOptions.Compiled);
    #endregion

    #region Regular expressions for verifying that the string is a valid MAC address
    /// <summary>
    /// The MAC regexes are not anchored, so any string that contains a valid MAC somewhere also
    /// passes.
    /// </summary>
    private static readonly Regex _MacAddressRegex1 = new Regex(@"[0-9A-Fa-f][0-9A-Fa-f] [0-9A-Fa-f][0-9A-Fa-f] [0-9A-Fa-f][0-9A-Fa-f] [0-9A-Fa-f][0-9A-Fa-f] [0-9A-Fa-f][0-9A-Fa-f] [0-9A-Fa-f][0-9A-Fa-f]", RegexOptions.Compiled);
    private static readonly Regex _MacAddressRegex2 = new Regex(@"[0-9A-Fa-f][0-9A-Fa-f]-[0-9A-Fa-f][0-9A-Fa-f]-[0-9A-Fa-f][0-9A-Fa-f]-[0-9A-Fa-f][0-9A-Fa-f]-[0-9A-Fa-f][0-9A-Fa-f]-[0-9A-Fa-f][0-9A-Fa-f]", RegexOptions.Compiled);
    private static readonly Regex _MacAddressRegex3 = new Regex(@"[0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f][0-9A-Fa-f]", RegexOptions.Compiled);
    #endregion
    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    internal WifiPortId(Wifi wifi)
    {
      // The enum names are passed as text so that policy members and live networks go through the
      // same formatting.
      _id = _FormatNetworkIdentifier(
        wifi.Link.ToString(),
        wifi.Ssid,
        wifi.Mac,
        wifi.Encryption.ToString(),
        wifi.Authentication.ToString());
      _idType = IdTypes.WifiId;
    }

    #endregion

    #region Static methods
    /// <summary>
    /// Validate a MAC address.
    /// MAC address is 6 bytes and can be represented by 12 characters when each byte is represented as a 2 numeric\alphabetic chars
    ///  or by 17 when we also separate the bytes.
    /// The 17 chars can be separated by spaces or dashes (-).
    /// </summary>
    /// <param name="str">String to be validated</param>
    /// <returns>true only if is a valid MacAddress</returns>
    public static bool IsMacAddress(string str)
    {
      // A null string throws, since Regex.IsMatch does not accept null.
      return (_MacAddressRegex1.IsMatch(str) || _MacAddressRegex2.IsMatch(str) || _MacAddressRegex3.IsMatch(str));
    }
    #endregion

    #region Protected static helper methods

    /// <summary>
    /// Creates an item id string for wifi with the values given from a policy member.
    /// </summary>
    internal static string WifiFormatId(Policy.CustomGroup.Member member)
    {
      return _FormatNetworkIdentifier(member);
    }

    /// <summary>
    /// Creates an item id string for wifi with the values given.
    /// </summary>
    internal static string WifiFormatId(string linkType, string ssid, string mac, string encrypt, string authentication)
    {
      return _FormatNetworkIdentifier(linkType, ssid, mac, encrypt, authentication);
    }

    /// <summary>
    /// Compares two members if they are for wifi and returns if those two represent the same one, false otherwise.
    /// </summary>
    internal static bool AreEqual(Policy.CustomGroup.Member lhs, Policy.CustomGroup.Member rhs)
    {
      string ssidLeft = lhs.GetAttribute("ssid");
      string macLeft = lhs.GetAttribute("mac");
      string authLeft = lhs.GetAttribute("auth");
      string encryptLeft = lhs.GetAttribute("encrypt");
      string linkTypeLeft = lhs.GetAttribute("type");

      string ssidRight = rhs.GetAttribute("ssid");
      string macRight = rhs.GetAttribute("mac");
      string authRight = rhs.GetAttribute("auth");
      string encryptRight = rhs.GetAttribute("encrypt");
      string linkTypeRight = rhs.GetAttribute("type");

      // The SSID is compared case-sensitively and the other fields case-insensitively. Two missing
      // attributes compare equal.
      return (String.Compare(ssidLeft, ssidRight, false) == 0 &&
              String.Compare(macLeft, macRight, true) == 0 &&
              String.Compare(authLeft, authRight, true) == 0 &&
              String.Compare(encryptLeft, encryptRight, true) == 0 &&
              String.Compare(linkTypeLeft, linkTypeRight, true) == 0);
    }

    /// <summary>
    /// Extracts wifi info from a member
    /// </summary>
    internal static void Extract(Policy.CustomGroup.Member member, out string linkType, out string ssid, out string mac, out string encrypt, out string authentication)
    {
      linkType = member.GetAttribute("type");
      ssid = member.GetAttribute("ssid");
      mac = member.GetAttribute("mac");
      encrypt = member.GetAttribute("encrypt");
      authentication = member.GetAttribute("auth");
    }
    #endregion

    #region Private static helper methods

    /// <summary>
    /// Formats a valid, unique network identifer from given member
    /// </summary>
    private static string _FormatNetworkIdentifier(Policy.CustomGroup.Member member)
    {
      string linkType, ssid, mac, encrypt, authentication;
      Extract(member, out linkType, out ssid, out mac, out encrypt, out authentication);

      return _FormatNetworkIdentifier(linkType, ssid, mac, encrypt, authentication);
    }

    /// <summary>
    /// Formats a valid, unique network identifer from given parameters
    /// </summary>
    private static string _FormatNetworkIdentifier(string linkType, string ssid, string mac, string encrypt, string authentication)
    {
      // Output is "type|ssid|MAC|encrypt|auth" with the member separator in place of '|'. Empty
      // fields keep their separators, so each field always has a fixed position.
      StringBuilder builder = new StringBuilder(50);

      //Get the internal numeric representation of the WiFiType according to the Enum
      ClientConstants.WiFiLinkTypes lt = (ClientConstants.WiFiLinkTypes) Enum.Parse(typeof(ClientConstants.WiFiLinkTypes), linkType);
      // Every link type other than Adhoc is stored as Infrastructure.
      int type = (lt == ClientConstants.WiFiLinkTypes.Adhoc) ? (int)ClientConstants.WiFiLinkTypes.Adhoc : (int)ClientConstants.WiFiLinkTypes.Infrastructure ;
      
      builder.Append(type).ToString();
      builder.Append(Policy.CustomGroup.Member.MULTIVALUE_SEPARATOR);
      builder.Append(ssid);
      builder.Append(Policy.CustomGroup.Member.MULTIVALUE_SEPARATOR);
      // "00-11-22-33-44-55" and "00 11 22 33 44 55" both become "001122334455". A null MAC throws.
      builder.Append(_SpaceOrHyphenRegex.Replace(mac, String.Empty).ToUpper());//normalizing MAC into a single combination (Completely removing "-" or " "), 
      builder.Append(Policy.CustomGroup.Member.MULTIVALUE_SEPARATOR);
      // Encryption and authentication names are parsed case-insensitively and stored as their
      // numeric enum value. An unknown name throws.
      if ((encrypt != null) && (encrypt != String.Empty))
        builder.Append(((int)Enum.Parse(typeof(WifiEncryptTypes), encrypt, true)).ToString());
      builder.Append(Policy.CustomGroup.Member.MULTIVALUE_SEPARATOR);
      if ((authentication != null) && (authentication != String.Empty))
        builder.Append(((int)Enum.Parse(typeof(WifiAuthTypes), authentication, true)).ToString());
      
      return builder.ToString();
    }
    #endregion
  }
}
