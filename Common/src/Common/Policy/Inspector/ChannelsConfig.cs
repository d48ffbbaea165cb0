/*
 * Answers per-feature, per-channel questions from a channels configuration XML string, which is
 * loaded once in the constructor and only read afterwards. Each query uses GetChannel_ to select
 * the matching channel element under its Feature element. It then either reads one attribute or
 * turns the children of one named child element into a dictionary, keyed by an enum parsed from
 * each child's name attribute, with the child's value attribute as the value. Security actions
 * tied to a license are included only when the licensing service reports that feature as enabled.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Caltavex.Utils.Xml;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Services;
using Caltavex.Utils.Licensing;

namespace Caltavex.Common.Policy.Inspector
{
    public class ChannelsConfig
    {
        #region Members

        public const string Channels = "Channels";
        XmlDocument _classDoc;
        XmlElement _rootElement;
        /// <summary>
        /// Element and attribute names used by the configuration and its XPath queries.
        /// </summary>
        public abstract class XMLAttributes
        {
            public const string NAME = "name";
            public const string VALUE = "value";
            public const string SECURITY_ACTIONS = "SecurityActions";
            public const string EVENT_ACTIONS = "EventActions";
            public const string MONITORING_LEVELS = "MonitoringLevels";
            public const string LICENSE = "license";
            public const string MULTIPLE_LISTS_ALLOWED = "allowMultipleWhiteLists";
            public const string FEATURE = "Feature";
            public const string CHANNEL = "channel";
            public const string CONFIGURATION = "ChannelsConfiguration";
            public const string DATA_LABEL = "DataLabel";
            public const string SECURITY_ACTION = "SecurityAction";
        }

        #endregion //Members

        public ChannelsConfig(string configString)
        {
            _classDoc = new XmlDocument();
            // Malformed XML throws XmlException here.
            _classDoc.LoadXml(configString);
            _rootElement = _classDoc.DocumentElement;
        }

        /// <summary>
        /// Determine wether or not multiple instances of the same feature are allowed on a givven channel
        /// </summary>
        public bool IsMultipleListsAllowed(string feature, Channels channel)
        {
            XmlElement channelElement = GetChannel_(feature, channel);
            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
            // FormatException for other text.
            return Convert.ToBoolean(XmlUtils.GetAttributeValue(channelElement, XMLAttributes.MULTIPLE_LISTS_ALLOWED, true));
        }

        public IDictionary<SecurityActions, string> GetSecurityActions(string feature, Channels channel)
        {
            IDictionary<SecurityActions, string> res = new Dictionary<SecurityActions, string>();

            XmlElement channelElement = GetChannel_(feature, channel);
            XmlElement securityActionsElement = XmlUtils.GetChildElement(channelElement, XMLAttributes.SECURITY_ACTIONS, false);
            // Enum.Parse throws for names that are not enum members, and a repeated action name
            // makes Add throw, so each name may appear only once per channel.
            foreach (XmlElement securityActionElement in securityActionsElement.ChildNodes)
            {
                // When present, the license value must be an ApplicationFeatures member name; the
                // parsed member's name is what gets checked against the licensing info.
                string license = XmlUtils.GetAttributeValue(securityActionElement, XMLAttributes.LICENSE, false);
                if (license != null)
                {
                    // The registry and licensing info are resolved again for every child that
                    // carries a license attribute.
                    IServiceRegistry serviceRegistry = DIUtils.GetComponent<IServiceRegistry>("commonServiceRegistry");
                    ILicensingInfo licensingInfo = serviceRegistry.GetService<ILicensingInfo>();
                    // When the feature is disabled, the action is left out of the result entirely.
                    if (!licensingInfo.IsFeatureEnabled(((ApplicationFeatures)Enum.Parse(typeof(ApplicationFeatures), license)).ToString()))
                        continue;
                }
                SecurityActions action = (SecurityActions)Enum.Parse(typeof(SecurityActions), XmlUtils.GetAttributeValue(securityActionElement, XMLAttributes.NAME, false));
                string value = XmlUtils.GetAttributeValue(securityActionElement, XMLAttributes.VALUE, false);
                res.Add(action, value);
            }
            return res;
        }

        public IDictionary<EventActions, string> GetEventActions(string feature, Channels channel)
        {
            IDictionary<EventActions, string> res = new Dictionary<EventActions, string>();

            XmlElement channelElement = GetChannel_(feature, channel);
            XmlElement eventActionsElement = XmlUtils.GetChildElement(channelElement, XMLAttributes.EVENT_ACTIONS, false);
            foreach (XmlElement eventActionElement in eventActionsElement.ChildNodes)
            {
                // Same parsing and duplicate rules as for security actions, but without license
                // filtering.
                EventActions action = (EventActions)Enum.Parse(typeof(EventActions), XmlUtils.GetAttributeValue(eventActionElement, XMLAttributes.NAME, false));
                string value = XmlUtils.GetAttributeValue(eventActionElement, XMLAttributes.VALUE, false);
                res.Add(action, value);
            }
            return res;
        }

        public IDictionary<MonitoringLevels, string> GetMonitoringLevels(string feature, Channels channel)
        {
            IDictionary<MonitoringLevels, string> res = new Dictionary<MonitoringLevels, string>();

            XmlElement channelElement = GetChannel_(feature, channel);
            XmlElement monitoringActionsElement = XmlUtils.GetChildElement(channelElement, XMLAttributes.MONITORING_LEVELS, false);
            foreach (XmlElement monitoringActionElement in monitoringActionsElement.ChildNodes)
            {
                // Keys are MonitoringLevels members parsed from the name attribute; a repeated
                // name makes Add throw.
                MonitoringLevels action = (MonitoringLevels)Enum.Parse(typeof(MonitoringLevels), XmlUtils.GetAttributeValue(monitoringActionElement, XMLAttributes.NAME, false));
                string value = XmlUtils.GetAttributeValue(monitoringActionElement, XMLAttributes.VALUE, false);
                res.Add(action, value);
            }
            return res;
        }

        public IDictionary<DataLabeling, string> GetDataLabel(string feature, Channels channel)
        {
            Dictionary<DataLabeling, string> res = new Dictionary<DataLabeling, string>();

            XmlElement channelElement = GetChannel_(feature, channel);
            XmlElement dataLabelElement = XmlUtils.GetChildElement(channelElement, XMLAttributes.DATA_LABEL, false);
            foreach (XmlElement securityActionElement in dataLabelElement.ChildNodes)
            {
                // Unlike the other readers, this one passes true as the last argument of
                // GetAttributeValue for both attributes.
                DataLabeling action = (DataLabeling)Enum.Parse(typeof(DataLabeling), XmlUtils.GetAttributeValue(securityActionElement, XMLAttributes.NAME, true));
                string value = XmlUtils.GetAttributeValue(securityActionElement, XMLAttributes.VALUE, true);
                res.Add(action, value);
            }
            return res;

        }

        XmlElement GetChannel_(string feature, Channels channel)
        {
            string channelExpression = String.Format("./{0}[@{1}='{2}']/{3}[@{4}='{5}']", 
                XMLAttributes.FEATURE, XMLAttributes.VALUE, feature, XMLAttributes.CHANNEL, XMLAttributes.NAME, channel);
            return _rootElement.SelectSingleNode(channelExpression) as XmlElement;
        }
    }
}
