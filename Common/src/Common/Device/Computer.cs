/*
 * Builds a Computer snapshot from a "Computer" element of an inventory XML report, read with a
 * forward-only XmlTextReader, and collects the Device and Wifi entries found before the matching
 * end tag. FromXml checks the start element and copies its name, user and status attributes. It
 * then walks the following nodes one at a time, handing each to _ProcessXmlElement, which
 * dispatches to Device.FromXml or Wifi.FromXml. An optional dictionary, shared by the caller
 * across calls, filters out entries already seen, so each equal device or network is kept only by
 * the first computer that reports it. ToString renders the result as indented text.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Caltavex.Common.Device
{
	/// <summary>
	/// Represents a computer.
	/// contains device/wifi collection
	/// </summary>
    public class Computer
    {
        #region Public Interface
        /// <summary>
        /// Private, so instances come only from FromXml.
        /// </summary>
        private Computer() { }
        /// <summary>
        /// FromXml does not fill this value, so it stays 0 unless a caller sets it.
        /// </summary>
        public long Bytes
        {
            get { return _bytes; }
            set { _bytes = value; }
        }
        public IEnumerable Devices { get { return _devices; } }
        public IEnumerable WifiNetworks { get { return _wifi; } }
        public string Name { get { return _name; } }
        public string User { get { return _userName; } }
        public string Status { get { return _status; } }

        public override string ToString()
        {
            // The capacity is only an initial estimate: 2 devices and 1 network give 2*50 + 40 +
            // 100 = 240 characters, and the builder grows past that if needed.
            StringBuilder builder = new StringBuilder(_devices.Count * 50 + _wifi.Count * 40 + 100);
            builder.AppendFormat("Computer: {0}, user: {1}, status: {2}\n", _name, _userName, _status);
            builder.Append("Devices:\n");
            foreach (Device dev in _devices)
                builder.AppendFormat("\t{0}\n", dev);

            builder.Append("Wifi Networks:\n");
            foreach (Wifi wifi in _wifi)
                builder.AppendFormat("\t{0}\n", wifi);
            return builder.ToString();
        }
        #endregion

        #region Internal methods

        //Computer XML constants
        private abstract class XmlNames
        {
            //The name and attributes of the Computer elements in an Inventory report
            public const string Comptuer = "Computer";
            public const string NAME = "Name";
            public const string USER = "Username";
            public const string STATUS = "Status";
        }
        /// <summary>
        /// The reader must be on a Computer start element. On return it sits on the node after the
        /// element's end tag, or after an empty element. Reader XML errors become an
        /// ArgumentException carrying the reader's line and column. Running out of input before the
        /// end tag raises XmlException. oldFormat is passed through unchanged to device parsing.
        /// </summary>
        internal static Computer FromXml(XmlTextReader xr, IDictionary uniqueInstances, bool oldFormat)
        {
            if (XmlNodeType.Element != xr.NodeType || XmlNames.Comptuer != xr.Name)
                throw new ArgumentException(string.Format(EXCEPTION_STRING, xr.LineNumber, xr.LinePosition));

            bool ended = false;
            Computer computer = new Computer();

            try
            {
                computer._name = _GetStringAttribute(xr, Computer.XmlNames.NAME);
                computer._userName = _GetStringAttribute(xr, Computer.XmlNames.USER);
                computer._status =  _GetStringAttribute(xr, Computer.XmlNames.STATUS);
                // IsEmptyElement has to be captured before Read moves the reader off the start
                // tag.
                bool empty = xr.IsEmptyElement;
                // This Read runs even for an empty element, so in both cases the reader leaves the
                // Computer start tag here.
                bool success = xr.Read();

                // Each pass advances one node, so nodes nested inside an unrecognised child are
                // examined as well; the loop stops at the Computer end tag or at the end of input.
                while (!empty && success && !_IsEndTag(xr))
                {   // not ending with a close TAG
                    // When one child throws, the reader is advanced one node and parsing continues
                    // with the remaining nodes.
                    try
                    {
                        _ProcessXmlElement(xr, computer, uniqueInstances, oldFormat);
                        success = xr.Read();
                    }
                    catch (Exception) { success = xr.Read(); }
                }

                // ended is false only when Read ran out of input before the end tag was seen,
                // which leads to the XmlException below.
                ended = empty || _IsEndTag(xr);
                // For a non-empty element this steps past the Computer end tag; an empty element
                // was already passed by the earlier Read.
                if (!empty) xr.Read();
            }
            catch (XmlException xe)
            {
                throw new ArgumentException(string.Format(EXCEPTION_STRING, xr.LineNumber, xr.LinePosition), xe);
            }

            if (!ended) throw new XmlException();
            return computer;
        }

        /// <summary>
        /// oldFormat does not affect this check; only the node type and name are compared.
        /// </summary>
        internal static bool IsComputerNode(XmlTextReader xr, bool oldFormat)
        {
            return XmlNodeType.Element == xr.NodeType && XmlNames.Comptuer == xr.Name;
        }

        private static void _ProcessXmlElement(XmlTextReader xr, Computer comp, IDictionary uniqueInstances, 
            bool oldFormat)
        {
            // Nodes that are neither a device nor a wifi node are ignored.
            if (Device.IsDeviceNode(xr, oldFormat))
            {
                Device device = Device.FromXml(xr, oldFormat);
                if (_CheckAndInsert(device, uniqueInstances))
                    comp._devices.Add(device);
            }
            else if (Wifi.IsWifiNode(xr))
            {
                Wifi wifi = Wifi.FromXml(xr);
                if (_CheckAndInsert(wifi, uniqueInstances))
                    comp._wifi.Add(wifi);
            }
        }

        /// <summary>
        /// A missing attribute reads as an empty string, so Name, User and Status are never null
        /// after parsing.
        /// </summary>
        private static string _GetStringAttribute(XmlTextReader xr, string attr)
        {
            string val = xr.GetAttribute(attr);
            if (null == val)
                val = string.Empty;
            return val;
        }

        private static bool _IsEndTag(XmlTextReader xr)
        {
            return XmlNodeType.EndElement == xr.NodeType && XmlNames.Comptuer == xr.Name;
        }

        /// <summary>
        /// Returns true when the object should be added: always when no dictionary is given,
        /// otherwise only when it is not yet a key, in which case it is recorded. With default key
        /// equality, Wifi entries compare by MAC address, so two networks sharing a MAC yield a
        /// single entry.
        /// </summary>
        private static bool _CheckAndInsert(object obj, IDictionary uniqueInstances)
        {
            if (null == uniqueInstances)
                return true;

            if (uniqueInstances.Contains(obj))
                return false;

            uniqueInstances.Add(obj, null);
            return true;
        }

        private const string EXCEPTION_STRING = "Report does not contain a computer in line {0}, column {1}";

        #endregion

        #region Data Members
        private string _name;
        private string _userName;
        private string _status;
        private long _bytes;
        /// <summary>
        /// Filled in document order with the Device objects that passed the uniqueness check.
        /// </summary>
        private System.Collections.IList _devices = new System.Collections.ArrayList();
        private System.Collections.IList _wifi = new System.Collections.ArrayList();
        #endregion
    }
}
