/*
 * Maps a temperature to a Y position on a chart scaled to 140 over the control height, shifting
 * nonzero temperatures up by 15. Revert maps a Y position back by the inverse formula. Heights of
 * 100 or less give 0.
 */
using System;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public static class TemperatureToYPositionConverter
    {
        private static int s_maxTemperature = 140;

        public static double Convert(double actualHeight, double temperature)
        {
            if (actualHeight <= 100)
            {
                return 0.0;
            }
            // At height 280, 95 degrees gives (140 - 110) x 280 / 140 = 60, and 0 degrees lands on
            // the bottom edge at 280.
            double temp = (temperature == 0.0) ? temperature : (temperature + 15);
            return (s_maxTemperature - temp) * actualHeight / s_maxTemperature;
        }

        public static double Revert(double actualHeight, double yPosition, double rightTemperature)
        {
            var convert2Temperature = 
                s_maxTemperature - 15 - yPosition * s_maxTemperature / actualHeight;
            //给四舍五入走一个模拟过滤
            var deltatemperature = convert2Temperature - rightTemperature;
            // 95.7 against a right temperature of 95 differs by 0.7 and is raised to 96. 94.6
            // against 95 is also raised to 95.
            if (deltatemperature > 0 && deltatemperature > 0.6)
            {
                return System.Math.Ceiling(convert2Temperature);

            }
            if (deltatemperature < 0 && deltatemperature > -0.5)
            {
                return System.Math.Ceiling(convert2Temperature);
            }
            return System.Math.Round(convert2Temperature);
        }
    }
}
