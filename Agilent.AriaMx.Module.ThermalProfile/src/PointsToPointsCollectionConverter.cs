/*
 * Builds a PointCollection from a multi-binding. Each bound value that is a Point is kept in
 * binding order. Any other value, such as DependencyProperty.UnsetValue while bindings resolve, is
 * skipped. With no points the result is DependencyProperty.UnsetValue, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class PointsToPointsCollectionConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            var arrayList = new List<Point>();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is Point)
                {
                    arrayList.Add((Point)values[i]);
                }
            }

            if (arrayList.Count > 0)
            {
                return new PointCollection(arrayList);
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
