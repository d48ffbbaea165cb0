/*
 * Holds a classification rule in two synced forms: its own fields, and a backing DefItem that each
 * property setter refreshes by calling ToDefItem. The rule's predicate is stored as a "predicate"
 * child DefItem. FillChildrenFromDefItem_ rebuilds the predicate from that child, and
 * CommitToDefItem_ regenerates the child and stores the rule's string form as the item's value.
 * The other scalar settings travel as attributes on the rule's XML root: InitFromXml_ reads them
 * and WriteToXml_ writes them. The nested Metadata class is a detached record of id, name,
 * description, sensitivity and three decision flags. GenerateMetadata turns rules or metadata into
 * a string under a CRMetadata root, and ParseMetadata turns such a string back into a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Inspector
{
    public class ClassificationRule : BaseRule
    {
        /// <summary>
        /// Rule format version, reported to the base class through the Version_ override.
        /// </summary>
        public static readonly int Version = 1;

        /// <summary>
        /// Tag and attribute names for the rule's own XML; Metadata has its own nested Lexems for
        /// the metadata layout.
        /// </summary>
        public static class Lexems
        {
            public const string TAG_RULE                = "cr";

            public const string ATTR_TAG                = "tag";
            public const string ATTR_CLASSIFICATION_LEVEL   = "level";
            public const string ATTR_USER_VISIBLE       = "userVisible";

            /// <summary>
            /// Root element wrapping every entry that GenerateMetadata writes.
            /// </summary>
            public const string TAG_METADATA            = "CRMetadata";

            public const string SENSITIVITY_LEVEL       = "sensitivity";
        }
        /// <summary>
        /// The first two constructors always start the evaluated, auto and manual decision flags as
        /// false. Only the XmlNode constructor restores saved flag values.
        /// </summary>
        public class Metadata
        {
            string id_;
            string name_;
            string sensitivityLevel_;
            string desc_;
            bool evaluated_;
            bool autoDecision_;
            bool manualDecision_;

            /// <summary>
            /// The id is taken as an object and turned into text with Convert.ToString, so an
            /// integer id 7 becomes "7".
            /// </summary>
            public Metadata(object id, string name, string sensitivity, string desc)
            {
                id_ = Convert.ToString(id);
                name_ = name;
                sensitivityLevel_ = sensitivity;
                desc_ = desc;
                evaluated_ = false;
                autoDecision_ = false;
                manualDecision_ = false;
            }
            public Metadata(ClassificationRule rule)
            {
                id_ = Convert.ToString(rule.Id);
                name_ = rule.Name;
                desc_ = rule.Description;
                sensitivityLevel_ = rule.SensitivityLevel;
                evaluated_ = false;
                autoDecision_ = false;
                manualDecision_ = false;
            }
            /// <summary>
            /// Expects exactly the layout ToXml writes. A missing attribute or child element gives
            /// null and the read throws. bool.Parse throws FormatException on any text other than
            /// true or false, in any letter case.
            /// </summary>
            public Metadata(XmlNode node)
            {
                id_ = node.Attributes["id"].Value;
                name_ = node.SelectSingleNode("name").InnerText;
                desc_ = node.SelectSingleNode("description").InnerText;
                sensitivityLevel_ = node.SelectSingleNode("sensitivity").InnerText;
                evaluated_ = bool.Parse(node.Attributes["evaluated"].Value);
                autoDecision_ = bool.Parse(node.Attributes["autoDecision"].Value);
                manualDecision_ = bool.Parse(node.Attributes["manualDecision"].Value);
            }

            public string Id
            {
                get { return id_; }
            }
            public string Name
            {
                get { return name_; }
            }
            public string Description
            {
                get { return desc_; }
            }
            public string SensitivityLevel
            {
                get { return sensitivityLevel_; }
            }
            public bool Evaluated
            {
                get { return evaluated_; }
                set { evaluated_ = value; }
            }
            public bool AutoDecision
            {
                get { return autoDecision_; }
                set { autoDecision_ = value; }
            }
            public bool ManualDecision
            {
                get { return manualDecision_; }
                set { manualDecision_ = value; }
            }

            /// <summary>
            /// These names must match the literals the XmlNode constructor reads, or a ToXml/parse
            /// round trip breaks.
            /// </summary>
            static class Lexems
            {
                public const string ELEMENT_NAME = "ClassificationRule";
                public const string ATTR_ID = "id";
                public const string ATTR_EVALUATED = "evaluated";
                public const string ATTR_AUTO_DECISION = "autoDecision";
                public const string ATTR_MANUAL_DECISION = "manualDecision";
                public const string NAME = "name";
                public const string DESC = "description";
                public const string SENSITIVITY = "sensitivity";
            }
            /// <summary>
            /// Produces, for example, an element with id="7" evaluated="False" autoDecision="False"
            /// manualDecision="False", holding name, description and sensitivity children;
            /// bool.ToString gives "False", which bool.Parse accepts back.
            /// </summary>
            public XmlElement ToXml(XmlDocument doc)
            {
                XmlElement res = doc.CreateElement(Lexems.ELEMENT_NAME);
                XmlAttribute attrId = doc.CreateAttribute(Lexems.ATTR_ID); attrId.Value = id_; res.Attributes.Append(attrId);
                XmlAttribute attrEvaluated = doc.CreateAttribute(Lexems.ATTR_EVALUATED); attrEvaluated.Value = evaluated_.ToString(); res.Attributes.Append(attrEvaluated);
                XmlAttribute attrAutoDecision = doc.CreateAttribute(Lexems.ATTR_AUTO_DECISION); attrAutoDecision.Value = autoDecision_.ToString(); res.Attributes.Append(attrAutoDecision);
                XmlAttribute attrManualDecision = doc.CreateAttribute(Lexems.ATTR_MANUAL_DECISION); attrManualDecision.Value = manualDecision_.ToString(); res.Attributes.Append(attrManualDecision);

                // One variable is reused for all three children. The reader finds each child by
                // name with SelectSingleNode, so their order does not matter.
                XmlElement name = doc.CreateElement(Lexems.NAME); name.InnerText = name_; res.AppendChild(name);
                name = doc.CreateElement(Lexems.DESC); name.InnerText = desc_; res.AppendChild(name);
                name = doc.CreateElement(Lexems.SENSITIVITY); name.InnerText = sensitivityLevel_; res.AppendChild(name);

                return res;
            }
        }

        /// <summary>
        /// Null until it is assigned or filled from a DefItem; CommitToDefItem_ then writes no
        /// predicate child.
        /// </summary>
        ComplexPredicate pred_ = null;
        ClassificationLevels classLevel_;
        string tag_;
        bool userVisible_ = false;
        string sensitivityLevel_ = null;

        /// <summary>
        /// Each rule goes through Metadata(rule), so every flag is written as False whatever the
        /// caller tracked.
        /// </summary>
        public static string GenerateMetadata(IEnumerable<ClassificationRule> rules)
        {
            XmlDocument root = new XmlDocument();
            root.AppendChild(root.CreateElement(ClassificationRule.Lexems.TAG_METADATA));

            foreach (ClassificationRule r in rules)
            {
                Metadata md = new Metadata(r);
                root.DocumentElement.AppendChild(md.ToXml(root));
            }

            return root.DocumentElement.ToString(true);
        }
        /// <summary>
        /// Writes each Metadata's flags as they stand; use this overload to keep evaluated and
        /// decision state.
        /// </summary>
        public static string GenerateMetadata(IEnumerable<Metadata> rules)
        {
            XmlDocument root = new XmlDocument();
            root.AppendChild(root.CreateElement(ClassificationRule.Lexems.TAG_METADATA));

            foreach (Metadata md in rules)
                root.DocumentElement.AppendChild(md.ToXml(root));

            return root.DocumentElement.ToString(true);
        }
        /// <summary>
        /// LoadXml throws XmlException on malformed input. Each child node of the root becomes a
        /// Metadata, so a non-element child such as a comment has no attributes and makes the
        /// constructor throw.
        /// </summary>
        public static List<Metadata> ParseMetadata(string metadataStr)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(metadataStr);

            List<Metadata> res = new List<Metadata>();

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                res.Add(new Metadata(node));

            return res;
        }
        

        public ClassificationRule(DefItem item)
            : base(item)
        {
        }
        public ClassificationRule(PolicyDefinition def)
            : base(def)
        {
        }
        /// <summary>
        /// Copy constructor used by Clone; keepId is passed straight to the base copy logic.
        /// </summary>
        protected ClassificationRule(ClassificationRule copyObject, bool keepId)
            : base(copyObject, keepId)
        {
        }

        /// <summary>
        /// Clones through the protected copy constructor so the copy stays a ClassificationRule.
        /// </summary>
        public override object Clone(bool keepId)
        {
            return new ClassificationRule(this, keepId);
        }

        #region Properties

        /// <summary>
        /// Every setter assigns and then calls ToDefItem, so the backing DefItem follows each
        /// single change.
        /// </summary>
        public ClassificationLevels ClassificationLevel
        {
            get { return classLevel_; }
            set { classLevel_ = value; ToDefItem();}
        }
        public override RuleTypes Type
        {
            get { return RuleTypes.Classification; }
        }
        public ComplexPredicate Predicate
        {
            get { return pred_; }
            set { pred_ = value; ToDefItem();}
        }
        public string Tag
        {
            get { return tag_; }
            set { tag_ = value; ToDefItem();}
        }
        public bool UserVisible
        {
            get { return userVisible_; }
            set { userVisible_ = value; ToDefItem(); }
        }
        public string SensitivityLevel
        {
            get { return sensitivityLevel_; }
            set { sensitivityLevel_ = value; ToDefItem();}
        }

        protected override string RuleXmlTag
        {
            get { return ClassificationRule.Lexems.TAG_RULE; }
        }
        #endregion

        #region Defitem interface

        /// <summary>
        /// The "as" cast yields null when the child is not a DefItem. Any exception from the lookup
        /// or from building ComplexPredicate is rethrown as SOperationAbortedException with
        /// E_ILLEGAL_ARGUMENT, so callers see one failure type.
        /// </summary>
        protected override void FillChildrenFromDefItem_()
        {
            try
            {
                // Get the predicate
                DefItem defPred = defItem_.Children["predicate"] as DefItem;
                pred_ = new ComplexPredicate(defPred);
            }
            catch (Exception ex)
            {
                throw SOperationAbortedException.FromException(ex, Errors.E_ILLEGAL_ARGUMENT, "The DefItem doesn't contain the proper child elements. ClassificationRule initialization failed");
            }
        }

        /// <summary>
        /// Children are cleared before regeneration, so any child this rule does not write is
        /// dropped on each commit.
        /// </summary>
        protected override void CommitToDefItem_()
        {
            // Clear the children as we're going to regenerate them
            defItem_.Children.Clear();

            if (pred_ != null)
                defItem_.Children["predicate"] = pred_.ToDefItem();

            // Write the rule value
            defItem_.Value = this.ToString();

            // Set again on every commit, since the item is rebuilt each time.
            defItem_.AllowOnlyDirectDeletion = true;
        }

        #endregion
        #region PolicyXML

        /// <summary>
        /// A missing userVisible attribute reads as False, and a missing sensitivity reads as null.
        /// The level text goes through Enum.Parse, which throws ArgumentException if it names no
        /// ClassificationLevels member.
        /// </summary>
        protected override void InitFromXml_(XmlDocument baseXml)
        {
            userVisible_ = Convert.ToBoolean(baseXml.DocumentElement.GetAttributeValue(ClassificationRule.Lexems.ATTR_USER_VISIBLE, bool.FalseString, false));
            classLevel_ = (ClassificationLevels)ClassificationLevels.Parse(typeof(ClassificationLevels), baseXml.DocumentElement.GetAttributeValue(ClassificationRule.Lexems.ATTR_CLASSIFICATION_LEVEL, true));
            tag_ = baseXml.DocumentElement.GetAttributeValue(ClassificationRule.Lexems.ATTR_TAG, true);
            sensitivityLevel_ = baseXml.DocumentElement.GetAttributeValue(ClassificationRule.Lexems.SENSITIVITY_LEVEL, (string)null, false);
        }

        /// <summary>
        /// classLevel_.ToString writes the enum member name, which the Enum.Parse in InitFromXml_
        /// reads back.
        /// </summary>
        protected override void WriteToXml_(XmlDocument baseXml)
        {
            baseXml.DocumentElement.SetAttributeValue(ClassificationRule.Lexems.ATTR_USER_VISIBLE, userVisible_.ToString(), false);
            baseXml.DocumentElement.SetAttributeValue(ClassificationRule.Lexems.ATTR_CLASSIFICATION_LEVEL, classLevel_.ToString(), false);
            baseXml.DocumentElement.SetAttributeValue(ClassificationRule.Lexems.ATTR_TAG, tag_, false);
            baseXml.DocumentElement.SetAttributeValue(ClassificationRule.Lexems.SENSITIVITY_LEVEL, sensitivityLevel_, false);
        }

        #endregion

        /// <summary>
        /// userVisible and sensitivity defaults match the values InitFromXml_ uses when those
        /// attributes are absent.
        /// </summary>
        protected override void InitDefaults_()
        {
            classLevel_ = ClassificationLevels.IncidentClassification;
            tag_ = string.Empty;
            userVisible_ = false;
            sensitivityLevel_ = null;
        }

        /// <summary>
        /// Gives the base class the static Version value.
        /// </summary>
        protected override int Version_
        {
            get { return Version; }
        }
    }
}
