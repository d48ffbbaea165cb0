/*
 * Represents a typed policy property value that round-trips through a <property> XML element whose
 * type attribute selects the subclass. CreatePropertyValue reads that attribute and builds a
 * Boolean, String or TimeSpan value, or an enum value for any other type name. Each element-taking
 * subclass constructor first validates the element through the base constructor, then parses its
 * text. Each ToXml starts from the base's bare <property> element and adds a type attribute and a
 * text node, while the value-taking constructors build values in code with no XML.
 */
using System;
using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy
{
    public abstract class PropertyValue
    {
        #region Constructors and Destructors

        /// <summary>
        /// Used by the value-taking constructors, which skip element validation.
        /// </summary>
        protected PropertyValue() { }

        /// <summary>
        /// Checks only that the element exists and that its local name is exactly property; each
        /// subclass checks the type attribute itself.
        /// </summary>
        protected PropertyValue(XmlElement propertyElement)
        {
            if (propertyElement == null)
                throw new ArgumentNullException("propertyElement");

            if (!propertyElement.LocalName.Equals("property"))
                throw new FormatException(string.Format("Invalid property element: '{0}'", propertyElement.OuterXml));
        }

        #endregion // Constructors and Destructors         


        #region XmlOperations
        /// <summary>
        /// Creates the element in the given document but does not append it, so the caller must
        /// insert it.
        /// </summary>
        public virtual XmlElement ToXml(XmlDocument policy)
        {
            return policy.CreateElement("property");
        }
        /// <summary>
        /// Null input returns null rather than throwing. Type names are matched case-sensitively,
        /// so "boolean" falls through to EnumPropertyValue.
        /// </summary>
        public static PropertyValue CreatePropertyValue(XmlElement propertyValueElement)
        {
            if (propertyValueElement == null)
                return null;

            string type = XmlUtils.GetAttributeValue(propertyValueElement, "type", true);
            if (type.Equals("Boolean"))
                return new BooleanPropertyValue(propertyValueElement);
            if (type.Equals("String"))
                return new StringPropertyValue(propertyValueElement);
            if (type.Equals("TimeSpan"))
                return new TimeSpanPropertyValue(propertyValueElement);

            return new EnumPropertyValue(propertyValueElement);
        }
        #endregion // XmlOperations

        public abstract PropertyValueTypes PropertyValueType { get; }

    }

    public class EnumPropertyValue : PropertyValue
    {
        #region Constructors and Destructors

        public EnumPropertyValue(XmlElement propertyElement)
            : base(propertyElement)
        {
            // The type attribute holds the simple name of an enum nested in
            // SecurityPolicyFormatter, or in SettingsPolicyProperties if the first has no such
            // type; GetNestedType finds public nested types only.
            string type = XmlUtils.GetAttributeValue(propertyElement, "type", true);
            Type t = typeof(SecurityPolicyFormatter).GetNestedType(type);
            if (t == null)
            {
                t = typeof(SettingsPolicyProperties).GetNestedType(type);
            }
            // If neither class declares the type, t stays null and Enum.Parse throws
            // ArgumentNullException; text that names no member throws ArgumentException, and
            // matching is case-sensitive.
            _value = Enum.Parse(t, propertyElement.InnerXml);
        }

        /// <summary>
        /// Accepts any object; ToXml later writes its runtime type name and ToString(), so only
        /// enums nested in the two classes above parse back.
        /// </summary>
        public EnumPropertyValue(object value)
        {
            Value = value;
        }

        #endregion // Constructors and Destructors

        #region XmlOperations

        public override XmlElement ToXml(XmlDocument policy)
        {
            XmlElement result = base.ToXml(policy);
            // For a nested enum, GetType().Name is its simple name, which is exactly what the
            // parsing constructor looks up.
            XmlUtils.SetAttributeValue(result, "type", _value.GetType().Name, false);
            XmlText textNode = result.OwnerDocument.CreateTextNode(Value.ToString());
            result.AppendChild(textNode);
            return result;
        }
        #endregion // XmlOperations

        public override PropertyValueTypes PropertyValueType
        {
            get { return PropertyValueTypes.EnumPropertyValue; }
        }

        private Object _value;
        public Object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    public class BooleanPropertyValue : PropertyValue
    {
        #region Constructors and Destructors

        public BooleanPropertyValue(XmlElement propertyElement)
            : base(propertyElement)
        {
            // Repeats CreatePropertyValue's type check so the constructor also works when it is
            // called directly on an element.
            XmlAttribute typeAttr = propertyElement.Attributes["type"];
            if (typeAttr == null || !typeAttr.Value.Equals("Boolean"))
                throw new FormatException(string.Format("Invalid boolean property element: '{0}'", propertyElement.OuterXml));
            // bool.Parse accepts True or False in any case, with surrounding whitespace; any other
            // text throws FormatException. ToXml writes True or False.
            _value = bool.Parse(propertyElement.InnerXml);
        }

        public BooleanPropertyValue(bool propertyValue)
        {
            _value = propertyValue;
        }

        #endregion // Constructors and Destructors

        #region XmlOperations

        public override XmlElement ToXml(XmlDocument policy)
        {
            XmlElement result = base.ToXml(policy);
            XmlUtils.SetAttributeValue(result, "type", "Boolean", false);
            XmlText textNode = result.OwnerDocument.CreateTextNode(Value.ToString());
            result.AppendChild(textNode);
            return result;
        }
        #endregion // XmlOperations

        public override PropertyValueTypes PropertyValueType
        {
            get { return PropertyValueTypes.BooleanPropertyValue; }
        }

        public bool Value
        {
            get { return _value; }
            set { _value = value; }
        }
        protected bool _value;
    }

    public class StringPropertyValue : PropertyValue
    {
        #region Constructors and Destructors

        public StringPropertyValue(XmlElement propertyElement)
            : base(propertyElement)
        {
            XmlAttribute typeAttr = propertyElement.Attributes["type"];
            if (typeAttr == null || !typeAttr.Value.Equals("String"))
                throw new FormatException(string.Format("Invalid string property value element: '{0}'", propertyElement.OuterXml));
            // InnerText decodes entities, unlike the InnerXml used by the other subclasses, so a
            // value such as a&b survives the round trip through CreateTextNode.
            _value = propertyElement.InnerText;
        }

        public StringPropertyValue(string propertyValue)
        {
            // Null is rejected with ArgumentNullException, while an empty string is allowed.
            if (propertyValue == null)
                throw new ArgumentNullException("propertyValue");
            _value = propertyValue;
        }

        #endregion // Constructors and Destructors

        #region XmlOperations

        public override XmlElement ToXml(XmlDocument policy)
        {
            XmlElement result = base.ToXml(policy);
            XmlUtils.SetAttributeValue(result, "type", "String", false);
            XmlText textNode = result.OwnerDocument.CreateTextNode(Value);
            result.AppendChild(textNode);
            return result;
        }
        #endregion // XmlOperations

        public override PropertyValueTypes PropertyValueType
        {
            get { return PropertyValueTypes.StringPropertyValue; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        protected string _value;
    }

    public class TimeSpanPropertyValue : PropertyValue
    {
        #region Constructors and Destructors

        public TimeSpanPropertyValue(XmlElement propertyElement)
            : base(propertyElement)
        {
            string type = XmlUtils.GetAttributeValue(propertyElement, "type", true);
            // Unlike the other subclasses, a wrong type here throws XmlException, not
            // FormatException.
            if (!type.Equals("TimeSpan"))
                throw new XmlException(string.Format("Invalid time span property element: '{0}'", propertyElement.OuterXml));

            // The text must be a whole number in uint range, e.g. "30"; units are matched
            // case-insensitively against TimeUnits names, and ToXml writes the name in its
            // declared casing.
            _value = UInt32.Parse(propertyElement.InnerXml);
            string units = XmlUtils.GetAttributeValue(propertyElement, "units", true);
            _units = (TimeUnits)Enum.Parse(typeof(TimeUnits), units, true);
        }

        public TimeSpanPropertyValue(uint propertyValue, TimeUnits units)
        {
            _value = propertyValue;
            _units = units;
        }

        #endregion // Constructors and Destructors

        #region XmlOperations

        public override XmlElement ToXml(XmlDocument policy)
        {
            XmlElement result = base.ToXml(policy);
            XmlUtils.SetAttributeValue(result, "type", "TimeSpan", false);
            XmlUtils.SetAttributeValue(result, "units", Units.ToString(), false);
            // Uses policy directly where the other subclasses use result.OwnerDocument; both are
            // the same document, because base.ToXml created result from policy.
            result.AppendChild(policy.CreateTextNode(Value.ToString()));
            return result;
        }
        #endregion // XmlOperations

        public override PropertyValueTypes PropertyValueType
        {
            get { return PropertyValueTypes.TimeSpanPropertyValue; }
        }

        public uint Value
        {
            get { return _value; }
            set { _value = value; }
        }
        protected uint _value;

        public TimeUnits Units
        {
            get { return _units; }
            set { _units = value; }
        }
        protected TimeUnits _units;

        /// <summary>
        /// The count and units are kept as stored and converted only here, through
        /// TimingUtils.GetTimeSpan.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            return TimingUtils.GetTimeSpan(_value, _units);
        }
    }
}
