/*
 * Records what to do with inspected data under a security rule: the action, event and monitoring
 * levels, a user-facing message and the items and classifications that matched. The default
 * constructor starts from NotDefined values, empty strings and empty lists, and the rule-based
 * constructors overwrite only what the rule supplies.
 */
using Caltavex.Common.Messaging;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using System;
using System.Collections.Generic;

namespace Caltavex.Common.DataInspector
{
	public class SecurityDecision
	{
		public SecurityDecision()
		{
			Action = SecurityActions.NotDefined;
			Events = EventActions.NotDefined;
			MonLevel = MonitoringLevels.NotDefined;
			Message = string.Empty;
			RelevantItems = new List<int>();
			ClassificationsMatched = string.Empty;
			DataModifications = new List<IDataModificationRequest>();
		}

		/// <summary>
		/// Uses the rule's own action; the overload below lets a caller put a different action in
		/// its place.
		/// </summary>
		public SecurityDecision(DataSecurityRule securityRule) : this(securityRule, securityRule.Action)
		{

		}
		public SecurityDecision(DataSecurityRule securityRule, SecurityActions overridenAction)
			:this()
		{
			Action = overridenAction;
			Events = securityRule.EventAction;
			MonLevel = securityRule.MonitoringLevel;
			// Message stays empty unless the rule carries a message whose layout says to show it,
			// and then only its public text is copied.
			if (securityRule.Message != null)
			{
				MessageCenterLayout layout = new MessageCenterLayout(securityRule.Message);
				if (layout.ShowMessage)
				{
					Message = securityRule.Message.PublicInfo;
				}
			}
		}
		public SecurityActions Action { get; set; }
		public EventActions Events { get; set; }
		public MonitoringLevels MonLevel { get; set; }
		public string Message { get; set; }
		public bool DataLabelingRequired { get; set; }
		public List<IDataModificationRequest> DataModifications { get; set; }

		public SensitivityLevel SensitivityLevel { get; set; }
		public string ClassificationsMatched { get; set; }
		public ICollection<int> RelevantItems { get; set; }
	}

}
