/*
 * Drives the run screen of one plate experiment: it turns the run state held by a
 * PlateRunDisplayInfo into button captions, tooltips, a time display and a progress fraction, and
 * offers start/stop, pause/resume and stop-monitor commands. The constructor takes the first plate
 * of the selected experiment, subscribes to event-aggregator events filtered on Key, builds the
 * commands and calls ExperimentModelCreated, which builds the PlateRunDisplayInfo and hooks its
 * events. StartStopExperiment validates a start; RunExperiment then prepares the instrument, saves
 * and starts a background worker whose completion feeds StartRun. End and failure statuses return
 * through PlateRunDisplayInfo_RunStatusChanged, which resets the run.
 */
namespace Agilent.AriaMx.Module.PlateRun
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.ViewModel;
    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Module.ThermalProfile;
    using Agilent.AriaMx.Communication;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Model.PlateRunData;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
    using Agilent.AriaMx.Module.PlateSetup;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Storage;

    /// <summary>
    /// Defines the <see cref="PlateRunViewModel" />
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PlateRunViewModel : NotificationObject, IUnsubscribable
    {
        //Min step was adjusted to -128 based on PO's input. Can no longer set time step to less than this value.
        private const int MIN_TIME_STEP = -128;

        //Max step was adjusted to 127 based on PO's input. Can no longer set time step to greater than this value.
        private const int MAX_TIME_STEP = 127;

        //Min step was adjusted to -12.8 based on PO's input. Can no longer set temperature step to less than this value.
        private const double MIN_TEMPERATURE_STEP = -12.8;

        //Max step was adjusted to 12.7 based on PO's input. Can no longer set temperature step to greater than this value.
        private const double MAX_TEMPERATURE_STEP = 12.7;

        //Minimum plateau temperature is 25.0 degree centigrade, in tenths of a degree.
        private const int MIN_PLATEAU_TEMPERATURE = 250;

        //Maximum plateau temperature is 99.9 degree centigrade, in tenths of a degree.
        private const int MAX_PLATEAU_TEMPERATURE = 999;

        //Maximum plateau time is 65,535 seconds.
        private const int MAX_PLATEAU_TIME = 65535;

        /// <summary>
        /// Shortest plateau duration, in seconds, that CalculateMinMaxValues lets a negative
        /// touchdown time step shrink a plateau to: this value for a plateau without data
        /// collection, DURATION_WITH_DATACOLLECTIONPOINT for one that collects data.
        /// </summary>
        private const int DURATION_WITHOUT_DATACOLLECTIONPOINT = 1;
        private const int DURATION_WITH_DATACOLLECTIONPOINT = 3;

        #region "Private Variables"

        /// <summary>
        /// Services handed in by the importing constructor; m_experimentService is the
        /// constructor's IExperimentService cast to the extended interface, and it holds the
        /// per-key dictionaries (running state, close flag, connection flag, saved file names) that
        /// this class reads and writes.
        /// </summary>
        private IPowerPoint m_powerPointService;
        private IExtendedExperimentService m_experimentService;
        private IExperimentsContainer m_experimentContainer;
        private IEventAggregator m_eventAggregator;
        private IStorage m_storageManager;
        //Stores the instrument IP address to which the run is started to put to the instrument data
        private string m_currentRunInstrumentIPAddress = string.Empty;
        /// <summary>
        /// First plate of the experiment under Key; null until the constructor or
        /// ExperimentModelCreated finds an experiment with at least one plate, and most methods
        /// below expect it to be set.
        /// </summary>
        private SinglePlateRunScreenSetModel m_plateRunScreenSetModel;
        /// <summary>
        /// Assigned from outside through ThermalProfileCtrlViewModel; the CurrentPlateRunState
        /// setter, ResetPlateRun, RunExperiment, MonitorRun and UpdatePlateRunInstrumentData all
        /// call into it, so it has to be set before any run begins.
        /// </summary>
        private ThermalProfileControlViewModel m_thermalProfileControlViewModel;

        /// <summary>
        /// True after ReleaseMonitor, false again when RunExperiment or MonitorRun starts; while
        /// true the ElapsedTime display shows -1 instead of asking PlateRunDisplayInfo for the
        /// elapsed time.
        /// </summary>
        private bool m_isStopMonitor;
        private bool m_isRunStatusSelected;
        private bool m_isRawDataPlotsSelected;
        private bool m_isThermalProfileCreated;
        private bool m_isExperimentHolding;
        private bool m_isWarmingUp;
        /// <summary>
        /// Whether instrument data exists for this experiment: read from
        /// PlateRunInstrumentData.HaveData on model creation, updated by
        /// UpdateHasInstrumentDataEvent and cleared after a post-run save. It picks ElapsedTime
        /// over EstimatedRuntime when idle and feeds IsPostRunExperiment.
        /// </summary>
        private bool m_hasAnalysisResult;
        private double m_currentTemperature;
        private int m_remainingTime;
        /// <summary>
        /// Estimated total run time in whole seconds, truncated from
        /// PlateRunDisplayInfo.EstimatedRunTime.TotalSeconds; CalculateRunProgress divides by it.
        /// </summary>
        private int m_estimatedRunTime;
        private int m_displayTime;
        /// <summary>
        /// A fraction, not a percentage: CalculateRunProgress keeps it between 0.01 and 1.0
        /// whenever EstimatedRunTime is positive.
        /// </summary>
        private double m_percentageCompleted;
        /// <summary>
        /// Selects which value GetTimeDisplay and UpdateTimeDisplay copy into DisplayTime; change
        /// it through ChangeTimeDisplayMode so the title and the time are refreshed together.
        /// </summary>
        private TimeDisplayMode m_timeDisplayMode;
        private string m_timeDisplayTitle;
        private string m_startStopCommandName;
        private string m_pauseResumeCommandName;
        private string m_startStopToolTip;
        private string m_pauseResumeButtonToolTip;
        /// <summary>
        /// Backing field of CurrentPlateRunState; the setter mirrors it into the plate model and
        /// drives all caption and tooltip changes.
        /// </summary>
        private PlateRunState m_plateRunState;
        /// <summary>
        /// Per-experiment object through which the instrument calls go (start, abort, pause,
        /// resume, monitor release, file checks) and which reports run state and status events;
        /// replaced after CleanUp each time ExperimentModelCreated gets past its early returns.
        /// </summary>
        private PlateRunDisplayInfo m_plateRunDisplayInfo;
        /// <summary>
        /// Created on the first RunExperiment and reused for the retries offered by StartRun;
        /// UnsubscribeEvents detaches and drops it, so the next run builds a fresh one.
        /// </summary>
        private BackgroundWorker m_startRunWorker;
        /// <summary>
        /// Created on the first accepted transfer of a post-run pending file and reused while it
        /// exists; a request while it is busy is ignored.
        /// </summary>
        private BackgroundWorker m_transferPostRunFileWorker;

        /// <summary>
        /// Experiment key this view model serves; subscription filters compare against it and
        /// published events carry it.
        /// </summary>
        private string m_key;
        private bool m_isExperimentReadonly;

        /// <summary>
        /// Tokens returned by the subscriptions in InitializeAggregateEvents, kept so
        /// UnsubscribeEventAggregatorEvents can remove each one and null it; a null token means
        /// there is nothing to remove.
        /// </summary>
        private SubscriptionToken m_experimentModelCreatedToken;
        private SubscriptionToken m_plateRunModeChangedToken;
        private SubscriptionToken m_startRunExperimentToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_updateHasInstrumentDataToken;
        private SubscriptionToken m_releaseMonitoringToken;
        private SubscriptionToken m_updateRunStatusToken;
        private SubscriptionToken m_updateCurrentRunStateToken;
        private SubscriptionToken m_importInstrumentDataChangedEventToken;
        private SubscriptionToken m_performInstrumentOptionToken;
        private SubscriptionToken m_warmUpStatusToken;
        private SubscriptionToken m_savePostRunExperimentCompletedEventToken;
        private SubscriptionToken m_experimentReadOnlyStateChangedToken;
        private SubscriptionToken m_discardInstrumentDataToken;
        private SubscriptionToken m_rampModeSettingChangedToken;
        /// <summary>
        /// Result of the last start or monitor attempt, written by RunExperiment, the start worker
        /// or MonitorRun and read by UpdateRunStatus when it calls StartRun.
        /// </summary>
        private InstrumentState m_instrumentStartRunState;

        /// <summary>
        /// Stacking order of the thermal profile and raw data plot panels; UpdateZIndex gives 1 to
        /// the panel of the selected mode and 0 to the other.
        /// </summary>
        private int m_thermalProfileZIndex;
        private int m_rawDataPlotZIndex;

        /// <summary>
        /// Set while a pause or resume request is outstanding so CanExecutePauseResumeCommand
        /// disables the button; GetExperimentOperationName clears it on the next caption change,
        /// and a declined timeout retry clears it too.
        /// </summary>
        private bool m_pauseResumeButtonBusy;

        #endregion "Private Variables"

        #region "Constructor"

        /// <summary>
        /// MEF builds a new instance per import because of the NonShared policy. The order below
        /// matters: captions and time display first, then services and Key, then subscriptions and
        /// commands, and last ExperimentModelCreated, which uses the services and Key.
        /// </summary>
        [ImportingConstructor]
        public PlateRunViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerPointService, IStorage storageManager)
        {
            m_startStopCommandName = LocalizationManager.Run;
            m_pauseResumeCommandName = LocalizationManager.Pause;
            // EstimatedRuntime works as the starting mode because GetTimeDisplay reads
            // m_plateRunDisplayInfo only in ElapsedTime mode, and that field is still null here.
            this.ChangeTimeDisplayMode(TimeDisplayMode.EstimatedRuntime);

            m_eventAggregator = eventAggregator;
            // An as-cast: every later call on m_experimentService, starting with the Key
            // assignment below, relies on the service implementing IExtendedExperimentService.
            m_experimentService = service as IExtendedExperimentService;
            m_experimentContainer = container;
            m_powerPointService = powerPointService;
            m_storageManager = storageManager;

            // Key is fixed to whichever experiment is selected at construction; subscription
            // filters and published events use it from then on.
            Key = m_experimentService.SelectedExperimentKey;

            // The first plate is taken here so PlateRunScreenSetModel is available even when
            // ExperimentModelCreated returns before assigning it, as it does for an experiment
            // that supports MEA; a missing or plate-less experiment leaves it null.
            MultiPlateRunScreenSetModel experiment = m_experimentContainer.GetExperiment(this.Key) as MultiPlateRunScreenSetModel;
            if (experiment != null)
            {
                if (experiment.PlateCount > 0)
                {
                    m_plateRunScreenSetModel = experiment[0];
                }
            }

            // ExperimentModelCreated runs here once and again whenever ExperimentModelCreatedEvent
            // arrives for this Key; each call starts by undoing the hooks of the previous call.
            InitializeAggregateEvents();
            InitializeCommands();
            ExperimentModelCreated(this.Key);
        }

        #endregion "Constructor"

        #region "Command"

        /// <summary>
        /// Gets or sets the StartStopExperimentCommand
        /// </summary>
        public ICommand StartStopExperimentCommand { get; private set; }

        /// <summary>
        /// Gets or sets the PauseResumeCommand
        /// </summary>
        public ICommand PauseResumeCommand { get; private set; }

        /// <summary>
        /// Gets or sets the StopMonitorCommand
        /// </summary>
        public ICommand StopMonitorCommand { get; private set; }

        /// <summary>
        /// Gets or sets the ShowMessageBox
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBox { get; set; }

        /// <summary>
        /// Gets or sets the ShowMessageBoxFunc
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        /// <summary>
        /// Gets or sets the ShowAbortMessageBoxFunc
        /// </summary>
        public Func<Tuple<MessageBoxCustomResult, bool>> ShowAbortMessageBoxFunc { get; set; }

        /// <summary>
        /// Gets or sets the OpenUserLoginDialog
        /// </summary>
        public Func<string, string, LoginMode, bool, bool> OpenUserLoginDialog { get; set; }

        /// <summary>
        /// Gets or sets the SaveAsExperimentFunction
        /// </summary>
        public Func<string> SaveAsExperimentFunction { get; set; }

        /// <summary>
        /// Gets a value indicating log in mode
        /// </summary>
        public LoginMode UserLoginMode { get; private set; }

        #endregion "Command"

        #region Properties

        /// <summary>
        /// Gets or sets the Key
        /// </summary>
        public string Key
        {
            get
            {
                return m_key;
            }

            set
            {
                // No equality guard here: assigning the same key still raises PropertyChanged.
                m_key = value;
                this.RaisePropertyChanged("Key");
            }
        }

        /// <summary>
        /// Gets or sets Current Temperature Value.
        /// </summary>
        public double CurrentTemperature
        {
            get { return m_currentTemperature; }

            set
            {
                // Setters in this class return early on an unchanged value, so PropertyChanged and
                // any side effects in the setter fire only on a real change.
                if (value == m_currentTemperature)
                {
                    return;
                }

                m_currentTemperature = value;
                this.RaisePropertyChanged(() => this.CurrentTemperature);
            }
        }

        /// <summary>
        /// Gets or sets the time display title
        /// </summary>
        public string TimeDisplayTitle
        {
            get
            {
                return m_timeDisplayTitle;
            }

            set
            {
                if (m_timeDisplayTitle == value)
                {
                    return;
                }

                m_timeDisplayTitle = value;
                this.RaisePropertyChanged(() => this.TimeDisplayTitle);
            }
        }

        /// <summary>
        /// Gets or sets the remaining run time
        /// </summary>
        public int RemainingRunTime
        {
            get { return m_remainingTime; }
            set
            {
                if (value == m_remainingTime)
                {
                    return;
                }

                // Progress is recalculated before the display. Example: EstimatedRunTime 3600 and
                // a new RemainingRunTime of 900 give PercentageCompleted (3600 - 900) / 3600 =
                // 0.75 and, in TimeRemaining mode, DisplayTime 900.
                m_remainingTime = value;
                CalculateRunProgress();
                UpdateTimeDisplay();

                this.RaisePropertyChanged(() => this.RemainingRunTime);
            }
        }

        /// <summary>
        /// Gets or sets the estimated run time
        /// </summary>
        public int EstimatedRunTime
        {
            get { return m_estimatedRunTime; }

            set
            {
                if (m_estimatedRunTime == value)
                {
                    return;
                }

                // Only the displayed time is refreshed; PercentageCompleted is recalculated on the
                // next RemainingRunTime change, not here.
                m_estimatedRunTime = value;
                UpdateTimeDisplay();
                this.RaisePropertyChanged(() => this.EstimatedRunTime);
            }
        }

        /// <summary>
        /// Gets or sets DisplayTime.
        /// </summary>
        public int DisplayTime
        {
            get { return m_displayTime; }

            set
            {
                if (m_displayTime == value)
                {
                    return;
                }

                m_displayTime = value;
                this.RaisePropertyChanged(() => this.DisplayTime);
            }
        }

        /// <summary>
        /// Gets extent of progress of percentage.
        /// </summary>
        public double PercentageCompleted
        {
            get { return m_percentageCompleted; }

            set
            {
                if (m_percentageCompleted == value)
                {
                    return;
                }

                m_percentageCompleted = value;
                this.RaisePropertyChanged(() => this.PercentageCompleted);

                //Broadcast progress
                if (m_eventAggregator != null)
                {
                    // Progress is broadcast under RunningExperimentKey rather than Key, so
                    // listeners see it attached to whichever experiment the service marks as
                    // running.
                    m_eventAggregator.GetEvent<RunningProgressChangedEvent>().Publish(new KeyValuePair<string, double>(m_experimentService.RunningExperimentKey, this.PercentageCompleted));
                }
            }
        }

        /// <summary>
        /// Gets or sets the start stop toolbar command name
        /// </summary>
        public string StartStopCommandName
        {
            get
            {
                return m_startStopCommandName;
            }

            set
            {
                if (value == m_startStopCommandName)
                {
                    return;
                }

                m_startStopCommandName = value;
                this.RaisePropertyChanged(() => this.StartStopCommandName);
            }
        }

        /// <summary>
        /// Gets or sets the pause resume toolbar command name
        /// </summary>
        public string PauseResumeCommandName
        {
            get
            {
                return m_pauseResumeCommandName;
            }

            set
            {
                if (value == m_pauseResumeCommandName)
                {
                    return;
                }

                m_pauseResumeCommandName = value;
                this.RaisePropertyChanged(() => this.PauseResumeCommandName);
            }
        }

        /// <summary>
        /// Gets or sets the start stop toolbar command tooltip
        /// </summary>
        public string StartStopToolTip
        {
            get
            {
                return m_startStopToolTip;
            }

            set
            {
                if (value == m_startStopToolTip)
                {
                    return;
                }

                m_startStopToolTip = value;
                this.RaisePropertyChanged(() => this.StartStopToolTip);
            }
        }

        /// <summary>
        /// Gets or sets the pause resume toolbar title
        /// </summary>
        public string PauseResumeButtonToolTip
        {
            get
            {
                return m_pauseResumeButtonToolTip;
            }

            set
            {
                if (value == m_pauseResumeButtonToolTip)
                {
                    return;
                }

                m_pauseResumeButtonToolTip = value;
                this.RaisePropertyChanged(() => this.PauseResumeButtonToolTip);
            }
        }

        /// <summary>
        /// Gets or sets the thermal profile ViewModel
        /// </summary>
        public ThermalProfileControlViewModel ThermalProfileCtrlViewModel
        {
            get
            {
                return m_thermalProfileControlViewModel;
            }

            set
            {
                if (m_thermalProfileControlViewModel == value)
                {
                    return;
                }

                m_thermalProfileControlViewModel = value;

                if (value != null)
                {
                    // Any assigned control is switched out of mini mode; a null assignment is
                    // allowed and only raises PropertyChanged.
                    m_thermalProfileControlViewModel.IsMiniMode = false;
                }

                this.RaisePropertyChanged(() => this.ThermalProfileCtrlViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ThermalProfile Model Is Created for Experiment.
        /// </summary>
        public bool IsThermalProfileModelCreated
        {
            get
            {
                return m_isThermalProfileCreated;
            }

            set
            {
                if (m_isThermalProfileCreated == value)
                {
                    return;
                }

                m_isThermalProfileCreated = value;
                this.RaisePropertyChanged(() => this.IsThermalProfileModelCreated);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether run status is selected
        /// </summary>
        public bool IsRunStatusSelected
        {
            get
            {
                return m_isRunStatusSelected;
            }

            set
            {
                if (m_isRunStatusSelected == value)
                {
                    return;
                }

                m_isRunStatusSelected = value;
                this.RaisePropertyChanged(() => this.IsRunStatusSelected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether raw data plots is selected
        /// </summary>
        public bool IsRawDataPlotsSelected
        {
            get
            {
                return m_isRawDataPlotsSelected;
            }

            set
            {
                if (m_isRawDataPlotsSelected == value)
                {
                    return;
                }

                m_isRawDataPlotsSelected = value;
                this.RaisePropertyChanged(() => this.IsRawDataPlotsSelected);
            }
        }

        /// <summary>
        ///Gets or sets a value indicating whether Experiment Holding
        /// </summary>
        public bool IsExperimentHolding
        {
            get
            {
                return m_isExperimentHolding;
            }

            set
            {
                if (m_isExperimentHolding == value)
                {
                    return;
                }

                m_isExperimentHolding = value;
                this.RaisePropertyChanged(() => this.IsExperimentHolding);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the instrument is warming up
        /// </summary>
        public bool IsWarmingUp
        {
            get
            {
                return m_isWarmingUp;
            }

            set
            {
                if (m_isWarmingUp == value)
                {
                    return;
                }

                m_isWarmingUp = value;
                this.RaisePropertyChanged(() => this.IsWarmingUp);
            }
        }

        /// <summary>
        /// Gets or sets the CurrentPlateRunState
        /// </summary>
        public PlateRunState CurrentPlateRunState
        {
            get
            {
                return m_plateRunState;
            }

            set
            {
                if (m_plateRunState == value)
                {
                    return;
                }

                m_plateRunState = value;
                this.RaisePropertyChanged(() => this.CurrentPlateRunState);

                // The plate model receives the same state so code reading the model agrees with
                // this view model; the step is skipped while no plate exists.
                if (m_plateRunScreenSetModel != null)
                {
                    m_plateRunScreenSetModel.CurrentPlateRunState = m_plateRunState;
                }

                // Each state sets the button captions, the tooltips and whether the experiment
                // counts as connected. Idle also clears the temperature. It shows elapsed time
                // only when instrument data exists.
                if (CurrentPlateRunState == PlateRunState.Started)
                {
                    this.IsExperimentHolding = false; // no longer in holding state
                    // Started and Paused call into ThermalProfileCtrlViewModel, so the control has
                    // to be assigned before a run starts or is monitored.
                    ThermalProfileCtrlViewModel.ResumeRun();
                    this.ChangeTimeDisplayMode(TimeDisplayMode.TimeRemaining);
                    // GetExperimentOperationName also clears m_pauseResumeButtonBusy, so each
                    // state change re-enables the pause/resume button as far as CanExecute allows.
                    StartStopCommandName = GetExperimentOperationName(ExperimentOperation.Stop);
                    PauseResumeCommandName = GetExperimentOperationName(ExperimentOperation.Pause);
                    StartStopToolTip = LocalizationManager.GetLocalizedString("StopRunButtonTooltip");
                    PauseResumeButtonToolTip = LocalizationManager.GetLocalizedString("PauseButtonTooltip");
                    // Records the experiment as connected and sets its IsExperimentCanClose entry
                    // to true; Idle stores false in both dictionaries.
                    this.UpdateExperimentRunningStatus(true);
                }
                else if (CurrentPlateRunState == PlateRunState.Idle)
                {
                    this.CurrentTemperature = 0;

                    if (m_hasAnalysisResult)
                    {
                        this.ChangeTimeDisplayMode(TimeDisplayMode.ElapsedTime);
                    }
                    else
                    {
                        this.ChangeTimeDisplayMode(TimeDisplayMode.EstimatedRuntime);
                    }

                    this.IsExperimentHolding = false; // no longer in holding state
                    this.StartStopCommandName = GetExperimentOperationName(ExperimentOperation.Start);
                    this.PauseResumeCommandName = GetExperimentOperationName(ExperimentOperation.Pause);
                    this.StartStopToolTip = LocalizationManager.GetLocalizedString("RunButtonTooltip");
                    this.PauseResumeButtonToolTip = LocalizationManager.GetLocalizedString("PauseButtonTooltip");
                    this.UpdateExperimentRunningStatus(false);
                }
                else if (CurrentPlateRunState == PlateRunState.Paused)
                {
                    // Paused keeps the time display mode set on Started, so the remaining time
                    // stays visible; only the captions switch to Stop and Resume.
                    ThermalProfileCtrlViewModel.PauseRun();
                    StartStopCommandName = GetExperimentOperationName(ExperimentOperation.Stop);
                    PauseResumeCommandName = GetExperimentOperationName(ExperimentOperation.Resume);
                    StartStopToolTip = LocalizationManager.GetLocalizedString("StopRunButtonTooltip");
                    PauseResumeButtonToolTip = LocalizationManager.GetLocalizedString("ResumeRunButtonTooltip");
                    this.UpdateExperimentRunningStatus(true);
                }
                else if (CurrentPlateRunState == PlateRunState.Holding)
                {
                    // Holding shows the estimated run time instead of a countdown and still
                    // carries Stop and Pause captions, although CanExecutePauseResumeCommand is
                    // false in this state.
                    this.IsExperimentHolding = true; // show in holding state
                    this.ChangeTimeDisplayMode(TimeDisplayMode.EstimatedRuntime);
                    StartStopCommandName = GetExperimentOperationName(ExperimentOperation.Stop);
                    PauseResumeCommandName = GetExperimentOperationName(ExperimentOperation.Pause);
                    StartStopToolTip = LocalizationManager.GetLocalizedString("StopRunButtonTooltip");
                    PauseResumeButtonToolTip = LocalizationManager.GetLocalizedString("PauseButtonTooltip");
                    this.UpdateExperimentRunningStatus(true);
                }

                //Broadcast plate state
                if (m_eventAggregator != null)
                {
                    // The state is broadcast under this key. On Idle it is broadcast again
                    // under the running key so that the status bar for the running experiment
                    // clears.
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Publish(new KeyValuePair<string, PlateRunState>(this.Key, CurrentPlateRunState));
                    //published for running experiemnt state info in bottom right status bar
                    if (CurrentPlateRunState == PlateRunState.Idle)
                    {
                        m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Publish(new KeyValuePair<string, PlateRunState>(m_experimentService.RunningExperimentKey, CurrentPlateRunState));
                    }
                }

                // IsRunPaused and IsMonitorRun are computed from the state, so their notifications
                // are raised by hand. States with no branch above, such as Aborting, Completed or
                // QualificationTest, keep the previous captions but still reach this point and the
                // broadcast.
                this.RaisePropertyChanged(() => this.IsRunPaused);
                this.RaisePropertyChanged(() => this.IsMonitorRun);

                // The setter can be reached off the UI thread, for example from the
                // PublisherThread subscription that calls ExperimentModelCreated, so the
                // CanExecute requery is queued on the application dispatcher instead of being
                // called directly.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the run is paused
        /// </summary>
        public bool IsRunPaused
        {
            get
            {
                return CurrentPlateRunState == PlateRunState.Paused;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the experiment is monitored from an instrument
        /// </summary>
        public bool IsMonitorRun
        {
            get
            {
                // Holding, Started and Paused count as attached to an instrument run; any other
                // state does not.
                return CurrentPlateRunState == PlateRunState.Holding
                    || CurrentPlateRunState == PlateRunState.Started
                    || CurrentPlateRunState == PlateRunState.Paused;
            }
        }

        /// <summary>
        /// Exposes the first plate of the experiment; null while no experiment with plates has been
        /// found.
        /// </summary>
        public SinglePlateRunScreenSetModel PlateRunScreenSetModel
        {
            get
            {
                return m_plateRunScreenSetModel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the experiment is in read-only state
        /// </summary>
        public bool IsExperimentReadonly
        {
            get
            {
                return m_isExperimentReadonly;
            }

            set
            {
                if (m_isExperimentReadonly != value)
                {
                    m_isExperimentReadonly = value;
                    this.RaisePropertyChanged(() => this.IsExperimentReadonly);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is not Pure dye assigned to any well
        /// </summary>
        private bool IsPlateNoDye
        {
            get
            {
                // A well with a non-null WellName counts as dyed if any of its first six optical
                // paths has an AssignedDyeName; the property is true when at least one named well
                // has none. Unnamed wells are skipped, so a plate with no named wells gives false.
                var protocolWellCount = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount;
                List<Tuple<int, bool>> wellPlateStatus = new List<Tuple<int, bool>>();
                List<bool> wellPlateStatusisnodye = new List<bool>();
                IEnumerable<Tuple<int, bool>> wellPlateDye;

                for (int wellIndex = 0; wellIndex < protocolWellCount; ++wellIndex)
                {
                    if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellName != null)
                    {
                        // Exactly six optical paths per well are read, so OpticalPathList must
                        // hold at least six entries.
                        for (int opticalIndex = 0; opticalIndex < 6; opticalIndex++)
                        {
                            if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[opticalIndex].AssignedDyeName != null)
                            {
                                wellPlateStatus.Add(new Tuple<int, bool>(wellIndex, true));
                            }
                            else
                            {
                                wellPlateStatus.Add(new Tuple<int, bool>(wellIndex, false));
                            }
                        }

                        // wellPlateStatus keeps the entries of every well seen so far, so it is
                        // filtered back to the current well index; example: paths null, null, a
                        // dye name, null, null, null give one true entry and the well counts as
                        // dyed.
                        wellPlateDye = wellPlateStatus.Where(x => x.Item1.Equals(wellIndex));
                        if (wellPlateDye.Any(x => x.Item2))
                        {
                            wellPlateStatusisnodye.Add(true);
                        }
                        else
                        {
                            wellPlateStatusisnodye.Add(false);
                        }
                    }
                }

                // Example: well 0 has a dye on path 2 and well 1 has none, so the list is [true,
                // false] and the property returns true.
                if (wellPlateStatusisnodye.Contains(false))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #region XAML Zindex

        public int ThermalProfileZIndex
        {
            get
            {
                return m_thermalProfileZIndex;
            }

            set
            {
                if (value == m_thermalProfileZIndex)
                {
                    return;
                }

                m_thermalProfileZIndex = value;
                this.RaisePropertyChanged(() => this.ThermalProfileZIndex);
            }
        }

        public int RawDataPlotZIndex
        {
            get
            {
                return m_rawDataPlotZIndex;
            }

            set
            {
                if (value == m_rawDataPlotZIndex)
                {
                    return;
                }

                m_rawDataPlotZIndex = value;
                this.RaisePropertyChanged(() => this.RawDataPlotZIndex);
            }
        }

        #endregion XAML Zindex

        #endregion Properties

        #region "Methods"

        /// <summary>
        /// To handle model created event
        /// </summary>
        /// <param name="key">Indicates model key</param>
        private void ExperimentModelCreated(string key)
        {
            //Unsubscribe UI thread event to avoid duplicate event handling
            UnsubscribeEvents();

            // An experiment that supports MEA leaves here with the old PlateRunDisplayInfo hooks
            // removed by the call above and no new display info built.
            if (m_experimentService.IsSelectedExperimentSupportMEA)
            {
                return;
            }

            // The experiment is looked up again by the key carried in the event; a missing
            // experiment or one without plates leaves the previous plate model and display info in
            // place, already unhooked.
            MultiPlateRunScreenSetModel experiment = m_experimentContainer.GetExperiment(key) as MultiPlateRunScreenSetModel;

            if (experiment == null)
            {
                return;
            }

            if (experiment.PlateCount == 0)
            {
                return;
            }

            m_plateRunScreenSetModel = experiment[0];

            // Without an instrument data object the previous value of m_hasAnalysisResult is kept.
            if (m_plateRunScreenSetModel.PlateRunInstrumentData != null)
            {
                m_hasAnalysisResult = m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData;
            }

            // This method can run on the publisher's thread, so handing the thermal profile model
            // to the control is queued on the UI dispatcher and happens after this method returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (ThermalProfileCtrlViewModel != null)
                            {
                                ThermalProfileCtrlViewModel.ThermalProfileSetupScreenModel = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel;
                            }
                        }));

            // The previous display info is cleaned up before it is replaced, so only one instance
            // per view model stays in use.
            if (m_plateRunDisplayInfo != null)
            {
                m_plateRunDisplayInfo.CleanUp();
                m_plateRunDisplayInfo = null;
            }

            m_plateRunDisplayInfo = new PlateRunDisplayInfo(m_plateRunScreenSetModel, key, m_experimentContainer, m_eventAggregator, m_experimentService);
            // The initial state is copied before PropertyChanged is hooked; the explicit write to
            // the plate model that follows covers the case where the state is unchanged and the
            // setter returned without touching the model.
            CurrentPlateRunState = m_plateRunDisplayInfo.CurrentPlateRunState;
            m_plateRunScreenSetModel.CurrentPlateRunState = CurrentPlateRunState;
            m_plateRunDisplayInfo.PropertyChanged += PlateRunDisplayInfo_PropertyChanged;

            if (m_plateRunScreenSetModel == null || m_plateRunScreenSetModel.ThermalProfileSetupScreenModel == null)
            {
                IsThermalProfileModelCreated = false;
            }
            else
            {
                IsThermalProfileModelCreated = true;
            }

            // Without an instrument connector no run status events are wired and EstimatedRunTime
            // keeps its previous value; CanExecuteStartStopCommand also stays false in that case.
            if (m_plateRunScreenSetModel.InstrumentConnector != null)
            {
                this.EstimatedRunTime = (int)m_plateRunDisplayInfo.EstimatedRunTime.TotalSeconds;
                m_plateRunDisplayInfo.CurrentRunStatusChanged += PlateRunDisplayInfo_CurrentRunStatusChanged;
                m_plateRunDisplayInfo.RunStatusChanged += PlateRunDisplayInfo_RunStatusChanged;
            }
            // Each model creation returns the screen to the run status view with the thermal
            // profile panel in front.
            UpdateView(PlateRunMode.RunStatus);
            if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
            {
                // Any edit of the thermal profile recalculates EstimatedRunTime; UnsubscribeEvents
                // removes this handler before the next call adds it, so the same protocol does not
                // receive it twice.
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.CollectionChanged += this.ThermalProfileProtocol_CollectionChanged;
            }

            if (ApplicationConfigurations.InComplianceMode)
            {
                // In compliance mode the read-only flag is taken from the compliance record now
                // and again on each ExperimentReadOnlyStateChangedEvent.
                UpdateExperimentReadonlyState();
            }
        }

        private void UpdateView(PlateRunMode runMode)
        {
            switch (runMode)
            {
                case PlateRunMode.RunStatus:
                    IsRunStatusSelected = true;
                    IsRawDataPlotsSelected = false;
                    break;
                case PlateRunMode.RawDataPlots:
                    IsRunStatusSelected = false;
                    IsRawDataPlotsSelected = true;
                    break;
                // Any other mode behaves like RunStatus for the selection flags, but UpdateZIndex
                // then leaves the stacking order unchanged.
                default:
                    IsRunStatusSelected = true;
                    IsRawDataPlotsSelected = false;
                    break;
            }

            UpdateZIndex(runMode);
        }

        private void UpdateZIndex(PlateRunMode analysisMode)
        {
            switch (analysisMode)
            {
                case PlateRunMode.RunStatus:
                    RawDataPlotZIndex = 0;
                    ThermalProfileZIndex = 1;
                    break;
                case PlateRunMode.RawDataPlots:
                    RawDataPlotZIndex = 1;
                    ThermalProfileZIndex = 0;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// To handle run aborted externally from instrument or from another instance of the application
        /// </summary>
        private void HandleRunAbortedFromInstrument()
        {
            // With instrument data present the user may discard it: Yes starts a one-shot
            // background worker that discards the data and publishes that none remains, No keeps
            // it. Without data only an OK notice is shown. ShowMessageBox must be set.
            if (m_hasAnalysisResult)
            {
                MessageBoxCustomResult result = ShowMessageBox(string.Format("{0} {1}",
                    LocalizationManager.GetLocalizedString("ExperimentAbortedAtInstrument"),
                    LocalizationManager.GetLocalizedString("ExperimentAborted_DiscardData")),
                    LocalizationManager.GetLocalizedString("RunStatus"),
                    MessageBoxCustomButton.YesNo,
                    MessageBoxCustomIcon.Warning);

                if (result == MessageBoxCustomResult.Yes)
                {
                    var discardInstrumentDataWorker = new BackgroundWorker();
                    discardInstrumentDataWorker.DoWork += discardInstrumentDataWorker_DoWork;
                    discardInstrumentDataWorker.RunWorkerAsync();
                }
            }
            else
            {
                ShowMessageBox(LocalizationManager.GetLocalizedString("ExperimentAbortedAtInstrument"),
                    LocalizationManager.GetLocalizedString("RunStatus"),
                    MessageBoxCustomButton.OK,
                    MessageBoxCustomIcon.Warning);
            }
        }

        private void discardInstrumentDataWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker detaches its own handler so the one-shot worker keeps no reference back
            // to this view model; when ReleaseMonitor calls this method directly with this as
            // sender, the cast fails and that step is skipped.
            var worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.DoWork -= discardInstrumentDataWorker_DoWork;
            }

            // Runs on the worker's thread, except when ReleaseMonitor calls this method directly
            // on its own thread.
            m_plateRunDisplayInfo.DiscardInstrumentData();

            // Publishing false for Key lets this view model's own UpdateHasInstrumentDataEvent
            // subscription refresh m_hasAnalysisResult and the time display title on the UI
            // thread.
            m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Publish(new KeyValuePair<string, bool>(this.Key, false));
        }

        private void PlateRunDisplayInfo_RunStatusChanged(object sender, RunStatusChangedEventArgs e)
        {
            // Every status first clears the saving indicator that AbortRun sets to WaitProcessing;
            // a status with no case below does nothing more.
            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(this.Key, WaitingMode.NotWaiting));
            switch (e.ChangedRunStatus)
            {
                case RunStatus.RunStart:
                    // RunStart only records Started in the service's ExperimentPlateRunState; the
                    // on-screen state follows PlateRunDisplayInfo's own state notifications.
                    UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Started);
                    break;
                case RunStatus.RunComplete:
                    {
                        // Data is kept unless a guest primed the run; IsPrimeUserIsGuest is false
                        // when the service has no entry for Key.
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = !IsPrimeUserIsGuest();
                        // The order matters: Completed is written to the plate model after
                        // ResetPlateRun, which would otherwise overwrite the model with
                        // PlateRunDisplayInfo's state. The view model itself keeps that reloaded
                        // state.
                        ResetPlateRun();
                        m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Publish(new KeyValuePair<string, PlateRunState>(this.Key, PlateRunState.Completed));
                        m_plateRunScreenSetModel.CurrentPlateRunState = PlateRunState.Completed;

                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Completed);

                        // The analysis screen opens only for a run that was not aborted, produced
                        // data and is not flagged as missing data; otherwise the user stays on the
                        // run screen.
                        if (!m_plateRunDisplayInfo.IsRunAborted
                            && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData
                            && !m_plateRunScreenSetModel.ExperimentInfo.Experiment.IsMissingData)
                        {
                            m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().
                                                          Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(this.Key, Tuple.Create(MajorScreen.Analysis_AnalysisCriteria, true)));
                        }

                        break;
                    }

                case RunStatus.RunAbortedFromPC:
                    {
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = !IsPrimeUserIsGuest();
                        // The service state is recorded before the reset, and listeners receive
                        // ExperimentRunStopEvent with Aborted after it.
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);
                        ResetPlateRun();
                        PublishRunAborted();
                        break;
                    }

                case RunStatus.RunAbortedFromInstrument:
                    {
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = !IsPrimeUserIsGuest();
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);

                        // Message boxes in this handler are queued on the UI dispatcher rather
                        // than shown inline; when the instrument reports discarded data, the local
                        // data is also discarded on a background worker.
                        if (e.DiscardData)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ShowMessageBox(string.Format("{0} {1}",
                                        LocalizationManager.GetLocalizedString("ExperimentAbortedAtInstrument"),
                                        LocalizationManager.GetLocalizedString("ExperimentHadDiscardData")),
                                        LocalizationManager.GetLocalizedString("RunStatus"),
                                        MessageBoxCustomButton.OK,
                                        MessageBoxCustomIcon.Information);
                            }));
                            var discardInstrumentDataWorker = new BackgroundWorker();
                            discardInstrumentDataWorker.DoWork += discardInstrumentDataWorker_DoWork;
                            discardInstrumentDataWorker.RunWorkerAsync();
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ShowMessageBox(LocalizationManager.GetLocalizedString("ExperimentAbortedAtInstrument"),
                                        LocalizationManager.GetLocalizedString("RunStatus"),
                                        MessageBoxCustomButton.OK,
                                        MessageBoxCustomIcon.Information);
                            }));
                        }

                        ResetPlateRun();
                        PublishRunAborted();
                        break;
                    }

                case RunStatus.RunError:
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("ExperimentRunErrorAtInstrument"),
                                                     LocalizationManager.GetLocalizedString("RunStatus"),
                                                     MessageBoxCustomButton.OK,
                                                     MessageBoxCustomIcon.Warning);
                        }));
                        // A run error keeps the collected data whoever primed the run, unlike the
                        // abort cases above.
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = true;
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);
                        ResetPlateRun();
                        break;
                    }

                case RunStatus.CancelPrimeAtInstrument:
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("ExperimentCancelPrimeAtInstrument"),
                                                     LocalizationManager.GetLocalizedString("RunStatus"),
                                                     MessageBoxCustomButton.OK,
                                                     MessageBoxCustomIcon.Information);
                        }));
                        // All three cancelled-prime statuses set SaveData to false, so no data
                        // from them is kept.
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);
                        ResetPlateRun();
                        break;
                    }

                case RunStatus.CancelPrimeAtPC:
                    {
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);
                        ResetPlateRun();
                        break;
                    }

                case RunStatus.CancelPrimeByError:
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("ExperimentCancelPrimeByError"),
                                                     LocalizationManager.GetLocalizedString("RunStatus"),
                                                     MessageBoxCustomButton.OK,
                                                     MessageBoxCustomIcon.Information);
                        }));
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
                        // Unlike the other two cancel cases, this one leaves the service's
                        // ExperimentPlateRunState entry as it was.
                        ResetPlateRun();
                        break;
                    }

                case RunStatus.FailToDownload:
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("FailToDownloadExperimentInfo"),
                                                     LocalizationManager.GetLocalizedString("RunStatus"),
                                                     MessageBoxCustomButton.OK,
                                                     MessageBoxCustomIcon.Warning);
                        }));
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);
                        ResetPlateRun();

                        // In compliance mode a failed download, like a lost connection below, also
                        // discards the instrument data on a background worker after the reset.
                        if (ApplicationConfigurations.InComplianceMode)
                        {
                            var discardInstrumentDataWorker = new BackgroundWorker();
                            discardInstrumentDataWorker.DoWork += discardInstrumentDataWorker_DoWork;
                            discardInstrumentDataWorker.RunWorkerAsync();
                        }

                        break;
                    }

                case RunStatus.ConnectionLost:
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("ExperimentRunConnectionLost"),
                                                     LocalizationManager.GetLocalizedString("RunStatus"),
                                                     MessageBoxCustomButton.OK,
                                                     MessageBoxCustomIcon.Warning);
                        }));
                        m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
                        UpdateExperimentPlateRunStateInExperimentService(PlateRunState.Aborted);
                        ResetPlateRun();

                        if (ApplicationConfigurations.InComplianceMode)
                        {
                            var discardInstrumentDataWorker = new BackgroundWorker();
                            discardInstrumentDataWorker.DoWork += discardInstrumentDataWorker_DoWork;
                            discardInstrumentDataWorker.RunWorkerAsync();
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Handle current run status changed
        /// </summary>
        /// <param name="sender">Indicates the sender</param>
        /// <param name="e">Indicates the args</param>
        private void PlateRunDisplayInfo_CurrentRunStatusChanged(object sender, RuntimeStatusEventArgs e)
        {
            OnRuntimeStatusChanged(e);
        }

        private void OnRuntimeStatusChanged(object arg)
        {
            // Only RuntimeStatusEventArgs are processed; anything else, null included, is ignored.
            RuntimeStatusEventArgs args = arg as RuntimeStatusEventArgs;
            if (args == null)
            {
                return;
            }

            // Remaining time is set first, which recalculates progress and the displayed time; the
            // state is then pulled from PlateRunDisplayInfo, which may run the caption changes in
            // the CurrentPlateRunState setter.
            this.RemainingRunTime = args.RuntimeStatus.RemainingRunTime;
            this.CurrentTemperature = args.ThermalProfileStatus.AverageTemperature;
            this.CurrentPlateRunState = m_plateRunDisplayInfo.CurrentPlateRunState;

            // Thermal profile progress is drawn only once PlateRunDisplayInfo reports warm-up
            // over; the warm-up flag is copied afterwards in either case.
            if (!m_plateRunDisplayInfo.IsWarmUp)
            {
                m_thermalProfileControlViewModel.UpdateThermalProfileRunProgress(args.ThermalProfileStatus);
            }

            this.IsWarmingUp = m_plateRunDisplayInfo.IsWarmUp;
        }

        /// <summary>
        /// Determines if this experiment is post-run experiment
        /// </summary>
        /// <returns></returns>
        private bool IsPostRunExperiment()
        {
            bool isPostRunExperiment = false;

            // A post-run experiment is one that was stopped without any data. Every earlier branch
            // returns false, so only an idle experiment with a usable profile and no data
            // returns true.
            if (this.m_plateRunScreenSetModel == null || this.m_plateRunScreenSetModel.InstrumentConnector == null)
            {
                isPostRunExperiment = false;
            }
            else if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel == null ||
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol == null ||
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.TotalIntervalCount == 0)
            {
                isPostRunExperiment = false;
            }
            else if (CurrentPlateRunState != PlateRunState.Started
                && CurrentPlateRunState != PlateRunState.Holding
                && CurrentPlateRunState != PlateRunState.Paused
                && m_hasAnalysisResult
               || (CurrentPlateRunState == PlateRunState.Completed))
            {
                // run completed, has data, is post-run experiment until user saves data with analysis marker / set, then it may not be post run experiment
                isPostRunExperiment = false;
            }
            else if (CurrentPlateRunState == PlateRunState.Idle && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                // run stopped, has data, is post-run experiment until user clicks run button, then the experiment is treated as normal experiment
                isPostRunExperiment = false;
            }
            else if (CurrentPlateRunState == PlateRunState.Idle)
            {
                // Because && binds tighter than ||, the test above is true for (not Started,
                // Holding or Paused and m_hasAnalysisResult) or Completed. Example: Idle with
                // m_hasAnalysisResult false and HaveData false reaches this line and returns true;
                // Idle with HaveData true returns false.
                isPostRunExperiment = true;
            }
            else
            {
                isPostRunExperiment = false;
            }

            return isPostRunExperiment;
        }

        private bool CanExecuteStartStopCommand()
        {
            // Starting needs a plate, an instrument connector and a profile with at least one
            // interval.
            if (this.m_plateRunScreenSetModel == null || this.m_plateRunScreenSetModel.InstrumentConnector == null)
            {
                return false;
            }

            if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel == null ||
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol == null ||
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.TotalIntervalCount == 0)
            {
                return false;
            }

            // A QBTest protocol cannot be started or stopped from this screen.
            if (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.QBTest)
            {
                return false;
            }

            // While Aborting the button is disabled; any other state passing the checks above
            // keeps it enabled, acting as Stop during a run.
            if (CurrentPlateRunState == PlateRunState.Aborting)
            {
                return false;
            }

            return true;
        }

        private bool CanExecutePauseResumeCommand()
        {
            // Enabled only in Started or Paused, after warm-up and with no pause or resume request
            // outstanding; Holding, Aborting and Idle disable it.
            if (CurrentPlateRunState == PlateRunState.Aborting)
            {
                return false;
            }

            bool result = false;
            bool isRunning = CurrentPlateRunState == PlateRunState.Started || CurrentPlateRunState == PlateRunState.Paused;
            bool isWarmUp = false;
            if (m_plateRunDisplayInfo != null)
            {
                isWarmUp = m_plateRunDisplayInfo.IsWarmUp;
            }

            result = isRunning && !isWarmUp && !m_pauseResumeButtonBusy;

            return result;
        }

        private bool IsPlateEmpty()
        {
            // Returns false at the first well with a WellName or with a dye on any of its first
            // six optical paths; a plate with no elements counts as empty.
            var protocolWellCount = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount;

            for (int wellIndex = 0; wellIndex < protocolWellCount; ++wellIndex)
            {
                if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellName != null)
                {
                    return false;
                }

                for (int opticalIndex = 0; opticalIndex < 6; opticalIndex++)
                {
                    if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[opticalIndex].AssignedDyeName != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void PromptRunWithEmptyPlate()
        {
            // Without a ShowMessageBox delegate nothing happens and the run is not started.
            if (ShowMessageBox != null)
            {
                var result = ShowMessageBox(LocalizationManager.PlateRunEmptyPlateSetupErrorMessage,
                                            LocalizationManager.PlateRun,
                                            MessageBoxCustomButton.YesNo,
                                            MessageBoxCustomIcon.Question);

                if (result == MessageBoxCustomResult.Yes)
                {
                    // Set unknwon type and Pure dye only to all wells before running.
                    var optList = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
                    //Search Duplicates filter set
                    List<int> OpticalPathIncrement = new List<int>();
                    // Marks each default optical path whose FilterSet equals that of an earlier
                    // path, so only the first path per filter set gets a dye; example: filter sets
                    // A, B, A mark index 2. An index may be added more than once, which the
                    // Contains test below tolerates.
                    for (int dyecount = 0; dyecount < optList.Count(); dyecount++)
                    {
                        for (int i = 0; i < dyecount; i++)
                        {
                            if (optList[i] != null && optList[dyecount] != null && optList[i].FilterSet == optList[dyecount].FilterSet)
                            {
                                OpticalPathIncrement.Add(dyecount);
                            }
                        }
                    }

                    // Iterates WellCount, not the ElementCount used by IsPlateEmpty;
                    // ValueIsAdjusting is raised around each well's edits and lowered after them.
                    for (int wellIndex = 0; wellIndex < m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.WellCount; wellIndex++)
                    {
                        m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                        //For loop for every well, set the assigned dye name to the the dye name of Optical List list.
                        m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType = QpcrWellType.UNKNOWN;
                        for (int i = 0; i < m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count(); i++)
                        {
                            // Null default paths and duplicate filter sets are skipped; each
                            // remaining path gets the dye name of the default path at the same
                            // index.
                            if (!OpticalPathIncrement.Contains(i) && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i] != null)
                            {
                                m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[i].AssignedDyeName = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeName;
                            }
                        }

                        m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
                    }

                    // Other listeners learn that the empty plate was filled in before the
                    // connection request goes out.
                    m_eventAggregator.GetEvent<AssignEmptyPlateSetupEvent>().Publish(this.Key);

                    // When yes clicked.
                    DoStartExperiment(false);
                }
            }
        }

        private void PublishRunAborted()
        {
            if (m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Publish(new KeyValuePair<string, PlateRunState>(this.Key, PlateRunState.Aborted));
            }
        }

        private void DisplayStartRunError()
        {
            if (ShowMessageBoxFunc != null)
            {
                // Shows PlateRunDisplayInfo's state message, reached while another experiment's
                // run holds the instrument; nothing is shown if ShowMessageBoxFunc is unset.
                ShowMessageBoxFunc(m_plateRunDisplayInfo.PlateRunStateMessage, "Plate Run", MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            }
        }

        private void DoStartExperiment(bool isEmptyPlate)
        {
            // Only asks for an instrument connection in SendConfiguration mode; the run itself
            // starts in RunExperiment, which the PerformInstrumentOptionEvent subscription calls
            // for SendConfiguation.
            m_eventAggregator.GetEvent<OpenInstrumentConnectionEvent>().Publish(InstrumentExplorerMode.SendConfiguration);
        }

        /// <summary>
        /// To start or stop the experiment
        /// </summary>
        private void StartStopExperiment()
        {
            // When IsPostRunExperiment is false, Idle and Completed hand off through
            // RunPostRunExperimentEvent and stop here. So the Idle branch below runs only for an
            // idle experiment with a connector, a non-empty profile and no data; running states
            // fall through to the stop branches.
            if (!IsPostRunExperiment()) // run a normal experiment
            {
                if (CurrentPlateRunState == PlateRunState.Idle
                || CurrentPlateRunState == PlateRunState.Completed)
                {
                    m_eventAggregator.GetEvent<RunPostRunExperimentEvent>().Publish(this.Key);
                    return;
                }
            }

            // Idle is the state from which a new run can be started. The checks below run in
            // order, and the first failure ends the attempt.
            if (CurrentPlateRunState == PlateRunState.Idle)// run a normal experiment
            {
                // When a preview segment is shown, OK removes it through an event and the start
                // continues, while Cancel ends the attempt; with no ShowMessageBox delegate the
                // prompt is passed over and the segment stays.
                if (m_experimentService.IsExperimentShowPreviewSegment.ContainsKey(Key) && m_experimentService.IsExperimentShowPreviewSegment[Key])
                {
                    if (ShowMessageBox != null)
                    {
                        var messageResult = ShowMessageBox(LocalizationManager.GetLocalizedString("RemoveSegmentWarningMessage"), LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question);
                        if (messageResult == MessageBoxCustomResult.Cancel)
                        {
                            return;
                        }
                        else
                        {
                            m_eventAggregator.GetEvent<RemoveThermalProfileRemovePreviewSegmentEvent>().Publish(Key);
                        }
                    }
                }

                // Every touchdown plateau must lie inside the range that CalculateMinMaxValues
                // allows.
                if (!IsValidTouchdownSettings())
                {
                    ShowMessageBox(LocalizationManager.TouchdownSettingsNotInTheValidRange, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    return;
                }

                // A profile without data collection may still run: Yes sends the user to the
                // thermal profile setup and stops, No continues.
                if (!HasDataCollectionMarker())
                {
                    var result = ShowMessageBox(LocalizationManager.GetLocalizedString("NoDataCollectionMarker"),
                                                LocalizationManager.Title,
                                                MessageBoxCustomButton.YesNo,
                                                MessageBoxCustomIcon.Information);

                    if (result == MessageBoxCustomResult.Yes)
                    {
                        m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(this.Key, Tuple.Create(MajorScreen.ThermalProfileSetup, false)));
                        return;
                    }
                }

                // The limit comes from the DataCollectionPointLimit setting and is also shown in
                // the message.
                if (IsMaxLimitOfDataCollectionPointExceeded())
                {
                    ShowMessageBox(string.Format(LocalizationManager.ExceededMaxLimitOfDataCollectionPoint, AriaMxConfigurationManager.Current.GetAppSetting("DataCollectionPointLimit")),
                                                LocalizationManager.Title,
                                                MessageBoxCustomButton.OK,
                                                MessageBoxCustomIcon.Question);
                    return;
                }

                // An empty plate is offered a default fill-in; a non-empty plate with a named but
                // undyed well stops with an error.
                if (IsPlateEmpty())
                {
                    PromptRunWithEmptyPlate();
                }
                else
                {
                    if (this.IsPlateNoDye)
                    {
                        // send out information and abort
                        ShowMessageBox(LocalizationManager.PlateRunNoDyeErrorMessage,
                                      LocalizationManager.PlateRun,
                                      MessageBoxCustomButton.OK,
                                      MessageBoxCustomIcon.Question);
                        return;
                    }

                    DoStartExperiment(false);
                }
            }
            else if ((CurrentPlateRunState == PlateRunState.Started || CurrentPlateRunState == PlateRunState.Paused) && IsUserAllowToPauseStopRun(LocalizationManager.GetLocalizedString("StopTheRun")))
            {
                // The permission check above runs only when the state matches, because && stops at
                // a false left side; it can show its own messages or a login dialog.
                bool discardData;
                // IsAborted asks the user and, depending on the discard choice, either starts
                // discarding data or marks data as present; only a Yes leads to AbortRun.
                bool result = IsAborted(out discardData);
                if (result)
                {
                    AbortRun(discardData);
                }
            }
            else if (CurrentPlateRunState == PlateRunState.Holding && IsUserAllowToPauseStopRun(LocalizationManager.GetLocalizedString("CancelTheRun")))
            {
                // Holding asks a plain Yes/No and, on Yes, aborts with isDiscardData false.
                MessageBoxCustomResult result = ShowMessageBox(LocalizationManager.GetLocalizedString("CancelThisExperiment"),
                                                               LocalizationManager.GetLocalizedString("PlateRun"),
                                                               MessageBoxCustomButton.YesNo,
                                                               MessageBoxCustomIcon.Question);
                if (result == MessageBoxCustomResult.Yes)
                {
                    AbortRun(false);
                }
            }
            else if (CurrentPlateRunState == PlateRunState.QualificationTest) //QBTEST was running, show QBTEST in use
            {
                // QualificationTest is the state set while another experiment's run is active, so
                // a message explains why nothing starts.
                DisplayStartRunError();
            }
        }

        /// <summary>
        /// To handle if the Run is Abrted or Not
        /// </summary>
        /// <param name="isDiscardData">Discard data</param>
        /// <returns>Result</returns>
        public bool IsAborted(out bool isDiscardData)
        {
            bool isAborted = false;
            isDiscardData = false;
            // ShowAbortMessageBoxFunc has to be set; Item1 is the button pressed and Item2 the
            // user's discard choice.
            var result = ShowAbortMessageBoxFunc();

            if (result.Item1 == MessageBoxCustomResult.Yes)
            {
                isAborted = true;
                isDiscardData = result.Item2;

                // Discarding runs on a one-shot background worker and publishes that no data
                // remains; keeping publishes true for Key so the data counts as present.
                if (isDiscardData)
                {
                    var discardInstrumentDataWorker = new BackgroundWorker();
                    discardInstrumentDataWorker.DoWork += discardInstrumentDataWorker_DoWork;
                    discardInstrumentDataWorker.RunWorkerAsync();
                }
                else
                {
                    m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Publish(new KeyValuePair<string, bool>(this.Key, !isDiscardData));
                }
            }

            return isAborted;
        }

        /// <summary>
        /// To handle the run experiment.
        /// </summary>
        /// <param name="instrumentIPAddress">Indicates the instrument ip address.</param>
        /// <param name="isEmptyPlate"> Indicates is Empty Plate.</param>
        public void RunExperiment(string instrumentIPAddress, bool isEmptyPlate)
        {
            // In simulation the display info captures the instrument for monitoring and the
            // instrument is named Simulator; the dye sync and the pre-run save below are skipped.
            bool isSimulatorMode = m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(instrumentIPAddress);

            if (isSimulatorMode)
            {
                m_plateRunDisplayInfo.CaptureMonitorInstrument(true, true, instrumentIPAddress);
                m_plateRunScreenSetModel.ExperimentInfo.Instrument.Name = "Simulator";
            }

            // Times are reset before starting: RemainingRunTime equal to EstimatedRunTime gives
            // progress (E - E) / E = 0, which CalculateRunProgress raises to 0.01. This experiment
            // then becomes the service's running experiment, and its data is set to be saved.
            this.EstimatedRunTime = (int)m_plateRunDisplayInfo.EstimatedRunTime.TotalSeconds;
            this.RemainingRunTime = this.EstimatedRunTime;
            m_thermalProfileControlViewModel.ResetRunInfo();
            m_experimentService.RunningExperimentKey = Key;
            m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = true;

            InstrumentState result;

            if (!isSimulatorMode)
            {
                // The dye configuration is synced only for a real instrument; a send error or
                // optic mismatch stores the state and shows its message through UpdateRunStatus
                // and StartRun without starting the worker.
                result = m_plateRunDisplayInfo.SyncDyeConfiguration(instrumentIPAddress);
                if (result == InstrumentState.SendConfigurationError)
                {
                    m_instrumentStartRunState = result;
                    this.UpdateRunStatus(false);
                    return;
                }

                if (result == InstrumentState.OpticConfigurationMismatch)
                {
                    if (m_eventAggregator != null)
                    {
                        // The mismatch publishes the instrument's dye list with false, while
                        // CheckExperimentFileExistanceAtInstrument publishes the same event with
                        // true.
                        m_eventAggregator.GetEvent<SyncInstrumentFilterSetsEvent>().Publish(new KeyValuePair<string, Tuple<List<int>, bool>>(Key, Tuple.Create(m_plateRunDisplayInfo.InstrumentDyeConfigurationStatus.Dyes, false)));
                    }

                    m_instrumentStartRunState = result;
                    this.UpdateRunStatus(false);
                    return;
                }
            }

            m_isStopMonitor = false;

            // Save the experiment before the run to ensure the file is uploaded correctly
            if (!isSimulatorMode)
            {
                // A declined or failed save ends the start quietly; SaveExperimentBeforeRun has
                // already shown any message.
                if (!SaveExperimentBeforeRun())
                {
                    return;
                }
            }

            if (m_startRunWorker == null)
            {
                m_startRunWorker = new BackgroundWorker();
                m_startRunWorker.DoWork += new DoWorkEventHandler(StartRunWorker_DoWork);
                m_startRunWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartRunWorker_RunWorkerCompleted);
            }

            // A second request while the worker is still busy is dropped.
            if (!m_startRunWorker.IsBusy)
            {
                m_startRunWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// To handle the start of run.
        /// </summary>
        /// <param name="result">Run state</param>
        /// <param name="isEmptyPlate">indicates whether it is empty plate or not</param>
        /// <param name="isMonitorRun">Indicates whether it is in monitor run</param>
        public void StartRun(InstrumentState result, bool isEmptyPlate, bool isMonitorRun)
        {
            // Maps the instrument's answer to a message and a run state. Most failures only show a
            // message and leave CurrentPlateRunState unchanged; Pending means Holding, and any
            // value without a case means Started. No message appears when ShowMessageBox is unset.
            switch (result)
            {
                case InstrumentState.TimedOut:
                    {
                        if (ShowMessageBox != null)
                        {
                            var messageResult = ShowMessageBox(LocalizationManager.GetLocalizedString("InstrumentNotResponding"),
                                                                LocalizationManager.GetLocalizedString("RunStatus"),
                                                                   MessageBoxCustomButton.YesNo,
                                                                   MessageBoxCustomIcon.Warning);

                            // Yes retries by restarting the start worker, whose completion calls
                            // StartRun again with the new result; if the worker is busy the retry
                            // is dropped.
                            if (messageResult == MessageBoxCustomResult.Yes)
                            {
                                if (!m_startRunWorker.IsBusy)
                                {
                                    m_startRunWorker.RunWorkerAsync();
                                }
                            }
                        }

                        break;
                    }

                case InstrumentState.Unavailable:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("InstrumentIsUnavailable"),
                                           LocalizationManager.GetLocalizedString("RunStatus"),
                                           MessageBoxCustomButton.OK,
                                           MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.UnableRunExperiment:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("UnableRunExperiment"),
                                          LocalizationManager.GetLocalizedString("RunStatus"),
                                          MessageBoxCustomButton.OK,
                                          MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.DoorOpened:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("DoorOnInstrumentOpened"),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.HomePositionFailed:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("OpticsModulesNotInHomePosition"),
                                           LocalizationManager.GetLocalizedString("RunStatus"),
                                           MessageBoxCustomButton.OK,
                                           MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.DetectorAccessFailed:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("OpticsModulesNotLoaded"),
                                           LocalizationManager.GetLocalizedString("RunStatus"),
                                           MessageBoxCustomButton.YesNo,
                                           MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }
                case InstrumentState.ExperimentDefinitionError:
                    {
                        if (ShowMessageBox != null)
                        {
                            var messageResult = ShowMessageBox(LocalizationManager.GetLocalizedString("InstrumentNotRespondToThermalProfileDefinition"),
                                                                LocalizationManager.GetLocalizedString("RunStatus"),
                                                                MessageBoxCustomButton.YesNo,
                                                                MessageBoxCustomIcon.Warning);

                            if (messageResult == MessageBoxCustomResult.Yes)
                            {
                                if (!m_startRunWorker.IsBusy)
                                {
                                    m_startRunWorker.RunWorkerAsync();
                                }
                            }
                        }

                        break;
                    }

                case InstrumentState.ReadyToRunFailed:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("InstrumentNotReadyToRun"),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.No:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(LocalizationManager.GetLocalizedString("UnableToRunExperiment"),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Pending:
                    {
                        // Pending sets Holding, which the setter shows as the holding state with
                        // the estimated run time.
                        CurrentPlateRunState = PlateRunState.Holding;
                        break;
                    }

                case InstrumentState.PlateTypeMismatch:
                    {
                        if (ShowMessageBox != null)
                        {
                            string strErrorMessage = string.Format(LocalizationManager.GetLocalizedString("InstrumentUsingPlateTypeMismatch"));

                            ShowMessageBox(strErrorMessage,
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.OpticConfigurationMismatch:
                    {
                        if (ShowMessageBox != null)
                        {
                            string errorMessage = string.Empty;
                            // A filter set that has not been updated takes priority; otherwise,
                            // outside qualification test results, the message names the duplicate
                            // filter set when there is one and the user is sent to the optical
                            // setup screen.
                            if (m_plateRunDisplayInfo.FilterSetNotUpdated)
                            {
                                errorMessage = LocalizationManager.GetLocalizedString("FilterSetIsNotUpdated");
                            }
                            else if (PlateRunScreenSetModel.CurrentProtocolType != ProtocolType.QualificationTestResults)
                            {
                                if (string.IsNullOrEmpty(m_plateRunDisplayInfo.DuplicateFilterSet))
                                {
                                    errorMessage = LocalizationManager.GetLocalizedString("OpticConfigurationMismatch");
                                }
                                else
                                {
                                    errorMessage = string.Format(LocalizationManager.GetLocalizedString("DuplicateFilterset"), m_plateRunDisplayInfo.DuplicateFilterSet);
                                }

                                if (m_eventAggregator != null)
                                {
                                    m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().
                                                          Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>
                                                          (this.Key, Tuple.Create
                                                          (MajorScreen.OpticalSetup, false)));
                                }
                            }
                            else
                            {
                                errorMessage = LocalizationManager.GetLocalizedString("OpticConfigurationMismatchQualificationTest");
                            }
                            ShowMessageBox(errorMessage,
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.SendConfigurationError:
                    {
                        if (ShowMessageBox != null)
                        {
                            // The failure messages from here on name the instrument found at
                            // m_currentRunInstrumentIPAddress.
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("SendConfigurationError"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.FTPEnableError:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_FTPEnableError"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.FTPFileError:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_FTPFileError"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.ExperimentFileNotExists:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_ExperimentFileNotExists"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Capture_LowDiskSpace:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_LowDiskSpace"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Capture_Unavailable:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_Unavailable"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Capture_UserType_NotExist:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_UserType_NotExist"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Capture_UserFolder_NotExist:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_UserFolder_NotExist"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Capture_NotOwner:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_NotOwner"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Capture_Diagnostic:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToSendConfig_Diagnostic"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Monitor_LowDiskSpace:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToMonitor_LowDiskSpace"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Monitor_Unavailable:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToMonitor_Unavailable"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Monitor_UserType_NotExist:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToMonitor_UserType_NotExist"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Monitor_UserFolder_NotExist:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToMonitor_UserFolder_NotExist"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Monitor_NotOwner:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToMonitor_NotOwner"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Monitor_Diagnostic:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToMonitor_Diagnostic"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                case InstrumentState.Release_Available:
                    {
                        if (ShowMessageBox != null)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailToRelease_Available"), m_plateRunScreenSetModel.InstrumentConnector.GetInstrumentName(m_currentRunInstrumentIPAddress)),
                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                            MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.Warning);
                        }

                        break;
                    }

                // Every InstrumentState without its own case is taken as a started run.
                default:
                    CurrentPlateRunState = PlateRunState.Started;
                    break;
            }

            if (CurrentPlateRunState != PlateRunState.Holding && CurrentPlateRunState != PlateRunState.Started)
            {
                // Reinitialize filter set in base view model in case unable to start run
                m_eventAggregator.GetEvent<UndoSyncInstrumentFilterSet>().Publish(this.Key);
            }

            // PlateRunDisplayInfo is told the resulting state in every case, failures included.
            m_plateRunDisplayInfo.PlateRunStarted(CurrentPlateRunState);
            // Only for a run started from this PC on a real instrument: a pending post-run file on
            // the instrument is checked, any answer other than Yes or No shows a warning and ends
            // here, and Yes offers a transfer on a background worker.
            if (!isMonitorRun)
            {
                if (CurrentPlateRunState == PlateRunState.Holding
                 || CurrentPlateRunState == PlateRunState.Started)
                {
                    bool isSimulation = m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(m_currentRunInstrumentIPAddress);
                    if (!isSimulation)
                    {
                        InstrumentState checkPendingExperimentFileExistanceAtInstrumentResult = m_plateRunDisplayInfo.IsPostRunExperimentFileExistsAtInstrument(m_currentRunInstrumentIPAddress);
                        if (checkPendingExperimentFileExistanceAtInstrumentResult != InstrumentState.Yes && checkPendingExperimentFileExistanceAtInstrumentResult != InstrumentState.No)
                        {
                            string message;
                            if (checkPendingExperimentFileExistanceAtInstrumentResult == InstrumentState.LostConnection)
                            {
                                message = LocalizationManager.GetLocalizedString("ErrorCheckingPostRunPendingFile_LostConnection");
                            }
                            else
                            {
                                message = LocalizationManager.GetLocalizedString("ErrorCheckingPostRunPendingFile");
                            }

                            ShowMessageBox(message, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                            return;
                        }

                        if (checkPendingExperimentFileExistanceAtInstrumentResult == InstrumentState.Yes)
                        {
                            MessageBoxCustomResult transferPostRunPendingFile = ShowMessageBox(LocalizationManager.GetLocalizedString("PostRunPendingFileExists_TransferNoTransfer"), LocalizationManager.GetLocalizedString("Title"), MessageBoxCustomButton.TransferDoNotTransfer, MessageBoxCustomIcon.Error);
                            // Only a Yes result starts the transfer; any other answer leaves the
                            // pending file where it is.
                            if (transferPostRunPendingFile == MessageBoxCustomResult.Yes)
                            {
                                if (m_transferPostRunFileWorker == null)
                                {
                                    m_transferPostRunFileWorker = new BackgroundWorker();
                                    m_transferPostRunFileWorker.DoWork += new DoWorkEventHandler(TransferPostRunFileWorker_DoWork);
                                }

                                if (!m_transferPostRunFileWorker.IsBusy)
                                {
                                    m_transferPostRunFileWorker.RunWorkerAsync();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void TransferPostRunFileWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the transfer worker's thread and uses the instrument address current at that
            // moment.
            m_plateRunDisplayInfo.TransferPostRunPendingFIle(m_currentRunInstrumentIPAddress);
        }

        /// <summary>
        /// To pause and resume the experiment
        /// </summary>
        private void PauseResumeExperiment()
        {
            // Started pauses after the permission check and a confirmation; any other state, which
            // CanExecutePauseResumeCommand limits to Paused, resumes after the permission check
            // alone.
            if (CurrentPlateRunState == PlateRunState.Started)
            {
                if (IsUserAllowToPauseStopRun(LocalizationManager.GetLocalizedString("PauseTheRun")) && ShowMessageBox != null)
                {
                    MessageBoxCustomResult result = PromptPauseExperiment();
                    if (result == MessageBoxCustomResult.Yes)
                    {
                        this.PauseRun();
                    }
                }
            }
            else
            {
                if (IsUserAllowToPauseStopRun(LocalizationManager.GetLocalizedString("ResumeTheRun")))
                {
                    this.ResumeRun();
                }
            }
        }

        private bool IsUserAllowToPauseStopRun(string action)
        {
            // Runs in the simulator need no permission check.
            if (m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(m_currentRunInstrumentIPAddress))
            {
                return true;
            }

            // Allow all user to pause and resume the run, not just the primed user

            bool allowed = true;
            bool loginRequired = false;

            // Get Primed class info for error checking
            UserInfo primedUserInfo = new UserInfo();
            // The user who primed the instrument is looked up first; a non-empty error message
            // from that lookup denies the action.
            string instrumentName = m_plateRunDisplayInfo.GetInstrumentName(m_currentRunInstrumentIPAddress);
            string errorMessage = m_plateRunDisplayInfo.GetPrimedUserInfo(m_currentRunInstrumentIPAddress, out primedUserInfo);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                ShowMessageBox(errorMessage,
                               LocalizationManager.GetLocalizedString("RunStatus"),
                               MessageBoxCustomButton.OK,
                               MessageBoxCustomIcon.Warning);
                return false;
            }

            // Compliance mode compares the primed user's name and CFR database
            // (case-insensitively) with the current user; a match allows the action with no
            // instrument login, a mismatch denies it.
            if (ApplicationConfigurations.InComplianceMode)
            {
                // Compliance mode only the user who has primed
                // the instrument can monitor, stop, pause the run
                if ((primedUserInfo.UserName != m_experimentService.CurrentUserDetails.UserName) ||
                    (!primedUserInfo.CFRDatabaseName.Equals(m_experimentService.DatabaseInfo.DatabaseDetails, StringComparison.OrdinalIgnoreCase)))
                {
                    ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("CFR_NotAllowedToMonitorStopPauseRun"),
                        instrumentName,
                        primedUserInfo.UserName,
                        Environment.NewLine,
                        primedUserInfo.UserName,
                        action),
                        LocalizationManager.GetLocalizedString("RunStatus"),
                        MessageBoxCustomButton.OK,
                        MessageBoxCustomIcon.Warning);

                    return false;
                }

                return true;
            }

            // Outside compliance mode a run primed by a guest cannot be paused, resumed or stopped
            // from here.
            if (primedUserInfo.UserLevel == InstrumentUserLevel.Guest)
            {
                ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("NotAllowedToStopPauseRunByGuest"),
                    action,
                    instrumentName),
                               LocalizationManager.GetLocalizedString("RunStatus"),
                               MessageBoxCustomButton.OK,
                               MessageBoxCustomIcon.Warning);
                return false;
            }

            // Check if any user logged in the instrument 
            bool userlogin = m_plateRunDisplayInfo.IsUserLoggedIn(m_currentRunInstrumentIPAddress);
            // With someone logged in on the instrument, VerifyUserAccessLevel decides; when it
            // fails, Yes asks for a new login and No denies. With nobody logged in, the login
            // dialog opens straight away.
            if (userlogin)
            {
                // Get log in user class info for error checking
                UserInfo loggedInUserInfo = new UserInfo();
                errorMessage = m_plateRunDisplayInfo.GetLoggedInUserInfo(m_currentRunInstrumentIPAddress, out loggedInUserInfo);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ShowMessageBox(errorMessage,
                               LocalizationManager.GetLocalizedString("RunStatus"),
                               MessageBoxCustomButton.OK,
                               MessageBoxCustomIcon.Warning);
                    return false;
                }

                // Verify user access level 
                if (!VerifyUserAccessLevel(primedUserInfo, loggedInUserInfo))
                {
                    string message = string.Format(LocalizationManager.GetLocalizedString("NotAllowedToMonitorStopPauseRun_Relogin"),
                                                     action,
                                                     instrumentName,
                                                     primedUserInfo.UserName,
                                                     Environment.NewLine,
                                                     primedUserInfo.UserName,
                                                     action,
                                                     Environment.NewLine);

                    MessageBoxCustomResult answer = ShowMessageBox(message,
                                                            LocalizationManager.GetLocalizedString("RunStatus"),
                                                            MessageBoxCustomButton.YesNo,
                                                            MessageBoxCustomIcon.Error);

                    if (answer == MessageBoxCustomResult.Yes)
                    {
                        loginRequired = true;
                    }
                    else
                    {
                        allowed = false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                loginRequired = true;
            }

            // if not primed user, open User Login Dialog 
            if (loginRequired)
            {
                // OpenUserLoginDialog must be set; its result becomes the answer.
                allowed = OpenUserLoginDialog(m_plateRunDisplayInfo.GetInstrumentName(m_currentRunInstrumentIPAddress), m_currentRunInstrumentIPAddress, LoginMode.StopPauseExperiment, false);
            }

            return allowed;
        }

        private bool LoginInBackground(string ipAddress)
        {
            // Tries to log in on the instrument in the background with the credentials of the user
            // already logged in there; a lookup error, an empty user name or a refused request
            // falls back to the login dialog.
            bool allowed = true;
            bool loginRequired = false;

            UserInfo loggedInUserInfo = new UserInfo();
            string errorMessage = m_plateRunDisplayInfo.GetLoggedInUserInfo(ipAddress, out loggedInUserInfo);
            if (!string.IsNullOrEmpty(errorMessage) || string.IsNullOrEmpty(loggedInUserInfo.UserName))
            {
                loginRequired = true;
            }
            else
            {
                // request user login in background
                var state = m_plateRunDisplayInfo.RequestUserLogin(ipAddress, loggedInUserInfo.UserName, loggedInUserInfo.Password);
                if (state != InstrumentState.Yes)
                {
                    loginRequired = true;
                }
            }

            if (loginRequired)
            {
                allowed = OpenUserLoginDialog(m_plateRunDisplayInfo.GetInstrumentName(m_currentRunInstrumentIPAddress), m_currentRunInstrumentIPAddress, LoginMode.StopPauseExperiment, true);
            }

            return allowed;
        }

        /// <summary>
        /// To pause the run
        /// </summary>
        public void PauseRun()
        {
            // Acts only when PlateRunDisplayInfo reports Started. The busy flag stays set until
            // the next caption change or a declined retry, which keeps the button disabled
            // meanwhile.
            if (m_plateRunDisplayInfo.CurrentPlateRunStateIsStarted())
            {
                m_pauseResumeButtonBusy = true;
                MessageBoxCustomResult messageResult;
                InstrumentState stateResult = m_plateRunDisplayInfo.statePauseRun();
                // On timeout, Yes retries by recursion and asks again on each further timeout; No
                // clears the busy flag.
                if (stateResult == InstrumentState.TimedOut)
                {
                    if (ShowMessageBox != null)
                    {
                        messageResult = ShowMessageBox(LocalizationManager.GetLocalizedString("InstrumentNotResponding"),
                                                           LocalizationManager.GetLocalizedString("RunStatus"),
                                                           MessageBoxCustomButton.YesNo,
                                                           MessageBoxCustomIcon.Information);

                        if (messageResult == MessageBoxCustomResult.Yes)
                        {
                            PauseRun();
                        }
                        else
                        {
                            m_pauseResumeButtonBusy = false;
                        }
                    }
                }

                // Simulator mode: update the current plate run state directly
                if (m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(m_currentRunInstrumentIPAddress))
                {
                    m_plateRunDisplayInfo.SetCurrentPlateRunState(PlateRunState.Paused);
                }
            }
        }

        /// <summary>
        /// To resume the run
        /// </summary>
        public void ResumeRun()
        {
            // Mirrors PauseRun: acts only when PlateRunDisplayInfo reports Paused, uses the same
            // busy flag and timeout retry, and sets Started directly in the simulator.
            if (m_plateRunDisplayInfo.CurrentPlateRunStateIsPaused())
            {
                m_pauseResumeButtonBusy = true;
                MessageBoxCustomResult messageResult;
                InstrumentState stateResult = m_plateRunDisplayInfo.stateResumeRun();
                if (stateResult == InstrumentState.TimedOut)
                {
                    if (ShowMessageBox != null)
                    {
                        messageResult = ShowMessageBox(LocalizationManager.GetLocalizedString("InstrumentNotResponding"),
                                                           LocalizationManager.GetLocalizedString("RunStatus"),
                                                           MessageBoxCustomButton.YesNo,
                                                           MessageBoxCustomIcon.Information);

                        if (messageResult == MessageBoxCustomResult.Yes)
                        {
                            ResumeRun();
                        }
                        else
                        {
                            m_pauseResumeButtonBusy = false;
                        }
                    }
                }

                // Simulator mode: just resume the run when request pass
                if (m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(m_currentRunInstrumentIPAddress))
                {
                    m_plateRunDisplayInfo.SetCurrentPlateRunState(PlateRunState.Started);
                }
            }
        }

        private MessageBoxCustomResult PromptPauseExperiment()
        {
            if (ShowMessageBox != null)
            {
                return ShowMessageBox(LocalizationManager.GetLocalizedString("PauseRunMessage"),
                              "Plate Run",
                              MessageBoxCustomButton.YesNo,
                              MessageBoxCustomIcon.Question);
            }
            else
            {
                // Without a delegate the answer is No, so the run is not paused.
                return MessageBoxCustomResult.No;
            }
        }

        private void PlateRunDisplayInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the run state is mirrored; other PlateRunDisplayInfo property changes are
            // ignored.
            if (e.PropertyName == "CurrentPlateRunState")
            {
                this.CurrentPlateRunState = m_plateRunDisplayInfo.CurrentPlateRunState;
            }
        }

        private void StartRunWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs whether or not InitializeRun succeeded; after a failed InitializeRun, StartRun
            // sees whatever m_instrumentStartRunState held before.
            UpdateRunStatus(false);
        }

        private void StartRunWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // On the worker thread: after InitializeRun succeeds, the data collection layout is
            // rebuilt and the run is started at the current instrument address with the plate's
            // emptiness passed along.
            if (m_plateRunDisplayInfo.InitializeRun())
            {
                UpdatePlateRunInstrumentData();

                m_instrumentStartRunState = m_plateRunDisplayInfo.StartRun(m_currentRunInstrumentIPAddress, IsPlateEmpty());
            }
        }

        private void ThermalProfileProtocol_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the segment collection recalculates the estimated run time.
            this.EstimatedRunTime = (int)m_plateRunDisplayInfo.EstimatedRunTime.TotalSeconds;
        }

        private bool IsMaxLimitOfDataCollectionPointExceeded()
        {
            int totalDataCollectionPoint = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.CalculateTotalDataCollectionPoint();
            int maxLimit = Convert.ToInt32(AriaMxConfigurationManager.Current.GetAppSetting("DataCollectionPointLimit"));

            // Strictly greater, so a total equal to the limit passes; example: with a limit of
            // 1000, 1000 points are allowed and 1001 are not.
            return totalDataCollectionPoint > maxLimit;
        }

        private void InitializeCommands()
        {
            // Start/stop and pause/resume are gated by their CanExecute methods; the
            // CurrentPlateRunState setter queues a requery so the buttons follow state changes.
            this.StartStopExperimentCommand = new RelayCommand(
                    param => StartStopExperiment(),
                    param => CanExecuteStartStopCommand());

            this.PauseResumeCommand = new RelayCommand(
                    param => PauseResumeExperiment(),
                    param => CanExecutePauseResumeCommand());

            // Stop monitor is always enabled; it asks for confirmation, disconnects the socket and
            // publishes the stop.
            this.StopMonitorCommand = new RelayCommand(
                    param => ReleaseMonitor(true, true, true),
                    param => true);
        }

        private void InitializeAggregateEvents()
        {
            // Every subscription passes true as keepSubscriberReferenceAlive, so the aggregator
            // holds strong references and this instance stays reachable until
            // UnsubscribeEventAggregatorEvents removes them. Ramp mode changes recompute the
            // estimated time once display info exists.
            m_rampModeSettingChangedToken = m_eventAggregator.GetEvent<RampModeSettingChangedEvent>().
                                         Subscribe(n =>
                                         {
                                         if (m_plateRunDisplayInfo != null)
                                         {
                                             this.EstimatedRunTime = (int)m_plateRunDisplayInfo.EstimatedRunTime.TotalSeconds;
                                         }

                                         }, ThreadOption.UIThread, true, n => n == Key);

            // Handled on the publisher's thread; ExperimentModelCreated queues its UI work on the
            // dispatcher itself.
            m_experimentModelCreatedToken = m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().
                                          Subscribe(n =>
                                          {
                                              ExperimentModelCreated(n.Key);
                                          }, ThreadOption.PublisherThread, true, n => n.Key == this.Key);

            m_plateRunModeChangedToken = m_eventAggregator.GetEvent<PlateRunModeChangedEvent>().
                                              Subscribe(n =>
                                              {
                                                  UpdateView(n.Value);
                                              }, ThreadOption.UIThread, true, n => n.Key == Key);

            // A start request from elsewhere takes the same path as the button, so in a running
            // state it acts as stop.
            m_startRunExperimentToken = m_eventAggregator.GetEvent<StartRunExperimentEvent>().
                                             Subscribe(n =>
                                             {
                                                 StartStopExperiment();
                                             }, ThreadOption.UIThread, true, n => n == Key);

            m_updateHasInstrumentDataToken = m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().
                                            Subscribe(n =>
                                            {
                                                // Instrument data, when present, wins over the value
                                                // in the event; the title changes only while Idle or
                                                // in QualificationTest.
                                                if (!m_experimentService.IsSelectedExperimentSupportMEA)
                                                {
                                                    m_hasAnalysisResult = m_plateRunScreenSetModel.PlateRunInstrumentData == null ? n.Value : m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData;

                                                    UpdateDisplayTitle();
                                                }
                                            }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_savePostRunExperimentCompletedEventToken = m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().
                            Subscribe(n =>
                            {
                                // Save post run completed, possible replacing the experiment with new one
                                m_hasAnalysisResult = false;
                                // A post-run save clears the data flag, so an idle screen falls
                                // back to the estimated run time.
                                UpdateDisplayTitle();
                            }, ThreadOption.UIThread, true, n => n == Key);

            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().
                                          Subscribe(n =>
                                          {
                                              // Removes the PlateRunDisplayInfo, protocol and
                                              // worker hooks but keeps the aggregator
                                              // subscriptions; UnsubscribeEventAggregatorEvents
                                              // removes those.
                                              UnsubscribeEvents();
                                          }, ThreadOption.PublisherThread, true, n => n == Key);

            m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().
                                             Subscribe(n =>
                                             {
                                                 UnsubscribeEventAggregatorEvents();
                                             }, ThreadOption.PublisherThread, true, n => n == Key);

            m_performInstrumentOptionToken = m_eventAggregator.GetEvent<PerformInstrumentOptionEvent>().
                                             Subscribe(n =>
                                             {
                                                 //if user selected a instrument to monitor or run experiment, updated the current iPAddress
                                                 switch (n.Value.Item2)
                                                 {
                                                     case InstrumentOptions.SendConfiguation:
                                                         // The address is stored before RunExperiment because
                                                         // the pre-run save, the start worker and later
                                                         // permission checks read
                                                         // m_currentRunInstrumentIPAddress.
                                                         m_currentRunInstrumentIPAddress = n.Value.Item1;
                                                         RunExperiment(n.Value.Item1, IsPlateEmpty());
                                                         break;
                                                     case InstrumentOptions.StopMonitor:
                                                         // Stopping the monitor from the instrument options
                                                         // skips the prompt and keeps the socket, but still
                                                         // publishes the stop.
                                                         ReleaseMonitor(false, false, true);
                                                         break;
                                                     // View Run brings up the run screen of the
                                                     // experiment that runs on the instrument.
                                                     case InstrumentOptions.ViewRun:
                                                         m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(this.Key, Tuple.Create(MajorScreen.Run, false)));
                                                         break;
                                                     case InstrumentOptions.MonitorRun:
                                                     default: break;
                                                 }
                                             }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            m_releaseMonitoringToken = m_eventAggregator.GetEvent<ReleaseInstrumentMonitoringEvent>().
                                             Subscribe(n =>
                                             {
                                                 // A release request from elsewhere disconnects
                                                 // without prompting and without publishing another
                                                 // stop event.
                                                 ReleaseMonitor(false, true, false);
                                             }, ThreadOption.PublisherThread, true, n => n == Key);

            m_updateRunStatusToken = m_eventAggregator.GetEvent<UpdateMonitorRunStatusInPlateRunEvent>().
                                             Subscribe(n =>
                                             {
                                                 // True attaches to the run on the instrument; false
                                                 // releases monitoring, through PlateRunDisplayInfo
                                                 // when it has a socket service, otherwise directly
                                                 // on the shared InstrumentSocket's active
                                                 // connection.
                                                 if (n.Value)
                                                 {
                                                     this.MonitorRun();
                                                 }
                                                 else
                                                 {
                                                     if (this.m_plateRunDisplayInfo != null && this.m_plateRunDisplayInfo.SocketService != null)
                                                     {
                                                        this.m_plateRunDisplayInfo.ReleaseMonitor(this.m_plateRunDisplayInfo.GetCurrentMonitoredInstrumentIPAddress(), true);
                                                     }
                                                     else
                                                     {
                                                         InstrumentSocket instrumentSocket = InstrumentSocket.GetInstrumentSocket();

                                                         instrumentSocket.CaptureMonitorRelease(false, true, true, instrumentSocket.ActiveInstrumentConnection);
                                                         instrumentSocket.DisconnectFromSocket(instrumentSocket.ActiveInstrumentConnection);
                                                     }
                                                 }
                                             }, ThreadOption.UIThread, true, n => n.Key == Key);

            // This listens only to other experiments. Another run being active marks this one as
            // QualificationTest, meaning the instrument is in use. That run ending returns this
            // one to Idle.
            m_updateCurrentRunStateToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().
                                     Subscribe(n =>
                                     {
                                         if (m_plateRunDisplayInfo == null)
                                         {
                                             return;
                                         }

                                         if (n.Value == PlateRunState.Idle && CurrentPlateRunState == PlateRunState.QualificationTest)
                                         {
                                             m_plateRunDisplayInfo.SetCurrentPlateRunState(PlateRunState.Idle);
                                         }
                                         else if (n.Value == PlateRunState.Holding || n.Value == PlateRunState.Started || n.Value == PlateRunState.Paused)
                                         {
                                             if (CurrentPlateRunState != PlateRunState.QualificationTest)
                                             {
                                                 m_plateRunDisplayInfo.SetCurrentPlateRunState(PlateRunState.QualificationTest);
                                             }
                                         }
                                     }, ThreadOption.PublisherThread, true, n => n.Key != Key);

            m_warmUpStatusToken = m_eventAggregator.GetEvent<WarmUpStatusChangedEvent>().
                                   Subscribe(n =>
                                   {
                                       // This handler already runs on the UI thread, so the
                                       // CanExecute requery is called directly.
                                       this.IsWarmingUp = n.Value;
                                       CommandManager.InvalidateRequerySuggested();
                                   }, ThreadOption.UIThread, true, n => n.Key == Key);

            if (ApplicationConfigurations.InComplianceMode)
            {
                m_experimentReadOnlyStateChangedToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().
                                                        Subscribe(n =>
                                                        {
                                                            UpdateExperimentReadonlyState();
                                                        }, ThreadOption.UIThread, true, n => n.Key == Key);
            }

            m_discardInstrumentDataToken = m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().
                                            Subscribe(n =>
                                            {
                                                // Discard requests for this Key run on a new
                                                // one-shot background worker.
                                                var discardInstrumentDataWorker = new BackgroundWorker();
                                                discardInstrumentDataWorker.DoWork += discardInstrumentDataWorker_DoWork;
                                                discardInstrumentDataWorker.RunWorkerAsync();
                                            }, ThreadOption.UIThread, true, n => n == Key);
        }

        private void UpdateExperimentReadonlyState()
        {
            // The container is cast to IExtendedExperimentContainer; when no compliance record
            // exists for Key the flag keeps its value.
            var complianceExperiment = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
            if (complianceExperiment != null)
            {
                IsExperimentReadonly = complianceExperiment.IsExperimentReadonly;
            }
        }

        /// <summary>
        /// To the property change event and other event
        /// </summary>
        public void UnsubscribeEvents()
        {
            // Removes the three PlateRunDisplayInfo handlers and calls CleanUp on it but keeps the
            // reference; ExperimentModelCreated replaces it.
            if (m_plateRunDisplayInfo != null)
            {
                m_plateRunDisplayInfo.PropertyChanged -= PlateRunDisplayInfo_PropertyChanged;
                m_plateRunDisplayInfo.CurrentRunStatusChanged -= PlateRunDisplayInfo_CurrentRunStatusChanged;
                m_plateRunDisplayInfo.RunStatusChanged -= new EventHandler<RunStatusChangedEventArgs>(PlateRunDisplayInfo_RunStatusChanged);
                m_plateRunDisplayInfo.CleanUp();
            }

            if (m_plateRunScreenSetModel != null
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
            {
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.CollectionChanged -= this.ThermalProfileProtocol_CollectionChanged;
            }

            // The workers are detached and dropped so that RunExperiment and StartRun build new
            // ones on the next run.
            if (m_startRunWorker != null)
            {
                m_startRunWorker.DoWork -= StartRunWorker_DoWork;
                m_startRunWorker.RunWorkerCompleted -= StartRunWorker_RunWorkerCompleted;
                m_startRunWorker = null;
            }

            if (m_transferPostRunFileWorker != null)
            {
                m_transferPostRunFileWorker.DoWork -= TransferPostRunFileWorker_DoWork;
                m_transferPostRunFileWorker = null;
            }
        }

        private void UnsubscribeEventAggregatorEvents()
        {
            // Each token is removed from its event and nulled, so a second call does nothing. This
            // also removes the subscription that triggers the method.
            if (m_eventAggregator != null)
            {
                if (m_rampModeSettingChangedToken != null)
                {
                    m_eventAggregator.GetEvent<RampModeSettingChangedEvent>().Unsubscribe(m_rampModeSettingChangedToken);
                    m_rampModeSettingChangedToken = null;
                }

                if (m_experimentModelCreatedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Unsubscribe(m_experimentModelCreatedToken);
                    m_experimentModelCreatedToken = null;
                }

                if (m_plateRunModeChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlateRunModeChangedEvent>().Unsubscribe(m_plateRunModeChangedToken);
                    m_plateRunModeChangedToken = null;
                }

                if (m_startRunExperimentToken != null)
                {
                    m_eventAggregator.GetEvent<StartRunExperimentEvent>().Unsubscribe(m_startRunExperimentToken);
                    m_startRunExperimentToken = null;
                }

                if (m_savePostRunExperimentCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Unsubscribe(m_savePostRunExperimentCompletedEventToken);
                    m_savePostRunExperimentCompletedEventToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_unsubscribeEventAggregatorToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }

                if (m_updateHasInstrumentDataToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Unsubscribe(m_updateHasInstrumentDataToken);
                    m_updateHasInstrumentDataToken = null;
                }

                if (m_releaseMonitoringToken != null)
                {
                    m_eventAggregator.GetEvent<ReleaseInstrumentMonitoringEvent>().Unsubscribe(m_releaseMonitoringToken);
                    m_releaseMonitoringToken = null;
                }

                if (m_updateRunStatusToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateMonitorRunStatusInPlateRunEvent>().Unsubscribe(m_updateRunStatusToken);
                    m_updateRunStatusToken = null;
                }

                if (m_updateCurrentRunStateToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Unsubscribe(m_updateCurrentRunStateToken);
                    m_updateCurrentRunStateToken = null;
                }

                if (m_importInstrumentDataChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Unsubscribe(m_importInstrumentDataChangedEventToken);
                    m_importInstrumentDataChangedEventToken = null;
                }

                if (m_performInstrumentOptionToken != null)
                {
                    m_eventAggregator.GetEvent<PerformInstrumentOptionEvent>().Unsubscribe(m_performInstrumentOptionToken);
                    m_performInstrumentOptionToken = null;
                }

                if (m_warmUpStatusToken != null)
                {
                    m_eventAggregator.GetEvent<WarmUpStatusChangedEvent>().Unsubscribe(m_warmUpStatusToken);
                    m_warmUpStatusToken = null;
                }

                if (m_experimentReadOnlyStateChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Unsubscribe(m_experimentReadOnlyStateChangedToken);
                    m_experimentReadOnlyStateChangedToken = null;
                }

                if (m_discardInstrumentDataToken != null)
                {
                    m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Unsubscribe(m_discardInstrumentDataToken);
                    m_discardInstrumentDataToken = null;
                }
            }
        }

        private void ReleaseMonitor(bool promptConfirmationMessage, bool isDisconnectSocket, bool isPublishReleaseMonitorEvent)
        {
            if (m_plateRunScreenSetModel == null)
            {
                return;
            }

            // With a prompt, anything but Yes cancels before any state changes.
            if (promptConfirmationMessage)
            {
                MessageBoxCustomResult result = ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("ConfirmToReleaseMonitorMessage"),
                                          LocalizationManager.PlateRun,
                                          MessageBoxCustomButton.YesNo,
                                          MessageBoxCustomIcon.Question);

                if (result != MessageBoxCustomResult.Yes)
                {
                    return;
                }
            }

            m_isStopMonitor = true;

            // In the simulator the run is also aborted without discarding data, which sets
            // Aborting before the release.
            if (m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(m_currentRunInstrumentIPAddress))
            {
                AbortRun(false);
            }

            m_plateRunDisplayInfo.ReleaseMonitor(m_currentRunInstrumentIPAddress, isDisconnectSocket);
            // Released data is not saved, and the InstrumentData and AnalysisSettings undo
            // managers are marked unchanged so the release does not count as an edit.
            m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
            var action = m_experimentService.GetUndoRedoManager(Key, "InstrumentData");
            if (action != null)
            {
                action.IsChanged = false;
            }

            action = m_experimentService.GetUndoRedoManager(Key, "AnalysisSettings");
            if (action != null)
            {
                action.IsChanged = false;
            }

            // The address is cleared, so later calls that read it, such as permission checks, see
            // an empty address until a new run or monitor sets it.
            m_currentRunInstrumentIPAddress = string.Empty;

            if (ApplicationConfigurations.InComplianceMode)
            {
                // In compliance mode the data is discarded on the calling thread rather than on a
                // worker.
                discardInstrumentDataWorker_DoWork(this, null);
            }

            // Notify that the experiment is no longer monitored from the instrument
            if (isPublishReleaseMonitorEvent)
            {
                // Published under m_key; ResetPlateRun then reloads the state from
                // PlateRunDisplayInfo.
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Publish(new KeyValuePair<string, PlateRunState>(m_key, PlateRunState.Aborted));
            }

            // Revert run state in case the connection failed and left the state in Aborting.
            ResetPlateRun();
        }

        private void UpdateRunStatus(bool isMonitorRun)
        {
            // StartRun turns the stored result into messages and state; if the result is Holding
            // or Started, ExperimentRunStopEvent carries that state for Key.
            StartRun(m_instrumentStartRunState, IsPlateEmpty(), isMonitorRun);
            if (m_eventAggregator != null && IsExperimentRunningOrHolding(CurrentPlateRunState))
            {
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Publish(new KeyValuePair<string, PlateRunState>(Key, CurrentPlateRunState));
            }
        }

        private void MonitorRun()
        {
            // Same resets as RunExperiment, for a run already going on an instrument: the address
            // comes from the monitored connection, and UpdateRunStatus(true) skips the pending
            // post-run file check.
            m_isStopMonitor = false;
            this.EstimatedRunTime = (int)m_plateRunDisplayInfo.EstimatedRunTime.TotalSeconds;
            this.RemainingRunTime = this.EstimatedRunTime;
            m_thermalProfileControlViewModel.ResetRunInfo();
            m_experimentService.RunningExperimentKey = Key;
            m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = true;
            UpdatePlateRunInstrumentData();
            m_currentRunInstrumentIPAddress = m_plateRunDisplayInfo.GetCurrentMonitoredInstrumentIPAddress();
            m_instrumentStartRunState = m_plateRunDisplayInfo.UpdateMonitorStartRunStatus();
            UpdateRunStatus(true);
        }

        private void UpdatePlateRunInstrumentData()
        {
            // Clears the data collection tables with the configured missing-data timeout, then
            // records per segment the cycles requested (-1 for a segment that collects nothing)
            // and which intervals collect data.
            IPlateRunInstrumentData plateRunInstrumentData = m_plateRunScreenSetModel.PlateRunInstrumentData;
            plateRunInstrumentData.ResetForMonitorRun(ApplicationConfigurations.RequestMissingDataTimeoutInSeconds);

            List<int> dataCollectionInterval = new List<int>();
            IThermalProfileProtocolSegment segment;
            bool collectDataEnabled;
            IThermalProfileProtocolInterval interval;

            // Segments are read from the thermal profile control's model.
            for (int segmentIndex = 0; segmentIndex < m_thermalProfileControlViewModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount; segmentIndex++)
            {
                collectDataEnabled = false;

                segment = m_thermalProfileControlViewModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.GetSegment(segmentIndex);
                if (segment.SegmentType != SegmentType.Melt)
                {
                    for (int elementIndex = 0; elementIndex < segment.IntervalList.IntervalCount; elementIndex++)
                    {
                        interval = segment.IntervalList[elementIndex];
                        if (interval.IsCollectDataEnabled)
                        {
                            collectDataEnabled = true;
                            // Maps an interval index to a plateau number by (index - 1) / 2 with
                            // C# integer division: index 1 gives 0, 3 gives 1, 5 gives 2, and
                            // index 0 gives -1 / 2 = 0.
                            dataCollectionInterval.Add((elementIndex - 1) / 2);
                        }
                    }

                    if (collectDataEnabled)
                    {
                        plateRunInstrumentData.NumberOfCyclesRequested.Add(segmentIndex, segment.NumberOfCyclesRequested);
                        plateRunInstrumentData.SegmentsThatCollectData.Add(segmentIndex);
                        // The list is copied before Clear, so each segment keeps its own plateau
                        // list.
                        plateRunInstrumentData.PlateausThatCollectData.Add(segmentIndex, dataCollectionInterval.ToList());
                        dataCollectionInterval.Clear();
                    }
                    else
                    {
                        plateRunInstrumentData.NumberOfCyclesRequested.Add(segmentIndex, -1);
                    }
                }
                else if (segment.SegmentType == SegmentType.Melt)
                {
                    double segmentLowerTemperature = 0, segmentHigherTemperature = 0;
                    // Starts from the analysis criteria's melt element, but a segment with no
                    // collecting interval is skipped, and otherwise the last collecting interval
                    // wins.
                    int elementIndex = m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentElementNumber;
                    for (int intervalIndex = 0; intervalIndex < segment.IntervalCount; intervalIndex++)
                    {
                        interval = segment.IntervalList[intervalIndex];
                        if (interval.IsCollectDataEnabled)
                        {
                            collectDataEnabled = true;
                            elementIndex = intervalIndex;
                            // The neighbours of the collecting ramp must exist and be plateaus:
                            // the one before gives the lower temperature (its RightTemperature),
                            // the one after the upper (its LeftTemperature).
                            IThermalProfileProtocolPlateau plateau = segment.IntervalList[elementIndex - 1] as IThermalProfileProtocolPlateau;
                            IThermalProfileProtocolPlateau plateau1 = segment.IntervalList[elementIndex + 1] as IThermalProfileProtocolPlateau;
                            segmentLowerTemperature = plateau.RightTemperature;
                            segmentHigherTemperature = plateau1.LeftTemperature;
                        }
                    }

                    if (!collectDataEnabled)
                    {
                        plateRunInstrumentData.NumberOfCyclesRequested.Add(segmentIndex, -1);
                        continue;
                    }

                    plateRunInstrumentData.NumberOfCyclesRequested.Add(segmentIndex, segment.NumberOfCyclesRequested);
                    plateRunInstrumentData.RampTemperatureRange.Add(segmentIndex, new Tuple<double, double, double>(segmentLowerTemperature, segmentHigherTemperature, segment.Resolution));
                    // The ramp number is index / 2: interval 3 gives 1 and interval 1 gives 0.
                    plateRunInstrumentData.RampsThatCollectData.Add(segmentIndex, elementIndex / 2);
                    plateRunInstrumentData.SegmentsThatCollectData.Add(segmentIndex);
                }
            }
        }

        private bool VerifyUserAccessLevel(UserInfo primedUserInfo, UserInfo loggedInUserInfo)
        {
            // A guest-primed run fails; an administrator-primed run needs an administrator logged
            // in; a user-primed run accepts an administrator or the same user name. Example:
            // primed by one User, logged in as another User, returns false.
            if (primedUserInfo.UserLevel == InstrumentUserLevel.Guest)
            {
                return false;
            }

            if (primedUserInfo.UserLevel == InstrumentUserLevel.Administrator && loggedInUserInfo.UserLevel == InstrumentUserLevel.Administrator)
            {
                return true;
            }

            if (primedUserInfo.UserLevel == InstrumentUserLevel.User)
            {
                if (loggedInUserInfo.UserLevel == InstrumentUserLevel.Administrator)
                {
                    return true;
                }
                else if (loggedInUserInfo.UserLevel == InstrumentUserLevel.User && loggedInUserInfo.UserName == primedUserInfo.UserName)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        private bool IsExperimentRunningOrHolding(PlateRunState plateRunState)
        {
            // Paused does not count, so UpdateRunStatus publishes only for Holding or Started.
            return plateRunState == PlateRunState.Holding || plateRunState == PlateRunState.Started;
        }

        private void UpdateExperimentRunningStatus(bool isRunning)
        {
            if (m_experimentService == null || string.IsNullOrEmpty(this.Key))
            {
                return;
            }

            // Both dictionaries receive the same value; the dictionary indexer adds a missing key
            // or replaces the stored value.
            if (m_experimentService.IsExperimentCanClose.ContainsKey(Key))
            {
                m_experimentService.IsExperimentCanClose[Key] = isRunning;
            }
            else
            {
                m_experimentService.IsExperimentCanClose.Add(Key, isRunning);
            }

            if (m_experimentService.IsExperimentConnectedToInstument.ContainsKey(Key))
            {
                m_experimentService.IsExperimentConnectedToInstument[Key] = isRunning;
            }
            else
            {
                m_experimentService.IsExperimentConnectedToInstument[Key] = isRunning;
            }
        }

        /// <summary>
        /// Update the experiment ExperimentPlateRunState
        /// </summary>
        /// <param name="plateRunState">Plate run state of the experiment</param>
        private void UpdateExperimentPlateRunStateInExperimentService(PlateRunState plateRunState)
        {
            if (m_experimentService == null || string.IsNullOrEmpty(this.Key))
            {
                return;
            }

            if (m_experimentService.ExperimentPlateRunState.ContainsKey(Key))
            {
                // Stores the enum's name, for example Aborted.
                m_experimentService.ExperimentPlateRunState[Key] = plateRunState.ToString();
            }
            else
            {
                m_experimentService.ExperimentPlateRunState.Add(Key, plateRunState.ToString());
            }
        }

        private string GetExperimentOperationName(ExperimentOperation operation)
        {
            string result = string.Empty;
            // Side effect: every caption lookup re-enables the pause/resume button. An operation
            // with no case returns an empty string.
            m_pauseResumeButtonBusy = false;
            switch (operation)
            {
                case ExperimentOperation.Start:
                    result = LocalizationManager.GetLocalizedString("Run");
                    break;
                case ExperimentOperation.Stop:
                    result = LocalizationManager.GetLocalizedString("StopExperiment");
                    break;
                case ExperimentOperation.Pause:
                    result = LocalizationManager.GetLocalizedString("Pause");
                    break;
                case ExperimentOperation.Resume:
                    result = LocalizationManager.GetLocalizedString("Resume");
                    break;
            }

            return result;
        }

        private void GetTimeDisplay()
        {
            if (m_timeDisplayMode == TimeDisplayMode.TimeRemaining)
            {
                TimeDisplayTitle = LocalizationManager.GetLocalizedString("TimeRemaining");
                DisplayTime = RemainingRunTime;
            }
            else if (m_timeDisplayMode == TimeDisplayMode.EstimatedRuntime)
            {
                TimeDisplayTitle = LocalizationManager.GetLocalizedString("EstimatedRunTime");
                DisplayTime = EstimatedRunTime;
            }
            else if (m_timeDisplayMode == TimeDisplayMode.ElapsedTime)
            {
                TimeDisplayTitle = LocalizationManager.GetLocalizedString("ElapsedTime");
                // The elapsed time comes from PlateRunDisplayInfo, which must exist in this mode;
                // after a monitor release -1 is shown instead.
                DisplayTime = m_isStopMonitor ? -1 : m_plateRunDisplayInfo.ElapsedTime;
            }
            else
            {
                // Any mode not tested above shows the RunPaused title with the remaining time.
                TimeDisplayTitle = LocalizationManager.GetLocalizedString("RunPaused");
                DisplayTime = RemainingRunTime;
            }
        }

        private void ResetPlateRun()
        {
            // The remaining time drops to 0 first, which recalculates progress (with
            // EstimatedRunTime 3600, (3600 - 0) / 3600 = 1.0, stored unchanged) unless it was
            // already 0; then the thermal profile progress is cleared and the state reloaded from
            // PlateRunDisplayInfo.
            this.RemainingRunTime = 0;
            m_thermalProfileControlViewModel.ResetRunInfo();
            this.CurrentPlateRunState = m_plateRunDisplayInfo.CurrentPlateRunState;
        }

        private void ChangeTimeDisplayMode(TimeDisplayMode mode)
        {
            m_timeDisplayMode = mode;
            GetTimeDisplay();
        }

        private void UpdateDisplayTitle()
        {
            // During a run the title is left alone; only Idle and QualificationTest switch between
            // elapsed and estimated time.
            if (CurrentPlateRunState == PlateRunState.Idle || CurrentPlateRunState == PlateRunState.QualificationTest)
            {
                if (m_hasAnalysisResult)
                {
                    this.ChangeTimeDisplayMode(TimeDisplayMode.ElapsedTime);
                }
                else
                {
                    this.ChangeTimeDisplayMode(TimeDisplayMode.EstimatedRuntime);
                }
            }
        }

        /// <summary>
        /// Calculate Run progress
        /// </summary>
        private void CalculateRunProgress()
        {
            // The cast to double avoids integer division. A result above 1 (negative remaining
            // time) becomes 0.99, below 0.01 becomes 0.01, and exactly 1.0 passes. With
            // EstimatedRunTime 0 nothing throws: remaining 0 gives NaN, which fails both tests and
            // is stored, and a positive remaining time gives 0.01.
            var temp = (double)(EstimatedRunTime - RemainingRunTime) / EstimatedRunTime;
            if (temp > 1)
            {
                PercentageCompleted = 0.99;
            }
            else if (temp < 0.01)
            {
                PercentageCompleted = 0.01;
            }
            else
            {
                PercentageCompleted = temp;
            }
        }

        /// <summary>
        /// TO update the Time Display
        /// </summary>
        private void UpdateTimeDisplay()
        {
            // ElapsedTime and other modes are left as they are, since their value does not follow
            // these two properties.
            if (m_timeDisplayMode == TimeDisplayMode.TimeRemaining)
            {
                DisplayTime = RemainingRunTime;
            }
            else if (m_timeDisplayMode == TimeDisplayMode.EstimatedRuntime)
            {
                DisplayTime = EstimatedRunTime;
            }
        }

        private void AbortRun(bool isDiscardData)
        {
            // Aborting is set first, which disables both commands, and the saving indicator stays
            // on until PlateRunDisplayInfo_RunStatusChanged clears it.
            this.CurrentPlateRunState = PlateRunState.Aborting;
            m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(this.Key, WaitingMode.WaitProcessing));

            m_plateRunDisplayInfo.AbortRun(isDiscardData);
        }

        private bool SaveExperimentBeforeRun()
        {
            // A save is required when the experiment has never been saved, that is, has no entry
            // in SavedFileName.
            bool bSaveMandatory = false;

            if (!m_experimentService.SavedFileName.ContainsKey(Key))
            {
                bSaveMandatory = true;
            }

            // With data already present, RunPostRunExperimentEvent is published for Key before the
            // save check.
            if (m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                m_eventAggregator.GetEvent<RunPostRunExperimentEvent>().Publish(Key);
            }

            // No undo managers means nothing to save and no check at the instrument, so the start
            // goes ahead.
            var manager = m_experimentService.GetUndoRedoManagers(Key);
            if (manager != null)
            {
                // Changes or a never-saved experiment trigger a Yes/No/Cancel prompt; only Yes
                // continues, by saving to a new file or checking the saved file at the instrument.
                if (manager.Any(n => n.Value.IsChanged) || bSaveMandatory)
                {
                    if (ShowMessageBoxFunc == null)
                    {
                        return false;
                    }

                    MessageBoxCustomResult result = ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("ExperimentSaveBeforeSendConfig") + Environment.NewLine + Environment.NewLine +
                                                LocalizationManager.GetLocalizedString("SaveChangesMessageBeforeSendConfig"),
                                                LocalizationManager.Title,
                                                MessageBoxCustomButton.YesNoCancel,
                                                MessageBoxCustomIcon.Question);
                    if (result == MessageBoxCustomResult.Yes)
                    {
                        string fileNameToSave = string.Empty;

                        if (!m_experimentService.SavedFileName.ContainsKey(Key))
                        {
                            return SaveExperimentAsNewFile();
                        }
                        else
                        {
                            fileNameToSave = m_experimentService.SavedFileName[Key];
                            return CheckExperimentFileExistanceAtInstrument(fileNameToSave);
                        }
                    }

                    return false;
                }

                // bSaveMandatory is false here, so the key is known to be in SavedFileName; the
                // saved file is still checked at the instrument.
                string fileName = m_experimentService.SavedFileName[Key];
                return CheckExperimentFileExistanceAtInstrument(fileName);
            }

            // no previous changes of experiment
            return true;
        }

        private bool SaveExperimentAsNewFile()
        {
            string fileNameToSave = string.Empty;

            // File dropping is turned off while the save-as dialog is open and turned back on
            // afterwards.
            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

            fileNameToSave = SaveAsExperimentFunction();

            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

            // An empty name means the dialog was cancelled; a name already used by an open
            // experiment is refused.
            if (string.IsNullOrEmpty(fileNameToSave))
            {
                return false;
            }
            else if (m_experimentService.SavedFileName.Values.Contains(fileNameToSave))
            {
                // The selected file is already used by an open experiment and cannot be saved.
                if (ShowMessageBoxFunc != null)
                {
                    ShowMessageBoxFunc(string.Format(LocalizationManager.GetLocalizedString("FileCannotBeSavedMessage"), fileNameToSave), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }

                return false;
            }

            try
            {
                // Opening and at once closing an existing file detects a lock held elsewhere; an
                // IOException refuses the name.
                if (File.Exists(fileNameToSave))
                {
                    using (FileStream stream = new FileStream(fileNameToSave, FileMode.Open))
                    {
                    }
                }
            }
            catch (IOException)
            {
                // The selected file is locked and cannot be saved.
                if (ShowMessageBoxFunc != null)
                {
                    ShowMessageBoxFunc(string.Format(LocalizationManager.GetLocalizedString("FileCannotBeSavedMessage"), fileNameToSave), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }

                return false;
            }

            // A usable name still has to pass the check at the instrument.
            return CheckExperimentFileExistanceAtInstrument(fileNameToSave);
        }

        private bool CheckExperimentFileExistanceAtInstrument(string fileNameToSave)
        {
            // Only the file name part is sent to the instrument.
            InstrumentState checkExperimentFileExistanceAtInstrumentResult = m_plateRunDisplayInfo.CheckExperimentFileExistanceAtInstrument(m_currentRunInstrumentIPAddress, Path.GetFileName(fileNameToSave));

            // No means the file is not on the instrument yet: the filter sets are synced,
            // SaveExperimentEvent asks for the selected experiment to be saved under this path,
            // and the start continues.
            if (checkExperimentFileExistanceAtInstrumentResult == InstrumentState.No)
            {
                // experiment file has not been preloaded to instrument,
                // sync instrument dye configuration, save the experiment and send configuration
                m_eventAggregator.GetEvent<SyncInstrumentFilterSetsEvent>().Publish(new KeyValuePair<string, Tuple<List<int>, bool>>(Key, Tuple.Create(m_plateRunDisplayInfo.InstrumentDyeConfigurationStatus.Dyes, true)));

                m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(
                            m_experimentService.SelectedExperimentKey, new ExperimentFileInfo
                            {
                                FullPath = fileNameToSave,
                                Filename = Path.GetFileNameWithoutExtension(fileNameToSave)
                            }));
                return true;
            }
            else if (checkExperimentFileExistanceAtInstrumentResult == InstrumentState.TimedOut)
            {
                Util.Logger.Log(string.Format("Check experiment file existance at instrument timed out. Experiment filename {0}", fileNameToSave));

                if (ShowMessageBoxFunc != null)
                {
                    ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("ErrorSavingExperimentFile"), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }

                // A timeout, a name that is too long or a file already on the instrument shows a
                // message and reopens the save-as dialog; this recursion with
                // SaveExperimentAsNewFile repeats until the instrument answers No, the user
                // cancels or the user is reported deleted.
                return SaveExperimentAsNewFile();
            }
            else if (checkExperimentFileExistanceAtInstrumentResult == InstrumentState.FileNameTooLong)
            {
                if (ShowMessageBoxFunc != null)
                {
                    ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("ExperimentFilenameTooLong"), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }

                return SaveExperimentAsNewFile();
            }
            else if (checkExperimentFileExistanceAtInstrumentResult == InstrumentState.InvalidUserName)
            {
                if (ShowMessageBoxFunc != null)
                {
                    ShowMessageBoxFunc(LocalizationManager.GetLocalizedString("DeletedUser"), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }

                return false;
            }
            else
            {
                if (ShowMessageBoxFunc != null)
                {
                    ShowMessageBoxFunc(string.Format(LocalizationManager.GetLocalizedString("ExperimentFileExistsAtInstrument"), Path.GetFileName(fileNameToSave)), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Question);
                }

                return SaveExperimentAsNewFile();
            }
        }

        private bool IsPrimeUserIsGuest()
        {
            // A missing entry counts as not primed by a guest.
            return m_experimentService.IsExperimentPrimedByGuest.ContainsKey(this.Key) && m_experimentService.IsExperimentPrimedByGuest[this.Key];
        }

        private bool HasDataCollectionMarker()
        {
            // True at the first interval with data collection in any segment, melt included; an
            // empty profile gives false.
            foreach (IThermalProfileProtocolSegment segment in m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol)
            {
                foreach (IThermalProfileProtocolInterval interval in segment)
                {
                    if (interval.IsCollectDataEnabled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        //Check whether plateau settings are valid or not.
        private bool IsValidTouchdownSettings()
        {
            bool isValidTimeStep = false;
            bool isValidTemperatureStep = false;
            TimeSpan minTimeStep;
            TimeSpan maxTimeStep;
            double minTemperatureStep;
            double maxTemperatureStep;

            try
            {
                // Without a profile the check fails. Each plateau's TimeStep (seconds) and
                // TemperatureStep must lie inside the range from CalculateMinMaxValues; the first
                // failure returns false, and a profile without plateaus passes. Any exception is
                // logged and fails the check.
                if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    ThermalProfileProtocolPlateau plateau = null;
                    foreach (IThermalProfileProtocolSegment segment in m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol)
                    {
                        if (segment != null)
                        {
                            foreach (IThermalProfileProtocolInterval interval in segment)
                            {
                                if ((interval is ThermalProfileProtocolPlateau))
                                {
                                    plateau = (ThermalProfileProtocolPlateau)interval;

                                    minTimeStep = TimeSpan.Zero;
                                    maxTimeStep = TimeSpan.Zero;
                                    minTemperatureStep = 0.0;
                                    maxTemperatureStep = 0.0;
                                    // The range variables are reset before each call, and
                                    // CalculateMinMaxValues writes all four of them.
                                    CalculateMinMaxValues(segment, plateau, ref minTimeStep, ref maxTimeStep, ref minTemperatureStep, ref maxTemperatureStep);

                                    if (plateau.TimeStep < minTimeStep.TotalSeconds || plateau.TimeStep > maxTimeStep.TotalSeconds)
                                    {
                                        isValidTimeStep = false;
                                    }
                                    else
                                    {
                                        isValidTimeStep = true;
                                    }

                                    if (plateau.TemperatureStep < minTemperatureStep || plateau.TemperatureStep > maxTemperatureStep)
                                    {
                                        isValidTemperatureStep = false;
                                    }
                                    else
                                    {
                                        isValidTemperatureStep = true;
                                    }

                                    if (!(isValidTemperatureStep && isValidTimeStep))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Util.Logger.Log(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// To get min and max values (time step and temperature step) of touchdown
        /// </summary>
        /// <param name="segment">Current segment</param>
        /// <param name="plateau">Current plateau</param>
        /// <param name="minTimeStep">Minimum time step</param>
        /// <param name="maxTimeStep">Maximum time step</param>
        /// <param name="minTemperatureStep">Minimum Temperature step</param>
        /// <param name="maxTemperatureStep">Maximum Temperature step</param>
        public void CalculateMinMaxValues(IThermalProfileProtocolSegment segment, ThermalProfileProtocolPlateau plateau, ref TimeSpan minTimeStep, ref TimeSpan maxTimeStep, ref double minTemperatureStep, ref double maxTemperatureStep)
        {
            int minAllowedSegmentDuration;
            if (plateau.IsCollectDataEnabled)
            {
                minAllowedSegmentDuration = DURATION_WITH_DATACOLLECTIONPOINT;
            }
            else
            {
                minAllowedSegmentDuration = DURATION_WITHOUT_DATACOLLECTIONPOINT;
            }

            // One cycle divides by 1; n cycles divide by n - 1. Example: 40 cycles give 39.
            int numberOfCyclesRequested = segment.NumberOfCyclesRequested == 1 ? segment.NumberOfCyclesRequested : segment.NumberOfCyclesRequested - 1;

            // Extreme durations if the largest steps were applied on every counted cycle. Example:
            // 30 s and 39 give 30 - 128 * 39 = -4962 and 30 + 127 * 39 = 4983.
            int minTime = plateau.DurationInSeconds - Math.Abs(MIN_TIME_STEP * numberOfCyclesRequested);
            int maxTime = plateau.DurationInSeconds + Math.Abs(MAX_TIME_STEP * numberOfCyclesRequested);

            // Temperatures are in tenths; Convert.ToInt32 rounds the plateau temperature and the
            // int division truncates toward zero. Example: 60.0 °C and 39 give (250 - 600) / 39 =
            // -8, that is -0.8 °C, and (999 - 600) / 39 = 10, that is 1.0 °C.
            int minTemp = (MIN_PLATEAU_TEMPERATURE - Convert.ToInt32(plateau.RightTemperature * 10)) / numberOfCyclesRequested;
            double minTable = Convert.ToDouble(minTemp) / 10;
            int maxTemp = (MAX_PLATEAU_TEMPERATURE - Convert.ToInt32(plateau.RightTemperature * 10)) / numberOfCyclesRequested;
            double maxTable = Convert.ToDouble(maxTemp) / 10;

            // If even the extreme minimum stays above the allowed duration, the full -128 s step
            // is allowed; otherwise the step is limited. Example: 30 s collecting data with 39
            // gives (30 - 3) / 39 = 0, so the smallest step is 0 s.
            if (minTime > minAllowedSegmentDuration)
            {
                minTimeStep = TimeSpan.FromSeconds(MIN_TIME_STEP);
            }
            else
            {
                // Single-cycle example: 10 s without data collection gives 10 - 128 = -118, not
                // above 1, so the smallest time step is -(10 - 1) / 1 = -9 s.
                minTimeStep = TimeSpan.FromSeconds((plateau.DurationInSeconds - minAllowedSegmentDuration) / (numberOfCyclesRequested) * -1);
            }

            // In the 30 s example 4983 is within 65535, so the largest step is 127 s; a longer
            // extreme limits the step to (65535 - duration) / n.
            if (maxTime > MAX_PLATEAU_TIME)
            {
                maxTimeStep = TimeSpan.FromSeconds(((MAX_PLATEAU_TIME - (plateau.DurationInSeconds)) / (numberOfCyclesRequested)));
            }
            else
            {
                maxTimeStep = TimeSpan.FromSeconds(MAX_TIME_STEP);
            }

            // Temperature steps are clipped to -12.8 and 12.7; the 60.0 °C example keeps its range
            // of -0.8 to 1.0 °C.
            minTemperatureStep = (minTable <= MIN_TEMPERATURE_STEP) ? MIN_TEMPERATURE_STEP : minTable;
            maxTemperatureStep = (maxTable <= MAX_TEMPERATURE_STEP) ? maxTable : MAX_TEMPERATURE_STEP;
        }

        /// <summary>
        /// Invalidates the Command Manager<see cref="CommandManager.InvalidateRequerySuggested"/>
        /// </summary>
        private static void InvalidateRequerySuggest()
        {
            // Asks WPF to re-evaluate CanExecute for every command.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion "Methods"
    }
}
