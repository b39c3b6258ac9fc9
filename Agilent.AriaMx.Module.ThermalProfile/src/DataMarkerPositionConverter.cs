/*
 * Shifts a data marker's vertical position by an offset given as the converter parameter, pulling
 * markers below a threshold position upward. An offset of exactly 7 uses the ramp threshold 97;
 * any other offset uses the plateau threshold 87.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class DataMarkerPositionConverter : IValueConverter
    {
        #region Constants

        private const double PLATEAU_THRESHOLD_Y_POSITION = 87;
        private const double RAMP_THRESHOLD_Y_POSITION = 97;
        private const double RAMPING_OFFSET = 7;

        #endregion Constants

        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double yOffset = 0;
            double yPosition = 0;
            // Both inputs are parsed from their ToString text with the current culture, and if
            // either fails to parse, InvalidCastException is thrown. A position of exactly 0 is
            // returned as 0 with no offset applied.
            if (double.TryParse(parameter.ToString(), out yOffset) && double.TryParse(value.ToString(), out yPosition))
            {
                if (yPosition == 0)
                {
                    return 0;
                }

                // Example: offset 7 and position 100 pass the ramp threshold, giving 100 - 42 =
                // 58. Offset 4 and position 90 pass the plateau threshold, giving 90 - 10 = 80.
                // Below the thresholds, position 50 with offset 7 gives 57.
                if (IsRampDataMarkerOverlapped(yOffset, yPosition))
                {
                    return yPosition - yOffset * 6;
                }

                if (IsPlateauDataMarkerOverlapped(yOffset, yPosition))
                {
                    return yPosition - yOffset * 2.5;
                }

                return (yPosition + yOffset);
            }

            throw new InvalidCastException();
        }

        private bool IsRampDataMarkerOverlapped(double yOffset, double yPosition)
        {
            return yOffset == RAMPING_OFFSET && yPosition > RAMP_THRESHOLD_Y_POSITION;
        }

        private bool IsPlateauDataMarkerOverlapped(double yOffset, double yPosition)
        {
            return yOffset != RAMPING_OFFSET && yPosition > PLATEAU_THRESHOLD_Y_POSITION;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods
    }
}
