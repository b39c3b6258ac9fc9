/*
 * Drives the thermal profile setup screen for one experiment, identified by Key. The importing
 * constructor subscribes to aggregator events, each filtered to that Key. Model creation, a plate
 * index change or assigning ThermalProfileCtrlViewModel calls ExperimentModelCreated, which picks
 * a plate model and hands its setup screen model to the control view model. It also hooks the
 * protocol's CollectionChanged handler, which keeps EstimatedRunTime and IsPostExperiment current.
 * Run-state events decide read-only mode and whether a run can start, and the export paths flatten
 * plateaus into rows or render the view into slide and report images. Teardown takes two
 * Key-filtered events: one detaches model handlers, the other releases every stored subscription
 * token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows;
using System.Text;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Image = System.Drawing.Image;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.ThermalProfile.Event;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    ///     It's view model for ThermalProfile
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ThermalProfileViewModel : NotificationObject, IAddPowerPointSlide
    {
        #region Member

        /// <summary>
        /// Starts true, so the screen counts as selected until a caller sets otherwise.
        /// </summary>
        private bool m_isSelected = true;
        private ObservableCollection<Segment> m_segments;
        private int m_totalSegments;
        private int m_minTemperature;
        private int m_maxTemperature;
        private bool m_isPostExperiment;
        /// <summary>
        /// Stays true until the first ExperimentModelCreated call on an experiment that supports
        /// MEA picks its starting plate; after that the caller's plate index is used.
        /// </summary>
        private bool m_initialization = true;

        /// <summary>
        /// Formats plateau durations for export rows; FillThermalProfileData calls it with the
        /// "ShowHour" parameter and an en-US culture.
        /// </summary>
        private readonly TimeToStringConverter m_converter = new TimeToStringConverter();
        /// <summary>
        /// Formats non-zero plateau time steps for export rows, also with an en-US culture.
        /// </summary>
        private readonly TimeStepToStringConverter m_timestepConverter = new TimeStepToStringConverter();
        private IExperimentService m_experimentService;
        private IExperimentsContainer m_experimentContainer;
        private IEventAggregator m_eventAggregator;
        private ThermalProfileControlViewModel m_thermalProfileControlViewModel;
        private SinglePlateRunScreenSetModel m_plateRunScreenSetModel;
        /// <summary>
        /// Estimated run time in whole seconds, as computed by GetEstimatedRunTime.
        /// </summary>
        private int m_estimatedRunTime;
        /// <summary>
        /// Holds the latest run state from ExperimentRunStatusChangedEvent; IsRunButtonEnabled and
        /// IsPreRunExperiment read it.
        /// </summary>
        private PlateRunState m_currentPlateRunState;
        /// <summary>
        /// Each subscription token below is kept so UnsubscribeEventAggregatorEvents can release
        /// it; a token reset to null is skipped on a later call.
        /// </summary>
        private SubscriptionToken m_experimentReadOnlyStateChangedToken;
        private SubscriptionToken m_experimentModelCreatedToken;
        private SubscriptionToken m_reportImageAmountToken;
        private SubscriptionToken m_experimentRunStatusChangedToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_getThermalProfileDataToken;
        private SubscriptionToken m_plateIndexChangedToken;
        private SubscriptionToken m_savePostRunExperimentCompletedEventToken;
        private SubscriptionToken m_updateHasInstrumentDataChangedEventToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_removeThermalProfilePreviewSegmentToken;
        private SubscriptionToken m_rampModeSettingChangedToken;
        private bool m_isExperimentReadonly;
        /// <summary>
        /// Copied from IsSelectedExperimentSupportMEA whenever a plate model is applied; while it
        /// is true, IsRunButtonEnabled returns false.
        /// </summary>
        private bool m_isMultiExperimentType;
        private int m_dataCollectionPointsCount;
        private SubscriptionToken m_updateDataCollectionToken;
        /// <summary>
        /// Resolved through the service locator when the instance is created, before either
        /// constructor body runs; it supplies only the database host shown in the slide header.
        /// </summary>
        private IAccessControlService m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
        /// <summary>
        /// Starts true, so the range counts as valid until DataCollectionPointsCount is first
        /// assigned.
        /// </summary>
        private bool m_isValidDataCollectionPointsRange = true;       
        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless constructor leaves Key as "Empty" until the importing constructor
        /// replaces it with the selected experiment key. Starting in PlateRunState.Completed lets
        /// the Run command's state check pass before any run-status event arrives.
        /// </summary>
        public ThermalProfileViewModel()
        {
            Key = "Empty";
            m_minTemperature = 0;
            m_maxTemperature = 100;
            m_segments = new ObservableCollection<Segment>();
            m_estimatedRunTime = 0;
            m_currentPlateRunState = PlateRunState.Completed;
            // Fills the public ExperimentService property only; the rest of the class reads
            // m_experimentService, which the importing constructor sets.
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
        }

        /// <summary>
        /// MEF builds the instance here. Every subscription passes keepSubscriberReferenceAlive =
        /// true, so the aggregator holds this instance strongly until
        /// UnsubscribeEventAggregatorEvents releases the tokens.
        /// </summary>
        [ImportingConstructor]
        public ThermalProfileViewModel(IEventAggregator eventAggregator,
                                       IExperimentService service,
                                       IExperimentsContainer container)
            : this()
        {
            m_eventAggregator = eventAggregator;
            m_experimentService = service;
            m_experimentContainer = container;
            // Key is assigned before any subscription. The filter lambdas read the Key property
            // each time an event is published, so they match this experiment.
            Key = m_experimentService.SelectedExperimentKey;
            // A ramp mode change only recomputes the estimated run time. This relies on
            // ExperimentModelCreated having already chosen m_plateRunScreenSetModel.
            m_rampModeSettingChangedToken = m_eventAggregator.GetEvent<RampModeSettingChangedEvent>().Subscribe(n => { EstimatedRunTime = (int) GetEstimatedRunTime().TotalSeconds; }, ThreadOption.UIThread, true, n => (n == Key));
            // A newly created experiment model is always bound through plate 0.
            m_experimentModelCreatedToken =
                m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Subscribe(n => { ExperimentModelCreated(Key, 0); }, ThreadOption.UIThread, true,
                                                                                    n => n.Key == Key);

            // Runs on the publisher's thread, so the caller's collection is refilled in place
            // before the reply event carries the same payload back, tagged with Key.
            m_getThermalProfileDataToken = m_eventAggregator.GetEvent<GetThermalProfileDataEvent>().Subscribe(n =>
                {
                    n.Value.ThermalProfileDataCollection = FillThermalProfileData(n.Value.ThermalProfileDataCollection);
                    m_eventAggregator.GetEvent<ThermalProfleDataAvailableEvent>().Publish(new KeyValuePair<string, ThermalProfileExportData>(Key, n.Value));
                }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            // Reports exactly one image, and only for requests aimed at the ThermalProfileSetup
            // screen of this experiment.
            m_reportImageAmountToken =
                m_eventAggregator.GetEvent<ReportImageAmountEvent>().Subscribe(n =>
                {
                    if (PowerPointService != null)
                    {
                        PowerPointService.ReportImageQuantity(1, false);
                    }
                }, ThreadOption.PublisherThread, true, n => n.Key == Key && n.MajorScreen == MajorScreen.ThermalProfileSetup);

            // Run-status changes feed CurrentPlateRunStateNotification on the UI thread.
            m_experimentRunStatusChangedToken =
                m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Subscribe(n => { CurrentPlateRunStateNotification(n.Value); },
                                                                                        ThreadOption.UIThread, true, n => n.Key == Key);

            // Teardown is split in two: this event releases the aggregator tokens, and
            // UnsubscribeEventHandlersEvent below detaches model and control handlers.
            m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(n => { UnsubscribeEventAggregatorEvents(); },
                                                       ThreadOption.PublisherThread,
                                                       true, n => n == Key);
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n => { UnsubscribeEvents(); },
                                                    ThreadOption.PublisherThread,
                                                    true, n => n == Key);

            // A plate switch rebinds the screen to the plate at the published index.
            m_plateIndexChangedToken =
                m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe(n => { ExperimentModelCreated(Key, n.Value); }, ThreadOption.UIThread,
                                                                               true, n => n.Key == Key);

            // Read-only tracking is subscribed only in compliance mode; otherwise the token stays
            // null and the teardown skips it.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_experimentReadOnlyStateChangedToken =
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Subscribe(n => { UpdateExperimentReadonlyState(); }, ThreadOption.UIThread,
                                                                                                true, n => n.Key == Key);
            }

            // After a post-run save, the control is locked only when the plate's current protocol
            // type is PostRun, and IsPostExperiment is recomputed.
            m_savePostRunExperimentCompletedEventToken =
                m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Subscribe(n =>
                {
                    ThermalProfileCtrlViewModel.IsReadOnly = m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.PostRun;
                    IsPostExperiment = !IsPreRunExperiment();
                }, ThreadOption.UIThread, true,
                                                        n => n == Key);

            // A change to the instrument-data flag only affects whether the experiment still
            // counts as pre-run.
            m_updateHasInstrumentDataChangedEventToken =
                m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Subscribe(n => { IsPostExperiment = !IsPreRunExperiment(); },
                                                                                     ThreadOption.UIThread,
                                                                                     true, n => n.Key == Key);
            m_removeThermalProfilePreviewSegmentToken =
                m_eventAggregator.GetEvent<RemoveThermalProfileRemovePreviewSegmentEvent>().Subscribe(n =>
                    {
                        ThermalProfileCtrlViewModel.RemoveNewSegmentPreview();
                    },
                                                                        ThreadOption.UIThread, true,
                                                                        n => n == Key);

            // Recounts data collection points through GetTotalDataCollectionPoint, which also
            // refreshes IsValidDataCollectionRange.
            m_updateDataCollectionToken = m_eventAggregator.GetEvent<UpdateDataCollectionEvent>().Subscribe(n =>
                {
                    GetTotalDataCollectionPoint();
                },
                                                                        ThreadOption.UIThread, true,
                                                                        n => n == Key);
            // The commands are created last. Their CanExecute lambdas dereference
            // m_thermalProfileControlViewModel, which is only set later through the
            // ThermalProfileCtrlViewModel setter.
            InitializeCommands();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Enabled by IsRunButtonEnabled; executing it calls RunThermalProfile.
        /// </summary>
        public ICommand RunThermalProfileCommand { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Filled by MEF property import; each use first checks it for null.
        /// </summary>
        [Import]
        public IPowerPoint PowerPointService { get; set; }
        public IEventAggregator EventAggregator
        {
            get { return m_eventAggregator; }
        }

        /// <summary>
        /// Set by the view. RunThermalProfile treats a false result from ShowWarningMessageAction
        /// as the user cancelling, and SendToPowerPoint shows errors only when
        /// ShowErrorMessageAction is set.
        /// </summary>
        public Action<string> ShowErrorMessageAction { get; set; }
        public Func<string, bool> ShowWarningMessageAction { get; set; }

        public ICommand ExportToPowerPointCommand { get; private set; }
        public ICommand RestoreDefaultThermalProfileCommand { get; private set; }
        public ICommand ImportThermalProfileSetupCommand { get; private set; }
        /// <summary>
        /// Set once, in the importing constructor, to the selected experiment key; every event
        /// filter compares against it.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Defaults to 0, with MaxTemperature defaulting to 100; this class never changes either
        /// value after construction.
        /// </summary>
        public int MinTemperature
        {
            get { return m_minTemperature; }

            set
            {
                if (value == m_minTemperature)
                {
                    return;
                }

                m_minTemperature = value;

                RaisePropertyChanged(() => MinTemperature);
            }
        }

        public int MaxTemperature
        {
            get { return m_maxTemperature; }

            set
            {
                if (value == m_maxTemperature)
                {
                    return;
                }

                m_maxTemperature = value;

                RaisePropertyChanged(() => MaxTemperature);
            }
        }

        /// <summary>
        /// Replacing the collection raises a change notification only when the reference differs;
        /// GenerateSegments refills the existing collection in place instead.
        /// </summary>
        public ObservableCollection<Segment> Segments
        {
            get { return m_segments; }

            set
            {
                if (value == m_segments)
                {
                    return;
                }

                m_segments = value;

                RaisePropertyChanged(() => Segments);
            }
        }

        public int TotalSegments
        {
            get { return m_totalSegments; }

            set
            {
                if (value == m_totalSegments)
                {
                    return;
                }

                m_totalSegments = value;

                RaisePropertyChanged(() => TotalSegments);
            }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }

            set
            {
                if (value == m_isSelected)
                {
                    return;
                }

                m_isSelected = value;

                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsPostExperiment
        {
            get { return m_isPostExperiment; }

            set
            {
                if (value == m_isPostExperiment)
                {
                    return;
                }

                m_isPostExperiment = value;

                RaisePropertyChanged(() => IsPostExperiment);
            }
        }

        /// <summary>
        /// Forwards to the control view model and raises no change notification of its own, so
        /// bindings do not see updates to it.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_thermalProfileControlViewModel.IsReadOnly; }
        }

        /// <summary>
        /// Assigning a new control view model moves the SendToPowerPoint handler from the old
        /// instance to the new one, so at most one such subscription stays attached. Read-only and
        /// mini mode are cleared first; then ExperimentModelCreated(Key, 0) binds plate 0 and
        /// recomputes read-only from the plate's data.
        /// </summary>
        public ThermalProfileControlViewModel ThermalProfileCtrlViewModel
        {
            get { return m_thermalProfileControlViewModel; }

            set
            {
                if (value == m_thermalProfileControlViewModel)
                {
                    return;
                }

                if (m_thermalProfileControlViewModel != null)
                {
                    m_thermalProfileControlViewModel.SendToPowerPoint -= SendToPowerPoint;
                }

                m_thermalProfileControlViewModel = value;

                // Necessary to support mini Thermal Profiles
                m_thermalProfileControlViewModel.IsReadOnly = false;

                m_thermalProfileControlViewModel.IsMiniMode = false;

                m_thermalProfileControlViewModel.SendToPowerPoint += SendToPowerPoint;

                RaisePropertyChanged(() => ThermalProfileCtrlViewModel);

                // Binding happens here because ExperimentModelCreated reads
                // ThermalProfileCtrlViewModel on every path.
                ExperimentModelCreated(Key, 0);
            }
        }

        /// <summary>
        /// Whole seconds, truncated from TimeSpan.TotalSeconds by the callers.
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

                m_estimatedRunTime = value;

                RaisePropertyChanged(() => EstimatedRunTime);
            }
        }

        /// <summary>
        /// Holds the stored run state; CurrentPlateRunStateNotification also forwards each new
        /// value to the control view model.
        /// </summary>
        public PlateRunState CurrentPlateRunState
        {
            get { return m_currentPlateRunState; }

            set
            {
                if (m_currentPlateRunState == value)
                {
                    return;
                }

                m_currentPlateRunState = value;

                RaisePropertyChanged(() => CurrentPlateRunState);
            }
        }

        /// <summary>
        /// Only UpdateExperimentReadonlyState sets this, and only in compliance mode.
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
                    RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }

        /// <summary>
        /// Each new count is checked against the configured limit. For example, a limit of "1000"
        /// with 1200 points leaves the range invalid; Convert.ToInt32 turns a null setting into 0,
        /// and a non-numeric setting throws FormatException.
        /// </summary>
        public int DataCollectionPointsCount
        {
            get
            {
                return m_dataCollectionPointsCount;
            }
            set
            {
                if (m_dataCollectionPointsCount != value)
                {
                    m_dataCollectionPointsCount = value;
                    RaisePropertyChanged(() => DataCollectionPointsCount);

                    //Update properties
                    m_isValidDataCollectionPointsRange = DataCollectionPointsCount <= Convert.ToInt32(DataCollectionPointLimit);
                    RaisePropertyChanged(() => IsValidDataCollectionRange);
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only when DataCollectionPointsCount is assigned a different value.
        /// </summary>
        public bool IsValidDataCollectionRange
        {
            get
            {
                return m_isValidDataCollectionPointsRange;
            }
        }

        /// <summary>
        /// Read from the application settings on every access, so a change in configuration is
        /// picked up at the next comparison.
        /// </summary>
        public string DataCollectionPointLimit
        {
            get
            {
                return AriaMxConfigurationManager.Current.GetAppSetting("DataCollectionPointLimit");
            }
        }

        public IExperimentService ExperimentService { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Turns n temperature points into n-1 segments between neighbouring points, truncating
        /// each value to int. For example, [25, 95.7, 60] gives TotalSegments = 2, with segments
        /// 25→95 and 95→60. An empty list sets TotalSegments to -1 and adds nothing.
        /// </summary>
        public void GenerateSegments(IList<double> data)
        {
            TotalSegments = data.Count - 1;
            Segments.Clear();

            for (int i = 0; i < TotalSegments; i++)
            {
                Segments.Add(new Segment { LeftTemperature = (int)data[i], RightTemperature = (int)data[i + 1] });
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Flattens every plate not named in the experiment filter into one row per plateau,
        /// visiting elements and intervals in order. Ramps produce no row; a data-collecting ramp
        /// adds "Ramp" to the marker, which lands on the next plateau row of the same element. For
        /// example, intervals [ramp collecting, plateau not collecting, plateau collecting] give
        /// rows 1 "Ramp" and 2 "Plateau". The given collection is reused, or created when null, and
        /// cleared; it comes back empty when the experiment is not a multi-plate model.
        /// </summary>
        private ObservableCollection<ThermalProfileExportData> FillThermalProfileData(ObservableCollection<ThermalProfileExportData> thermalProfileData)
        {
            if (thermalProfileData == null)
            {
                thermalProfileData = new ObservableCollection<ThermalProfileExportData>();
            }
            if (thermalProfileData.Count > 0)
            {
                thermalProfileData.Clear();
            }
            var model = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
            if (model == null)
            {
                return thermalProfileData;
            }
            for (int i = 0; i < model.PlateCount; i++)
            {
                SinglePlateRunScreenSetModel plate = model[i];
                if (plate != null && !model.AnalysisModel.FilterModel.ExperimentFilter.Contains(plate.Name))
                {
                    if (plate != null)
                    {
                        if (plate.ThermalProfileSetupScreenModel != null)
                        {
                            if (plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                            {
                                if (plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount > 0)
                                {
                                    for (int j = 0; j < plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount; j++)
                                    {
                                        // Reset
                                        int plateau = 0;
                                        // The plateau counter restarts for each protocol element,
                                        // and the marker is cleared after every row it is written
                                        // into.
                                        StringBuilder dataMarker = new StringBuilder();
                                        for (int k = 0; k < plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol[j].IntervalCount; k++)
                                        {
                                            var expThermalData = new ThermalProfileExportData();
                                            var thermalProfileProtocolPlateau =
                                                plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol[j].IntervalList[k] as
                                                ThermalProfileProtocolPlateau;
                                            expThermalData.Segment = plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol[j].Name;
                                            expThermalData.Cycle = plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol[j].NumberOfCyclesRequested;

                                            if (thermalProfileProtocolPlateau != null)
                                            {
                                                plateau++;
                                                expThermalData.Temperature = thermalProfileProtocolPlateau.LeftTemperature.ToString();
                                                // The duration in seconds is converted to text with
                                                // the hour-showing format, using en-US culture.
                                                expThermalData.Duration = m_converter.Convert(thermalProfileProtocolPlateau.DurationInSeconds.ToString().TrimEnd(), typeof (string),
                                                                                              "ShowHour", new System.Globalization.CultureInfo("en-US")).ToString();
                                                expThermalData.Plateau = plateau;
                                                if (thermalProfileProtocolPlateau.IsCollectDataEnabled)
                                                {
                                                    // A collecting plateau after a pending ramp marker
                                                    // yields "Ramp, Plateau" (localized); otherwise it
                                                    // yields just "Plateau".
                                                    if (dataMarker.Length > 0)
                                                    {
                                                        dataMarker.Append(", ");
                                                        dataMarker.Append(LocalizationManager.GetLocalizedString("Plateau"));
                                                    }
                                                    else
                                                    {
                                                        dataMarker.Append(LocalizationManager.GetLocalizedString("Plateau"));
                                                    }
                                                }
                                                else
                                                {
                                                    // A non-collecting plateau keeps any pending ramp
                                                    // marker; with nothing pending it gets the NoValue
                                                    // text.
                                                    if (dataMarker.Length == 0)
                                                    {
                                                        dataMarker.Append(LocalizationManager.GetLocalizedString("NoValue"));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Non-plateau intervals add a marker only when they
                                                // collect data, and both branches skip writing a
                                                // row.
                                                if (!plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol[j].IntervalList[k].IsCollectDataEnabled)
                                                {
                                                    continue;
                                                }
                                                dataMarker.Append(LocalizationManager.GetLocalizedString("Ramp"));
                                                continue;
                                            }
                                            expThermalData.DataMarker = dataMarker.ToString();
                                            // PathIndex is the plate's 1-based position, so plate
                                            // index 0 becomes 1.
                                            expThermalData.PathIndex = i + 1;
                                            expThermalData.PlateName = plate.Name;
                                            // A zero time step or temperature step is exported as
                                            // an empty string instead of "0".
                                            expThermalData.TimeStep = thermalProfileProtocolPlateau.TimeStep != 0 ? 
                                                                    m_timestepConverter.Convert(thermalProfileProtocolPlateau.TimeStep.ToString().TrimEnd(),
                                                                   typeof (string), null, new System.Globalization.CultureInfo("en-US")).ToString() : string.Empty;
                                            expThermalData.TemperatureStep = thermalProfileProtocolPlateau.TemperatureStep != 0
                                                                               ? thermalProfileProtocolPlateau.TemperatureStep.ToString() : string.Empty;
                                            thermalProfileData.Add(expThermalData);
                                            // The marker is cleared here so the next plateau
                                            // starts without it.
                                            dataMarker.Length = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }                  
                }
            }
            return thermalProfileData;
        }

        private void UpdateExperimentReadonlyState()
        {
            // Casts the container to IExtendedExperimentContainer; when no
            // ComplianceExperimentInfo is found, the flag keeps its current value.
            var complianceInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
            if (complianceInfo != null)
            {
                IsExperimentReadonly = complianceInfo.IsExperimentReadonly;
            }
        }

        /// <summary>
        /// Detaches the protocol handler from the bound plate, empties Segments and cleans up the
        /// control view model. The aggregator tokens are released separately by
        /// UnsubscribeEventAggregatorEvents.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null &&
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
            {
                // The same handler is attached in ExperimentModelCreated; removing it here stops
                // protocol edits from updating this instance.
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.CollectionChanged -= ThermalProfileProtocol_CollectionChanged;
            }
            Segments.Clear();

            ThermalProfileCtrlViewModel.CleanUp();
        }

        /// <summary>
        /// Each token is released from its own event type, with a null check guarding each one, so
        /// calling this again does no harm for tokens already reset to null.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            if (m_eventAggregator != null)
            {
                if (m_rampModeSettingChangedToken != null)
                {
                    m_eventAggregator.GetEvent<RampModeSettingChangedEvent>()
                        .Unsubscribe(m_rampModeSettingChangedToken);
                    m_rampModeSettingChangedToken = null;
                }

                if (m_experimentModelCreatedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>()
                        .Unsubscribe(m_experimentModelCreatedToken);
                    m_experimentModelCreatedToken = null;
                }

                if (m_experimentReadOnlyStateChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>()
                        .Unsubscribe(m_experimentReadOnlyStateChangedToken);
                    m_experimentReadOnlyStateChangedToken = null;
                }

                if (m_reportImageAmountToken != null)
                {
                    m_eventAggregator.GetEvent<ReportImageAmountEvent>()
                        .Unsubscribe(m_reportImageAmountToken);
                    m_reportImageAmountToken = null;
                }

                if (m_experimentRunStatusChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>()
                        .Unsubscribe(m_experimentRunStatusChangedToken);
                    m_experimentRunStatusChangedToken = null;
                }

                if (m_unsubscribeEventAggregatorToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                        .Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>()
                        .Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_getThermalProfileDataToken != null)
                {
                    m_eventAggregator.GetEvent<GetThermalProfileDataEvent>()
                        .Unsubscribe(m_getThermalProfileDataToken);
                    m_unsubscribeEventAggregatorToken = null;
                }
                
                if (m_plateIndexChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlateIndexChangedEvent>()
                        .Unsubscribe(m_plateIndexChangedToken);
                    m_plateIndexChangedToken = null;
                }

                if (m_savePostRunExperimentCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>()
                        .Unsubscribe(m_savePostRunExperimentCompletedEventToken);
                    m_savePostRunExperimentCompletedEventToken = null;
                }

                if (m_updateHasInstrumentDataChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>()
                        .Unsubscribe(m_updateHasInstrumentDataChangedEventToken);
                    m_updateHasInstrumentDataChangedEventToken = null;
                }
                
                if (m_removeThermalProfilePreviewSegmentToken != null)
                {
                    m_eventAggregator.GetEvent<RemoveThermalProfileRemovePreviewSegmentEvent>()
                        .Unsubscribe(m_removeThermalProfilePreviewSegmentToken);
                    m_removeThermalProfilePreviewSegmentToken = null;
                }

                if (m_updateDataCollectionToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateDataCollectionEvent>()
                        .Unsubscribe(m_updateDataCollectionToken);
                    m_updateDataCollectionToken = null;
                }
            }
        }

        private void InitializeCommands()
        {
            // The Run command's availability is recalculated through IsRunButtonEnabled each time
            // the command system queries it.
            RunThermalProfileCommand = new RelayCommand(n => RunThermalProfile(), n => IsRunButtonEnabled());
            // A NewSegmentPreviewIndex of -1 means no preview segment is pending; export, restore
            // and import all require this.
            ExportToPowerPointCommand = new RelayCommand(n => SendToPowerPoint(), n => m_thermalProfileControlViewModel.NewSegmentPreviewIndex == -1);
            // Restore also requires an editable control. Once a plate model is bound, it is
            // further refused when the plate's original protocol type is RealTimeMelt.
            RestoreDefaultThermalProfileCommand = new RelayCommand(n => RestoreDefaultThermalProfile(), n =>
            {
                if (m_plateRunScreenSetModel == null)
                {
                    return !m_thermalProfileControlViewModel.IsReadOnly && m_thermalProfileControlViewModel.NewSegmentPreviewIndex == -1;
                }
                return !m_thermalProfileControlViewModel.IsReadOnly && m_plateRunScreenSetModel.OriginalProtocolType != ProtocolType.RealTimeMelt
                    && m_thermalProfileControlViewModel.NewSegmentPreviewIndex == -1;
            });
            ImportThermalProfileSetupCommand = new RelayCommand(n => ImportThermalProfileSetup(), n => !m_thermalProfileControlViewModel.IsReadOnly && m_thermalProfileControlViewModel.NewSegmentPreviewIndex == -1);
        }

        /// <summary>
        /// The state test reduces to Completed, PostRun or Idle (ready to run). The Resume and Run
        /// exclusions add nothing to it.
        /// </summary>
        private bool IsRunButtonEnabled()
        {
            // Besides the run state, a run needs at least one interval, a ready control, a plate
            // protocol that is not Cycle, and an experiment that does not support MEA.
            bool tpIntervalNonZero = ThermalProfileCtrlViewModel.TotalIntervalsInThermalProfileModel > 0;
            bool currentPlateRunState = (CurrentPlateRunState == PlateRunState.Completed || CurrentPlateRunState == PlateRunState.PostRun || CurrentPlateRunState == PlateRunState.Idle) && CurrentPlateRunState != PlateRunState.Holding && !(CurrentPlateRunState == PlateRunState.Started);
            bool readyToRun = ThermalProfileCtrlViewModel.IsReadyToRun;
            // With no plate model bound yet, the protocol counts as not Cycle.
            bool isCycleProtocol = m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.Cycle;
            
            return tpIntervalNonZero && currentPlateRunState && readyToRun && !isCycleProtocol && !m_isMultiExperimentType;
        }

        private void ImportThermalProfileSetup()
        {
            // The import itself is handled entirely by the control view model.
            ThermalProfileCtrlViewModel.OnImportThermalProfileSetupCommand();
        }

        private void RestoreDefaultThermalProfile()
        {
            // ClosingExperimentKey holds Key only while the segments are removed and is cleared
            // right after. The loop removes index 0 until SegmentCount reaches 0, so it needs a
            // bound plate model.
            m_experimentService.ClosingExperimentKey = Key;
            while (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount > 0)
            {
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RemoveSegment(0);
            }
            m_experimentService.ClosingExperimentKey = null;
            // Once the protocol is empty, segment selections are reset and
            // ResetThermalProfileEvent tells listeners for this Key to rebuild the profile.
            ThermalProfileCtrlViewModel.ResetThermalProfileSegmentSelections();
            m_eventAggregator.GetEvent<ResetThermalProfileEvent>().Publish(Key);
        }

        /// <summary>
        /// Builds the slide header, then announces the image count, creates the slide instance and
        /// asks the views to render. ResetImageAmount clears the previous count;
        /// ReportImageAmountEvent reaches this class's own subscription, which reports one image
        /// before the new instance is created.
        /// </summary>
        private void SendToPowerPoint()
        {
            try
            {
                if (PowerPointService != null)
                {
                    PowerPointService.ResetImageAmount();
                    PowerPointService.AddConsolidatedSlide = true;
                    // When Key has a saved file, its file name is used without the directory part;
                    // otherwise the selected experiment name is used.
                    PowerPointService.Title =
                
                        string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("ExperimentName"), 
                                                m_experimentService.SavedFileName.ContainsKey(Key)? 
                                                                Path.GetFileName(m_experimentService.SavedFileName[Key]): m_experimentService.SelectedExperimentName);
                    StringBuilder text = new StringBuilder();
                    // Uses the instrument's recorded run time, replaced by the experiment's start
                    // time when that start time is set. If both remain MinValue, which equals
                    // default(DateTime), the RunDate line is left empty.
                    DateTime startTime = DateTime.MinValue;
                    if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null
                        && m_plateRunScreenSetModel.ExperimentInfo != null && m_plateRunScreenSetModel.ExperimentInfo.Experiment != null)
                    {
                        startTime = m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime;
                        DateTime time = m_plateRunScreenSetModel.ExperimentInfo.Experiment.GetStartTime();
                        if (time != DateTime.MinValue)
                        {
                            startTime = time;
                        }
                    }
                    if (startTime != default(DateTime))
                    {
                        text.Append(LocalizationManager.GetLocalizedString("RunDate"));
                        text.Append(": ");
                        // The text has a two-digit day, abbreviated month, four-digit year, two
                        // spaces and 24-hour time, always in en-US culture.
                        text.Append(startTime.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture)); //culture
                    }
                    PowerPointService.Date = text.ToString();
                    PowerPointService.SlideTemplate = TemplateOption.Landscape;
                  
                    if (m_experimentContainer.GetExperiment(Key) != null)
                    {
                        // The instrument name is taken from plate 0 of this experiment; an empty
                        // name clears the header field.
                        var plateRunScreenSetModel = (m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel)[0];
                        if (!string.IsNullOrEmpty(plateRunScreenSetModel.ExperimentInfo.Instrument.Name))
                        {
                            PowerPointService.InstrumentName = string.Format("{0}{1}", LocalizationManager.InstrumentNameColon, plateRunScreenSetModel.ExperimentInfo.Instrument.Name);
                        }
                        else
                        {
                            PowerPointService.InstrumentName = string.Empty;
                        }

                        PowerPointService.InstrumentType = string.Format("{0}{1}", LocalizationManager.InstrumentTypeColon, LocalizationManager.ApplicationName);
                        // The experiment type is resolved from the selected experiment key, not
                        // from Key.
                        var model = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

                        PowerPointService.ExperimentType = string.Format("{0}{1}", LocalizationManager.ExperimentTypeColon, ApplicationConfigurations.GetExperimentType(model));
                    }
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        // The database host appears in the header only in compliance mode.
                        PowerPointService.DatabaseHost = string.Format("{0}{1}", LocalizationManager.DatabaseHostColon, m_accessControlService.DatabaseInfo.Host);
                    }
   
                    // GenerateImageEvent goes out after CreateNewInstance, so the rendered images
                    // arrive through AddToPowerPoint once the new slide instance exists.
                    m_eventAggregator.GetEvent<ReportImageAmountEvent>().Publish(new PlotInfo { Key = Key, MajorScreen = MajorScreen.ThermalProfileSetup });
                    PowerPointService.CreateNewInstance();
                    m_eventAggregator.GetEvent<GenerateImageEvent>().Publish(new PlotInfo { Key = Key, MajorScreen = MajorScreen.ThermalProfileSetup });
                }
            }
            catch (COMException)
            {
                // A COM failure shows the localized report error, while any other exception shows
                // its own message. When no error action is set, nothing is shown.
                if (ShowErrorMessageAction != null)
                {
                    ShowErrorMessageAction(LocalizationManager.GetLocalizedString("UnableToGeneratePowerPointReport"));
                }
            }
            catch (Exception exp)
            {
                if (ShowErrorMessageAction != null)
                {
                    ShowErrorMessageAction(exp.Message);
                }
            }
        }

        /// <summary>
        /// Binds the screen to one plate of the experiment at key. For MEA experiments on the first
        /// call, it scans downward for the last unfiltered plate: with three plates and plate 2
        /// filtered, plate 1 is chosen. Otherwise it takes plateIndex and reconciles the control
        /// view model before binding the setup model, protocol handler, run time and read-only
        /// flags. When there is no multi-plate model or plateIndex is out of range, it makes the
        /// screen read-only, shows the empty-profile message and sets the run time to 0.
        /// </summary>
        private void ExperimentModelCreated(string key, int plateIndex)
        {
            MultiPlateRunScreenSetModel multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(key) as MultiPlateRunScreenSetModel;

            // plateIndex must be below PlateCount; for example, index 2 with two plates takes the
            // empty branch.
            if (multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.PlateCount > plateIndex)
            {
                m_isMultiExperimentType = m_experimentService.IsSelectedExperimentSupportMEA;

                if (m_experimentService.IsSelectedExperimentSupportMEA && m_initialization)
                {
                    for (int i = multiPlateRunScreenSetModel.PlateCount-1; i >= 0; i--)
                    {
                        if (!multiPlateRunScreenSetModel.IsPlateFiltered(i))
                        {
                            m_plateRunScreenSetModel = multiPlateRunScreenSetModel[i];
                            break;
                        }
                    }
                    m_initialization = false;
                }
                else
                {
                    m_plateRunScreenSetModel = multiPlateRunScreenSetModel[plateIndex];

                    if (ThermalProfileCtrlViewModel.ThermalProfileSetupScreenModel != null)
                    {
                        // A different setup model gets a cleanup. For experiments without MEA, the
                        // control also receives the new plate model.
                        if (ThermalProfileCtrlViewModel.ThermalProfileSetupScreenModel != m_plateRunScreenSetModel.ThermalProfileSetupScreenModel)
                        {
                            if (m_experimentService.IsSelectedExperimentSupportMEA)
                            {
                                ThermalProfileCtrlViewModel.CleanUp();
                            }
                            else
                            {
                                ThermalProfileCtrlViewModel.CleanUp();
                                ThermalProfileCtrlViewModel.PlateRunScreenSetModel = m_plateRunScreenSetModel;
                            }
                        }
                        else
                        {
                            // When the same setup model is bound again, the control is cleaned,
                            // reinitialized and resubscribed so it reflects the model's current
                            // state.
                            ThermalProfileCtrlViewModel.CleanUp();
                            ThermalProfileCtrlViewModel.InitializeThermalProfile();
                            ThermalProfileCtrlViewModel.SubscribeEventsForThermalProfileSetup();
                        }
                    }
                }

                ThermalProfileCtrlViewModel.ThermalProfileSetupScreenModel = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel;        

                // Removing the handler before adding it keeps exactly one handler attached when
                // the same protocol object is bound again.
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.CollectionChanged -= ThermalProfileProtocol_CollectionChanged;
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.CollectionChanged += ThermalProfileProtocol_CollectionChanged;

                EstimatedRunTime = (int) GetEstimatedRunTime().TotalSeconds;

                // The profile becomes read-only once the plate holds instrument data; the checks
                // below can override this.
                ThermalProfileCtrlViewModel.IsReadOnly = m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData;
                IsPostExperiment = !IsPreRunExperiment();

                // A RealTimeMelt protocol with no intervals stays editable but is marked not ready
                // to run.
                if (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.RealTimeMelt && ThermalProfileCtrlViewModel.TotalIntervalsInThermalProfileModel == 0)
                {
                    ThermalProfileCtrlViewModel.IsReadOnly = false;
                    ThermalProfileCtrlViewModel.IsReadyToRun = false;
                }

                // This check comes last, so a PostRun protocol is always left read-only and ready.
                if(m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.PostRun)
                {
                    ThermalProfileCtrlViewModel.IsReadOnly = true;
                    ThermalProfileCtrlViewModel.IsReadyToRun = true;
                }
            }
            else
            {
                ThermalProfileCtrlViewModel.IsReadOnly = true;
                ThermalProfileCtrlViewModel.EmptyThermalProfileMessage = LocalizationManager.GetLocalizedString("EmptyThermalProfile");
                EstimatedRunTime = 0;
            }
            // Compliance read-only state is refreshed on both paths.
            if (ApplicationConfigurations.InComplianceMode)
            {
                UpdateExperimentReadonlyState();
            }
        }

        private void ThermalProfileProtocol_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset in the protocol recomputes the run time and the pre-run
            // status.
            EstimatedRunTime = (int)GetEstimatedRunTime().TotalSeconds;
            IsPostExperiment = !IsPreRunExperiment();
        }

        private void CurrentPlateRunStateNotification(PlateRunState plateRunState)
        {
            // Reads the previous state before the update, so Completed → Started can be told apart
            // from other transitions.
            var wasRun = m_currentPlateRunState == PlateRunState.Completed;
            CurrentPlateRunState = plateRunState;
            ThermalProfileCtrlViewModel.CurrentExperimentState = plateRunState;

            // On Started or Holding, the body view switches to the Run screen when the plate's
            // protocol is PostRun or the previous state was Completed.
            if (IsCurrentPlateRunningOrHolding(plateRunState) )
            {
                if (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.PostRun)
                {
                    m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(Key, Tuple.Create(MajorScreen.Run, false)));
                }
                else if (wasRun)
                {
                    m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(Key, Tuple.Create(MajorScreen.Run, false)));
                }
            }

            // Started, Holding and Paused lock the profile. Other states unlock it only when there
            // is no analysis data and the control's plate protocol is not PostRun; otherwise the
            // flag stays as it was.
            if (IsCurrentPlateRunningOrHolding(plateRunState) || plateRunState == PlateRunState.Paused)
            {
                ThermalProfileCtrlViewModel.IsReadOnly = true;
            }
            else if (!ThermalProfileCtrlViewModel.HasAnalysisData && ThermalProfileCtrlViewModel.PlateRunScreenSetModel != null &&
                ThermalProfileCtrlViewModel.PlateRunScreenSetModel.CurrentProtocolType != ProtocolType.PostRun)
            {
                ThermalProfileCtrlViewModel.IsReadOnly = false;
            }
        }

        private bool IsCurrentPlateRunningOrHolding(PlateRunState plateRunState)
        {
            // Only Started and Holding count here; Paused is handled by the callers.
            return plateRunState == PlateRunState.Started || plateRunState == PlateRunState.Holding;
        }

        private bool IsPreRunExperiment()
        {
            // Counts as pre-run only when there are intervals, the state allows it, the plate is
            // not PostRun with analysis data, the control is not locked on a non-PostRun plate,
            // and the control is ready.
            bool tpIntervalNonZero = ThermalProfileCtrlViewModel.TotalIntervalsInThermalProfileModel > 0;
            bool hasAnalysisData = CurrentPlateRunState == PlateRunState.PostRun && ThermalProfileCtrlViewModel.HasAnalysisData;
            // Because of the hasAnalysisData == false term, every state except Holding and Started
            // passes unless the state is PostRun with analysis data. For example, Paused yields
            // true.
            bool currentPlateRunState = (CurrentPlateRunState == PlateRunState.Completed || CurrentPlateRunState == PlateRunState.PostRun || CurrentPlateRunState == PlateRunState.Idle
                || hasAnalysisData == false) && CurrentPlateRunState != PlateRunState.Holding && !(CurrentPlateRunState == PlateRunState.Started);
            bool isPostRunWithAnalysisData = m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.PostRun &&
                            ThermalProfileCtrlViewModel.HasAnalysisData;
            bool isReadOnlyNonPostRun = ThermalProfileCtrlViewModel.IsReadOnly && m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.CurrentProtocolType != ProtocolType.PostRun;
            bool readyToRun = ThermalProfileCtrlViewModel.IsReadyToRun;

            return tpIntervalNonZero && currentPlateRunState && !isPostRunWithAnalysisData && !isReadOnlyNonPostRun && readyToRun;
        }

        private TimeSpan GetEstimatedRunTime()
        {
            // Both calls depend on m_plateRunScreenSetModel being bound; the calculator returns
            // seconds for the whole protocol.
            var assayRunTimeCalc = new AssayRunTimeCalculator(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol);
            return TimeSpan.FromSeconds(assayRunTimeCalc.GetAssayRunTime());
        }

        private void RunThermalProfile()
        {
            // An experiment that no longer counts as pre-run, in state Completed or PostRun, is
            // re-run through RunPostRunExperimentEvent, and no new run is started.
            if(!IsPreRunExperiment())
            {
                if (CurrentPlateRunState == PlateRunState.Completed || CurrentPlateRunState == PlateRunState.PostRun)
                {
                    m_eventAggregator.GetEvent<RunPostRunExperimentEvent>().Publish(Key);
                    return;
                }
            }

            // A pending preview segment needs confirmation: a declined warning cancels the run,
            // and a confirmed one removes the preview. With no warning action set, the run
            // proceeds and the preview is kept.
            if (ThermalProfileCtrlViewModel.NewSegmentPreviewIndex != -1)
            {
                if (ShowWarningMessageAction != null)
                {
                    bool runExperiment = ShowWarningMessageAction(LocalizationManager.GetLocalizedString("RemoveSegmentWarningMessage"));

                    if (!runExperiment)
                    {
                        return;
                    }
                    ThermalProfileCtrlViewModel.RemoveNewSegmentPreview();
                }
            }

            // An empty result means the setup is valid; any other value is a resource key, whose
            // localized text follows the RunCannotBeStarted text.
            var result = ThermalProfileCtrlViewModel.ThermalProfileSetupScreenModel.ValidateThermalProfileSetup();
            if (result != string.Empty)
            {
                ShowErrorMessageAction(string.Format("{0}{1}", LocalizationManager.GetLocalizedString("RunCannotBeStarted"), LocalizationManager.GetLocalizedString(result)));
                return;
            }
            // Starting the run itself is left to whoever handles StartRunExperimentEvent for this
            // Key.
            m_eventAggregator.GetEvent<StartRunExperimentEvent>().Publish(Key);
        }
        
        public void AddToPowerPoint(FrameworkElement element)
        {
            // The plateau width is saved, switched to export sizing for the render, then restored,
            // so the on-screen layout is unchanged afterwards.
            double currentWidth = ThermalProfileCtrlViewModel.PlateauWidth;
            ThermalProfileCtrlViewModel.IsResizePlateauWidthToExport = true;
            // The rendered element goes to consolidated slide image slot 1; a bitmap added through
            // the Image overload goes to slot 2.
            AddToPowerPoint(1, element);
            ThermalProfileCtrlViewModel.PlateauWidth = currentWidth;
        }

        public void AddToPowerPoint(Image image)
        {
            AddToPowerPoint(2, image);
        }

        public void AddToPowerPoint(int imageIndex, FrameworkElement element)
        {
            // Slide images carry ResultsModule.None because they go straight to the slide service,
            // not through a results module.
            SendImage(imageIndex, element, PageType.ConsolidatedSlide, ResultsModule.None);
        }

        /// <summary>
        /// Same width save and restore as AddToPowerPoint; pageType decides whether the image goes
        /// to the slide or to PlotImageAvailableEvent.
        /// </summary>
        public void SendImageToReport(FrameworkElement element, PageType pageType, ResultsModule resultsModule)
        {
            double currentWidth = ThermalProfileCtrlViewModel.PlateauWidth;
            ThermalProfileCtrlViewModel.IsResizePlateauWidthToExport = true;
            SendImage(1, element, pageType, resultsModule);
            ThermalProfileCtrlViewModel.PlateauWidth = currentWidth;
        }

        /// <summary>
        /// Builds a PermanentAnalysis page whose single image is tagged "PlotImage", rendering with
        /// the same plateau width save and restore.
        /// </summary>
        public ReportPageData GetDataForPrint(FrameworkElement element)
        {
            double currentWidth = ThermalProfileCtrlViewModel.PlateauWidth;
            ThermalProfileCtrlViewModel.IsResizePlateauWidthToExport = true;
            ReportPageData reportPageData = new ReportPageData { PageType = PageType.PermanentAnalysis, Title = LocalizationManager.ThermalProfile };
            ImageData imageData = GetImageData(element, PageType.PermanentAnalysis);
            imageData.Tag = "PlotImage";
            reportPageData.ReportDataCollection.Add(imageData);
            ThermalProfileCtrlViewModel.PlateauWidth = currentWidth;
            return reportPageData;
        }
        
        /// <summary>
        /// With more than two segments, the element is measured within 3840×2160 and fixed to its
        /// desired size before the bitmap is rendered, then restored. On every path, Width and
        /// Height end as NaN, which lets WPF size the element automatically again.
        /// </summary>
        private ImageData GetImageData(FrameworkElement element, PageType pageType)
        {
            double currentWidth = element.ActualWidth;
            double currentHeight = element.ActualHeight;
            if(m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null 
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null 
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount > 2)
            {
                Size size = new Size(3840, 2160);
                element.Measure(new Size(size.Width, size.Height));
                element.Arrange(new Rect(element.DesiredSize));
                element.Width = element.DesiredSize.Width;
                element.Height = element.DesiredSize.Height;
                element.UpdateLayout();
            }
            var imageData = new ImageData
            {
                Title = LocalizationManager.GetLocalizedString("ThermalProfileSetup"),
                Image = ImageHelper.GenerateImage(element, ImageType.Bmp),
                PageType = pageType,
                AddedInConsolidatedSlide = true
            };
   
            if(m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null 
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null 
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount > 2)
            {
                element.Width = currentWidth;
                element.Height = currentHeight;
                element.InvalidateMeasure();
                element.InvalidateArrange();
                element.UpdateLayout();
            }
            element.Width = Double.NaN;
            element.Height = Double.NaN;
            return imageData;
        }

        /// <summary>
        /// Does nothing without a slide service. If the plateaus exceed the export limit, a text
        /// note is published and no image is made. With more than eight plateaus, the element is
        /// enlarged within 3840×2160 for the render, then restored and re-arranged at automatic
        /// size.
        /// </summary>
        private void SendImage(int imageIndex, FrameworkElement element, PageType pageType, ResultsModule resultsModule)
        {
            if (PowerPointService == null)
            {
                return;
            }

            if (!ThermalProfileCtrlViewModel.PlateauWithinLimitToExportImage())
            {
                EventAggregator.GetEvent<TextNoteAvailableEvent>().Publish(LocalizationManager.FailedToGenerateThermalProfileImage);
                return;
            }
            double currentWidth = element.ActualWidth;
            double currentHeight = element.ActualHeight;
            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
            {
                if(ThermalProfileCtrlViewModel.TotalPlateauInThermalProfile() > 8)
                {
                    Size size = new Size(3840, 2160);
                    element.Measure(new Size(size.Width, size.Height));
                    element.Arrange(new Rect(element.DesiredSize));
                    element.Width = element.DesiredSize.Width;
                    element.Height = element.DesiredSize.Height;
                    element.UpdateLayout();
                }
            }

            var imageData = new ImageData
            {
                Title = LocalizationManager.GetLocalizedString("ThermalProfileSetup"),
                ImageIndex = imageIndex,
                Image = ImageHelper.GenerateImage(element, ImageType.Bmp),
                PageType = pageType,
                AddedInConsolidatedSlide = true,
                ConsolidatedSlideImageIndex = imageIndex,
            };

            if(m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel != null
                && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null 
                && ThermalProfileCtrlViewModel.TotalPlateauInThermalProfile() > 8)
            {
                element.Width = currentWidth;
                element.Height = currentHeight;
                element.InvalidateMeasure();
                element.InvalidateArrange();
                element.UpdateLayout();
                element.Width = Double.NaN;
                element.Height = Double.NaN;
                element.Arrange(new Rect(element.DesiredSize));
                element.UpdateLayout();
            }

            // Consolidated slide images go straight to the slide service; every other page type is
            // published for the report, tagged with Key and resultsModule.
            if (pageType == PageType.ConsolidatedSlide)
            {
                PowerPointService.SendToSlide(imageData);
            }
            else
            {
                EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
            }
        }

        /// <summary>
        /// Sends a bitmap that is already rendered, so no layout resizing is needed; nothing is
        /// sent when the slide service is missing.
        /// </summary>
        public void AddToPowerPoint(int imageIndex, Image image)
        {
            if (PowerPointService == null)
            {
                return;
            }
            var imageData = new ImageData
            {
                Title = LocalizationManager.GetLocalizedString("ThermalProfileSetup"),
                ImageIndex = imageIndex,
                Image = image,
                AddedInConsolidatedSlide = true,
                ConsolidatedSlideImageIndex = imageIndex
            };
            PowerPointService.SendToSlide(imageData);
        }

        private void GetTotalDataCollectionPoint()
        {
            // Requires a bound plate model; assigning through the property also refreshes
            // IsValidDataCollectionRange when the count changes.
            DataCollectionPointsCount = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.CalculateTotalDataCollectionPoint();
        }

        #endregion
    }
}
