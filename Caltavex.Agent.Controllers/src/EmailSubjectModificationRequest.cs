/*
 * Carries a replacement email subject and serializes it as an EmailSubject element whose value
 * attribute holds the subject text.
 */
using System.Xml;

namespace Caltavex
{
    public class EmailSubjectModificationRequest : IDataModificationRequest
    {
        public EmailSubjectModificationRequest(string subject)
        {
            Subject = subject;
        }

        public string Subject { get; private set; }

        public XmlElement ToXML(XmlDocument ownerDoc)
        {
            var result = ownerDoc.CreateElement("EmailSubject");
            var attr = ownerDoc.CreateAttribute("value");
            // Setting the attribute's Value leaves escaping of special characters to the XML
            // writer when the document is saved.
            attr.Value = Subject;
            result.Attributes.Append(attr);
            return result;
        }
    }
}
