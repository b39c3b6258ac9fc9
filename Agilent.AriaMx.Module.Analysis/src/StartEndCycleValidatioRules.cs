/*
 * WPF validation rule that accepts text parsing as an Int32 of at least 1. Null passes as valid;
 * non-integer text or a value below 1 fails with a message.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace Agilent.AriaMx.Module.Analysis
{
    public class StartEndCycleValidatioRules : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                int val;
                // The value's text is parsed with Int32.TryParse's current-culture defaults, not
                // the cultureInfo argument.
                if (!Int32.TryParse(value.ToString(), out val))
                {
                    return new ValidationResult(false,
                        string.Format("'{0}' is not an integer'",
                        value.ToString()));
                }

                if (val < 1)
                {
                    return new ValidationResult(false, "Value cannot less than 1");
                }
            }
            
            return ValidationResult.ValidResult;
        }
    }
}
