namespace Agilent.AriaMx.Module.Reports
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Microsoft.Practices.ServiceLocation;
    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Infrastructure.ReportServices;

    /// <summary>
    /// Interaction logic for ReportConfigurationView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ReportConfigurationView : UserControl
    {
        /// <summary>
        /// Default constructor for the ReportConfigurationView class.
        /// Initializes a new instance of the ReportConfigurationView class.
        /// </summary>
        public ReportConfigurationView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the DataContext for this View.
        /// </summary>
        [Import]
        public ReportConfigurationViewModel ViewModel
        {
            get
            {
                return this.DataContext as ReportConfigurationViewModel;
            }

            set
            {
                this.DataContext = value;
                if (value != null)
                {
                    // The view model asks the user through these dialogs of the view.
                    value.SaveConfirmation = SaveConfirmation;
                    value.GetDeleteConfirmation = GetDeleteConfirmation;
                    value.GetPreferenceName = GetPreferenceName;
                    value.GetFileName = GetFileName;
                    value.ValidateUser = ValidateUser;
                    value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                    value.CleanupAction = Cleanup;
                }
            }
        }

        /// <summary>
        /// This method will show a prompt to re-enter credentials to execute the requested operation.
        /// </summary>
        /// <param name="currentUserDetails">User details of current user</param>
        /// <returns>True/False depending on success/failure</returns>
        private bool ValidateUser(UserDetails currentUserDetails)
        {
            // The window comes from the service locator, so its creation policy there decides
            // whether it is a new instance.
            ValidateUserWindow validateWindow = ServiceLocator.Current.GetInstance<ValidateUserWindow>();
            validateWindow.ViewModel.UserDetails = currentUserDetails;
            validateWindow.Owner = Application.Current.MainWindow;
            validateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Closing the dialog without a result counts as a failed validation.
            bool result = validateWindow.ShowDialog() ?? false;
            // The window's view model is cleaned whether validation passed or failed.
            validateWindow.ViewModel.Cleanup();
            return result;
        }

        /// <summary>
        /// This method will get confirmation to delete the given configuration name.
        /// </summary>
        /// <param name="configurationName">Configuration name</param>
        /// <returns>True/False depending on User action</returns>
        private bool GetDeleteConfirmation(string configurationName)
        {
            return this.ShowMessageBox(string.Format(
                                                CultureInfo.CurrentCulture,
                                                LocalizationManager.DeleteConfirmation,
                                                configurationName),
                                            LocalizationManager.DeleteDefinition,
                                            MessageBoxCustomButton.YesNo,
                                            MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;
        }

        /// <summary>
        /// This method will get confirmation to save the given configuration name.
        /// </summary>
        /// <param name="configurationName">Configuration name</param>
        /// <returns>True/False depending on User action</returns>
        private bool SaveConfirmation(string configurationName)
        {
            return this.ShowMessageBox(string.Format(
                                                CultureInfo.CurrentCulture,
                                                LocalizationManager.SaveCurrentDefinitionMessage,
                                                configurationName),
                                            LocalizationManager.SaveCurrentDefinitionTitle,
                                            MessageBoxCustomButton.YesNo,
                                            MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;
        }

        /// <summary>
        /// This method will get new configuration name. This will prompt the user to enter the name.
        /// </summary>
        /// <param name="existingNames">List of existing configuration names</param>
        /// <param name="isSaveDialog">Specifies whether called from save configuration dialog</param>
        /// <returns>Preference name entered by user</returns>
        private string GetPreferenceName(List<string> existingNames, bool isSaveDialog)
        {
            var addPrefWindow = new AddNewPreferenceWindow();
            addPrefWindow.Owner = Application.Current.MainWindow;

            if (!isSaveDialog)
            {
                // The use-current-setting option only applies when saving, so it is hidden
                // otherwise.
                addPrefWindow.IsUseCurrentSettingVisible = Visibility.Collapsed;
            }
            
            addPrefWindow.ExistingNames = existingNames;

            var result = addPrefWindow.ShowDialog() ?? false;
            // A cancelled dialog returns an empty name, not null.
            string prefName = result ? addPrefWindow.PreferenceName : string.Empty;

            if (isSaveDialog)
            {
                // This is read even when the dialog is cancelled, so it keeps the window's last
                // value.
                this.ViewModel.UserCurrentSettings = addPrefWindow.UseCurrentSetting;
            }

            return prefName;
        }

        /// <summary>
        /// Shows Save dialog to write report file
        /// </summary>
        /// <param name="fileName">Report file name</param>
        /// <returns>Write report using the file name returned</returns>
        private string GetFileName(string fileName)
        {
            // Returns empty when no view model is attached, but null when the user cancels the
            // save dialog, so callers must handle both.
            if (this.ViewModel == null)
            {
                return string.Empty;
            }

            var fileDialog = new System.Windows.Forms.SaveFileDialog();

            string destinationPath = LocalizationManager.GetLocalizedString("DefaultReportPath");

            var commonDocumetsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            // The default report folder under the shared Documents folder is created if missing,
            // so the dialog can open in it.
            string path = commonDocumetsPath + @"\" + destinationPath;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // For example, a fileName of "Run1" is suggested as "Run1 Report".
            fileDialog.FileName = fileName + " Report";
            const string PdfFormat = "PDF (*.pdf)| *.pdf";
            fileDialog.Filter = PdfFormat;
            fileDialog.DefaultExt = ".pdf";
            fileDialog.InitialDirectory = path;

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Adds the .pdf extension when the name typed does not already end with it.
                string fileWithExt = fileDialog.FileName.AddDefaultFileExtension(fileDialog.DefaultExt);

                return fileWithExt;
            }

            return null;
        }

        /// <summary>
        /// Unsubscribes from all events.
        /// </summary>
        private void Cleanup()
        {
            this.ViewModel = null;
        }
    }
}
