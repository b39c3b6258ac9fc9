/*
 * Converts a bound list of points into a PointCollection for a WPF shape. A value that is not a
 * List<Point>, including null, passes through unchanged. The conversion is one-way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class PointListToPointCollectionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            var arrayList = value as List<Point>;
            if (arrayList == null)
            {
                return value;
            }

            var points = new List<Point>();
            foreach (var pointList in arrayList)
            {
                points.Add(pointList);
            }
            // An empty list yields DependencyProperty.UnsetValue, so the binding falls back to its
            // fallback or default value.
            if (points.Count == 0)
            {
                return DependencyProperty.UnsetValue;
            }

            return new PointCollection(points);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
