using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// The menu items of the most recently used HRM calibration plate files, shown as the
    /// sub-items of the recently used data menu.
    /// </summary>
    public class MostRecentlyUsedHCPFileMenuItem : ObservableCollection<MenuItem>
    {
    }
}
