/*
 * Attribute that tags a member with a column header and a sort position for a list view. It can
 * also name a value-converter type and a parameter for that converter.
 */
using System;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    public class CustomListViewAttribute : System.Attribute
    {
        public CustomListViewAttribute(int sortOrder, string columnHeader)
        {
            SortOrder = sortOrder;
            ColumnHeader = columnHeader;
        }

        /// <summary>
        /// The shorter constructor leaves ColumnValueConverter and ConverterParameter null.
        /// </summary>
        public CustomListViewAttribute(int sortOrder, string columnHeader, Type valueConverter,
            object parameter)
        {
            SortOrder = sortOrder;
            ColumnHeader = columnHeader;
            ColumnValueConverter = valueConverter;
            ConverterParameter = parameter;
        }

        public int SortOrder { get; set; }

        public string ColumnHeader { get; set; }

        public Type ColumnValueConverter { get; set; }

        public object ConverterParameter { get; set; }
    }
}
