/*
 * Computes the height of a segment header or footer label from a bound height. It multiplies the
 * height by a ratio from the converter parameter, then clamps the result to the range 15 to 30.
 * ConvertBack throws, so bindings must be one-way.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows;

    public class ActualHeightToSegmentHeaderFooterHeightConverter : IValueConverter
    {
        #region Constants

        private const double DEFAULT_LABEL_HEIGHT_RATIO = 0.1;
        private const double MINIMUM_LABEL_HEIGHT = 15;
        private const double MAXIMUM_LABEL_HEIGTH = 30;

        #endregion Constants

        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Holds the ratio applied to the height, which is 0.1 unless the parameter supplies a
            // positive one.
            double labelHeight = DEFAULT_LABEL_HEIGHT_RATIO;
            double desiredHeight = MINIMUM_LABEL_HEIGHT;

            if (targetType != typeof(double))
            {
                throw new InvalidOperationException("The target type must be Double");
            }

            if (value != null)
            {
                double tempLabelHeightRatio = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                if (tempLabelHeightRatio > 0)
                {
                    labelHeight = tempLabelHeightRatio;
                }
                
                double actualHeight = System.Convert.ToDouble(value);
                if (actualHeight > 0)
                {
                    desiredHeight = actualHeight * labelHeight;
                }
            }

            // The clamp also covers a null value or a non-positive height, both of which leave 15.
            // Example with ratio 0.1: height 100 gives 10, which is raised to 15; 200 gives 20;
            // 400 gives 40, which is capped at 30.
            if (desiredHeight < MINIMUM_LABEL_HEIGHT)
            {
                desiredHeight = MINIMUM_LABEL_HEIGHT;
            }

            return (desiredHeight > MAXIMUM_LABEL_HEIGTH) ? MAXIMUM_LABEL_HEIGTH : desiredHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion Methods
    }
}
