namespace Agilent.AriaMx.Module.Reports.Interfaces
{
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Module.Reports.Enum;
    
    /// <summary>
    /// Defines expected functionality for a Report Page object
    /// </summary>
    public interface IReportPage
    {
        /// <summary>
        /// Gets PageType
        /// </summary>
        PageType PageType { get; }
        
        /// <summary>
        /// Returns the number of Report Pages
        /// </summary>
        /// <returns>int page count</returns>
        int GetPageCount();

        /// <summary>
        /// Returns the Report Page images
        /// </summary>
        /// <param name="reportSaveType">ReportSaveType</param>
        void GetImageData(ReportSaveType reportSaveType);
    }
}
