/*
 * Discovery settings that serialize themselves as an element created in a given XmlDocument.
 */
using System.Xml;

namespace Caltavex
{
	public interface IDiscoveryConfiguration
	{
		XmlElement ToXml(XmlDocument doc);
	}
}
