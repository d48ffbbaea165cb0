/*
 * Keeps an ordered list of technicians behind the ICollection interface and converts it to and
 * from a technicians XML element. Parsing checks the root tag and builds each child technician
 * through Technician.FromXml. Writing asks each technician for its own element in list order. The
 * collection members pass straight through to the inner list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Utils.Xml;


/// <summary>
/// Hold multiple technicians
/// </summary>
namespace Caltavex.Common.Policy
{
	public class TechnicianGroup : ICollection<Technician>
	{
		public class Lexems
		{
			public const String TAG_TECHNICIANS = "technicians";
		}

		private IList<Technician> _technicians;

		public TechnicianGroup()
		{
			_technicians = new List<Technician>();
		}

		#region properties

		public Technician this[int index]
		{
			get { return _technicians[index]; }
		}

		#endregion

		public static TechnicianGroup FromXml(string technicianGroupXmlFragment)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// No resolver is set, so loading the fragment does not fetch external resources such
			// as DTDs.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(technicianGroupXmlFragment);
			return FromXml(xmlDoc.DocumentElement);
		}

		public static TechnicianGroup FromXml(XmlElement technicianGroupElement)
		{
			TechnicianGroup group = new TechnicianGroup();

			// Compares the local name, so a namespace prefix on the root does not cause a failure;
			// any other tag throws FormatException.
			if (technicianGroupElement.LocalName != TechnicianGroup.Lexems.TAG_TECHNICIANS)
			{
				throw new FormatException(String.Format("Expected tag name is {0}", TechnicianGroup.Lexems.TAG_TECHNICIANS));
			}

			// The relative XPath selects only direct children with the technician tag; other
			// children are ignored, and if there are none the group is empty.
			XmlNodeList nodesTechnicianList = technicianGroupElement.SelectNodes(Technician.Lexems.TAG_TECHNICIAN);

			foreach (XmlElement xmlTechnician in nodesTechnicianList)
			{
				group.Add(Technician.FromXml(xmlTechnician));
			}

			return group;
		}

		#region ICollection<Technician> Members

		public void Add(Technician item)
		{
			_technicians.Add(item);
		}

		public void Clear()
		{
			_technicians.Clear();
		}

		public bool Contains(Technician item)
		{
			return _technicians.Contains(item);
		}

		public void CopyTo(Technician[] array, int arrayIndex)
		{
			_technicians.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _technicians.Count; }
		}

		public bool IsReadOnly
		{
			// Reports the inner list's flag, which is false for the List created in the
			// constructor.
			get { return _technicians.IsReadOnly; }
		}

		public bool Remove(Technician item)
		{
			return _technicians.Remove(item);
		}

		#endregion

		#region IEnumerable<Technician> Members

		public IEnumerator<Technician> GetEnumerator()
		{
			return _technicians.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _technicians.GetEnumerator();
		}

		#endregion

		#region utils

		public string ToXml(bool indent)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(ToXml(doc));

			return XmlUtils.ToString(doc.DocumentElement, indent);
		}

		/// <summary>
		/// The element is created in the given document but not attached; the caller places it, as
		/// ToXml(bool) does by making it the document root.
		/// </summary>
		public XmlElement ToXml(XmlDocument document)
		{
			XmlElement technicianGroupElement = document.CreateElement(TechnicianGroup.Lexems.TAG_TECHNICIANS);

			foreach (Technician technician in _technicians)
			{
				technicianGroupElement.AppendChild(technician.ToXml(document));
			}

			return technicianGroupElement;
		}

		#endregion
	}
}
