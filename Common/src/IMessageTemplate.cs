/*
 * Message template with an id and description, cloneable and convertible to XML.
 */
using System.Xml;

namespace Caltavex
{
    public interface IMessageTemplate
    {
        string Id {get;}
        string Description { get; }
        IMessageTemplate CloneToSpecific(bool addIdentificationKey);
        XmlNode ToXml();
    }
}
