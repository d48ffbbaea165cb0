/*
 * Exposes three discovery policy options as typed properties over string attributes kept by
 * BasePolicyBodySettings; each setter stores the value's ToString text and each getter converts it
 * back with Convert.
 */
using System;

namespace Caltavex.Common.Policy.Inspector
{
		[Serializable]
		public class DiscoveryPolicySettings : BasePolicyBodySettings
		{
			private abstract class DiscoveryXmlAttributes
			{
				public const string RESCAN_REVISION    = "RescanRevision";
				public const string IS_TO_LIMIT_LOGS   = "IsToLimitLogs";
				public const string LOG_LIMIT   = "LogLimit";
			}

			public DiscoveryPolicySettings()
			{
			}

			public DiscoveryPolicySettings(string xmlString) : base(xmlString)
			{
			}

			

			public int RescanRevision
			{
				get
				{
					// A stored value that is not numeric or is outside the int range makes
					// Convert.ToInt32 throw.
					return Convert.ToInt32(GetAttribute_(DiscoveryXmlAttributes.RESCAN_REVISION));
				}
				set
				{
					SetAttribute_(DiscoveryXmlAttributes.RESCAN_REVISION,value.ToString());
				}
			}

			public bool IsToLimitLogs
			{
				get
				{
					// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back
					// regardless of case; other text throws FormatException.
					return Convert.ToBoolean(GetAttribute_(DiscoveryXmlAttributes.IS_TO_LIMIT_LOGS));
				}
				set
				{
					SetAttribute_(DiscoveryXmlAttributes.IS_TO_LIMIT_LOGS,value.ToString());
				}
			}

			public long LogLimit
			{
				get
				{
					// Convert.ToInt64 returns 0 for a null attribute, like the Convert
					// calls used by the other getters.
					return Convert.ToInt64(GetAttribute_(DiscoveryXmlAttributes.LOG_LIMIT));
				}
				set
				{
					SetAttribute_(DiscoveryXmlAttributes.LOG_LIMIT,value.ToString());
				}
			}
		}
}
