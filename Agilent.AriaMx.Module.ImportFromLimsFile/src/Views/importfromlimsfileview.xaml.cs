/*
 * A user control, created anew for each request into the ImportFromLimsFileRegion, that takes its
 * imported view model as DataContext and gives it the view's message box and error display
 * callbacks.
 */
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.CommonControls;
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
        /// <summary>
        /// MEF sets the imported ViewModel only after this constructor returns, so the markup's
        /// controls already exist when the DataContext is assigned.
        /// </summary>
        public ImportFromLimsFileView()
        {
            // Builds the controls declared in the markup; without it the control stays empty.
            InitializeComponent();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The imported view model becomes the DataContext; the getter reads it back from there.
        /// </summary>
        [Import]
        public ImportFromLimsFileViewModel ViewModel { get { return DataContext as ImportFromLimsFileViewModel; } set { DataContext = value; value.ShowMessageBoxFunc = (m, c, b, i) => this.ShowMessageBox(m, c, b, i); value.ShowErrorMessageAction = this.ShowErrorMessageBox; } }
        #endregion Properties
    }
}
