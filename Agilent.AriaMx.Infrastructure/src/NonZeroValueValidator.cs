/*
 * WPF validation rule that, when enabled, accepts only text that parses as a positive integer and
 * rejects empty input.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public class NonZeroValueValidator : ValidationRule
    {
        public bool IsEnabled { get; set; }
        public string ErrorMessage { get; set; }
        
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // A disabled rule passes every value without looking at it.
            if (!IsEnabled)
            {
                return result;
            }

            string strInput = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strInput))
            {
                return new ValidationResult(false, ErrorMessage);
            }

            int nInput = -1;
            // Parsing follows the current culture's integer rules; "0", "-3" and "1.5" all fail,
            // while "12" passes.
            if (!int.TryParse(strInput, out nInput) || nInput <= 0)
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }
}
