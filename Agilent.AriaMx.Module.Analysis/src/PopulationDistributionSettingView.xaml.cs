/*
 * A settings view exported to the region named PopulationDistributionResultRegion, with a new
 * instance per export, whose imported view model is held only as its DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Analysis
{
    [ViewExport(RegionName = "PopulationDistributionResultRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PopulationDistributionSettingView : UserControl
    {
        #region Constructor

        public PopulationDistributionSettingView()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Public Properties

        [Import]
        public PopulationDistributionSettingViewModel ViewModel 
        {
            // Returns null whenever DataContext holds anything other than this view model type.
            get { return this.DataContext as PopulationDistributionSettingViewModel; }
            set { this.DataContext = value; }
        }

        #endregion Public Properties
    }
}
