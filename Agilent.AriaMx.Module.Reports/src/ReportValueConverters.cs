using System;
using System.Globalization;
using System.Windows.Data;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// Gives the display text of one field of a result row: the value is the row, the parameter
    /// the name of the field.
    /// </summary>
    public class ResultDataitemValueConverterForReport : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IResultDataRowItem row = value as IResultDataRowItem;
            string displayValue;
            return row != null && row.GetDisplayValue(parameter as string, out displayValue) ? displayValue : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gives the display text of one field of a thermal profile row: the value is the row, the
    /// parameter the name of the field.
    /// </summary>
    public class ThermalProfileExportDataValueConverterForReport : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ThermalProfileExportData row = value as ThermalProfileExportData;
            string displayValue;
            return row != null && row.GetDisplayValue(parameter as string, out displayValue) ? displayValue : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
