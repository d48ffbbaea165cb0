using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Caltavex.Utils
{
    /// <summary>Finding types by name and writing values in a culture-independent form.</summary>
    public static class ReflectionUtils
    {
        /// <summary>The format in which dates are written to and read from stored text.</summary>
        public static DateTimeFormatInfo DateTimeFormatInfo
        {
            get { return CultureInfo.InvariantCulture.DateTimeFormat; }
        }

        /// <summary>
        /// The type of that name in the named assembly (an assembly already loaded, else loaded
        /// by name); with no assembly name, a type of the core library. Throws when not found.
        /// </summary>
        public static Type GetType(string typeName, string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                return Type.GetType(typeName, true);
            }
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == assemblyName || a.FullName == assemblyName)
                ?? Assembly.Load(assemblyName);
            return assembly.GetType(typeName, true);
        }

        /// <summary>The attribute of that type on the enum member the value names; null when it has none or names no single member.</summary>
        public static Attribute GetEnumValueAttribute(Enum value, Type attributeType)
        {
            ArgumentGuard.NotNull(value);
            FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field == null ? null : Attribute.GetCustomAttribute(field, attributeType, false);
        }

        public static Attribute GetEnumValueAttribute<T>(T value, Type attributeType) where T : struct
        {
            return GetEnumValueAttribute((Enum)(object)value, attributeType);
        }

        /// <summary>
        /// The value as culture-independent text, which GetTypedObject reads back given the value's
        /// type: dates in DateTimeFormatInfo's round-trip form, enums by member name.
        /// </summary>
        public static string ToString(object value)
        {
            ArgumentGuard.NotNull(value);
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", DateTimeFormatInfo);
            }
            IFormattable formattable = value as IFormattable;
            if (formattable != null && !(value is Enum))
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        /// <summary>As ToString(value); also gives the simple name of the assembly of the value's type.</summary>
        public static string ToString(object value, ref string assemblyName)
        {
            ArgumentGuard.NotNull(value);
            assemblyName = value.GetType().Assembly.GetName().Name;
            return ToString(value);
        }

        /// <summary>
        /// The object of that type (found as GetType finds it) that the text written by ToString
        /// stands for: strings as they are, enums by name, dates, primitives and Guid/TimeSpan by
        /// parsing, other types through a static Parse(string) or a constructor taking the text, and
        /// a type with neither (a list, say) as a new empty instance.
        /// </summary>
        public static object GetTypedObject(string value, string typeName, string assemblyName)
        {
            Type type = GetType(typeName, assemblyName);
            if (type == typeof(string))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(value, DateTimeFormatInfo, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(Guid))
            {
                return new Guid(value);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
            if (parse != null && parse.ReturnType == type)
            {
                return parse.Invoke(null, new object[] { value });
            }
            ConstructorInfo fromText = type.GetConstructor(new Type[] { typeof(string) });
            if (fromText != null)
            {
                return fromText.Invoke(new object[] { value });
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>A type named by a text of the form "type name, assembly name".</summary>
        [Serializable]
        public class TypeDetails
        {
            public TypeDetails(string typeDetails)
            {
                ArgumentGuard.NotNull(typeDetails);
                int comma = typeDetails.IndexOf(',');
                TypeName = (comma < 0 ? typeDetails : typeDetails.Substring(0, comma)).Trim();
                AssemblyName = comma < 0 ? string.Empty : typeDetails.Substring(comma + 1).Trim();
            }

            public string TypeName { get; private set; }

            public string AssemblyName { get; private set; }
        }
    }
}
