/*
 * Carries a user-name change as one attribute on a payload element. The message is built either
 * from a received root element or from a name string. UserName reads the attribute on each access.
 * ToXml_ appends the element so that the base ToXml returns the root with the payload as its
 * child.
 */
using static ClientConstants;
using Caltavex.Utils.Xml;

using System;
using System.Xml;
using System.Text;

using UserNameChangedMessageXml = ClientConstants.UserNameChangedXml;

namespace Caltavex
{
    /// <summary>
    /// Message Format
    /// 
    /// <SimonMessage messageType="UserNameChangedIndication" userName="domain\username"/>
    /// </summary>
    public class UserNameChangedMessage : SimonMessage
    {
        private XmlElement messageXml_;

        /// <summary>
        /// Takes the message root and selects the payload as its direct child; a missing child
        /// throws ArgumentException. There is no string constructor, so text must be parsed into
        /// the root element first.
        /// </summary>
        public UserNameChangedMessage(XmlElement messageXml)
        {
            if (messageXml == null)
            {
                throw new ArgumentNullException("messageXml");
            }

            messageXml_ = (XmlElement)messageXml.SelectSingleNode(UserNameChangedMessageXml.Tag);
            if (messageXml_ == null)
            {
                throw new ArgumentException(
                    string.Format("Tag {0} is not found", UserNameChangedMessageXml.Tag));
            }
        }

        /// <summary>
        /// The element is created by a new document but not appended to it; it only holds the
        /// attribute for UserName and OuterXml.
        /// </summary>
        public UserNameChangedMessage(string userName)
        {
            XmlDocument xdoc = new XmlDocument();
            messageXml_ = xdoc.CreateElement(UserNameChangedMessageXml.Tag);
            messageXml_.SetAttribute(UserNameChangedMessageXml.UserName, userName);
        }

        public string UserName
        {
            get
            {
                return XmlUtils.GetAttributeValue(messageXml_, UserNameChangedMessageXml.UserName, true);
            }
        }

        public override string MessageType
        {
            get { return SimonMessageTypes.UserNameChanged; }
        }

        public override SimonErrorCodes ErrorCode
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Appends the payload only; the root tag and message type come from the base ToXml.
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
