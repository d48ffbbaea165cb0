/*
 * Wraps a device-encryption-options message as typed properties over XML elements. The parsing
 * constructors look up six child elements (encrypt, general, set password, remove encryption,
 * enter password and error) and throw ArgumentException if any is absent. The field constructor
 * instead builds only a general element from a disk number, drive letter and session id. Each
 * property reads one attribute from its element on every access and converts it, so nothing is
 * cached. ToXml_ writes back whichever elements are present, in a fixed order.
 */
using System;
using Caltavex.Utils.Xml;
using System.Text;
using System.Xml;
using static ClientConstants;

namespace Caltavex
{
    public class DeviceEncryptOptionsMessage : SimonMessage
    {
        /// <summary>
        /// Each field holds one child element of the message. The XmlElement constructor sets all
        /// six, while the field constructor sets only generalXml_ and leaves the rest null.
        /// </summary>
        private XmlElement encryptXml_ = null;
        private XmlElement generalXml_ = null;
        private XmlElement setPasswordXml_ = null;
        private XmlElement removeEncryptXml_ = null;
        private XmlElement enterPasswordXml_ = null;
        private XmlElement errorXml_ = null;

        /// <summary>
        /// Loads the string into an XmlDocument and delegates to the element constructor with its
        /// root element, so both inputs go through the same tag checks.
        /// </summary>
        public DeviceEncryptOptionsMessage(string messageXmlString)
            : this(XmlUtils.LoadXml(messageXmlString, false).DocumentElement)
        {
        }

        /// <summary>
        /// Tags are checked in a fixed order: encrypt, general, set password, remove encryption,
        /// enter password, then error. The exception names the first one missing, and a null root
        /// gives ArgumentNullException before any lookup.
        /// </summary>
        public DeviceEncryptOptionsMessage(XmlElement messageXml)
        {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }

