namespace Agilent.AriaMx.Module.Reports.Enum
{
    using System.ComponentModel;

    using Agilent.AriaMx.Infrastructure;

    /// <summary>
    /// Export data save type enumeration
    /// </summary>
    public enum ExportSaveType
    {
        /// <summary>
        /// Default save type which exports data in excel format
        /// </summary>
        Excel = 0,

        /// <summary>
        /// Save type which exports data in CSV format
        /// </summary>
        CSV = 1,

        /// <summary>
        /// Save type which exports data in Text format
        /// </summary>
        Text = 2,

        /// <summary>
        /// Save type which exports data for Limsdata
        /// </summary>
        LIMS = 3,

        /// <summary>
        /// Gets RDML save type
        /// </summary>
        Rdml = 4
    }

    /// <summary>
    /// Export data delimiter enumeration
    /// </summary>
    [TypeConverter(typeof(EnumToDescriptionConverter))]
    public enum ExportDataDelimiterType
    {
        /// <summary>
        /// Comma (,) as delimiter
        /// </summary>
        [LocalizeDescription("DelimiterComma")]
        Comma = 0,

        /// <summary>
        /// Semi colon (;) as delimiter
        /// </summary>
        [LocalizeDescription("DelimiterSemicolon")]
        Semicolon = 1,

        /// <summary>
        /// Tab Space (    ) as delimiter
        /// </summary>
        [LocalizeDescription("DelimiterTab")]
        [Browsable(false)]
        TabSpace = 2,

        /// <summary>
        /// Space, ( ) as delimiter
        /// </summary>
        [LocalizeDescription("DelimiterSpace")]
        [Browsable(false)]
        Space = 3,

        /// <summary>
        /// Vertical Bar (|) as delimiter
        /// </summary>
        [LocalizeDescription("DelimiterVerticalBar")]
        [Browsable(false)]
        VerticalBar = 4
    }

    /// <summary>
    /// Export data file name field enumeration
    /// </summary>
    [TypeConverter(typeof(EnumToDescriptionConverter))]
    public enum ExportFileNameFieldType
    {
        /// <summary>
        /// Export data file name Instrument Serial Number field
        /// </summary>
        [LocalizeDescription("FileNameFieldInstrumentSN")]
        InstrumentSN = 0,

        /// <summary>
        /// Export data file name Project Name Field
        /// </summary>
        [LocalizeDescription("FileNameFieldProjectName")]
        ProjectName = 1,

        /// <summary>
        /// Export data file name Run Date and Time field
        /// </summary>
        [LocalizeDescription("FileNameFieldRunCompletionDateTime")]
        RunCompletionDateTime = 2,

        /// <summary>
        /// Export data file name Aria Mx Export field
        /// </summary>
        [LocalizeDescription("FileNameFieldAriaMxExport")]
        AriaMx = 3,

        /// <summary>
        /// Export data file name none field
        /// </summary>
        [LocalizeDescription("FileNameFieldNone")]
        None = 4
    }
}
