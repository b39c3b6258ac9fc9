/*
 * Holds a list of export settings, which the constructor starts empty so the list is not null
 * unless it is replaced.
 */
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.Reports.Models
{
    public class ExportConfiguration
    {
        public ExportConfiguration()
        {
            ExportSettingCollection = new ObservableCollection<ExportSetting>();
        }

        public ObservableCollection<ExportSetting> ExportSettingCollection
        {
            get;
            set;
        }
    }
}
