/*
 * Displays run information in the "Run" region, with a new instance for each import. Its view
 * model arrives through MEF into ViewModel and is stored as the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel.Composition;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for RunInformationView.xaml
    /// </summary>
    [ViewExportAttribute(RegionName = "Run")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RunInformationView : UserControl
    {
        #region  constructor         



        public RunInformationView()
        {
            InitializeComponent();
        }

        #endregion

        #region properties

        [Import]
        public ViewModels.RunInformationViewModel ViewModel
        {
            get
            {
               return  this.DataContext as ViewModels.RunInformationViewModel;
            }
            set
            {
                // This setter only swaps the DataContext and registers no cleanup action, so
                // assigning null simply leaves the bindings without a source.
                this.DataContext = value;
            }
        }

        #endregion
    }
}
