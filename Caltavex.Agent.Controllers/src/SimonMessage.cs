/*
 * Defines the shared shape of SimonMessage payloads and converts between XML and typed messages.
 * FromXml reads the root's message type attribute and passes the whole root to the matching
 * subclass constructor, which then finds its payload as a child of the root. ToXml writes that
 * root with the subclass's MessageType and lets the subclass append its payload, so ToXml output
 * can be read back by FromXml.
 */
using System;
using Caltavex.Utils.Xml;
using static ClientConstants;

using SimonMessageXml = ClientConstants.SimonMessageXml;
using EncryptionMessageXml = ClientConstants.SimonEncryptionMessageXml;
using System.Xml;
using System.Text;
using NotificationMessageXml = ClientConstants.NotificationMessageXml;
using DeviceEncryptOptionsMessageXml = ClientConstants.DeviceEncryptOptionsMessageXml;
using ScadMessageXml = ClientConstants.ScadMessageXml;
using AVMessageXml = ClientConstants.AntivirusMessageXml;
using UserNameChangedMessageXml = ClientConstants.UserNameChangedXml;


namespace Caltavex
{
    public abstract class SimonMessage
    {
        #region Fields

        public abstract string MessageType { get; }

        public abstract SimonErrorCodes ErrorCode { get; }
        
        #endregion

        /// <summary>
        /// A null string gives null, unlike the element overload, which throws on null.
        /// </summary>
        public static SimonMessage FromXml(string messageXmlString)
        {
            if (messageXmlString == null)
            {
                return null;
            }

            return FromXml(XmlUtils.LoadXml(messageXmlString, false).DocumentElement);
        }

        public static SimonMessage FromXml(XmlElement messageXml)
        {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }

            // Read as optional; a root without the type attribute gives null instead of an
            // exception.
            string messageType =
                XmlUtils.GetAttributeValue(messageXml, SimonMessageXml.MESSAGE_TYPE_ATTR, false);
            if (messageType == null)
            {
                return null;
            }

            // Equals is an ordinal, case-sensitive match against the type constants. Types with no
            // branch here end in the ArgumentException below.
            if (messageType.Equals(SimonMessageTypes.Notification))
            {
                return new NotificationMessage(messageXml);
            }
            else if (messageType.Equals(SimonMessageTypes.DeviceEncryptOptions))
            {
                return new DeviceEncryptOptionsMessage(messageXml);
            }
            else if (messageType.Equals(SimonMessageTypes.Scad))
            {
                return new ScadMessage(messageXml);
            }
            else if (messageType.Equals(SimonMessageTypes.Encryption))
            {
                return new EncryptionMessage(messageXml);
            }
            else if (messageType.Equals(SimonMessageTypes.AntiVirus))
            {
                return new AntiVirusMessage(messageXml);
            }
            else
            {
                throw new ArgumentException(
                    string.Format("Unknown message type: {0}", messageType)
                    );
            }
        }
 
        /// <summary>
        /// Produces, for example, &lt;Root typeAttr="Notification"&gt; followed by the payload and
        /// &lt;/Root&gt;, using the configured tag and attribute names.
        /// </summary>
        public string ToXml()
        {
            StringBuilder xmlString = new StringBuilder();
            xmlString.AppendFormat("<{0} {1}=\"{2}\">",
                SimonMessageXml.ROOT_TAG, SimonMessageXml.MESSAGE_TYPE_ATTR, MessageType);
            
            ToXml_(xmlString);

            xmlString.AppendFormat("</{0}>", SimonMessageXml.ROOT_TAG);

            return xmlString.ToString();
        }

        /// <summary>
        /// Subclasses append only their payload element; the root element is written by ToXml.
        /// </summary>
        protected abstract void ToXml_(StringBuilder xmlString);
    }
}
