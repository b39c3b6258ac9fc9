using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Converts the overlay rectangle region.
    /// </summary>
    public class OverlayRectangleRegionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the overlay rectangle region.
        /// </summary>
        /// <param name="values">Values required for the rectangle.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, Type in Silverlight).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A Rect that is the new rectangle region.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects x, y, width and height in that order; any other count gives an empty
            // rectangle.
            if (values == null || values.Length != 4)
            {
                return new Rect(0, 0, 0, 0);
            }

            /******************************************************************
             * The rectangle is bound to a multibinding, that is being updated 
             * every time the actual width and the render transform are changed 
             * and when these values become valid after the window is sized 
             * initially. The overlay rectangle could have rendered with some 
             * odd situations, such as "Auto, Auto", "Auto, 0", "NaN, 0" or 
             * "null", "0" for the width and height when a new instance of the 
             * screen is just initialized. Here is the case there is a new 
             * instance of the plate setup screen is just initialized and more
             * than one screens are loaded at once at the startup. That causes
             * the application to be crashed. Therefore, all the respective 
             * Exceptions are avoided from being thrown when the values are 
             * abnormal for the height and width.
             ******************************************************************/
            for (int i = 0; i < values.Length; i++)
            {
                double temp = double.NaN;
                // Each value is parsed from its text form with the current culture. Text that
                // cannot be parsed, NaN, and a null element all become 0.
                if (values[i] != null && double.TryParse(values[i].ToString(), out temp))
                {
                    if (double.IsNaN(temp))
                    {
                        // The values array is overwritten in place, so the binding's array holds
                        // the cleaned doubles.
                        values[i] = 0.0;    // default value
                    }
                    else
                    {
                        values[i] = temp;   // corresponding value
                    }
                }
                else
                {
                    values[i] = 0.0;        // default value
                }
            }


            return new Rect((double)values[0], (double)values[1], (double)values[2], (double)values[3]);
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">The rectangle to convert back.</param>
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
