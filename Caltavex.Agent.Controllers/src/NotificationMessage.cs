/*
 * Reads a device or tray notification payload from the child element of a message root and exposes
 * each attribute through a property that parses it on every read. Numeric attributes go through
 * Convert. Most enum attributes are mapped from their integer value, but LogType is mapped by
 * name. ToXml_ writes the stored element back as is inside the base wrapper. Instances are built
 * only from XML, so every value comes from the sender.
 */
using System;
using static ClientConstants;
using Caltavex.Utils.Xml;
using System.Xml;
using Caltavex.Common.Policy;
using TrayIconSources = Caltavex.Common.Policy.TrayIconSources;

using SimonMessageXml = ClientConstants.SimonMessageXml;
using NotificationMessageXml = ClientConstants.NotificationMessageXml;
using System.Text;

namespace Caltavex
{
    /// <summary>
    /// Message Format
    /// 
    /// <SimonMessage messageType="NotificationIndication" elementState="int" tip="sometext" 
    /// bubbleText="sometext" bubbleTitle="sometext" bubbleIcon="int" iconType="int" 
    /// instanceID="sometext" hardwareID="sometext" portName="sometext" deviceFriendlyName="sometext" 
    /// symbolicLink="sometext" driveLetter="sometext" volumePath="sometext" deviceInterface="guid" 
    /// diskNumber="long" encryptionMethod="int" discSize="long" buInternalDeviceTypeild="long"/>
    /// </summary>
    public class NotificationMessage : SimonMessage
    {
        /// <summary>
        /// The payload element. Because properties parse lazily, a malformed attribute throws only
        /// when its own property is read.
        /// </summary>
        private XmlElement messageXml_;

        /// <summary>
        /// Parses the text and passes its document element, the message root, to the element
        /// constructor.
        /// </summary>
        public NotificationMessage(string messageXmlString)
            : this(XmlUtils.LoadXml(messageXmlString, false).DocumentElement)
        {
        }

        public NotificationMessage(XmlElement messageXml)
        {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }

            // A bare tag name selects a direct child, so the root element must be passed; a
            // missing payload child throws ArgumentException.
            messageXml_ = (XmlElement)messageXml.SelectSingleNode(NotificationMessageXml.Tag);
            if (messageXml_ == null)
            {
                throw new ArgumentException(
                    string.Format("Tag {0} is not found", NotificationMessageXml.Tag));
            }
        }

        /// <summary>
        /// Parsed as a 64-bit integer: "3" gives 3, while non-numeric text throws FormatException.
        /// </summary>
        public long ElementState
        {
            get
            {
                return Convert.ToInt64(
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.ElementState, true));
            }
        }
        
        /// <summary>
        /// Text properties like this one return the attribute value unconverted.
        /// </summary>
        public string Tip
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.Tip, true);
            }
        }

        public string BubbleText
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.BubbleText, true);
            }
        }

        public string BubbleTitle
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.BubbleTitle, true);
            }
        }

        /// <summary>
        /// "2" gives 2; a value outside the Int32 range throws OverflowException.
        /// </summary>
        public int BubbleIcon
        {
            get
            {
                return Convert.ToInt32(
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.BubbleIcon, true));
            }
        }
        
        public SimbaIconTypes IconType
        {
            get
            {
                string iconType =
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.IconType, true);
                // Enum.ToObject accepts any integer, including values with no named member: "99"
                // yields 99 with no error.
                return (SimbaIconTypes)Enum.ToObject(
                    typeof(SimbaIconTypes), Convert.ToInt32(iconType));
            }
        }

        public string InstanceID
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.InstanceID, true);
            }
        }

        public string HardwareID
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.HardwareID, true);
            }
        }

        public string PortName
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.PortName, true);
            }
        }

        /// <summary>
        /// Returned as raw text; the enum-typed device kind is read separately through
        /// InternalDeviceType.
        /// </summary>
        public string DeviceType
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DeviceType, true);
            }
        }

        public string DeviceFriendlyName
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DeviceFriendlyName, true);
            }
        }

        public string DeviceDescription
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DeviceDescription, true);
            }
        }

        public string SymbolicLink
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.SymbolicLink, true);
            }
        }

        public string DriveLetter
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DriveLetter, true);
            }
        }

        public string VolumePath
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.VolumePath, true);
            }
        }

        public Guid DeviceInterface
        {
            get
            {
                // The Guid constructor accepts standard Guid text formats and throws
                // FormatException on anything else.
                return new Guid(XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DeviceInterface, true));
            }
        }

        public long DiskNumber
        {
            get
            {
                return Convert.ToInt64(XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DiskNumber, true));
            }
        }

        public DokEncryptionMethods EncryptionMethod
        {
            get
            {
                string encMethod =
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.EncryptionMethod, true);
                // Like IconType, this maps the number straight to the enum without checking that
                // it is a defined member.
                return (DokEncryptionMethods)Enum.ToObject(
                    typeof(DokEncryptionMethods), Convert.ToInt32(encMethod));
            }
        }

        public long DiscSize
        {
            get
            {
                return Convert.ToInt64(
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.DiscSize, true));
            }
        }

        public InternalDeviceTypes InternalDeviceType
        {
            get
            {
                string intDevType =
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.InternalDeviceType, true);
                // Same integer-to-enum mapping, with no check against the defined members.
                return (InternalDeviceTypes)Enum.ToObject(
                    typeof(InternalDeviceTypes), Convert.ToInt32(intDevType));
            }
        }

        public TrayIconSources LogType
        {
            get
            {
                string logType =
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.LogType, true);

                // Unlike the other enum properties, this parses by member name, case-sensitively;
                // a numeric string is also accepted, and an unknown name throws ArgumentException.
                return (TrayIconSources) Enum.Parse(typeof (TrayIconSources), logType);
            }
        }

        /// <summary>
        /// The session id where the log was send from (initiated in the presented balloon).
        /// </summary>
        public uint SessionId
        {
            get
            {
                // Text such as "-1" throws OverflowException, because the value must fit an
                // unsigned 32-bit integer.
                return Convert.ToUInt32(
                    XmlUtils.GetAttributeValue(messageXml_, NotificationMessageXml.SessionId, true));
            }
        }

        public override string MessageType
        {
            get { return SimonMessageTypes.Notification; }
        }

        public override SimonErrorCodes ErrorCode
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Appends the whole payload element with its attributes; the base ToXml adds the root tag
        /// and the message type.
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
