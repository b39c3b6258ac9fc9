/*
 * Turns a bound height into a font size for WPF bindings by multiplying the height by a ratio
 * taken from the converter parameter and capping the product at 20. Only one-way conversion is
 * supported, since ConvertBack throws.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class ActualHeightToFontSizeConverter : IValueConverter
    {
        #region Constants

        private const double DEFAULT_FONT_SIZE = 7.5;
        private const double DEFAULT_FONT_RATIO = 0.75;
        private const double MINIMUM_FONT_SIZE = 6;
        private const double MAXIMUM_FONT_SIZE = 20;

        #endregion Constants

        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double fontRatio = DEFAULT_FONT_RATIO;
            // This value is returned unchanged when the bound value is null or the height is not
            // positive.
            double fontSize = DEFAULT_FONT_SIZE;

            if (targetType != typeof(double))
            {
                throw new InvalidOperationException("The target type must be Double");
            }

            if (value != null)
            {
                double tempFontRatio = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                if (tempFontRatio > 0)
                {
                    fontRatio = tempFontRatio;
                }

                // The height is parsed with the current culture, but the parameter is parsed with
                // the invariant culture.
                double actualHeight = System.Convert.ToDouble(value);
                if (actualHeight > 0)
                {
                    fontSize = actualHeight * fontRatio;
                }

            }
            
            return (fontSize > MAXIMUM_FONT_SIZE) ? MAXIMUM_FONT_SIZE : fontSize;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion Methods
    }
}
