using System;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Turns a numeric value into a font size for plate row and column labels, capped at 20.
    /// </summary>
    public class PlateRowColumnFontSizeConverter : IValueConverter
    {
        /// <summary>
        /// Minimum font size
        /// </summary>
        private const double MINIMUM_FONT_SIZE = 12;
        /// <summary>
        /// Maximum font size
        /// </summary>
        private const double MAXIMUM_FONT_SIZE = 20;
        /// <summary>
        /// Default font size
        /// </summary>
        private const double DEFAULT_FONT_SIZE = 12;

        /// <summary>
        /// Convert Model Number to Font Size Value
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Font Size</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double fontSize = DEFAULT_FONT_SIZE;

            // Only a double target is accepted. Binding to any other property type throws.
            if (targetType != typeof(double))
            {
                throw new InvalidOperationException("The target type must be Double");
            }

            if (value != null)
            {
                // Numbers and numeric strings convert. A non-numeric string throws
                // FormatException.
                var font = System.Convert.ToDouble(value);
                // Zero or a negative value keeps the default of 12.
                if (font > 0)
                {
                    fontSize = font;
                }
            }

            // Only the upper bound is applied. For example, 25 becomes 20 and 8 stays 8.
            return (fontSize > MAXIMUM_FONT_SIZE) ? MAXIMUM_FONT_SIZE : fontSize;
        }

        /// <summary>
        /// Convert Font Size to Model Number back
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Model Number</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
