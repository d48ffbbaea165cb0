/*
 * Wraps an antivirus indication payload (a drive letter and a user response flag) as a
 * SimonMessage. It can be built from received XML, where the payload is a child of the message
 * root, or built locally from a char and a bool. The properties parse attributes from the stored
 * element on every read. ToXml_ appends that element so the base ToXml places it inside the root
 * element.
 */
using static ClientConstants;
using Caltavex.Utils.Xml;

using System;
using System.Xml;
using System.Text;

using SimonMessageXml = ClientConstants.SimonMessageXml;
using AVMessageXml = ClientConstants.AntivirusMessageXml;

namespace Caltavex
{
    /// <summary>
    /// Message Format
    /// 
    /// <SimonMessage messageType="AntiVirusIndication" driveLetter="D"/>
    /// </summary>
    public class AntiVirusMessage : SimonMessage
    {
        /// <summary>
        /// Holds the payload element itself, not the root; every property reads from it and ToXml_
        /// serializes it.
        /// </summary>
        private XmlElement messageXml_;

        /// <summary>
        /// Parses the text and passes its document element, the message root, to the element
        /// constructor.
        /// </summary>
        public AntiVirusMessage(string messageXmlString)
            : this(XmlUtils.LoadXml(messageXmlString, false).DocumentElement)
        {
        }
        
        public AntiVirusMessage(XmlElement messageXml)
        {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }

            // A bare tag name selects a direct child, so callers must pass the root element, not
            // the payload element; otherwise ArgumentException is thrown.
            messageXml_ = (XmlElement)messageXml.SelectSingleNode(AVMessageXml.Tag);
            if (messageXml_ == null)
            {
                throw new ArgumentException(
                    string.Format("Tag {0} is not found", AVMessageXml.Tag));
            }
        }

        /// <summary>
        /// The element is created by a new document but never appended to it; it serves only as an
        /// attribute holder for the properties and for OuterXml.
        /// </summary>
        public AntiVirusMessage(char driveLetter, bool userResponse)
        {
            XmlDocument xdoc = new XmlDocument();
            messageXml_ = xdoc.CreateElement(AVMessageXml.Tag);
            messageXml_.SetAttribute(AVMessageXml.DriveLetter, driveLetter.ToString());
            // The flag is stored as "1" or "0"; UserResponse reads any value other than "0" as
            // true, so "yes" or "" would read back as true.
            messageXml_.SetAttribute(AVMessageXml.UserResponse, (userResponse) ? "1" : "0");
        }

        public char DriveLetter
        {
            get
            {
                string driveLetter = XmlUtils.GetAttributeValue(messageXml_, AVMessageXml.DriveLetter, true);
                // Convert.ToChar needs exactly one character: "D" gives 'D', while "DE" or ""
                // throws FormatException.
                return Convert.ToChar(driveLetter);
            }
        }

        public bool UserResponse
        {
            get
            {
                string userResponse = XmlUtils.GetAttributeValue(messageXml_, AVMessageXml.UserResponse, true);
                return userResponse != "0";
            }
        }

        public override string MessageType
        {
            get { return SimonMessageTypes.AntiVirus; }
        }

        public override SimonErrorCodes ErrorCode
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Appends only the payload; the root tag and message type come from the base ToXml.
        /// </summary>
        protected override void ToXml_(StringBuilder xmlString)
        {
            if (messageXml_ != null)
            {
                xmlString.Append(messageXml_.OuterXml);
            }
        }
    }
}
