/*
 * WPF validation rule that passes empty input and otherwise checks the text against one email
 * pattern.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public class EmailValidator : ValidationRule
    {
        public string ErrorMessage { get; set; }
        
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // Null becomes an empty string, so it passes like empty text.
            string strInput = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strInput))
            {
                return result;
            }

            string emailPattern = @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$";
            if (!Regex.IsMatch(strInput, emailPattern))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }
}
