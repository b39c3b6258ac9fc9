/*
 * Converts a value to a font weight for one-way WPF bindings: a boxed true gives Bold, while false
 * or a value of any other type gives Normal.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Communication
{
    public class BooleanToFontWeightConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool boolValue = false;

            // The exact type check means a value of any other type leaves boolValue false.
            if (value.GetType().Equals(typeof(bool)))
                boolValue = (bool)value;

            return boolValue ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is unsupported, so the binding must be one-way.
            throw new NotSupportedException();
        }

        #endregion
    }
}
