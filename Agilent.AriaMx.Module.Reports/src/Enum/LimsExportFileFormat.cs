namespace Agilent.AriaMx.Module.Reports.Enum
{
    /// <summary>
    /// Lims export file format enumeration
    /// </summary>
    public enum LimsExportFileFormat
    {
        /// <summary>
        /// file type Txt
        /// </summary>
        Txt = 0,

        /// <summary>
        /// File type CSV
        /// </summary>
        Csv = 1
    }
}
