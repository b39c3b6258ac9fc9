/*
 * WPF value converter that negates a Boolean binding value; binding back is refused, so it only
 * works one way.
 */
using System;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public class BooleanInverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a boxed bool: null throws NullReferenceException, and any other
            // type throws InvalidCastException.
            return !((Boolean)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
