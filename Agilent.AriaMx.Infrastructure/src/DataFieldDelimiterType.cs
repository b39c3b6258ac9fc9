/*
 * Lists the delimiter choices for data fields, each tagged with a localization key for its display
 * text through the description type converter.
 */
using System.ComponentModel;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Infrastructure
{
    #region DataFieldDelimiterType

    /// <summary>
    /// user configuration for deliminator in options
    /// </summary>
    [TypeConverter(typeof(EnumToDescriptionConverter))]
    public enum DataFieldDelimiterType
    {
        [LocalizeDescription("DelimiterComma")]
        Comma = 0,
        [LocalizeDescription("DelimiterSemicolon")]
        Semicolon = 1,
        /// <summary>
        /// Tab, space and vertical bar are marked not browsable, so only comma and semicolon stay
        /// listed wherever browsable attributes are honored.
        /// </summary>
        [LocalizeDescription("DelimiterTab")]
        [Browsable(false)]
        TabSpace = 2,
        [LocalizeDescription("DelimiterSpace")]
        [Browsable(false)]
        Space = 3,
        [LocalizeDescription("DelimiterVerticalBar")]
        [Browsable(false)]
        VerticalBar = 4
    } 
    #endregion
}
