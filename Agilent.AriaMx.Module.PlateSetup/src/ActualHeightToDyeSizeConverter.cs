using System;
using System.Globalization;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// A multi value converter for converting the actual height and actual width of the dye to the dye size.
    /// </summary>
    public class ActualHeightToDyeSizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the actual height and actual width of the dye to the dye size.
        /// </summary>
        /// <param name="value">The Actual Height and Actual Width of the dye/well.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                throw new InvalidOperationException("The target type must be Double");
            }

            // values[0] is the height and values[1] the width; the width is divided by three.
            double height = System.Convert.ToDouble(value[0]);
            double width = System.Convert.ToDouble(value[1]) / 3;
            // For example, height 30, width 60 and parameter 0.5 give min(30, 20) * 0.5 = 10. The
            // parameter is parsed with the invariant culture.
            return (System.Math.Min(height, width) * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">Dye size.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Nothing; always throws.</returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