            // SelectSingleNode evaluates the tag as an XPath expression against the root element
            // and keeps only the first match.
            encryptXml_ = (XmlElement)messageXml.SelectSingleNode(DeviceEncryptOptionsMessageXml.EncryptTag);
            if (encryptXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    DeviceEncryptOptionsMessageXml.EncryptTag));
            }

            generalXml_ = (XmlElement)messageXml.SelectSingleNode(DeviceEncryptOptionsMessageXml.GeneralTag);
            if (generalXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    DeviceEncryptOptionsMessageXml.GeneralTag));
            }

            setPasswordXml_ = (XmlElement)messageXml.SelectSingleNode(DeviceEncryptOptionsMessageXml.SetPasswordTag);
            if (setPasswordXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    DeviceEncryptOptionsMessageXml.SetPasswordTag));
            }

            removeEncryptXml_ = (XmlElement)messageXml.SelectSingleNode(DeviceEncryptOptionsMessageXml.RemoveEncryptTag);
            if (removeEncryptXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    DeviceEncryptOptionsMessageXml.RemoveEncryptTag));
            }

            enterPasswordXml_ = (XmlElement)messageXml.SelectSingleNode(DeviceEncryptOptionsMessageXml.EnterPasswordTag);
            if (enterPasswordXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    DeviceEncryptOptionsMessageXml.EnterPasswordTag));
            }

            // The error element is required here too, so a message without one is rejected at
            // construction.
            errorXml_ = (XmlElement)messageXml.SelectSingleNode(SimonMessageXml.ERROR_MESSAGE_TAG);

            if (errorXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    SimonMessageXml.ERROR_MESSAGE_TAG));
            }
        }

        /// <summary>
        /// Builds an outgoing message with only the general element. The two numbers are written
        /// with ToString, so disk number 2 and session id 5 become "2" and "5", which DiskNumber
        /// and SessionId read back through Convert.ToInt64.
        /// </summary>
        public DeviceEncryptOptionsMessage(long diskNumber, string driveLetter, long sessionId)
        {
            // The new element is created by this document but never appended to it, because ToXml_
            // only needs its OuterXml.
            XmlDocument xmlDoc = new XmlDocument();

            generalXml_ = xmlDoc.CreateElement(DeviceEncryptOptionsMessageXml.GeneralTag);
            generalXml_.SetAttribute(DeviceEncryptOptionsMessageXml.DiskNumber, diskNumber.ToString());
            generalXml_.SetAttribute(DeviceEncryptOptionsMessageXml.DriveLetter, driveLetter);
            generalXml_.SetAttribute(DeviceEncryptOptionsMessageXml.SessionId, sessionId.ToString());
        }

        #region encrypt options
        /// <summary>
        /// The encrypt-option flags all follow one rule: the attribute is parsed with
        /// Convert.ToInt32 and only the value 1 means true. So "0" and "2" both give false, and
        /// non-numeric text throws FormatException.
        /// </summary>
        public bool EncryptionPassword
        {
            get
            {
                string encryptionPassword = XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.EncryptionPassword, true);
                return Convert.ToInt32(encryptionPassword) == 1;
            }
        }

        public bool ForcePassword
        {
            get
            {
                string forcePassword = XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.ForcePassword, true);
                return Convert.ToInt32(forcePassword) == 1;
            }
        }

        public bool ReadOnly
        {
            get
            {
                string readOnly = XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.ReadOnly, true);
                return Convert.ToInt32(readOnly) == 1;
            }
        }

        public bool HideEncryption
        {
            get
            {
                string hideEncryption = XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.HideEncryption, true);
                return Convert.ToInt32(hideEncryption) == 1;
            }
        }

        public bool AllowSelectBurning
        {
            get
            {
                string allowSelectBurning = XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.AllowSelectBurning, true);
                return Convert.ToInt32(allowSelectBurning) == 1;
            }
        }

        public bool AllowSelectVolumeSize
        {
            get
            {
                string allowSelectVolumeSize = XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.AllowSelectVolumeSize, true);
                return Convert.ToInt32(allowSelectVolumeSize) == 1;
            }
        }

        public string EncryptCaption
        {
            get
            {
                return XmlUtils.GetAttributeValue(encryptXml_,
                        DeviceEncryptOptionsMessageXml.Caption, true);
            }
        }

        /// <summary>
        /// Enum.ToObject does not check the number against the defined members, so an unknown state
        /// such as 99 comes back as an undefined SimonDeviceEncryptOptionStates value rather than
        /// an exception.
        /// </summary>
        public SimonDeviceEncryptOptionStates EncryptState
        {
            get
            {
                string state = XmlUtils.GetAttributeValue(encryptXml_,
                        DeviceEncryptOptionsMessageXml.State, true);
                return (SimonDeviceEncryptOptionStates)
                    Enum.ToObject(typeof(SimonDeviceEncryptOptionStates), Convert.ToInt32(state));
            }
        }

        public string FileSystem
        {
            get
            {
                return XmlUtils.GetAttributeValue(encryptXml_,
                    DeviceEncryptOptionsMessageXml.FileSystem, true);
            }
        }
        #endregion

        #region general
        /// <summary>
        /// MainCaption reads the same Caption attribute name as EncryptCaption, but from the
        /// general element, so the two captions are independent.
        /// </summary>
        public string MainCaption
        {
            get
            {
                return XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.Caption, true);
            }
        }

        public string Tip
        {
            get
            {
                return XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.Tip, true);
            }
        }

        public string CreateCdVv
        {
            get
            {
                return XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.CreateCdVv, true);
            }
        }

        /// <summary>
        /// Sizes are parsed as 64-bit integers, so a value above Int32.MaxValue, such as
        /// 8000000000, is kept intact.
        /// </summary>
        public long DiskSize
        {
            get
            {
                string diskSize = XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.DiskSize, true);
                return Convert.ToInt64(diskSize);
            }
        }

        public long AccessUtilitySize
        {
            get
            {
                string accessUtilitySize = XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.AccessUtilitySize, true);
                return Convert.ToInt64(accessUtilitySize);
            }
        }

        public long DiskNumber
        {
            get
            {
                string diskNumber = XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.DiskNumber, true);
                return Convert.ToInt64(diskNumber);
            }
        }

        /// <summary>
        /// The method is read from the EncryptionType attribute and mapped onto
        /// DokEncryptionMethods by number, with no check that the number is a defined member.
        /// </summary>
        public DokEncryptionMethods EncryptionMethod
        {
            get
            {
                string encryptionMethod = XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.EncryptionType, true);
                return (DokEncryptionMethods)
                    Enum.ToObject(typeof(DokEncryptionMethods), Convert.ToInt32(encryptionMethod));
            }
        }

        /// <summary>
        /// Backup and Encrypted use the same rule as the encrypt flags: only "1" gives true.
        /// </summary>
        public bool Backup
        {
            get
            {
                string backup = XmlUtils.GetAttributeValue(generalXml_,
                    DeviceEncryptOptionsMessageXml.Backup, true);
                return Convert.ToInt32(backup) == 1;
            }
        }

        public bool Encrypted
        {
            get
            {
                string encrypted = XmlUtils.GetAttributeValue(generalXml_,
                    DeviceEncryptOptionsMessageXml.Encrypted, true);
                return Convert.ToInt32(encrypted) == 1;
            }
        }

        public string SetPasswordTitle
        {
            get
            {
                return XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.SetPasswordTitle, true);
            }
        }

        public string SetPasswordMessage
        {
            get
            {
                return XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.SetPasswordMessage, true);
            }
        }

        public long SessionId
        {
            get
            {
                string sessionId = XmlUtils.GetAttributeValue(generalXml_,
                        DeviceEncryptOptionsMessageXml.SessionId, true);
                return Convert.ToInt64(sessionId);
            }
        }
        #endregion

        #region set password options
        /// <summary>
        /// The set-password, remove-encryption and enter-password sections each expose the same
        /// pair, a Caption string and a State number mapped onto SimonDeviceEncryptOptionStates.
        /// </summary>
        public string SetPasswordCaption
        {
            get
            {
                return XmlUtils.GetAttributeValue(setPasswordXml_,
                        DeviceEncryptOptionsMessageXml.Caption, true);
            }
        }

        public SimonDeviceEncryptOptionStates SetPasswordState
        {
            get
            {
                string state = XmlUtils.GetAttributeValue(setPasswordXml_,
                        DeviceEncryptOptionsMessageXml.State, true);
                return (SimonDeviceEncryptOptionStates)
                    Enum.ToObject(typeof(SimonDeviceEncryptOptionStates), Convert.ToInt32(state));
            }
        }
        #endregion

        #region remove encryption
        public string RemoveEncryptCaption
        {
            get
            {
                return XmlUtils.GetAttributeValue(removeEncryptXml_,
                        DeviceEncryptOptionsMessageXml.Caption, true);
            }
        }

        public SimonDeviceEncryptOptionStates RemoveEncryptState
        {
            get
            {
                string state = XmlUtils.GetAttributeValue(removeEncryptXml_,
                        DeviceEncryptOptionsMessageXml.State, true);
                return (SimonDeviceEncryptOptionStates)
                    Enum.ToObject(typeof(SimonDeviceEncryptOptionStates), Convert.ToInt32(state));
            }
        }
        #endregion

        #region enter password
        public string EnterPasswordCaption
        {
            get
            {
                return XmlUtils.GetAttributeValue(enterPasswordXml_,
                        DeviceEncryptOptionsMessageXml.Caption, true);
            }
        }

        public SimonDeviceEncryptOptionStates EnterPasswordState
        {
            get
            {
                string state = XmlUtils.GetAttributeValue(enterPasswordXml_,
                        DeviceEncryptOptionsMessageXml.State, true);
                return (SimonDeviceEncryptOptionStates)
                    Enum.ToObject(typeof(SimonDeviceEncryptOptionStates), Convert.ToInt32(state));
            }
        }
        #endregion

        /// <summary>
        /// A constant type tag for this message class that does not depend on the XML content.
        /// </summary>
        public override string MessageType
        {
            get { return SimonMessageTypes.DeviceEncryptOptions; }
        }

        /// <summary>
        /// Reads the error type attribute from the error element and maps it by number onto
        /// SimonErrorCodes. Undefined numbers pass through unchecked.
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
        /// Appends the OuterXml of each non-null section in a fixed order: encrypt, general, set
        /// password, remove encryption, enter password, then error. A parsed message writes all
        /// six, and a message from the field constructor writes just the general element.
        /// </summary>
        protected override void ToXml_(StringBuilder xmlString)
        {
            if (encryptXml_ != null)
            {
                xmlString.Append(encryptXml_.OuterXml);
            }

            if (generalXml_ != null)
            {
                xmlString.Append(generalXml_.OuterXml);
            }

            if (setPasswordXml_ != null)
            {
                xmlString.Append(setPasswordXml_.OuterXml);
            }

            if (removeEncryptXml_ != null)
            {
                xmlString.Append(removeEncryptXml_.OuterXml);
            }

            if (enterPasswordXml_ != null)
            {
                xmlString.Append(enterPasswordXml_.OuterXml);
            }

            if (errorXml_ != null)
            {
                xmlString.Append(errorXml_.OuterXml);
            }
        }
    }
}
