/*
 * WPF validation rule that passes empty input and otherwise requires text that parses as a float.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public class SingleNumberValidator : ValidationRule
    {
        public string ErrorMessage { get; set; }
        
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            string strInput = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strInput))
            {
                return result;
            }

            float nInput;
            // Invariant culture with NumberStyles.Any: "1.5e3" passes, "(2)" reads as -2, and
            // "1,5" passes because the comma counts as a thousands separator.
            if (!float.TryParse(strInput, NumberStyles.Any, CultureInfo.InvariantCulture, out nInput))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }
}
