/*
 * Provides fixed string names for RDML export sections, and a small record that carries one
 * section item's checked state when it changes.
 */
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.Enum;


namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// These names are compile-time constants, so their values are built into any code that reads
    /// them.
    /// </summary>
    public class RdmlSectionNames
    {
        #region Field 
        public const string DOCUMENTATION = "Documentation";
        public const string GENERAL_DETAILS = "GeneralDetails";
        public const string EXPERIMENTER = "Experimenter";
        public const string DYE = "Dye";
        public const string RUN = "Run";
        public const string SAMPLE = "Sample";
        public const string TARGET = "Target";
        public const string HEADER = "Header";
        #endregion
    }
    /// <summary>
    /// A plain data holder with no change notification or validation, naming the section, the item
    /// within it and its new checked state.
    /// </summary>
    public class RdmlItemChangeInformation
    {
        public RdmlSection RdmlSection { get; set; }
        public bool IsChecked { get; set; }
        public RdmlSectionItem RdmlSectionItem { get;set;}
    }
}
