/*
 * Picks one of three shared radial brushes to color a temperature: blue up to 25.9, orange from 26
 * to 52.9, and red from 53 to 99.9. The value is parsed from its string form, and anything
 * unparsable yields DependencyProperty.UnsetValue. Each brush is frozen the first time it is
 * returned from its range and stays immutable from then on.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class TemperatueToGradientColorBrushConverter : IValueConverter
    {
        /// <summary>
        /// Each brush is centered at 0.5, 0.5 with radius 0.5 in relative units. It runs from
        /// opaque white near the center to its own color at the rim.
        /// </summary>
        public static RadialGradientBrush BlueRadialBrush = new RadialGradientBrush
        {
            RadiusX = DATA,
            RadiusY = DATA,
            Center = new Point(DATA, DATA),
            GradientOrigin = new Point(DATA, DATA),
            GradientStops = new GradientStopCollection
            {
                new GradientStop(ShareResources.GetColor("#FFFFFFFF"), 0.1),
                new GradientStop(ShareResources.GetColor("#6495ED"), 0.7),
                new GradientStop(ShareResources.GetColor("#1E90FF"), 0.8),
                new GradientStop(ShareResources.GetColor("#14A5D3"), 1.0)
            }
        };

        public static RadialGradientBrush OrangeRadialBrush = new RadialGradientBrush
        {
            RadiusX = DATA,
            RadiusY = DATA,
            Center = new Point(DATA, DATA),
            GradientOrigin = new Point(DATA, DATA),
            GradientStops = new GradientStopCollection
            {
                new GradientStop(ShareResources.GetColor("#FFFFFFFF"), 0.082),
                new GradientStop(ShareResources.GetColor("#FF9900"), 0.7),
                new GradientStop(ShareResources.GetColor("#FF8C00"), 0.8),
                new GradientStop(ShareResources.GetColor("#FF6B00"), 1.0)
            }
        };

        public static RadialGradientBrush RedRadialBrush = new RadialGradientBrush
        {
            RadiusX = DATA,
            RadiusY = DATA,
            Center = new Point(DATA, DATA),
            GradientOrigin = new Point(DATA, DATA),
            GradientStops = new GradientStopCollection
            {
                new GradientStop(ShareResources.GetColor("#FFFFFFFF"), 0.082),
                new GradientStop(ShareResources.GetColor("#FF3300"), 0.767),
                new GradientStop(ShareResources.GetColor("#FF0000"), 0.8),
                new GradientStop(ShareResources.GetColor("#FE0000"), 1.0)
            }
        };

        #region IValueConverter Members

        /// <summary>
        /// This is a const, so the brush initializers above can use it even though it is declared
        /// after them.
        /// </summary>
        private const double DATA = 0.5;

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            double temp = 0.0;
            if (double.TryParse(value.ToString(), out temp))
            {
                // Zero returns the blue brush without freezing it.
                if (temp == 0)
                {
                    return BlueRadialBrush;
                }
                if (temp <= 25.9)
                {
                    // A frozen brush cannot be modified and can be shared across threads. Freezing
                    // happens once and is permanent for these static brushes.
                    if (!BlueRadialBrush.IsFrozen)
                    {
                        BlueRadialBrush.Freeze();
                    }
                    return BlueRadialBrush;
                }
                if ((temp >= 26) && (temp <= 52.9))
                {
                    if (!OrangeRadialBrush.IsFrozen)
                    {
                        OrangeRadialBrush.Freeze();
                    }
                    return OrangeRadialBrush;
                }
                if ((temp >= 53) && (temp <= 99.9))
                {
                    if (!RedRadialBrush.IsFrozen)
                    {
                        RedRadialBrush.Freeze();
                    }
                    return RedRadialBrush;
                }
                else
                    return BlueRadialBrush;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
