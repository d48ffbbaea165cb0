/*
 * Wraps a Scad message whose data sits in one action element, with a separate error element, and
 * exposes its attributes as typed properties. Parsing requires both elements and throws
 * ArgumentException naming the first one missing. The field constructor instead builds just the
 * action element from the action type, folder name, volume label, drive, password, session id and
 * thread id. Properties read and convert attributes on every access, and ToXml_ writes back the
 * elements that are present.
 */
using System;
using Caltavex.Utils.Xml;
using System.Text;
using System.Xml;
using static ClientConstants;

namespace Caltavex
{
    public class ScadMessage : SimonMessage
    {         
        private XmlElement actionXml_ = null;
        private XmlElement errorXml_ = null;

         /// <summary>
         /// Parses the string and reuses the element constructor, so the same two tag checks apply.
         /// </summary>
         public ScadMessage(string messageXmlString)
             : this(XmlUtils.LoadXml(messageXmlString, false).DocumentElement)
         {
         }

         public ScadMessage(XmlElement messageXml)
         {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }
            
            actionXml_ = (XmlElement)messageXml.SelectSingleNode(ScadMessageXml.Tag);

            if (actionXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                   ScadMessageXml.Tag));
            }

            errorXml_ = (XmlElement)messageXml.SelectSingleNode(SimonMessageXml.ERROR_MESSAGE_TAG);

            if (errorXml_ == null)
            {
                throw new ArgumentException(string.Format("Tag {0} is not found",
                    SimonMessageXml.ERROR_MESSAGE_TAG));
            }
         }

         /// <summary>
         /// The action type is stored as its integer text, so ActionType can read it back through
         /// Convert.ToInt32. The uint session and thread ids are written in decimal.
         /// </summary>
         public ScadMessage(ScadActionTypes type, string folderName, string volumeLabel, string drive, 
             string password, uint sessionId, uint threadId)
         {
             // The element is created by this new document but not appended to it, because ToXml_
             // uses only its OuterXml.
             XmlDocument xmlDoc = new XmlDocument();

             actionXml_ = xmlDoc.CreateElement(ScadMessageXml.Tag);
             actionXml_.SetAttribute(ScadMessageXml.Type, Convert.ToInt32(type).ToString());
             actionXml_.SetAttribute(ScadMessageXml.FolderName, folderName);
             actionXml_.SetAttribute(ScadMessageXml.VolumeLabel, volumeLabel);
             actionXml_.SetAttribute(ScadMessageXml.Drive, drive);
             actionXml_.SetAttribute(ScadMessageXml.Password, password);
             actionXml_.SetAttribute(ScadMessageXml.SessionId, sessionId.ToString());
             actionXml_.SetAttribute(ScadMessageXml.ThreadId, threadId.ToString());
         }

         public ScadActionTypes ActionType
         {
             get
             {
                 string action = XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.Type, true);
                 return (ScadActionTypes)Enum.ToObject(typeof(ScadActionTypes), Convert.ToInt32(action));
             }
         }

         public string FolderName
         {
             get
             {
                return XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.FolderName, true);
             }
         }

        public string VolumeLabel
        {
            get
            {
                return XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.VolumeLabel, true);
            }
        }

        /// <summary>
        /// ImageSize, Status, Handle, ProgressError and ProgressStatus are not set by the field
        /// constructor, so they come only from parsed messages.
        /// </summary>
        public long ImageSize
        {
            get
            {
                string imageSize = XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.ImageSize, true);
                return Convert.ToInt64(imageSize);
            }
        }

        /// <summary>
        /// The Status attribute is mapped by number onto MediaEncryptionErrorCodes without checking
        /// that the number is a defined member.
        /// </summary>
        public MediaEncryptionErrorCodes MediaEncryptionErrorCode
        {
            get
            {
                string status = XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.Status, true);
                return (MediaEncryptionErrorCodes)Enum.ToObject(typeof(MediaEncryptionErrorCodes), 
                    Convert.ToInt32(status));
            }
        }

        public string Drive
        {
            get
            {
                return XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.Drive, true);
            }
        }

        public string Password
        {
            get
            {
                return XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.Password, true);
            }
        }

        public string Handle
        {
            get
            {
                return XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.Handle, true);
            }
        }

        /// <summary>
        /// ProgressError and ProgressStatus are separate attributes mapped onto different enums, so
        /// one message can carry both an error and a status.
        /// </summary>
        public VirtualVolumeEncryptionError ProgressError
        {
            get
            {
                string error = XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.ProgressError, true);

                return (VirtualVolumeEncryptionError)Enum.ToObject(
                    typeof (VirtualVolumeEncryptionError),
                    Convert.ToInt32(error));
            }
        }

        public VirtualVolumeEncryptionStatuses ProgressStatus
        {
            get
            {
                string status = XmlUtils.GetAttributeValue(actionXml_, ScadMessageXml.ProgressStatus, true);

                return (VirtualVolumeEncryptionStatuses)Enum.ToObject(
                    typeof(VirtualVolumeEncryptionStatuses),
                    Convert.ToInt32(status));
            }        
        }

         public override string MessageType 
         {
             get { return SimonMessageTypes.Scad; }
         }

         /// <summary>
         /// Reads the error element's type attribute and maps it onto SimonErrorCodes. A message
         /// built by the field constructor has no error element.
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
         /// Writes the action element, then the error element, skipping each one that is null, so a
         /// message built from fields serialises only its action element.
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
