using System;
using System.Xml;

using Caltavex.Utils.Xml;
using Caltavex.Utils.Exceptions;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
	/// <summary>
	/// Internal Use only.
	/// </summary>
	public class LegacyDataSecurityRule: BaseRule
	{
		#region XML attributes constants

		/// <summary>
		/// Holds the XML attributes names.
		/// </summary>
		public abstract class XmlAttributes
		{
			/// <summary>
			/// These names are the stored XML format. Renaming one stops existing policy files from
			/// matching on read.
			/// </summary>
			public const string TAG_RULE = "sr";
			public const string ATTR_ACTION = "action";
			public const string ATTR_EVENT_ACTION = "monitorAction";
			public const string ATTR_MON_LEVEL = "monitorLevel";
			public const string ATTR_EVENT_ACTION_PROCEED = "proceedMonAction";
			public const string ATTR_MON_LEVEL_PROCEED = "proceedMonLevel";
			public const string ATTR_EVENT_ACTION_ABORT = "abortMonAction";
			public const string ATTR_MON_LEVEL_ABORT = "abortMonLevel";
			public const string ATTR_POLICY = "policy";
			public const string ATTR_WEIGHT = "weight";
		}
		#endregion XML attributes constants

		/// <summary>
		/// Current version of this type.
		/// </summary>
		public static readonly int Version = 1;

		#region members

		private ComplexPredicate pred_;
		private DefItem message_;
		private DataStamp dataStamp_;
		private DefItem messageOnAskUserProceed_;

		private string policyName_;

		private MonitoringLevels monitoringLevelOnUserAbort_;
		private EventActions eventActionOnUserAbort_;
		private MonitoringLevels monitoringLevelOnUserProceed_;
		private EventActions eventActionOnUserProceed_;
		private MonitoringLevels monitoringLevel_;
		private EventActions eventAction_;
		private SecurityActions action_;
		private int weight_;
		#endregion members

		/// <summary>
		/// Value constructor.
		/// </summary>
		/// <param name="item">DefItem instance</param>
		public LegacyDataSecurityRule(DefItem item)
			: base(item) { }

		/// <summary>
		/// Value constructor.
		/// </summary>
		/// <param name="def">PolicyDefinition instance</param>
		public LegacyDataSecurityRule(PolicyDefinition def)
			: base(def) { }

		/// <summary>
		/// Copy Constructor.
		/// </summary>
		/// <param name="copyObject">LegacyDataSecurityRule instace to copy.</param>
		/// <param name="keepId">If true - clone will keep the id of copyObject.</param>
		protected LegacyDataSecurityRule(LegacyDataSecurityRule copyObject, bool keepId)
			: base(copyObject, keepId)
		{}

		/// <summary>
		/// Overrides: BaseRule.Clone()
		/// </summary>
		public override object Clone(bool keepId)
		{
			return new LegacyDataSecurityRule(this, keepId);
		}

		#region Props

		/// <summary>
		/// Type of the rule. 
		/// </summary>
		public override RuleTypes Type
		{
			get { return RuleTypes.DataSecurity; }
		}

		/// <summary>
		/// Indicates which security action to take if member of this rule.
		/// </summary>
		public SecurityActions Action
		{
			get{ return action_;  }
			// Every setter pushes the change into the DefItem at once, so each assignment triggers
			// a full commit.
			set{ action_ = value; ToDefItem(); }	
		}

		
		/// <summary>
		/// Indicates whether logging is required if member of this rule.
		/// </summary>
		public EventActions EventAction
		{
			get{ return eventAction_; }
			set{ eventAction_ = value; ToDefItem();	}
		}

		/// <summary>
		/// Indicates whether monitoring is required if member of this rule.
		/// </summary>
		public MonitoringLevels MonitoringLevel
		{
			get{ return monitoringLevel_; }
			set{ monitoringLevel_ = value; ToDefItem(); }
		}

		/// <summary>
		/// Indicates whether logging is required if the user was asked and decided to proceed. 
		/// </summary>
		public EventActions EventActionOnUserProceed
		{
			get{ return eventActionOnUserProceed_; }
			set{ eventActionOnUserProceed_ = value; ToDefItem();	}
		}

		/// <summary>
		/// Indicates whether monitoring is required if the user was asked and decided to proceed. 
		/// </summary>
		public MonitoringLevels MonitoringLevelOnUserProceed
		{
			get{ return monitoringLevelOnUserProceed_; }
			set{ monitoringLevelOnUserProceed_ = value; ToDefItem(); }
		}

		/// <summary>
		/// Indicates whether logging is required if if the user was asked and decided NOT to proceed.
		/// </summary>
		public EventActions EventActionOnUserAbort
		{
			get{ return eventActionOnUserAbort_; }
			set{ eventActionOnUserAbort_ = value; ToDefItem();	}
		}

		/// <summary>
		/// Indicates whether monitoring is required if if the user was asked and decided NOT to proceed. 
		/// </summary>
		public MonitoringLevels MonitoringLevelOnUserAbort
		{
			get{ return monitoringLevelOnUserAbort_; }
			set{ monitoringLevelOnUserAbort_ = value; ToDefItem(); }
		}

		/// <summary>
		/// Indicates which message to display when a user is asked and decided to proceed.
		/// </summary>
		public DefItem MessageOnUserProceed
		{
			get{ return messageOnAskUserProceed_; }
			set{ messageOnAskUserProceed_ = value;  ToDefItem(); }
		}

		/// <summary>
		/// Indicates which message to display when the Action is Deny or Ask User.
		/// </summary>
		public DefItem Message
		{
			get{ return message_; }
			set{ message_ = value;  ToDefItem(); }
		}

		/// <summary>
		/// Indicates which watermark should be removed when in CD. If null, Data monitoring doesn't change the watermark
		/// </summary>
		public DataStamp DataStamp
		{
			get{ return dataStamp_; }
			set{ dataStamp_ = value;  ToDefItem(); }
		}

		/// <summary>
		/// Indicates the name of the policy this rules belongs to.
		/// </summary>
		public string PolicyName
		{
			get{ return policyName_; }
			set
			{
				// Null is rejected, but an empty name is allowed. InitDefaults_ sets the name to
				// string.Empty.
				if (value == null)
					throw new System.ArgumentNullException("value");
				policyName_ = value;  
				ToDefItem(); 
			}
		}

		/// <summary>
		/// Indicates the Predicate that the rule should test on the files.
		/// </summary>
		public ComplexPredicate Predicate
		{
			get{ return pred_; }
			set{ pred_ = value; ToDefItem();  }
		}

        /// <summary>
        /// The weight of the rule. It is always written to XML. It is read only when present and
        /// defaults to 0.
        /// </summary>
        public int Weight
        {
            get { return weight_; }
            set { weight_ = value; ToDefItem(); }
        }

        #endregion Props

		#region Overrides

		/// <summary>
		/// Overrides: BaseRule.RuleXmlTag.
		/// </summary>
		protected override string RuleXmlTag
		{
			// The rule is stored as an <sr> element, which InitFromXml_ and WriteToXml_ treat as
			// the document root.
			get { return XmlAttributes.TAG_RULE; }
		}

		/// <summary>
		/// Overrides: BaseRule.FillChildrenFromDefItem_.
		/// </summary>
		protected override void FillChildrenFromDefItem_()
		{
			try
			{
				// If the predicate child is missing or cannot be used, the catch below rethrows
				// the failure as SOperationAbortedException with ARGUMENT_OUT_OF_RANGE.
				DefItem predItem = defItem_.Children["predicate"] as DefItem;

				pred_ = new ComplexPredicate(predItem);
			
				// Optional children that are absent reset their field to null, so refilling from
				// another DefItem leaves no stale message or stamp.
				if (defItem_.Children.ContainsKey("message"))
					message_ = defItem_.Children["message"] as DefItem;
				else
					message_ = null;

				if (defItem_.Children.ContainsKey("messageOnAskUserProceed"))
					messageOnAskUserProceed_ = defItem_.Children["messageOnAskUserProceed"] as DefItem;
				else
					messageOnAskUserProceed_ = null;

				if (defItem_.Children.ContainsKey("dataStamping"))
					dataStamp_ = new DataStamp(defItem_.Children["dataStamping"] as DefItem);
				else
					dataStamp_ = null;
			}
			catch(Exception ex)
			{  
				// either 'predicate not found or cast failed  
				throw SOperationAbortedException.FromException( ex, Utils.Exceptions.Errors.ARGUMENT_OUT_OF_RANGE, 
					"The DefItem doesn't contain the proper child elements. " +
					"LegacyDataSecurityRule initialization failed");
			}
		}

		/// <summary>
		/// Overrides: BaseRule.CommitToDefItem.
		/// </summary>
		protected override void CommitToDefItem_()
		{
			// Clearing first means a child whose field is now null is dropped from the DefItem
			// rather than left over from an earlier commit.
			defItem_.Children.Clear();

            if (pred_ != null)
				defItem_.Children["predicate"] = pred_.ToDefItem();

			if (message_ != null)
				defItem_.Children["message"] = message_;

			if (messageOnAskUserProceed_ != null)
				defItem_.Children["messageOnAskUserProceed"] = messageOnAskUserProceed_;

			if (dataStamp_ != null)
				defItem_.Children["dataStamping"] = dataStamp_.ToDefItem();

			// Value is set after the children are rebuilt, so it reflects the state just
			// committed.
			defItem_.Value = ToString();	// string representation of this
		}

		/// <summary>
		/// Overrides: BaseRule.InitFromXml.
		/// </summary>
		/// <param name="baseXml">The XmlDocument which holds the whole policy file</param>
		protected override void InitFromXml_(XmlDocument baseXml)
		{
			// the root element in this case is the <sr ...> 
			action_ = (SecurityActions) Enum.Parse(typeof(SecurityActions), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_ACTION, true), true);

			// Enum values are read with Enum.Parse, ignoring case. A name or a number is accepted.
			// Any other text throws.
			eventAction_ = (EventActions) Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION, true), true);

			monitoringLevel_ = (MonitoringLevels) Enum.Parse(typeof(MonitoringLevels), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL, true), true);

			// The proceed and abort attributes fall back to the numeric value of NotDefined when
			// missing. This lets rule XML that lacks them still load. Enum.Parse accepts this
			// number just as it accepts the numbers written by WriteToXml_.
			eventActionOnUserProceed_ = (EventActions) Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION_PROCEED, Convert.ToInt64(EventActions.NotDefined).ToString(), false), true);

			monitoringLevelOnUserProceed_ = (MonitoringLevels) Enum.Parse(typeof(MonitoringLevels), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL_PROCEED, Convert.ToInt64(MonitoringLevels.NotDefined).ToString(), false), true);

			eventActionOnUserAbort_ = (EventActions) Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION_ABORT, Convert.ToInt64(EventActions.NotDefined).ToString(), false), true);

			monitoringLevelOnUserAbort_ = (MonitoringLevels) Enum.Parse(typeof(MonitoringLevels), XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL_ABORT, Convert.ToInt64(MonitoringLevels.NotDefined).ToString(), false), true);

			// A null default is passed for the policy attribute.
			policyName_ = XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_POLICY, null, true);

			// The weight attribute is optional. When it is absent or empty, weight_ keeps whatever
			// value it already held. Convert.ToInt32 throws on non-numeric text or on values
			// outside the int range.
			string weightString = XmlUtils.GetAttributeValue(baseXml.DocumentElement, XmlAttributes.ATTR_WEIGHT, false);
            if (!string.IsNullOrEmpty(weightString))
            {
                weight_ = Convert.ToInt32(weightString);
            }
		}

		/// <summary>
		/// Overrides: BaseRule.WriteToXml.
		/// </summary>
		/// <param name="baseXml">XmlDocument which contains the XML for this rule</param>
		protected override void WriteToXml_(XmlDocument baseXml)
		{
			// the root element in this case is the <sr ...>
			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_ACTION, Convert.ToInt64(action_).ToString(), false);

			// Enum values are written as their Int64 numbers, not their names. InitFromXml_ reads
			// them back through Enum.Parse.
			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION, Convert.ToInt64(eventAction_).ToString(), false);

			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL, Convert.ToInt64(monitoringLevel_).ToString(), false);
			
			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION_PROCEED, Convert.ToInt64(eventActionOnUserProceed_).ToString(), false);

			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL_PROCEED, Convert.ToInt64(monitoringLevelOnUserProceed_).ToString(), false);

			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_EVENT_ACTION_ABORT, Convert.ToInt64(eventActionOnUserAbort_).ToString(), false);

			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_MON_LEVEL_ABORT, Convert.ToInt64(monitoringLevelOnUserAbort_).ToString(), false);

			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_POLICY, XmlUtils.XmlEscape(policyName_), false);

			XmlUtils.SetAttributeValue( baseXml.DocumentElement, XmlAttributes.ATTR_WEIGHT, Convert.ToString(weight_), false);
		}

		/// <summary>
		/// Overrides: BaseRule.InitDefaults.
		/// </summary>
		protected override void InitDefaults_()
		{
			// Every action, logging and monitoring choice starts as NotDefined. The proceed and
			// abort pairs use NotDefined as their default on read.
			action_ = SecurityActions.NotDefined;
			eventAction_ = EventActions.NotDefined;
			monitoringLevel_ = MonitoringLevels.NotDefined;
			eventActionOnUserProceed_ = EventActions.NotDefined;
			monitoringLevelOnUserProceed_ = MonitoringLevels.NotDefined;
			eventActionOnUserAbort_ = EventActions.NotDefined;
			monitoringLevelOnUserAbort_ = MonitoringLevels.NotDefined;
			// The empty name keeps the null check in the PolicyName setter satisfied for a freshly
			// defaulted rule.
			policyName_ = string.Empty;
			weight_ = 0;
		}

		/// <summary>
		/// Get the type version.
		/// </summary>
		protected override int Version_
		{
			get{ return Version; }
		}

		#endregion Overrides
	}
}
