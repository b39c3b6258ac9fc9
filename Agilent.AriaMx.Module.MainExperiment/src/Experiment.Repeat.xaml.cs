/*
 * Picks a save-as path for the current experiment, opens the allele dye assignment dialog, and
 * swaps this control's content between the getting-started panel and the main body. When saving,
 * ShowSaveExperimentDialog calls GetNewFileName, which chooses a starting folder and a suggested
 * name. That choice is stored in m_selectedExperimentFilePath and m_lastSavePath, which the dialog
 * then reads. Every method except the constructor dereferences m_viewModel, so it must be set
 * before any of them runs. The view swaps look up views registered by region name; LoadMainBody
 * queues its swap on the dispatcher, while the other swaps run at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Analysis;
using Agilent.AriaMx.ExperimentServices;
using Agilent.AriaMx.PlateSetup.Undo;
using Microsoft.Practices.ServiceLocation;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Windows.Threading;
using System.IO;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.MainExperiment
{
	/// <summary>
	/// Interaction logic for Experiment.xaml
	/// </summary>
	public partial class Experiment : UserControl
    {

        /// <summary>
        /// Stays null until the DataContext holds an ExperimentViewModel. The save, dialog and
        /// main-body methods read it without a null check.
        /// </summary>
        ExperimentViewModel m_viewModel;
        // m_lastSavePath is the last folder where the experiment was saved            
        private string m_selectedExperimentFilePath, m_lastSavePath = string.Empty;

        public Experiment()
        {
            InitializeComponent();
            // The `as` cast stores null when the located service is not an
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

            // In compliance mode with database saving, the FileNameDialog result is returned as
            // given. No folder, extension or length rule applies on that path. Cancelling it falls
            // through to the final null.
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

				// The object initializer assigns in the order written. GetNewFileName runs first
				// and sets m_selectedExperimentFilePath, which InitialDirectory then reads, so
				// FileName must stay before InitialDirectory.
				var saveFileDialog = new SaveFileDialog
				{
					FileName = GetNewFileName(),
					RestoreDirectory = true,
					InitialDirectory = m_selectedExperimentFilePath
				};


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


                if (saveFileDialog.ShowDialog() == true)
                {
                    // The 90-character limit counts only the name without its extension. For
                    // example, a 95-character name has its first 90 characters kept if the user
                    // answers Yes, and the save is cancelled (null) if the user answers No.
                    if (System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName).Length > 90)
                    {
                        var result = this.ShowMessageBox(
                            string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, 90),
                            LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                            MessageBoxCustomIcon.Warning);
                        if (result == MessageBoxCustomResult.Yes)
                        {
                            var shortFileName = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName).Substring(0, 90);
                            // The shortened path is rebuilt as folder\name plus the default
                            // extension. It returns before the LastSaveFileDirectory setting is
                            // written, so only a save without shortening records its folder.
                            return string.Format("{0}\\{1}", System.IO.Path.GetDirectoryName(saveFileDialog.FileName), shortFileName).
                            AddDefaultFileExtension(saveFileDialog.DefaultExt);
                        }
                        else return null;
                    }

                    // This setting is read back by GetNewFileName as the first-choice folder for
                    // the next save.
                    AriaMxConfigurationManager.Current.SetAppSetting("LastSaveFileDirectory", System.IO.Path.GetDirectoryName(saveFileDialog.FileName));

                    return saveFileDialog.FileName.AddDefaultFileExtension(saveFileDialog.DefaultExt);
                }


                #endregion
            }

            return null;


        }

        /// <summary>
        /// Folder priority: the LastSaveFileDirectory setting if non-empty, else the folder of this
        /// experiment's earlier saved file, else an "Examples" folder beside the running
        /// executable.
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
                // A missing folder is created, but filePaths stays null, so the method returns an
                // empty suggested name in that case.
                if (System.IO.Directory.Exists(m_selectedExperimentFilePath))
                {
                    filePaths = System.IO.Directory.GetFiles(m_selectedExperimentFilePath);
                }
                else
                {
                    System.IO.Directory.CreateDirectory(m_selectedExperimentFilePath);
                }
            }
            catch
            {
                // On any I/O failure, the last-save prefix of the folder is swapped for the
                // default location. Since filePaths is still null, the suggested name is empty.
                m_selectedExperimentFilePath = m_selectedExperimentFilePath.ReplaceFirstMatchString(m_lastSavePath, ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION);
                m_lastSavePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
            }

            if (filePaths != null)
            {
                // Only files whose extension equals EXPERIMENT_EXT (an ordinal, case-sensitive
                // compare) are counted, even when the dialog will offer the project extension.
                string[] fileNames = filePaths.Where(x => Path.GetExtension(x).Equals(ext)).Select(x => Path.GetFileNameWithoutExtension(x)).ToArray();

                var fileNameStartsWith = fileNames.Where(x => x.Equals(filename));
                var fileNamesWithDuplicatePrefix = fileNames.Where(x => x.StartsWith(filename));
                // Names in one folder are distinct, so the exact-match count is 0 or 1. For
                // example, if "Run1" already exists, the suggestion becomes "Run1[1]"; otherwise
                // it stays "Run1". The storage manager then refines it using the prefix matches.
                suggestedNewfileName = fileNameStartsWith.Count() > 0 ? filename + '[' + fileNameStartsWith.Count() + ']' : filename;

                suggestedNewfileName = m_viewModel.StorageManager.GetSuggestedNewFileName(fileNames, fileNamesWithDuplicatePrefix, selectedExperimentName, suggestedNewfileName);

            }

            #endregion

            return suggestedNewfileName;
        }

        private AssignAlleleDyeDialogViewModel OpenAssignAllelesDialog()
        {
            AssignAlleleDyeDialog assignAlleleDyeDialog = new AssignAlleleDyeDialog();
            // The protocol comes from the first plate run; First() throws if the run list is
            // empty.
            assignAlleleDyeDialog.ViewModel.Initialize(m_viewModel.Key, m_viewModel.MultiPlateRunScreenModel.First().PlateSetupScreenModel.PlateProtocol);
            assignAlleleDyeDialog.Owner = Application.Current.MainWindow;
            // The dialog is modal. Its view model is returned after it closes, whatever button
            // closed it.
            assignAlleleDyeDialog.ShowDialog();
            return assignAlleleDyeDialog.ViewModel;
        }

        private void ShowGettingStartedPanel()
        {
            var viewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();
            var view = viewsBehavior.GetRegisteredView("GettingStartedPanelRegion");
            // If no view is registered for the region, the current content is left in place.
            if (view != null)
            {
                experimentContentControl.Content = view;
            }
        }

        private void LoadMainBody(bool isNewExperiment)
        {
            // BeginInvoke queues the swap on the UI thread, so it runs after the caller's current
            // work finishes rather than inside it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The dispose event, keyed by this experiment, is published before the main body
                // replaces the getting-started panel.
                m_viewModel.EventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Publish(m_viewModel.Key);
                var viewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();
                var view = viewsBehavior.GetRegisteredView("MainBodyRegion");
                if (view != null)
                {
                    experimentContentControl.Content = view;
                    var mainBody = view as MainBody;
                    if (mainBody != null)
                    {
                        // The new-experiment flag is set only when the registered view is a
                        // MainBody.
                        mainBody.ViewModel.IsNewExperimentCreated = isNewExperiment;
                    }
                }
            }));
        }

        /// <summary>
        /// Unlike LoadMainBody, this runs at once, publishes no dispose event and leaves the
        /// new-experiment flag untouched.
        /// </summary>
        private void ShowMainBody()
        {
            var viewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();
            var view = viewsBehavior.GetRegisteredView("MainBodyRegion");
            if (view != null)
            {
                experimentContentControl.Content = view;
            }
        }

        #endregion

    }
}
