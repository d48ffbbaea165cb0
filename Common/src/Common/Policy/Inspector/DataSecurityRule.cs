using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Inspector
{
    /// <summary>
    /// class representing a policy rule, the main data structure in all policies
    /// </summary>
    public class DataSecurityRule : BaseRule
    {
        /// <summary>
        /// version number of represented by this class
        /// </summary>
        public readonly static int Version = 1;

        /// <summary>
        /// additional format of the rule type element in Xml
        /// </summary>
        public abstract class XmlAttributes
        {
            /// <summary>
            /// name of XML element used to represent a data security rule
            /// </summary>
            public const string TAG_RULE = "sr";
            /// <summary>
            /// name of XML element used to represent the rule action
            /// </summary>
            public const string ATTR_ACTION = "action";
            /// <summary>
            /// name of XML element used to represent the rule event action
            /// </summary>
            public const string ATTR_EVENT_ACTION = "monitorAction";
            /// <summary>
            /// name of XML element used to represent the monitor Level
            /// </summary>
            public const string ATTR_MON_LEVEL = "monitorLevel";
            /// <summary>
            /// name of XML element used to represent the rule policy
            /// </summary>
            public const string ATTR_POLICY = "policy";
            /// <summary>
            /// name of XML element used to represent the rule weight
            /// </summary>
            public const string ATTR_WEIGHT = "weight";
            /// <summary>
            /// name of XML element used to represent the rule data label
            /// </summary>
            public const string ATTR_DATA_LABEL = "dataLabel";
        }

        #region variables

        /// <summary>
        /// a complex predicate that represents this rule 
        /// </summary>
        private ComplexPredicate pred_;
        /// <summary>
        /// message def item for notifications
        /// </summary>
        private DefItem message_;
        /// <summary>
        /// The policy name
        /// </summary>
        private string policyName_;
        /// <summary>
        /// Monitoring level (i.e. local-only / serve-only / local*server)
        /// </summary>
        private MonitoringLevels monitoringLevel_;
        /// <summary>
        /// The rule event action (i.e. quiet mode / alert mode)
        /// </summary>
        private EventActions eventAction_;
        /// <summary>
        /// The rule action (i.e. block,report,allow,disable)
        /// </summary>
        private SecurityActions action_;
        /// <summary>
        /// <para>The rule weight for lan-sync transmission</para>
        /// <para>value range: 0 to 10</para>
        /// </summary>
        private int weight_;
        /// <summary>
        /// The label for the data
        /// </summary>
        private DataLabeling? dataLabel_;

        #endregion

        #region CTR'S

        /// <summary>
        /// Constructor that copies an XML definition into an object
        /// </summary>
        /// <param name="item">the item storing the definition</param>
        public DataSecurityRule(DefItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Constructor that copies a policy definition into an object  
        /// </summary>
        /// <param name="def">the policy definition</param>
        public DataSecurityRule(PolicyDefinition def)
            : base(def)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyObject">The Object to be copied</param>
        /// <param name="keepId">Copy Id - If true, both objects will have the same ID</param>
        protected DataSecurityRule(DataSecurityRule copyObject, bool keepId) :
            base(copyObject, keepId)
        {
        }

        #endregion

        /// <summary>
        /// does a full copy of the rule, including the def item
        /// </summary>
        /// <param name="keepId">when copying a rule, whether to maintain the ID</param>
        public override object Clone(bool keepId)
        {
            // Construction goes through the protected copy constructor; keepId decides whether the
            // copy keeps this rule's ID.
            return new DataSecurityRule(this, keepId);
        }

        /// <summary>
        /// returns Data-control rule type
        /// </summary>
        public override RuleTypes Type
        {
            get
            {
                return RuleTypes.DataSecurity;
            }
        }

        /// <summary>
        /// gets or sets rule action
        /// </summary>
        public SecurityActions Action
        {
            get
            {
                return action_;
            }
            set
            {
                action_ = value;
                //refresh
                ToDefItem();
            }
        }

        /// <summary>
        /// gets or sets rule event action
        /// </summary>
        public EventActions EventAction
        {
            get
            {
                return eventAction_;
            }
            set
            {
                eventAction_ = value;
                //refresh
                ToDefItem();
            }
        }

        /// <summary>
        /// gets or sets rule monitor level
        /// </summary>
        public MonitoringLevels MonitoringLevel
        {
            get
            {
                return monitoringLevel_;
            }
            set
            {
                monitoringLevel_ = value;
                //refresh
                ToDefItem();
            }
        }

        /// <summary>
        /// gets or sets a message to be shown to a user on email/copy transaction
        /// </summary>
        public DefItem Message
        {
            get
            {
                return message_;
            }
            set
            {
                message_ = value;
                //refresh
                ToDefItem();
            }
        }

        /// <summary>
        /// gets or sets the policy name
        /// </summary>
        public string PolicyName
        {
            get
            {
                return policyName_;
            }
            set
            {
                // Null is rejected here. An empty string is accepted and is the default set by
                // InitDefaults_.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                policyName_ = value;
                //refresh
                ToDefItem();
            }
        }

        /// <summary>
        /// gets or sets the complex predicate belonging to this rule
        /// </summary>
        public ComplexPredicate Predicate
        {
            get
            {
                return pred_;
            }
            set
            {
                pred_ = value;

                ToDefItem();
            }
        }

        /// <summary>
        /// Sync weight, written as decimal text and 0 by default. Every set rebuilds the def item.
        /// </summary>
        public int Weight
        {
            get { return weight_; }
            set
            {
                weight_ = value;
                ToDefItem();
            }
        }

        /// <summary>
        /// Null means no dataLabel attribute is written. Every set rebuilds the def item.
        /// </summary>
        public DataLabeling? DataLabel
        {
            get { return dataLabel_; }
            set
            {
                dataLabel_ = value;
                ToDefItem();
            }
        }

        /// <summary>
        /// returns Data-control rule tag
        /// </summary>
        protected override string RuleXmlTag
        {
            get { return XmlAttributes.TAG_RULE; }
        }
        
        /// <summary>
        /// retrieves rule details out of def-item 
        /// </summary>
        protected override void FillChildrenFromDefItem_()
        {
            try
            {
                // A missing "predicate" child, a child that is not a DefItem, or a failure inside
                // ComplexPredicate all surface through the catch below as OS_OpInvalidFormat.
                DefItem predDefItem = (defItem_.Children["predicate"]) as DefItem;
                pred_ = new ComplexPredicate(predDefItem);
                if (defItem_.Children.ContainsKey("message") == true)
                {
                    message_ = (defItem_.Children["message"]) as DefItem;
                }
                else
                {
                    // The message is cleared explicitly so that refilling from a def item without
                    // a message drops one kept from an earlier fill.
                    message_ = null;
                }
            }
            catch (Exception e)
            {
                throw SOperationAbortedException.FromException(e, Errors.OS_OpInvalidFormat,
                    "The DefItem doesn't contain the proper child elements. " +
                    "DataSecurityRule initialization failed");
            }
        }

        /// <summary>
        /// copies changes to values/definitions in this object into the defItem
        /// </summary>
        protected override void CommitToDefItem_()
        {
            // Children are cleared first, so a predicate or message that has since become null
            // does not linger as a stale child.
            defItem_.Children.Clear();
            if (pred_ != null)
            {
                defItem_.Children["predicate"] = pred_.ToDefItem();
            }

            if (message_ != null)
            {
                defItem_.Children["message"] = message_;
            }

            // The value is set after the children are rebuilt.
            defItem_.Value = ToString();
        }

        /// <summary>
        /// Reads the rule fields from attributes of the document element. The action, event action
        /// and monitoring level attributes are parsed as enums.
        /// </summary>
        protected override void InitFromXml_(System.Xml.XmlDocument baseXml)
        {
            // Enum.Parse accepts the numeric text that WriteToXml_ writes as well as member names,
            // ignoring case, so "2" reads back as the member whose value is 2. A value that is not
            // numeric and not a member name throws ArgumentException.
            action_ = (SecurityActions)Enum.Parse(typeof(SecurityActions), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_ACTION, true), true);
            eventAction_ = (EventActions)Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION, true), true);
            monitoringLevel_ = (MonitoringLevels)Enum.Parse(typeof(MonitoringLevels), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL, true), true);
            policyName_ = XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_POLICY, null, true);
            string weight = XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_WEIGHT, false);
            if (!String.IsNullOrEmpty(weight))
            {
                // Convert.ToInt32 throws FormatException on text that is not numeric. If the
                // attribute is absent or empty, weight_ keeps the value it already had.
                weight_ = Convert.ToInt32(weight);
            }
            string dataLabel = XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_DATA_LABEL, false);
            // If the attribute is absent or empty, dataLabel_ keeps the value it already had.
            if (!String.IsNullOrEmpty(dataLabel))
            {
                // This parse is case-sensitive, unlike the ones above. The label is written by
                // name through Convert.ToString, so the round trip goes by member name rather than
                // by number.
                dataLabel_ = (DataLabeling) Enum.Parse(typeof(DataLabeling), dataLabel);
            }
        }

        /// <summary>
        /// Writes the rule fields as attributes of the document element.
        /// </summary>
        protected override void WriteToXml_(System.Xml.XmlDocument baseXml)
        {
            // Action, event action and monitoring level are stored as their integer values;
            // Convert.ToInt64 handles any underlying enum type. InitFromXml_ parses these numbers
            // back.
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_ACTION, Convert.ToInt64(action_).ToString(), false);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION, Convert.ToInt64(eventAction_).ToString(), false);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL, Convert.ToInt64(monitoringLevel_).ToString(), false);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_POLICY, XmlUtils.XmlEscape(policyName_), false);
            XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_WEIGHT, Convert.ToString(weight_), false);
            // A null label leaves out the attribute entirely. Note that the defaults set
            // dataLabel_ to NotDefined, not null, so the attribute is written unless the label was
            // explicitly set to null.
            if (dataLabel_ != null)
            {
                XmlUtils.SetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_DATA_LABEL, Convert.ToString(dataLabel_), false);
            }
        }

        /// <summary>
        /// NotDefined is used for every enum field, including the data label.
        /// </summary>
        protected override void InitDefaults_()
        {
            action_ = SecurityActions.NotDefined;
            eventAction_ = EventActions.NotDefined;
            monitoringLevel_ = MonitoringLevels.NotDefined;
            policyName_ = String.Empty;
            weight_ = 0;
            dataLabel_ = DataLabeling.NotDefined;
        }

        protected override int Version_
        {
            get { return Version; }
        }
    }

    /// <summary>
    /// Application-control rule. It holds an action and event action for each
    /// ApplicationPermissions value that has one, and stores them as "prm" child elements.
    /// </summary>
    public class ApplicationSecurityRule : BaseRule
    {
        public readonly static int Version = 1;

        public abstract class XmlAttributes
        {

            /// <summary>
            /// name of XML element used to represent an application rule
            /// </summary>
            public const string TAG_RULE = "ar";

            /// <summary>
            /// name of XML element used to represent an access permission
            /// </summary>
            public const string TAG_PERMISSION = "prm";

            /// <summary>
            /// name of XML element used to represent an application
            /// </summary>
            public const string ATTR_APPLICATION = "app";

            /// <summary>
            /// name of XML element used to represent the rule action
            /// </summary>
            public const string ATTR_ACTION = "action";

            /// <summary>
            /// name of XML element used to represent the rule event action
            /// </summary>
            public const string ATTR_EVENT_ACTION = "mod";

            /// <summary>
            /// name of XML element used to represent the permission type
            /// </summary>
            public const string ATTR_PERMISSION_NAME = "name";
        }

        #region variables
        
        /// <summary>
        /// dictionary of permissions of this rule, where the key is the ApplicationPermissions, and the value is a key-value pair composed of a SecurityAction and EventAction, respectively
        /// </summary>
        private Dictionary<ApplicationPermissions, KeyValuePair<SecurityActions, EventActions>> permissions_;

        #endregion

        #region CTR'S

        /// <summary>
        /// Constructor that copies an XML definition into an object
        /// </summary>
        /// <param name="item">the item storing the definition</param>
        public ApplicationSecurityRule(DefItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Constructor that copies a policy definition into an object  
        /// </summary>
        /// <param name="def">the policy definition</param>
        public ApplicationSecurityRule(PolicyDefinition def)
            : base(def)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyObject">The Object to be copied</param>
        /// <param name="keepId">Copy Id - If true, both objects will have the same ID</param>
        protected ApplicationSecurityRule(ApplicationSecurityRule copyObject, bool keepId) :
            base(copyObject, keepId)
        {
        }
        #endregion

        /// <summary>
        /// sets the security action and event action for a certin permission type
        /// </summary>
        /// <param name="permission">the permission type</param>
        /// <param name="action">the security action</param>
        /// <param name="modifiers">the event action</param>
        public void SetPermission(ApplicationPermissions permission, SecurityActions action, EventActions modifiers)
        {
            // The indexer replaces any existing entry for the permission or adds a new one. The
            // def item is then rebuilt so it matches.
            permissions_[permission] = new KeyValuePair<SecurityActions, EventActions>(action, modifiers);
            ToDefItem();
        }

        /// <summary>
        /// gets the security action and event action for a certain permission type
        /// </summary>
        /// <param name="permission">the permission type</param>
        /// <param name="action">an out param holding the security action, default is SecurityActions.Block</param>
        /// <param name="modifiers">an out param holding the event action, default is EventActions.Ignore</param>
        /// <returns>true if permission type is defined, false if no action was found for this permission type</returns>
        public bool GetPermission(ApplicationPermissions permission, out SecurityActions action, out EventActions modifiers)
        {
            // The out values are assigned before the lookup, so Block and Ignore are what a caller
            // gets whenever false is returned.
            action = SecurityActions.Block;
            modifiers = EventActions.Ignore;
            if (!permissions_.ContainsKey(permission))
            {
                return false;
            }
            KeyValuePair<SecurityActions, EventActions> value = permissions_[permission];
            action = value.Key;
            modifiers = value.Value;
            return true;
        }

        /// <summary>
        /// does a full copy of the rule, including the def item
        /// </summary>
        /// <param name="keepId">when copying a rule, whether to maintain the ID</param>
        public override object Clone(bool keepId)
        {
            // Construction goes through the protected copy constructor; keepId decides whether the
            // copy keeps this rule's ID.
            return new ApplicationSecurityRule(this, keepId);
        }

        /// <summary>
        /// returns Application-Control rule type
        /// </summary>
        public override RuleTypes Type
        {
            get
            {
                return RuleTypes.AppSecurity;
            }
        }

        /// <summary>
        /// returns Application-Control rule tag
        /// </summary>
        protected override string RuleXmlTag
        {
            get { return XmlAttributes.TAG_RULE; }
        }

        /// <summary>
        /// retrieves rule details out of def-item 
        /// </summary>
        protected override void FillChildrenFromDefItem_()
        {
            //nothing in this version to import
        }

        /// <summary>
        /// copies changes to values/definitions in this object into the defItem
        /// </summary>
        protected override void CommitToDefItem_()
        {
            // update value
            defItem_.Value = ToString();
        }

        protected override void InitFromXml_(System.Xml.XmlDocument baseXml)
        {
            // Starts a fresh dictionary, so entries from before are discarded. Only enum members
            // that have a "prm" element with a matching name are loaded; elements naming anything
            // else are ignored.
            permissions_ = new Dictionary<ApplicationPermissions, KeyValuePair<SecurityActions, EventActions>>();
            foreach (ApplicationPermissions perm in Enum.GetValues(typeof(ApplicationPermissions)))
            {
                XmlElement permissionElement = XmlUtils.GetFirstMatchingChildXmlElement(baseXml.DocumentElement, XmlAttributes.TAG_PERMISSION, XmlAttributes.ATTR_PERMISSION_NAME, perm.ToString(), false);
                if (permissionElement != null)
                {
                    // Both attributes are parsed ignoring case. WriteToXml_ writes them as member
                    // names.
                    SecurityActions act = (SecurityActions)Enum.Parse(typeof(SecurityActions), XmlUtils.GetAttributeValue(permissionElement, XmlAttributes.ATTR_ACTION, true), true);
                    EventActions mod = (EventActions)Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(permissionElement, XmlAttributes.ATTR_EVENT_ACTION, true), true);
                    permissions_.Add(perm, new KeyValuePair<SecurityActions, EventActions>(act, mod));
                }
            }
        }

        protected override void WriteToXml_(System.Xml.XmlDocument baseXml)
        {
            // Unlike DataSecurityRule, actions here are written as member names. An existing "prm"
            // element for the permission is updated in place; otherwise a new one is appended.
            // Elements for permissions not in the dictionary are left untouched.
            foreach (ApplicationPermissions perm in permissions_.Keys)
            {
                KeyValuePair<SecurityActions, EventActions> value = permissions_[perm];
                XmlElement permissionElement = XmlUtils.GetFirstMatchingChildXmlElement(baseXml.DocumentElement, XmlAttributes.TAG_PERMISSION, XmlAttributes.ATTR_PERMISSION_NAME, perm.ToString(), false);
                if (permissionElement != null)
                {
                    XmlUtils.SetAttributeValue(permissionElement, XmlAttributes.ATTR_ACTION, value.Key.ToString(), true);
                    XmlUtils.SetAttributeValue(permissionElement, XmlAttributes.ATTR_EVENT_ACTION, value.Value.ToString(), true);
                }
                else
                {
                    // The element is created from baseXml so it belongs to that document;
                    // XmlNode.AppendChild throws ArgumentException for a node from another
                    // document.
                    permissionElement = baseXml.CreateElement(XmlAttributes.TAG_PERMISSION);
                    XmlUtils.SetAttributeValue(permissionElement, XmlAttributes.ATTR_PERMISSION_NAME, perm.ToString(), false);
                    XmlUtils.SetAttributeValue(permissionElement, XmlAttributes.ATTR_ACTION, value.Key.ToString(), false);
                    XmlUtils.SetAttributeValue(permissionElement, XmlAttributes.ATTR_EVENT_ACTION, value.Value.ToString(), false);
                    baseXml.DocumentElement.AppendChild(permissionElement);
                }
            }
        }

        protected override void InitDefaults_()
        {
            // With an empty dictionary, GetPermission returns false for every permission until
            // SetPermission or InitFromXml_ fills it.
            permissions_ = new Dictionary<ApplicationPermissions, KeyValuePair<SecurityActions, EventActions>>();
        }

        protected override int Version_
        {
            get { return Version; }
        }
    }
}
