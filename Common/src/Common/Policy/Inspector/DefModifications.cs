using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// The changes made to a definition's items towards one revision: the items added, edited and
    /// removed. Its XML (ToString, and Export for the exported form whose items keep their ids) is
    /// the content of the definition element:
    /// &lt;modifications revision="N"&gt;&lt;added&gt;items&lt;/added&gt;&lt;edited&gt;...&lt;/edited&gt;&lt;removed&gt;...&lt;/removed&gt;&lt;/modifications&gt;.
    /// </summary>
    [Serializable]
    public class DefModifications : ICloneableExtended
    {
        private const string TAG_MODIFICATIONS = "modifications";
        private const string TAG_ADDED = "added";
        private const string TAG_EDITED = "edited";
        private const string TAG_REMOVED = "removed";
        private const string ATTR_REVISION = "revision";

        private readonly uint revision_;
        private readonly List<DefItem> added_ = new List<DefItem>();
        private readonly List<DefItem> edited_ = new List<DefItem>();
        private readonly List<DefItem> removed_ = new List<DefItem>();

        /// <summary>An empty descriptor of the changes towards the given revision.</summary>
        public DefModifications(uint revision)
        {
            revision_ = revision;
        }

        /// <summary>
        /// Reads the XML that ToString or Export wrote. Items carry no definition; the definition that
        /// holds the descriptor sets it.
        /// </summary>
        public DefModifications(string modificationsXml)
        {
            XmlDocument doc = XmlUtils.LoadXml(modificationsXml, false);
            XmlElement root = doc.DocumentElement;
            if (root.Name != TAG_MODIFICATIONS)
            {
                throw new ArgumentException("input XML document is not a definition modifications XML");
            }
            revision_ = Convert.ToUInt32(XmlUtils.GetAttributeValue(root, ATTR_REVISION, true));
            ReadItems_(root, TAG_ADDED, added_);
            ReadItems_(root, TAG_EDITED, edited_);
            ReadItems_(root, TAG_REMOVED, removed_);
        }

        #region Changes

        /// <summary>Records a new item; an item already recorded as new is replaced.</summary>
        public void AddItem(DefItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!Replace_(added_, item))
            {
                added_.Add(item);
            }
        }

        /// <summary>
        /// Records a change of an item. An item still recorded as new stays new (with its new state); an
        /// item already recorded as edited is replaced.
        /// </summary>
        public void EditItem(DefItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!Replace_(added_, item) && !Replace_(edited_, item))
            {
                edited_.Add(item);
            }
        }

        /// <summary>
        /// Records the removal of an item. An item that was only recorded as new is just dropped;
        /// otherwise any recorded edit is dropped and the removal recorded.
        /// </summary>
        public void RemoveItem(DefItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (Remove_(added_, item))
            {
                return;
            }
            Remove_(edited_, item);
            if (!Replace_(removed_, item))
            {
                removed_.Add(item);
            }
        }

        public void Clear()
        {
            added_.Clear();
            edited_.Clear();
            removed_.Clear();
        }

        #endregion

        #region Lists (copies: changing the descriptor while walking one is safe)

        public IList<DefItem> AddedItems
        {
            get { return new List<DefItem>(added_); }
        }

        public IList<DefItem> EditedItems
        {
            get { return new List<DefItem>(edited_); }
        }

        public IList<DefItem> RemovedItems
        {
            get { return new List<DefItem>(removed_); }
        }

        public bool IsEmpty
        {
            get { return added_.Count == 0 && edited_.Count == 0 && removed_.Count == 0; }
        }

        #endregion

        #region Cloning and XML

        /// <summary>
        /// A descriptor with copies of the items. keepId decides whether the copies keep the items' ids
        /// and built-in flags. The copies keep the items' definitions and share their children (as
        /// DefItem.CreateDefItem from a template does), so copying never recurses into the definitions
        /// of the children.
        /// </summary>
        public object Clone(bool keepId)
        {
            DefModifications clone = new DefModifications(revision_);
            CopyItems_(added_, clone.added_, keepId);
            CopyItems_(edited_, clone.edited_, keepId);
            CopyItems_(removed_, clone.removed_, keepId);
            return clone;
        }

        public override string ToString()
        {
            return ToXml_(false);
        }

        /// <summary>The exported form: items that have an id are written with it and their built-in flag.</summary>
        public string Export()
        {
            return ToXml_(true);
        }

        #endregion

        #region Private

        private static bool SameItem_(DefItem a, DefItem b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            return a.Id != null && b.Id != null && a.Id.ToString() == b.Id.ToString();
        }

        private static bool Replace_(List<DefItem> items, DefItem item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (SameItem_(items[i], item))
                {
                    items[i] = item;
                    return true;
                }
            }
            return false;
        }

        private static bool Remove_(List<DefItem> items, DefItem item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (SameItem_(items[i], item))
                {
                    items.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        private static void CopyItems_(List<DefItem> from, List<DefItem> to, bool keepId)
        {
            foreach (DefItem item in from)
            {
                to.Add(DefItem.CreateDefItem(keepId ? item.Id : null, item, item.Definition, keepId && item.BuiltIn));
            }
        }

        private static void ReadItems_(XmlElement root, string tag, List<DefItem> items)
        {
            XmlElement section = XmlUtils.GetChildElement(root, tag, false);
            if (section == null)
            {
                return;
            }
            foreach (XmlNode node in section.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                XmlElement itemElement = (XmlElement)node;
                items.Add(XmlUtils.AttributeExists(itemElement, DefItem.Xml.ATTR_BUILTIN)
                    ? DefItem.ImportDefItem(itemElement.OuterXml)
                    : DefItem.CreateDefItem(null, itemElement.OuterXml, null, false));
            }
        }

        private string ToXml_(bool export)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendFormat("<{0} {1}=\"{2}\">", TAG_MODIFICATIONS, ATTR_REVISION, revision_);
            WriteItems_(xml, TAG_ADDED, added_, export);
            WriteItems_(xml, TAG_EDITED, edited_, export);
            WriteItems_(xml, TAG_REMOVED, removed_, export);
            xml.AppendFormat("</{0}>", TAG_MODIFICATIONS);
            return xml.ToString();
        }

        private static void WriteItems_(StringBuilder xml, string tag, List<DefItem> items, bool export)
        {
            xml.AppendFormat("<{0}>", tag);
            foreach (DefItem item in items)
            {
                xml.Append(export && item.Id != null ? item.ExportItem() : item.ToString(false));
            }
            xml.AppendFormat("</{0}>", tag);
        }

        #endregion
    }
}
