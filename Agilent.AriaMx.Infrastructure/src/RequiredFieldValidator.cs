/*
 * WPF validation rule that, when enabled, fails on null or empty input with ErrorMessage.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public class RequiredFieldValidator : ValidationRule
    {
        public bool IsEnabled { get; set; }
        public string ErrorMessage { get; set; }
        
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // When disabled, every value passes.
            if (!IsEnabled)
            {
                return result;
            }

            // Null turns into an empty string; whitespace-only text counts as filled and passes.
            string strInput = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strInput))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }
}
