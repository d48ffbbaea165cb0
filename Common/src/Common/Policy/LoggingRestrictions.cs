/*
 * Turns a restrict XML element into the fields of a logging restriction, exposes them as
 * properties, and writes them back to the same XML form. The typed constructor builds that XML and
 * passes it to the string constructor, so both ways of creating an instance go through the same
 * parsing. A legacy actions attribute is rewritten into the applyToLogs and applyToAlerts
 * attributes before those two flags are read.
 */
using System;
using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Data and logic for handling logging restriction - the time frames in which log entries should not be created.
	/// </summary>
	public class LoggingRestrictions
	{
		#region Members
		bool isEnabled_;
		bool applyToLogs_;
		bool applyToAlerts_;
		ScheduleTime from_;
		ScheduleTime to_;
		int maxDelayInSeconds_;
		#endregion // Members

		#region Constructor(s)
		/// <summary>
		/// Creates and initializes an instance from an existing rule.
		/// </summary>
		/// <param name="restrictions">The XML of an existing rule</param>
		public LoggingRestrictions(string restrictions)
		{
			ArgumentGuard.NotNull(restrictions, "restrictions");

			XmlDocument restrictionDoc = new XmlDocument();
			restrictionDoc.LoadXml(restrictions);
			XmlElement el = restrictionDoc.DocumentElement;
			
			// Boolean.Parse accepts "True" or "False" in any case, which matches what
			// bool.ToString writes in ToXmlFragment_, so the output can be read back.
			isEnabled_ = Boolean.Parse(el.GetAttributeValue("enabled", true));
			from_ = ScheduleTime.Parse(el.GetAttributeValue("from", true));
			to_ = ScheduleTime.Parse(el.GetAttributeValue("to", true));
			maxDelayInSeconds_ = Int32.Parse(el.GetAttributeValue("maxDelay", true));

			// Legacy Support - Change to new restrictions format
			if (el.GetAttributeValue("actions", false) != null)
			{
				// The legacy list is matched by substring against the enum names. For example,
				// "Log,Alert" sets both new attributes to "True", while "Log" alone sets
				// applyToAlerts to "False".
				string actions = el.GetAttributeValue("actions", true);
				el.SetAttributeValue("applyToLogs", actions.Contains(EventActions.Log.ToString()).ToString(), false);
				el.SetAttributeValue("applyToAlerts", actions.Contains(EventActions.Alert.ToString()).ToString(), false);
			}
			
			// This read must come after the legacy rewrite above, because an old-format rule only
			// gets these attributes from that rewrite.
			applyToLogs_ = Boolean.Parse(el.GetAttributeValue("applyToLogs", true));
			applyToAlerts_ = Boolean.Parse(el.GetAttributeValue("applyToAlerts", true));
		}

		/// <summary>
		/// The values are serialized and then parsed again, so ScheduleTime.ToString must produce
		/// text that ScheduleTime.Parse accepts.
		/// </summary>
		public LoggingRestrictions(
				bool isEnabled,
				bool applyToLogs,
				bool applyToAlerts,
				ScheduleTime from,
				ScheduleTime to,
				int maxDelayInSeconds)
			: this(ToXmlFragment_(isEnabled, applyToLogs, applyToAlerts, from, to, maxDelayInSeconds))
		{
		}
		#endregion // Constructor(s)

		#region Properties
		public bool IsEnabled
		{
			get { return isEnabled_; }
			set { isEnabled_ = value; }
		}

		public bool ApplyToLogs
		{
			get { return applyToLogs_; }
			set { applyToLogs_ = value; }
		}

		public bool ApplyToAlerts
		{
			get { return applyToAlerts_; }
			set { applyToAlerts_ = value; }
		}

		public ScheduleTime From
		{
			get { return from_; }
			set 
			{
				ArgumentGuard.NotNull(value, "From");

				from_ = value; 
			}
		}

		public ScheduleTime To
		{
			get { return to_; }
			set
			{
				ArgumentGuard.NotNull(value, "To");

				to_ = value;
			}
		}

		public int MaxDelayInSeconds
		{
			get { return maxDelayInSeconds_; }
			set { maxDelayInSeconds_ = value; }
		}
		#endregion // Properties

		#region Public methods
		/// <summary>
		/// Creates an XML fragment from the current instance
		/// </summary>
		/// <returns>An XML fragment that represents the current policy block</returns>
		public override string ToString()
		{
			return ToXmlFragment_(isEnabled_, applyToLogs_, applyToAlerts_, from_, to_, maxDelayInSeconds_);
		}
		#endregion // Public methods

		#region Local support methods
		/// <summary>
		/// Writes only the new attribute format and never writes actions, so the legacy branch does
		/// not run on this output.
		/// </summary>
		private static string ToXmlFragment_(bool isEnabled, bool applyToLogs, bool applyToAlerts, ScheduleTime from, ScheduleTime to, int maxDelayInSeconds)
		{
			XmlDocument xmlConfig = new XmlDocument();
			XmlElement el = xmlConfig.CreateElement("restrict");
			xmlConfig.AppendChild(el);

			el.SetAttributeValue("enabled", isEnabled.ToString(), false);
			el.SetAttributeValue("applyToLogs", applyToLogs.ToString(), false);
			el.SetAttributeValue("applyToAlerts", applyToAlerts.ToString(), false);
			el.SetAttributeValue("from", from.ToString(), false);
			el.SetAttributeValue("to", to.ToString(), false);
			el.SetAttributeValue("maxDelay", maxDelayInSeconds.ToString(), false);

			return el.ToString(true);
		}
		#endregion // Local support methods

		#region Local support classes
		public static class Xml
		{
			/// <summary>
			/// The constructor uses these names as literals, so any change here must also be made
			/// there.
			/// </summary>
			public const string ATTR_APPLY_TO_LOGS = "applyToLogs";
			public const string ATTR_APPLY_TO_ALERTS = "applyToAlerts";
		}
		#endregion // Local support classes
	}
}
