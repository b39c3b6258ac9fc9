/*
 * Displays the RDML header section in the region named "Header". MEF creates a new instance for
 * each import and supplies the view model through the ViewModel property.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for RdmlHeaderSection.xaml
    /// </summary>
    [ViewExportAttribute(RegionName = "Header")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RdmlHeaderSection : UserControl
    {
        #region Constructor

        public RdmlHeaderSection()
        {
            InitializeComponent();
        }
        #endregion

        #region properties

        [Import]
        public ViewModels.RdmlHeaderSectionViewModel ViewModel
        {
            get
            {
                // The view model lives only in DataContext, so the getter returns null whenever
                // the DataContext holds some other type.
                return this.DataContext as ViewModels.RdmlHeaderSectionViewModel; 
            }
            set
            {
                this.DataContext = value;
            }
        }
        #endregion
    }
}
