using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;


namespace Caltavex.Common.DataInspector
{
    /// <summary>
    /// Represents a rule that made a security decision based on classification.
    /// </summary>
    public class RuleTrace
    {
        /// <summary>
        /// Attribute and tag names of the securityRule element; Parse reads back exactly what ToXml
        /// writes, so renaming one breaks reading rules already saved.
        /// </summary>
        public abstract class Xml
        {
            public const string ROOT_TAG = "securityRule";
            public const string DEFENTRY_ATTR = "defEntry";
            public const string ACTION_ATTR = "action";
            public const string EVENT_ATTR = "event";
            public const string LEVEL_ATTR = "level";
            public const string DESCRIPTION_ATTR = "description";
            public const string OVERRIDEACTION_ATTR = "overrideAction";
            public const string OVERRIDEINDO_TAG = "overrideInfo";
            public const string NAME_ATTR = "name";
            public const string DATA_STAMP_ATTR = "satmpTag";
        }

        #region Members

        bool isOverrided_;
        SecurityActions overrideAction_;
        List<BasePredicateTrace> effectivePredicates_;
        string additionalInfo_;
        string ruleID_;
        SecurityDecision decision_;
        string name_;
        
        #endregion

        public RuleTrace()
        {
            // Defaults for a rule that is not overridden: ToXml writes no override data while
            // isOverrided_ is false, and Parse restores these same values.
            overrideAction_ = SecurityActions.Allow;
            decision_ = new SecurityDecision();
            effectivePredicates_ = null;
            additionalInfo_ = "";
            isOverrided_ = false;
        }


        /// <summary>
        /// return this entity as an xml
        /// </summary>
        public XmlElement ToXml(XmlDocument xDoc)
        {
            XmlElement securityRuleElem = xDoc.CreateElement(Xml.ROOT_TAG);
            XmlUtils.SetAttributeValue(securityRuleElem, Xml.DEFENTRY_ATTR, ruleID_);
            XmlUtils.SetAttributeValue(securityRuleElem, Xml.ACTION_ATTR, this.decision_.Action.ToString());
            XmlUtils.SetAttributeValue(securityRuleElem, Xml.EVENT_ATTR, decision_.Events.ToString());
            XmlUtils.SetAttributeValue(securityRuleElem, Xml.LEVEL_ATTR, decision_.MonLevel.ToString());
            XmlUtils.SetAttributeValue(securityRuleElem, Xml.DESCRIPTION_ATTR, decision_.Message);
            XmlUtils.SetAttributeValue(securityRuleElem, Xml.NAME_ATTR, name_);

            // The overrideAction attribute is written only for an overridden rule, and Parse uses
            // its presence alone to set IsOverrided, so the two must stay paired.
            if (isOverrided_) 
            {
                XmlUtils.SetAttributeValue(securityRuleElem, Xml.OVERRIDEACTION_ATTR, overrideAction_.ToString());
                // An overrideInfo child is always written for an overridden rule, even when empty,
                // because Parse reads its InnerText without a null check.
                if (this.additionalInfo_ != null)
                {
                    XmlUtils.AddChildElement(securityRuleElem, xDoc, Xml.OVERRIDEINDO_TAG, additionalInfo_);
                }
                else
                {
                    XmlUtils.AddChildElement(securityRuleElem, xDoc, Xml.OVERRIDEINDO_TAG, string.Empty);
                }
            }

            // A rule with no predicate list writes no predicate children; this is not the same as
            // an empty list, but both parse back as an empty list.
            if (effectivePredicates_ != null)
                foreach (BasePredicateTrace t in effectivePredicates_)
                {
                    XmlElement element = t.ToXml(xDoc);
                    securityRuleElem.AppendChild(element);
                }

            return securityRuleElem;
        }

        /// <summary>
        /// Populates basic members and the Effective Predicates list.
        /// An Overrided Security Decision has to be set using the appropriate method
        /// </summary>
        /// <param name="securityRule"></param>
        public void PopulateFromRule(DataSecurityRule securityRule)
        {			
            // Entry is taken from the definition item of the rule; the override state is left
            // untouched here and has to be set separately.
            RuleID = securityRule.ToDefItem(false).Entry.ToString();		
            Name = securityRule.Name;
            EffectivePredicates = new List<BasePredicateTrace>();
            this.decision_ = new SecurityDecision(securityRule);
        }

