namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Class for Instrument Result Grid data item.
    /// </summary>
    public interface IColumnHeaderDataItem
    {       
        /// <summary>
        /// Represent for index of the column
        /// </summary>
        int Index { get; set; }


        /// <summary>
        /// Property for column Name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Represents property field name in ResultDataRow.
        /// </summary>
        string PropertyField { get; set; }
        

        /// <summary>
        /// Determines which columns should be displayed by default.
        /// </summary>
        bool ShowByDefault { get; set; }


        /// <summary>
        /// Whether the column to be shown in the UI or not.
        /// </summary>
        bool IsVisible { get; set; }


        /// <summary>
        /// Column width.
        /// </summary>
        double ColumnWidth { get; set; }


        /// <summary>
        /// Overrides Object.ToString().
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        string ToString();


        /// <summary>
        /// Gets type of resultdatarow value for the column
        /// </summary>
        ColumnFieldType TypeOfField { get; set; }
    }
}
