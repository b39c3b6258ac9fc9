using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Value converter that negates a double or int value.
    /// </summary>
    internal class NegativeConverter : IValueConverter
    {
        #region IValueConverter members

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">Double or int to negate</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The negated value, or Binding.DoNothing for other types.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Negate(value);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">Double or int to negate</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The negated value, or Binding.DoNothing for other types.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Negate(value);
        }

        /// <summary>
        /// Only exact double and int are negated. Boxed float, long and so on return DoNothing, so
        /// the binding target keeps its value. A null value is not handled, because GetType is
        /// called on it.
        /// </summary>
        private object Negate(object value)
        {
            Type type = value.GetType();
            if (type == typeof(double))
            {
                return -(double)value;
            }
            else if (type == typeof(int))
            {
                // Negating int.MinValue gives int.MinValue again in the default unchecked context.
                return -(int)value;
            }
            else
            {
                return Binding.DoNothing;
            }
        }

        #endregion
    }
}
