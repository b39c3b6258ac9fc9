using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.Module.ImportFromLimsFile.ViewModels;


namespace Agilent.AriaMx.Module.ImportFromLimsFile.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "ImportFromLimsFileRegion")]
    public partial class ImportFromLimsFileView : UserControl
    {
        #region Constructors
        public ImportFromLimsFileView()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The Import only satisfies MEF; the getter reads the view model from DataContext, so it
        /// is null until a DataContext of that type is set.
        /// </summary>
        [Import]
        public ImportFromLimsFileViewModel ViewModel { get { return DataContext as ImportFromLimsFileViewModel; } }
        #endregion Properties
    }
}
