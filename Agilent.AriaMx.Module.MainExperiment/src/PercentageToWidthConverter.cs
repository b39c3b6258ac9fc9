/*
 * Two-way WPF converter that multiplies a numeric bound value by a numeric converter parameter,
 * such as a fraction times a width.
 */
using Agilent.AriaMx.Localization;
using System;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.MainExperiment
{
  public  class PercentageToWidthConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val,param;

            // Both operands are parsed from their ToString text in the current culture; if either
            // fails, the value passes through unchanged. Example: 0.25 and 400 give 100.
            if (double.TryParse(value.ToString(), out val) && double.TryParse(parameter.ToString(), out param))
            {
                return val = val * param;
             
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Converts the bound value back to double without dividing by the parameter; if
                // the conversion throws, the original object is returned.
                return System.Convert.ToDouble(value);
            }
            catch (Exception)
            {
                return value;
            }
        }
  }
}
