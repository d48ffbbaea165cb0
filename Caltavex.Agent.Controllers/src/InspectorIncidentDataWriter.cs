/*
 * Treats each incident as an XML string: one override reformats it to text, the other collects the
 * file paths it carries into a map keyed by position.
 */
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	public class InspectorIncidentDataWriter : IncidentDataWriter
	{
		private const string XPathNode = "dataItem[dataEncoding='filePath']";
		private const string XPathElemName = "data";

		public InspectorIncidentDataWriter(Tracer tracer) : base(tracer)
		{
		}

		protected override string ConvertIncidentDataToString_(object incident)
		{
			XmlDocument doc = new XmlDocument();
			// Clearing XmlResolver keeps LoadXml from fetching external DTDs or entities named in
			// the incident.
			doc.XmlResolver = null;
			doc.LoadXml(incident as string);

			return XmlUtils.ToString(doc.DocumentElement, true);
		}

		protected override Dictionary<int, string> RetrieveIncidentFileNames_(object incident)
		{
			Dictionary<int, string> fileCache = new Dictionary<int, string>();

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(TextUtils.RemoveControlChars((string)incident));
			XmlNode xmlRoot = xmlDoc.DocumentElement;
			// dataEncoding is a child element compared to "filePath", and only dataItem children
			// of the root match. With two matches the result is {0: first data text, 1: second}.
			XmlNodeList itemElements = xmlRoot.SelectNodes(XPathNode);

			if (itemElements == null)
				return null;
			if (itemElements.Count == 0)
				return null;
			int i = 0;
			foreach (XmlNode itemNode in itemElements)
			{
				// Retrieve the full file path for access to file. We assume that results here
				// is sequenced as it was serialized.
				fileCache.Add(i, itemNode.SelectSingleNode(XPathElemName).InnerText);
				++i;
			}

			return fileCache;
		}
	}
}
