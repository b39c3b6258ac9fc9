/*
 * Converts a step time between a count of seconds and a clock string. Convert formats an integer
 * number of seconds as hh:mm:ss or mm:ss, and ConvertBack parses one, two or three colon-separated
 * parts back into seconds.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Infrastructure
{
    public class TimeStepToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            int seconds;
            // Non-numeric text parses as 0 and is shown as "00:00".
            Int32.TryParse(value.ToString(), out seconds);

            string strVal = string.Empty;
            // Integer division truncates toward zero, so 3725 gives hours 1, then minutes 2 and
            // seconds 5, shown as "01:02:05"; -125 gives hours 0, minutes -2 and seconds -5.
            int hours = seconds/3600;
            seconds -= hours * 3600;

            int minutes = seconds/60;
            seconds -= minutes*60;

            // if hours > 0
            if (hours > 0)
            {
                strVal = string.Format("{0}:{1}:{2}", hours.ToString("00"), minutes.ToString("00"), seconds.ToString("00"));
            }
            else if (minutes >= 0 && seconds >= 0)
            {
                strVal = string.Format("{0}:{1}", minutes.ToString("00"), seconds.ToString("00"));
            }
            else
            {
                // A negative time under an hour gets a single leading minus with absolute parts,
                // so -125 becomes "-02:05".
                strVal = string.Format("-{0}:{1}", System.Math.Abs(minutes).ToString("00"), System.Math.Abs(seconds).ToString("00"));
            }


            return strVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // At most three parts are split off, so any colons after the second stay in the
                // last part, which then fails to parse and counts as 0.
                var strArray = value.ToString().Split(new char[] { ':' }, 3);
                switch (strArray.Count())
                {
                    case 1:
                        int secondsVal;
                        // A single part is taken as raw seconds; unparsable text gives 0.
                        Int32.TryParse(strArray[0], out secondsVal);
                        return secondsVal;
                    case 2:
                        int minutes;
                        int seconds;
                        Int32.TryParse(strArray[0], out minutes);
                        Int32.TryParse(strArray[1], out seconds);
                        // The minus is checked in the text because "-00:30" parses its minutes as
                        // 0 and would otherwise lose the sign; with this check it gives -30, and
                        // "-02:05" gives -125.
                        if (strArray[0].Contains('-'))
                        {
                            return ((System.Math.Abs(minutes) * 60) + System.Math.Abs(seconds)) * -1;
                        }
                        else
                        {
                            return (minutes * 60) + seconds;
                        }
                    case 3:
                        int hours;
                        Int32.TryParse(strArray[0], out hours);
                        Int32.TryParse(strArray[1], out minutes);
                        Int32.TryParse(strArray[2], out seconds);
                        // For "01:02:05" this is 3600 + 120 + 5 = 3725, the inverse of Convert's
                        // example.
                        return (hours * 3600) + minutes * 60 + seconds;
                    default:
                        return null;
                }
            }
            return null;
        }

        #endregion
    }


}
