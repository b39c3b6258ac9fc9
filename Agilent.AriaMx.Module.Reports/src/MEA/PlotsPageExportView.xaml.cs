/*
 * WPF view exported through MEF with a NonShared policy, so each import gets a new instance. The
 * imported PlotsPageReportViewModel is stored as the DataContext, where bindings see it, and
 * PageType is read from it. PageType falls back to Cover while the DataContext holds no such
 * model, which includes the constructor, since MEF sets property imports only after construction.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Agilent.AriaMx.Module.Reports.MEA
{
    /// <summary>
    /// Interaction logic for PlotsPageExportView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PlotsPageExportView
    {

        public PlotsPageExportView()
        {
             InitializeComponent();
        }

        #region Properties
        ///<summary>
        /// The PageType implemented by this class
        /// </summary>
        public override Agilent.AriaMx.Infrastructure.ReportServices.PageType PageType
        {
            get { return (ViewModel != null) ? ViewModel.PageType : Agilent.AriaMx.Infrastructure.ReportServices.PageType.Cover; }
        }

        /// <summary>
        /// Gets/ Sets the view model
        /// </summary>
        [Import]
        public PlotsPageReportViewModel ViewModel
        {
            get
            {
                // The as-cast returns null when the DataContext is unset or holds some other type.
                return this.DataContext as PlotsPageReportViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        #endregion
    }
}
