/*
 * A WPF user control that MEF creates as a new instance per import and that receives its view
 * model by import. When the view model is assigned, the view hands its own dialog methods to
 * delegates on the view model, so the view model can ask for confirmations, names, folders and
 * file paths without touching windows itself. Folder selection checks that Excel is registered
 * when exporting to Excel. It then creates the default report folder under the public Documents
 * folder and checks that the chosen folder exists and is writable, reading the folder's access
 * rules. The single-file LIMS export proposes a file name that does not yet exist in the default
 * folder. Cleanup sets the property to null, which clears the DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.Views;
using System.Security.AccessControl;
using System.Security.Principal;
using Agilent.AriaMx.Module.Reports.Enum;

#pragma warning disable 1591

namespace Agilent.AriaMx.Module.Reports
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportConfigurationView : UserControl
    {
        public ExportConfigurationView()
        {
            this.InitializeComponent();
        }

        [Import]
        public ExportConfigurationViewModel ViewModel
        {
            // Returns null when the DataContext is unset or holds another type, so callers below
            // check for null before use.
            get { return this.DataContext as ExportConfigurationViewModel; }
            set
            {
                this.DataContext = value;
                // Skipping the wiring on null lets Cleanup clear the DataContext through this same
                // setter.
                if (value != null)
                {
                    // The view model asks the user through these dialogs of the view.
                    value.SaveConfirmation = SaveConfirmation;
                    value.GetDeleteConfirmation = GetDeleteConfirmation;
                    value.GetPreferenceName = GetPreferenceName;
                    value.OpenFolderSelectionDialog = OpenFolderSelectionDialog;
                    value.GetLimsDataExportSingleFilePath = GetLimsDataExportSingleFilePath;
                    // Errors reported by the view model use the same message box as the other
                    // dialogs here, with a single OK button.
                    value.ShowError = (message, caption) => this.ShowMessageBox(message, caption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    value.CleanupAction = Cleanup;
                }
            }
        }

        /// <summary>
        /// Shows the folder browser starting at the given folder.
        /// </summary>
        /// <param name="selectedPath">The folder selected first.</param>
        /// <returns>the chosen folder, or null when cancelled</returns>
        private string ShowFolderBrowserDialog(string selectedPath)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = selectedPath;
                // Cancelling or closing the dialog gives null, not the starting folder.
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private bool GetDeleteConfirmation(string configurationName)
        {
            // Only a Yes answer counts as confirmation; No or closing the box gives false.
            return this.ShowMessageBox(String.Format(LocalizationManager.DeleteConfirmation, configurationName), LocalizationManager.DeleteDefinition, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes ? true : false;
        }

        private bool SaveConfirmation(string configurationName)
        {
            return this.ShowMessageBox(String.Format(LocalizationManager.SaveCurrentDefinitionMessage, configurationName), LocalizationManager.SaveCurrentDefinitionTitle, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes ? true : false;
        }

        /// <summary>
        /// Returns the entered name, or an empty string when the window is not closed with a true
        /// result.
        /// </summary>
        private string GetPreferenceName(List<string> existingNames, bool isSaveDialog)
        {
            AddNewPreferenceWindow newview = new AddNewPreferenceWindow();
            newview.Owner = Application.Current.MainWindow;
            if (!isSaveDialog)
            {
                // The option to reuse the current settings only makes sense when saving, so it is
                // hidden otherwise.
                newview.IsUseCurrentSettingVisible = Visibility.Collapsed;
            }
            newview.ExistingNames = existingNames;
            string newPreferenceName = newview.ShowDialog() == true ? newview.PreferenceName : String.Empty;            
            if (isSaveDialog)
            {
                // Copied whenever the dialog is in save mode, even after a cancel, so the flag
                // reflects the window's last state.
                ViewModel.UserCurrentSettings = newview.UseCurrentSetting;
            }
            
            return newPreferenceName;
        }

        private string OpenFolderSelectionDialog()
        {
            // Two different "no folder" values come back: an empty string when there is no view
            // model or Excel is missing, and null on cancel or a failed check below. Callers must
            // handle both.
            if(null == ViewModel)
            {
                return String.Empty;
            }

            //Check if Excel file export is selected
            if(ExportSaveType.Excel == ViewModel.SelectedExportSetting.ExportSaveType)
            {
                //Check if Excel is installed on this machine. The below code will return a null value if Excel not installed.
                Type officeType = Type.GetTypeFromProgID("Excel.Application");
                // GetTypeFromProgID gives null when the ProgID is not registered, which is taken
                // to mean Excel is not installed.
                if (null == officeType)
                {
                    this.ShowMessageBox(LocalizationManager.GetLocalizedString("ExcelNotInstalledMessage"), LocalizationManager.GetLocalizedString("Error"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    return string.Empty;
                }
            }

            // Show folder browser dialog to select export location
            // The default export location is the default report folder under the public 'Documents' folder
            string aliasFolder = LocalizationManager.GetLocalizedString("DefaultReportPath");
            string baseFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string defaultReportFolder = baseFolderPath + "\\" + aliasFolder;

            // Created so the browser can open in it; an error while creating it is not caught
            // here.
            if (!Directory.Exists(defaultReportFolder))
                Directory.CreateDirectory(defaultReportFolder);

            string returnPath = this.ShowFolderBrowserDialog(defaultReportFolder);

            if (!String.IsNullOrEmpty(returnPath))
            {
                // Check if returned path exists
                if (!Directory.Exists(returnPath))
                {
                    this.ShowMessageBox(String.Format(LocalizationManager.UnableToLocateFolderMessage, returnPath), LocalizationManager.UnableToLocateFolderTitle, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    return null;
                }
                else
                {
                    // A folder the user cannot write to is rejected here rather than failing later
                    // during the export.
                    if (!UserHasDirectoryAccessRights(returnPath, FileSystemRights.Write))
                    {
                        this.ShowMessageBox(LocalizationManager.GetLocalizedString("WritePermissionDeniedErrorMessage"), LocalizationManager.GetLocalizedString("Error"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                        return null;
                    }
                }

                return returnPath;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns false as soon as a matching Deny rule applies to the current user. It returns
        /// true only if at least one matching Allow rule applies and no such Deny rule does. A rule
        /// matches when it shares any bit with accessRights and names an account the user is in the
        /// role of.
        /// </summary>
        public static bool UserHasDirectoryAccessRights(string path, FileSystemRights accessRights)
        {
            bool isInRoleWithAccess = false;

            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                DirectorySecurity acl = di.GetAccessControl();
                // Explicit and inherited rules are both read, with identities given as account
                // names so they can be passed to IsInRole.
                AuthorizationRuleCollection rules = acl.GetAccessRules(true, true, typeof(NTAccount));

                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(currentUser);
                foreach (AuthorizationRule rule in rules)
                {
                    FileSystemAccessRule fsAccessRule = rule as FileSystemAccessRule;
                    if (fsAccessRule == null)
                        continue;

                    // Any overlapping bit counts, not all requested bits. For example, a rule
                    // granting only WriteData matches a request for Write, because Write includes
                    // WriteData.
                    if ((fsAccessRule.FileSystemRights & accessRights) > 0)
                    {
                        NTAccount ntAccount = rule.IdentityReference as NTAccount;
                        // Rules whose identity could not be given as an account name cannot be
                        // checked by role, so they are ignored.
                        if (ntAccount == null)
                        {
                            continue;
                        }

                        if (principal.IsInRole(ntAccount.Value))
                        {
                            // A Deny wins even if an Allow was already seen, because the check
                            // returns at once.
                            if (fsAccessRule.AccessControlType == AccessControlType.Deny)
                                return false;
                            isInRoleWithAccess = true;
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Being unable to read the folder's access rules is treated as having no access.
                return false;
            }

            return isInRoleWithAccess;
        }

        private void Cleanup()
        {
            this.ViewModel = null;
        }

        /// <summary>
        /// Returns an empty string without a view model, null on cancel or on any error, and
        /// otherwise the chosen path.
        /// </summary>
        private string GetLimsDataExportSingleFilePath(string defaultFileName)
        {
            try
            {
                if (null == ViewModel)
                { 
                    return string.Empty; 
                }

                var savedialog = new System.Windows.Forms.SaveFileDialog();
                string aliasFolder = LocalizationManager.DefaultReportPath;
                string baseFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);                
                // Built the same way as the default folder in OpenFolderSelectionDialog, but reads
                // the alias from a LocalizationManager property instead of by key.
                string defaultReportFolder = string.Format("{0}\\{1}", baseFolderPath, aliasFolder);
                string exportFileName = string.Empty;
                Int32 extensionFileName = 0;
                StringBuilder tempFileName = new StringBuilder();
                string fileExtensionMethod = string.Empty;                

                if (!Directory.Exists(defaultReportFolder))
                    Directory.CreateDirectory(defaultReportFolder);                

                // Csv gives .csv; every other format falls back to .txt.
                if (ViewModel.LIMSDataExportSettings.ExportFileFormat == Reports.Enum.LimsExportFileFormat.Csv)
                {
                    savedialog.Filter = string.Format("{0} (*{1})|*{1}", LocalizationManager.CsvFiles, ".csv");
                    savedialog.DefaultExt = ".csv";
                    fileExtensionMethod = ".csv";
                }
                else
                {
                    savedialog.Filter = string.Format("{0} (*{1})|*{1}", LocalizationManager.TextFiles, ".txt");
                    savedialog.DefaultExt = ".txt";
                    fileExtensionMethod = ".txt";
                }

                // filename validation - it should not allow if file name already exists in the directory
                do
                {
                    // Example: defaultFileName "Run.xlsx" with Csv proposes "Run.csv". If that
                    // exists in the default folder it tries "Run (1).csv", then "Run (2).csv",
                    // until a free name is found. The original extension is always stripped first.
                    tempFileName.Clear();
                    tempFileName.Append(Path.GetFileNameWithoutExtension(defaultFileName));

                    // A counter of zero means the first pass, which adds no number suffix.
                    if (extensionFileName != 0)
                    {                        
                        tempFileName.Append(string.Format(" ({0})", extensionFileName));
                    }

                    tempFileName.Append(fileExtensionMethod);

                    exportFileName = tempFileName.ToString();
                    // Incremented after the name is built, so the next pass tries the next number.
                    extensionFileName++;
                }
                while (File.Exists(Path.Combine(defaultReportFolder, exportFileName)));

                savedialog.FileName = exportFileName;
                // Only the proposal is made in the default folder; the user may still pick another
                // folder or an existing file.
                savedialog.InitialDirectory = defaultReportFolder;

                System.Windows.Forms.DialogResult result = savedialog.ShowDialog();
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    return savedialog.FileName.AddDefaultFileExtension(savedialog.DefaultExt);
                }

                return null;
            }
            catch (PathTooLongException)
            {
                // This catch must stay before the general one, or a path that is too long would
                // get the general error message instead.
                this.ShowMessageBox(LocalizationManager.LimsExportPathTooLong, LocalizationManager.Error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return null;
            }
            catch (Exception)
            {
                // Any other failure, including creating the default folder, is reported with a
                // general message and gives null.
                this.ShowMessageBox(LocalizationManager.LimsExportGeneralError, LocalizationManager.Error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return null;
            }
        }        
    }
}
#pragma warning restore 1591
