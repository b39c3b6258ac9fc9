using System;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// values[0] is the temperature and values[1] is the available height, passed to
    /// TemperatureToYPositionConverter.
    /// </summary>
    public class ThermalProfilePointsConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // With fewer than two values the array itself is returned. When the height is not
            // a double, the result is int 0.
            if (values.Length < 2)
            {
                return values;
            }
            if (values[1] is double)
            {
            return TemperatureToYPositionConverter.Convert(
                    (double)values[1], System.Convert.ToDouble(values[0]));
            }
            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            // Hands the same value back for every target.
            return Array.ConvertAll(targetTypes, t => value);
        }

        #endregion
    }
}
