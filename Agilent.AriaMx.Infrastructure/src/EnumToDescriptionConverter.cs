using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Shows an enum value as the text of its Description (LocalizeDescription) attribute and
    /// reads such a text back to the value; a value without the attribute shows its name.
    /// </summary>
    public class EnumToDescriptionConverter : EnumConverter
    {
        /// <summary>
        /// Makes a converter for the given enum type.
        /// </summary>
        public EnumToDescriptionConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Returns the description of the named value of the enum type.
        /// </summary>
        public static string GetDescription(Type enumType, string name)
        {
            FieldInfo field = enumType.GetField(name);
            if (field == null)
            {
                return name;
            }
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? name : attribute.Description;
        }

        /// <summary>
        /// Returns the value of the enum type whose description (or name) is the given text.
        /// </summary>
        public static object GetValue(Type enumType, string description)
        {
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (GetDescription(enumType, field.Name) == description)
                {
                    return field.GetValue(null);
                }
            }
            return Enum.Parse(enumType, description);
        }

        /// <summary>
        /// Converts a value to its description.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && Enum.IsDefined(EnumType, value))
            {
                return GetDescription(EnumType, Enum.GetName(EnumType, value));
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts a description back to its value.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                return GetValue(EnumType, text);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
