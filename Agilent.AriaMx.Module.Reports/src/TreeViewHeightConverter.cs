/*
 * Turns a bound height into the space left after subtracting a fixed 170 for other controls, as a
 * non-negative number; for example, 500 gives 330 and 100 gives 70.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Reports
{
    public class TreeViewHeightConverter : IValueConverter
    {
        #region Members

        private const double CONTROLS_HEIGHT = 170;

        #endregion

        #region Method

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            double height = 0;

            if (value == null)
            {
                return height;
            }

            // When parsing fails, TryParse leaves height at 0, so unparseable input returns 0,
            // just as null does.
            if (double.TryParse(value.ToString(), out height))
            {
                return System.Math.Abs(height - CONTROLS_HEIGHT);
            }
            return System.Math.Abs(height);
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
