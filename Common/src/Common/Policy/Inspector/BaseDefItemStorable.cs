using System;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// Base of the policy objects (rules, predicates, references) that are stored in a DefItem: the
    /// object's own fields are kept as an XML element in the item's Value (root tag RootXmlTag_,
    /// with a version attribute), and the objects it holds as the item's children.
    /// </summary>
    public abstract class BaseDefItemStorable : IDefItemStorable
    {
        public abstract class XmlAttributes
        {
            public const string ATTR_VERSION = "version";
        }

        /// <summary>
        /// The item this object is stored in; CommitToDefItem_ writes to it.
        /// </summary>
        protected DefItem defItem_;

        /// <summary>
        /// Loads the object from a stored item: the fields from its Value, then the children.
        /// </summary>
        protected BaseDefItemStorable(DefItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            defItem_ = item;
            Load_();
        }

        /// <summary>
        /// A new object with default fields, stored in a new (offline) item of the definition.
        /// </summary>
        protected BaseDefItemStorable(PolicyDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            InitDefaults_();
            defItem_ = definition.GenerateDefItem(ToString(), string.Empty, string.Empty);
        }

        /// <summary>
        /// A deep copy: the source is committed, its item cloned (keepId decides whether the copy keeps
        /// the item's id), and the copy is loaded from the cloned item.
        /// </summary>
        protected BaseDefItemStorable(BaseDefItemStorable copyObject, bool keepId)
        {
            if (copyObject == null)
            {
                throw new ArgumentNullException("copyObject");
            }
            defItem_ = (DefItem)copyObject.ToDefItem().Clone(keepId);
            Load_();
        }

        #region For the derived classes

        public abstract object Clone(bool keepId);

        /// <summary>Throws when the document does not hold this kind of object.</summary>
        protected abstract void ValidateXml_(XmlDocument baseXml);

        protected abstract string RootXmlTag_ { get; }

        /// <summary>Reads the fields from the document (after InitDefaults_).</summary>
        protected abstract void InitFromXml_(XmlDocument baseXml);

        /// <summary>Writes the fields to the document, whose root element is already there.</summary>
        protected abstract void WriteToXml_(XmlDocument baseXml);

        protected abstract void InitDefaults_();

        /// <summary>Builds the held objects from the item's children.</summary>
        protected abstract void FillChildrenFromDefItem_();

        /// <summary>Writes the fields and the held objects to the item.</summary>
        protected abstract void CommitToDefItem_();

        protected abstract int Version_ { get; }

        #endregion

        #region Public interface

        /// <summary>Commits the object, with the objects it holds, to its item and returns the item.</summary>
        public DefItem ToDefItem()
        {
            CommitToDefItem_();
            return defItem_;
        }

        /// <summary>
        /// Recursive: as ToDefItem(). Otherwise only this object's own fields are written to the item's
        /// Value, and its children are left as they are.
        /// </summary>
        public DefItem ToDefItem(bool recursive)
        {
            if (recursive)
            {
                return ToDefItem();
            }
            defItem_.Value = ToString();
            return defItem_;
        }

        public object Id
        {
            get { return defItem_.Id; }
        }

        public string Name
        {
            get { return defItem_.Name; }
            set { defItem_.Name = value; }
        }

        public string Description
        {
            get { return defItem_.Description; }
            set { defItem_.Description = value; }
        }

        /// <summary>The object's own fields as XML, the form kept in the item's Value.</summary>
        public override string ToString()
        {
            XmlDocument baseXml = new XmlDocument();
            baseXml.AppendChild(baseXml.CreateElement(RootXmlTag_));
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_VERSION, Version_.ToString());
            WriteToXml_(baseXml);
            return XmlUtils.ToString(baseXml.DocumentElement, false);
        }

        #endregion

        private void Load_()
        {
            XmlDocument baseXml = XmlUtils.LoadXml(defItem_.Value, false);
            ValidateXml_(baseXml);
            InitDefaults_();
            InitFromXml_(baseXml);
            FillChildrenFromDefItem_();
        }
    }
}
