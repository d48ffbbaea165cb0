/*
 * Turns an XML element into a serializable link description of three strings: display text, a
 * process and its arguments. The constructor takes each value from the inner text of the first
 * child element with the matching tag. The setters are private, so the values are fixed once
 * built.
 */
using System;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    [Serializable]
    public class ActionLinkConfig
    {
        #region Constructors
        public ActionLinkConfig(XmlElement configXml)
        {
            // Rejects a null element before any child lookup dereferences it.
            ArgumentGuard.NotNull(configXml, "configXml");
            Text    = XmlUtils.GetFirstMatchingChildXmlElement(configXml, Xml_.TEXT_TAG, true).InnerText;
            Process = XmlUtils.GetFirstMatchingChildXmlElement(configXml, Xml_.PROCESS_TAG, true).InnerText;
            Args    = XmlUtils.GetFirstMatchingChildXmlElement(configXml, Xml_.ARGS_TAG, true).InnerText;
        }
        #endregion

        #region Public members
        public string Text { get; private set; }

        public string Process { get; private set; }

        public string Args { get; private set; }
        #endregion

        #region Xml_
        /// <summary>
        /// Child tag names that the constructor looks up.
        /// </summary>
        private static class Xml_
        {
            public const string TEXT_TAG    = "text";
            public const string PROCESS_TAG = "process";
            public const string ARGS_TAG    = "args";
        }
        #endregion
    }
}
