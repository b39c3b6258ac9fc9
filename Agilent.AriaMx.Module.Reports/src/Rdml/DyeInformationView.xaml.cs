/*
 * Code-behind for the view exported to the "Dye" region, created fresh for each import, with the
 * container supplying its DyeInformationViewModel.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for DyeInformationView.xaml
    /// </summary>
    [ViewExport(RegionName = "Dye")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DyeInformationView : UserControl
    {
        public DyeInformationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is kept only as the DataContext, so reading it returns null whenever
        /// DataContext holds another type.
        /// </summary>
        [Import]
        public DyeInformationViewModel ViewModel
        {
            get { return DataContext as DyeInformationViewModel; }
            set { DataContext = value; }
        }
    }
}
