/*
 * Supplies WPF binding converters that turn view-model values into visuals or display text.
 * Booleans become Visibility values or their negation, color strings and well types become brushes
 * through ShareResources, and dye or target names become foreground brushes looked up in a
 * DyeConfiguration. Number lists become chart polygons, protocol types become image resource
 * paths, and second counts become clock strings. Only InverseBooleanConverter and
 * TimeToStringConverter implement ConvertBack; the others throw NotImplementedException there, so
 * they work only in one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Infrastructure
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is a '|'-separated flag list. Exactly "Hidden" maps false to Hidden
            // instead of Collapsed, and any list containing "Inverse" flips the mapping. For
            // example, "Inverse|Hidden" with true gives Hidden, while "Hidden|Other" has no
            // Inverse and falls through to the default.
            string parameterString = parameter as string;
            // The value must be a boxed bool; null or any other type throws at this cast, even
            // when a parameter is given.
            bool booleanValue = (bool)value;
            if (!String.IsNullOrEmpty(parameterString))
            {
                if (parameterString == "Hidden")
                {
                    return booleanValue ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    string[] parameters = parameterString.Split('|');
                    if (parameters.Contains("Inverse"))
                    {
                        // Returns Hidden if Inverse + Hidden
                        if (parameters.Contains("Hidden"))
                        {
                            return booleanValue ? Visibility.Hidden : Visibility.Visible;
                        }
                        else
                        {
                            return booleanValue ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }
            }
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ColorToBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a color string or null; any other type throws at the string cast
            // before ShareResources is reached.
            return (SolidColorBrush)ShareResources.GetBrush((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

	/// <summary>
	/// Used in a MultiBinding: values[0] is a dye or target name, and the optional values[1] is a
	/// DyeInfo used as a fallback source of color.
	/// </summary>
	public class DyeNameToForegroundConverter : IMultiValueConverter
	{
		private DyeConfiguration m_dyeConfiguration;

		public DyeNameToForegroundConverter(DyeConfiguration dyeConfiguration)
		{
			m_dyeConfiguration = dyeConfiguration;
			// The two static brushes are shared by every instance, and freezing them lets bindings
			// on any thread read them.
			s_defaultForeColor.Freeze();
			s_defaultWinForeColor.Freeze();
		}

	    /// <summary>
	    /// Reuses ConvertToBrush and copies the brush's alpha, red, green and blue channels into a
	    /// System.Drawing.Color.
	    /// </summary>
	    public static System.Drawing.Color Convert(DyeConfiguration dyeConfiguration, string assignedDyeName, DyeInfo dye)
	    {
	        var brush = ConvertToBrush(dyeConfiguration, assignedDyeName, dye);
	        var color = brush.Color;
	        return System.Drawing.Color.FromArgb(color.A, brush.Color.R, brush.Color.G, brush.Color.B);
	    }

		public static SolidColorBrush ConvertToBrush(DyeConfiguration dyeConnfiguration,
			string assignedDyeName, DyeInfo dye)
		{
			// A new converter is built on each call with the given configuration, and Convert
			// ignores the null parameter and culture. The as cast yields null when the result is a
			// Brush that is not a SolidColorBrush, and black is then returned instead.
			var converter = new DyeNameToForegroundConverter(dyeConnfiguration);
			var brush = converter.Convert(new object[] { assignedDyeName, dye },
				typeof(Brush), null, null) as SolidColorBrush;
			return brush ?? s_defaultWinForeColor;
		}

	    public static Color ConvertToColor(DyeConfiguration dyeConfiguration, string assignedDyeName, DyeInfo dye)
	    {
            // Transparent is returned only if the lambda never assigns; the closure writes the
            // brush color back into this local on whichever thread runs it.
            var dyeColor = Colors.Transparent;
            Action converterAction = () =>
            {
                var brush = ConvertToBrush(dyeConfiguration, assignedDyeName, dye);
                dyeColor = brush.Color;
            };
            // CheckAccess is true on the UI thread, so the lambda runs inline there. From another
            // thread, Invoke blocks until the UI thread has run it, so dyeColor is set before the
            // return. This requires Application.Current to be non-null.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                converterAction();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(converterAction, System.Windows.Threading.DispatcherPriority.Normal);                
            }
            return dyeColor;
	    }

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Only exactly typeof(Brush) is accepted, which is what ConvertToBrush passes. A
			// binding whose target property is typed as a Brush subclass would throw here.
			if (targetType != typeof(Brush))
			{
				throw new InvalidOperationException("The target type must be System.Windows.Media.Brush");
			}

			string colorString = values[0] as string;
			DyeInfo dyeFromOutside = null;
			// The second value is optional; a one-element array leaves dyeFromOutside null.
			if (values.Count() > 1)
			{
				dyeFromOutside = values[1] as DyeInfo;
			}

			// A null name uses the supplied dye's brush; with no dye, control drops to the default
			// black at the end.
			if (null == colorString)
			{
				if (null != dyeFromOutside)
				{
					return dyeFromOutside.DyeBrush;
				}
			}
			else
			{

				// Dye names are checked before target names, so a string matching both returns the
				// dye's brush, and duplicate names resolve to the first match.
				var dyes = m_dyeConfiguration.Dyes.Where(d => (d.DyeName == colorString));

				if (dyes.Count() > 0)
				{
					return dyes.First().DyeBrush;
				}

				var targets = m_dyeConfiguration.Targets.Where(p => (p.TargetName == colorString));

				if (targets.Count() > 0)
				{
					// Check if the target is updatable and its color string is transparent
					if (targets.First().TargetBrushString.Equals(Brushes.Transparent.ToString()))
					{
						// A target stored as transparent takes its color from the supplied
						// DyeInfo, and falls back to black when none is given.
						if (dyeFromOutside != null)
						{
							return dyeFromOutside.DyeBrush;
						}
						else
						{
							return s_defaultForeColor;
						}

					}
					else
					{
						// Any other target color string is turned into a brush through
						// ShareResources.
						return ShareResources.GetBrush(targets.First().TargetBrushString);
					}
				}
			}

			// Reached when the name matches no dye or target, or when both the name and the
			// supplied dye are null.
			return s_defaultForeColor;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private static Brush s_defaultForeColor = Brushes.Black;
		private static SolidColorBrush s_defaultWinForeColor = Brushes.Black;
	}

	/// <summary>
	/// Negates in both directions, so the same instance works in two-way bindings. The target must
	/// be bool or bool?, and a null value throws at the unboxing.
	/// </summary>
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(bool) && targetType != typeof(bool?))
				throw new InvalidOperationException("The target must be a Boolean.");

			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (targetType != typeof(bool) && targetType != typeof(bool?))
				throw new InvalidOperationException("The target must be a Boolean.");

			return !(bool)value;
		}
	}

    public class MathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double margin;
            double width;
            // Both strings parse with the current culture, not the culture argument. A zero value
            // stays 0 rather than becoming the margin. For example, value 120 with parameter "-10"
            // gives 110, and value 0 gives 0. A null parameter or value throws, and unparsable
            // input throws InvalidCastException.
            if (Double.TryParse(parameter.ToString(), out margin) && Double.TryParse(value.ToString(), out width))
            {
                if (width == 0) return 0d;
                return width + margin;
            }
            throw new InvalidCastException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(List<double>), typeof(PointCollection))]
    public class PointCollectionConverter : IValueConverter
    {
        /// <summary>
        /// Builds a closed polygon on a 100-unit-high canvas: each item is plotted at y = 100 -
        /// item, and x advances by 20 per item. For [30, 50] the points are (0,100), (0,70),
        /// (20,50), (20,100). An empty list gives (0,100) and (-20,100), and a value that is not a
        /// List&lt;double&gt; is returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueList = value as List<double>;
            if (valueList == null) return value;
            var points = new List<Point>();
            points.Add(new Point(0, 100));

            var x = 0d;

            foreach (double item in valueList)
            {
                double calculatedY = item;
                points.Add(new Point(x, 100 - calculatedY));
                x += 20;
            }

            points.Add(new Point(x - 20, 100));
            return new PointCollection(points);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(ProtocolType), typeof(string))]
    public class ProtocolImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a ProtocolType, or the cast throws. Both quantitative PCR types
            // share one image set.
            var expMode = (ProtocolType)value;
            // "MouseOver" selects the B image, "Selected" the C image, and any other parameter,
            // null included, the A image.
            var state = parameter as string;
            switch (expMode)
            {
                case ProtocolType.QuantitativePCR:
                case ProtocolType.QuantitativePCR_Quick:
                    if (state == "MouseOver")
                        return "/Agilent.AriaMx.Images;component/Images/QUANT PCR_B_53x53.png";
                    if (state == "Selected")
                        return "/Agilent.AriaMx.Images;component/Images/QUANT PCR_C_53x53.png";
                    return "/Agilent.AriaMx.Images;component/Images/QUANT PCR_A_53x53.png";
                case ProtocolType.ComparativeQuantitation:
                    if (state == "MouseOver")
                        return "/Agilent.AriaMx.Images;component/Images/COMPARTV_B_53x53.png";
                    if (state == "Selected")
                        return "/Agilent.AriaMx.Images;component/Images/COMPARTV_C_53x53.png";
                    return "/Agilent.AriaMx.Images;component/Images/COMPARTV_A_53x53.png";
                case ProtocolType.AlleleDiscrimination:
                    if (state == "MouseOver")
                        return "/Agilent.AriaMx.Images;component/Images/ALLELE 1_B_53x53.png";
                    if (state == "Selected")
                        return "/Agilent.AriaMx.Images;component/Images/ALLELE 1_C_53x53.png";
                    return "/Agilent.AriaMx.Images;component/Images/ALLELE 1_A_53x53.png";
                case ProtocolType.Allelic_Discrimination_Quick:
                    if (state == "MouseOver")
                        return "/Agilent.AriaMx.Images;component/Images/ALLELE 2_B_53x53.png";
                    if (state == "Selected")
                        return "/Agilent.AriaMx.Images;component/Images/ALLELE 2_C_53x53.png";
                    return "/Agilent.AriaMx.Images;component/Images/ALLELE 2_A_53x53.png";
                case ProtocolType.UserDefined:
                    if (state == "MouseOver")
                        return "/Agilent.AriaMx.Images;component/Images/USER DEF_B_53x53.png";
                    if (state == "Selected")
                        return "/Agilent.AriaMx.Images;component/Images/USER DEF_C_53x53.png";
                    return "/Agilent.AriaMx.Images;component/Images/USER DEF_A_53x53.png";
                default:
                    // Unlisted protocol types return the enum value itself rather than a path.
                    return expMode;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

	public class WellTypeColorConverter : IValueConverter
	{
		public WellTypeColorConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var strWelltype = value as string;
			// A null, empty or non-string value gives a null brush and never reaches
			// ShareResources.
			if (string.IsNullOrEmpty(strWelltype))
			{
				return null;
			}
			return ShareResources.GetBrushByWellType(strWelltype);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class TimeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool showHours = false;
			if (value == null)
			{
				return null;
			}

			int seconds;
			// A value that does not parse as an int, such as "12.5", leaves seconds at 0 and shows
			// "00:00".
			int.TryParse(value.ToString(), out seconds);

			// The parameter comparison ignores case, so "showhour" also forces the hour field.
			if (parameter != null && String.Compare("ShowHour", parameter.ToString(), true) == 0)
			{
				showHours = true;
			}

			string secondsString = string.Empty;
			// Negative counts show the localized not-available text instead of a time.
			if (seconds < 0)
			{
				return LocalizationManager.NotAvailable;
			}

			// Splits the total into hours, minutes and seconds. For example, 3725 gives 1 h, 2
			// min, 5 s, shown as "01:02:05", while 125 gives "02:05" without ShowHour. The "00"
			// format pads to at least two digits, so 100 hours or more prints three or more
			// digits.
			int hours = seconds / 3600;
			seconds -= hours * 3600;

			int minutes = seconds / 60;
			seconds -= minutes * 60;

			if (showHours)
			{
				secondsString += string.Format("{0}:{1}:{2}", hours.ToString("00"), minutes.ToString("00"),
						seconds.ToString("00"));
			}
			else
			{
				if (hours > 0)
				{
					secondsString += string.Format("{0}:{1}:{2}", hours.ToString("00"), minutes.ToString("00"),
						seconds.ToString("00"));
				}
				else
				{
					secondsString += string.Format("{0}:{1}", minutes.ToString("00"), seconds.ToString("00"));
				}
			}

			return secondsString;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null)
			{
				// The split keeps at most three parts, so in "1:2:3:4" the last part is "3:4",
				// which fails to parse. Any part that fails to parse counts as 0. For example,
				// "01:02:05" becomes 1*3600 + 2*60 + 5 = 3725, the reverse of Convert.
				string[] values = value.ToString().Split(new[] { ':' }, 3, StringSplitOptions.None);
				switch (values.Count())
				{
					case 1:
						int seconds;
						int.TryParse(values[0], out seconds);
						return seconds;
					case 2:
						int minutes;
						int.TryParse(values[0], out minutes);
						int remainSecond;
						int.TryParse(values[1], out remainSecond);
						return minutes * 60 + remainSecond;
					case 3:
						int hours;
						int.TryParse(values[0], out hours);
						int remainMin;
						int.TryParse(values[1], out remainMin);
						int remainSec;
						int.TryParse(values[2], out remainSec);
						return hours * 3600 + remainMin * 60 + remainSec;
					default:
						return null;
				}
			}
			// A null display value converts back to null rather than 0.
			return null;
		}
	}
}
