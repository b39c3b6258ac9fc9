/*
 * Hosts the RDML export preview and gives its view model two UI callbacks. One asks the user for a
 * target file through a save dialog, and the other shows error messages. Setting the MEF-imported
 * ViewModel makes it the DataContext and hands it those callbacks, so the view model can ask for a
 * path or report a failure without opening dialogs itself. Before the dialog is shown, GetFileName
 * prepares a default folder under the shared documents folder. Cleanup releases the view model and
 * asks each child result page's view model to clean up before the preview panel is emptied.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for RdmlExportPreview.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class RdmlExportPreview : UserControl
    {
        #region Constructors

        /// <summary>
        /// Extension of the exported file
        /// </summary>
        private const string RDML_EXTENSTION = ".rdml";

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmlExportPreview"/> class.
        /// </summary>
        public RdmlExportPreview()
        {
            InitializeComponent();
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        [Import]
        public RdmlExportPreviewViewModel ViewModel
        {
            get
            {
                return this.DataContext as RdmlExportPreviewViewModel;
            }

            set
            {
                // The getter reads back through DataContext, so there is no separate backing
                // field, and assigning null also clears the binding source.
                this.DataContext = value;
                if (value != null)
                {
                    // Callbacks are attached only when a view model is given.
                    value.GetFileNameFunc = this.GetFileName;
                    value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                }
            }
        }
        #endregion

       

        #region private methods

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private string GetFileName(string fileName)
        {
            // This empty string is different from the null returned when the user cancels the
            // dialog.
            if (this.ViewModel == null)
            {
                return string.Empty;
            }
            var saveRdmlFileDialog = new System.Windows.Forms.SaveFileDialog();
            string mainDirectory = LocalizationManager.GetLocalizedString("DefaultReportPath");
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            // The folder is created beforehand so the dialog can open in it; for example, a
            // localized folder name "Reports" gives <CommonDocuments>\Reports.
            string defaultPath = docPath + @"\" + mainDirectory;
            if (!System.IO.Directory.Exists(defaultPath))
            {
                System.IO.Directory.CreateDirectory(defaultPath);
            }

            saveRdmlFileDialog.FileName = fileName;

            saveRdmlFileDialog.Filter = "Rdml (*.rdml)| *.rdml";
            saveRdmlFileDialog.DefaultExt = RDML_EXTENSTION; // Default file extension
            saveRdmlFileDialog.InitialDirectory = defaultPath;
            if (saveRdmlFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // For example, a typed name "run1" comes back as "run1.rdml"; the check is
                // case-sensitive.
                if (!saveRdmlFileDialog.FileName.EndsWith(RDML_EXTENSTION))
                {
                    saveRdmlFileDialog.FileName = saveRdmlFileDialog.FileName + RDML_EXTENSTION;
                }
                return saveRdmlFileDialog.FileName;

            }

            // Null tells the caller that the user cancelled the dialog.
            return null;
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        private void Cleanup()
        {
            this.ViewModel = null;
            // Each child is searched for a nested UserControl whose DataContext is a
            // ResultPageViewModelBase, so that page's view model can release its own state before
            // the children are removed.
            foreach (FrameworkElement element in this.rdmlPreviewStackPanel.Children)
            {
                var userControl = TreeHelper.FindVisualChild<UserControl>(element);
                if (userControl != null)
                {
                    var viewModelBase = userControl.DataContext as ResultPageViewModelBase;
                    if (viewModelBase != null)
                    {
                        viewModelBase.Cleanup();
                    }
                }
            }
            this.rdmlPreviewStackPanel.Children.Clear();
        }

        #endregion

    }
}
