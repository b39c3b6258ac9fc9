/*
 * Hosts the allele settings view in its region, with the imported view model as its data context.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.PlateSetup
{
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "AlleleSetttingsPanelRegion")]
    public partial class AlleleSettingPanel : UserControl
    {
        public AlleleSettingPanel()
        {
            InitializeComponent();
        }

        [Import]
        public AlleleSettingPanelViewModel ViewModel
        {
            // Write-only import: the container supplies the view model, and the view uses it only
            // as its binding source.
            set
            {
                this.DataContext = value;
            }
        }
    }
}
