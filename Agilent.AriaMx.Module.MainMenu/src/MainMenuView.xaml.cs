/*
 * Shows the main menu's file, folder, message and management dialogs, while the view model decides
 * what to do with what the user picks. When the imported MainMenuViewModel is assigned, the setter
 * makes it the DataContext and hands it delegates to the private dialog methods. Commands in the
 * view model therefore call back here and get paths, selections or nothing back. Many paths branch
 * on ApplicationConfigurations.InComplianceMode: in that mode experiments are chosen and named
 * through database dialogs, and otherwise through standard Windows file dialogs. Three fields
 * carry state between calls, and each dialog method that returns a path returns null when the user
 * cancels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// Interaction logic for MainMenuView.xaml
    /// </summary>
    [ViewExport(RegionName = RegionNames.MAIN_MENU_REGION)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MainMenuView
    {
        /// <summary>
        /// Upper bound on the length of a saved experiment or template name, without its extension.
        /// Both save dialogs compare against it and truncate to it; for example, a 95-character
        /// name is cut to its first 90 characters.
        /// </summary>
        private const int maxLengthOfExpeirmentFileName = 90;
        /// <summary>
        /// Remembers the kind of file last opened. The open-experiment dialog uses it as its
        /// default extension, and the instrument-import dialog uses it to choose its filter index.
        /// Both methods overwrite it, so each one affects the other's next call.
        /// </summary>
        private string m_lastOpenFileDialogExtension = StorageData.EXPERIMENT_EXT;
        /// <summary>
        /// Holds the "LastSaveFileDirectory" app setting as read by GetNewFileName. If that folder
        /// cannot be read, the method replaces it with the default saved-experiments location.
        /// </summary>
        private string m_lastSavePath = string.Empty;
        /// <summary>
        /// Folder that GetNewFileName works out and ShowSaveExperimentDialog uses as the save
        /// dialog's initial directory. It is only assigned inside GetNewFileName, so it is null
        /// until that method first runs.
        /// </summary>
        private string m_selectedExperimentFilePath;

        #region Constructor

        public MainMenuView()
        {
            InitializeComponent();
        }
        #endregion

        #region Imports
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public IExperimentService ExperimentService { get; set; }

        [Import]
        public IExperimentsContainer ExperimentContainer { get; set; }

        /// <summary>
        /// The setter binds the imported view model and hands it the dialogs of this view.
        /// </summary>
        [Import]
        public MainMenuViewModel ViewModel
        {
            get { return DataContext as MainMenuViewModel; }
            set
            {
                // Binding the DataContext first makes the getter return this instance right away.
                // The delegate assignments that follow route every dialog request from the view
                // model through this view.
                DataContext = value;
                value.OpenExperimentFunction = ShowOpenExperimentDialog;
                value.SaveAsExperimentFunction = ShowSaveExperimentDialog;
                value.SaveAsTemplateFunction = ShowSaveTemplateDialog;
                value.LoadMxProDataFunction = ShowLoadMxProDataDialog;
                value.ImportInstrumentDataFunction = ShowImportInstrumentDataDialog;
                value.OpenExportFileFunction = ShowExportFileDialog;
                // Wrapped in lambdas so the view model's delegates forward to the ShowMessageBox
                // and ShowErrorMessageBox extension calls made on this view.
                value.ShowMessageBoxFunc = (message, caption, button, icon) => this.ShowMessageBox(message, caption, button, icon);
                value.ShowErrorMessageAction = message => this.ShowErrorMessageBox(message);
                value.ShowWarningMessageMaxTab = ShowInfoMessageBox;
                value.OpenUserManagementAction = ShowUserManagementDialog;
                value.OpenLogViewerAction = ShowLogViewerDialog;
                value.LogoutUserAction = LogoutUser;
                value.OpenLockDialogAction = OpenLockDialogAction;
                value.AddDatabaseAction = ShowAddDatabaseDialog;
                value.RemoveDatabaseAction = ShowRemoveDatabaseDialog;
                value.ArchiveExperimentAction = ShowArchiveExperimentDialog;
                value.RestoreExperimentAction = ShowRestoreExperimentDialog;
                value.TransactionLogAction = ShowTransactionLogDialog;
                value.ImportExperimentFunction = ShowImportExperimentDialog;
                value.ExportExperimentFunction = ShowExportExperimentDialog;
                value.OpenAssignMasterFileDialog = PromptAssignMasterFile;
                value.OpenBrowseFolderDialog = ShowBrowseFolderDialog;
            }
        }
        #endregion

        private string ShowLoadMxProDataDialog()
        {
            var loadMxProDataDialog = new OpenFileDialog
            {
                AddExtension = true,
                DefaultExt = "CSV",
                Multiselect = false,
                Title = "Open Data File",
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "MxPro Data (*.csv)| *.csv"
            };

            var result = loadMxProDataDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so comparing it with true treats both false and
            // null as a cancel.
            return (result == true) ? loadMxProDataDialog.FileName : null;
        }

        private string ShowOpenExperimentDialog()
        {
            string experimentPath = null;

            // In compliance mode, experiments are picked from the view model's
            // ExperimentInfoCollection rather than from the file system.
            if (ApplicationConfigurations.InComplianceMode)
            {
                var fileChooser = ServiceLocator.Current.GetInstance<IFileOpenDialog>() as FileOpenDialog;
                fileChooser.Owner = Application.Current.MainWindow;
                // The dialog lists the same experiment collection the view model holds, so it
                // offers only what the view model already knows about.
                fileChooser.ViewModel.ExperimentInfoCollection = ViewModel.ExperimentInfoCollection;
                fileChooser.ShowDialog();
                // Needs both an OK result and a selection. If either is missing, experimentPath
                // stays null and the view model treats the call as cancelled.
                if ((fileChooser.DialogResult.HasValue && fileChooser.DialogResult.Value) &&
                    (fileChooser.ViewModel.SelectedExperimentInfo != null))
                {
                    ViewModel.SelectedExperimentInfo = fileChooser.ViewModel.SelectedExperimentInfo;
                    // In this mode the returned "path" is the selected experiment's ExperimentId,
                    // not a file path. The selection is also stored on the view model before
                    // returning.
                    experimentPath = ViewModel.SelectedExperimentInfo.ExperimentId;
                }
            }
            else
            {
                var StandardOpenExperimentDialog = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = StorageData.s_fileDialogExperimentAndTemplateFilter,
                    DefaultExt = m_lastOpenFileDialogExtension,
                    FilterIndex = 4              
                };

                var result = StandardOpenExperimentDialog.ShowDialog();
                if (result == true) {
                    // A template-extension pick makes the template extension the default next
                    // time; anything else falls back to the experiment extension.
                    // Path.GetExtension is compared with ==, so the match is case-sensitive.
                    m_lastOpenFileDialogExtension = Path.GetExtension(StandardOpenExperimentDialog.FileName) == StorageData.TEMPLATE_EXT ? StorageData.TEMPLATE_EXT : StorageData.EXPERIMENT_EXT;
                    experimentPath = StandardOpenExperimentDialog.FileName;
                }
            }

            return experimentPath;
        }

        private string[] ShowImportExperimentDialog()
        {
            // Multiselect lets the user choose several experiment files in one import.
            OpenFileDialog StandardImportExperimentDialog = new OpenFileDialog
            {
                Multiselect = true, 
                Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter,
                DefaultExt = StorageData.EXPERIMENT_EXT,
            };

            var result = StandardImportExperimentDialog.ShowDialog() ;
            if (result == true)
            {
                if (StandardImportExperimentDialog.FileNames == null || StandardImportExperimentDialog.FileNames.Length == 0)
                    return null;

                // Default cap of 100 files. The "ImportMaximumLimit" app setting overrides it when
                // present. If that setting is present but not an integer, TryParse sets the limit
                // to 0, so any selection exceeds it.
                int maxLimitForImport = 100;

                var limitImportExperimentaion = AriaMxConfigurationManager.Current.GetAppSetting("ImportMaximumLimit");
                if (limitImportExperimentaion != null)
                    int.TryParse(limitImportExperimentaion, out maxLimitForImport);

                int numFilesBeingImported = StandardImportExperimentDialog.FileNames.Length;
                // Over the cap, the import is refused with a warning. Between 11 files and the
                // cap, the user must confirm a slow operation, and Cancel returns null.
                if (numFilesBeingImported > maxLimitForImport)
                {
                    this.ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("MaximuLimitForImportExceeded"), maxLimitForImport), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    return null;
                }
                else if (numFilesBeingImported > 10)
                {
                    var result2 = this.ShowMessageBox(LocalizationManager.GetLocalizedString("ActionTakesTime"), LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question);
                    if (result2 == MessageBoxCustomResult.Cancel)
                        return null;
                }

                bool wrongFile = false;
                // Every file must have the experiment extension, compared after lowering its case.
                // The first blank name or other extension shows one error and stops the loop, and
                // the whole selection is then rejected.
                foreach (string fileNameInDiretory in StandardImportExperimentDialog.FileNames)
                {
                    if ((string.IsNullOrWhiteSpace(fileNameInDiretory) || 
                        !Path.GetExtension(fileNameInDiretory).ToLower().Equals(StorageData.EXPERIMENT_EXT)))
                    {
                        wrongFile = true;
                        this.ShowErrorMessageBox(LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                        break;
                    }                 
                }

                // The file names are returned only when every entry passed the extension check;
                // otherwise the method falls through to null.
                if (!wrongFile)
                    return StandardImportExperimentDialog.FileNames;               

            }

            return null;
        }

        private Collection<ComplianceExperimentInfo> ShowExportExperimentDialog()
        {

            // The export dialog is resolved from the service locator and shows the view model's
            // experiment collection.
            var exportExperimentDialog = ServiceLocator.Current.GetInstance<DatabaseFileExportDialog>();
            exportExperimentDialog.Owner = Application.Current.MainWindow;
            exportExperimentDialog.ViewModel.ExperimentInfoCollection = ViewModel.ExperimentInfoCollection;
            exportExperimentDialog.ShowDialog();

            // The selection is returned whatever the dialog result was, so callers receive
            // whatever collection the dialog's view model holds after it closes.
            return exportExperimentDialog.ViewModel.SelectedExperimentInfoCollection;
        }

        private string ShowSaveExperimentDialog(string key, bool saveOnFileSystem)
        {
            bool supportMEA = false;

            // The database-backed name dialog is used only in compliance mode when the caller has
            // not asked to save to the file system. Its name is returned without the length check
            // applied below.
            if (ApplicationConfigurations.InComplianceMode && !saveOnFileSystem)
            {
                var fileSaver = new FileNameDialog();
                fileSaver.Owner = Application.Current.MainWindow;
                var result = fileSaver.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    return fileSaver.FileName;
                }
            }
            else
            {

                var saveExperimentDialog = new Microsoft.Win32.SaveFileDialog();
                // When the key is not the selected experiment, the suggested name is the closing
                // experiment's name if IsClosingExperimentSupportMEA is true, or else the name of
                // the first screen set of that key's experiment. For the selected experiment,
                // GetNewFileName computes a name and also sets m_selectedExperimentFilePath.
                saveExperimentDialog.FileName = (ExperimentService.SelectedExperimentKey != key) ?
                    (ExperimentService.IsClosingExperimentSupportMEA == true) ? ExperimentService.ClosingExperimentName : (ExperimentContainer.GetExperiment(key) as MultiPlateRunScreenSetModel)[0].Name :
                    GetNewFileName(key);
                saveExperimentDialog.RestoreDirectory = true;
                // m_selectedExperimentFilePath is only refreshed on the GetNewFileName branch
                // above. On the other branch, the value left by an earlier call, or null, becomes
                // the initial directory.
                saveExperimentDialog.InitialDirectory = m_selectedExperimentFilePath;


                if (ExperimentService.IsClosingExperimentSupportMEA == null)
                    supportMEA = ExperimentService.IsSelectedExperimentSupportMEA;
                else
                {
                    supportMEA = ExperimentService.IsClosingExperimentSupportMEA.Value;
                    ExperimentService.IsClosingExperimentSupportMEA = null;
                }

                // Experiments that support MEA are saved with the project extension and filter;
                // all others use the single-experiment extension and filter.
                if (supportMEA)
                {
                    saveExperimentDialog.Filter = StorageData.s_fileDialogProjectExperimentOnlyFilter;
                    saveExperimentDialog.DefaultExt = StorageData.PROJECT_EXT;
                }
                else
                {
                    saveExperimentDialog.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
                    saveExperimentDialog.DefaultExt = StorageData.EXPERIMENT_EXT;
                } 

                var result = saveExperimentDialog.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // Only the name without extension is measured. If it exceeds the limit, the
                    // user can accept a truncated name (OK) or abandon the save (Cancel returns
                    // null).
                    if (Path.GetFileNameWithoutExtension(saveExperimentDialog.SafeFileName).Length > maxLengthOfExpeirmentFileName)
                    {
                        var isUserNeedsToSave =
                                this.ShowMessageBox(string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, maxLengthOfExpeirmentFileName),
                                LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question);
                        if (isUserNeedsToSave == MessageBoxCustomResult.OK)
                        {
                            var expFileName = Path.GetFileNameWithoutExtension(saveExperimentDialog.SafeFileName).Substring(0, maxLengthOfExpeirmentFileName);

                            // Rebuilds the path from the dialog's directory, a backslash and the
                            // truncated name. AddDefaultFileExtension is then given the dialog's
                            // DefaultExt, because the extension was stripped.
                            return string.Format("{0}\\{1}", Path.GetDirectoryName(saveExperimentDialog.FileName), expFileName).AddDefaultFileExtension(saveExperimentDialog.DefaultExt);
                        }

                        return null;
                    }

                    // Names within the limit return the dialog's full path, passed through
                    // AddDefaultFileExtension with the same DefaultExt.
                    return saveExperimentDialog.FileName.AddDefaultFileExtension(saveExperimentDialog.DefaultExt);
                }
            }
            return null;
        }


        private string ShowSaveTemplateDialog()
        {
           
            if (ApplicationConfigurations.InComplianceMode)
            {
                var fileSaver = new FileNameDialog();
                fileSaver.Owner = Application.Current.MainWindow;
                // The compliance name dialog calls ValidateTemplateName for the entered name, so a
                // name already used by a template can be rejected inside the dialog.
                fileSaver.ValidateFileName = ValidateTemplateName;
                var result = fileSaver.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    return fileSaver.FileName;
                }
            }
            else
            {
                var saveTemplateDialog = new Microsoft.Win32.SaveFileDialog();
                // Suggests the selected experiment's name as the template name. The length limit
                // and truncation that follow match ShowSaveExperimentDialog.
                saveTemplateDialog.FileName = ExperimentService.SelectedExperimentName;
                saveTemplateDialog.Filter = StorageData.s_fileDialogTemplateFilter;
                saveTemplateDialog.DefaultExt = StorageData.TEMPLATE_EXT; 

                var result = saveTemplateDialog.ShowDialog();
                if (result.HasValue && result.Value)
                {

                    if (Path.GetFileNameWithoutExtension(saveTemplateDialog.SafeFileName).Length > maxLengthOfExpeirmentFileName)
                    {
                        var isUserNeedsToSave =
                                this.ShowMessageBox(string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, maxLengthOfExpeirmentFileName),
                                LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question);
                        if (isUserNeedsToSave == MessageBoxCustomResult.OK)
                        {
                            var expFileName = Path.GetFileNameWithoutExtension(saveTemplateDialog.SafeFileName).Substring(0, maxLengthOfExpeirmentFileName);

                            return string.Format("{0}\\{1}", Path.GetDirectoryName(saveTemplateDialog.FileName), expFileName).AddDefaultFileExtension(saveTemplateDialog.DefaultExt);
                        }

                        return null;
                    }
                    return saveTemplateDialog.FileName.AddDefaultFileExtension(saveTemplateDialog.DefaultExt);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns (false, localized message) only when a StorageManager exists and reports a
        /// template with the same name. A null StorageManager or a null name counts as valid,
        /// returning (true, empty).
        /// </summary>
        private KeyValuePair<bool, string> ValidateTemplateName(string fileName)
        {
            if (ViewModel.StorageManager != null && fileName != null)
            {
                bool result = ViewModel.StorageManager.IsSameNameTemplatePresent(fileName);
                if (result)
                {
                    return new KeyValuePair<bool, string>(false, LocalizationManager.GetLocalizedString("SameNameTemplateExist"));
                }
            }
            return new KeyValuePair<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// print the experiment file
        /// </summary>
        private void PrintExperimentFile(object sender, RoutedEventArgs e)
        {
            var printDialogControl = new PrintDialog();
            var result = printDialogControl.ShowDialog();

            if (result.HasValue && result.Value)
            {
                this.ShowMessageBox("Print something here....", LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            }
        }

        /// <summary>
        /// print preview the experiment file
        /// </summary>
        private void PrintPreviewExperimentFile(object sender, RoutedEventArgs e)
        {
            var printPreviewDialog = new PrintPreviewDialog { Owner = Application.Current.MainWindow };
            printPreviewDialog.ShowDialog();
        }

        private string ShowImportInstrumentDataDialog()
        {
            var importInstrumentDataDialog = new OpenFileDialog
            {

                Title = "Import Instrument Data",
                Multiselect = false,
                Filter = StorageData.s_fileDialogInstrumentFilter,
                DefaultExt = ".csv",
                FilterIndex = (m_lastOpenFileDialogExtension == ".csv") ? 1 : 2,
            };

            var result = importInstrumentDataDialog.ShowDialog();
            if (result == true)
            {
                m_lastOpenFileDialogExtension = ".csv";
                return importInstrumentDataDialog.FileName;
            }
            return null;
        }

        private string ShowExportFileDialog()
        {
            var exportExperimentDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = StorageData.s_fileDialogExperimentAndTemplateFilter,
                DefaultExt = StorageData.EXPERIMENT_EXT,
                FilterIndex = 4
            };

            var result = exportExperimentDialog.ShowDialog();
            if (result == true) {
                var experimentPath = exportExperimentDialog.FileName;
                var extension = Path.GetExtension(experimentPath).ToLower();
                // The chosen file is accepted only with the template, experiment or project
                // extension, compared after lowering its case. Any other extension shows an error
                // and returns null.
                var suffixs = new[] { StorageData.TEMPLATE_EXT, StorageData.EXPERIMENT_EXT, StorageData.PROJECT_EXT };
                if (suffixs.Contains(extension))
                {
                    // The folder prompt and export run before the source path is returned.
                    // ShowSelectedExportFileDialog's result is discarded, so the path comes back
                    // even if no folder was picked or the export was refused.
                    ShowSelectedExportFileDialog(experimentPath);
                    return experimentPath;
                }
                else
                {
                    this.ShowErrorMessageBox(LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                }
            }

            return null;
        }

        private string ShowSelectedExportFileDialog(string fileName)
        {
            // With no view model bound there is nothing to export to, so the method returns an
            // empty string without showing the folder dialog.
            if (ViewModel == null)
            {
                return string.Empty;
            }
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var experimentPath = dialog.SelectedPath;
                if (Directory.Exists(experimentPath))
                {
                    bool hasAcessRightToWrite = false;
                    bool registed = false;
                    DirectorySecurity directoryInfo = Directory.GetAccessControl(experimentPath);
                    // Reads both explicit and inherited rules, keyed by security identifier. Rules
                    // for every identity on the folder are examined.
                    AuthorizationRuleCollection collection = directoryInfo.GetAccessRules(true, true, typeof(SecurityIdentifier));
                    var requiredWriteRights = FileSystemRights.WriteData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes;
                    foreach (FileSystemAccessRule rule in collection)
                    {
                        // A rule counts only if it grants all three of WriteData,
                        // WriteExtendedAttributes and WriteAttributes together; a rule with only
                        // WriteData is ignored.
                        if ((rule.FileSystemRights & requiredWriteRights) == requiredWriteRights)
                        {
                            if (rule.AccessControlType == AccessControlType.Allow)
                            {
                                hasAcessRightToWrite = true;
                            }
                            else if (rule.AccessControlType == AccessControlType.Deny)
                            {
                                registed = true;
                                break;
                            }
                        }
                    }
                    // Export needs at least one qualifying Allow rule and no qualifying Deny rule.
                    // For example, a single Allow rule with full control passes, while that rule
                    // plus a matching Deny rule shows the warning.
                    if (hasAcessRightToWrite && !registed)
                    {
                        ViewModel.ExportFileToXml( experimentPath, fileName);
                        return experimentPath;
                    }
                    else
                    {
                        var messageBox = new MessageBoxCustom(LocalizationManager.GetLocalizedString("WritePermissionDeniedErrorMessage"), LocalizationManager.GetLocalizedString("Error"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        messageBox.Dialog.Owner = Application.Current.MainWindow;
                        messageBox.ShowDialog();
                    }
                        
                }
                else 
                {
                    // The chosen folder no longer exists when checked. The user is warned, with
                    // the path in the message, and the method returns null.
                    var messageBox = new MessageBoxCustom(string.Format("The template directory {0} is not valid", experimentPath), LocalizationManager.GetLocalizedString("Error"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    messageBox.Dialog.Owner = Application.Current.MainWindow;
                    messageBox.ShowDialog();
                }              
            }
            return null;
        }

        private void ShowUserManagementDialog()
        {
            // Each management dialog resolved here is cast to Window so it can be owned by the
            // main window and shown modally. The remaining management dialogs below follow the
            // same pattern.
            var userManagementDialog = ServiceLocator.Current.GetInstance<IUserManagementDialog>();
            var window = userManagementDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void ShowAddDatabaseDialog()
        {
            var addDatabaseDialog = ServiceLocator.Current.GetInstance<IAddDatabaseDialog>();
            var window = addDatabaseDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void ShowRemoveDatabaseDialog()
        {
            var removeDatabaseDialog = ServiceLocator.Current.GetInstance<IRemoveDatabaseDialog>();
            var window = removeDatabaseDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void ShowLogViewerDialog()
        {
            var logViewerDialog = ServiceLocator.Current.GetInstance<ILogViewerDialog>();
            var window = logViewerDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void LogoutUser()
        {
            var m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
            // The login dialog is shown only when the access-control service reports a successful
            // logout. Otherwise nothing is shown.
            var logout = m_accessControlService.LogoutUser();
            if (logout)
            {
                var loginDialog = ServiceLocator.Current.GetInstance<ILoginDialog>();
                ((Window)loginDialog).Owner = Application.Current.MainWindow;
                ((Window)loginDialog).ShowDialog();
            }
        }

        /// <summary>
        /// Opens Lock dialog to lock instrument device.
        /// </summary>
        private void OpenLockDialogAction()
        {
            // Queued on the dispatcher at Background priority, so the caller returns right away
            // and the modal login dialog opens only after higher-priority pending work has run.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                var loginDialog = ServiceLocator.Current.GetInstance<ILoginDialog>();
                ((Window)loginDialog).Owner = Application.Current.MainWindow;
                ((Window)loginDialog).ShowDialog();
            })
            , System.Windows.Threading.DispatcherPriority.Background, null);
        }

        private string GetNewFileName(string key)
        {
        
            bool supportMEA = false;
            
            // The save folder is chosen in this order: the "LastSaveFileDirectory" app setting,
            // then the folder where this key was last saved, then an "Examples" folder beside the
            // running executable.
            m_lastSavePath = AriaMxConfigurationManager.Current.GetAppSetting("LastSaveFileDirectory");

            if (!string.IsNullOrEmpty(m_lastSavePath))
                m_selectedExperimentFilePath = m_lastSavePath;
            else
            {
                if (ExperimentService.SavedFileName.ContainsKey(key))
                    m_selectedExperimentFilePath = Path.GetDirectoryName(ExperimentService.SavedFileName[key]);
                else
                {
                       m_selectedExperimentFilePath = Path.Combine(Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName, "Examples");
                }
            
            }

            string filename;
            string extension;

            // need to know the current experiment or the closing experiment support MEA
            if (ExperimentService.SelectedExperimentKey != key)
            {
                if (ExperimentService.IsClosingExperimentSupportMEA == true)
                {
                    supportMEA = true;
                    filename = ExperimentService.ClosingExperimentName;
                }
                else
                    filename = (ExperimentContainer.GetExperiment(key) as MultiPlateRunScreenSetModel)[0].Name;

            }
            else
            {
                supportMEA = ExperimentService.IsSelectedExperimentSupportMEA;
                filename = ExperimentService.SelectedExperimentName;
            }

            extension = supportMEA ? StorageData.PROJECT_EXT : StorageData.EXPERIMENT_EXT;

            string[] filePath = null;
            string newFileName = string.Empty;
            try
            {
                // A folder that does not exist is created and left with filePath null, so the
                // method returns an empty name. That empty name leaves the dialog's file name
                // blank.
                if (Directory.Exists(m_selectedExperimentFilePath))
                    filePath = Directory.GetFiles(m_selectedExperimentFilePath);
                else
                    System.IO.Directory.CreateDirectory(m_selectedExperimentFilePath);
            }
            catch
            {
                // If listing or creating the folder throws, the path, the last save path and the
                // default saved-experiments location are passed to ReplaceFirstMatchString.
                // m_lastSavePath then takes the default location, and filePath stays null, so the
                // method returns an empty string.
                m_selectedExperimentFilePath =  m_selectedExperimentFilePath.ReplaceFirstMatchString(m_lastSavePath, ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION);
                m_lastSavePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
            }
            if (filePath != null)
            {
                // Only files with the target extension count, and the extension is compared
                // case-sensitively. For example, with files "Run", "Run[1]" and "Other", an exact
                // "Run" match gives NumOfExperimentFile 1, so "Run[1]" goes to
                // StorageManager.GetSuggestedNewFileName, which returns the final name.
                var existingFiles = (from file in filePath where Path.GetExtension(file) == extension select Path.GetFileNameWithoutExtension(file)).ToArray();
                var NumOfExperimentFile = (from x in existingFiles where x == filename select x).Count();
                var existFileName = from x in existingFiles where x.StartsWith(filename) select x;
                newFileName = NumOfExperimentFile > 0 ? string.Format("{0}[{1}]", filename, NumOfExperimentFile) : filename;
                newFileName = ViewModel.StorageManager.GetSuggestedNewFileName(existingFiles, existFileName, filename, newFileName);
            }
            return newFileName;
        }

        private void ShowRestoreExperimentDialog()
        {
            var restoreExperimentDialog = ServiceLocator.Current.GetInstance<IRestoreExperimentDialog>();
            var window = restoreExperimentDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void ShowTransactionLogDialog()
        {
            var transactionLogDialog = ServiceLocator.Current.GetInstance<ITransactionLogDialog>();
            var window = transactionLogDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void ShowArchiveExperimentDialog()
        {
            var archiveExperimentDialog = ServiceLocator.Current.GetInstance<IArchiveExperimentDialog>();
            var window = archiveExperimentDialog as Window;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void UserManualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to the default help file name only when the setting is null. An empty
            // setting skips the open entirely, because of the IsNullOrEmpty check.
            string docName = AriaMxConfigurationManager.Current.GetAppSetting("HelpFileName") ?? "AriaMx_Help.chm";
            string filePath = string.Empty;
            ProcessStartInfo psi = null;

            try
            {
                if (!string.IsNullOrEmpty(docName))
                {
                    // The help file is looked up in the directory of the application's resource
                    // assembly. A missing file is reported with its full path instead of being
                    // launched.
                    filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ResourceAssembly.Location), docName);
                    if (File.Exists(filePath))
                    {
                        psi = new ProcessStartInfo();
                        psi.FileName = filePath;
                        psi.UseShellExecute = true;
                        psi.ErrorDialog = true;
                        // UseShellExecute opens the file with its registered viewer. Any exception
                        // is caught below and shown with the path, a newline and the exception
                        // message.
                        System.Diagnostics.Process.Start(psi);
                    }
                    else
                    {
                        this.ShowErrorMessageBox(string.Format(LocalizationManager.GetLocalizedString("FileCannotBeFoundMessage"), filePath));
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowErrorMessageBox(string.Format(LocalizationManager.GetLocalizedString("FileCouldNotOpenFileMessage"), filePath, Environment.NewLine, ex.Message));
            }
        }

        /// <summary>
        /// Given to the view model as ShowWarningMessageMaxTab. It shows the message with an
        /// Information icon and an OK button only.
        /// </summary>
        private void ShowInfoMessageBox(string message)
        {
            this.ShowMessageBox(message, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
        }

        /// <summary>
        /// Asks for a folder; null when the user cancels.
        /// </summary>
        internal static string ShowBrowseFolderDialog()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
        }

        /// <summary>
        /// Returns the master file name and the selected folder as a pair when the dialog is
        /// confirmed, and null otherwise.
        /// </summary>
        private static Tuple<string, string> PromptAssignMasterFile() {
            var assignMasterFileDialog = new AssignMasterFileDialog();
            var result = assignMasterFileDialog.ShowDialog();
            if (result.HasValue && result.Value) {
                return Tuple.Create(assignMasterFileDialog.ViewModel.MasterFilename, assignMasterFileDialog.ViewModel.SelectedFolder);
            }
            return null;
        }

    }
}
