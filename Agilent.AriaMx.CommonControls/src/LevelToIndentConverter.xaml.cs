/*
 * Turns a tree depth into a left margin for indenting rows; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Agilent.AriaMx.CommonControls
{
    public class LevelToIndentConverter : IValueConverter
    {
        private const double m_indentSize = 19.0;
        public object Convert(object value, Type type, object parameter, CultureInfo culture)
        {
            // Each level adds 19 units of left margin, so level 2 gives Thickness(38,0,0,0); value
            // must be a boxed int or the cast throws.
            return new System.Windows.Thickness((int)value * m_indentSize, 0, 0, 0);
        }
        public object ConvertBack(object value, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
