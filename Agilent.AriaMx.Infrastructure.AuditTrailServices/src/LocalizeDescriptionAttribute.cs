/*
 * Swaps a description key for its localized text each time reflection builds the attribute.
 */
using System.ComponentModel;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    public class LocalizeDescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public LocalizeDescriptionAttribute(string description)
            : base(description)
        {
            string str = Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString(Description);
            // A null or empty lookup result keeps the key itself as the description.
            if (!string.IsNullOrEmpty(str))
            {
                DescriptionValue = str;
            }
        }
    }
}
