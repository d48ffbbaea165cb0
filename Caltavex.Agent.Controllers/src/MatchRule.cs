/*
 * Holds one crawler match rule: a match type and a value, both fixed after construction. It also
 * has a settable CachedValue slot that inspectors may fill. ToXml escapes the value with
 * XmlUtils.XmlEscape before writing the attribute, and FromXml passes the read attribute through
 * XmlUtils.XmlDecodeValue. Those two calls must stay paired for values to round-trip.
 */
using System;
using System.Xml;
using Caltavex.Utils.Xml;
/** Sample xml syntax for a match rule"
 * 
 * <matchRule matchType="MatchPath" value="documents\And Settings"/>
*/

namespace Caltavex
{
    public class MatchRule
    {
        #region private members
        private MatchType type_;
        private string value_;
        /// <summary>
        /// This field is never serialized; it exists only in memory.
        /// </summary>
        private string cachedValue_;
        #endregion

        #region Public properties
        public MatchType Type
        {
            get { return type_; }
        }

        public string Value
        {
            get { return value_; }
        }

        /// <summary>
        /// For optimization purposes, Certain inspectors cache its computation.
        /// </summary>
        public string CachedValue
        {
            get
            {
                return cachedValue_;
            }
            set
            {
                cachedValue_ = value;
            }
        }
        #endregion

        #region Ctor
        public MatchRule(MatchType type, string value)
        {
            type_ = type;
            value_ = value;
        }
        #endregion

        #region Xml Serialization/Deserialization

        public XmlElement ToXml(XmlDocument doc)
        {
            var result = doc.CreateElement(Xml.ROOT_TAG);
            result.SetAttribute(Xml.MATCH_TYPE_ATTR, type_.ToString());
            // SetAttribute is also escaped by the XML writer on save, so the stored text carries
            // both layers.
            result.SetAttribute(Xml.VALUE_ATTR, XmlUtils.XmlEscape(value_));

            return result;
        }

        public static MatchRule FromXml(XmlElement element)
        {
            // Enum.Parse is case-sensitive here and throws on a name MatchType does not define.
            var type = (MatchType)Enum.Parse(typeof(MatchType), element.GetAttribute(Xml.MATCH_TYPE_ATTR));
            var value = XmlUtils.XmlDecodeValue(element.GetAttribute(Xml.VALUE_ATTR));

            return new MatchRule(type, value);
        }
        #endregion

        private class Xml
        {
            public const string ROOT_TAG = "matchRule";
            public const string MATCH_TYPE_ATTR = "matchType";
            public const string VALUE_ATTR = "value";
        }
    }
}
