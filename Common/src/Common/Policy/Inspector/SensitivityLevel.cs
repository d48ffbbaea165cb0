/*
 * A named sensitivity level with an integer priority and a data-label template, built in code or
 * from an XML element and written back by ToXml.
 */
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
	public class SensitivityLevel
	{
		#region Constants

		private static class Lexems
		{
			public const string ROOT = "SensitivityLevel";

			public const string PRIORITY = "Priority";
			public const string NAME = "Name";
		}

		#endregion

		private int priority_;
		private string name_;

		private readonly DataLabelTemplate template_;

		public SensitivityLevel(int priority, string name, DataLabelTemplate template)
		{
			priority_ = priority;
			name_ = name;

			// A null template is replaced by a default one, so Template is never null after either
			// constructor.
			template_ = template ?? new DataLabelTemplate();
		}

		/// <summary>
		/// Needs Name and Priority attributes, and a non-numeric Priority makes int.Parse throw
		/// FormatException. Only the first child node is read as the template.
		/// </summary>
		internal SensitivityLevel(XmlElement root)
		{
			name_ = XmlUtils.GetAttributeValue(root, "Name", true);

			priority_ = int.Parse(XmlUtils.GetAttributeValue(root, "Priority", true));
			template_ = root.ChildNodes.Count == 0 ? new DataLabelTemplate() : new DataLabelTemplate(root.FirstChild);
		}

		/// <summary>
		/// Writes the attribute names the XML constructor reads, with the template as the only
		/// child element.
		/// </summary>
		public XmlElement ToXml(XmlDocument doc)
		{
			XmlElement eleSensitivityLevel = doc.CreateElement("SensitivityLevel");
			XmlUtils.SetAttributeValue(eleSensitivityLevel, "Name", name_, false);
			XmlUtils.SetAttributeValue(eleSensitivityLevel, "Priority", priority_.ToString(), false);

			if (template_ != null)
				eleSensitivityLevel.AppendChild(template_.ToXml(doc));

			return eleSensitivityLevel;
		}

		public int Priority
		{
			get { return priority_; }
			set { priority_ = value; }
		}

		public string Name
		{
			get { return name_; }
			set { name_ = value; }
		}

		public DataLabelTemplate Template
		{
			get { return template_; }
		}
	}
}
