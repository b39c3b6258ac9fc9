using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Lists the values of an enum as texts for option lists.
    /// </summary>
    public static class EnumConverterEx
    {
        /// <summary>
        /// Returns the values of the enum type in their order, as descriptions or as names; with
        /// browsableOnly, values marked [Browsable(false)] are left out.
        /// </summary>
        public static List<string> GetValuesStringList(Type enumType, bool useDescription, bool browsableOnly)
        {
            List<string> values = new List<string>();
            foreach (string name in Enum.GetNames(enumType))
            {
                FieldInfo field = enumType.GetField(name);
                BrowsableAttribute browsable = (BrowsableAttribute)Attribute.GetCustomAttribute(field, typeof(BrowsableAttribute));
                if (browsableOnly && browsable != null && !browsable.Browsable)
                {
                    continue;
                }
                values.Add(useDescription ? EnumToDescriptionConverter.GetDescription(enumType, name) : name);
            }
            return values;
        }
    }
}
