/*
 * Describes an email-body change as XML: ToXML builds an EmailBody element whose path attribute
 * holds the body file path given at construction.
 */
using System.Xml;

namespace Caltavex
{
    public class EmailBodyModificationRequest : IDataModificationRequest
    {
        public EmailBodyModificationRequest(string bodyFilePath)
        {
            BodyFilePath = bodyFilePath;
        }

        public string BodyFilePath { get; private set; }

        #region IDataModificationRequest Members

        public XmlElement ToXML(XmlDocument ownerDoc)
        {
            // The element is created by ownerDoc but not inserted into it; the caller must append
            // it.
            XmlElement emailBodyNode = ownerDoc.CreateElement("EmailBody");
            XmlAttribute attribute = ownerDoc.CreateAttribute("path");
            attribute.Value = BodyFilePath;
            emailBodyNode.Attributes.Append(attribute);
            return emailBodyNode;
        }

        #endregion
    }
}
