/*
 * A description attribute whose text doubles as a localization key. When a localized string is
 * found it replaces the description; otherwise the key itself remains the description.
 */
using Agilent.AriaMx.Localization;
using System;
using System.ComponentModel;

namespace Agilent.AriaMx.Infrastructure
{
    public class LocalizeDescriptionAttribute : DescriptionAttribute
    {
        public LocalizeDescriptionAttribute(string description)
            :base(description)
        {
            // A null description throws here, and an empty one skips the lookup.
            if (!description.Equals(string.Empty))
            {
                string localizedDescription = LocalizationManager.GetLocalizedString(this.Description);
                if (!string.IsNullOrEmpty(localizedDescription))
                {
                    this.DescriptionValue = localizedDescription;
                }
            }
        }
    }
}
