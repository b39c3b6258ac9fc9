/*
 * Holds a report's settings in an observable collection, created empty so callers can add without
 * null checks.
 */
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.Reports.Models
{
    public class ReportConfiguration
    {
        public ReportConfiguration()
        {
            ReportSettingCollection = new ObservableCollection<ReportSetting>();
        }
        /// <summary>
        /// Settable, so callers may replace the collection or set it to null.
        /// </summary>
        public ObservableCollection<ReportSetting> ReportSettingCollection { get; set; }
    }
}
