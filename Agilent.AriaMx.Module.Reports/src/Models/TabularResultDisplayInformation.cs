/*
 * Holds tabular result display settings: showing target information, the frozen column count and
 * the column options.
 */
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.Reports.Models
{
    public class TabularResultDisplayInformation
    {
        public bool ShowTargetInformation { get; set; }
        public int FrozenColumnCount { get; set; }
        public ObservableCollection<ColumnOption> ColumnOptions { get; set; }
    }
}
