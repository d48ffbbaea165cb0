/*
 * Presents an encryption action message as typed properties read on demand from two XML elements,
 * the action element and the error element. Unlike ScadMessage and DeviceEncryptOptionsMessage,
 * the constructor requires neither element, so a missing one just leaves its field null. The
 * action properties parse attribute text into enums, 64-bit integers, a Guid or a single
 * character. ToXml_ writes back whichever of the two elements is present.
 */
using System;
using Caltavex.Utils.Xml;
using System.Text;
using System.Xml;
using static ClientConstants;

namespace Caltavex
{
    public class EncryptionMessage : SimonMessage
    {
        private XmlElement actionXml_ = null;
        private XmlElement errorXml_ = null;

        /// <summary>
        /// Parses the string and passes its root element on, so string and element input share one
        /// code path.
        /// </summary>
        public EncryptionMessage(string messageXmlString)
            : this(XmlUtils.LoadXml(messageXmlString, false).DocumentElement)
        {
        }

        public EncryptionMessage(XmlElement messageXml)
        {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }

            // Both lookups use the root element as the XPath context and keep only the first
            // match. Neither result is checked, so either field may be null.
            actionXml_ =
                (XmlElement) messageXml.SelectSingleNode(SimonEncryptionMessageXml.Tag);
            errorXml_ =
                (XmlElement)messageXml.SelectSingleNode(SimonMessageXml.ERROR_MESSAGE_TAG);
        }

        /// <summary>
        /// The Type attribute is turned into EncryptionActionTypes by number, so "3" gives the
        /// value 3, and numbers outside the enum are not rejected.
        /// </summary>
        public EncryptionActionTypes ActionType
        {
            get
            {
                string action = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.Type, true);
                return (EncryptionActionTypes)Enum.ToObject(typeof(EncryptionActionTypes), Convert.ToInt32(action));
            }
        }

        public long DiskNumber
        {
            get
            {
                string diskNum = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.DiskNumber, true);
                return Convert.ToInt64(diskNum);
            }
        }

        /// <summary>
        /// The Guid string constructor accepts the standard textual forms and throws
        /// FormatException for anything else.
        /// </summary>
        public Guid InterfaceClass
        {
            get
            {
                 string interfaceClass = XmlUtils.GetAttributeValue(actionXml_,
                     SimonEncryptionMessageXml.InterfaceClassGuid, true);

                return new Guid(interfaceClass);
            }
        }

        //ReSharper disable InconsistentNaming
        public EncryptionMethods EncryptionMethod
        {
            get
            {
                string method = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.EncryptionMethod, true);
                return (EncryptionMethods)Enum.ToObject(typeof(EncryptionMethods), Convert.ToInt32(method));
            }
        }

        /// <summary>
        /// Only the first character of the attribute is kept, so "E:" gives 'E'.
        /// PhysicalDriveLetter and LogicalDriveLetter follow the same rule.
        /// </summary>
        public char DriveLetter
        {
            get
            {
                string drive = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.DriveLetter, true);
                return drive[0];
            }
        }

        public string EncryptionPath
        {
            get
            {
                return XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.EncryptionPath, true);
            }
        }

        public int DeviceType
        {
            get
            {
                string type = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.DeviceType, true);
                return Convert.ToInt32(type);
            }
        }

        /// <summary>
        /// The progress command and percent are parsed as 64-bit integers. The percent is not
        /// clamped, so whatever number the attribute holds is returned.
        /// </summary>
        public long FormatProgressCommand
        {
            get
            {
                var command = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.FormatProgressCommand, true);
                return Convert.ToInt64(command);
            }
        }

        public long FormatProgressPercent
        {
            get
            {
                var percent = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.FormatProgressPercent, true);
                return Convert.ToInt64(percent);
            }
        }

        /// <summary>
        /// Only the value 1 counts as true, and "0" or any other number gives false.
        /// </summary>
        public bool FormatStatus
        {
            get
            {
                string status = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.FormatStatus, true);
                return Convert.ToInt32(status) == 1;
            }
        }

        public char PhysicalDriveLetter
        {
            get
            {
                string drive = XmlUtils.GetAttributeValue(
                    actionXml_, SimonEncryptionMessageXml.PhysicalDriveLetter, true);
                return drive[0];
            }
        }

        public char LogicalDriveLetter
        {
            get
            {
                string drive = XmlUtils.GetAttributeValue(
                    actionXml_, SimonEncryptionMessageXml.LogicalDriveLetter, true);
                return drive[0];
            }
        }

        public long SecretPid
        {
            get
            {
                string pid = XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.SecretPid, true);
                return Convert.ToInt64(pid);
            }
        }

        public long OriginalRequest
        {
            get
            {
                string original =
                    XmlUtils.GetAttributeValue(actionXml_, SimonEncryptionMessageXml.OriginalRequest, true);
                return Convert.ToInt64(original);
            }
        }
        //ReSharper restore InconsistentNaming

        public override string MessageType
        {
            get { return SimonMessageTypes.Encryption; }
        }

        /// <summary>
        /// Maps the error type attribute of the error element onto SimonErrorCodes by number.
        /// </summary>
        public override SimonErrorCodes ErrorCode
        {
            get
            {
                string value = XmlUtils.GetAttributeValue(errorXml_, SimonMessageXml.ERROR_TYPE_ATTR, true);

                return (SimonErrorCodes)Enum.ToObject(typeof(SimonErrorCodes), Convert.ToInt32(value));
            }
        }

        /// <summary>
        /// Writes the action element first and the error element second, skipping either one that
        /// was not found.
        /// </summary>
        protected override void ToXml_(StringBuilder xmlString)
        {
            if (actionXml_ != null)
            {
                xmlString.Append(actionXml_.OuterXml);
            }

            if (errorXml_ != null)
            {
                xmlString.Append(errorXml_.OuterXml);
            }
        }
    }
}
