namespace Agilent.AriaMx.Module.Reports.Enum
{
    /// <summary>
    /// Report save type enumeration
    /// </summary>
    public enum ReportSaveType
    {
        /// <summary>
        /// Default report type which saves report in PDF format
        /// </summary>
        PDF = 0,

        /// <summary>
        /// Save type which saves report in PowerPoint format
        /// </summary>
        PowerPoint = 1
    }
}
