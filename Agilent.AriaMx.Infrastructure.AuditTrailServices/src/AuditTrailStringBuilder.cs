/*
 * Turns one audit change into a single line of text, joining its parts with colons, and every
 * overload starts with the component's GetDescription text. Most overloads then add the property
 * type and either an old/new pair, labelled with LocalizationManager.AuditOldValue and
 * AuditNewValue, or a setting name followed by the word TwoStateValueManager picks for a boolean.
 * The overloads differ only in which parts they include and in how an AuditProperty or bool value
 * becomes text.
 */
namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    public static class AuditTrailStringBuilder
    {
        /// <summary>
        /// For example, old "5" and new "7" give "component: type: old-label: 5, new-label: 7", and
        /// string.Format writes a null value as empty text.
        /// </summary>
        public static string Compose(AuditComponent component, AuditPropertyType propertyType, string oldValue, string newValue)
        {
            return string.Format("{0}: {1}: {2}: {3}, {4}: {5}", component.GetDescription(), propertyType.GetDescription(), Agilent.AriaMx.Localization.LocalizationManager.AuditOldValue, oldValue, Agilent.AriaMx.Localization.LocalizationManager.AuditNewValue, newValue);
        }

        /// <summary>
        /// typeName is followed by only a space before the old-value label, giving "component:
        /// type: typeName old-label: old, new-label: new".
        /// </summary>
        public static string Compose(AuditComponent component, AuditPropertyType propertyType, string typeName, string oldValue, string newValue)
        {
            return string.Format("{0}: {1}: {2} {3}: {4}, {5}: {6}", component.GetDescription(), propertyType.GetDescription(), typeName, Agilent.AriaMx.Localization.LocalizationManager.AuditOldValue, oldValue, Agilent.AriaMx.Localization.LocalizationManager.AuditNewValue, newValue);
        }

        /// <summary>
        /// Both values are written as their GetDescription text, so a LocalizeDescription member
        /// appears in its translated form.
        /// </summary>
        public static string Compose(AuditComponent component, AuditPropertyType propertyType, AuditProperty oldValue, AuditProperty newValue)
        {
            return string.Format("{0}: {1}: {2}: {3}, {4}: {5}", component.GetDescription(), propertyType.GetDescription(), Agilent.AriaMx.Localization.LocalizationManager.AuditOldValue, oldValue.GetDescription(), Agilent.AriaMx.Localization.LocalizationManager.AuditNewValue, newValue.GetDescription());
        }

        /// <summary>
        /// This form has no old/new labels: the entry ends with the property text, a space, and the
        /// word for value, such as the ApplyFoldChange text followed by the On label for OnOff and
        /// true.
        /// </summary>
        public static string Compose(AuditComponent component, AuditPropertyType propertyType, AuditProperty property, bool value, TwoStateMode twoStateMode)
        {
            return string.Format("{0}: {1}: {2} {3}", component.GetDescription(), propertyType.GetDescription(), property.GetDescription(), TwoStateValueManager.GetValue(twoStateMode, value));
        }

        public static string Compose(AuditComponent component, AuditPropertyType propertyType, string property, bool value, TwoStateMode twoStateMode)
        {
            return string.Format("{0}: {1}: {2} {3}", component.GetDescription(), propertyType.GetDescription(), property, TwoStateValueManager.GetValue(twoStateMode, value));
        }

        /// <summary>
        /// Leaves out the property type, so the entry has three colon-separated parts.
        /// </summary>
        public static string Compose(AuditComponent component, AuditProperty property, bool value, TwoStateMode twoStateMode)
        {
            return string.Format("{0}: {1}: {2}", component.GetDescription(), property.GetDescription(), TwoStateValueManager.GetValue(twoStateMode, value));
        }

        public static string Compose(AuditComponent component, string logStatement)
        {
            return string.Format("{0}: {1}", component.GetDescription(), logStatement);
        }

        /// <summary>
        /// typeName and subTypeName each get their own colon, unlike the five-argument form, which
        /// joins typeName to the old-value label with a space.
        /// </summary>
        public static string Compose(AuditComponent component, AuditPropertyType propertyType, string typeName, string subTypeName, string oldValue, string newValue)
        {
            return string.Format("{0}: {1}: {2}: {3}: {4}: {5}, {6}: {7}", component.GetDescription(), propertyType.GetDescription(), typeName, subTypeName, Agilent.AriaMx.Localization.LocalizationManager.AuditOldValue, oldValue, Agilent.AriaMx.Localization.LocalizationManager.AuditNewValue, newValue);
        }
    }
}
