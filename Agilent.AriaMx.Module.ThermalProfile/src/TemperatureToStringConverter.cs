/*
 * Formats a bound temperature for display by appending °C to its string form, so 95 becomes
 * "95°C". Converting back yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class TemperatureToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null value gives just "°C".
            return string.Format("{0}°C", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
