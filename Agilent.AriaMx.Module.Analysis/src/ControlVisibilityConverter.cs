/*
 * Maps a WPF binding's boolean to a Visibility: true shows the element, while false or null
 * collapses it so it takes no layout space.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;


namespace Agilent.AriaMx.Module.Analysis
{
    internal class ControlVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Unboxes directly, so any non-null value that is not a bool throws
                // InvalidCastException.
                bool isVisible = (bool)value;
                if (isVisible)
                    return Visibility.Visible;
                else
                   return Visibility.Collapsed;
            }
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only.
            throw new NotSupportedException();
        }
    }
}
