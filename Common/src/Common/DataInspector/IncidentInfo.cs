/*
 * Holds one data-inspection incident and converts it to and from a versioned XML element. An
 * incident is made of the security decision reached, the rule references that produced it, the
 * triggered rule traces, the classification results and the inspected data items. ToXml writes a
 * root whose security decision has the effective rule references nested inside it, followed by a
 * classification section and then one element per data item. Parse walks the same structure back
 * and rejects any other version, and any document missing the decision, classification, security
 * rules or data items. Channel is derived lazily from the first data item and then cached.
 */
using System.Collections.Generic;
using System.Xml;
using Caltavex.Common.Classifier;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.DataInspector
{
    public class IncidentInfo
    {
        /// <summary>
        /// Parse looks elements and attributes up by these names, so renaming one changes the
        /// format it accepts as well as the one ToXml writes.
        /// </summary>
        public static class Xml
        {
            #region XML consts
            public const string ROOT_TAG = "dataIncident";
            public const string VERSION_ATTR = "version";
            public const string DECISION_TAG = "securityDecision";
            public const string ACTION_ATTR = "action";
            public const string DESCRIPTION_ATTR = "description";
            public const string EVENT_ATTR = "modifier";
            public const string MON_LEVEL_ATTR = "level";
            public const string SENSITIVITY_LEVEL_ATTR = "SensitivityLevel";

            public const string EFFECTIVE_RULES_TAG = "effectiveRules";
            public const string RULE_REF_TAG = "ref";
            public const string RULE_DEF_ENTRY_ATTR = "ruleDefEntry";

            public const string TAGS_TAG = "tags";
            public const string TAG_ITEM_TAG = "item";
            public const string TAG_VALUE_ATTR = "tag";

            public const string INCIDENT_CLASSIFICATION_TAG = "incidentClassification";
            public const string SECURITY_RULES_TAG = "securityRules";
            #endregion
        }

        /// <summary>
        /// Written into the version attribute by ToXml and compared by Parse, which rejects any
        /// other value, higher or lower.
        /// </summary>
        const int XML_VERSION = 1;

        private IInspectionStatus inspectionStatus_;
        private SecurityDecision securityDecision_;
        private List<ItemData> incident_;
        private List<string> listEffectiveRules_;
        private List<RuleTrace> listTriggeredRules_;
        /// <summary>
        /// Null unless set through Classifications or found in parsed XML; ToXml then writes an
        /// empty tags list and leaves out the classifier data.
        /// </summary>
        private ClassificationBinder classifications_;
        /// <summary>
        /// Cache for Channel; null means the channel has not been worked out yet.
        /// </summary>
        private Channels? channel_;

        #region Ctors
        /// <summary>
        /// Both rule lists start empty and the decision is a fresh SecurityDecision;
        /// Classifications stays null until it is assigned.
        /// </summary>
        public IncidentInfo(IInspectionStatus inspectionStatus, List<ItemData> incident)
        {
            securityDecision_ = new SecurityDecision();
            inspectionStatus_ = inspectionStatus;
            incident_ = incident;
            listEffectiveRules_ = new List<string>();
            listTriggeredRules_ = new List<RuleTrace>();
        }
        #endregion

        /// <summary>
        /// Used only by Parse, which fills every field except the inspection status and the channel
        /// cache, so parsed incidents return null from InspectionStatus.
        /// </summary>
        private IncidentInfo()
        {
        }

        #region Public Methods
        /// <summary>
        /// Creates the elements through xDoc but does not attach the returned root anywhere; the
        /// caller decides where it goes.
        /// </summary>
        public XmlElement ToXml(XmlDocument xDoc)
        {
            // root element
            XmlElement root = xDoc.CreateElement(Xml.ROOT_TAG);
            XmlUtils.SetAttributeValue(root, Xml.VERSION_ATTR, XML_VERSION.ToString(), false);

            // Security Decision section
            XmlElement eleSecDecision = xDoc.CreateElement(Xml.DECISION_TAG);
            {
                XmlUtils.SetAttributeValue(eleSecDecision, Xml.ACTION_ATTR, securityDecision_.Action.ToString(),
                                           false);
                XmlUtils.SetAttributeValue(eleSecDecision, Xml.DESCRIPTION_ATTR, securityDecision_.Message, false);
                XmlUtils.SetAttributeValue(eleSecDecision, Xml.EVENT_ATTR, securityDecision_.Events.ToString(), false);

                XmlUtils.SetAttributeValue(eleSecDecision, Xml.MON_LEVEL_ATTR, securityDecision_.MonLevel.ToString(),
                    false);

                // A decision without a sensitivity level is written as an empty name rather than
                // by leaving the attribute out. Parse always builds a SensitivityLevel object from
                // this attribute, so a null level does not survive a round trip.
                string sensitivityLevelName = string.Empty;

                if (securityDecision_.SensitivityLevel != null)
                    sensitivityLevelName = securityDecision_.SensitivityLevel.Name;

                XmlUtils.SetAttributeValue(eleSecDecision, Xml.SENSITIVITY_LEVEL_ATTR, sensitivityLevelName, false);

                root.AppendChild(eleSecDecision);
            }

            // Effective Rules section
            XmlElement eleEffectiveRules = xDoc.CreateElement(Xml.EFFECTIVE_RULES_TAG);
            {
                XmlElement eleRef;
                // The effectiveRules element is nested inside securityDecision, not under the
                // root, which is where Parse looks for it.
                foreach (string sEffRule in listEffectiveRules_)
                {
                    eleRef = xDoc.CreateElement(Xml.RULE_REF_TAG);
                    XmlUtils.SetAttributeValue(eleRef, Xml.RULE_DEF_ENTRY_ATTR, sEffRule, false);
                    eleEffectiveRules.AppendChild(eleRef);

                } eleSecDecision.AppendChild(eleEffectiveRules);
            }

            // Incident Classification section
            XmlElement eleIncidentClassification = xDoc.CreateElement(Xml.INCIDENT_CLASSIFICATION_TAG);
            {
                // Appended to the root before its children are filled, which works because the DOM
                // holds the element by reference; it also puts the classification section ahead of
                // the data items.
                root.AppendChild(eleIncidentClassification); 

                // tags list
                XmlElement eleTags = xDoc.CreateElement(Xml.TAGS_TAG);
                // Tags come from the binder's classification summary, one item element per string;
                // with no binder the tags element is still written, empty.
                if (classifications_ != null)
                {
                    foreach (string sTag in classifications_.GetClassificationSum())
                    {
                        XmlElement eleTagItem = xDoc.CreateElement(Xml.TAG_ITEM_TAG);
                        XmlUtils.SetAttributeValue(eleTagItem, Xml.TAG_VALUE_ATTR, sTag, false);

                        eleTags.AppendChild(eleTagItem);
                    }
                } eleIncidentClassification.AppendChild(eleTags);

                // Triggered security rules list
                XmlElement eleSecRules = xDoc.CreateElement(Xml.SECURITY_RULES_TAG);
                // Each trace serializes itself; Parse reads them back from securityRule children
                // through RuleTrace.Parse.
                if (listTriggeredRules_ != null)
                {
                    foreach (RuleTrace ruleTrace in listTriggeredRules_)
                    {
                        XmlElement eleSecRuleTrace = ruleTrace.ToXml(xDoc);
                        eleSecRules.AppendChild(eleSecRuleTrace);
                    }
                } eleIncidentClassification.AppendChild(eleSecRules);
                
                // Classifications section
                XmlElement eleClassifiers;
                // Left out when no binder is set; Parse treats a missing classifierData element as
                // no classifications.
                if (classifications_ != null)
                {
                    eleClassifiers = classifications_.ToXml(xDoc, securityDecision_.MonLevel);
                    eleIncidentClassification.AppendChild(eleClassifiers);
                }

                // Triggering inspection: the data items
                foreach (ItemData dataItm in Incident)
                {
                    // Data items go directly under the root, after the classification section, one
                    // element per item in list order.
                    XmlElement item = dataItm.ToXML(xDoc);
                    root.AppendChild(item);
                }

                return root;
            }
        }

        /// <summary>
        /// Version and missing-section checks throw FormatException, and a non-numeric version also
        /// gives FormatException from int.Parse. An unknown action, modifier or level name makes
        /// Enum.Parse throw ArgumentException instead.
        /// </summary>
        [Throws(typeof (System.FormatException), 
            "Thrown when the given xml is in an expected format")]
        public static IncidentInfo Parse(XmlElement incidentEle)
        {
            IncidentInfo _result = new IncidentInfo();

            string sVersion = XmlUtils.GetAttributeValue(incidentEle, Xml.VERSION_ATTR, true);
            int nVersion = int.Parse(sVersion);
            if (nVersion != XML_VERSION)
                throw new System.FormatException(
                    string.Format("Given version is unsupported: {0}", nVersion));

            XmlElement eleSecDecision = incidentEle[Xml.DECISION_TAG];
            if (eleSecDecision == null)
                throw new System.FormatException("The security decision element is missing!");

            _result.securityDecision_ = new SecurityDecision();
            // action
            string sAction = XmlUtils.GetAttributeValue(eleSecDecision, Xml.ACTION_ATTR, true);
            _result.securityDecision_.Action = (SecurityActions)System.Enum.Parse(
                typeof(SecurityActions), sAction);

            // modifier
            string sModifier = XmlUtils.GetAttributeValue(eleSecDecision, Xml.EVENT_ATTR, true);
            _result.securityDecision_.Events = (EventActions)System.Enum.Parse(
                typeof(EventActions), sModifier);

            // level
            string sLevel = XmlUtils.GetAttributeValue(eleSecDecision, Xml.MON_LEVEL_ATTR, true);
            _result.securityDecision_.MonLevel = (MonitoringLevels)System.Enum.Parse(
                typeof(MonitoringLevels), sLevel);

            _result.securityDecision_.Message = XmlUtils.GetAttributeValue(eleSecDecision, Xml.DESCRIPTION_ATTR, true);

            // Only the level's name is stored in the XML, so it is rebuilt with priority
            // int.MaxValue and a null template, which SensitivityLevel replaces with a default
            // DataLabelTemplate. Every parsed incident therefore reports priority int.MaxValue.
            _result.securityDecision_.SensitivityLevel = new SensitivityLevel(int.MaxValue,
                XmlUtils.GetAttributeValue(eleSecDecision, Xml.SENSITIVITY_LEVEL_ATTR, false), null);

            // Effective rules are optional: with no effectiveRules element the list is empty, not
            // null.
            _result.listEffectiveRules_ = new List<string>();
            XmlElement eleEffectiveRules = eleSecDecision[Xml.EFFECTIVE_RULES_TAG];
            if (eleEffectiveRules != null)
            {
                XmlNodeList listRuleRefs = eleEffectiveRules.SelectNodes(Xml.RULE_REF_TAG);
                if (listRuleRefs != null)
                {
                    foreach (XmlElement eleRuleRef in listRuleRefs)
                    {
                        string sDefRef = XmlUtils.GetAttributeValue(
                            eleRuleRef, Xml.RULE_DEF_ENTRY_ATTR, true);

                        _result.listEffectiveRules_.Add(sDefRef);
                    }
                }
            }

            // Unlike effective rules, the classification section and its securityRules child are
            // required, though securityRules may hold no entries.
            XmlElement eleClassification = incidentEle[Xml.INCIDENT_CLASSIFICATION_TAG];
            if (eleClassification == null)
                throw new System.FormatException("Classification xml section is missing!");

            {
                XmlElement eleSecRules = eleClassification[Xml.SECURITY_RULES_TAG];
                if (eleSecRules == null)
                    throw new System.FormatException("Security rules xml section is missing from the classification section!");

                _result.listTriggeredRules_ = new List<RuleTrace>();
                XmlNodeList ruleTraceSet = eleSecRules.SelectNodes("securityRule");
                foreach (XmlElement ruleTraceEle in ruleTraceSet)
                {
                    RuleTrace ruleTrace = RuleTrace.Parse(ruleTraceEle);
                    _result.listTriggeredRules_.Add(ruleTrace);
                }

                // classifierData is optional; when it is absent Classifications stays null, which
                // matches ToXml leaving it out for a null binder.
                XmlElement eleClassifications = eleClassification["classifierData"];
                if (eleClassifications != null)
                {
                    _result.classifications_ = ClassificationBinder.Parse(eleClassifications);
                }

                // At least one dataItem child of the root is required, so an incident whose item
                // list is empty can be written by ToXml but is rejected here.
                XmlNodeList listDataItems = incidentEle.SelectNodes("dataItem");
                if ((listDataItems == null) || (listDataItems.Count == 0))
                    throw new System.FormatException("The incident donesn't conatin any data items!");

                _result.incident_ = new List<ItemData>();
                foreach (XmlElement eleDataItem in listDataItems)
                {
                    ItemData dataItem = ItemData.Parse(eleDataItem);
                    _result.incident_.Add(dataItem);
                }

                return _result;
            }
        }
        #endregion
        #region Properties
        public SecurityDecision SecurityDecision
        {
            set { securityDecision_ = value; }
            get { return securityDecision_; }
        }
        /// <summary>
        /// The setter replaces the list reference; ToXml skips the section's entries when this is
        /// null.
        /// </summary>
        public List<RuleTrace> ListTriggeredRules
        {
            set { listTriggeredRules_ = value; }
            get { return listTriggeredRules_; }
        }
        /// <summary>
        /// Replacing the list after Channel has been read does not recompute the cached channel.
        /// </summary>
        public List<ItemData> Incident
        {
            set { incident_ = value; }
            get { return incident_; }
        }

        public List<string> ListEffectiveRules
        {
            set { listEffectiveRules_ = value; }
            get { return listEffectiveRules_; }
        }

        public IInspectionStatus InspectionStatus
        {
            get { return inspectionStatus_; }
        }

        public ClassificationBinder Classifications
        {
            get { return classifications_; }
            set { classifications_ = value; }
        }

        /// <summary>
        /// Takes the first value stored under the Channel key in the first item's Context and
        /// accepts it only if it names a Channels member. An empty item list, a missing key or an
        /// unknown name all give Unrecognized. Whatever result is reached, Unrecognized included,
        /// is cached on the first read.
        /// </summary>
        public Channels Channel
        {
            get
            {
                if (channel_ != null)
                    return channel_.Value;

                // Cached before the checks, so each early return below both reports and remembers
                // Unrecognized.
                channel_ = Channels.Unrecognized;

                if (incident_.Count == 0)
                    return channel_.Value;

                Context buf = incident_[0].Context;
                if (!buf.Contains("Channel"))
                    return channel_.Value;

                string sValeu = buf["Channel"][0];
                // Enum.IsDefined with a string matches member names only and is case-sensitive, so
                // a numeric string such as "1" or a name in different case gives Unrecognized.
                if (!System.Enum.IsDefined(typeof(Channels), sValeu))
                    return channel_.Value;

                channel_ = (Channels)System.Enum.Parse(typeof(Channels), sValeu);

                return channel_.Value;
            }
        }
        #endregion
    }
}