        /// <summary>
        /// Creates a RuleTrace from an XmlElement, that was made by using
        /// RuleTrace.ToXml()
        /// </summary>
        public static RuleTrace Parse(XmlElement xmlEle)
        {
            RuleTrace newRule = new RuleTrace();
            newRule.ruleID_ = XmlUtils.GetAttributeValue(xmlEle, Xml.DEFENTRY_ATTR);
            newRule.decision_ = new SecurityDecision();
            string actionString = XmlUtils.GetAttributeValue(xmlEle, Xml.ACTION_ATTR);
            // Enum.Parse throws when the attribute holds a name the enum does not know, so older
            // readers cannot load actions added later.
            newRule.decision_.Action = (SecurityActions)Enum.Parse(typeof(SecurityActions), actionString);

            string eventString = XmlUtils.GetAttributeValue(xmlEle, Xml.EVENT_ATTR);
            newRule.decision_.Events = (EventActions)Enum.Parse(typeof(EventActions), eventString);

            eventString = XmlUtils.GetAttributeValue(xmlEle, Xml.LEVEL_ATTR);
            newRule.decision_.MonLevel = (MonitoringLevels)Enum.Parse(typeof(MonitoringLevels), eventString);
            newRule.decision_.Message = XmlUtils.GetAttributeValue(xmlEle, Xml.DESCRIPTION_ATTR);


            //Get optional rule name attribute, to keep backwards compatibility

            string nameString = XmlUtils.GetAttributeValue(xmlEle, Xml.NAME_ATTR, false);
            // A missing name attribute becomes an empty string rather than null, so Name is never
            // null after Parse.
            if ( nameString == null )
                newRule.name_ = string.Empty;
            else
                newRule.name_ = nameString;

            //Get optional override attributes
            
            //Override Action
            string overrideActionString = XmlUtils.GetAttributeValue(xmlEle, Xml.OVERRIDEACTION_ATTR, false);
            // The override action and the overrideInfo child are read together; an overrideAction
            // attribute without that child makes the indexer return null and the InnerText read
            // throw.
            if (overrideActionString != null)
            {
                newRule.overrideAction_ = (SecurityActions)Enum.Parse(typeof(SecurityActions), overrideActionString);

                //Additional Info
                newRule.additionalInfo_ = xmlEle[Xml.OVERRIDEINDO_TAG].InnerText;

                newRule.isOverrided_ = true;
            }
            else 
            {
                newRule.isOverrided_ = false;
            }


            //Effective Predicates
            XmlNodeList effectivePredicatesList = xmlEle.SelectNodes("predicate");
            // SelectNodes returns an empty list, not null, when there are no predicate children,
            // so after Parse EffectivePredicates is an empty list rather than null.
            if (effectivePredicatesList != null)
            {
                newRule.effectivePredicates_ = new List<BasePredicateTrace>();
                BasePredicateTrace predicate;
                foreach (XmlElement predicateElement in effectivePredicatesList)
                {
                    predicate = PredicateTraceFactory.ParsePredicate(predicateElement);
                    newRule.effectivePredicates_.Add(predicate);
                }
            }

            return newRule;

        }


        #region Properties
        

        /// <summary>
        /// Gets the Rule Name
        /// </summary>
        public string Name
        {
            get { return name_; }
            set { name_ = value; }
        }

        /// <summary>
        /// Gets the Rule GUID
        /// </summary>
        public string RuleID
        {
            get { return ruleID_; }
            set { ruleID_ = value; }
        }


        /// <summary>
        /// gets or sets the security action of this rule
        /// </summary>
        public SecurityActions Action
        {
            get { return decision_.Action; }
            set { decision_.Action = value; }
        }

        /// <summary>
        /// gets the events handeled by this entity
        /// </summary>
        public EventActions Events
        {
            get { return decision_.Events; }
            set { decision_.Events = value; }
        }

        /// <summary>
        /// gets the monitoring level required to perform a log for this entity
        /// </summary>
        public MonitoringLevels MonLevel
        {
            get { return decision_.MonLevel; }
            set { decision_.MonLevel = value; }
        }

        /// <summary>
        /// gets the appropriate message that should be displayed to the user
        /// </summary>
        public string Message
        {
            get { return decision_.Message; }
            set { decision_.Message = value; }
        }

        /// <summary>
        /// gets the overrided Security Action, Note: this has meaning only if IsOverrided == true.
        /// </summary>
        public SecurityActions OverrideAction
        {
            get { return this.overrideAction_; }
            set { this.overrideAction_ = value; }
        }

        /// <summary>
        /// gets or sets the security decision
        /// </summary>
        public SecurityDecision SecurityDecision
        {
            get { return decision_; }
            set { decision_ = value; }
        }

        /// <summary>
        /// gets all the effective predicates and their traced information
        /// </summary>
        public List<BasePredicateTrace> EffectivePredicates
        {
            get { return effectivePredicates_; }
            set { effectivePredicates_ = value; }
        }

        /// <summary>
        /// gets Additional Info that can be given by the classifiers.
        /// </summary>
        public string AdditionalInfo
        {
            get { return additionalInfo_; }
            set { additionalInfo_ = value; }
        }

        /// <summary>
        /// Gets true if the rule was overrided
        /// </summary>
        public bool IsOverrided
        {
            get { return isOverrided_; }
            set { isOverrided_ = value; }
        }
        #endregion

    }
}
