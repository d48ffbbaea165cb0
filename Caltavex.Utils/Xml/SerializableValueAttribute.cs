using System;

namespace Caltavex.Utils.Xml
{
    /// <summary>
    /// The text that stands for an enum member in serialized form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializableValueAttribute : Attribute
    {
        public SerializableValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
