using System;
using System.Xml;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// An item of one definition that points at an item of another (a security-rules tree entry
    /// pointing at its rule, a messages entry pointing at a layout): the target is the reference
    /// item's one child.
    /// </summary>
    public class DefItemRef : BaseDefItemStorable
    {
        public static readonly int Version = 1;

        private const string RefXmlTag = "ref";
        private const string TargetChildName = "target";

        private DefItem target_;

        public DefItemRef(DefItem item)
            : base(item)
        {
        }

        public DefItemRef(PolicyDefinition definition)
            : base(definition)
        {
        }

        protected DefItemRef(DefItemRef copyObject, bool keepId)
            : base(copyObject, keepId)
        {
        }

        public override object Clone(bool keepId)
        {
            return new DefItemRef(this, keepId);
        }

        /// <summary>The item referred to; setting it commits the reference at once (null leaves it without target).</summary>
        public DefItem TargetItem
        {
            get { return target_; }
            set
            {
                target_ = value;
                ToDefItem();
            }
        }

        protected override void ValidateXml_(XmlDocument baseXml)
        {
            if (baseXml.DocumentElement.Name != RefXmlTag)
            {
                throw new ArgumentException("input XML document is not a reference XML");
            }
        }

        protected override string RootXmlTag_
        {
            get { return RefXmlTag; }
        }

        protected override void InitFromXml_(XmlDocument baseXml)
        {
        }

        protected override void WriteToXml_(XmlDocument baseXml)
        {
        }

        protected override void InitDefaults_()
        {
            target_ = null;
        }

        protected override void FillChildrenFromDefItem_()
        {
            IDefItemNode target;
            target_ = defItem_.Children.TryGetValue(TargetChildName, out target) ? target as DefItem : null;
        }

        protected override void CommitToDefItem_()
        {
            defItem_.Children.Clear();
            if (target_ != null)
            {
                defItem_.Children[TargetChildName] = target_;
            }
            defItem_.Value = ToString();
        }

        protected override int Version_
        {
            get { return Version; }
        }
    }
}
