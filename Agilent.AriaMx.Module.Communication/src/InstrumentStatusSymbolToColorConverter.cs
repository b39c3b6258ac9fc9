/*
 * Converts an instrument status symbol to a display colour. Available maps to a bright green,
 * AvailableMonitoring to YellowGreen, and Busy and Unavailable both to red. Any other value gives
 * Transparent.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Convert from instrument status symbol to color
    /// </summary>
    public class InstrumentStatusSymbolToColorConverter : IValueConverter
    {
        /// <summary>
        /// These static colours are built once, when the type is first used. All instances share
        /// them, so reassigning one changes every converter's output.
        /// </summary>
        public static Color m_greenBrush = ShareResources.GetColor("#FF50F508");
        public static Color m_redBrush = Colors.Red;
        public static Color m_yellowBrush = Colors.YellowGreen;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fallback for any status value not listed in the switch.
            Color result = Colors.Transparent;
            // The cast requires the bound value to be an InstrumentStatusSymbol.
            InstrumentStatusSymbol status = (InstrumentStatusSymbol)value;
            switch (status)
            {
                case InstrumentStatusSymbol.Available:
                    return m_greenBrush;
                case InstrumentStatusSymbol.AvailableMonitoring:
                    return m_yellowBrush;
                case InstrumentStatusSymbol.Busy:
                    return m_redBrush;
                case InstrumentStatusSymbol.Unavailable:
                    return m_redBrush;
                default:
                    return result;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
