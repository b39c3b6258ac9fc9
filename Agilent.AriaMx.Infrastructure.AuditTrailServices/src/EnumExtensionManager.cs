/*
 * Gives every enum value a display text taken from its DescriptionAttribute, which includes
 * LocalizeDescriptionAttribute because that class derives from it.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    internal static class EnumExtensionManager
    {
        /// <summary>
        /// Returns the description of the enumerator.
        /// </summary>
        /// <param name="enumerator">Enumerator.</param>
        /// <returns>Description.</returns>
        public static string GetDescription(this Enum enumerator)
        {
            // A null argument fails here with NullReferenceException.
            var enumeratorType = enumerator.GetType();
            // A value with no named member, such as (AuditProperty)999, becomes "999"; GetMember
            // then finds nothing, and that string is returned.
            var memberInfo = enumeratorType.GetMember(enumerator.ToString());

            if ((memberInfo != null) && (memberInfo.Length > 0))
            {
                var descriptionAttributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if ((descriptionAttributes != null) && (descriptionAttributes.Length > 0))
                {
                    return ((DescriptionAttribute)descriptionAttributes[0]).Description;
                }
            }

            return enumerator.ToString();
        }
    }
}
