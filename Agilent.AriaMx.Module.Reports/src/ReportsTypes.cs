using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// when update report layout from outside the reporting module, pass the info
    /// </summary>
    public class PageUpdateInfo
    {
        /// <summary>
        /// used when update header/footer text info, add in UI for new item, false for deleting item
        /// </summary>
        public bool AddInUI { get; set; }
        public PageType PageType { get; set; }
        public ResultsModule ResultsModule { get; set; }
        /// <summary>
        /// used for header/footer text info
        /// </summary>
        public string Key { get; set; }
    }

    /// <summary>
    /// A plain holder with no validation. RunDate is a string, so nothing here parses or orders it.
    /// </summary>
    public class ExperimentInformation
    {
        /// <summary>
        /// There is no range check, so any value is stored as given.
        /// </summary>
        public int PathIndex { get; set; }
        public string PlateName { get; set; }
        public string RunDate { get; set; }
    }
}
