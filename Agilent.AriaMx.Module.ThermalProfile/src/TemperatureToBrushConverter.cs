/*
 * Maps a temperature to the resource path of a thermometer image, returned as a string rather than
 * a brush. The bands are blue up to 25.9, orange from 26 to 52.9, red from 53 to 99.9, and blue
 * for anything else.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class TemperatureToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double temperature = 0;
            // The value's text is parsed with the current culture, and unparseable input gives
            // UnsetValue. Example: 37 falls in the orange range, 95 in red, and 0 or any negative
            // value in blue.
            if (double.TryParse(value.ToString(), out temperature))
            {
                if (temperature == 0)
                {
                    // coldblock temp 0 treat as corner case (no temperature set)
                    return "/Agilent.AriaMx.Images;component/Images/BLUE_Therm PC GUI_32x40.png";
                }
                else if (temperature <= 25.9)
                {
                    return "/Agilent.AriaMx.Images;component/Images/BLUE_Therm PC GUI_32x40.png";
                }
                else if (temperature >= 26 && temperature <= 52.9)
                {
                    return "/Agilent.AriaMx.Images;component/Images/ORANGE_Therm PC GUI_32x40.png";
                }
                else if (temperature >= 53 && temperature <= 99.9)
                {
                    return "/Agilent.AriaMx.Images;component/Images/RED_Therm PC GUI_32x40.png";
                }
                else
                {
                    // unlikely to reach here
                    return "/Agilent.AriaMx.Images;component/Images/BLUE_Therm PC GUI_32x40.png";
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
