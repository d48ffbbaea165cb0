using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils.Config;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    /// <summary>
    /// The first sink of the protector's publish chain: it writes the agent protector settings the
    /// controller put in the publish configuration (suspension, the inspection drivers, hard disk
    /// encryption, the external storage custom groups) into the base agent policy, which
    /// TranslationSink then translates the policy onto. The settings stand in one element of the
    /// agent policy:
    /// &lt;agentProtectorConfiguration suspended="false" saharaInspectionEnabled="true" ...&gt;
    ///   &lt;externalStorageCustomGroup name=".."/&gt;...&lt;/agentProtectorConfiguration&gt;
    /// An item missing from the configuration is left out of the element.
    /// </summary>
    public class AgentProtectorConfigSink : IPublishSink
    {
        public const string TAG_CONFIGURATION = "agentProtectorConfiguration";
        public const string TAG_CUSTOM_GROUP = "externalStorageCustomGroup";
        public const string ATTR_NAME = "name";

        /// <summary>The publish configuration's items and the attributes they are written to.</summary>
        private static readonly KeyValuePair<string, string>[] FLAGS =
        {
            new KeyValuePair<string, string>(PolicyPublisher.ConfigItems.SuspendedBoolean, "suspended"),
            new KeyValuePair<string, string>(PolicyPublisher.ConfigItems.SaharaInspectionEnabledBoolean, "saharaInspectionEnabled"),
            new KeyValuePair<string, string>(PolicyPublisher.ConfigItems.ProcessFilteringEnabledBoolean, "processFilteringEnabled"),
            new KeyValuePair<string, string>(PolicyPublisher.ConfigItems.CloudStorageInspectionEnabled, "cloudStorageInspectionEnabled"),
            new KeyValuePair<string, string>(PolicyPublisher.ConfigItems.HardDiskEncryptionEnabledBoolean, "hardDiskEncryptionEnabled")
        };

        public string Name
        {
            get { return GetType().Name; }
        }

        public bool IsMandatory
        {
            get { return true; }
        }

        public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
            CultureInfo targetColture, IConfiguration persist)
        {
            XmlElement agentPolicy = XmlUtils.LoadXml(
                (string)config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString], true).DocumentElement;

            // Each publish of the set rewrites the element, so the settings are those of this run.
            XmlElement old = XmlUtils.GetChildElement(agentPolicy, TAG_CONFIGURATION, false);
            if (old != null)
            {
                agentPolicy.RemoveChild(old);
            }
            XmlElement settings = (XmlElement)agentPolicy.AppendChild(agentPolicy.OwnerDocument.CreateElement(TAG_CONFIGURATION));
            foreach (KeyValuePair<string, string> flag in FLAGS)
            {
                if (config.HasItem(flag.Key))
                {
                    XmlUtils.SetAttributeValue(settings, flag.Value, Convert.ToBoolean(config[flag.Key]) ? "true" : "false");
                }
            }
            if (config.HasItem(PolicyPublisher.ConfigItems.ExternalStorageCustomGroups))
            {
                foreach (string group in (IEnumerable<string>)config[PolicyPublisher.ConfigItems.ExternalStorageCustomGroups])
                {
                    XmlUtils.SetAttributeValue(XmlUtils.AddChildElement(settings, agentPolicy.OwnerDocument, TAG_CUSTOM_GROUP, null),
                        ATTR_NAME, group);
                }
            }

            config.AcquireModificationLock();
            try
            {
                config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString] = XmlUtils.ToString(agentPolicy, false);
            }
            finally
            {
                config.ReleaseModificationLock();
            }
        }

        /// <summary>Unpublishing leaves the base agent policy as it is.</summary>
        public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies,
            IConfiguration persist)
        {
        }

        public void Dispose()
        {
        }
    }
}
