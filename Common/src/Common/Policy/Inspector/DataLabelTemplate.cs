/*
 * Keeps one DataLabel per value of DataLabel.Types: the constructor fills every defined type with
 * a new label, and later operations replace or clear labels instead of adding or removing them.
 * Add and Remove throw NotSupportedException, and Clear empties each label in place, so Count
 * stays the number of enum values. The XML constructor starts from this full set and overwrites
 * the entries found in the document. ToXml writes all labels back under one root element.
 */
using System.Collections.Generic;
using System.Xml;
using System;


namespace Caltavex.Common.Policy.Inspector
{
	public class DataLabelTemplate : ICollection<DataLabel>
	{
        private readonly Dictionary<DataLabel.Types, DataLabel> labels_;

        public DataLabel this[DataLabel.Types labelType]
        {
            get { return labels_[labelType]; }
            set 
            {
                // Null is rejected so every entry stays a label that Clear, ToXml and IsDefined
                // can call into.
                if (value == null)
                {
                    throw new NullReferenceException("Data label cannot be null");
                }
                labels_[labelType] = value; 
            }
        }

        public DataLabelTemplate()
        {
            labels_ = new Dictionary<DataLabel.Types, DataLabel>();
            foreach(DataLabel.Types type in Enum.GetValues(typeof(DataLabel.Types)))
            {
                labels_.Add(type, new DataLabel(type));
            }
        }

		#region IEnumerable<DataLabel> Members

		public IEnumerator<DataLabel> GetEnumerator()
		{
			return labels_.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
        
        internal DataLabelTemplate(XmlNode root)
            :this()
        {
            // The element must carry the name ToXml writes. Each child then replaces the default
            // label of its own type, so types missing from the XML keep a fresh label. Every child
            // is cast to XmlElement, so a comment node throws InvalidCastException.
            if (root.Name != Lexems.ROOT)
            {
                throw new System.IO.InvalidDataException("Root node is not DataLabelTemplate");
            }

            foreach (XmlElement ele in root.ChildNodes)
            {
                var template = new DataLabel(ele);
                labels_[template.Type] = template;
            }
        }

        public XmlElement ToXml(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement(Lexems.ROOT);
            foreach (DataLabel template in this.labels_.Values)
            {
                root.AppendChild(template.ToXml(doc));
            }
            return root;
        }

        public void CopyFrom(DataLabelTemplate template)
        {
            foreach (KeyValuePair<DataLabel.Types, DataLabel> keyValuePair in template.labels_)
            {
                // Stores the result of each source label's Clone instead of the source's own
                // object.
                this.labels_[keyValuePair.Key] = keyValuePair.Value.Clone() as DataLabel;
            }
        }

		#region ICollection<DataLabel> Members

		public void Add(DataLabel item)
		{
			throw new NotSupportedException("Data label types collection cannot be changed");
		}

		public void Clear()
		{
			foreach (DataLabel label in labels_.Values)
			{
				label.Clear();
			}
		}

		public bool Contains(DataLabel item)
		{
			// ContainsValue scans all labels using the value type's equality.
			return labels_.ContainsValue(item);
		}

		public bool ContainsType(DataLabel.Types labelType)
		{
			return labels_.ContainsKey(labelType);
		}

		public void CopyTo(DataLabel[] array, int arrayIndex)
		{
			labels_.Values.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return labels_.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(DataLabel item)
		{
            throw new NotSupportedException("Data label types collection cannot be changed"); 
		}

        /// <summary>
        /// True as soon as one label is both non-empty and enabled; a template whose labels are all
        /// empty or disabled counts as undefined.
        /// </summary>
        public bool IsDefined()
        {
            foreach (DataLabel label in this.labels_.Values)
            {
                if (!label.IsEmpty() && label.Enabled)
                {
                    return true;
                }
            }
            return false;
        }
		#endregion

		private static class Lexems
		{
			public const string ROOT = "DataLabelTemplate";
		}
	}

}
