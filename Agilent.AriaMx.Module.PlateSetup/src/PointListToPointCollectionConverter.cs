using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Converts the point list to point collection.
    /// </summary>
    public class PointListToPointCollectionConverter : IValueConverter
    {
        /// <summary>
        /// Converts the point list to point collection.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<Point> pointList = value as ObservableCollection<Point>;
            if (pointList == null)
            {
                return value;
            }

            // An empty list returns UnsetValue so the target falls back to its default instead of
            // an empty collection; a value of another type passes through unchanged.
            return pointList.Count == 0 ? DependencyProperty.UnsetValue : new PointCollection(pointList);
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Nothing; always throws.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
