/*
 * Validation rule that accepts blank text or a number in the range (0, 9.9e+307], parsed with the
 * invariant culture.
 */
using Agilent.AriaMx.Localization;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.PlateSetup.Behaviours
{
    public class StringRangeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            bool isValid = true;
            // Calling ToString here throws when the value is null.
            var modifiedValue = value.ToString().Trim();

            if (!String.IsNullOrEmpty(modifiedValue))
            {
                double number;
                // For example, "0" and "-1" fail, and so does "1,5" under the invariant culture,
                // which reads the comma as a thousands separator.
                isValid = Double.TryParse(modifiedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out number)
                             && number > 0 && number <= 9.9e+307;
            }

            return new ValidationResult(isValid, string.Format(LocalizationManager.GetLocalizedString("StandardQuantityValueOfRangeMessage"), 9.9e+307));
        }
    }
}
