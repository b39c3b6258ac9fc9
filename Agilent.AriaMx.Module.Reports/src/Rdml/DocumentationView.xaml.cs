using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for DocumentationView.xaml
    /// </summary>
    [ViewExportAttribute(RegionName = "Documentation")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DocumentationView : UserControl
    {
        #region constructor

        
        public DocumentationView()
        {
            InitializeComponent();
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        [Import]
        public ViewModels.DocumentationViewModel ViewModel
        {
            get
            {
                return this.DataContext as ViewModels.DocumentationViewModel;
            }
            set
            {
                // Both delegates move together from the old view model to the new one, so only the
                // current view model can ask for confirmation or trigger cleanup.
                if (this.ViewModel != null)
                {
                    this.ViewModel.GetDeleteConfirmation = null;
                    this.ViewModel.CleanupAction = null;
                }
                this.DataContext = value;
                if (this.ViewModel != null)
                {
                    this.ViewModel.GetDeleteConfirmation = GetDeleteConfirmation;
                    this.ViewModel.CleanupAction = new Action(Cleanup);
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shared by the row delete buttons and the New button. The Click handler runs before
            // the bound command, so the drop-down is closed first.
            this.documentationIdComboBox.IsDropDownOpen = false;
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        private void Cleanup()
        {
            this.ViewModel = null;
        }

        /// <summary>
        /// Gets the delete confirmation.
        /// </summary>
        /// <param name="documentationId">The documentation id.</param>
        /// <returns></returns>
        private bool GetDeleteConfirmation(string documentationId)
        {
            // The documentation id fills the first placeholder of the localized message. Only Yes
            // confirms; closing the box any other way returns false.
            MessageBoxCustomResult result = this.ShowMessageBox(
                string.Format(LocalizationManager.DeleteDocumentationConfirmation, documentationId),
                LocalizationManager.DeleteDocumentationTitle,
                MessageBoxCustomButton.YesNo,
                MessageBoxCustomIcon.Question);
            return result == MessageBoxCustomResult.Yes;
        }
        #endregion
    }
}
