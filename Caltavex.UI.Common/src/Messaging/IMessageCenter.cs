/*
 * Contract for a message center that is set up from an XML node and shows messages by context,
 * optionally with extra data.
 */
using System.Xml;
using Caltavex.Common.Agent.Interfaces;
using System.Xml.Serialization;

namespace Caltavex.UI.Common.Messaging
{
    internal interface IMessageCenter
    {
        void Initialize(XmlNode config);

        MessageContext ShowMessage(MessageContext context);

        MessageContext ShowMessage(MessageContext context, object additionalData);
    }
}
