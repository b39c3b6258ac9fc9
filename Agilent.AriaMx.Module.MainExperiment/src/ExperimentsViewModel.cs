using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Module.ImportFromLimsFile;
using Agilent.AriaMx.Module.MainExperiment.Events;
using Agilent.AriaMx.Module.MainMenu;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// View model of the experiment tabs (the main content): adds and removes the tabs and hands the
    /// menu's new, open and save requests and dialogs to the experiment they are meant for.
    /// </summary>
    [Export]
    public class ExperimentsViewModel : NotificationObject
    {
        private readonly IEventAggregator m_eventAggregator;
        private ExperimentViewModel m_selectedExperiment;
        private Notification m_newNotification;
        private bool m_isHomePageVisible;
        private bool m_isNotificationDialogVisible;
        private bool m_isNotificationPanelStaysOpen;
        private bool m_isNewNotification;
        private string m_fileToImportAfterLogin;

        /// <summary>
        /// Subscribes the menu's experiment and dialog events.
        /// </summary>
        [ImportingConstructor]
        public ExperimentsViewModel(IEventAggregator eventAggregator, IExperimentService experimentService, IExperimentsContainer experimentsContainer)
        {
            m_eventAggregator = eventAggregator;
            ExperimentService = experimentService as IExtendedExperimentService;
            ExperimentsContainer = experimentsContainer as IExtendedExperimentContainer;
            Experiments = new ObservableCollection<ExperimentViewModel>();

            // The '+' button does what File > New Experiment does (it keeps the selected tab while it is empty).
            AddExperimentCommand = new RelayCommand(n => m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Publish(ExperimentAction.Add), n => ExperimentService.Count < ExperimentService.MaxExperiments);
            OpenHomePageCommand = new RelayCommand(n => IsHomePageVisible = true);
            CloseHomePageCommand = new RelayCommand(n => IsHomePageVisible = false);

            m_eventAggregator.GetEvent<CloseHomePageEvent>().Subscribe(n => IsHomePageVisible = false, ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<NotificationEvent>().Subscribe(n => { NewNotification = n; IsNewNotification = true; }, ThreadOption.UIThread, true);
            // File > New Experiment and Import from LIMS are taken by the selected tab while it is empty (its
            // getting-started page receives the request), else a tab is added for them.
            m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Subscribe(OnAddRemoveExperiment, ThreadOption.UIThread, true,
                n => n == ExperimentAction.Remove || !IsSelectedExperimentEmpty());
            m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Subscribe(n => CreateNewExperiment(GetExperiment(n.Key), n.Value), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Subscribe(n => OpenExperiment(GetExperiment(n.Key) ?? AddExperiment(), n.Value), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<SaveExperimentEvent>().Subscribe(n => SaveExperiment(GetExperiment(n.Key), n.Value, false), ThreadOption.PublisherThread, true);
            m_eventAggregator.GetEvent<SaveTemplateEvent>().Subscribe(n => SaveExperiment(GetExperiment(n.Key), n.Value, true), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenInstrumentConnectionEvent>().Subscribe(n => OpenInstrumentExplorerAction(n), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenOpticsConfigurationEvent>().Subscribe(n => OpenOpticsConfigurationAction(), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenPreferenceEvent>().Subscribe(n => OpenPreferenceAction(), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenDragFileEvent>().Subscribe(n => DropFilesAction(n), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenQualificationDialogEvent>().Subscribe(n => OpenQualificationAction(), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<OpenAnalysisTermSetEvent>().Subscribe(n => OpenAnalysisTermSettingAction(), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<ConvertExperimentTypeEvent>().Subscribe(n => GetExperiment(n.Key).ConvertExperimentType(n.Value.NewProtocolType, n.Value.IsTriggerFromMainMenu), ThreadOption.UIThread, true);
            // On the publisher thread: an import that fails is reported by the wizard that published it.
            m_eventAggregator.GetEvent<ImportExperimentFromLimsFileEvent>().Subscribe(n => ImportFromLimsFile(GetExperiment(n.Key), n.Value), ThreadOption.PublisherThread, true);
            m_eventAggregator.GetEvent<UserLoginEvent>().Subscribe(n => LoadFileAfterLogin(), ThreadOption.UIThread, true);
            // In compliance mode the instruments are asked after each login for the post-run files they hold.
            m_eventAggregator.GetEvent<UserLoginEvent>().Subscribe(n => ServiceLocator.Current.GetInstance<IInstrumentBroadcastService>().DiscoverPendingFiles(), ThreadOption.UIThread, true, n => ApplicationConfigurations.InComplianceMode);
            m_eventAggregator.GetEvent<RequestMonitorRunEvent>().Subscribe(MonitorRun, ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<ImportExperimentInBackgroundEvent>().Subscribe(ImportExperimentInBackground, ThreadOption.BackgroundThread, true);
            m_eventAggregator.GetEvent<ResetThermalProfileEvent>().Subscribe(n => GetExperiment(n).ResetThermalProfile(), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<ImportThermalProfileSetupEvent>().Subscribe(n => ImportSetup(n, string.Empty, false), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<ImportPlateSetupEvent>().Subscribe(n => ImportSetup(n.Item1, n.Item2, true), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<CloseTillSingleExperimentEvent>().Subscribe(CloseTillSingleExperiment, ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<CreateQualificationTestExperimentFileEvent>().Subscribe(n => Application.Current.Dispatcher.Invoke(new Action(() => CreateQualificationTestExperimentFile(n.Key, n.Value))), ThreadOption.PublisherThread, true);
            m_eventAggregator.GetEvent<CreateQualificationTestEvent>().Subscribe(n => CreateNewExperiment(AddExperiment(), new NewExperimentOptions { ExperimentType = ProtocolType.QualificationTestResults }), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<AddNewExperimentsEvent>().Subscribe(n => GetExperiment(n.Key).AddNewExperimentsInMEA(n.Value), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<RunPostRunExperimentEvent>().Subscribe(n => GetExperiment(n).SavePostRunExperimentAsNewExperiment(), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Subscribe(n => Experiments.Where(e => e.Key == n.Key).ToList().ForEach(e => e.WaitingMode = n.Value), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<UndoRedoEvent>().Subscribe(n => UndoRedo(n.Key, n.Value), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<ImportExperimentsFromFileSystemEvent>().Subscribe(n => TransferExperiments(GetExperiment(n.Key) ?? AddExperiment(), n.Value, true), ThreadOption.UIThread, true);
            m_eventAggregator.GetEvent<ExportExperimentToFileSystemEvent>().Subscribe(n => TransferExperiments(SelectedExperiment ?? AddExperiment(), n, false), ThreadOption.UIThread, true);

            // A tab is selected at all times: the program starts with an empty one (its getting-started page).
            AddExperiment();
        }

        #region Properties

        public IExtendedExperimentService ExperimentService { get; private set; }

        public IExtendedExperimentContainer ExperimentsContainer { get; private set; }

        public ObservableCollection<ExperimentViewModel> Experiments { get; private set; }

        public ExperimentViewModel SelectedExperiment
        {
            get
            {
                return m_selectedExperiment;
            }
            set
            {
                m_selectedExperiment = value;
                // The service holds the selected tab's key, name and type for the menu and the other parts.
                ExperimentService.SelectedExperimentKey = value == null ? null : value.Key;
                ExperimentService.SelectedExperimentName = value == null ? null : value.DisplayName;
                ExperimentService.IsSelectedExperimentSupportMEA = value != null && value.IsMultipleExperimentsType;
                RaisePropertyChanged(() => SelectedExperiment);
            }
        }

        public Notification NewNotification
        {
            get { return m_newNotification; }
            set { m_newNotification = value; RaisePropertyChanged(() => NewNotification); }
        }

        public bool IsHomePageVisible
        {
            get { return m_isHomePageVisible; }
            set { m_isHomePageVisible = value; RaisePropertyChanged(() => IsHomePageVisible); }
        }

        public bool IsNotificationDialogVisible
        {
            get { return m_isNotificationDialogVisible; }
            set { m_isNotificationDialogVisible = value; RaisePropertyChanged(() => IsNotificationDialogVisible); }
        }

        public bool IsNotificationPanelStaysOpen
        {
            get { return m_isNotificationPanelStaysOpen; }
            set { m_isNotificationPanelStaysOpen = value; RaisePropertyChanged(() => IsNotificationPanelStaysOpen); }
        }

        public bool IsNewNotification
        {
            get { return m_isNewNotification; }
            set { m_isNewNotification = value; RaisePropertyChanged(() => IsNewNotification); }
        }

        public bool IsOpenExperimentFromCommandArgs { get; set; }

        public ICommand AddExperimentCommand { get; private set; }

        public ICommand OpenHomePageCommand { get; private set; }

        public ICommand CloseHomePageCommand { get; private set; }

        /// <summary>
        /// The view's dialogs and tab arrangement, set by the Experiments view.
        /// </summary>
        public Action<InstrumentExplorerMode> OpenInstrumentExplorerAction { get; set; }

        public Action OpenOpticsConfigurationAction { get; set; }

        public Action OpenPreferenceAction { get; set; }

        public Action OpenQualificationAction { get; set; }

        public Action OpenAnalysisTermSettingAction { get; set; }

        public Action<DragEventArgs> DropFilesAction { get; set; }

        public Action<int> SelectedExperimentChangedAction { get; set; }

        public Action<string> AddExperimentAction { get; set; }

        public Action<string> CloseExperimentAction { get; set; }

        public Func<string> SelectExperimentFileFunc { get; set; }

        public Action<string> ShowErrorMessageAction { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Opens an experiment file in the selected tab when it is still empty, else in a new tab.
        /// </summary>
        public void LoadExperimentFile(string filename)
        {
            ExperimentViewModel experiment = SelectedExperiment;
            if (experiment == null || !experiment.HideBody)
            {
                experiment = AddExperiment();
            }
            if (experiment != null)
            {
                OpenExperiment(experiment, new ExperimentFileInfo(filename));
            }
        }

        /// <summary>
        /// Keeps the command-line file until the user has logged in (compliance mode).
        /// </summary>
        public void ImportFileAfterLoginInComplianceMode(string filename)
        {
            m_fileToImportAfterLogin = filename;
        }

        private void LoadFileAfterLogin()
        {
            if (!string.IsNullOrEmpty(m_fileToImportAfterLogin))
            {
                string filename = m_fileToImportAfterLogin;
                m_fileToImportAfterLogin = null;
                LoadExperimentFile(filename);
            }
        }

        /// <summary>
        /// True while the selected tab shows its getting-started page and nothing has been created in it.
        /// </summary>
        private bool IsSelectedExperimentEmpty()
        {
            bool created;
            return SelectedExperiment != null && SelectedExperiment.HideBody
                && !(ExperimentService.IsExperimentCreated.TryGetValue(SelectedExperiment.Key, out created) && created);
        }

        /// <summary>
        /// Adds an empty experiment tab (showing the getting-started panel) and selects it.
        /// </summary>
        private ExperimentViewModel AddExperiment()
        {
            if (ExperimentService.Count >= ExperimentService.MaxExperiments)
            {
                return null;
            }

            ExperimentService.Counter++;
            ExperimentService.Count++;
            var experiment = ServiceLocator.Current.GetInstance<ExperimentViewModel>();
            experiment.Key = ExperimentService.Counter.ToString();
            experiment.DisplayName = ExperimentService.DefaultName;
            experiment.ExperimentService = ExperimentService;
            experiment.ExperimentsContainers = ExperimentsContainer;
            experiment.EventAggregator = m_eventAggregator;
            experiment.StorageManager = ServiceLocator.Current.GetInstance<IStorage>();
            if (ApplicationConfigurations.InComplianceMode)
            {
                experiment.AuditTrailService = ServiceLocator.Current.GetInstance<IAuditTrailService>();
            }
            experiment.RequestClose += Experiment_RequestClose;

            SelectedExperiment = experiment;
            Experiments.Add(experiment);
            if (AddExperimentAction != null)
            {
                AddExperimentAction(experiment.Key);
            }
            if (SelectedExperimentChangedAction != null)
            {
                SelectedExperimentChangedAction(Experiments.IndexOf(experiment));
            }
            return experiment;
        }

        private void Experiment_RequestClose(object sender, EventArgs e)
        {
            var experiment = (ExperimentViewModel)sender;
            experiment.RequestClose -= Experiment_RequestClose;
            ExperimentService.Count--;
            Experiments.Remove(experiment);
            if (CloseExperimentAction != null)
            {
                CloseExperimentAction(experiment.Key);
            }
            // With the last tab closed a fresh empty one takes its place.
            SelectedExperiment = Experiments.LastOrDefault() ?? AddExperiment();
            if (SelectedExperimentChangedAction != null)
            {
                SelectedExperimentChangedAction(Experiments.Count - 1);
            }
        }

        private void OnAddRemoveExperiment(ExperimentAction action)
        {
            if (action == ExperimentAction.Remove)
            {
                if (SelectedExperiment != null)
                {
                    SelectedExperiment.CloseCommand.Execute(null);
                }
            }
            else if (AddExperiment() != null && action == ExperimentAction.ImportFromLimsDataFile)
            {
                // The new tab's getting-started page is made with the tab: it is sent the request now.
                m_eventAggregator.GetEvent<AddRemoveExperimentEvent>().Publish(action);
            }
        }

        /// <summary>
        /// Imports the plate setup or the thermal profile of an experiment or template file into the
        /// experiment (key); without a file name the user picks one.
        /// </summary>
        private void ImportSetup(string key, string fileName, bool isPlateSetup)
        {
            if (string.IsNullOrEmpty(fileName) && SelectExperimentFileFunc != null)
            {
                fileName = SelectExperimentFileFunc();
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (isPlateSetup)
            {
                GetExperiment(key).ImportPlateSetup(fileName);
            }
            else
            {
                GetExperiment(key).ImportThermalProfileSetup(fileName);
            }
        }

        /// <summary>
        /// Closes every experiment tab but the one of the key; the publishers refuse while experiments
        /// are unsaved, so nothing is asked.
        /// </summary>
        private void CloseTillSingleExperiment(string key)
        {
            foreach (ExperimentViewModel experiment in Experiments.Where(n => n.Key != key).ToList())
            {
                experiment.CloseWithoutSaving();
            }
        }

        /// <summary>
        /// Undoes (isUndo true) or redoes the last plate setup action of the experiment (key); the plate
        /// setup views are told through UndoRedoTriggeredEvent while the action is replayed.
        /// </summary>
        private void UndoRedo(string key, bool isUndo)
        {
            var manager = ExperimentService.GetUndoRedoManager(key, "PlateSetup");
            m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Publish(new KeyValuePair<string, bool>(key, true));
            if (isUndo)
            {
                manager.ExecuteUndo();
            }
            else
            {
                manager.ExecuteRedo();
            }
            m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Publish(new KeyValuePair<string, bool>(key, false));
        }

        /// <summary>
        /// Writes the qualification test experiment of the given name to the given file; the test waits
        /// on its worker thread until the file is written.
        /// </summary>
        private void CreateQualificationTestExperimentFile(string name, string filePath)
        {
            var generator = new QualificationTestModelGenerator();
            generator.Initialize();
            var model = generator.GetModel();
            model[0].Name = name;
            model.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(ProtocolType.QualificationTestResults, model);
            ServiceLocator.Current.GetInstance<IStorage>().Save(model, filePath, StorageOption.Experiment, 0, false);
        }

        /// <summary>
        /// Imports the experiment files into the database (File > Import; the menu keeps them within
        /// ImportMaximumLimit) or writes the database experiments to the files chosen (File > Export, within
        /// ExportMaximumLimit), one by one through the experiment of the tab; the user is told which ones failed.
        /// </summary>
        private void TransferExperiments(ExperimentViewModel experiment, Collection<ComplianceExperimentInfo> experimentInfos, bool isImport)
        {
            if (experiment == null || experimentInfos == null)
            {
                return;
            }

            var failures = new List<string>();
            foreach (ComplianceExperimentInfo experimentInfo in experimentInfos)
            {
                KeyValuePair<bool, string> result;
                try
                {
                    result = isImport ? experiment.LoadExperimentFromFileSystemForImporting(experimentInfo, ExperimentService.CurrentUserDetails, true, false, false)
                        : experiment.LoadDatabaseExperimentSaveToFileSystem(experimentInfo);
                }
                catch (Exception e)
                {
                    result = new KeyValuePair<bool, string>(false, e.Message);
                }
                if (!result.Key)
                {
                    failures.Add(string.Format("{0}: {1}", experimentInfo.ExperimentName, result.Value));
                }
            }

            if (failures.Count > 0)
            {
                experiment.ShowErrorMessageAction(string.Join(Environment.NewLine, failures));
            }
            else
            {
                experiment.ShowMessageBoxFunc(isImport ? LocalizationManager.SuccessImportInformationMessage : LocalizationManager.ExportFileInfoMessage, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            }
        }

        /// <summary>
        /// Opens the run file downloaded from the instrument in a new tab and monitors the run there; the
        /// instrument explorer is told the outcome (key of the tab it was opened from).
        /// </summary>
        private void MonitorRun(MonitorRunData data)
        {
            ExperimentViewModel experiment = AddExperiment();
            data.Success = experiment != null && experiment.LoadExperiment(data.ExperimentFilePath, true, data.InstrumentDataFilePath, false);
            if (experiment != null)
            {
                experiment.HideBody = !data.Success;
                // The tab's run screen is made with its body, which the tab builds through the dispatcher: the run
                // screen is told once it is there.
                var status = new KeyValuePair<string, bool>(experiment.Key, data.Success);
                Application.Current.Dispatcher.BeginInvoke(new Action(() => m_eventAggregator.GetEvent<UpdateMonitorRunStatusInPlateRunEvent>().Publish(status)), DispatcherPriority.ContextIdle);
                if (!data.Success)
                {
                    experiment.CloseWithoutSaving();
                }
            }
            m_eventAggregator.GetEvent<UpdateMonitorRunStatusEvent>().Publish(new KeyValuePair<string, MonitorRunData>(data.SelectedExperimentKey, data));
        }

        /// <summary>
        /// Imports a post-run file copied from an instrument into the database (compliance mode) and tells its
        /// publisher the outcome: file, instrument address, path on the instrument, success, reason, then the two
        /// flags it was published with (delete from the instrument, published by the file explorer).
        /// </summary>
        private void ImportExperimentInBackground(KeyValuePair<string, Tuple<ExperimentFileInfo, string, string, bool, bool>> n)
        {
            var info = (ComplianceExperimentInfo)n.Value.Item1;
            KeyValuePair<bool, string> result;
            try
            {
                result = GetExperiment(n.Key).LoadExperimentFromFileSystemForImporting(info, ExperimentService.CurrentUserDetails, false, true, false);
            }
            catch (Exception e)
            {
                result = new KeyValuePair<bool, string>(false, e.Message);
            }
            m_eventAggregator.GetEvent<UploadPostRunFileToDatabaseStatusChangedEvent>().Publish(new KeyValuePair<string, Tuple<ComplianceExperimentInfo, string, string, bool, string, bool, bool>>(
                n.Key, Tuple.Create(info, n.Value.Item2, n.Value.Item3, result.Key, result.Value, n.Value.Item4, n.Value.Item5)));
        }

        private ExperimentViewModel GetExperiment(string key)
        {
            return Experiments.FirstOrDefault(n => n.Key == key) ?? SelectedExperiment;
        }

        private void CreateNewExperiment(ExperimentViewModel experiment, NewExperimentOptions options)
        {
            if (experiment == null || options == null)
            {
                return;
            }

            // The typed name names the tab and, through ExperimentName, the plate the generator makes.
            NameExperiment(experiment, string.IsNullOrEmpty(options.ExperimentName) ? experiment.DisplayName : options.ExperimentName);
            if (options is NewMultipleExperimentsOptions)
            {
                experiment.IsMultipleExperimentsType = true;
                // The project's experiments load in the background: its body is shown once they are loaded.
                experiment.MultipleExperimentsLoaded += (sender, e) => experiment.HideBody = false;
                experiment.GenerateNewMultipleExperiment((NewMultipleExperimentsOptions)options);
            }
            else if (options is AdvancedExperimentOptions)
            {
                experiment.GenerateNewExperiment((AdvancedExperimentOptions)options);
            }
            else
            {
                experiment.GenerateNewExperiment(options.ExperimentType);
            }
            MarkCreated(experiment);
            if (!(options is NewMultipleExperimentsOptions))
            {
                experiment.HideBody = false;
            }
        }

        private void OpenExperiment(ExperimentViewModel experiment, ExperimentFileInfo fileInfo)
        {
            if (experiment == null || fileInfo == null)
            {
                return;
            }

            var complianceInfo = fileInfo as ComplianceExperimentInfo;
            bool isTemplate = false;
            if (complianceInfo != null && !fileInfo.ComplainceModeOperationsOnFileSystem)
            {
                experiment.LoadExperimentFromDatabase(complianceInfo);
                if (experiment.ExperimentError != ExperimentError.None)
                {
                    return;
                }
                if (string.IsNullOrEmpty(experiment.TemplateId))
                {
                    ExperimentService.SavedExperimentId[experiment.Key] = complianceInfo.ExperimentId;
                }
            }
            else
            {
                isTemplate = string.Compare(Path.GetExtension(fileInfo.FullPath), StorageData.TEMPLATE_EXT, true) == 0;
                try
                {
                    // A damaged or empty file is refused with the storage's own reason before it is read.
                    experiment.ValidateExperimentFile(fileInfo.FullPath);
                    if (!experiment.LoadExperiment(fileInfo.FullPath, false, null, fileInfo.StopPostRunExperimentLoading))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Util.Logger.Log(ex);
                    if (ShowErrorMessageAction != null)
                    {
                        ShowErrorMessageAction(ex.Message);
                    }
                    return;
                }

                // A template starts a new experiment under the typed name; an experiment keeps its file.
                if (!isTemplate)
                {
                    ExperimentService.SavedFileName[experiment.Key] = fileInfo.FullPath;
                }
            }

            string name = isTemplate && !string.IsNullOrEmpty(fileInfo.Filename) ? fileInfo.Filename : Path.GetFileNameWithoutExtension(fileInfo.FullPath);
            if (complianceInfo == null || fileInfo.ComplainceModeOperationsOnFileSystem)
            {
                NameExperiment(experiment, name);
                if (isTemplate && experiment.MultiPlateRunScreenModel.PlateCount > 0)
                {
                    experiment.MultiPlateRunScreenModel[0].Name = name;
                }
                if (isTemplate)
                {
                    // A template's new experiment is unsaved, as a new experiment of a type is.
                    ExperimentService.GetUndoRedoManager(experiment.Key, "ExperimentNote").IsChanged = true;
                    ExperimentService.GetUndoRedoManager(experiment.Key, "PlateSetup").IsChanged = true;
                    ExperimentService.GetUndoRedoManager(experiment.Key, "ThermalProfile").IsChanged = true;
                }
            }
            MarkCreated(experiment);
            // The screens of a tab that already shows an experiment take the opened model (an empty tab builds its body below).
            m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Publish(new KeyValuePair<string, bool>(experiment.Key, false));
            experiment.HideBody = false;
        }

        /// <summary>
        /// Makes a new experiment from the LIMS file's setup in the experiment (tab) of the import panel.
        /// </summary>
        private void ImportFromLimsFile(ExperimentViewModel experiment, List<LimsImportExperimentSetupInfo> setups)
        {
            if (experiment == null)
            {
                return;
            }

            experiment.LoadExperimentFromLimsDataImporting(setups);
            NameExperiment(experiment, experiment.ExperimentName);
            MarkCreated(experiment);
        }

        /// <summary>
        /// Records that the experiment exists (the menu's save, export and import items and the note's
        /// save ask for it) and shows its type.
        /// </summary>
        private void MarkCreated(ExperimentViewModel experiment)
        {
            ExperimentService.IsExperimentCreated[experiment.Key] = true;
            ExperimentService.IsExperimentSupportMEA[experiment.Key] = experiment.IsMultipleExperimentsType;
            if (experiment == SelectedExperiment)
            {
                ExperimentService.IsSelectedExperimentSupportMEA = experiment.IsMultipleExperimentsType;
            }
            experiment.UpdateExperimentType();
        }

        /// <summary>
        /// Gives the experiment a name: its tab and, when it is the selected one, the service's selected name.
        /// </summary>
        private void NameExperiment(ExperimentViewModel experiment, string name)
        {
            experiment.ExperimentName = name;
            experiment.DisplayName = name;
            if (experiment == SelectedExperiment)
            {
                ExperimentService.SelectedExperimentName = name;
            }
        }

        private void SaveExperiment(ExperimentViewModel experiment, ExperimentFileInfo fileInfo, bool isTemplate)
        {
            if (experiment == null || fileInfo == null)
            {
                return;
            }

            // Announced first on the publisher thread: the body stores the note being typed in the model
            // before the file is written.
            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(experiment.Key, WaitingMode.WaitSaving));
            bool saved;
            var complianceInfo = fileInfo as ComplianceExperimentInfo;
            if (complianceInfo != null)
            {
                saved = isTemplate ? experiment.SaveTemplateInDatabase(complianceInfo, experiment.Key) : experiment.SaveExperimentInDatabase(complianceInfo, experiment.Key);
                if (saved && !isTemplate)
                {
                    ExperimentService.SavedExperimentId[experiment.Key] = complianceInfo.ExperimentId;
                    experiment.ExperimentId = complianceInfo.ExperimentId;
                }
            }
            else
            {
                saved = isTemplate ? experiment.SaveTemplate(fileInfo.FullPath) : experiment.SaveExperiment(fileInfo.FullPath);
                if (saved && !isTemplate)
                {
                    // The experiment is now its file: Save writes there again, and the tab takes its name.
                    ExperimentService.SavedFileName[experiment.Key] = fileInfo.FullPath;
                    NameExperiment(experiment, Path.GetFileNameWithoutExtension(fileInfo.FullPath));
                }
            }

            if (!isTemplate)
            {
                // The menu and the shell read the flag right after publishing the save, and the
                // plate run waits for the success event before it lets the instrument go.
                ExperimentService.IsExperimentSuccesfullySaved = saved;
                m_eventAggregator.GetEvent<SaveExperimentSucccessEvent>().Publish(new KeyValuePair<string, bool>(experiment.Key, saved));
            }
            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(experiment.Key, WaitingMode.NotWaiting));
        }

        #endregion
    }
}
