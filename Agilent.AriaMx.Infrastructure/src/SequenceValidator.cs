/*
 * WPF validation rule that passes empty input and otherwise requires every character to be an
 * IUPAC nucleotide code, in either case.
 */
using System.Linq;
using System.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public class SequenceValidator : ValidationRule
    {
        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            string strInput = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strInput))
            {
                return result;
            }

            // The allowed set is A, C, G, T and the ambiguity codes R Y S W K M B D H V N; "ACGTN"
            // passes and "ACGU" fails on U.
            char[] validChars = "acgtryswkmbdhvnACGTRYSWKMBDHVN".ToCharArray();
            var charArray = strInput.ToCharArray();

            // Stops at the first character outside the set.
            foreach (var ch in charArray)
            {
                if (!validChars.Any(character => ch == character))
                {
                    result = new ValidationResult(false, ErrorMessage);
                    break;
                }
            }

            return result;
        }
    }
}
