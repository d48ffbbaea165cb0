using System.Xml;

namespace Caltavex
{
	/// <summary>
	/// Represents Data Modification Requset
	/// </summary>
	public interface IDataModificationRequest
	{
		/// <summary>
		/// Serializes the request to XML
		/// </summary>
		/// <returns>XML representation of the request</returns>
		XmlElement ToXML(XmlDocument ownerDoc);
	}
}
