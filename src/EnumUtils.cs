using System;
using System.ComponentModel;
using System.Reflection;

namespace Zensaro.CytoIVD.QCHistory
{
    class EnumUtils
    {
        /// <summary>
        /// Get the description of an enum value, or its name when it has none
        /// </summary>
        public static string StringValueOf(Enum value)
        {
            // The value must be a declared member, because GetField looks the member up by the
            // name that ToString returns.
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            return value.ToString();
        }
        /// <summary>
        /// Get the enum value whose description matches the string
        /// </summary>
        public static object EnumValueOf(string value, Type enumType, bool ignoreCase)
        {
            string[] names = Enum.GetNames(enumType);
            foreach (string name in names)
            {
                // The match is case-sensitive even when ignoreCase is true, and the first member
                // whose description or name matches wins when several share one.
                if (StringValueOf((Enum)Enum.Parse(enumType, name, ignoreCase)).Equals(value))
                    return Enum.Parse(enumType, name, ignoreCase);
            }
            // Thrown when no member's description or name equals the string.
            throw new ArgumentException(string.Format("The string is not a description or value of the specified enum: {0}.", enumType));
        }
    }
}
