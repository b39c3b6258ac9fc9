/*
 * Formats a bound value as text by parsing its string form to a double and choosing the format
 * from the converter parameter; ConvertBack turns text back into a double.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Agilent.AriaMx.Module.Analysis
{
    public class NumberFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double doubleValue;
            
            // value must be non-null, since its string form is what gets parsed; an unparsable
            // value yields null.
            if(!double.TryParse(value.ToString(), out doubleValue))
            {
                if (double.IsNaN(System.Convert.ToDouble(doubleValue)))
                {
                    return "N/A";
                }
                else
                {
                    return null;
                }
                
            }

            string effectiveFormat = parameter as string;

            if (string.IsNullOrEmpty(effectiveFormat))
            {
                // With no parameter, values below 0.01, negatives included, use scientific
                // notation: 0.005 gives 5e-003 and -3 gives -3e+000. Other values fall through to
                // plain current-culture ToString.
                if (doubleValue < 0.01)
                {
                   
                    return doubleValue.ToString("0.##e+000");
                   
                }
                
            }
            else
            {
                
                if (effectiveFormat.Equals("Inverse"))
                {
                    // Inverse uses a two-decimal grouped format in the current thread culture, not
                    // the culture argument: 1234.567 gives 1,234.57 under an English culture.
                    return doubleValue.ToString("n2");
                }
                else
                {
                    if (double.IsNaN(System.Convert.ToDouble(doubleValue)))
                    {
                       return null;
                    }
                    // Any other parameter is a numeric format string applied with the invariant
                    // culture, so 3.14159 with F2 gives 3.14.
                    return doubleValue.ToString(effectiveFormat, CultureInfo.InvariantCulture);
                    
                }

            }
            

            return doubleValue.ToString();


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Conversion uses the current thread culture; a value that can't be converted is
                // returned unchanged instead of throwing.
                return System.Convert.ToDouble(value);
            }
            catch (Exception)
            {
                return value;
            }
        }
        
    }
}
