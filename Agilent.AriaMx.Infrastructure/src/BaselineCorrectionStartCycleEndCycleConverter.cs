/*
 * Converts bound values in both directions to Int32 by parsing their text, so Convert and
 * ConvertBack behave identically.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Agilent.AriaMx.Infrastructure
{
    public class BaselineCorrectionStartCycleEndCycleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
             int parsedValue=0;
             // TryParse leaves 0 for text such as "" or "12.5", and a null value throws on
             // ToString.
             Int32.TryParse(value.ToString(), out parsedValue);

            return parsedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int parsedValue=0;
             Int32.TryParse(value.ToString(), out parsedValue);           
            
            return parsedValue;
        }
    }
}
