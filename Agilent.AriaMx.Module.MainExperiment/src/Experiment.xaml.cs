/*
 * Code-behind for the experiment tab view. When an ExperimentViewModel arrives as the DataContext,
 * it hands the view model delegates for the save-as dialog, the allele dye dialog, message boxes
 * and showing the main body. It then shows either the getting-started panel or the main body. The
 * save path is built by ShowSaveExperimentDialog, which first calls GetNewFileName. That call
 * fills m_selectedExperimentFilePath and m_lastSavePath, which the dialog then reads. View swaps
 * look up views registered under region names and place them in experimentContentControl.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for Experiment.xaml
    /// </summary>
    public partial class Experiment : UserControl
    {

        /// <summary>
        /// Assigned in UserControl_DataContextChanged. The delegates wired there read it without a
        /// null check, so they rely on the handler having stored a view model.
        /// </summary>
        ExperimentViewModel m_viewModel;
        // m_lastSavePath is the last folder where the experiment was saved            
        private string m_selectedExperimentFilePath, m_lastSavePath = string.Empty;

        public Experiment()
        {
            InitializeComponent();
            // The `as` cast leaves the property null when the located service does not implement
            // IExtendedExperimentService.
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>() as IExtendedExperimentService;
        }

        public IExperimentService ExperimentService { get; set; }
        

        #region Methods

        /// <summary>
        /// This method shows SaveExperimentDialog and returns the FileName exist in commonDialog . 
        /// </summary>
        /// <returns>file path name</returns>
        private string ShowSaveExperimentDialog()
        {

            // With compliance mode and database saving, the FileNameDialog text is returned as is.
            // No folder, extension or length rule is applied, and cancelling ends at the final
            // null.
            if (ApplicationConfigurations.InComplianceMode && ((IExtendedExperimentService)ExperimentService).SelectedExperimentDatabaseSave)
            {
                FileNameDialog fileNameDialog = new FileNameDialog();
                fileNameDialog.Owner = Application.Current.MainWindow;
                if (fileNameDialog.ShowDialog() == true)
                {
                    return fileNameDialog.FileName;
                }
            }
            else
            {
                #region Show File Save Dialog For Saving CFX Experiments

                SaveFileDialog saveFileDialog = new SaveFileDialog();


                // GetNewFileName must run before InitialDirectory is set, because it is what fills
                // m_selectedExperimentFilePath.
                saveFileDialog.FileName = GetNewFileName();

                saveFileDialog.RestoreDirectory = true;


                saveFileDialog.InitialDirectory = m_selectedExperimentFilePath;

                // if the experiment supports MEA, provide the project file type
                if (m_viewModel.ExperimentService.IsSelectedExperimentSupportMEA)
                {
                    saveFileDialog.Filter = StorageData.s_fileDialogProjectExperimentOnlyFilter;
                    saveFileDialog.DefaultExt = StorageData.PROJECT_EXT;
                }
                else
                {
                    saveFileDialog.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
                    saveFileDialog.DefaultExt = StorageData.EXPERIMENT_EXT;
                }


                // Cancelling the dialog skips this block and ends at the final null.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The limit applies to the name without its extension. For example, a
                    // 95-character name is cut to its first 90 characters if the user answers Yes.
                    // Answering No returns null, which cancels the save.
                    if (System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName).Length > 90)
                    {
                        var result = this.ShowMessageBox(
                            string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, 90),
                            LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                            MessageBoxCustomIcon.Warning);
                        if (result == MessageBoxCustomResult.Yes)
                        {
                            var shortFileName = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName).Substring(0, 90);
                            // The path is rebuilt as folder\shortened name plus the default
                            // extension. This branch returns before the folder setting is written,
                            // so only a save without shortening records LastSaveFileDirectory.
                            return string.Format("{0}\\{1}", System.IO.Path.GetDirectoryName(saveFileDialog.FileName), shortFileName).
                            AddDefaultFileExtension(saveFileDialog.DefaultExt);
                        }
                        else return null;
                    }

                    // GetNewFileName reads this setting first on the next save, so the dialog
                    // reopens in the folder last chosen.
                    AriaMxConfigurationManager.Current.SetAppSetting("LastSaveFileDirectory", System.IO.Path.GetDirectoryName(saveFileDialog.FileName));

                    return saveFileDialog.FileName.AddDefaultFileExtension(saveFileDialog.DefaultExt);
                }


                #endregion
            }

            return null;


        }

        /// <summary>
        /// The starting folder is chosen in this order: the LastSaveFileDirectory setting if
        /// non-empty, then the folder of a file this experiment was saved to earlier, then
        /// "Examples" beside the executable.
        /// </summary>
        private string GetNewFileName()
        {
            var selectedExperimentName = ExperimentService.SelectedExperimentName;

            m_lastSavePath = AriaMxConfigurationManager.Current.GetAppSetting("LastSaveFileDirectory");

            if (!string.IsNullOrEmpty(m_lastSavePath))
            {
                m_selectedExperimentFilePath = m_lastSavePath;
            }
            else if (ExperimentService.SavedFileName.ContainsKey(ExperimentService.SelectedExperimentKey))
            {
                m_selectedExperimentFilePath = System.IO.Path.GetDirectoryName(ExperimentService.SavedFileName[ExperimentService.SelectedExperimentKey]);
            }
            else
            {
                var currentDirectory = System.IO.Directory.GetParent(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).FullName;
                m_selectedExperimentFilePath = System.IO.Path.Combine(currentDirectory, "Examples");
            }

            #region Get new name for Save As

            string filename = selectedExperimentName;
            string ext = StorageData.EXPERIMENT_EXT;
            string[] filePaths = null;
            string suggestedNewfileName = string.Empty;
            try
            {
                if (System.IO.Directory.Exists(m_selectedExperimentFilePath))
                {
                    filePaths = System.IO.Directory.GetFiles(m_selectedExperimentFilePath);
                }
                else
                {
                    // A newly created folder has no files to list, so filePaths stays null and an
                    // empty suggested name is returned.
                    System.IO.Directory.CreateDirectory(m_selectedExperimentFilePath);
                }
            }
            catch
            {
                // Any exception from the folder checks, listing or creation lands here. The
                // last-save prefix of the folder is replaced with the default location, and the
                // method returns an empty name because filePaths is null.
                m_selectedExperimentFilePath = m_selectedExperimentFilePath.ReplaceFirstMatchString(m_lastSavePath, ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION);
                m_lastSavePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
            }

            if (filePaths != null)
            {
                // Files are kept only when their extension equals EXPERIMENT_EXT exactly (ordinal,
                // case-sensitive). The extensions are then stripped for name comparison.
                string[] fileNames = filePaths.Where(x => Path.GetExtension(x).Equals(ext)).Select(x => Path.GetFileNameWithoutExtension(x)).ToArray();

                var fileNameStartsWith = fileNames.Where(x => x.Equals(filename));
                var fileNamesWithDuplicatePrefix = fileNames.Where(x => x.StartsWith(filename));
                // Because names in one folder are distinct, the exact-match count is at most 1.
                // For example, with "Assay" present, the suggestion is "Assay[1]"; without it, it
                // is "Assay".
                suggestedNewfileName = fileNameStartsWith.Count() > 0 ? filename + '[' + fileNameStartsWith.Count() + ']' : filename;

                // The storage manager makes the final choice from all names, the prefix matches
                // and the first suggestion.
                suggestedNewfileName = m_viewModel.StorageManager.GetSuggestedNewFileName(fileNames, fileNamesWithDuplicatePrefix, selectedExperimentName, suggestedNewfileName);

            }

            #endregion

            return suggestedNewfileName;
        }

        private AssignAlleleDyeDialogViewModel OpenAssignAllelesDialog()
        {
            AssignAlleleDyeDialog assignAlleleDyeDialog = new AssignAlleleDyeDialog();
            // Indexing [0] requires at least one plate run; that run's protocol seeds the dialog.
            assignAlleleDyeDialog.ViewModel.Initialize(m_viewModel.Key, m_viewModel.MultiPlateRunScreenModel[0].PlateSetupScreenModel.PlateProtocol);
            assignAlleleDyeDialog.Owner = Application.Current.MainWindow;
            // The dialog blocks until closed. The caller receives the view model and must read
            // from it what the user chose.
            assignAlleleDyeDialog.ShowDialog();
            return assignAlleleDyeDialog.ViewModel;
        }

        private void ShowGettingStartedPanel()
        {
            AutoPopulateExportedViewsBehavior viewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();
            object view = viewsBehavior.GetRegisteredView("GettingStartedPanelRegion");
            // When nothing is registered for the region, the content is left unchanged.
            if (view != null)
            {
                experimentContentControl.Content = view;
            }
        }

        private void LoadMainBody(bool isNewExperiment)
        {
            // The swap is queued on the dispatcher, so it happens after the current UI work
            // completes.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The dispose event is published with this experiment's key before the main body
                // takes the content slot.
                m_viewModel.EventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Publish(m_viewModel.Key);
                AutoPopulateExportedViewsBehavior viewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();
                object view = viewsBehavior.GetRegisteredView("MainBodyRegion");
                if (view != null)
                {
                    experimentContentControl.Content = view;
                    MainBody mainBody = view as MainBody;
                    if (mainBody != null)
                    {
                        // Only a MainBody view receives the new-experiment flag; other registered
                        // view types are shown without it.
                        mainBody.ViewModel.IsNewExperimentCreated = isNewExperiment;
                    }
                }
            }));
        }

        private void ShowMainBody()
        {
            // This is a synchronous swap with no dispose event and no change to the new-experiment
            // flag.
            AutoPopulateExportedViewsBehavior viewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();
            object view = viewsBehavior.GetRegisteredView("MainBodyRegion");
            if (view != null)
            {
                experimentContentControl.Content = view;
            }
        }

        /// <summary>
        /// Takes the experiment's view model from the tab and hands it the dialogs and views it asks for.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not an ExperimentViewModel leaves m_viewModel null, and
            // nothing is wired or shown.
            m_viewModel = e.NewValue as ExperimentViewModel;
            if (m_viewModel == null)
            {
                return;
            }

            m_viewModel.SaveAsExperimentFunction = ShowSaveExperimentDialog;
            m_viewModel.OpenAssignAllelesDialog = OpenAssignAllelesDialog;
            m_viewModel.ShowMessageBoxFunc = this.ShowMessageBox;
            m_viewModel.ShowErrorMessageAction = this.ShowErrorMessageBox;
            m_viewModel.ShowBodyAction = LoadMainBody;
            // HideBody decides the initial content: the getting-started panel when true, otherwise
            // the main body, shown at once rather than through the queued LoadMainBody.
            if (m_viewModel.HideBody)
            {
                ShowGettingStartedPanel();
            }
            else
            {
                ShowMainBody();
            }
        }

        #endregion

    }
}
