using System;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// A value converter for converting the actual height to the font size.
    /// </summary>
    public class ActualHeightToFontSizeConverter : IValueConverter
    {
        /// <summary>
        /// The default font size.
        /// </summary>
        private const double DEFAULT_FONT_SIZE = 7.5;

        /// <summary>
        /// The default font ratio.
        /// </summary>
        private const double DEFAULT_FONT_RATIO = .75;

        /// <summary>
        /// The minimum font size.
        /// </summary>
        private const double MINIMUM_FONT_SIZE = 6;

        /// <summary>
        /// The maximum font size.
        /// </summary>
        private const double MAXIMUM_FONT_SIZE = 50;

        /// <summary>
        /// Converts the actual height to the font size.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The type of the target property, as a  type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double fontRatio = DEFAULT_FONT_RATIO;
            double fontSize = DEFAULT_FONT_SIZE;

            // Only double targets are accepted so that a wrong binding fails at once.
            if (targetType != typeof(double))
            {
                throw new InvalidOperationException("The target type must be Double");
            }

            if (value != null)
            {
                // The parameter is parsed with the invariant culture, so the ratio in XAML is
                // written with a dot. A ratio of zero or less keeps 0.75.
                double fontRatioParam = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                if (fontRatioParam > 0)
                {
                    fontRatio = fontRatioParam;
                }

                double currentHeightParam = System.Convert.ToDouble(value);
                if (currentHeightParam > 0)
                {
                    // For example, a height of 20 with the default ratio gives 15. Without a
                    // positive height the size stays 7.5.
                    fontSize = currentHeightParam * fontRatio;
                }
            }

            // Only the upper limit of 50 is applied; the minimum constant is never used, so small
            // heights can give sizes below 6.
            return (fontSize > MAXIMUM_FONT_SIZE) ? MAXIMUM_FONT_SIZE : fontSize;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Nothing; always throws.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
