/*
 * WPF converter that binds a group of radio buttons to one enum property, with each button giving
 * its enum member name as the ConverterParameter. A button is checked only when its name equals
 * the current value, and checking it writes that member back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Agilent.AriaMx.Module.Analysis 
{
    public class EnumToRadioButtonConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns true only for the button whose parameter names the current value. It returns
        /// UnsetValue when the parameter is not a string or the value is not a defined member, and
        /// Enum.Parse throws if the parameter names no member.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String enumValue = parameter as String;

            if (enumValue == null)
                return DependencyProperty.UnsetValue;
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            object enumValueParsed = Enum.Parse(value.GetType(), enumValue);

            return enumValueParsed.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String enumValue = parameter as String;
            // Unchecking a button returns Binding.DoNothing, so only the newly checked button writes the
            // enum back.
            if (enumValue == null)
                return DependencyProperty.UnsetValue;
            if (value.Equals(false))
                return Binding.DoNothing;

            // The parameter is parsed into the bound property's enum type.
            return Enum.Parse(targetType, enumValue);
        }

        #endregion
    }
}
