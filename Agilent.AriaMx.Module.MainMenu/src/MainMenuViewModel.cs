/*
 * Drives the application's main menu: each menu item is an ICommand built in InitializeCommands. A
 * command's execute delegate mostly asks the view for input through the Func and Action properties
 * (file dialogs, message boxes) and then publishes a Prism event for other modules to act on. Its
 * can-execute delegate inspects the selected experiment through the experiment service and
 * container. Saving is coordinated through m_saveExperimentKey: the SaveCurrentExperimentEvent
 * handler stores the target key and runs either the save-current or the save-as command, which
 * read that key and clear it when done. Compliance mode adds database-backed saving, user
 * management commands and login and lock subscriptions, while CSV export runs on its own thread,
 * drive export on a BackgroundWorker, and printing collects page data through callback events
 * before filling a PDF report manager.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.InstrumentDataConversion;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// Exported through MEF so the view can import it; the importing constructor below receives the
    /// event aggregator, experiment service, container and storage.
    /// </summary>
    [Export]
    public class MainMenuViewModel : QPCRViewModelBase
    {
        /// <summary>
        /// Appended to the file names built by the three export-by commands and to the result path
        /// in ExportExperimentFileAndResultCommand.
        /// </summary>
        private const string CSV_FILE_EXTENSION = ".csv";
        /// <summary>
        /// Method name passed to LogErrorMessage, so each logged CSV export error reads like
        /// "MainMenuViewModel.cs - ExportInstrumentDataAsCsvFile(): exportManager cannot be null".
        /// </summary>
        private const string EXPORT_INSTRUMENT_DATA_AS_CSV_FILE = "ExportInstrumentDataAsCsvFile()";

        /// <summary>
        /// Protocol of the first plate. IsSelectedExperimentHaveInstrumentData refreshes it as a
        /// side effect, and the conversion commands' can-execute checks compare against it.
        /// </summary>
        private ProtocolType m_protocol;
        private Visibility m_importMxProDataMenuVisibility;
        /// <summary>
        /// The experiment service cast to its extended interface, or null when the injected service
        /// does not implement it. It serves database saves, saved experiment ids and the selected
        /// experiment's compliance info.
        /// </summary>
        private readonly IExtendedExperimentService m_extendedExperimentService;
        private ComplianceExperimentInfo m_selectedExperimentInfo;
        private bool m_isAdminMenuEnabled;
        /// <summary>
        /// Resolved once when the object is built; PrintPage reads its DatabaseInfo.Host for the
        /// report header in compliance mode.
        /// </summary>
        private readonly IAccessControlService m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
        /// <summary>
        /// Assigned only in compliance mode, so its PropertyChanged subscription and the matching
        /// removal in UnsubscribeEventAggregatorEvents happen only there.
        /// </summary>
        private IAccessControlService m_loginService;
        /// <summary>
        /// Gates Save As Template in compliance mode. It starts true, and every UserLoginEvent
        /// resets it to whether the logged-in role is Admin.
        /// </summary>
        private bool m_canSaveAsTemplate;
        /// <summary>
        /// Last file picked for instrument data import; it is forwarded with the selected
        /// experiment key in LoadImportInstrumentDataChangedEvent.
        /// </summary>
        private string m_selectedFileName;
        /// <summary>
        /// Package path and target folder handed from ExportFileToXml to the BackgroundWorker
        /// handlers, which read these fields instead of taking arguments.
        /// </summary>
        private string m_filename;
        private string m_selectedPath;
        /// <summary>
        /// A new worker is created on each ExportFileToXml call; its DoWork and RunWorkerCompleted
        /// handlers carry out the unpack-and-convert export.
        /// </summary>
        private BackgroundWorker m_exportFileWorker;
        /// <summary>
        /// Key of the experiment being saved. The SaveCurrentExperimentEvent handler sets it before
        /// running a save command, and a save command started directly fills it from the selected
        /// key when it is null. The save commands clear it when they finish.
        /// IsSelectedExperimentHaveInstrumentData and IsSelectedExperimentSaveInstrumentData read
        /// it, so their checks target the experiment being saved rather than whatever is selected
        /// now.
        /// </summary>
        private string m_saveExperimentKey;
        /// <summary>
        /// Result and early-out flag written by the callback that CanPrintPage publishes. They are
        /// fields because that lambda updates them while the event is being published.
        /// </summary>
        private bool m_isPrintAvailable;
        private bool m_isPrintAvailableSkip;
        /// <summary>
        /// Page type reported by the last non-home-page callback in CanPrintPage; PrintPage
        /// requests the data for this page.
        /// </summary>
        private PageType m_printPageType;
        /// <summary>
        /// Limit on how many open experiments may report MEA support before Add and LIMS import are
        /// disabled; it is read once from the MaxTabsInMEA setting.
        /// </summary>
        private readonly int r_maximumExperimentCountForMEA;
        /// <summary>
        /// Kept so UnsubscribeEventAggregatorEvents can remove the UserLockedEvent handler; it
        /// stays null outside compliance mode, where no subscription is made.
        /// </summary>
        private SubscriptionToken m_userLockedEventToken;

        /// <summary>
        /// Reads the command line and configuration once, so the import menu visibility and the MEA
        /// tab limit stay fixed for the object's lifetime.
        /// </summary>
        [ImportingConstructor]
        public MainMenuViewModel(IEventAggregator eventAggregator,
                                 IExperimentService experimentService,
                                 IExperimentsContainer container,
                                 IStorage storageManager)
            : base(eventAggregator, experimentService, container)
        {
            // The match is exact and case-sensitive: "-importdata" or "/importdata" shows the
            // import menu, while "-ImportData" leaves it collapsed.
            var args = Environment.GetCommandLineArgs();

            if (args.Contains("-importdata") || args.Contains("/importdata"))
            {
                ImportMxProDataMenuVisibility = Visibility.Visible;
            }
            else
            {
                ImportMxProDataMenuVisibility = Visibility.Collapsed;
            }

            m_extendedExperimentService = experimentService as IExtendedExperimentService;
            StorageManager = storageManager;

            // Only in compliance mode does the admin menu state follow the access control
            // service's EnableAdminFeatures changes; see LoginService_PropertyChanged.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_loginService = ServiceLocator.Current.GetInstance<IAccessControlService>();
                if (m_loginService != null)
                {
                    m_loginService.PropertyChanged += LoginService_PropertyChanged;
                }
            }

            m_canSaveAsTemplate = true;

            int maxAssayTabCount;
            // A missing setting falls back to "1", so a single open MEA experiment already
            // disables Add. A non-integer value leaves TryParse's 0, the check "count < 0" never
            // passes, and Add and LIMS import stay disabled.
            int.TryParse(Configuration.AriaMxConfigurationManager.Current.GetAppSetting("MaxTabsInMEA") ?? "1", out maxAssayTabCount);
            r_maximumExperimentCountForMEA = maxAssayTabCount;
        }

        #region Command
        /// <summary>
        /// Most commands are assigned in InitializeCommands. The user management, database, file
        /// system import/export, archive, restore and transaction log commands are assigned only in
        /// compliance mode and stay null otherwise.
        /// </summary>
        public ICommand AddNewExperimentCommand { get; private set; }
        public ICommand RemoveExperimentCommand { get; private set; }
        public ICommand OpenExperimentCommand { get; private set; }
        public ICommand SaveCurrentExperimentCommand { get; private set; }
        public ICommand SaveExperimentCommand { get; private set; }
        public ICommand SaveTemplateCommand { get; private set; }
        public ICommand ConvertExperimentType { get; private set; }
        public ICommand QuantitativePCRDNA { get; private set; }
        public ICommand QuantitativePCRFluorescence { get; private set; }
        public ICommand AlleleDiscriminationDNA { get; private set; }
        public ICommand AlleleDiscriminationFluorescence { get; private set; }
        public ICommand ComparativeQuantitation { get; private set; }
        public ICommand UserDefined { get; private set; }
        public ICommand ExitApplicationCommand { get; private set; }
        public ICommand OpenInstrumentExplorerCommand { get; private set; }
        public ICommand OpenOpticConfigurationCommand { get; private set; }
        public ICommand ExportInstrumentDataCommand { get; private set; }
        public ICommand ExportInstrumentDataByColumnsCommand { get; private set; }
        public ICommand ExportInstrumentDataByTargetCommand { get; private set; }
        public ICommand ExportInstrumentDataByWellsCommand { get; private set; }
        public ICommand ImportInstrumentDataCommand { get; private set; }
        public ICommand QualificationTestCommand { get; private set; }
        public ICommand OpenUserManagementDialogCommand { get; private set; }
        public ICommand OpenAddDatabaseDialogCommand { get; private set; }
        public ICommand OpenRemoveDatabaseDialogCommand { get; private set; }
        public ICommand OpenLogViewerDialogCommand { get; private set; }
        public ICommand LogoutCommand { get; private set; }
        public ICommand LockCommand { get; private set; }
        public ICommand ImportFromFileSystemCommand { get; private set; }
        public ICommand ExportToFileSystemCommand { get; private set; }
        public ICommand OpenPreferenceCommand { get; private set; }
        public ICommand OpenAnalysisTermSettingCommand { get; private set; }
        public ICommand OpenExportFileCommand { get; private set; }
        public ICommand ExportExperimentFileAndResultCommand { get; private set; }
        public ICommand PackageMasterFileCommand { get; private set; }
        public ICommand OpenQualificationDialogCommand { get; private set; }
        public ICommand OpenDialogArchiveExperimentCommand { get; private set; }
        public ICommand OpenDialogRestoreExperimentCommand { get; private set; }
        public ICommand OpenDialogTransactionLogCommand { get; private set; }

        public ICommand PrintCommand { get; private set; }
        public ICommand ImportFromLIMSFileCommand { get; private set; }
        
        /// <summary>
        /// Storage used for database queries and experiment presence checks;
        /// ExperimentInfoCollection dereferences it on every get.
        /// </summary>
        public IStorage StorageManager { get; set; }

        /// <summary>
        /// Supplied by the view. It returns the chosen folder, and null or empty cancels
        /// ExportExperimentFileAndResultCommand.
        /// </summary>
        public Func<string> OpenBrowseFolderDialog { get; set; }
        /// <summary>
        /// Returns a pair of package file name and master file path. PackageMasterFileCommand
        /// writes the package next to the path in Item2, under the name in Item1.
        /// </summary>
        public Func<Tuple<string, string>> OpenAssignMasterFileDialog { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Decided once in the constructor from the command line arguments.
        /// </summary>
        public Visibility ImportMxProDataMenuVisibility
        {
            get { return m_importMxProDataMenuVisibility; }
            set
            {
                m_importMxProDataMenuVisibility = value;
                RaisePropertyChanged(() => ImportMxProDataMenuVisibility);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change. This matters because
        /// IsSelectedExperimentHaveInstrumentData assigns it on every can-execute query that calls
        /// it.
        /// </summary>
        public ProtocolType Protocol
        {
            get { return m_protocol; }
            set
            {
                if (value == m_protocol) { return; }
                m_protocol = value;
                RaisePropertyChanged(() => Protocol);
            }
        }

        public ObservableCollection<ComplianceExperimentInfo> ExperimentInfoCollection
        {
            get
            {
                // A new query runs on every get, and the property is null when the returned
                // collection is not an ObservableCollection of ComplianceExperimentInfo.
                return StorageManager.GetAllExperimentInformationFromDatabase() as ObservableCollection<ComplianceExperimentInfo>;
            }
        }

        public ComplianceExperimentInfo SelectedExperimentInfo
        {
            get { return m_selectedExperimentInfo; }
            // OpenExperimentCommand forwards this value as the open request in compliance mode, so
            // it has to hold the database entry chosen for opening.
            set { m_selectedExperimentInfo = value; this.RaisePropertyChanged("SelectedExperimentInfo"); }
        }

        public bool EnableAdminMenu
        {
            get { return m_isAdminMenuEnabled; }
            set { m_isAdminMenuEnabled = value; this.RaisePropertyChanged("EnableAdminMenu"); }
        }

        /// <summary>
        /// internal use in non compliance mode
        /// </summary>
        public bool NonCFRIsInternal
        {
            get 
            {
                // True only for internal deployments outside compliance mode; this value alone
                // enables PackageMasterFileCommand.
                return ApplicationConfigurations.IsInternalMode && !ApplicationConfigurations.InComplianceMode;
            }
        }

        /// <summary>
        /// External deployment restricted:
        /// Non CFR mode: Hide options in Tools>>Internal menu
        /// </summary>
        public bool IsInternal
        {
            get 
            { 
                return ApplicationConfigurations.IsInternalMode; 
            }
        }

        public bool IsPackagingCommandsAvailable
        {
            get
            {
                bool result = false;
                // A missing or unparsable setting leaves result false. The setting counts only in
                // internal mode, so an external install returns false even when it is "true".
                bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("IsPackagingCommandsAvailable"), out result);
                if (ApplicationConfigurations.IsInternalMode) 
                { 
                    return result; 
                }
                else { return false; }
            }
        }

        /// <summary>
        /// The Func and Action properties below are set by the view. Most commands call them
        /// without a null check, so each must be assigned before its menu item runs. This one
        /// returns the picked path, or null or empty on cancel.
        /// </summary>
        public Func<string> OpenExperimentFunction { get; set; }
        /// <summary>
        /// Called with the experiment key and a flag. The database branch passes false and receives
        /// the new experiment name. The file branch passes true and receives the full file path.
        /// </summary>
        public Func<string, bool, string> SaveAsExperimentFunction { get; set; }
        public Func<string> SaveAsTemplateFunction { get; set; }
        public Func<string> LoadMxProDataFunction { get; set; }
        public Func<string> ExportInstrumentByColumnsDataFunction { get; set; }
        public Func<string> ExportInstrumentByTargetDataFunction { get; set; }
        public Func<string> ExportInstrumentByWellsDataFunction { get; set; }
        public Func<string> ImportInstrumentDataFunction { get; set; }
        /// <summary>
        /// Message box adapter taking message, caption, buttons and icon and returning the result.
        /// OpenExperimentCommand, ImportFromFileSystemCommand and SaveBeforeConvert check it for
        /// null; the other callers invoke it directly.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }
        public Func<string, MessageBoxResult> ExitExperimentConfirmation { get; set; }
        public Func<string> OpenExportFileFunction { get; set; }
        public Action<string> ShowWarningMessageMaxTab { get; set; }
        public Action OpenUserManagementAction { get; set; }
        public Action OpenLogViewerAction { get; set; }
        public Action LogoutUserAction { get; set; }
        public Action LockAction { get; set; }
        /// <summary>
        /// Invoked on the UI thread by the UserLockedEvent handler, and only when the published
        /// value is true.
        /// </summary>
        internal Action OpenLockDialogAction { get; set; }
        public Action AddDatabaseAction { get; set; }
        public Action RemoveDatabaseAction { get; set; }
        public Action ArchiveExperimentAction { get; set; }
        public Action RestoreExperimentAction { get; set; }
        public Action TransactionLogAction { get; set; }
        public Func<string[]> ImportExperimentFunction { get; set; }
        public Func<Collection<ComplianceExperimentInfo>> ExportExperimentFunction { get; set; }

        public bool IsComplianceMode
        {
            get
            {
                return ApplicationConfigurations.InComplianceMode;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds every menu command as a RelayCommand from an execute delegate and usually a
        /// can-execute delegate. Each can-execute call re-runs the helper checks it uses, and some
        /// of those checks update shared fields (see IsSelectedExperimentHaveInstrumentData), so
        /// the order of the &amp;&amp; operands matters.
        /// </summary>
        protected override void InitializeCommands()
        {
            #region About

            // Publishes the open request and then points HelpProvider at the instrument explorer
            // page.
            OpenInstrumentExplorerCommand = new RelayCommand(n =>
                {
                    m_eventAggregator.GetEvent<OpenInstrumentConnectionEvent>().Publish(InstrumentExplorerMode.Instrument);
                    HelpProvider.SetState(Pages.InstrumentExplorer);
                });

            #endregion

            #region General

            // Enabled while the open experiment count is below MaxExperiments and fewer than
            // r_maximumExperimentCountForMEA open experiments support MEA. For example, with the
            // limit at 1, opening one MEA project disables Add even when tabs remain.
            AddNewExperimentCommand = new RelayCommand(n => m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Publish(ExperimentAction.Add), n => m_experimentService.Count < m_experimentService.MaxExperiments && m_experimentService.IsExperimentSupportMEA.Count(m => m.Value) < r_maximumExperimentCountForMEA);
            // Enabled whenever at least one experiment is open; the removal itself is left to the
            // AddRemoveExperimentEvent subscriber.
            RemoveExperimentCommand = new RelayCommand(n => m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Publish(ExperimentAction.Remove), m => m_experimentService.Count > 0);
            // Opening first handles unsaved changes in the selected experiment. If any of its
            // undo/redo managers reports IsChanged (HCP experiments excepted), the user's answer
            // decides whether a save runs, the open is aborted, or the changes are dropped; only
            // then is the file dialog shown.
            OpenExperimentCommand = new RelayCommand(n =>
            {
                var selectedExperimentId = m_experimentService.SelectedExperimentKey;
                var currentUndoRedoManagers = m_experimentService.GetUndoRedoManagers(selectedExperimentId);
                bool isAnalyzeOpen = false;
                if (currentUndoRedoManagers != null && currentUndoRedoManagers.Any(m => m.Value.IsChanged) && !this.IsSelectedExperimentIsHCPExperiment())
                {
                    // Without a message box adapter the command cannot ask, so it neither saves
                    // nor opens.
                    if (ShowMessageBoxFunc == null)
                    {
                        return;
                    }
                    // A multi-plate model with no plates cannot be saved, so the user gets only a
                    // Yes/No question about continuing instead of Yes/No/Cancel.
                    var screenSet = m_experimentContainer.GetExperiment(selectedExperimentId) as MultiPlateRunScreenSetModel;
                    MessageBoxCustomResult result;
                    // Empty Tray
                    if (screenSet != null && screenSet.PlateCount == 0)
                    {
                        result = ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("CannotSaveEmptyProjectMessage"), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question);

                        // Else the "To ignore changes, click Cancel, then open the experiment" message stays after Cancel,
                        // so the changes that cause "ProjectModifiedMessage" are ignored.
                        // Since creating of any experiment required "Save" first.
                        if (result == MessageBoxCustomResult.No)
                        {                            
                            return;
                        }

                        // user has confirmed, so no save is performed          
                        result = MessageBoxCustomResult.No;                       
                    }
                    // Non-Empty Tray
                    else
                    {
                        result = ShowMessageBoxFunc(string.Format("{0}{1}{1}{2}",
                            m_experimentService.IsSelectedExperimentSupportMEA ? LocalizationManager.GetLocalizedString("ProjectModifiedMessage") : LocalizationManager.GetLocalizedString("ExperimentModifiedMessage"),
                            Environment.NewLine, LocalizationManager.GetLocalizedString("SaveChangesMessage")), LocalizationManager.Title,
                            MessageBoxCustomButton.YesNoCancel, MessageBoxCustomIcon.Question);
                    }

                    // Yes publishes SaveCurrentExperimentEvent, whose bool picks save-current
                    // (true) or Save As (false). Because this class handles that event on the
                    // publisher thread, the save command has run before the open dialog below
                    // appears. isAnalyzeOpen stays false.
                    if (result == MessageBoxCustomResult.Yes)
                    {
                        if (ApplicationConfigurations.InComplianceMode)
                        {
                            // In compliance mode, save-current is chosen when the experiment
                            // already has a database id.
                            m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentId, m_extendedExperimentService.SavedExperimentId.ContainsKey(selectedExperimentId)));
                        }
                        else
                        {
                            if (m_experimentService.SavedFileName.ContainsKey(selectedExperimentId))
                            {
                                // On disk, save-current is chosen only when the saved file's base
                                // name still equals the experiment name. For example, a saved path
                                // ending in Run1 with name "Run1" gives true; after renaming to
                                // "Run2" it gives false, which leads to Save As.
                                m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentId, Path.GetFileNameWithoutExtension(m_experimentService.SavedFileName[selectedExperimentId]).Equals(m_experimentService.SelectedExperimentName)));
                            }
                            else
                            {
                                m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentId, false));
                            }
                        }
                    }
                    // Cancel
                    else if (result == MessageBoxCustomResult.Cancel)
                    {
                        return;
                    }
                    // Ignore Changes
                    else
                    {
                        // Reached by No, or by Yes on the empty-tray question (mapped to No
                        // above). It marks the opened file to skip saving the current experiment.
                        isAnalyzeOpen = true;
                    }
                }

                // File drop is disabled while the modal dialog is up and re-enabled afterward. The
                // same pair of publishes surrounds every dialog call in this class that toggles
                // ExperimentFileDropEnabledEvent.
                m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

                // Called without a null check; a null or empty return means the dialog was
                // cancelled, and nothing is published.
                var fileName = OpenExperimentFunction();

                m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                if (!string.IsNullOrEmpty(fileName))
                {
                    // In compliance mode the open request carries SelectedExperimentInfo instead
                    // of info built from the returned string, which only signals that something
                    // was chosen.
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(m_extendedExperimentService.SelectedExperimentKey, SelectedExperimentInfo));
                    }
                    else
                    {
                        // In file mode the info is built from the returned path: the name without
                        // its extension, the last write time from disk, and the ignore-changes
                        // flag set above.
                        m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>
                            (m_experimentService.SelectedExperimentKey, new ExperimentFileInfo
                            {
                                FullPath = fileName,
                                Filename = Path.GetFileNameWithoutExtension(fileName),
                                Date = File.GetLastWriteTime(fileName),
                                // Else the "To ignore changes, click Cancel, then open the experiment" message stays after Cancel
                                DontSaveCurrentExperiment = isAnalyzeOpen
                            }));
                    }
                }
            }, n => this.IsSelectedExperimentNotRunning());

            // Shares AddNewExperimentCommand's enabling rule because a LIMS import also adds an
            // experiment.
            ImportFromLIMSFileCommand = new RelayCommand(n =>
                {
                    m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Publish(ExperimentAction.ImportFromLimsDataFile);
                }, n => m_experimentService.Count < m_experimentService.MaxExperiments && m_experimentService.IsExperimentSupportMEA.Count(m => m.Value) < r_maximumExperimentCountForMEA);

            // Save current writes the experiment under m_saveExperimentKey back to where it came
            // from: its database record in compliance database mode, otherwise its saved file or
            // template. SavingStatusChangedEvent wraps the work with WaitSaving and NotWaiting for
            // that key, and each early return publishes NotWaiting itself.
            SaveCurrentExperimentCommand = new RelayCommand(n =>
                {
                     //INS_3900_7714 -- Crash going to Instrument explorer after save experiment due to Timer events registered.
                    //Passing m_saveExperimentKey value by value to be lost when triggered again & when on Closing tabs when save in progress
                    if (m_saveExperimentKey == null)
                    {
                        m_saveExperimentKey = m_extendedExperimentService.SelectedExperimentKey;
                    }

                    // Announces saving for the target key so the UI can show the waiting state
                    // until NotWaiting follows.
                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.WaitSaving));
                    if (ApplicationConfigurations.InComplianceMode && m_extendedExperimentService != null && m_extendedExperimentService.SelectedExperimentDatabaseSave)
                    {
                        // When the experiment has a data id and also a saved file name, a fresh
                        // unique id replaces it without asking the database. Otherwise the
                        // database is asked whether the id still exists.
                        var experimentDataId = m_extendedExperimentService.SavedExperimentId[m_saveExperimentKey];

                        if (!string.IsNullOrEmpty(experimentDataId) && m_experimentService.SavedFileName.Count > 0 && m_experimentService.SavedFileName.ContainsKey(m_saveExperimentKey))
                        {
                            experimentDataId = ApplicationConfigurations.GenerateNewUniqueId();
                        }
                        else
                        {
                            try
                            {
                                // A record that is no longer in the database cannot be
                                // overwritten, so the user is told to use Save As and the save
                                // stops.
                                if (!StorageManager.IsExperimentPresent(experimentDataId, true))
                                {
                                    ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("SaveAsNotExistDBExperiment"), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                                    return;
                                }
                            }
                            catch (DatabaseStorageException)
                            {
                                // A lost connection ends the save. The waiting state is cleared
                                // before the modal error box, which is owned by the main window so
                                // it stays in front of it.
                                m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));

                                var mbCustom = new Agilent.AriaMx.CommonControls.MessageBoxCustom(Agilent.AriaMx.Localization.LocalizationManager.DatabaseConnectionLostMessage, Agilent.AriaMx.Localization.LocalizationManager.DatabaseConnectionLostCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                                mbCustom.Dialog.Owner = Application.Current.MainWindow;
                                mbCustom.ShowDialog();

                                return;
                            }
                        }

                        // An empty id skips publishing, but the NotWaiting status and the key
                        // reset at the end still run.
                        if (!string.IsNullOrEmpty(experimentDataId))
                        {
                            // When the plate has instrument data marked not to be saved, the user
                            // must confirm with OK that it will be dropped
                            // (DiscardInstrumentDataEvent) before saving; Cancel ends the save.
                            if (IsSelectedExperimentSaveInstrumentData() == false && IsSelectedExperimentHaveInstrumentData())
                            {
                                MessageBoxCustomResult result = this.ShowMessageBoxFunc(
                                    LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                                    LocalizationManager.Title,
                                    MessageBoxCustomButton.OKCancel,
                                    MessageBoxCustomIcon.Question);

                                if (result == MessageBoxCustomResult.OK)
                                {
                                    m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(m_saveExperimentKey);
                                }
                                else
                                {
                                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                                    return;
                                }
                            }
                            // The save carries a copy of the selected compliance info stamped with
                            // a new data id and the current time, so each save gets its own data
                            // id. When Copy returns null, a minimal record is built around the id
                            // computed above.
                            var newExperimentInfo = m_extendedExperimentService.SelectedExperimentInfo.Copy();
                            if (newExperimentInfo == null)
                            {
                                newExperimentInfo = new ComplianceExperimentInfo
                                {
                                    ExperimentId = experimentDataId,
                                    ExperimentName = m_extendedExperimentService.SelectedExperimentName,
                                    IsSaveCurrentExperiment = true,
                                };
                            }
                            newExperimentInfo.ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId();
                            newExperimentInfo.Date = DateTime.Now;

                            m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(m_saveExperimentKey, newExperimentInfo));
                        }
                    }
                    else
                    {
                        string fileName = string.Empty;

                        // File mode: the indexer needs a saved name for the key, and the template
                        // check compares extensions ignoring case.
                        fileName = m_experimentService.SavedFileName[m_saveExperimentKey];

                        // Templates are rewritten through SaveTemplateEvent with
                        // IsSaveCurrentExperiment set, without the instrument data question.
                        if (string.Compare(Path.GetExtension(fileName), StorageData.TEMPLATE_EXT, true) == 0)
                        {
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                this.m_eventAggregator.GetEvent<SaveTemplateEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(
                                    m_saveExperimentKey,
                                    new ExperimentFileInfo
                                    {
                                        FullPath = fileName,
                                        Filename = Path.GetFileNameWithoutExtension(fileName),
                                        IsSaveCurrentExperiment = true,
                                    }));
                            }
                        }
                        else 
                        {
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                if ((!IsSelectedExperimentSaveInstrumentData() && IsSelectedExperimentHaveInstrumentData()))
                                {
                                    MessageBoxCustomResult result = this.ShowMessageBoxFunc(
                                        LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                                        LocalizationManager.Title,
                                        MessageBoxCustomButton.OKCancel,
                                        MessageBoxCustomIcon.Question);

                                    if (result == MessageBoxCustomResult.OK)
                                    {
                                        m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(m_saveExperimentKey);
                                    }
                                    else
                                    {
                                        m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                                        return;
                                    }
                                }

                                // A saved path inside the temp folder is not a user location, so a
                                // save dialog asks for a real one. Cancelling it clears the
                                // waiting state and stops.
                                if (m_experimentService.SavedFileName[m_saveExperimentKey].Contains(Path.GetTempPath()))
                                {
                                    fileName = ShowSaveExperimentDialog(m_experimentService);

                                    if (string.IsNullOrEmpty(fileName))
                                    {
                                        m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                                        return;
                                    }
                                }

                                this.m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(
                                m_saveExperimentKey,
                                new ExperimentFileInfo
                                {
                                    FullPath = fileName,
                                    Filename = Path.GetFileNameWithoutExtension(fileName),
                                    IsSaveCurrentExperiment = true,
                                }));
                            }
                        }
                    }
                    
                    // Reached by every path that does not return early. Clearing the key lets the
                    // next save start from the selected experiment again.
                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                    m_saveExperimentKey = null;
                }, n => SaveCurrentCommandEnablingCondition());

            // Save As asks for a new name or path and publishes SaveExperimentEvent with
            // IsSaveCurrentExperiment false. It shares m_saveExperimentKey, the
            // WaitSaving/NotWaiting bracketing and the instrument data confirmation with the
            // save-current command.
            SaveExperimentCommand = new RelayCommand(n =>
            {
                //INS_3900_7714 -- Crash going to Instrument explorer after save experiment due to Timer events registered.
                //Passing m_saveExperimentKey value by value to be lost when triggered again & when on Closing tabs when save in progress
                if (m_saveExperimentKey == null)
                {
                    m_saveExperimentKey = m_extendedExperimentService.SelectedExperimentKey;
                }

                m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.WaitSaving));
                if (ApplicationConfigurations.InComplianceMode && m_extendedExperimentService != null && m_extendedExperimentService.SelectedExperimentDatabaseSave)
                {
                    if (IsSelectedExperimentSaveInstrumentData() == false && IsSelectedExperimentHaveInstrumentData())
                    {
                        MessageBoxCustomResult result = this.ShowMessageBoxFunc(
                            LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                            LocalizationManager.Title,
                            MessageBoxCustomButton.OKCancel,
                            MessageBoxCustomIcon.Question);

                        if (result == MessageBoxCustomResult.OK)
                        {
                            m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(m_saveExperimentKey);
                        }
                        else
                        {
                            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                            return;
                        }
                    }

                    string experimentName = string.Empty;

                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                    // In database mode the function returns the new experiment name; empty means
                    // cancelled.
                    experimentName = SaveAsExperimentFunction(m_saveExperimentKey, false);
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                    if (!string.IsNullOrEmpty(experimentName))
                    {
                        ComplianceExperimentInfo newExperimentInfo = null;
                        // Copying an existing database record marks the original SavedAs unless it
                        // is read-only, then copies its info. In either case the new record gets
                        // fresh experiment and data ids, is writable, and takes the new name and
                        // the current time.
                        if (m_extendedExperimentService.SavedExperimentId.ContainsKey(m_saveExperimentKey))
                        {
                            if (!m_extendedExperimentService.SelectedExperimentInfo.IsExperimentReadonly)
                            {
                                StorageManager.UpdateExperimentStatus(m_extendedExperimentService.SelectedExperimentInfo.ExperimentId, ExperimentStatus.SavedAs, m_extendedExperimentService.CurrentUserDetails);
                            }
                            newExperimentInfo = m_extendedExperimentService.SelectedExperimentInfo.Copy();
                        }
                        else
                        {
                            newExperimentInfo = new ComplianceExperimentInfo();
                        }

                        newExperimentInfo.ExperimentId = ApplicationConfigurations.GenerateNewUniqueId();
                        newExperimentInfo.ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId();
                        newExperimentInfo.IsExperimentReadonly = false;
                        newExperimentInfo.ExperimentName = experimentName;
                        newExperimentInfo.Date = DateTime.Now;
                        newExperimentInfo.IsSaveCurrentExperiment = false;

                        m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(m_saveExperimentKey, newExperimentInfo));

                    }

                    // Unlike the file branch, NotWaiting is published here whether or not a name
                    // was chosen.
                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                }
                else
                {
                    if (IsSelectedExperimentSaveInstrumentData() == false && IsSelectedExperimentHaveInstrumentData())
                    {
                        MessageBoxCustomResult result = this.ShowMessageBoxFunc(
                            LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                            LocalizationManager.Title,
                            MessageBoxCustomButton.OKCancel,
                            MessageBoxCustomIcon.Question);

                        if (result == MessageBoxCustomResult.OK)
                        {
                            m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(m_saveExperimentKey);
                        }
                        else
                        {
                            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                            return;
                        }
                    }

                    string fileName = string.Empty;

                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                    // In file mode the function returns the full path. The experiment is renamed
                    // to the path's base name before SaveExperimentEvent is published, and
                    // NotWaiting is published only on cancel.
                    fileName = SaveAsExperimentFunction(m_saveExperimentKey, true);
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        m_experimentService.SelectedExperimentName = Path.GetFileNameWithoutExtension(fileName);

                        this.m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(
                            m_saveExperimentKey,
                            new ExperimentFileInfo
                            {
                                FullPath = fileName,
                                Filename = Path.GetFileNameWithoutExtension(fileName),
                                IsSaveCurrentExperiment = false,
                            }));
                    }
                    else
                    {
                        m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_saveExperimentKey, WaitingMode.NotWaiting));
                    }
                }

                // Clears the shared key so a later save starts from the selected experiment.
                m_saveExperimentKey = null;
            }, n => SaveAsCommandEnablingCondition());

            // Save As Template: in compliance mode, the selected compliance info (or a new one
            // flagged for file system operations) receives the chosen file name and is published.
            // In file mode a plain file info is built from the path.
            SaveTemplateCommand = new RelayCommand(n =>
            {
                string fileName = string.Empty;

                if (this.IsComplianceMode)
                {
                    var experimentInfo = this.m_extendedExperimentService.SelectedExperimentInfo;
                    if (experimentInfo == null)
                    {
                        experimentInfo = new ComplianceExperimentInfo();
                        experimentInfo.ComplainceModeOperationsOnFileSystem = true;
                    }

                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                    fileName = SaveAsTemplateFunction();
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // Only Filename is set here, to the whole returned string, while the
                        // file-mode branch splits it into FullPath and a base name.
                        experimentInfo.Filename = fileName;
                        m_eventAggregator.GetEvent<SaveTemplateEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(m_experimentService.SelectedExperimentKey, experimentInfo));
                    }
                }
                else
                {
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);
                    fileName = SaveAsTemplateFunction();
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        this.m_eventAggregator.GetEvent<SaveTemplateEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(
                            m_experimentService.SelectedExperimentKey,
                            new ExperimentFileInfo
                            {
                                FullPath = fileName,
                                Filename = Path.GetFileNameWithoutExtension(fileName),
                            }));
                    }
                }
            }, n =>
            {
                // Enabled for a created experiment, and in compliance mode only for admins via
                // m_canSaveAsTemplate. MEA projects also need at least one plate, and HCP
                // experiments are always excluded.
                var isEnabled = false;
                if (this.IsComplianceMode)
                {
                    isEnabled = m_canSaveAsTemplate && m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey];
                }
                else
                {
                    isEnabled = m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey];
                }

                if (isEnabled && m_experimentService.IsSelectedExperimentSupportMEA)
                {
                    var screenset = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                    isEnabled = isEnabled && screenset.PlateCount > 0;
                }

                isEnabled = isEnabled && !IsSelectedExperimentIsHCPExperiment();

                return isEnabled;
            });

            // Parent menu for the conversion items; its execute does nothing, and the can-execute
            // decides whether the submenu is usable. IsSelectedExperimentHaveInstrumentData runs
            // first, so Protocol is refreshed before it is compared.
            ConvertExperimentType = new RelayCommand(n => { }, n => this.IsSelectedExperimentHaveInstrumentData() && IsSelectedExperimentNotRunning() && !IsSelectedExperimentIsHCPExperiment() && Protocol != ProtocolType.QualificationTestResults && !m_experimentService.IsSelectedExperimentSupportMEA);

            // Each conversion item first offers to save unsaved changes via SaveBeforeConvert,
            // then publishes ConvertExperimentTypeEvent for the selected key with the target
            // protocol. The item is disabled when the experiment already has that protocol, lacks
            // instrument data, or is running.
            QuantitativePCRDNA = new RelayCommand(n =>
            {
                if (SaveBeforeConvert())
                {
                    this.m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Publish(new KeyValuePair<string, ConvertExperimentTypeData>
                        (m_experimentService.SelectedExperimentKey, new ConvertExperimentTypeData { IsTriggerFromMainMenu = true, NewProtocolType = ProtocolType.QPCRdsDNABindingDye }));
                }
            }, n => this.IsSelectedExperimentHaveInstrumentData() && this.Protocol != ProtocolType.QPCRdsDNABindingDye && this.IsSelectedExperimentNotRunning());

            QuantitativePCRFluorescence = new RelayCommand(n =>
            {
                if (SaveBeforeConvert())
                {
                    this.m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Publish(new KeyValuePair<string, ConvertExperimentTypeData>
                        (m_experimentService.SelectedExperimentKey, new ConvertExperimentTypeData { IsTriggerFromMainMenu = true, NewProtocolType = ProtocolType.QPCRFluorescentProbe }));
                }
            }, n => this.IsSelectedExperimentHaveInstrumentData() && this.Protocol != ProtocolType.QPCRFluorescentProbe && this.IsSelectedExperimentNotRunning());

            // Disabled for both AlleleDiscriminationRealTime and
            // AlleleDiscriminationFluorescenceProbe.
            AlleleDiscriminationDNA = new RelayCommand(n =>
            {
                if (SaveBeforeConvert())
                {
                    this.m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Publish(new KeyValuePair<string, ConvertExperimentTypeData>
                        (m_experimentService.SelectedExperimentKey, new ConvertExperimentTypeData { IsTriggerFromMainMenu = true, NewProtocolType = ProtocolType.AlleleDiscriminationRealTime }));
                }

            }, n => this.IsSelectedExperimentHaveInstrumentData() && this.Protocol != ProtocolType.AlleleDiscriminationRealTime && this.Protocol != ProtocolType.AlleleDiscriminationFluorescenceProbe && this.IsSelectedExperimentNotRunning());

            // Disabled for AlleleDiscriminationFluorescenceProbe and
            // AlleleDiscriminationPlateRead. Together with the item above, this means a
            // fluorescence-probe experiment can be converted to neither allele discrimination
            // variant.
            AlleleDiscriminationFluorescence = new RelayCommand(n =>
            {
                if (SaveBeforeConvert())
                {
                    this.m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Publish(new KeyValuePair<string, ConvertExperimentTypeData>
                        (m_experimentService.SelectedExperimentKey, new ConvertExperimentTypeData { IsTriggerFromMainMenu = true, NewProtocolType = ProtocolType.AlleleDiscriminationPlateRead }));
                }

            }, n => this.IsSelectedExperimentHaveInstrumentData() && this.Protocol != ProtocolType.AlleleDiscriminationFluorescenceProbe && this.Protocol != ProtocolType.AlleleDiscriminationPlateRead && this.IsSelectedExperimentNotRunning());

            ComparativeQuantitation = new RelayCommand(n =>
            {
                if (SaveBeforeConvert())
                {
                    this.m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Publish(new KeyValuePair<string, ConvertExperimentTypeData>
                        (m_experimentService.SelectedExperimentKey, new ConvertExperimentTypeData { IsTriggerFromMainMenu = true, NewProtocolType = ProtocolType.ComparativeQuantitation }));
                }

            }, n => this.IsSelectedExperimentHaveInstrumentData() && this.Protocol != ProtocolType.ComparativeQuantitation && this.IsSelectedExperimentNotRunning());

            UserDefined = new RelayCommand(n =>
            {
                if (SaveBeforeConvert())
                {
                    this.m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Publish(new KeyValuePair<string, ConvertExperimentTypeData>
                        (m_experimentService.SelectedExperimentKey, new ConvertExperimentTypeData { IsTriggerFromMainMenu = true, NewProtocolType = ProtocolType.UserDefined }));
                }
            },
                n => this.IsSelectedExperimentHaveInstrumentData() && this.Protocol != ProtocolType.UserDefined && this.IsSelectedExperimentNotRunning());
            
            // Parent of the three export-by items. Beyond the checks those share, the first
            // plate's experiment must not be flagged IsMissingData, and HCP experiments count only
            // in internal mode. IsSelectedExperimentHaveInstrumentData runs before
            // MultiPlateRunScreenSetModel is indexed and stores the selected model in
            // m_multiPlateRunScreenSetModel.
            ExportInstrumentDataCommand = new RelayCommand(n => { }, n => m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey] && IsSelectedExperimentNotRunning() && IsSelectedExperimentHaveInstrumentData() && MultiPlateRunScreenSetModel.PlateCount > 0 && !MultiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.IsMissingData && (!IsSelectedExperimentIsHCPExperiment() || (IsSelectedExperimentIsHCPExperiment() && IsInternal)));
            
            // Writes to the temp folder as "<experiment name>-InstrumentDataByColumns.csv", for
            // example "Run1-InstrumentDataByColumns.csv". The progress bar is shown before a new
            // thread runs the export, and ExportInstrumentDataAsCsvFile hides it again.
            ExportInstrumentDataByColumnsCommand = new RelayCommand(n =>
                {
                    var filename = Path.Combine(Path.GetTempPath(), string.Format("{0}{1}{2}", m_experimentService.SelectedExperimentName, "-InstrumentDataByColumns", CSV_FILE_EXTENSION));
                    this.ShowProgressBar(true, true);
                    new Thread(() =>  ExportInstrumentDataAsCsvFile(filename, ExportDataGrouping.ByColumns)).Start();
                },
                n => m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey] && IsSelectedExperimentNotRunning() && IsSelectedExperimentHaveInstrumentData());

            // Same flow as the by-columns export, grouped by target into
            // "<name>-InstrumentDataByTarget.csv".
            ExportInstrumentDataByTargetCommand = new RelayCommand(n =>
                {
                    var filename = Path.Combine(Path.GetTempPath(), string.Format("{0}{1}{2}", m_experimentService.SelectedExperimentName, "-InstrumentDataByTarget", CSV_FILE_EXTENSION));
                    this.ShowProgressBar(true, true);
                    new Thread(() => ExportInstrumentDataAsCsvFile(filename, ExportDataGrouping.ByTarget)).Start();
                },
                n => m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) &&  m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey] && IsSelectedExperimentNotRunning() && IsSelectedExperimentHaveInstrumentData());

            // Same flow again, grouped by well into "<name>-InstrumentDataByWells.csv".
            ExportInstrumentDataByWellsCommand = new RelayCommand(n =>
                {
                    var filename = Path.Combine(Path.GetTempPath(), string.Format("{0}{1}{2}", m_experimentService.SelectedExperimentName, "-InstrumentDataByWells", CSV_FILE_EXTENSION));
                    this.ShowProgressBar(true, true);
                    new Thread(() => ExportInstrumentDataAsCsvFile(filename, ExportDataGrouping.ByWell)).Start();
                },
                n => m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey] && IsSelectedExperimentNotRunning() && IsSelectedExperimentHaveInstrumentData());

            // Internal-only import. After a file is picked, the Analysis screen is activated first
            // and then the file is handed over with the selected key. Enabled only for a created,
            // idle experiment whose model has at least one plate.
            ImportInstrumentDataCommand = new RelayCommand(n =>
            {
                m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

                m_selectedFileName = ImportInstrumentDataFunction.Invoke();

                m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                if (!string.IsNullOrEmpty(m_selectedFileName))
                {
                    m_eventAggregator.GetEvent<ActivateMainAnalysisEvent>().Publish(new Tuple<string, MajorScreen>(m_experimentService.SelectedExperimentKey, MajorScreen.Analysis));
                    m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Publish(new KeyValuePair<string, string>(m_experimentService.SelectedExperimentKey, m_selectedFileName));
                }
            }, n => m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey] && IsSelectedExperimentNotRunning() && IsInternal && m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) is MultiPlateRunScreenSetModel screenset && screenset.PlateCount > 0);

            // At MaxExperiments a warning is shown instead (when the view set the handler), and no
            // test is created. The item is disabled only when the single open experiment is an MEA
            // project.
            QualificationTestCommand = new RelayCommand(n =>
            {
                if (m_experimentService.Count == m_experimentService.MaxExperiments)
                {
                    if (ShowWarningMessageMaxTab != null)
                    {
                        ShowWarningMessageMaxTab(LocalizationManager.GetLocalizedString("MaxTabWarningMessage"));
                    }
                }
                else
                {
                    this.m_eventAggregator.GetEvent<CreateQualificationTestEvent>().Publish(true);
                }
            }, n => (m_experimentService.Count == 1 && m_experimentService.IsSelectedExperimentSupportMEA) ? false : true
            );

            // Enabled only when no IsExperimentCanClose entry is true, which is the state
            // IsSelectedExperimentNotRunning treats as running.
            ExitApplicationCommand = new RelayCommand(n =>
            {
                this.m_eventAggregator.GetEvent<CloseApplicationEvent>().Publish(1);
                
            }, n => !m_experimentService.IsExperimentCanClose.Where(exp => { return exp.Value; }).Any());

            #endregion

            #region Configuration

            OpenOpticConfigurationCommand = new RelayCommand(n => 
            {
                this.m_eventAggregator.GetEvent<OpenOpticsConfigurationEvent>().Publish(false);
                HelpProvider.SetState(Pages.SupportedOpticsConfiguration); 
            });

            OpenPreferenceCommand = new RelayCommand(n => 
            {
                this.m_eventAggregator.GetEvent<OpenPreferenceEvent>().Publish(null);
                HelpProvider.SetState(Pages.Preferences);
            });

            OpenAnalysisTermSettingCommand = new RelayCommand(n => 
            {
                this.m_eventAggregator.GetEvent<OpenAnalysisTermSetEvent>().Publish(null);
            });

            //To add Export File command
            OpenExportFileCommand = new RelayCommand(n => 
            { 
                // Invoked without a null check, and its returned string is ignored.
                this.OpenExportFileFunction(); 
            });
            #endregion

            // Exports the selected experiment and its results to a folder the user picks. The
            // experiment is saved there under the first plate's name, the experiment screen is
            // activated, and then SendToExcelEvent writes a CSV with the same base name.
            ExportExperimentFileAndResultCommand = new RelayCommand(n =>
            {
                #region Validation - Null check

                if (OpenBrowseFolderDialog == null)
                {
                    return;
                }

                var folderPath = OpenBrowseFolderDialog();
                if (string.IsNullOrEmpty(folderPath))
                {
                    return;
                }

                #endregion

                var storage = ServiceLocator.Current.GetInstance<IStorage>();
                var filepath = string.Empty;

                if (storage != null)
                {
                    if (this.m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) is  MultiPlateRunScreenSetModel screenset)
                    {
                        // For example, folder C:\Out with plate name "Run1" gives the base path
                        // C:\Out\Run1. It is saved with the experiment extension here and reused
                        // with ".csv" below.
                        filepath = Path.Combine(folderPath, screenset[0].Name);
                        storage.Save(screenset, filepath + LocalizationManager.ExperimentExt, StorageOption.Experiment, -1, false);
                    }
                }

                m_eventAggregator.GetEvent<ActivateMainAnalysisEvent>().Publish(new Tuple<string, MajorScreen>(m_experimentService.SelectedExperimentKey, MajorScreen.ExperimentScreen));

                // Export result file will be displayed at user specified location.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Queued at ContextIdle so it runs after the screen switch published above has
                    // been processed; Invoke still waits for it to finish.
                    this.m_eventAggregator.GetEvent<SendToExcelEvent>().Publish(new Tuple<string, bool, bool, string, bool>(m_experimentService.SelectedExperimentKey,
                        true,
                        false,
                        filepath + CSV_FILE_EXTENSION,
                        true));
                }), DispatcherPriority.ContextIdle);

            }, n => this.IsSelectedExperimentHaveInstrumentData() && this.IsSelectedExperimentNotRunning() && Protocol != ProtocolType.QualificationTestResults && !m_experimentService.IsSelectedExperimentSupportMEA);

            // Packs a master file for internal non-compliance builds. The package is written
            // beside the chosen master file under the name in Item1 and then selected in Windows
            // Explorer. A null result or an empty path cancels.
            PackageMasterFileCommand = new RelayCommand(n =>
                {
                    if (OpenAssignMasterFileDialog == null)
                    {
                        return;
                    }

                    var result = OpenAssignMasterFileDialog();
                    if (result == null || string.IsNullOrEmpty(result.Item2))
                    {
                        return;
                    }

                    var package = ServiceLocator.Current.GetInstance<IPackage>();

                    if (package != null)
                    {
                        try
                        {
                            // For example, Item2 C:\m\master.xml and Item1 pkg.zip give
                            // C:\m\pkg.zip.
                            var savePath = Path.Combine(Path.GetDirectoryName(result.Item2), result.Item1);

                            package.Pack(result.Item2, savePath);

                            System.Diagnostics.Process.Start("explorer.exe", "/select, " + savePath);
                        }
                        catch (Exception e)
                        {
                            // Packing or starting Explorer can throw; the message goes to the
                            // inherited error action when one is set.
                            if (ShowErrorMessageAction != null)
                            {
                                ShowErrorMessageAction(e.Message);
                            }
                        }
                    }
                }, n => NonCFRIsInternal);

            // Enabled when no experiment is tracked in IsExperimentCanClose or when at least one
            // entry is false.
            this.OpenQualificationDialogCommand = new RelayCommand(n => this.m_eventAggregator.GetEvent<OpenQualificationDialogEvent>().Publish(null), n => m_experimentService.IsExperimentCanClose.Count <= 0 || m_experimentService.IsExperimentCanClose.ContainsValue(false));
            // Print uses CanPrintPage both as its can-execute and as a guard inside PrintPage,
            // because the page type that CanPrintPage records is the one PrintPage requests.
            this.PrintCommand = new RelayCommand(n =>
            {
                this.PrintPage();
            },
            n =>{ return this.CanPrintPage();});

#region UserManagement

            // Every command from here to the end of this block exists only in compliance mode;
            // outside it these properties remain null.
            if (Agilent.AriaMx.Infrastructure.ApplicationConfigurations.InComplianceMode)
            {
                this.OpenUserManagementDialogCommand = new RelayCommand(n =>
                {
                    this.OpenUserManagementAction();
                });

                this.OpenLogViewerDialogCommand = new RelayCommand(n => this.OpenLogViewerAction());

                this.LogoutCommand = new RelayCommand(n =>
                {
                    this.LogoutUserAction();
                });

                // Locks through a freshly resolved access control service rather than the
                // m_loginService field.
                this.LockCommand = new RelayCommand(n =>
                {
                    var ser = ServiceLocator.Current.GetInstance<IAccessControlService>();
                    ser.LockApplication();
                });

                this.OpenAddDatabaseDialogCommand = new RelayCommand(n =>
                {
                    this.AddDatabaseAction();
                });

                this.OpenRemoveDatabaseDialogCommand = new RelayCommand(n =>
                {
                    this.RemoveDatabaseAction();
                });

                        // Asks about unsaved changes the same way OpenExperimentCommand does: Yes
                        // saves via SaveCurrentExperimentEvent, Cancel aborts, No continues. It
                        // then turns each picked file into a new compliance info with fresh
                        // experiment and data ids and publishes them together.
                        this.ImportFromFileSystemCommand = new RelayCommand(n =>
                        {
                            var undoRedoManagers = this.m_experimentService.GetUndoRedoManagers(m_experimentService.SelectedExperimentKey);

                            if (undoRedoManagers != null && !IsSelectedExperimentIsHCPExperiment())
                            {
                                if (undoRedoManagers.Any(m => m.Value.IsChanged))
                                {
                                    if (ShowMessageBoxFunc == null)
                                    {
                                        return;
                                    }

                                    MessageBoxCustomResult result = this.ShowMessageBoxFunc(string.Format("{0}{1}{1}{2}",
                                        m_experimentService.IsSelectedExperimentSupportMEA ? LocalizationManager.GetLocalizedString("ProjectModifiedMessage") : LocalizationManager.GetLocalizedString("ExperimentModifiedMessage"),
                                        Environment.NewLine, LocalizationManager.GetLocalizedString("SaveChangesMessage")), LocalizationManager.Title,
                                        MessageBoxCustomButton.YesNoCancel, MessageBoxCustomIcon.Question);

                                   if (result == MessageBoxCustomResult.Yes)
                                   {
                                       if (ApplicationConfigurations.InComplianceMode)
                                       {
                                           m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(m_experimentService.SelectedExperimentKey, m_extendedExperimentService.SavedExperimentId.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty)));
                                       }
                                       else
                                       {
                                           if (m_experimentService.SavedFileName.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty))
                                           {
                                               m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(m_experimentService.SelectedExperimentKey, Path.GetFileNameWithoutExtension(m_experimentService.SavedFileName[base.Key]).Equals(m_experimentService.SelectedExperimentName)));
                                           }
                                           else
                                           {
                                                m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(m_experimentService.SelectedExperimentKey, false));
                                           }
                                       }
                                   }
                                   else if (result == MessageBoxCustomResult.Cancel)
                                   {
                                       return;
                                   }
                               }
                            }

                            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

                            string[] fileNames = ImportExperimentFunction();

                            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                            // A null array means cancelled; an empty array still publishes an
                            // empty collection.
                            if (fileNames != null)
                            {
                                Collection<ComplianceExperimentInfo> complianceExperimentInfoCollection = new Collection<ComplianceExperimentInfo>();
                                ComplianceExperimentInfo exp;
                                foreach (var file in fileNames)
                                {
                                    // For example, file D:\exp\Run1.xyz becomes ExperimentName
                                    // "Run1", with the full path in FullPath and the import time
                                    // in Date.
                                    exp = new ComplianceExperimentInfo
                                    {
                                        FullPath = file,
                                        ExperimentId = ApplicationConfigurations.GenerateNewUniqueId(),
                                        ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId(),
                                        ExperimentName = Path.GetFileNameWithoutExtension(file),
                                        Date = DateTime.Now,
                                    };

                                    complianceExperimentInfoCollection.Add(exp);
                                }

                                m_eventAggregator.GetEvent<ImportExperimentsFromFileSystemEvent>().Publish(new KeyValuePair<string, Collection<ComplianceExperimentInfo>>
                                    (this.m_experimentService.SelectedExperimentKey, complianceExperimentInfoCollection));
                            }
                        });

            // Asks the view for the experiments to export and publishes them only when at least
            // one was chosen.
            this.ExportToFileSystemCommand = new RelayCommand(n =>
                {
                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

                    var experimentList = this.ExportExperimentFunction();

                    m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

                    if (experimentList != null && experimentList.Count > 0)
                    {
                        m_eventAggregator.GetEvent<ExportExperimentToFileSystemEvent>().Publish(experimentList);
                    }
                });

                // Archive, restore and transaction log only forward to the view's actions, which
                // must be set.
                this.OpenDialogArchiveExperimentCommand = new RelayCommand(n => this.ArchiveExperimentAction());

                this.OpenDialogRestoreExperimentCommand = new RelayCommand(n => this.RestoreExperimentAction());

                this.OpenDialogTransactionLogCommand = new RelayCommand(n => this.TransactionLogAction());

            }

#endregion
        }

        /// <summary>
        /// Subscribes the handlers that connect other modules to this menu: save requests, plus
        /// login role and lock notifications in compliance mode.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // INS_3900_7714 -- Crashed while closing the tabs when save in progress.
            // SavingStatusChangedEvent is not subscribed now. Instead of checking WaitingMode whether it is Save.. or Save current,
            // using the m_saveExperimentKey, since save is triggered already in the first place, this will allow the 
            // events registered by timers to stop - thereby preventing crash.
            this.m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Subscribe(n =>
            {
                // The key is stored before the command runs, so the save targets the requesting
                // experiment even when another tab is selected. Value true runs save-current and
                // false runs Save As. The subscription runs on the publisher thread and keeps a
                // strong reference, so publishers in this class see the save done when Publish
                // returns.
                m_saveExperimentKey = n.Key;

                if (n.Value)
                {
                    SaveCurrentExperimentCommand.Execute(null);
                }
                else
                {
                    SaveExperimentCommand.Execute(null);
                }
            }, ThreadOption.PublisherThread, true);

            if (ApplicationConfigurations.InComplianceMode)
            {
                this.m_eventAggregator.GetEvent<UserLoginEvent>().Subscribe(n =>
                {
                    // Only Admin may save templates in compliance mode; every other role clears
                    // the flag at login.
                    if (n.Role.Equals(Role.Admin))
                    {
                        this.m_canSaveAsTemplate = true;
                    }
                    else
                    {
                        this.m_canSaveAsTemplate = false;
                    }
                });

                // Delivered on the UI thread because the handler opens a dialog; only a true value
                // opens it.
                this.m_userLockedEventToken = this.m_eventAggregator.GetEvent<UserLockedEvent>().Subscribe(n =>
                {
                    if (n)
                    {
                        this.OpenLockDialogAction();
                    }
                }, ThreadOption.UIThread, true);
            }
        }

        /// <summary>
        /// True unless the selected key has a true entry in IsExperimentCanClose. A null key is
        /// looked up as the empty string, so with no selection the result is true.
        /// </summary>
        private bool IsSelectedExperimentNotRunning()
        {
            return (m_experimentService.IsExperimentCanClose.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) && m_experimentService.IsExperimentCanClose[m_experimentService.SelectedExperimentKey]) == true ? false : true;
        }

        /// <summary>
        /// Looks up the experiment to check (the saving key when set, otherwise the selected key)
        /// and returns whether its first plate has instrument data. It also stores the model in
        /// m_multiPlateRunScreenSetModel and the first plate in m_plateRunScreenSetModel, and sets
        /// Protocol from the plate's OriginalProtocolType. Callers therefore refresh state that
        /// other commands and PrintPage read.
        /// </summary>
        private bool IsSelectedExperimentHaveInstrumentData()
        {
            if (m_saveExperimentKey == null)
            {
                m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
            }
            else
            {
                //INS_3900_7714 -- Crashed while closing all tabs when triggering Analysis/Passive REF dye changed events.
                //MECHANISM: After triggering closing all tabs, in Close Experimenttabs() method, m_multiPlateRunScreenSetModel is disposed first in QPEX and then
                //calls DeRegister_DashboardEvents() [HandleAllEvents=false] to de-register from DashboardViewModel events.
                //Exception will be thrown in ProtocolInstrumentViewModel.Plate_PlateRunInstrumentDataUpdated [due to m_screenSet is null or disposed - actual cause for crash].
                //Later DashboardViewModel.Dispose() gets called.
                //Solution: Pass m_saveExperimentKey to the method from all 4 places so that when Closing tabs in progress, respective experimentkey is passed.
                m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(m_saveExperimentKey) as MultiPlateRunScreenSetModel;
            }
            // With no model or no plates the result is false, and Protocol and the cached plate
            // keep their earlier values.
            bool hasInstrumentData = false;
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                m_plateRunScreenSetModel = MultiPlateRunScreenSetModel[0];
                Protocol = m_plateRunScreenSetModel.OriginalProtocolType;
                hasInstrumentData = m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData;
            }
            return hasInstrumentData;
        }
        /// <summary>
        /// True when the first plate's current protocol is HRMCalibrationPlate. The open prompt,
        /// save, template, conversion and export checks treat such experiments specially.
        /// </summary>
        private bool IsSelectedExperimentIsHCPExperiment()
        {
            MultiPlateRunScreenSetModel screenset = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

            return (screenset != null && screenset.PlateCount > 0 && screenset[0].CurrentProtocolType == ProtocolType.HRMCalibrationPlate);
        }

        /// <summary>
        /// True for a qualification-results experiment whose first plate has no instrument data
        /// yet; only the file-mode Save As check uses it.
        /// </summary>
        private bool IsQualificationTestExperiment()
        {
            MultiPlateRunScreenSetModel screenset = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

            return (screenset != null && screenset.PlateCount > 0 &&
                (screenset[0].CurrentProtocolType == ProtocolType.QualificationTestResults && !screenset[0].PlateRunInstrumentData.HaveData));
        }

        /// <summary>
        /// Reads the plate's SaveData flag for the experiment under m_saveExperimentKey, not the
        /// selected one. A missing model, no plates or missing instrument data gives false, which
        /// together with data present triggers the "will not be saved" question.
        /// </summary>
        private bool IsSelectedExperimentSaveInstrumentData()
        {
            MultiPlateRunScreenSetModel screenset = m_experimentContainer.GetExperiment(m_saveExperimentKey) as MultiPlateRunScreenSetModel;
            return screenset != null && screenset.PlateCount > 0 && screenset[0].PlateRunInstrumentData != null && screenset[0].PlateRunInstrumentData.SaveData;
        }

        /// <summary>
        /// Runs on the thread started by the export-by commands. Each failure path sets a localized
        /// errorMessage and logs the detail. The finally block always hides the progress bar, and
        /// any message is shown through the UI dispatcher because WPF dialogs must run on the UI
        /// thread.
        /// </summary>
        private void ExportInstrumentDataAsCsvFile(string filename, ExportDataGrouping exportDataGrouping)
        {
            string errorMessage = string.Empty;

            try
            {
                m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
                {
                    m_plateRunScreenSetModel = MultiPlateRunScreenSetModel[0];

                    var exportManager = ServiceLocator.Current.GetInstance<IExport>();

                    if (exportManager != null)
                    {
                        if (m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                        {
                            // The export manager reports its own failure through the out
                            // parameter, and a non-empty value is shown like the other errors.
                            exportManager.ExportInstrumentData(m_multiPlateRunScreenSetModel, filename, ExportDestinationProgram.CSV, exportDataGrouping, out errorMessage);
                        }
                        else
                        {
                            errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                            LogErrorMessage("m_plateRunScreenSetModel.PlateRunInstrumentData does not have data", EXPORT_INSTRUMENT_DATA_AS_CSV_FILE); 
                        }
                    }
                    else
                    {
                        errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                        LogErrorMessage("exportManager cannot be null", EXPORT_INSTRUMENT_DATA_AS_CSV_FILE);
                    }
                }
                else
                {
                    errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                    if (m_multiPlateRunScreenSetModel == null)
                    {
                        LogErrorMessage("m_multiPlateRunScreenSetModel cannot be null", EXPORT_INSTRUMENT_DATA_AS_CSV_FILE);
                    }
                    else if (m_multiPlateRunScreenSetModel.PlateCount <= 0)
                    {
                        LogErrorMessage("m_multiPlateRunScreenSetModel.PlateCount cannot be null", EXPORT_INSTRUMENT_DATA_AS_CSV_FILE);
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is logged in full to the temp log, while the user sees only the
                // generic export error.
                Logger.LogToTemp(ex.ToString());
                errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
            }
            finally
            {
                this.ShowProgressBar(false, false);

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => ShowMessageBoxFunc(errorMessage, LocalizationManager.Error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error)));
                }
            }
        }

        /// <summary>
        /// Removes the lock subscription by its stored token and detaches the login service handler
        /// added in the constructor.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            this.m_eventAggregator.GetEvent<UserLockedEvent>().Unsubscribe(m_userLockedEventToken);

            if (m_loginService != null)
            {
                m_loginService.PropertyChanged -= LoginService_PropertyChanged;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Save is enabled only where save-current can write back without asking for a new
        /// location.
        /// </summary>
        private bool SaveCurrentCommandEnablingCondition()
        {
            if (ApplicationConfigurations.InComplianceMode && this.m_extendedExperimentService.SelectedExperimentDatabaseSave)
            {
                // Database mode: the experiment must have a saved id, be idle and not HCP, and
                // have writable selected info, and its saved id must equal that info's
                // ExperimentId. A record saved under another id therefore has to go through Save
                // As.
                return (this.m_extendedExperimentService.SavedExperimentId.ContainsKey(this.m_extendedExperimentService.SelectedExperimentKey ?? string.Empty))
                    && IsSelectedExperimentNotRunning() 
                    && !IsSelectedExperimentIsHCPExperiment()
                    && this.m_extendedExperimentService.SelectedExperimentInfo != null
                    && !this.m_extendedExperimentService.SelectedExperimentInfo.IsExperimentReadonly
                    && this.m_extendedExperimentService.SavedExperimentId[this.m_extendedExperimentService.SelectedExperimentKey].Equals(this.m_extendedExperimentService.SelectedExperimentInfo.ExperimentId);
            }
            else
            {
                // File mode: a saved file must exist for the key and its base name must equal the
                // experiment name. For example, saved C:\d\Run1.xyz with name "Run1" enables Save,
                // while name "Run2" disables it.
                bool isFileLocationEqualExpName = false;

                string key = this.m_experimentService.SelectedExperimentKey;

                if (m_experimentService.SavedFileName.ContainsKey(key))
                {
                    isFileLocationEqualExpName = (Path.GetFileNameWithoutExtension(m_experimentService.SavedFileName[key]).Equals(m_experimentService.SelectedExperimentName));
                }

                bool canSave = (m_experimentService.SavedFileName.ContainsKey(key))
                    && IsSelectedExperimentNotRunning()
                    && !IsSelectedExperimentIsHCPExperiment();

                // MEA projects also need at least one plate, because an empty project cannot be
                // saved.
                if (canSave && m_experimentService.IsSelectedExperimentSupportMEA)
                {
                    var screenset = m_experimentContainer.GetExperiment(key) as MultiPlateRunScreenSetModel;
                    canSave = canSave && screenset.PlateCount > 0;
                }

                if (isFileLocationEqualExpName)
                {
                    return canSave;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Save As needs a created, idle, non-HCP experiment, and MEA projects need a plate. File
        /// mode also excludes qualification experiments without data.
        /// </summary>
        private bool SaveAsCommandEnablingCondition()
        {
            if (ApplicationConfigurations.InComplianceMode && this.m_extendedExperimentService.SelectedExperimentDatabaseSave)
            {
                bool canSaveAs = (m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) 
                    && m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey]
                    && IsSelectedExperimentNotRunning()
                    && !IsSelectedExperimentIsHCPExperiment());
                
                if (canSaveAs && m_experimentService.IsSelectedExperimentSupportMEA)
                {
                    var screenset = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                    canSaveAs = canSaveAs && screenset.PlateCount > 0;
                }

                return canSaveAs;
            }
            else
            {
                bool canSaveAs = m_experimentService.IsExperimentCreated.ContainsKey(m_experimentService.SelectedExperimentKey ?? string.Empty) &&
                        m_experimentService.IsExperimentCreated[m_experimentService.SelectedExperimentKey] &&
                        IsSelectedExperimentNotRunning() &&
                        !IsSelectedExperimentIsHCPExperiment() &&
                        !this.IsQualificationTestExperiment();

                if (canSaveAs && m_experimentService.IsSelectedExperimentSupportMEA)
                {
                    var screenset = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                    canSaveAs = canSaveAs && screenset.PlateCount > 0;
                }

                return canSaveAs;
            }
        }

        #region Export To Drive
        /// <summary>
        /// Starts exporting a package file to a drive folder on a BackgroundWorker. It returns
        /// early only when both the folder and the file name are empty, and the values go into
        /// fields the worker handlers read.
        /// </summary>
        public void ExportFileToXml(string selectedPath, string fileName)
        {
            if (string.IsNullOrEmpty(selectedPath) && string.IsNullOrEmpty(fileName))
            {
                return;
            }

            m_filename = fileName;
            m_selectedPath = selectedPath;

            m_exportFileWorker = new BackgroundWorker();
            m_exportFileWorker.DoWork += ExportFileWorker_DoWork;
            m_exportFileWorker.RunWorkerCompleted += ExportFileWorker_RunWorkerCompleted;
            m_exportFileWorker.WorkerReportsProgress = true;

            if (!m_exportFileWorker.IsBusy)
            {
                m_exportFileWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Unpacks the package into a new folder from GenerateFilePath, then converts each
        /// InstrumentData.xml found under the unpacked entries to the PC format, reporting progress
        /// at 10, 75 and 90 percent. Exceptions reach RunWorkerCompleted through e.Error.
        /// </summary>
        private void ExportFileWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ReportProgress(new ProgressData(10, true), LocalizationManager.ExportProgress);

                bool isTemplate = Path.GetExtension(m_filename).Equals(StorageData.TEMPLATE_EXT);

                var package = ServiceLocator.Current.GetInstance<IPackage>();
                string savePath = GenerateFilePath();

                package.Unpack(m_filename, savePath);

                // Keeps entries with a .SPM extension in any letter case, or with no extension at
                // all.
                var exportFiles = Directory.GetFiles(savePath).Where(x => string.Compare(Path.GetExtension(x), ".SPM", true) == 0 || Path.GetExtension(x) == string.Empty);

                ReportProgress(new ProgressData(75, true), LocalizationManager.ExportProgress);

                if (exportFiles != null)
                {
                    foreach (var file in exportFiles)
                    {
                        // The package unpacks each entry into a folder named as the entry without its
                        // ".spm" extension (an entry with none: its first 30 characters).
                        var filePath = Path.GetFileNameWithoutExtension(file);
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            // For example, an extensionless 40-character name maps to a folder
                            // named by its first 30 characters, while a 12-character one keeps all
                            // 12.
                            var unificationFormatFileName = Path.GetExtension(file) == string.Empty ? filePath.Substring(0, System.Math.Min(30, filePath.Length)) : filePath;

                            var unificationFormatFolderPath = Path.Combine(savePath, unificationFormatFileName);
                            var unificationFormatFilePath = Path.Combine(unificationFormatFolderPath, "InstrumentData.xml");
                            // Entries whose folder has no InstrumentData.xml are skipped without a
                            // message.
                            if (File.Exists(unificationFormatFilePath))
                            {
                                FileInfo fileInfo = new FileInfo(unificationFormatFilePath);
                                // Each found InstrumentData.xml is converted in place to the PC
                                // format.
                                InstrumentData.ConvertTo(InstrumentDataFormat.PC, unificationFormatFilePath);
                            }
                        }
                    }
                }

                ReportProgress(new ProgressData(90, true), LocalizationManager.ExportProgress);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Closes the progress display, then shows either the exception message from DoWork through
        /// the inherited error action or the export-done information box.
        /// </summary>
        private void ExportFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ReportProgress(new ProgressData(false), LocalizationManager.ExportProgress);

            if (e.Error != null)
            {
                ShowErrorMessageAction(e.Error.Message);
            }
            else
            {
                ShowMessageBoxFunc(LocalizationManager.ExportFileInfoMessage, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            }
        }

        /// <summary>
        /// Sets the display text on the given progress data and publishes it through
        /// UpdateProgressBarEvent.
        /// </summary>
        private void ReportProgress(Agilent.AriaMx.Infrastructure.ProgressData data, string displayText)
        {
            data.Text = displayText;
            m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(data);
        }

        /// <summary>
        /// Creates and returns a folder under m_selectedPath named after the package without its
        /// extension, adding a bracketed counter when that name is taken. The first guess is the
        /// name plus the count of existing folders that start with it. If that guess exists too,
        /// the first gap in the counters is used.
        /// </summary>
        private string GenerateFilePath()
        {           
            string filename = Path.GetFileNameWithoutExtension(m_filename);
            string[] dirPaths = Directory.GetDirectories(m_selectedPath);

            var dirList = dirPaths.Select(x => Path.GetFileName(x)).ToArray();
            var filterList = dirList.Where(x => x.StartsWith(filename));

            // For example, package Run.zip with folders Run, Run[1] and Run[3]: three folders
            // start with "Run", so the first guess is Run[3].
            string newFilename = filterList.Count() > 0 ? string.Format("{0}[{1}]", filename, filterList.Count()) : filename;

            List<int> counterIndex = new List<int>();

            // Run[3] exists, so counters are collected: Run has no brackets and is skipped, Run[1]
            // gives 1, and Run[3] gives 3.
            if (dirList.Contains(newFilename))
            {
                // if the new filename is exist, search the maximum file with existing filename
                foreach (var data in filterList)
                {
                    var leftLimitIndex = data.IndexOf('[');
                    var rightLimitIndex = data.IndexOf(']');

                    int digitLength = (rightLimitIndex - leftLimitIndex) - 1;

                    int startDigitPos = leftLimitIndex + 1;

                    // IndexOf returns -1 for a missing bracket, so names without both brackets are
                    // skipped; a non-numeric counter parses to 0.
                    if (leftLimitIndex > 0 && rightLimitIndex > 0)
                    {
                        var counter = data.Substring(startDigitPos, digitLength);

                        int nextIndex = 0;
                        Int32.TryParse(counter, out nextIndex);

                        counterIndex.Add(nextIndex);
                    }
                }

                // Counters are compared in the order the directories were listed. With 1 and 3,
                // the 1 matches and the 3 differs from 2, so the folder becomes Run[2].
                int nextCounter = 1;
                foreach (var c in counterIndex)
                {
                    if (!c.Equals(nextCounter))
                    {
                        newFilename = string.Format("{0}[{1}]", filename, nextCounter);
                        break;
                    }

                    nextCounter++;
                }
            }

            string saveDir = Path.Combine(m_selectedPath, newFilename);

            // CreateDirectory also succeeds when the folder already exists.
            Directory.CreateDirectory(saveDir);

            return saveDir;
        }

        #endregion
        #region Print

        /// <summary>
        /// Prints the current page to a PDF. CanPrintPage records which page to print,
        /// GetPrintDataEvent collects that page's data through a callback, and an IPdf report
        /// manager is filled with header fields and written to the report path.
        /// </summary>
        private void PrintPage()
        {
            if (!this.CanPrintPage())
            {
                return;
            }

            int getterExecutionCount = 0;
            ReportPageData printData = null;
            Action<ReportPageData> getter = delegate(ReportPageData data)
            {
                getterExecutionCount++;
                printData = data;
            };
            this.m_eventAggregator.GetEvent<GetPrintDataEvent>().Publish(new KeyValuePair<string, KeyValuePair<PageType, Action<ReportPageData>>>(m_experimentService.SelectedExperimentKey, new KeyValuePair<PageType, Action<ReportPageData>>(m_printPageType, getter)));

            // Exactly one subscriber must answer; no answer or several answers cancel printing
            // without a message.
            if (getterExecutionCount != 1)
            {
                printData = null;
                return;
            }

            var reportManager = ServiceLocator.Current.GetInstance<IPdf>();

            if (reportManager == null)
            {
                return;
            }

            // CreateNewInstance and ResetImageAmount are called before any field is set, and
            // FileSavePath comes from GetReportFileName.
            reportManager.CreateNewInstance();
            reportManager.ResetImageAmount();
            reportManager.ExperimentKey = m_experimentService.SelectedExperimentKey;
            reportManager.AddConsolidatedPage = false;
            reportManager.ListOfPagesWithoutHeaderFooter = new List<int>();
            reportManager.ExperimentName = m_experimentService.SelectedExperimentName;
            reportManager.FileSavePath = this.GetReportFileName();
            reportManager.IsShowPageNumber = false;

            var reportMultiRunScreenset = m_experimentContainer.GetExperiment(this.m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

            reportManager.IsShowExperimentName = true;
            // IsMultipleExperimentsType selects the project name header instead of the experiment
            // name header, and below it selects the analysis date header instead of the run date
            // header.
            reportManager.ExperimentNameHeader = IsMultipleExperimentsType ? string.Format("{0}: ", LocalizationManager.ProjectName) : LocalizationManager.ExperimentNameColon;
            reportManager.ExperimentName = m_experimentService.SelectedExperimentName;

            reportManager.IsShowExperimentType = true;
            reportManager.ExperimentType = ApplicationConfigurations.GetExperimentType(reportMultiRunScreenset);

            reportManager.InstrumentType = LocalizationManager.ApplicationName;
            if (!String.IsNullOrEmpty(reportManager.InstrumentType))
            {
                reportManager.IsShowInstrumentType = true;
                reportManager.InstrumentTypeHeader = LocalizationManager.InstrumentTypeColon;
            }
            else
            {
                reportManager.IsShowInstrumentType = false;
                reportManager.InstrumentTypeHeader = string.Empty;
            }

            if (ApplicationConfigurations.InComplianceMode)
            {
                // Compliance reports show the database host from the access control service
                // resolved at construction.
                reportManager.DatabaseHost = m_accessControlService.DatabaseInfo.Host;
                reportManager.IsShowDatabaseHost = true;
                reportManager.DatabaseHostHeader = LocalizationManager.DatabaseHostColon;
            }
            else
            {
                reportManager.DatabaseHost = string.Empty;
                reportManager.IsShowDatabaseHost = false;
                reportManager.DatabaseHostHeader = string.Empty;
            }

            // Set default value to minimum date
            DateTime date = DateTime.MinValue;

            // Get current date from PlateRunner instead
            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null)
                date = m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime;

            // The date starts from the run time of the plate cached by
            // IsSelectedExperimentHaveInstrumentData and is replaced by the experiment start time
            // when that is not DateTime.MinValue. The date is printed only when the first plate
            // has instrument data.
            if (reportMultiRunScreenset != null && reportMultiRunScreenset.PlateCount > 0)
            {
                // if screen set has instrument data, set the date way same after run analysis                
                if (reportMultiRunScreenset[0].ExperimentInfo != null && reportMultiRunScreenset[0].ExperimentInfo.Experiment != null)
                {
                    var currentDate = reportMultiRunScreenset[0].ExperimentInfo.Experiment.GetStartTime();

                    if (currentDate != DateTime.MinValue)
                    {
                        date = currentDate;
                    }

                    
                    // The instrument name row is shown only when the name is non-empty.
                    reportManager.InstrumentName = reportMultiRunScreenset[0].ExperimentInfo.Instrument.Name;
                    if (!String.IsNullOrEmpty(reportManager.InstrumentName))
                    {
                        reportManager.IsShowInstrumentName = true;
                        reportManager.InstrumentNameHeader = LocalizationManager.InstrumentNameColon;
                    }
                    else
                    {
                        reportManager.IsShowInstrumentName = false;
                        reportManager.InstrumentNameHeader = string.Empty;
                    }
                }

                if (reportMultiRunScreenset[0].PlateRunInstrumentData != null && reportMultiRunScreenset[0].PlateRunInstrumentData.HaveData)
                {
                    reportManager.IsShowRunDate = true;
                    reportManager.DateHeader = IsMultipleExperimentsType ? LocalizationManager.AnalysisDate + ": " : LocalizationManager.RunDateColon;
                    // Formatted with en-US month names and two spaces between the date and the
                    // time.
                    reportManager.Date = date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                }
                else
                {
                    reportManager.IsShowRunDate = false;
                }
            }

            reportManager.ReportImageQuantity(1, false);

            //- added for cases when a no printer is selected, save pdf and predetermined folder does not exist
            try
            {
                // The folder is made when missing (a new install); where it cannot be made the error is shown.
                Directory.CreateDirectory(Path.GetDirectoryName(reportManager.FileSavePath));
                //This function sends the info to the pdf buffer
                reportManager.SendToPdfPage(printData);
            }
            catch (UnauthorizedAccessException unauthE)
            {
                // Each failure shows its message under the PrintFileSaveError caption; for a
                // missing directory, the inner exception's message is used when there is one.
                this.ShowMessageBoxFunc(unauthE.Message, LocalizationManager.GetLocalizedString("PrintFileSaveError"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            }
            catch (DirectoryNotFoundException dnfE)
            {
                this.ShowMessageBoxFunc((dnfE.InnerException ?? dnfE).Message, LocalizationManager.GetLocalizedString("PrintFileSaveError"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            }
            catch (Exception ex)
            {
                this.ShowMessageBoxFunc(ex.Message, LocalizationManager.GetLocalizedString("PrintFileSaveError"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            }
        }

        /// <summary>
        /// Asks each page through GetPrintPageAvailabilityEvent whether it can print. A home-page
        /// callback reporting false forces the result false and makes every later callback be
        /// ignored. Other callbacks overwrite the availability and page type, so the last one wins.
        /// A running experiment is never printable.
        /// </summary>
        private bool CanPrintPage()
        {
            if (!this.IsSelectedExperimentNotRunning())
            {
                return false;
            }

            this.m_isPrintAvailable = false;
            this.m_isPrintAvailableSkip = false;
            // For example, callbacks (home, true), (page, true, P1), (page, false, P2) give false
            // with page type P2, while (home, false) arriving first gives false whatever follows.
            Action<bool, bool, PageType> getter = new Action<bool, bool, PageType>((isHomePage, availability, pageType) =>
            {
                if (!this.m_isPrintAvailableSkip)
                {
                    if (isHomePage)
                    {
                        if (!availability)
                        {
                            this.m_isPrintAvailable = false;
                            this.m_isPrintAvailableSkip = true;
                        }
                    }
                    else
                    {
                        this.m_isPrintAvailable = availability;
                        this.m_printPageType = pageType;
                    }
                }
            });

            this.m_eventAggregator.GetEvent<GetPrintPageAvailabilityEvent>().Publish(new KeyValuePair<string, Action<bool, bool, PageType>>(m_experimentService.SelectedExperimentKey, getter));

            // Reads the fields right after Publish, so only callbacks made during the publish
            // count.
            return this.m_isPrintAvailable;
        }

        private string GetReportFileName()
        {
            // For example, experiment "Run1" gives <public
            // documents>\<DefaultReportPath>\Run1.pdf; PrintPage creates the folder when it is
            // missing.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), LocalizationManager.GetLocalizedString("DefaultReportPath"), this.m_experimentService.SelectedExperimentName + ".pdf");
        }

        #endregion

        /// <summary>
        /// Returns whether a conversion may go ahead. With unsaved changes it asks Yes/No/Cancel:
        /// Yes saves and returns IsExperimentSuccesfullySaved, No returns true, Cancel returns
        /// false. With no changes it returns true, and with no undo/redo managers or an HCP
        /// experiment it returns false.
        /// </summary>
        private bool SaveBeforeConvert()
        {
            var selectedExperimentId = m_experimentService.SelectedExperimentKey;
            var currentUndoRedoManagers = m_experimentService.GetUndoRedoManagers(selectedExperimentId);
            if (currentUndoRedoManagers != null && !IsSelectedExperimentIsHCPExperiment())
            {
                if (currentUndoRedoManagers.Any(m => m.Value.IsChanged))
                {
                    if (ShowMessageBoxFunc == null)
                    {
                        return false;
                    }

                    MessageBoxCustomResult result = this.ShowMessageBoxFunc(string.Format("{0}{1}{1}{2}",
                        m_experimentService.IsSelectedExperimentSupportMEA ? LocalizationManager.GetLocalizedString("ProjectModifiedMessage") : LocalizationManager.GetLocalizedString("ExperimentModifiedMessage"),
                        Environment.NewLine, LocalizationManager.GetLocalizedString("SaveChangesMessage")), LocalizationManager.Title,
                        MessageBoxCustomButton.YesNoCancel, MessageBoxCustomIcon.Question);
                    if (result == MessageBoxCustomResult.Yes)
                    {
                        if (ApplicationConfigurations.InComplianceMode)
                        {
                            m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentId, m_extendedExperimentService.SavedExperimentId.ContainsKey(selectedExperimentId)));
                        }
                        else
                        {
                            if (m_experimentService.SavedFileName.ContainsKey(selectedExperimentId))
                            {
                                m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentId, Path.GetFileNameWithoutExtension(m_experimentService.SavedFileName[selectedExperimentId]).Equals(m_experimentService.SelectedExperimentName)));
                            }
                            else
                            {
                                m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentId, false));
                            }
                        }

                        // This class's SaveCurrentExperimentEvent handler runs the save command
                        // during Publish, and the service flag is read afterward.
                        return m_experimentService.IsExperimentSuccesfullySaved;
                    }
                    else if (result == MessageBoxCustomResult.No)
                    {
                        return true;
                    }
                    else if (result == MessageBoxCustomResult.Cancel)
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }

            // Reached when there are no undo/redo managers, for HCP experiments, and for any
            // result other than Yes, No or Cancel.
            return false;
        }

        /// <summary>
        /// Asks for a save location when a save-current target sits in the temp folder. Database
        /// mode uses a name dialog and returns its FileName. File mode uses a SaveFileDialog
        /// filtered to project or single-experiment files and returns the path through
        /// AddDefaultFileExtension. Cancel returns null.
        /// </summary>
        private string ShowSaveExperimentDialog(IExperimentService experimentService)
        {
            if (ApplicationConfigurations.InComplianceMode && this.m_extendedExperimentService.SelectedExperimentDatabaseSave)
            {
                FileNameDialog dialog = new FileNameDialog();
                dialog.Owner = Application.Current.MainWindow;

                if (dialog.ShowDialog() == true)
                {
                    return dialog.FileName;
                }
            }
            else
            {
                SaveFileDialog saveExperimentDlg = new SaveFileDialog();
                
                saveExperimentDlg.FileName = experimentService.SelectedExperimentName;

                if (experimentService.IsSelectedExperimentSupportMEA)
                {
                    saveExperimentDlg.Filter = StorageData.s_fileDialogProjectExperimentOnlyFilter;
                    saveExperimentDlg.DefaultExt = StorageData.PROJECT_EXT;
                }
                else
                {
                    saveExperimentDlg.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
                    saveExperimentDlg.DefaultExt = StorageData.EXPERIMENT_EXT;
                }


                if (saveExperimentDlg.ShowDialog() == true)
                {
                    // Names are capped at 90 characters. For example, a 100-character name, after
                    // OK, becomes its first 90 characters in the chosen folder with the default
                    // extension; Cancel returns null.
                    if (Path.GetFileNameWithoutExtension(saveExperimentDlg.SafeFileName).Length > 90)
                    {
                        MessageBoxCustomResult result = this.ShowMessageBoxFunc(
                                string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, 90),
                                LocalizationManager.Title,
                                MessageBoxCustomButton.OKCancel,
                                MessageBoxCustomIcon.Question);

                        if (result == MessageBoxCustomResult.OK)
                        {
                            string filename = Path.GetFileNameWithoutExtension(saveExperimentDlg.SafeFileName).Substring(0, 90);
                            var filepath = Path.GetDirectoryName(saveExperimentDlg.FileName);
                            return string.Format("{0}\\{1}", Path.GetDirectoryName(saveExperimentDlg.FileName), filename).AddDefaultFileExtension(saveExperimentDlg.DefaultExt);
                        }

                        return null;
                    }
                    else
                    {
                        return saveExperimentDlg.FileName.AddDefaultFileExtension(saveExperimentDlg.DefaultExt);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Publishes UpdateProgressBarEvent with the export text. The first argument goes to the
        /// ProgressData constructor and the second to HideProgressPercentageBar: (true, true) when
        /// an export starts and (false, false) when it ends.
        /// </summary>
        private void ShowProgressBar(bool closeProgressBar, bool showPercentagebar)
        {
            Agilent.AriaMx.Infrastructure.ProgressData data = new Agilent.AriaMx.Infrastructure.ProgressData(closeProgressBar);
            data.Text = LocalizationManager.ExportInstrumentData;
            data.HideProgressPercentageBar = showPercentagebar;
            this.m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(data);
        }

        /// <summary>
        /// Writes to the temp log, prefixed with this file's name and the given method name.
        /// </summary>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            Logger.LogToTemp(string.Format("MainMenuViewModel.cs - {0}: {1}", errorMethodName, errorLogMessage));
        }

        /// <summary>
        /// Copies the login service's EnableAdminFeatures into EnableAdminMenu; other property
        /// changes are ignored.
        /// </summary>
        private void LoginService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EnableAdminFeatures")
            {
                EnableAdminMenu = m_loginService.EnableAdminFeatures;
            }
        }
        #endregion
    }
}
