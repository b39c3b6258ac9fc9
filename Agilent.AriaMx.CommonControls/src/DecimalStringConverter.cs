/*
 * Converts a nullable decimal to text and back for WPF bindings; null input gives null both ways,
 * and text that does not parse as a decimal also gives null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Agilent.AriaMx.CommonControls
{
    [ValueConversion(typeof(decimal?), typeof(String))]
    class DecimalStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            decimal? d = (decimal?)value;
            return String.Format("{0}", d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            decimal d;
            // Input that fails to parse, such as "12a", returns null instead of throwing.
            if (!Decimal.TryParse(value.ToString(), out d)) return null;
            return d;
        }
    }
}
