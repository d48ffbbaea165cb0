/*
 * Holds a predicate that combines child predicates under an operator and an at-least count, and
 * keeps it in sync with a DefItem tree and XML attributes. Children are stored in the DefItem as
 * childpred#1..childpred#N. FillChildrenFromDefItem_ turns each child item into a Token, Tag,
 * Context or Complex predicate, chosen by its definition id. CommitToDefItem_ writes the children
 * back in order.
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
    /// Represents a complex predicate as a DefItem structure:
    /// children "childpred#1", .. , "childpred#N" - the child predicates accordingly
    /// </summary>
    public class ComplexPredicate : BasePredicate
    {
        public static readonly Int32 Version = 1;


        /// <summary>
        /// Child predicates in order; the entry at index i-1 maps to the DefItem child named
        /// childpred#i.
        /// </summary>
        private List<BasePredicate> childPreds_;
        /// <summary>
        /// Read from the optional min attribute, so it is 0 when that attribute is absent.
        /// </summary>
        private Int32 atLeast_;
        private PredicateOps operator_;

        #region Xml Attributes
        /// <summary>
        /// Attribute names set on the XML document element; new hides the base type's nested class
        /// of the same name.
        /// </summary>
        public new abstract class XmlAttributes
        {
            public const String ATTR_OPERATOR = "op";
            public const String ATTR_AT_LEAST_K = "min";
        };
        #endregion

        #region Constructors
        public ComplexPredicate(DefItem item)
            : base(item)
        {
        }

        public ComplexPredicate(PolicyDefinition def)
            : base(def)
        {
            // Starts a new predicate with an empty child list, so Children and CommitToDefItem_
            // have a list to work on.
            childPreds_ = new List<BasePredicate>();
        }

        protected ComplexPredicate(ComplexPredicate copyObject, bool keepId)
            : base(copyObject, keepId)
        {
        }

        override public Object Clone(bool keepId)
        {
            return new ComplexPredicate(this, keepId);
        }
        #endregion

        #region Accessor Methods
        override public PredicateTypes Type
        {
            get { return PredicateTypes.Complex; }
        }

        public PredicateOps Operator
        {
            get { return operator_; }
            // Each setter calls ToDefItem right after the assignment so the backing DefItem
            // reflects the new value.
            set { operator_ = value; ToDefItem(); }
        }

        public Int32 AtLeast
        {
            get { return atLeast_; }
            set { atLeast_ = value; ToDefItem(); }
        }

        /// <summary>
        /// Returns the live list, so adding or removing children does not call ToDefItem the way
        /// the setters do.
        /// </summary>
        public ICollection<BasePredicate> Children
        {
            get { return childPreds_; }
        }
        #endregion

        #region Virtual function implementation
        protected override void FillChildrenFromDefItem_()
        {
            try
            {
                this.childPreds_ = new List<BasePredicate>();

                String strValueN = "childpred#{0}";
                DefItem childPred;

                // Treats every child of the item as a childpred#i entry: with 3 children,
                // childpred#1, #2 and #3 are looked up. A missing or non-DefItem entry ends in the
                // catch below.
                for (Int32 i = 1; i < this.defItem_.Children.Count + 1; i++)
                {
                    childPred = this.defItem_.Children[String.Format(strValueN, i)] as DefItem;

                    // The id text is parsed as a ReservedDefinitions name or number to pick the
                    // concrete type; an id that doesn't parse throws before the switch.
                    switch ((ReservedDefinitions)Enum.Parse(typeof(ReservedDefinitions), childPred.Definition.Id.ToString()))
                    {
                        case ReservedDefinitions.TokenPredicates:
                            {
                                this.childPreds_.Add(new TokenPredicate(childPred));
                                break;
                            }
                        case ReservedDefinitions.TagPredicates:
                            {
                                this.childPreds_.Add(new TagPredicate(childPred));
                                break;
                            }
                        case ReservedDefinitions.ContextPredicates:
                            {
                                this.childPreds_.Add(new ContextPredicate(childPred));
                                break;
                            }
                        case ReservedDefinitions.ComplexPredicates:
                            {
                                this.childPreds_.Add(new ComplexPredicate(childPred));
                                break;
                            }
                        default:
                            {
                                // Thrown inside the try, so the handler below catches it and
                                // rewraps it.
                                throw new SOperationAbortedException(Errors.ERROR_FILE_INVALID, "Invalid id for predicates");
                            }
                    }
                }
            }
            catch (Exception e)
            {
                // A parse error, a null child or an unknown id all surface as one
                // SOperationAbortedException with ERROR_FILE_INVALID.
                throw SOperationAbortedException.FromException(e, Errors.ERROR_FILE_INVALID, "The DefItem doesn't contain the proper child elements. ComplexPredicate initialization failed");            
            }
        }

        protected override void CommitToDefItem_()
        {
            // Children are rebuilt from scratch, so entries left from an earlier commit with more
            // children don't linger.
            defItem_.Children.Clear();

            if (childPreds_ != null)
            {
                int i = 0;
                String strValue = "childpred#{0}";
                // Pre-increment gives the 1-based names FillChildrenFromDefItem_ reads; each child
                // is converted by its own ToDefItem.
                foreach (BasePredicate item in childPreds_)
                    defItem_.Children[String.Format(strValue, ++i)] = item.ToDefItem();
            }

            defItem_.Value = this.ToString();
        }

        protected override void InitFromXml_(XmlDocument baseXml)
        {
            base.InitFromXml_(baseXml);
            // op is required; Enum.Parse matches a PredicateOps name case-insensitively or a
            // numeric value.
            operator_ = (PredicateOps)Enum.Parse(typeof(PredicateOps), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_OPERATOR, true), true);
            // A non-numeric min makes Convert.ToInt32 throw.
            atLeast_ = Convert.ToInt32(XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_AT_LEAST_K, "0", false));
        }

        protected override void WriteToXml_(XmlDocument baseXml)
        {
            base.WriteToXml_(baseXml);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_OPERATOR, operator_.ToString(), false);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_AT_LEAST_K, atLeast_.ToString(), false);
        }

        protected override void InitDefaults_()
        {
            base.InitDefaults_();
            this.operator_ = PredicateOps.AND;
            this.atLeast_ = 0;
        }

        protected override Int32 Version_
        {
            get { return Version; }
        }
        #endregion
    };
}
