using System.Collections.Generic;
using System.Xml;

namespace Caltavex
{
    /// <summary>
    /// Asks for the e-mail's attachments to be replaced by their encrypted files, serialized as
    /// &lt;EmailAttachments&gt;&lt;EmailAttachment path="..." name="..."/&gt;...&lt;/EmailAttachments&gt;.
    /// </summary>
    public class EmailAttachmentsModificationRequest : IDataModificationRequest
    {
        /// <param name="encryptedFiles">The encrypted files' paths, each with the attachment name it takes.</param>
        public EmailAttachmentsModificationRequest(Dictionary<string, string> encryptedFiles)
        {
            EncryptedFiles = encryptedFiles;
        }

        public Dictionary<string, string> EncryptedFiles { get; private set; }

        public XmlElement ToXML(XmlDocument ownerDoc)
        {
            XmlElement attachments = ownerDoc.CreateElement("EmailAttachments");
            foreach (KeyValuePair<string, string> file in EncryptedFiles)
            {
                XmlElement attachment = ownerDoc.CreateElement("EmailAttachment");
                attachment.SetAttribute("path", file.Key);
                attachment.SetAttribute("name", file.Value);
                attachments.AppendChild(attachment);
            }
            return attachments;
        }
    }
}
