/*
 * Multi-value converter that shows an element only when the first bound value minus the second is
 * larger than a minimum passed as the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public class GetActualHeightToSetVisibility : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                // Both bound values and the parameter must be convertible to double, or
                // System.Convert throws.
                double ScrollViewerActualHeight = System.Convert.ToDouble(value[0]);

                double TabControlitemHeight = System.Convert.ToDouble(value[1]);
                double MiniumHeightLimit = System.Convert.ToDouble(parameter);

                // The test is strictly greater: with 500 and 120 and a parameter of 300, 380 > 300
                // gives Visible, while a difference of exactly 300 gives Collapsed.
                if (ScrollViewerActualHeight - TabControlitemHeight > MiniumHeightLimit)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
