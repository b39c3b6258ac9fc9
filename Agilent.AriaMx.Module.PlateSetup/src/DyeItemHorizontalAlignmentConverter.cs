using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Converts the dye item horizontal align.
    /// </summary>
    public class DyeItemHorizontalAlignmentConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the dye item horizontal align.
        /// </summary>
        /// <param name="values">Dye items.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null dye stretches across the cell; values[0] must be a DyeInfo or null, or the
            // cast throws.
            DyeInfo dyeInfo = (DyeInfo)values[0];
            if (dyeInfo == null)
            {
                return HorizontalAlignment.Stretch;
            }

            IEnumerable<DyeInfo> source = values[1] as IEnumerable<DyeInfo>;
            if (source == null)
            {
                return HorizontalAlignment.Left;
            }

            // A dye placed after a null entry in the list aligns right; a dye placed before any
            // null, or a list with no null, aligns left.
            foreach (DyeInfo t in source)
            {
                // Items are compared by reference through the == operator.
                if (dyeInfo == t)
                {
                    return HorizontalAlignment.Left;
                }
                if (t == null)
                {
                    return HorizontalAlignment.Right;
                }
            }

            return HorizontalAlignment.Left;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">Dye item horizontal align.</param>
        /// <param name="targetTypes">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Nothing; always throws.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
