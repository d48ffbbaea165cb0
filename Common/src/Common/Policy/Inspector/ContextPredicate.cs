/*
 * Describes a predicate on a named context parameter: a definition for its values, a list of value
 * items, a conditional operator and a compare mode. These are kept in sync with a DefItem tree and
 * XML attributes. The DefItem holds a "definition" child plus value#1..value#N. Each property
 * setter calls ToDefItem after storing its value.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;


namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// Represents a context predicate as a DefItem structure:
    /// child "definition" - the definition of the parameter values
    /// children "value#1", .. , "value#N" - the values accordingly
    /// </summary>
    public class ContextPredicate : BasePredicate
    {
        public static readonly int Version = 1;


        /// <summary>
        /// Stored as the "definition" child and left out of the item when null.
        /// </summary>
        private PolicyDefinition paramValuesDef_;
        private List<DefItem> values_;
        private CompareModes compMode_;
        private String contextParam_;
        private ConditionalOperators condOp_;


        #region Xml Attributes
        public new abstract class XmlAttributes
        {
            public const String ATTR_CONTEXT_PARAM = "param";
            public const String ATTR_CONDITION_OP = "op";
            public const String ATTR_COMPARE_MODE = "mod";
        };

        #endregion

        #region Constructors
        public ContextPredicate(DefItem item)
            : base(item)
        {
        }

        public ContextPredicate(PolicyDefinition def)
            : base(def)
        {
            // Starts a new predicate with an empty value list.
            this.values_ = new List<DefItem>();
        }

        protected ContextPredicate(ContextPredicate copyObject, bool keepId)
            : base(copyObject, keepId)
        {
        }

        override public Object Clone(bool keepId)
        {
            return new ContextPredicate(this, keepId);
        }
        #endregion

        #region Properties
        override public PredicateTypes Type
        {
            get { return PredicateTypes.Context; }
        }

        public String ContextParameter
        {
            get { return contextParam_; }
            set { contextParam_ = value; ToDefItem(); }
        }

        public PolicyDefinition ParameterValuesDefinition
        {
            get { return paramValuesDef_; }
            set { paramValuesDef_ = value; ToDefItem(); }
        }

        public ConditionalOperators ConditionalOperator
        {
            get { return condOp_; }
            set { condOp_ = value; ToDefItem(); }
        }


        public CompareModes CompareMode
        {
            get { return compMode_; }
            set { compMode_ = value; ToDefItem(); }
        }

        /// <summary>
        /// Returns the live list; changing it does not call ToDefItem, unlike the setters.
        /// </summary>
        public List<DefItem> Values
        {
            get { return values_; }
        }
        #endregion

        #region Virtual function implementation
        protected override void FillChildrenFromDefItem_()
        {
            try
            {
                this.values_ = new List<DefItem>();

                paramValuesDef_ = this.defItem_.Children["definition"] as PolicyDefinition;

                // Assumes exactly one non-value child: with 3 children the loop reads value#1 and
                // value#2, and with 1 or 0 children no values are read.
                if (this.defItem_.Children.Count > 1)
                {
                    String strValue = "value#{0}";

                    for (int i = 1; i < this.defItem_.Children.Count; i++)
                        this.values_.Add(this.defItem_.Children[String.Format(strValue, i)] as DefItem);
                }
            }
            catch (Exception e)
            {
                // Any failure reading the children becomes one SOperationAbortedException with
                // ERROR_FILE_INVALID.
                throw SOperationAbortedException.FromException(e, Errors.ERROR_FILE_INVALID, "The DefItem doesn't contain the proper child elements. ContextPredicate initialization failed");
            }
        }

        protected override void CommitToDefItem_()
        {
            // Cleared first so values from an earlier, longer list don't remain.
            defItem_.Children.Clear();

            if (paramValuesDef_ != null)
                defItem_.Children["definition"] = paramValuesDef_;

            if (values_ != null)
            {
                int i = 0;
                String strValue = "value#{0}";
                // 1-based names mirror the loop in FillChildrenFromDefItem_.
                foreach (DefItem item in values_)
                    defItem_.Children[String.Format(strValue, ++i)] = item;
            }

            defItem_.Value = this.ToString();

            // Only a predicate with a non-empty Name sets AllowOnlyDirectDeletion; this method
            // never clears the flag.
            if (this.Name != "")
                defItem_.AllowOnlyDirectDeletion = true;
        }

        protected override void InitFromXml_(XmlDocument baseXml)
        {
            base.InitFromXml_(baseXml);
            // All three attributes are read as required.
            contextParam_ = XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_CONTEXT_PARAM, true);
            // Enum.Parse accepts the numeric text that WriteToXml_ writes as well as a name, so
            // either form reads back.
            condOp_ = (ConditionalOperators)Enum.Parse(typeof(ConditionalOperators), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_CONDITION_OP, true), true);
            compMode_ = (CompareModes)Enum.Parse(typeof(CompareModes), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_COMPARE_MODE, true), true);
        }

        protected override void WriteToXml_(XmlDocument baseXml)
        {
            base.WriteToXml_(baseXml);

            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_CONTEXT_PARAM, contextParam_, false);
            // The operator and the mode are written as their numeric values via Convert.ToInt64,
            // not as names.
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_CONDITION_OP, Convert.ToInt64(condOp_).ToString(), false);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_COMPARE_MODE, Convert.ToInt64(compMode_).ToString(), false);
        }

        protected override void InitDefaults_()
        {
            base.InitDefaults_();
            // Defaults: parameter Channel, operator All, compare mode Equals.
            contextParam_ = "Channel";
            condOp_ = ConditionalOperators.All;
            compMode_ = CompareModes.Equals;
        }

        protected override Int32 Version_
        {
            get { return Version; }
        }
        #endregion
    };
}
