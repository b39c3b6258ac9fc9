using System;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// This class is used to check whether the second value is greater than the first value
    /// if second value is greater than first result will be true otherwise false
    /// </summary>
    public class IsGreaterThanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert function to check whether the second value is greater than the first value
        /// if second value is greater than first result will be true otherwise false
        /// </summary>
        /// <param name="values">Value of first number and second number</param>
        /// <param name="targetType">Target Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture information of number</param>
        /// <returns>True if Second number is greater than First number</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int firstvalue = 0;
            int secondvalue = 0;

            // Both values are parsed from their string forms, so ints and integer strings work. If
            // either fails to parse, such as "2.5", the result is false.
            if (!Int32.TryParse(values[0].ToString(),out firstvalue))
            {
                return false;
            }

            if (!Int32.TryParse(values[1].ToString(), out secondvalue))
            {
                return false;
            }

            // The comparison is strict. "3","5" gives true, while "5","5" and "6","5" give false.
            return (firstvalue < secondvalue);
        }

        /// <summary>
        /// Convert back the object from one type to another
        /// </summary>
        /// <param name="value">value of object</param>
        /// <param name="targetTypes">Target type</param>
        /// <param name="parameter">Parameters</param>
        /// <param name="culture">Culture information details</param>
        /// <returns>Converted string</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // This converter is one-way only.
            throw new NotImplementedException();
        }
    }
}
