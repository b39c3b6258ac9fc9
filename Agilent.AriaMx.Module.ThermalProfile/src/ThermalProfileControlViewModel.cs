/*
 * Keeps an editable and run-time view of a thermal profile in step with its protocol model.
 * Segments of alternating ramps and plateaus are mirrored as SegmentViewModel and PlateauViewModel
 * objects in Segments, and InitializeThermalProfile rebuilds them whenever
 * ThermalProfileSetupScreenModel is assigned. Committed edits go into the protocol model first;
 * HandleThermalProfileChanged and HandleSegmentModel_CollectionChanged then create or remove the
 * matching view models, and HandleSegments_CollectionChanged fixes neighbour positions, names,
 * temperatures and widths. An unapplied new-segment preview can sit inside Segments at
 * m_newSegmentPreviewIndex, so several helpers shift indices around it when moving between view
 * and model. During a run, UpdateThermalProfileRunProgress places the progress balls and fill
 * regions from instrument status, and CleanUp detaches the event-aggregator subscriptions, which
 * are held with strong references.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    // Represents the thermal profile control view model which inherits from base view model. 
    public abstract class ThermalProfileControlViewModel : QPCRViewModelBase, ICleanable
    {
        #region MemberVariables

        /// <summary>
        /// Largest total plateau count that still allows image export:
        /// PlateauWithinLimitToExportImage returns true for 38 plateaus and false for 39, and that
        /// result is the CanExecute of ExportToPowerPointCommand.
        /// </summary>
        private const int MAX_LIMIT_PLATEAU_EXPORT_IMAGE = 38;
        /// <summary>
        /// Left margin given to both add-segment glyphs by the constructor; a negative value pulls
        /// the glyph left, over the edge of the neighbouring segment.
        /// </summary>
        protected const double ADD_SEGMENT_OFFSET = -12;
        /// <summary>
        /// Also used by the PlateauWidth setter for a new-segment preview, whose width is (150 /
        /// its TotalIntervals) * 2; ExceedTotalPlateauLimit compares the total plateau count
        /// against this value.
        /// </summary>
        private const short MAX_TOTALPLATEAU = 150; // Max Total Plateaus in Thermal Profile
        /// <summary>
        /// A melt segment with exactly this resolution is named HRM by UpdateAllSegments and counts
        /// as an existing HRM melt when GetNewSegmentModel picks defaults for a new melt segment.
        /// </summary>
        private const double DEFAULT_HRM_RESOLUTION = 0.2;
        /// <summary>
        /// Resolution given to new melt segments unless an HRM default applies, and the value
        /// ActivateRampModeCommand writes to every melt segment when the dialog's 0.5 option is
        /// chosen.
        /// </summary>
        private const double DEFAULT_STANDARD_RESOLUTION = 0.5;
        /// <summary>
        /// Soak time paired with the standard melt resolution in GetNewSegmentModel.
        /// </summary>
        private const int DEFAULT_SOAKTIME = 5;
        /// <summary>
        /// Soak time paired with the HRM resolution in GetNewSegmentModel; the amplification
        /// templates in that method also pass this value to their second and third plateaus.
        /// </summary>
        private const int DEFAULT_HRM_SOAKTIME = 10;
        /// <summary>
        /// Upper bound checked only by the InsertPlateauCommand CanExecute, both for the
        /// context-menu segment and for the segment of the last selected plateau; AddPlateau
        /// separately requires fewer than 40 intervals, and IntervalCount / 2 equals the plateau
        /// count elsewhere in this class.
        /// </summary>
        private const int MAX_PLATEAU_PER_SEGMENT = 20;
        /// <summary>
        /// AddSegmentPreview refuses a new preview once the protocol holds this many segments; the
        /// add-segment commands compare it against Segments.Count, which also counts a preview if
        /// one is shown.
        /// </summary>
        private const int MAX_SEGMENT_PER_THERMALPROFILE = 20;
        /// <summary>
        /// Cycle ceiling used while fewer than LIMIT_CHECK_FOR_AMP_CYCLE segments request more than
        /// MAX_AMP_CYCLE_AFTER_LIMIT cycles.
        /// </summary>
        private const int MAX_AMP_CYCLE = 255;
        /// <summary>
        /// Threshold that marks a segment as a high-cycle segment, and the reduced ceiling applied
        /// once LIMIT_CHECK_FOR_AMP_CYCLE high-cycle segments exist.
        /// </summary>
        private const int MAX_AMP_CYCLE_AFTER_LIMIT = 50;
        /// <summary>
        /// Number of high-cycle segments at which the ceiling drops to MAX_AMP_CYCLE_AFTER_LIMIT;
        /// with 4 such segments every other segment may still go to 255, with 5 the others are
        /// capped at 50.
        /// </summary>
        private const int LIMIT_CHECK_FOR_AMP_CYCLE = 5;
        /// <summary>
        /// When true, the IsReadOnly setter forces m_isReadOnly back to true, so a mini-mode view
        /// cannot be made editable.
        /// </summary>
        private bool m_isMiniMode;
        /// <summary>
        /// Starts read-only; the view becomes editable only when something sets IsReadOnly to false
        /// outside mini mode.
        /// </summary>
        private bool m_isReadOnly = true;
        private bool m_isRunning;
        private bool m_isSelected = true;
        private bool m_isResizePlateauWidthToExport = true;
        private bool m_isBallTwoVisible;
        /// <summary>
        /// Cached answer of CheckIfSelectedSegmentDataMarkerExist; when the context-menu segment
        /// has no plateaus the loop there does not run and this previous value is returned
        /// unchanged.
        /// </summary>
        private bool m_isDataMarkerSelected = true; // by default, yes
        /// <summary>
        /// Backing field of the virtual HasAnalysisData, set by InitializeThermalProfile from the
        /// instrument data's HaveData flag.
        /// </summary>
        protected bool m_hasAnalysisData;
        private bool m_isRtStepGridSelectionVisible;
        private bool m_isUDGGridSelectionVisible;
        private bool m_isPreAmpGridSelectionVisible;
        private bool m_isAmp2StepGridSelectionVisible;
        private bool m_isAmp3StepGridSelectionVisible;
        private bool m_isMeltGridSelectionVisible;
        /// <summary>
        /// Scratch value written by UpdateAllSegments for each segment: empty for the first segment
        /// of a type, otherwise a space and the running number.
        /// </summary>
        private string m_segmentSuffix = " ";
        /// <summary>
        /// Compared by UpdateTemperatureProgressRegion with the incoming segment number to detect
        /// that a run has moved to a new segment.
        /// </summary>
        private int m_currentRunSegmentNumber;
        /// <summary>
        /// Last cycle seen by UpdateTemperatureProgressRegion; reset to 0 when the run enters a new
        /// segment and by ResetRunInfo.
        /// </summary>
        private int m_currentRunCycle;
        private double m_currentRunTemperature;
        /// <summary>
        /// Position of the main progress ball; UpdateThermalProfileRunProgress adds the widths of
        /// earlier segments to the segment-local point before storing it here.
        /// </summary>
        private Point m_tennisBallPoint;
        /// <summary>
        /// Position of the second ball, drawn 1.5 right and 1.1 down from the main one while the
        /// main ball's X is below 50.
        /// </summary>
        private Point m_tennisBallPoint1;
        /// <summary>
        /// Backing field of IsReadyToRun; starts true so run-dependent commands are enabled from
        /// the start.
        /// </summary>
        private bool m_readyToRun = true;
        /// <summary>
        /// This instance attribute represents the Runtime indicator.
        /// </summary>
        private RuntimeIndicator m_runtimeIndicator;

        /// <summary>
        /// Segments on Thermal Profile Setup.
        /// </summary>
        private ObservableCollection<SegmentViewModel> m_segments;

        /// <summary>
        /// The current ThermalProfileSetupScreenModel. 
        /// </summary>
        protected ThermalProfileSetupScreenModel m_thermalProfileSetupScreenModel;

        /// <summary>
        /// The selected segment on Thermal Profile Setup.
        /// </summary>
        private SegmentViewModel m_selectedSegment;

        /// <summary>
        /// The Preview New Segment Model (not applied)
        /// </summary>
        private ThermalProfileProtocolSegment m_previewNewSegmentModel;

        /// <summary>
        /// The last selected plateau.
        /// </summary>
        protected PlateauViewModel m_lastSelectedPlateau;

        /// <summary>
        /// The boolean property whether to show the add left segment glyph.
        /// </summary>
        private bool m_isAddLeftSegmentShown;

        /// <summary>
        /// The boolean property whether to show the add right segment glyph.
        /// </summary>
        private bool m_isAddRightSegmentShown;

        /// <summary>
        /// Gets or sets the horizontal offset position of the ScrollViewer holding the ItemsControl. 
        /// This is needed to position the AddSegment Glyphs accordingly.
        /// </summary>
        private double m_scrollViewerHorizontalOffset;
      
        /// <summary>
        /// The add left commit segment button margin.
        /// </summary>
        private Thickness m_addLeftSegmentMargin;

        /// <summary>
        /// The add right commit segment button margin.
        /// </summary>
        private Thickness m_addRightSegmentMargin;

        /// <summary>
        /// PlateauWidth.
        /// </summary>
        private double m_plateauWidth;

        /// <summary>
        /// Gets or sets the viewport width.
        /// </summary>
        private double m_viewportWidth;
        
        /// <summary>
        /// The context menu segment
        /// </summary>
        private SegmentViewModel m_contextMenuSegment;

        /// <summary>
        /// The last plateau
        /// </summary>
        private PlateauViewModel m_lastPlateau;

        
        /// <summary>
        /// Counter for amplication segment type.
        /// </summary>
        private int m_ampCycleExceedLimits;

        /// <summary>
        /// Counter for cycles after limit amp.
        /// </summary>
        private int cycleAfterLimit;

        /// <summary>
        /// Selected Data Marker
        /// </summary>
        private ObservableCollection<MiniThermalProfileDataMarker> m_selectedDataMarker;
        /// <summary>
        /// Index of the preview segment inside Segments, or -1 when none is shown. While a preview
        /// exists Segments holds one more item than the protocol, so a view index after the preview
        /// is one greater than the matching model index.
        /// </summary>
        protected int m_newSegmentPreviewIndex;

        /// <summary>
        /// Empty thermal profile message.
        /// </summary>
        private string m_emptyThermalProfileMessage;
        #endregion

        #region Events

        /// <summary>
        /// SendToPowerPoint event which fires when user wants to export to PowerPoint.
        /// </summary>

        public event Action SendToPowerPoint;
        #endregion

        #region Event Subscription Tokens

        /// <summary>
        /// Subscription tokens are stored so UnsubscribeEventAggregatorEvents can detach each
        /// subscription; the subscriptions below keep a strong reference to this instance until
        /// then.
        /// </summary>
        private SubscriptionToken m_experimentModelCreatedToken;
        private SubscriptionToken m_reportImageAmountToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_importInstrumentDataChangedToken;
        private SubscriptionToken m_updateConvertedExperimentToken;
        private SubscriptionToken m_updateHasInstrumentDataChangedToken;
        private SubscriptionToken m_amplificationCyclesChangeToken;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes new instance of the <see cref="ThermalProfileControlViewModel"/>.
        /// </summary>
        public ThermalProfileControlViewModel()
        {
            // Placeholder key until the four-argument constructor assigns the real one; the event
            // filters compare against Key.
            this.Key = "Empty";
            this.CurrentExperimentState = PlateRunState.NotStarted;
            this.m_currentRunCycle = 0;
            this.m_currentRunTemperature = 0.0;
            this.m_currentRunSegmentNumber = 0;
            // Segments starts as an empty collection with no CollectionChanged handler; the
            // handler is attached only when the Segments setter receives a different collection.
            this.m_segments = new ObservableCollection<SegmentViewModel>();
            this.IsAddLeftSegmentShown = false;
            this.AddLeftSegmentMargin = new Thickness(ADD_SEGMENT_OFFSET, 0, 0, 0);
            this.IsAddRightSegmentShown = false;
            this.AddRightSegmentMargin = new Thickness(ADD_SEGMENT_OFFSET, 0, 0, 0);
            this.m_selectedSegment = null;
            // -1 is the "no preview" value tested by IsSegmentPreviewShown, the add-segment
            // commands and the index-shifting helpers.
            this.m_newSegmentPreviewIndex = -1;
            // SelectedDataMarker must hold exactly two entries: slot 0 is read as the
            // amplification or first data marker and slot 1 as the melt marker, and both are
            // indexed directly without count checks.
            m_selectedDataMarker = new ObservableCollection<MiniThermalProfileDataMarker>();
            m_selectedDataMarker.Add(new MiniThermalProfileDataMarker());
            m_selectedDataMarker.Add(new MiniThermalProfileDataMarker());
            // Message shown while the profile has no segments.
            this.EmptyThermalProfileMessage = LocalizationManager.ChooseNewSegmentPlateRun;
        }

        /// <summary>
        /// Initializes new instance of the <see cref="ThermalProfileControlViewModel"/> with
        /// the specified event aggregator, experiment service, experiment container and key.
        /// </summary>
        /// <param name="eventAggregator">Event Aggregator Object.</param>
        /// <param name="service">Experiment Service Object.</param>
        /// <param name="container">Experiment Container Object.</param>
        /// <param name="key">Key of the thermal profile screen.</param>
        public ThermalProfileControlViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, string key) : this()
        {
            // Marks the report image as needing regeneration; InitializeThermalProfile sets the
            // same flag whenever the profile is rebuilt.
            this.IsModified_Report = true;
            this.m_eventAggregator = eventAggregator;
            this.m_experimentService = service;
            this.m_experimentContainer = container;
            this.Key = key;
            // Resolves the first plate of this experiment, or null when the experiment has no
            // plate yet; ExperimentModelCreatedEvent refreshes it later.
            this.m_plateRunScreenSetModel = GetPlateRunScreenSetModel();
            // The boolean argument of each Subscribe call asks the event aggregator to keep a
            // strong reference to the handler, and the last argument filters events to this
            // screen's key; handlers marked UIThread run on the dispatcher.
            this.m_experimentModelCreatedToken = m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Subscribe((kvp) =>
            {
                MultiPlateRunScreenSetModel mpmodel =
                    m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
                // With no plate, the existing segment view models are detached and the collection
                // is cleared after its own handler is removed, so the clear does not run
                // HandleSegments_CollectionChanged; the view is then left read-only and empty.
                if(mpmodel == null || mpmodel.PlateCount == 0)
                {
                    foreach (var svm in Segments)
                    {
                        this.UnsubscribeSegmentViewModelEvents(svm);
                    }
                    Segments.CollectionChanged -= HandleSegments_CollectionChanged;
                    Segments.Clear();
                    this.IsReadOnly = true;
                    return;
                }
                // Only the first plate of a multi-plate experiment drives this view.
                m_plateRunScreenSetModel = mpmodel[0];
                // A newly created thermal-profile experiment starts read-only and ready to run.
                if (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.ThermalProfile)
                {
                    IsReadyToRun = true;
                    IsReadOnly = true;
                }
            }, ThreadOption.UIThread, true, (kvp) => kvp.Key == Key);
            // Once instrument data finishes loading, the profile becomes read-only.
            this.m_importInstrumentDataChangedToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Subscribe((kvp) =>
            {
                this.IsReadOnly = true;
            }, ThreadOption.UIThread, true, (kvp) => kvp.Key == Key);
            // Unsubscribe requests run on the publishing thread and are matched by key string, so
            // an owner can tear down this instance synchronously.
            this.m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe((n) =>
            {
                UnsubscribeEventAggregatorEvents();
            }, ThreadOption.PublisherThread, true, (n) => n == this.Key);

            this.m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe((n) =>
            {
                UnsubscribeEvents();
            }, ThreadOption.PublisherThread, true, (n) => n == Key);

            // This filter compares with the key passed to this constructor, while the other
            // filters read the Key property.
            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe((kvp) =>
            {
                this.UpdateDataMarkerStatus();
            }, ThreadOption.UIThread, true, (kvp) => kvp.Key == key);

            // New instrument-data state resets progress balls, fill areas and per-segment cycle
            // counts through ResetRunInfo.
            m_updateHasInstrumentDataChangedToken = m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Subscribe((kvp) =>
            {
                this.ResetRunInfo();
            }, ThreadOption.UIThread, true, (kvp) => kvp.Key == Key);

            // Recomputes each segment's allowed cycle range whenever a NumberOfCyclesRequested
            // change is published; DoneCommand publishes it after each added segment.
            m_amplificationCyclesChangeToken = m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Subscribe((n) =>
            {
                // The count is rebuilt from scratch over all segments in Segments, whatever their
                // type, so earlier increments made by ApplyLimitCheck are discarded here.
                m_ampCycleExceedLimits = 0;

                foreach (var segment in m_segments)
                {
                    if (segment.NumberOfCyclesRequested > MAX_AMP_CYCLE_AFTER_LIMIT)
                    {
                        m_ampCycleExceedLimits++;
                    }
                }

                // Fewer than 5 high-cycle segments: every segment at or below 50 cycles may be
                // raised up to 255; high-cycle segments keep their current maximum.
                if (m_ampCycleExceedLimits < LIMIT_CHECK_FOR_AMP_CYCLE)
                {
                    foreach (var segment in m_segments)
                    {
                        if (segment.NumberOfCyclesRequested <= MAX_AMP_CYCLE_AFTER_LIMIT)
                        {
                            segment.CycleMaxValue = MAX_AMP_CYCLE;
                        }
                    }
                }
                else
                {
                    // Five or more high-cycle segments: segments at or below 50 are capped at 50.
                    // High-cycle segments are counted in order, the first five keep their values,
                    // and from the sixth on each is capped and forced back to 50 cycles. For six
                    // segments at 60 cycles, only the sixth becomes 50.
                    cycleAfterLimit = 0;
                    foreach(var segment in m_segments)
                    {
                        if (segment.NumberOfCyclesRequested <= MAX_AMP_CYCLE_AFTER_LIMIT)
                        {
                            segment.CycleMaxValue = MAX_AMP_CYCLE_AFTER_LIMIT;
                        }

                        if (segment.NumberOfCyclesRequested > MAX_AMP_CYCLE_AFTER_LIMIT)
                        {
                            cycleAfterLimit++;
                            if (cycleAfterLimit > LIMIT_CHECK_FOR_AMP_CYCLE)
                            {
                                segment.CycleMaxValue = MAX_AMP_CYCLE_AFTER_LIMIT;
                                segment.NumberOfCyclesRequested = MAX_AMP_CYCLE_AFTER_LIMIT;
                            }
                        }
                    }
                }

            }, ThreadOption.UIThread, true, (n) => n == "NumberOfCyclesRequested");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the activate ramp mode command.
        /// </summary>
        public ICommand ActivateRampModeCommand { get; set; }

        /// <summary>
        /// Gets or sets the insert plateau command.
        /// </summary>
        public ICommand InsertPlateauCommand { get; private set; }

        /// <summary>
        /// Gets the add left segment command.
        /// </summary>
        public ICommand AddLeftSegmentCommand { get; private set; }

        /// <summary>
        /// Gets or sets the add right segment.
        /// </summary>
        public ICommand AddRightSegmentCommand { get; private set; }

        /// <summary>
        /// Gets or sets the export to PowerPoint command.
        /// </summary>
        public ICommand ExportToPowerPointCommand { get; private set; }

        /// <summary>
        /// Command objects below are assigned in InitializeCommands.
        /// </summary>
        public ICommand ResetThermalProfileCommand { get; private set; }

        public ICommand ImportThermalProfileSetup { get; private set; }

        public ICommand StartOverCommand { get; private set; }

        public ICommand DoneCommand { get; private set; }

        /// <summary>
        /// Gets or sets the activate touchdown settings command.
        /// </summary>
        public ICommand ActivateTouchdownSettingsCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether context menu is opened.
        /// </summary>
        public bool ContextMenuIsOpened { get; set; }

        /// <summary>
        /// Gets or sets empty thermal profile message.
        /// </summary>
        public string EmptyThermalProfileMessage
        {
            get
            {
                return m_emptyThermalProfileMessage;
            }
            set
            {
                if (m_emptyThermalProfileMessage == value)
                {
                    return;
                }

                m_emptyThermalProfileMessage = value;
                RaisePropertyChanged(() => this.EmptyThermalProfileMessage);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the thermal profile model is changed.
        /// </summary>
        protected bool IsChanged
        {
            // Reads the change flag from the undo/redo manager named "ThermalProfile" for the
            // experiment currently selected in the service, which is not necessarily this
            // instance's Key.
            get
            {
                var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                return experimentService.GetUndoRedoManager(experimentService.SelectedExperimentKey, "ThermalProfile").IsChanged;
            }

            // Every collection handler in this class sets this to true, so any structural edit
            // marks the selected experiment as changed.
            set
            {
                var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                experimentService.GetUndoRedoManager(experimentService.SelectedExperimentKey, "ThermalProfile").IsChanged = value;
            }
        }

        /// <summary>
        /// Setting this value, even to the same value, asks WPF to re-evaluate every command's
        /// CanExecute.
        /// </summary>
        public bool IsReadyToRun
        {
            get
            {
                return m_readyToRun;
            }
            set
            {
                m_readyToRun = value;
                // Invoke runs synchronously on the application dispatcher, so this setter also
                // works from background threads but requires Application.Current to exist.
                Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
        }

        /// <summary>
        /// Segment type names queued by the quick-setup grid; DoneCommand turns each entry into a
        /// protocol segment through GetNewSegmentModel, and StartOver and Done are enabled only
        /// while it is non-empty.
        /// </summary>
        private ObservableCollection<string> m_thermalProfileList = new ObservableCollection<string>();

        /// <summary>
        /// Text shown for diagnostics; AddPlateau writes the insertion index here.
        /// </summary>
        private string m_debugStr = "Debug: ";

        /// <summary>
        /// Gets or sets the debug string.
        /// </summary>
        public string DebugStr
        {
            get
            {
                return this.m_debugStr;
            }

            set
            {
                if (value == this.m_debugStr)
                {
                    return;
                }

                this.m_debugStr = value;
                RaisePropertyChanged(() => this.DebugStr);
            }
        }

        /// <summary>
        /// Virtual so derived views can react; the base setter stores the value without raising a
        /// change notification.
        /// </summary>
        public virtual bool HasAnalysisData
        {
            get
            {
                return m_hasAnalysisData;
            }
            set
            {
                m_hasAnalysisData = value;
            }
        }

        /// <summary>
        /// Gets or sets selected data marker
        /// </summary>
        public ObservableCollection<MiniThermalProfileDataMarker> SelectedDataMarker
        {
            get
            {
                return m_selectedDataMarker;
            }
            set
            {
                if (value == m_selectedDataMarker)
                {
                    return;
                }

                m_selectedDataMarker = value;
                RaisePropertyChanged(() => this.SelectedDataMarker);
            }
        }

        /// <summary>
        /// Gets or sets Type of the Thermal Profile
        /// </summary>
        public ThermalProfileType Type { get; set; }
        
        /// <summary>
        /// Gets or sets the current export status of the screen set model.
        /// </summary>
        public PlateRunState CurrentExperimentState { get; set; }

        /// <summary>
        /// Gets or sets the action Which will associate to view for scrolling purpose. 
        /// </summary>
        public Action<AddSegmentDirection> ScrollThermalProfileAction { get; set; }

        /// <summary>
        /// Gets or sets the action Which will associate to view.
        /// </summary>
        public Action<double> ScrollThermalProfileViewAction { get; set; }

        /// <summary>
        /// Gets or sets the action Which will associate to view for wheel scroll. 
        /// </summary>
        public Action<MouseWheelEventArgs> WheelScrollThermalProfileAction { get; set; }

        /// <summary>
        /// Supplied by the view; callers pass the message text first and the caption second, and
        /// every call site checks for null before invoking it.
        /// </summary>
        public Action<string, string, MessageBoxCustomButton, MessageBoxCustomIcon> ShowMessageBoxAction { get; set; }

        /// <summary>
        /// Gets or sets the Last Selected Plateau
        /// </summary>
        public PlateauViewModel LastSelectedPlateau
        {
            get
            {
                return this.m_lastSelectedPlateau;
            }

            set
            {
                if (value == this.m_lastSelectedPlateau)
                {
                    return;
                }

                this.m_lastSelectedPlateau = value;

                this.RaisePropertyChanged(() => this.m_lastSelectedPlateau);
            }
        }

        /// <summary>
        /// Gets or sets the index of the new segment preview
        /// </summary>
        public int NewSegmentPreviewIndex
        {
            get
            {
                return this.m_newSegmentPreviewIndex;
            }

            set
            {
                if (value == this.m_newSegmentPreviewIndex)
                {
                    return;
                }

                // Changing the preview index also changes IsSegmentPreviewShown and
                // AllowShowContextMenu, so both are re-announced here.
                this.m_newSegmentPreviewIndex = value;
                this.RaisePropertyChanged(() => this.NewSegmentPreviewIndex);
                this.RaisePropertyChanged(() => this.IsSegmentPreviewShown);
                this.RaisePropertyChanged(() => this.AllowShowContextMenu);
                // True means a preview is now shown; ToggleBlurSegment then disables every other
                // segment until the index returns to -1.
                bool valueChanged = value >= 0;

                this.ToggleBlurSegment(valueChanged);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the new segment preview is is shown.
        /// </summary>
        public bool IsSegmentPreviewShown
        {
            get
            {
                // Any index of 0 or more means a preview segment is present in Segments.
                return this.NewSegmentPreviewIndex > -1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether context menu is allowed to be shown.
        /// </summary>
        public bool AllowShowContextMenu
        {
            get
            {
                // The context menu is offered only on a ThermalProfileSetup instance and only
                // while no preview is open.
                return !this.IsSegmentPreviewShown && this is ThermalProfileSetup;
            }
        }

        /// <summary>
        /// Gets or sets the Contextual Menu Segment
        /// </summary>
        public SegmentViewModel ContextMenuSegment
        {
            get
            {
                return this.m_contextMenuSegment;
            }

            set
            {
                if (value == this.m_contextMenuSegment)
                {
                    return;
                }

                this.m_contextMenuSegment = value;

                this.RaisePropertyChanged(() => this.ContextMenuSegment);
            }
        }

        /// <summary>
        /// Gets or sets Thermal Profile Setup Screen Model.
        /// </summary>
        public ThermalProfileSetupScreenModel ThermalProfileSetupScreenModel
        {
            get
            {
                return m_thermalProfileSetupScreenModel;
            }

            // Assigning a new model rebuilds the whole view: a runtime indicator is created from
            // the protocol, InitializeThermalProfile replaces Segments, and only then are
            // read-only flags and subscriptions applied to the new segment view models.
            set
            {
                if (value == this.m_thermalProfileSetupScreenModel)
                {
                    return;
                }

                this.m_thermalProfileSetupScreenModel = value;
                if (this.m_thermalProfileSetupScreenModel != null)
                {
                    // The runtime indicator is tied to this protocol instance and is used by run
                    // progress, pause and resume.
                    this.m_runtimeIndicator = new RuntimeIndicator(m_thermalProfileSetupScreenModel.ThermalProfileProtocol);
                }
                else
                {
                    this.m_runtimeIndicator = null;
                }

                // InitializeThermalProfile dereferences the screen model without a null check.
                this.InitializeThermalProfile();
                this.RaisePropertyChanged(() => this.IsMiniMode);
                this.RaisePropertyChanged(() => this.IsReadOnly);
                // Must follow InitializeThermalProfile because it walks the freshly built
                // Segments.
                this.SubscribeEventsForThermalProfileSetup();
                this.SubscribeEventsForAllSegments();
                this.RaisePropertyChanged(() => ThermalProfileSetupScreenModel);
            }
        }

        /// <summary>
        /// Gets or sets the Viewport Width
        /// </summary>
        public double ViewportWidth
        {
            get { return m_viewportWidth; }
            // A new viewport width triggers CalculatePlateauWidth, which in mini mode scales
            // plateaus to the viewport.
            set
            {
                if (value == m_viewportWidth)
                {
                    return;
                }

                this.m_viewportWidth = value;
                this.RaisePropertyChanged(() => this.ViewportWidth);
                CalculatePlateauWidth();
            }
        }

        /// <summary>
        /// Gets or sets the Plateau Width
        /// </summary>
        public double PlateauWidth
        {
            get
            {
                return m_plateauWidth;
            }
            // No equality check: every assignment pushes the width to the segments and recomputes
            // the last plateau's label margins.
            set
            {
                m_plateauWidth = value;
                this.RaisePropertyChanged(() => this.PlateauWidth);
                for (int i = 0; i < Segments.Count; i++)
                {
                    if (!Segments[i].IsNewSegment)
                    {
                        // Applied segments share one width; a preview segment gets its own width
                        // from its interval count, for example 6 intervals give (150 / 6) * 2 =
                        // 50.
                        Segments[i].PlateauWidth = m_plateauWidth;
                    }
                    else if (Segments[i].TotalIntervals > 0)
                    {
                        Segments[i].PlateauWidth = ((double)MAX_TOTALPLATEAU / Segments[i].TotalIntervals) * 2;
                    }

                    // The margin adjustment runs only on the last segment, so the returns below
                    // end the setter after every segment already has its width.
                    if (i == Segments.Count - 1)
                    {
                        if (this.IsReadOnly)
                        {
                            return;
                        }
                        int lastPlateauIndex = Segments[i].Plateaus.Count;
                        if (lastPlateauIndex == 0)
                        {
                            return;
                        }
                        PlateauViewModel lastPlateau = Segments[i].Plateaus[lastPlateauIndex - 1];
                        // When the space left after the last plateau is less than 24 in either
                        // direction, the duration and temperature spinners are pulled left by that
                        // gap on top of their defaults. With a gap of 14, duration gets -24 + 14 -
                        // 24 = -34 and temperature -11 + 14 - 11 = -8.
                        double lastPlateauMargin = CalculateLastSegmentGap();
                        if (lastPlateauMargin < 24 && lastPlateauMargin > -24)
                        {
                            // The plateau shifted last time is restored to the default -24 / -11
                            // margins first, because the last plateau may have changed since then.
                            if (m_lastPlateau != null)
                            {
                                m_lastPlateau.DurationNumericUpDownMargin = new Thickness(-24, 0, 0, 0);
                                m_lastPlateau.TemperatureNumericUpDownMargin = new Thickness(-11, 0, 0, 0);
                            }
                            double newDurationMargin = -24 + lastPlateauMargin + (-24);
                            double newTempMargin = -11 + lastPlateauMargin + (-11);
                            lastPlateau.DurationNumericUpDownMargin = new Thickness(newDurationMargin, 0, 0, 0);
                            lastPlateau.TemperatureNumericUpDownMargin = new Thickness(newTempMargin, 0, 0, 0);
                            m_lastPlateau = lastPlateau;
                        }
                        else
                        {
                            // Outside the window the current last plateau keeps the default
                            // margins.
                            lastPlateau.DurationNumericUpDownMargin = new Thickness(-24, 0, 0, 0);
                            lastPlateau.TemperatureNumericUpDownMargin = new Thickness(-11, 0, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected segment
        /// </summary>   
        public SegmentViewModel SelectedSegment
        {
            get
            {
                return m_selectedSegment;
            }
            // No equality check: assigning the current segment deselects and reselects it, and
            // only one segment has IsSelected true at a time through this property.
            set
            {
                if (m_selectedSegment != null)
                    m_selectedSegment.IsSelected = false;
                
                this.m_selectedSegment = value;
                this.RaisePropertyChanged(() => this.SelectedSegment);

                if (m_selectedSegment != null)
                {
                    m_selectedSegment.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Event Aggregator which needs to be injected.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Gets or sets the horizontal offset position of the ScrollViewer holding the ItemsControl. 
        /// This is needed to position the AddSegment Glyphs accordingly.
        /// </summary>
        public double ScrollViewerHorizontalOffset
        {
            get
            {
                return this.m_scrollViewerHorizontalOffset;
            }

            set
            {
                if (value == this.m_scrollViewerHorizontalOffset)
                {
                    return;
                }

                this.m_scrollViewerHorizontalOffset = value;
                this.RaisePropertyChanged(() => this.ScrollViewerHorizontalOffset);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add left segment should be shown.
        /// </summary>
        public bool IsAddLeftSegmentShown
        {
            get
            {
                return this.m_isAddLeftSegmentShown;
            }

            set
            {
                if (value == this.m_isAddLeftSegmentShown)
                {
                    return;
                }

                // Add-segment glyphs are meaningless with no segments, so a request to show one is
                // stored as false; IsAddRightSegmentShown follows the same rule.
                if (Segments.Count == 0)
                {
                    this.m_isAddLeftSegmentShown = false;
                }
                else
                {
                    this.m_isAddLeftSegmentShown = value;
                }

                this.RaisePropertyChanged(() => this.IsAddLeftSegmentShown);
            }
        }

        /// <summary>
        /// Gets or sets the add left commit segment button margin
        /// </summary>
        public Thickness AddLeftSegmentMargin
        {
            get
            {
                return this.m_addLeftSegmentMargin;
            }

            set
            {
                if (value == this.m_addLeftSegmentMargin)
                {
                    return;
                }

                this.m_addLeftSegmentMargin = value;
                this.RaisePropertyChanged(() => this.AddLeftSegmentMargin);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add right segment should be shown
        /// </summary>
        public bool IsAddRightSegmentShown
        {
            get
            {
                return this.m_isAddRightSegmentShown;
            }

            set
            {
                if (value == this.m_isAddRightSegmentShown)
                {
                    return;
                }

                if (Segments.Count == 0)
                {
                    this.m_isAddRightSegmentShown = false;
                }
                else
                {
                    this.m_isAddRightSegmentShown = value;
                }

                this.RaisePropertyChanged(() => this.IsAddRightSegmentShown);
            }
        }

        /// <summary>
        /// Gets or sets the add right commit segment button margin.
        /// </summary>
        public Thickness AddRightSegmentMargin
        {
            get
            {
                return this.m_addRightSegmentMargin;
            }

            set
            {
                if (value == this.m_addRightSegmentMargin)
                {
                    return;
                }

                this.m_addRightSegmentMargin = value;
                this.RaisePropertyChanged(() => this.AddRightSegmentMargin);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return m_isReadOnly;
            }
            // Outside mini mode, becoming read-only removes any open preview, and the read-only
            // flag is re-applied to every segment and plateau with plateau selection hooked or
            // unhooked to match.
            set
            {
                if (value == m_isReadOnly)
                {
                    return;
                }
                m_isReadOnly = value;
                // In mini mode the stored value is forced back to true, yet the change
                // notification below is still raised.
                if (m_isMiniMode)
                {
                    m_isReadOnly = true;
                }
                else
                {
                    this.RemoveNewSegmentPreview_IfTPIsReadOnly();
                    this.SubscribeEventsForThermalProfileSetup();
                }
                RaisePropertyChanged(() => IsReadOnly);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this control is in run mode or still in edit mode.
        /// </summary>
        public bool IsMiniMode
        {
            get
            {
                return m_isMiniMode;
            }
            // The flag is pushed to every segment view model. Entering mini mode with at most one
            // data collection interval in the protocol also forces read-only; that check reads the
            // screen model only when IsMiniMode is true.
            set
            {
                m_isMiniMode = value;
                RaisePropertyChanged(() => IsMiniMode);
                foreach (SegmentViewModel vm in Segments)
                {
                    vm.IsMiniMode = value;
                }

                if (IsMiniMode && m_thermalProfileSetupScreenModel.ThermalProfileProtocol.GetDataCollectionIntervals().Data.Count <= 1 && !m_isReadOnly)
                {
                    IsReadOnly = true;
                }
            }
        }

        public bool IsResizePlateauWidthToExport
        {
            get
            {
                return m_isResizePlateauWidthToExport;
            }
            // Turning this on immediately recomputes PlateauWidth with the export formula; turning
            // it off leaves the current width unchanged.
            set
            {
                m_isResizePlateauWidthToExport = value;
                if(m_isResizePlateauWidthToExport)
                {
                    CalculatePlateauWidthForImageExport();
                }
            }

        }

        /// <summary>
        /// Gets or sets the collection of the segments on Thermal Profile Setup.
        /// </summary>
        public ObservableCollection<SegmentViewModel> Segments
        {
            get
            {
                return this.m_segments;
            }

            // The setter detaches the old collection handler and every protocol segment's handler,
            // then attaches both to the new collection and to all segment models of the current
            // protocol, so each segment model ends up with one
            // HandleSegmentModel_CollectionChanged subscription; the screen model must be set
            // before a new collection is assigned.
            set
            {
                if (this.m_segments != null && this.m_segments.Count > 0)
                {
                    Segments.CollectionChanged -= HandleSegments_CollectionChanged;
                }

                if (this.m_thermalProfileSetupScreenModel != null && this.m_thermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    foreach (ThermalProfileProtocolSegment segment in m_thermalProfileSetupScreenModel.ThermalProfileProtocol)
                    {
                        segment.CollectionChanged -= HandleSegmentModel_CollectionChanged;
                    }
                }

                if (value == this.m_segments)
                {
                    return;
                }
                this.m_segments = value;
                this.RaisePropertyChanged(() => this.Segments);
                Segments.CollectionChanged += new NotifyCollectionChangedEventHandler(HandleSegments_CollectionChanged);
                foreach (ThermalProfileProtocolSegment segment in m_thermalProfileSetupScreenModel.ThermalProfileProtocol)
                {
                    segment.CollectionChanged += HandleSegmentModel_CollectionChanged;
                }
                // Widths are recomputed because the new collection may hold a different number of
                // intervals.
                CalculatePlateauWidth();

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view should display the selected border. 
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (value == m_isSelected)
                {
                    return;
                }
                m_isSelected = value;
                this.RaisePropertyChanged(() => this.IsSelected);

            }
        }

        public bool IsRunStarted
        {
            get
            {
                return m_isRunning;
            }
            // Stopping a run also hides the second ball; the ball's visibility is re-announced in
            // both directions.
            set
            {
                if (value == m_isRunning)
                {
                    return;
                }

                if (!value)
                {
                    IsBallTwoVisible = false;
                }

                m_isRunning = value;
                this.RaisePropertyChanged(() => this.IsRunStarted);
                this.RaisePropertyChanged(() => this.IsBallTwoVisible);

            }
        }

        /// <summary>
        ///  Gets the segment number of the segment.tennisBall is currently loacated in.
        /// </summary>
        public int CurrentRunSegmentNumber
        {
            get
            {
                return m_currentRunSegmentNumber;
            }
            set
            {
                if (value == m_currentRunSegmentNumber)
                {
                    return;
                }
                m_currentRunSegmentNumber = value;
                this.RaisePropertyChanged(() => this.CurrentRunSegmentNumber);
            }
        }

        /// <summary>
        /// The real time temperature.
        /// </summary>

        public double CurrentRunTemperature
        {
            get
            {
                return m_currentRunTemperature;
            }
            set
            {
                if (value == m_currentRunTemperature)
                {
                    return;
                }
                m_currentRunTemperature = value;
                this.RaisePropertyChanged(() => this.CurrentRunTemperature);
            }
        }

        /// <summary>
        /// Gets the number of the totaL datacollection intervals from the thermal profile model.
        /// </summary>
        public int TotalIntervalsInThermalProfileModel
        {
            get
            {
                // Returns 0 when no model is loaded, and the width calculations use that 0 to skip
                // their divisions.
                if (m_thermalProfileSetupScreenModel != null && m_thermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    return m_thermalProfileSetupScreenModel.ThermalProfileProtocol.TotalIntervalCount;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The tennis ball point on the thermal profile.
        /// </summary>
        public Point TennisBallPoint
        {
            get
            {
                return m_tennisBallPoint;
            }
            set
            {
                if (m_tennisBallPoint == value)
                {
                    return;
                }

                m_tennisBallPoint = value;
                this.RaisePropertyChanged(() => this.TennisBallPoint);
            }
        }

        /// <summary>
        /// The tennis ball point on the thermal profile.
        /// </summary>
        public Point TennisBallPoint1
        {
            get
            {
                return m_tennisBallPoint1;
            }
            set
            {
                if (m_tennisBallPoint1 == value)
                {
                    return;
                }

                m_tennisBallPoint1 = value;
                this.RaisePropertyChanged(() => this.TennisBallPoint1);
            }
        }

        /// <summary>
        /// No equality check; every assignment raises a change notification.
        /// </summary>
        public bool IsBallTwoVisible
        {
            get
            {
                return m_isBallTwoVisible;
            }
            set
            {
                m_isBallTwoVisible = value;
                this.RaisePropertyChanged(() => this.IsBallTwoVisible);
            }
        }

        /// <summary>
        /// Hidden when no plate is loaded and for experiments whose original protocol type is
        /// qualification test results.
        /// </summary>
        public bool IsRestoreDefaultTPVisible
        {
            get
            {
                if(m_plateRunScreenSetModel == null)
                {
                    return false;
                }
                return m_plateRunScreenSetModel.OriginalProtocolType != ProtocolType.QualificationTestResults;
            }
        }

        public bool ScrollBarVisible { get; set; }

        /// <summary>
        /// The six grid-selection flags below are cleared together by
        /// ResetThermalProfileSegmentSelections.
        /// </summary>
        public bool IsRtStepGridSelectionVisible
        {
            get
            {
                return m_isRtStepGridSelectionVisible;
            }

            set
            {
                if (value == m_isRtStepGridSelectionVisible)
                {
                    return;
                }

                this.m_isRtStepGridSelectionVisible = value;
                this.RaisePropertyChanged(() => this.IsRtStepGridSelectionVisible);
            }
        }

        public bool IsUDGGridSelectionVisible
        {
            get
            {
                return m_isUDGGridSelectionVisible;
            }

            set
            {
                if (value == m_isUDGGridSelectionVisible)
                {
                    return;
                }

                this.m_isUDGGridSelectionVisible = value;
                this.RaisePropertyChanged(() => this.IsUDGGridSelectionVisible);
            }
        }

        public bool IsPreAmpGridSelectionVisible
        {
            get
            {
                return m_isPreAmpGridSelectionVisible;
            }

            set
            {
                if (value == m_isPreAmpGridSelectionVisible)
                {
                    return;
                }

                this.m_isPreAmpGridSelectionVisible = value;
                this.RaisePropertyChanged(() => this.IsPreAmpGridSelectionVisible);
            }
        }

        public bool IsAmp2StepGridSelectionVisible
        {
            get
            {
                return m_isAmp2StepGridSelectionVisible;
            }

            set
            {
                if (value == m_isAmp2StepGridSelectionVisible)
                {
                    return;
                }

                this.m_isAmp2StepGridSelectionVisible = value;
                this.RaisePropertyChanged(() => this.IsAmp2StepGridSelectionVisible);
            }
        }

        public bool IsAmp3StepGridSelectionVisible
        {
            get
            {
                return m_isAmp3StepGridSelectionVisible;
            }

            set
            {
                if (value == m_isAmp3StepGridSelectionVisible)
                {
                    return;
                }

                this.m_isAmp3StepGridSelectionVisible = value;
                this.RaisePropertyChanged(() => this.IsAmp3StepGridSelectionVisible);
            }
        }

        public bool IsMeltGridSelectionVisible
        {
            get
            {
                return m_isMeltGridSelectionVisible;
            }

            set
            {
                if (value == m_isMeltGridSelectionVisible)
                {
                    return;
                }

                this.m_isMeltGridSelectionVisible = value;
                this.RaisePropertyChanged(() => this.IsMeltGridSelectionVisible);
            }
        }

        /// <summary>
        /// Gets or sets the thermal profile list.
        /// </summary>
        public ObservableCollection<string> ThermalProfileList
        {
            get
            {
                return this.m_thermalProfileList;
            }

            set
            {
                if (value == this.m_thermalProfileList)
                {
                    return;
                }
                this.m_thermalProfileList = value;
                this.RaisePropertyChanged(() => this.ThermalProfileList);
            }
        }

        /// <summary>
        /// Supplied by the view; a result of No cancels adding the melt segment in
        /// CreateNewSegmentModel and HandleSegmentVM_ApplyNewSegment.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowAddRemoveMeltSegmentWarningMessage { get; set; }

        /// <summary>
        /// Supplied by the view and invoked by ShowChangeMeltSegmentMessage for experiments whose
        /// original protocol type is HRM.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowChangeMeltSegmentWarningMessage { get; set; }

        /// <summary>
        /// Set to true whenever the profile is rebuilt or this instance is created with a key,
        /// marking the report image as outdated.
        /// </summary>
        public bool IsModified_Report { get; set; }
        public int DurationInSeconds { get; set; }

        /// <summary>
        /// Reads ContextMenuSegment without a null check, so it may be evaluated only while a
        /// context-menu segment is set.
        /// </summary>
        public bool IsTouchdownSettingsVisible
        {
            get
            {
                return ContextMenuSegment.SegmentType == SegmentType.Amplification;
            }
        }

        #endregion

        #region Implementation of Commands

        /// <summary>
        /// If the last selected plateau lies in another segment, it is deselected and forgotten;
        /// otherwise AddPlateau, which prefers the selected plateau's segment, would insert into
        /// that other segment instead of the one the menu was opened on.
        /// </summary>
        public void ContextMenuOpened()
        {
            ContextMenuIsOpened = true;
            if(m_lastSelectedPlateau != null)
            {
                if(m_lastSelectedPlateau.IsSelected && m_lastSelectedPlateau.ParentSegment != ContextMenuSegment)
                {
                    m_lastSelectedPlateau.IsSelected = false;
                    m_lastSelectedPlateau = null;
                }
            }
        }

        /// <summary>
        /// Widens plateaus so the whole profile fits twice the viewport width for export. With
        /// viewport 800, 10 intervals and 2 segments: extra margin (4 + 2) / 10 * 2 = 1.2, width 2
        /// * 800 / 10 + 1.2 - 4 = 157.2.
        /// </summary>
        private void CalculatePlateauWidthForImageExport()
        {
            // Check for empty controls & divide by zero
            if (Segments != null && TotalIntervalsInThermalProfileModel > 0)
            {
                double extraMargin = (4.0 + m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount) / TotalIntervalsInThermalProfileModel * 2;

                PlateauWidth = ((2 * (ViewportWidth) / TotalIntervalsInThermalProfileModel) + extraMargin - 4);
            }
        }
        #endregion
        
        /// <summary>
        /// Supplied by the view; true means the ramp mode dialog was confirmed.
        /// </summary>
        public Func<bool> OpenRampModeDialogBox { get; set; }

        /// <summary>
        /// Counts plateaus of every view model in Segments, so a preview segment's plateaus are
        /// included.
        /// </summary>
        public int TotalPlateauInThermalProfile()
        {
            int count = 0;
            foreach (SegmentViewModel segment in m_segments)
            {
                count += segment.Plateaus.Count;
            }
            return count;
        }

        public bool PlateauWithinLimitToExportImage()
        {
            if (this.TotalPlateauInThermalProfile() > MAX_LIMIT_PLATEAU_EXPORT_IMAGE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the requested number to the current plateau total; 150 existing plus 1 gives 151
        /// and returns true, while 150 plus 0 returns false.
        /// </summary>
        public bool ExceedTotalPlateauLimit(short addPlateau)
        {
            int count = 0;
            count = count + addPlateau;
            foreach (SegmentViewModel segment in m_segments)
            {
                count += segment.Plateaus.Count;
            }
            if (count > MAX_TOTALPLATEAU)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the addition is blocked, after showing a warning if the view provided
        /// ShowMessageBoxAction.
        /// </summary>
        public bool PlateauLimitCheck(short addPlateau)
        {
            if (ExceedTotalPlateauLimit(addPlateau))
            {
                if (ShowMessageBoxAction != null)
                {
                    ShowMessageBoxAction.Invoke(string.Format(LocalizationManager.GetLocalizedString("TotalPlateau150")), LocalizationManager.GetLocalizedString("UnableToAddPlateau"),MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a default plateau to the protocol model only; the matching PlateauViewModel is
        /// created afterwards by HandleSegmentModel_CollectionChanged when the segment model
        /// reports the insert.
        /// </summary>
        public void AddPlateau(SegmentViewModel selectedSegment)
        {
            if (PlateauLimitCheck(1))
            {
                return;
            }

            int addPlateauAfterIndex = 0;
            // A selected plateau overrides the passed segment, and the new plateau goes right
            // after it; a selected plateau at index 2 gives insertion index 3. Without a selection
            // index 0 is passed.
            if (m_lastSelectedPlateau != null)
            {
                selectedSegment = m_lastSelectedPlateau.ParentSegment;
                addPlateauAfterIndex = selectedSegment.Plateaus.IndexOf(m_lastSelectedPlateau) + 1;
            }
            DebugStr = addPlateauAfterIndex.ToString();

            ThermalProfileProtocolSegment selectedSegmentModel = null;
            int index = Segments.IndexOf(selectedSegment);
            if (index >= 0)
            {
                // Segments may contain the preview, so a view index past the preview is reduced by
                // one to reach the protocol index; with the preview at 1, view index 3 maps to
                // model segment 2.
                if (m_newSegmentPreviewIndex != -1 && m_newSegmentPreviewIndex < index)
                {
                    index--;
                }
                if (index >= 0)
                {
                    selectedSegmentModel = m_thermalProfileSetupScreenModel.ThermalProfileProtocol[index] as ThermalProfileProtocolSegment;
                }
            }

            // Fewer than 40 intervals means fewer than 20 plateaus, since each plateau is paired
            // with a ramp.
            if (selectedSegmentModel != null && selectedSegmentModel.IntervalCount < 40)
            {
                // Default plateau is 25 degrees for 30 seconds; melt segments get 40 degrees
                // instead.
                ThermalProfileProtocolPlateau plateau = new ThermalProfileProtocolPlateau { LeftTemperature = 25, RightTemperature = 25, DurationInSeconds = 30 };
                if (selectedSegmentModel.SegmentType == SegmentType.Melt)
                {
                    plateau.LeftTemperature = 40;
                    plateau.RightTemperature = 40;
                    plateau.DurationInSeconds = 30;
                }

                selectedSegmentModel.InsertPlateauAndRamp(addPlateauAfterIndex, plateau);
            }
        }

        /// <summary>
        /// Adds a template segment at the front of the protocol; HandleThermalProfileChanged then
        /// creates its view model. A segment type unknown to GetNewSegmentModel adds nothing.
        /// </summary>
        public void CreateNewSegmentModel(string segmentType)
        {
            ProtocolType currentProtocolType = m_plateRunScreenSetModel.CurrentProtocolType;
            if (segmentType == "Melt")
            {
                if (currentProtocolType == ProtocolType.RealTimeMelt
                    || currentProtocolType == ProtocolType.QuantitativePCR
                    || currentProtocolType == ProtocolType.EndPoint)
                {
                    // Adding a melt to a real-time melt, quantitative PCR or end-point experiment
                    // asks for confirmation, except for experiments originally of the
                    // qualification test results type or when the view supplied no prompt.
                    if (this.ShowAddRemoveMeltSegmentWarningMessage != null && m_plateRunScreenSetModel.OriginalProtocolType != ProtocolType.QualificationTestResults)
                    {
                        MessageBoxCustomResult viewResult = this.ShowAddRemoveMeltSegmentWarningMessage.Invoke(
                            string.Format(LocalizationManager.GetLocalizedString("AddMeltSegmentWarningMessage"), ExperimentInfoUtil.GetExperimentType(currentProtocolType)),
                            LocalizationManager.GetLocalizedString("AddMeltSegment"),
                            MessageBoxCustomButton.YesNo,
                            MessageBoxCustomIcon.Question);

                        if (viewResult == MessageBoxCustomResult.No)
                        {
                            return;
                        }
                    }
                }
            }

            ThermalProfileProtocolSegment selectedSegmentModel = this.GetNewSegmentModel(segmentType);
            if (selectedSegmentModel != null)
            {
                this.m_thermalProfileSetupScreenModel.AddSegment(0, selectedSegmentModel);
            }
        }

        /// <summary>
        /// Counts segments in the protocol model, so a preview segment is never counted; returns 0
        /// when no screen model is set.
        /// </summary>
        public int GetSegmentCount(SegmentType segmentType)
        {
            int count = 0;
            if(m_thermalProfileSetupScreenModel != null)
            {
                foreach (ThermalProfileProtocolSegment segment in m_thermalProfileSetupScreenModel.ThermalProfileProtocol)
                {
                    if(segment.SegmentType == segmentType)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Opens or moves the new-segment preview next to the given segment. The preview is a
        /// SegmentViewModel over an empty protocol segment, inserted into Segments only;
        /// HandleSegmentVM_ApplyNewSegment later replaces it with a real protocol segment.
        /// </summary>
        public void AddSegmentPreview(SegmentViewModel selectedSegment, AddSegmentDirection direction)
        {
            if (selectedSegment != null)
            {
                // Records in the experiment service that this experiment now shows a preview; the
                // limit branch below resets the entry to false.
                if (!m_experimentService.IsExperimentShowPreviewSegment.ContainsKey(Key))
                {
                    m_experimentService.IsExperimentShowPreviewSegment.Add(Key, true);
                }
                else
                {
                    m_experimentService.IsExperimentShowPreviewSegment[Key] = true;
                }

                if (m_thermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    // The 20-segment limit is checked against the protocol, so a preview already
                    // on screen does not count toward it.
                    if (m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount == MAX_SEGMENT_PER_THERMALPROFILE)
                    {
                        if (ShowMessageBoxAction != null)
                        {
                            ShowMessageBoxAction.Invoke(LocalizationManager.GetLocalizedString("Maximum20Segment"), LocalizationManager.GetLocalizedString("UnableToAddSegment"),
                                MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        }
                        m_experimentService.IsExperimentShowPreviewSegment[this.Key] = false;
                        return;
                    }
                    int index = Segments.IndexOf(selectedSegment);
                    int insertIndex = -1;
                    // Left inserts at the clicked segment's index, Right just after it; any other
                    // direction leaves -1 and nothing happens.
                    switch (direction)
                    {
                        case AddSegmentDirection.Left:
                            insertIndex = index;
                            break;

                        case AddSegmentDirection.Right:
                            insertIndex = index + 1;
                            break;
                    }

                    if (insertIndex != -1)
                    {
                        // An existing preview is moved rather than duplicated. Because the preview
                        // itself occupies a slot, targets after it are reduced by one: with
                        // Segments A, P, B, C and the preview at 1, Right on C gives 4, reduced to
                        // 3, and Move(1, 3) yields A, B, C, P.
                        if (m_newSegmentPreviewIndex > -1)
                        {
                            if (insertIndex > m_newSegmentPreviewIndex)
                            {
                                insertIndex--;
                            }
                            // Asking for the position the preview already occupies only reselects
                            // it.
                            if (m_newSegmentPreviewIndex == insertIndex)
                            {
                                this.SelectedSegment = Segments[insertIndex];
                                return;
                            }
                            else
                            {
                                Segments.Move(m_newSegmentPreviewIndex, insertIndex);
                            }
                        }
                        else
                        {
                            ThermalProfileProtocolSegment segmentModel = null;
                            RampModeSettingViewModel rampModeSettingViewModel = null;
                            // A ramp mode settings model is created when the clicked neighbour is
                            // a melt segment, not according to the new segment's type, which is
                            // still unknown.
                            switch (selectedSegment.SegmentType)
                            {             
                                case SegmentType.Melt:
                                    rampModeSettingViewModel = new RampModeSettingViewModel();
                                    break;

                                default:
                                    break;
                            }

                            segmentModel = new ThermalProfileProtocolSegment();
                            SegmentViewModel segmentViewModel = new SegmentViewModel(segmentModel, this.Type, insertIndex,
                            ItemControlIndexer.Middle, m_eventAggregator, false) { IsNewSegment = true };
                            if (rampModeSettingViewModel != null)
                            {
                                segmentViewModel.RampModeSettingViewModel = rampModeSettingViewModel;
                            }
                            // Only these three handlers are attached to the preview;
                            // UnsubscribeSegmentViewModelEvents removes them again.
                            segmentViewModel.OpenRampModeDialog += Handle_OpenRampModeSettingsChanged;
                            segmentViewModel.PreviewChanged += HandleSegment_PreviewChanged;
                            segmentViewModel.ApplyNewSegment += HandleSegmentVM_ApplyNewSegment;

                            segmentViewModel.Name = LocalizationManager.GetLocalizedString("NewSegment");
                            ApplyLimitCheck(segmentViewModel);

                            // The insert runs HandleSegments_CollectionChanged, which marks the
                            // preview as the last segment and its left neighbour as middle.
                            Segments.Insert(insertIndex, segmentViewModel);
                            // ScrollThermalProfileAction is invoked without a null check, so the
                            // view must set it before previews are added.
                            ScrollThermalProfileAction.Invoke(direction);
                        }
                        // Setting the index disables every other segment through
                        // ToggleBlurSegment, then the preview is selected.
                        this.NewSegmentPreviewIndex = insertIndex;
                        this.SelectedSegment = Segments[insertIndex];
                    }
                }
            }
        }

        /// <summary>
        /// Returns the profile to its pre-run look. Left temperatures are re-chained from 25
        /// degrees, each segment's left edge taking the previous segment's right temperature, and
        /// each segment's cycle count comes from instrument data when data exists or 0 otherwise.
        /// </summary>
        public void ResetRunInfo()
        {
            double leftTempatureOfCurrentSegment = 0;
            IsRunStarted = false;
            Point zeroPoint = new Point(0.0, 0.0);
            TennisBallPoint = zeroPoint;
            TennisBallPoint1 = zeroPoint;
            m_currentRunCycle = 0;
            CurrentRunSegmentNumber = 0;
            CurrentRunTemperature = 0;
            if (m_runtimeIndicator != null)
            {
                m_runtimeIndicator.ResetRuntimeIndicator();
            }

            for (int i = 0; i < Segments.Count; i++)
            {
                if (i == 0)
                {
                    Segments[i].SetSegmentLeftTemperature(25.0);
                }
                else
                {
                    leftTempatureOfCurrentSegment = Segments[i - 1].GetSegmentRightTemperature();
                    Segments[i].SetSegmentLeftTemperature(leftTempatureOfCurrentSegment);
                }
                Segments[i].UpdateAllPlateaus();
                // Reads the plate model without a null check, so with segments present the plate
                // model must be loaded.
                if (m_plateRunScreenSetModel.PlateRunInstrumentData != null && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                {
                    Segments[i].UpdateCurrentRunCycle(this.GetSegmentLastCycle(i));
                }
                else
                {
                    Segments[i].UpdateCurrentRunCycle(0);
                }
                Segments[i].ResetSegmentViewFillArea();
                Segments[i].ResetCurrentRunSegmentViewFillArea();
            }
        }

        /// <summary>
        /// Moves the progress ball to the element the instrument reports. SegmentNumber is used
        /// directly as a Segments index, so earlier segments are marked as having run all requested
        /// cycles, the current segment shows CycleNumber + 1, and the ball's X is offset by the
        /// widths of all earlier segments.
        /// </summary>
        public void UpdateThermalProfileRunProgress(IThermalCyclingStatus ThermalProfileStatus)
        {
            Point ballCurrentPoint;
            double plateauElapsedTime = 0.0;
            IsRunStarted = true;

            SegmentViewModel segment = this.Segments[ThermalProfileStatus.SegmentNumber];
            this.CurrentRunTemperature = ThermalProfileStatus.AverageTemperature;

            //updating cycles for segments to corresponding values before current runSegment.
            for (int i = 0; i < ThermalProfileStatus.SegmentNumber; i++)
            {
                this.Segments[i].UpdateCurrentRunCycle(this.Segments[i].NumberOfCyclesRequested);
            }

            segment.UpdateCurrentRunCycle(ThermalProfileStatus.CycleNumber + 1); //Cycle number starting with 0.

            //Link temperature handling end temp of previous surment and first element temp of current segment.
            AdjustTemperatureLink(ThermalProfileStatus.SegmentNumber, ThermalProfileStatus.CycleNumber);

            // With earlier segments 120 and 80 wide and a segment-local X of 30, the ball is drawn
            // at 230.
            double simpleView_PreviousSegmentsActualWidth = 0;
            for (int i = 0; i < ThermalProfileStatus.SegmentNumber; i++)
            {
                simpleView_PreviousSegmentsActualWidth += Segments[i].ActualWidth;
            }

            if (ThermalProfileStatus.SegmentElementType == SegmentElement.Plateau)
            {
                // On a plateau the runtime indicator supplies the elapsed time, so the plateau
                // branch requires m_runtimeIndicator to be set.
                plateauElapsedTime = m_runtimeIndicator.GetPlateauElapsedTime(ThermalProfileStatus.SegmentNumber,
                    ThermalProfileStatus.SegmentElementNumber, ThermalProfileStatus.SegmentElementType, ThermalProfileStatus.AverageTemperature, ThermalProfileStatus.CycleNumber);

                ballCurrentPoint = segment.GetCurrentPlateauPoint(ThermalProfileStatus.SegmentElementNumber, ThermalProfileStatus.AverageTemperature, plateauElapsedTime);

                ballCurrentPoint.X = ballCurrentPoint.X + simpleView_PreviousSegmentsActualWidth;
                TennisBallPoint = ballCurrentPoint;
                // Near the left edge a second ball is drawn 1.5 right and 1.1 down from the first;
                // further right it is hidden.
                if (ballCurrentPoint.X < 50.0)
                {
                    IsBallTwoVisible = true;
                    ballCurrentPoint.X = ballCurrentPoint.X + 1.5;
                    ballCurrentPoint.Y = ballCurrentPoint.Y + 1.1;
                    TennisBallPoint1 = ballCurrentPoint;
                }
                else
                {
                    IsBallTwoVisible = false;
                }
            }
            else
            {
                ballCurrentPoint = segment.GetCurrentRampPoint(ThermalProfileStatus.SegmentElementNumber, ThermalProfileStatus.AverageTemperature);

                // A ramp point of (0, 0) is treated as no position, and the update stops before
                // the progress region is touched.
                if (ballCurrentPoint.X == 0 && ballCurrentPoint.Y == 0)
                {
                    return;
                }

                ballCurrentPoint.X = ballCurrentPoint.X + simpleView_PreviousSegmentsActualWidth;
                TennisBallPoint = ballCurrentPoint;
                if (ballCurrentPoint.X < 50.0)
                {
                    IsBallTwoVisible = true;
                    ballCurrentPoint.X = ballCurrentPoint.X + 1.5;
                    ballCurrentPoint.Y = ballCurrentPoint.Y + 1.1;
                    TennisBallPoint1 = ballCurrentPoint;
                }
                else
                {
                    IsBallTwoVisible = false;
                }
            }
            // Progress fill is updated after the ball, with the elapsed time left at 0 for ramps.
            this.UpdateTemperatureProgressRegion(ThermalProfileStatus.SegmentNumber, ThermalProfileStatus.SegmentElementNumber,
                ThermalProfileStatus.SegmentElementType, ThermalProfileStatus.CycleNumber, plateauElapsedTime,
                ThermalProfileStatus.AverageTemperature);
        }

        /// <summary>
        /// Calls the runtime indicator without a null check, while ResumeRun tolerates a missing
        /// indicator.
        /// </summary>
        public void PauseRun()
        {
            m_runtimeIndicator.PauseRuntimeIndicator();
        }

        public void ResumeRun()
        {
            if (m_runtimeIndicator != null)
            {
                m_runtimeIndicator.ResumeRuntimeIndicator();
            }
        }

        /// <summary>
        /// A new empty list replaces ThermalProfileList, which disables StartOver and Done.
        /// </summary>
        public void ResetThermalProfileSegmentSelections()
        {
            this.IsRtStepGridSelectionVisible = false;
            this.IsUDGGridSelectionVisible = false;
            this.IsPreAmpGridSelectionVisible = false;
            this.IsAmp2StepGridSelectionVisible = false;
            this.IsAmp3StepGridSelectionVisible = false;
            this.IsMeltGridSelectionVisible = false;
            this.ThermalProfileList = new ObservableCollection<string>();
        }

        /// <summary>
        /// Gets or sets the action to open the touchdown settings.
        /// </summary>
        public Func<bool> OpenTouchdownSettingsDialogBox { get; set; }

        /// <summary>
        /// The data-marker hooks below do nothing in this class, and the two lookups return null;
        /// derived views override them, and the collection handlers call them at the points noted
        /// on each.
        /// </summary>
        protected virtual MiniThermalProfileDataMarker GetDataMarkerInRemovedPlateau(SegmentType segmentType, int segmentIndex, int plateauIndex)
        {
            return null;
        }

        /// <summary>
        /// Called during plateau removal, first with null when the removed element was the analysis
        /// marker, then with the first marker found by GetDataMarkerInRemovedSegment.
        /// </summary>
        protected virtual void SelectFirstDataMarkerWhenRemovePlateau(SegmentType segmentType, MiniThermalProfileDataMarker dataMarker)
        {

        }

        /// <summary>
        /// Called at the end of InitializeThermalProfile, once Segments has been rebuilt.
        /// </summary>
        protected virtual void SelectDataMarkerByDefault()
        {

        }

        /// <summary>
        /// Called by ThermalProfileProtocolInterval_PropertyChanged when data collection is
        /// switched off on the interval of a currently selected marker.
        /// </summary>
        protected virtual void SelectFirstDataMarkerWhenEnabling(SegmentType segmentType)
        {

        }

        /// <summary>
        /// Called by ThermalProfileProtocolInterval_PropertyChanged for every other CollectionType
        /// change.
        /// </summary>
        protected virtual void SelectFirstDataMarkerWhenDisabling(SegmentType segmentType)
        {

        }

        /// <summary>
        /// Called after a segment view model is inserted, and twice after a move, once for each
        /// affected position.
        /// </summary>
        protected virtual void UpdateDataMarkerWhenAddSegment(SegmentType segmentType)
        {
            
        }

        /// <summary>
        /// Receives the segment's model index, without the preview, and the new plateau's index.
        /// </summary>
        protected virtual void UpdateDataMarkerWhenAddPlateau(SegmentType segmentType, int segmentIndex, int plateauIndex)
        {
            
        }

        /// <summary>
        /// Probed segment by segment during plateau removal until one returns a marker.
        /// </summary>
        protected virtual MiniThermalProfileDataMarker GetDataMarkerInRemovedSegment(int segmentIndex)
        {
            return null;
        }

        /// <summary>
        /// Called with the removed segment's type and the marker chosen after removal.
        /// </summary>
        protected virtual void UpdateDataMarkerInRemovedSegment(SegmentType segmentType, MiniThermalProfileDataMarker dataMarker)
        {
            
        }

        /// <summary>
        /// Receives a model segment index; DataMarkerSelectionChanged removes the preview offset
        /// before calling it.
        /// </summary>
        protected virtual void UpdateDataMarkerSelection(int segmentViewModelIndex, MiniThermalProfileDataMarker dataMarker)
        {
         
        }

        /// <summary>
        /// Fills marker slot 0 or 1. A segment or element number of -1, or a segment past the end
        /// of Segments, clears the slot; otherwise the slot records the position, element type and
        /// protocol segment. The element number is not checked against the plateau count.
        /// </summary>
        protected void SelectDataMarker(int index, int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType)
        {
            if (segmentNumber == -1 || segmentElementNumber == -1)
            {
                SelectedDataMarker[index].IsSelected = false;
                SelectedDataMarker[index].Title = string.Empty;
            }
            else if (segmentNumber >= Segments.Count)
            {
                SelectedDataMarker[index].IsSelected = false;
                SelectedDataMarker[index].Title = string.Empty;
            }
            else
            {
                SelectedDataMarker[index].IsSelected = true;
                SelectedDataMarker[index].SegmentNumber = segmentNumber;
                SelectedDataMarker[index].SegmentElementIndex = segmentElementNumber;
                SelectedDataMarker[index].SegmentElementType = segmentElementType;
                SelectedDataMarker[index].ThermalProfileProtocolSegment = Segments[segmentNumber].ThermalProfileProtocolSegment;
            }

            RaisePropertyChanged(() => SelectedDataMarker);
        }

        /// <summary>
        /// Rebuilds both marker slots by scanning segments in order for the first selected ramp or
        /// plateau marker. Analysis views put the first match in a non-melt segment in slot 0; once
        /// slot 0 is filled, any later segment's match, melt or not, may fill slot 1, and a melt
        /// match fills slot 1 directly. Other views fill only slot 0 with the first match anywhere
        /// and stop there.
        /// </summary>
        protected void UpdateSelectedDataMarker()
        {
            PlateauViewModel plateau;
            int plateauIndex;
            SegmentElement plateauType;
            bool findFirstSelectedRampInMelt = false;
            bool findFirstSelectedPlateauInAmp = false;
            bool findFirstSelectedPlateauInMelt = false;
            // Fresh marker objects replace the old ones, so slots left unmatched end up
            // unselected.
            SelectedDataMarker[0] = new MiniThermalProfileDataMarker();
            SelectedDataMarker[1] = new MiniThermalProfileDataMarker();

            for (int i = 0; i < Segments.Count; i++)
            {
                if (findFirstSelectedRampInMelt)
                {
                    break;
                }

                switch (Type)
                {
                    case ThermalProfileType.Analysis:

                        if (Segments[i].SegmentType != SegmentType.Melt && !findFirstSelectedPlateauInAmp)
                        {
                            plateau = GetFirstSelectedDataMarkerInSegment(Segments[i], out plateauIndex, out plateauType);
                            if (plateau != null)
                            {
                                SelectDataMarker(0, i, plateauIndex, plateauType);
                                findFirstSelectedPlateauInAmp = true;
                            }
                        }
                        else if (!findFirstSelectedPlateauInMelt)
                        {
                            plateau = GetFirstSelectedDataMarkerInSegment(Segments[i], out plateauIndex, out plateauType);
                            if (plateau != null)
                            {
                                SelectDataMarker(1, i, plateauIndex, plateauType);
                                findFirstSelectedPlateauInMelt = true;
                            }
                        }
                        break;

                    default:

                        plateau = GetFirstSelectedDataMarkerInSegment(Segments[i], out plateauIndex, out plateauType);
                        if (plateau != null)
                        {
                            SelectDataMarker(0, i, plateauIndex, plateauType);
                            findFirstSelectedRampInMelt = true;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Forwards without a null check, unlike Segment_Scroll, so overriding views or the view
        /// must set WheelScrollThermalProfileAction first.
        /// </summary>
        protected virtual void ScrollThermalProfileHorizontalOffset(MouseWheelEventArgs e)
        {
            this.WheelScrollThermalProfileAction(e);
        }

        /// <summary>
        /// Called by the ThermalProfileSetupScreenModel setter after Segments has been rebuilt.
        /// </summary>
        protected virtual void SubscribeEventsForAllSegments()
        {
        }

        /// <summary>
        /// Called for each view model added to Segments.
        /// </summary>
        protected virtual void SubscribeEventsForSegment(SegmentViewModel segment)
        {
        }

        /// <summary>
        /// Called for each view model removed from Segments.
        /// </summary>
        protected virtual void UnsubscribeEventsForSegment(SegmentViewModel segment)
        {
        }

        /// <summary>
        /// Publishes the selected experiment's key from the experiment service, not this instance's
        /// Key.
        /// </summary>
        public void OnImportThermalProfileSetupCommand()
        {
            this.m_eventAggregator.GetEvent<ImportThermalProfileSetupEvent>().Publish(this.m_experimentService.SelectedExperimentKey);
        }

        /// <summary>
        /// Removes segment 0 until the protocol is empty; each removal raises
        /// ThermalProfileChanged, so HandleThermalProfileChanged removes the matching view model.
        /// ClosingExperimentKey is set only for the duration of the removals, as
        /// DisposePreviewSegmentModel also does.
        /// </summary>
        protected virtual void OnResetThermalProfileCommand()
        {
            this.m_experimentService.ClosingExperimentKey = this.Key;
            while(m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount > 0)
            {
                m_thermalProfileSetupScreenModel.RemoveSegment(0);
            }
            this.m_experimentService.ClosingExperimentKey = null;
            ResetThermalProfileSegmentSelections();
            this.m_eventAggregator.GetEvent<ResetThermalProfileEvent>().Publish(this.Key);
        }

        /// <summary>
        /// For HRM melt segments only: ignoring melt analysis disables and unchecks each plateau's
        /// melt marker, otherwise the grey ramp marker is reset. Nothing happens without analysis
        /// criteria.
        /// </summary>
        private void UpdateDataMarkerStatus()
        {
            if (m_plateRunScreenSetModel != null &&
                m_plateRunScreenSetModel.AnalysisScreenModel != null &&
                m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                foreach (SegmentViewModel segment in Segments)
                {
                    if (segment.ThermalProfileProtocolSegment.IsHRMMeltSegment)
                    {
                        foreach (PlateauViewModel plt in segment.Plateaus)
                        {
                            if (m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsIgnoreMeltAnalysis)
                            {
                                plt.DisableAndUncheckMeltDataMarker();
                            }
                            else
                            {
                                plt.ResetGrayRampDataMarker();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first plate, or null when the experiment is missing, not multi-plate or has
        /// no plates.
        /// </summary>
        private IPlateRunScreenSetModel GetPlateRunScreenSetModel()
        {
            MultiPlateRunScreenSetModel mpmodel =
                m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;

            if (mpmodel != null && mpmodel.PlateCount > 0)
                return mpmodel[0];

            return null;
        }


        /// <summary>
        /// Tears down the view side: segment view models are detached and Segments is cleared after
        /// removing its handler, so the clear does not run HandleSegments_CollectionChanged. Model
        /// handlers are removed, plateau and segment references dropped, and SelectedDataMarker
        /// becomes null until InitializeThermalProfile recreates it.
        /// </summary>
        protected virtual void UnsubscribeEvents()
        {
            if (Segments != null)
            {
                foreach (var svm in Segments)
                {
                    this.UnsubscribeSegmentViewModelEvents(svm);
                }
                Segments.CollectionChanged -= HandleSegments_CollectionChanged;
                Segments.Clear();
            }

            if (m_thermalProfileSetupScreenModel != null && m_thermalProfileSetupScreenModel.ThermalProfileProtocol != null)
            {
                foreach (ThermalProfileProtocolSegment segment in m_thermalProfileSetupScreenModel.ThermalProfileProtocol)
                {
                    segment.CollectionChanged -= HandleSegmentModel_CollectionChanged;
                }
                m_thermalProfileSetupScreenModel.ThermalProfileChanged -= HandleThermalProfileChanged;
            }

            this.m_lastPlateau = null;
            this.m_lastSelectedPlateau = null;
            this.m_selectedSegment = null;

            if (m_selectedDataMarker != null)
            {
                for (int i = 0; i < m_selectedDataMarker.Count; i++)
                {
                    m_selectedDataMarker[i].CleanUp();
                }

                m_selectedDataMarker.Clear();
                m_selectedDataMarker = null;
            }
        }

        /// <summary>
        /// Mirrors every handler attached in InitializeThermalProfile, HandleThermalProfileChanged,
        /// AddSegmentPreview, SubscribeEventsForThermalProfileSetup and the plateau add path;
        /// removing a handler that is not attached has no effect, so it is used on any segment.
        /// </summary>
        protected virtual void UnsubscribeSegmentViewModelEvents(SegmentViewModel vm)
        {
            vm.RampModeSettingChanged -= SegmentVM_RampModeSettingChanged;
            vm.DataMarkerSelectionChanged -= DataMarkerSelectionChanged;
            vm.OpenRampModeDialog -= Handle_OpenRampModeSettingsChanged;
            vm.SegmentWheelScroll -= Segment_Scroll;
            vm.PreviewChanged -= HandleSegment_PreviewChanged;
            vm.ApplyNewSegment -= HandleSegmentVM_ApplyNewSegment;
            if (vm.Plateaus != null)
            {
                foreach (var plt in vm.Plateaus)
                {
                    // Each plateau's ramp and plateau intervals were watched for CollectionType
                    // changes; these subscriptions live on the model intervals and must be removed
                    // here.
                    plt.RampDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged -=
                        ThermalProfileProtocolInterval_PropertyChanged;
                    plt.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged -=
                        ThermalProfileProtocolInterval_PropertyChanged;
                    plt.DataMarkerSelectionChanged -= vm.plateauViewModel_DataMarkerSelectionChanged;
                    plt.SelectedPlateauChanged -= HandlePlateauVM_SelectedPlateauChanged;
                    plt.UnsubscribeEventHandlers();
                }
            }
            vm.UnsubscribeEventHanlders();
        }
        /// <summary>
        /// Each token is unsubscribed and set to null, so a repeated call skips it; because the
        /// subscriptions keep strong references, this is what lets the event aggregator release
        /// this instance.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            if (this.m_eventAggregator != null)
            {
                if (m_experimentModelCreatedToken != null)
                {
                    this.m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Unsubscribe(this.m_experimentModelCreatedToken);
                    this.m_experimentModelCreatedToken = null;
                }
                if (m_reportImageAmountToken != null)
                {
                    this.m_eventAggregator.GetEvent<ReportImageAmountEvent>().Unsubscribe(this.m_reportImageAmountToken);
                    this.m_reportImageAmountToken = null;
                }
                if (m_unsubscribeEventAggregatorToken != null)
                {
                    this.m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(this.m_unsubscribeEventAggregatorToken);
                    this.m_unsubscribeEventAggregatorToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(this.m_unsubscribeEventHandlersToken);
                    this.m_unsubscribeEventHandlersToken = null;
                }

                if (m_importInstrumentDataChangedToken != null)
                {
                    this.m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(this.m_importInstrumentDataChangedToken);
                    this.m_importInstrumentDataChangedToken = null;
                }

                if (m_updateConvertedExperimentToken != null)
                {
                    this.m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(this.m_updateConvertedExperimentToken);
                    this.m_updateConvertedExperimentToken = null;
                }

                if (m_updateHasInstrumentDataChangedToken != null)
                {
                    this.m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Unsubscribe(this.m_updateHasInstrumentDataChangedToken);
                    this.m_updateHasInstrumentDataChangedToken = null;
                }

                if (m_amplificationCyclesChangeToken != null)
                {
                    this.m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Unsubscribe(this.m_amplificationCyclesChangeToken);
                    this.m_amplificationCyclesChangeToken = null;
                }
            }
        }

        /// <summary>
        /// Width left to the right of the last plateau. Intervals / 2 gives the plateau count, in
        /// integer division. With 10 intervals, width 100 and 2 segments: plateaus span 500; in a
        /// 520 viewport the gap is floor(520 - 500 - 6) = 14, and if plateaus overflow the viewport
        /// the gap is 0.
        /// </summary>
        private double CalculateLastSegmentGap()
        {
            int totalIntervals = this.TotalIntervalsInThermalProfileModel / 2;
            double extraMargin = 4 + m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount;
            double allPlateausWidth = totalIntervals * PlateauWidth;
            if (allPlateausWidth > ViewportWidth)
            {
                return 0;
            }
            else
            {
                return System.Math.Floor(ViewportWidth - allPlateausWidth - extraMargin);
            }
        }

        /// <summary>
        /// Recomputes plateau width from the interval count and assigns it through PlateauWidth,
        /// which pushes it to all segments. Mini mode scales to the viewport: 14 or more intervals
        /// give viewport / 5 plus the extra margin, fewer give 1.95 * viewport / intervals, for
        /// example 1.95 * 500 / 10 = 97.5. Editing mode uses a fixed width plus the margin.
        /// </summary>
        private void CalculatePlateauWidth()
        {
            // Check for empty controls & divide by zero
            if (Segments != null && TotalIntervalsInThermalProfileModel > 0)
            {
                // Extra margin per plateau; with 2 segments and 10 intervals it is (4 + 2) / 10 *
                // 2 = 1.2.
                double extraMargin =  (4.0 + m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount) / TotalIntervalsInThermalProfileModel * 2;

                if (IsMiniMode)
                {
                    if (TotalIntervalsInThermalProfileModel >= 14)
                        PlateauWidth = (ViewportWidth / 5) + extraMargin ;
                    else
                        PlateauWidth = 1.95 * ViewportWidth / TotalIntervalsInThermalProfileModel;
                }
                else
                    PlateauWidth = 95.40816326530614 + extraMargin;
            }
        }

        /// <summary>
        /// Applies the preview when the user confirms a type chosen through
        /// HandleSegment_PreviewChanged, which set m_previewNewSegmentModel. The preview view model
        /// is removed and the prepared model inserted into the protocol at the same position;
        /// HandleThermalProfileChanged then builds the real view model there.
        /// </summary>
        protected void HandleSegmentVM_ApplyNewSegment(SegmentViewModel segment)
        {
            if (m_previewNewSegmentModel != null)
            {
                // Passing 0 checks whether the current total, which already includes the preview's
                // plateaus, is over the limit.
                if (PlateauLimitCheck(0))
                {
                    return;
                }
                if (m_thermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    // HotStart, Melt, RT and UDG are limited to three segments each in the
                    // protocol; amplification segments have no such limit here.
                    if (GetSegmentCount(segment.SegmentType) == 3)
                    {
                        switch (segment.SegmentType)
                        {
                            case SegmentType.HotStart:
                            case SegmentType.Melt:
                            case SegmentType.RT:
                            case SegmentType.UDG:
                                if (ShowMessageBoxAction != null)
                                {
                                    ShowMessageBoxAction.Invoke(string.Format(LocalizationManager.GetLocalizedString("CannotMoreThan3SameSegment"), segment.SegmentType.ToString()), 
                                        LocalizationManager.GetLocalizedString("UnableToAddSegment"),
                                        MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                                }
                                return;
                        }
                    }

                    ProtocolType currentProtocolType = m_plateRunScreenSetModel.CurrentProtocolType;
                    if (segment.SegmentType == SegmentType.Melt
                        && !Segments.Any(d => d.SegmentType == SegmentType.Melt && !ReferenceEquals(d, segment)))
                    {
                        switch (currentProtocolType)
                        {
                            case ProtocolType.RealTimeMelt:
                            case ProtocolType.QuantitativePCR:
                            case ProtocolType.EndPoint:
                                if (m_plateRunScreenSetModel.OriginalProtocolType != ProtocolType.QualificationTestResults && ShowAddRemoveMeltSegmentWarningMessage != null)
                                {
                                    MessageBoxCustomResult viewResult = this.ShowAddRemoveMeltSegmentWarningMessage.Invoke(
                                        string.Format(LocalizationManager.GetLocalizedString("AddMeltSegmentWarningMessage"), ExperimentInfoUtil.GetExperimentType(currentProtocolType)),
                                        LocalizationManager.GetLocalizedString("AddMeltSegment"),
                                        MessageBoxCustomButton.YesNo,
                                        MessageBoxCustomIcon.Question);
                                    if (viewResult == MessageBoxCustomResult.No)
                                    {
                                        return;
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    // The preview's view index equals the target model index: every segment before
                    // the preview is an applied segment, and once the preview is removed view and
                    // model indices agree.
                    int index = Segments.IndexOf(segment);

                    //Replace Preview
                    Segments.Remove(segment);
                    m_thermalProfileSetupScreenModel.AddSegment(index, m_previewNewSegmentModel);
                    m_previewNewSegmentModel = null;
                    this.IsChanged = true;
                    this.IsReadyToRun = true;
                    // If the preview was the last segment, the view scrolls right to show the new
                    // segment.
                    if (segment.CurrentSegmentIndexer == ItemControlIndexer.Last)
                    {
                        ScrollThermalProfileAction.Invoke(AddSegmentDirection.Right);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user picks a type on the preview. The previous preview model is
        /// disposed, a template model is built, and the selected preview adopts its type, cycle
        /// count and left temperature from the segment before it, or 25 degrees at position 0; the
        /// next segment's left edge then follows the preview's right temperature. An unknown type
        /// only disposes the old model.
        /// </summary>
        protected void HandleSegment_PreviewChanged(string segmentType)
        {
            // Dispose old preview model if there is still one
            if (m_previewNewSegmentModel != null)
            {
                this.DisposePreviewSegmentModel();
            }
            // Create new preview model
            m_previewNewSegmentModel = this.GetNewSegmentModel(segmentType);
            // If the currently selected segment is a new segment preview, change it
            if (SelectedSegment != null && SelectedSegment.IsNewSegment && m_previewNewSegmentModel != null)
            {
                SelectedSegment.SetSegmentType(m_previewNewSegmentModel);
                double leftTempOfCurrentSegment = 25;
                int index = this.Segments.IndexOf(SelectedSegment);
                if (index > 0)
                {
                    leftTempOfCurrentSegment = this.Segments[index - 1].GetSegmentRightTemperature();
                }
                this.SelectedSegment.SetSegmentLeftTemperature(leftTempOfCurrentSegment);
                this.SelectedSegment.NumberOfCyclesRequested = m_previewNewSegmentModel.NumberOfCyclesRequested;

                double rightTempOfCurrentSegment = 0;
                // Also need to set left temp of next segment
                if (index < this.Segments.Count - 1)
                {
                    rightTempOfCurrentSegment = this.SelectedSegment.GetSegmentRightTemperature();
                    this.Segments[index + 1].SetSegmentLeftTemperature(rightTempOfCurrentSegment);
                }
                CalculatePlateauWidth();
            }
        }

        /// <summary>
        /// Builds a detached protocol segment from a type name shown in the UI; unknown names
        /// return null. The amplification templates pass 40 where the others pass 1 as the second
        /// constructor argument.
        /// </summary>
        protected ThermalProfileProtocolSegment GetNewSegmentModel(string segmentType)
        {
            ThermalProfileProtocolSegment selectedSegmentModel = null;
            switch (segmentType)
            {
                case "RT":
                    selectedSegmentModel = new ThermalProfileProtocolSegment(String.Empty, 1);
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(600, 50.0));
                    selectedSegmentModel.SegmentType = SegmentType.RT;
                    break;

                case "UDG (DNA)":
                    selectedSegmentModel = new ThermalProfileProtocolSegment(String.Empty, 1);
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(120, 50.0));
                    selectedSegmentModel.SegmentType = SegmentType.UDG;
                    break;

                case "Hot Start":
                    selectedSegmentModel = new ThermalProfileProtocolSegment(String.Empty, 1);
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(180, 95.0));
                    selectedSegmentModel.SegmentType = SegmentType.HotStart;
                    break;

                case "Amp. 2-Step":
                    selectedSegmentModel = new ThermalProfileProtocolSegment(String.Empty, 40);
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.None));
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(DEFAULT_HRM_SOAKTIME, 60.0, CollectionType.End));
                    selectedSegmentModel.SegmentType = SegmentType.Amplification;
                    break;

                case "Amp. 3-Step":
                    selectedSegmentModel = new ThermalProfileProtocolSegment(String.Empty, 40);
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.None));
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(DEFAULT_HRM_SOAKTIME, 60.0, CollectionType.End));
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(DEFAULT_HRM_SOAKTIME, 72.0, CollectionType.None));
                    selectedSegmentModel.SegmentType = SegmentType.Amplification;
                    break;

                case "Melt":
                    selectedSegmentModel = new ThermalProfileProtocolSegment(String.Empty, 1);
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None));
                    selectedSegmentModel.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 65.0, CollectionType.None));
                    ThermalProfileProtocolPlateau lastPlateau = new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None);
                    selectedSegmentModel.AddPlateauAndRamp(lastPlateau);
                    // In the melt template the ramp before the last plateau is switched to collect
                    // all data.
                    lastPlateau.PreviousRamp.CollectionType = CollectionType.All;
                    selectedSegmentModel.SegmentType = SegmentType.Melt;
                    // Resolution and soak time for a new melt follow existing melts. No melt at
                    // 0.2 or 0.5 in an HRM experiment gives 0.2 with soak 10. An existing 0.2 melt
                    // gives 0.2 with the soak time of the first melt segment. Any other case gives
                    // 0.5 with soak 5. The HRM check reads base.PlateRunScreenSetModel, which must
                    // be loaded.
                    bool isGuesstimateHRMExists = this.Segments.Any(n => n.Resolution.Equals(DEFAULT_HRM_RESOLUTION) && n.SegmentType == SegmentType.Melt);
                    bool isGuesstimateStandardMeltExists = this.Segments.Any(n => n.Resolution.Equals(DEFAULT_STANDARD_RESOLUTION) && n.SegmentType == SegmentType.Melt);
                    bool isHrmMelt = base.PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.HRM;
                    if (!isGuesstimateHRMExists && !isGuesstimateStandardMeltExists && isHrmMelt != false)
                    {
                        selectedSegmentModel.Resolution = DEFAULT_HRM_RESOLUTION;
                        selectedSegmentModel.SoakTime = DEFAULT_HRM_SOAKTIME;
                    }
                    else if (isGuesstimateHRMExists)
                    {
                        selectedSegmentModel.Resolution = DEFAULT_HRM_RESOLUTION;
                        selectedSegmentModel.SoakTime = this.Segments.FirstOrDefault(n => n.SegmentType == SegmentType.Melt).SoakTime;
                    }
                    else if (isGuesstimateStandardMeltExists)
                    {
                        selectedSegmentModel.Resolution = DEFAULT_STANDARD_RESOLUTION;
                        selectedSegmentModel.SoakTime = DEFAULT_SOAKTIME;
                    }
                    else
                    {
                        selectedSegmentModel.Resolution = DEFAULT_STANDARD_RESOLUTION;
                        selectedSegmentModel.SoakTime = DEFAULT_SOAKTIME;
                    }

                    break;

                default:
                    break;
            }
            return selectedSegmentModel;
        }

        /// <summary>
        /// Tracks the plateau the user last selected. Reporting the same plateau twice clears the
        /// tracking, treating the second report as a deselection; reporting a different plateau
        /// deselects the old one first, so at most one plateau stays selected through this handler.
        /// </summary>
        private void HandlePlateauVM_SelectedPlateauChanged(PlateauViewModel obj)
        {
            if (m_lastSelectedPlateau != null)
            {
                if (m_lastSelectedPlateau != obj)
                {
                    m_lastSelectedPlateau.IsSelected = false;
                    m_lastSelectedPlateau = obj;
                }
                else
                {
                    m_lastSelectedPlateau = null;
                }
            }
            else
            {
                m_lastSelectedPlateau = obj;
            }
        }

        /// <summary>
        /// Mirrors interval changes inside one protocol segment. Intervals alternate ramp then
        /// plateau, so interval 2k is the ramp before plateau k and interval 2k + 1 is that
        /// plateau. Adds are handled when the plateau arrives and removals when the ramp leaves;
        /// afterwards names, temperatures and widths are refreshed for all segments.
        /// </summary>
        void HandleSegmentModel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsChanged = true;
            var parentThermalProfileModel = m_thermalProfileSetupScreenModel.ThermalProfileProtocol as ThermalProfileProtocolModel;
            ThermalProfileProtocolSegment segmentModel = null;
            ThermalProfileProtocolPlateau plateauModel = null;
            PlateauViewModel plateauVM = null;
            int newItemViewModelSegmentIndex = -1;
            SegmentViewModel segmentVM = null;
            int segmentVMIndexExclPreview = -1;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    plateauModel = e.NewItems[0] as ThermalProfileProtocolPlateau;
                    if (plateauModel != null)
                    {
                        // A plateau at interval 5 has its ramp at 4 and becomes plateau view index
                        // (5 - 1) / 2 = 2.
                        newItemViewModelSegmentIndex = (e.NewStartingIndex - 1) / 2;
                        segmentModel = plateauModel.ParentSegment as ThermalProfileProtocolSegment;
                        segmentVM = this.GetSegmentVMFromModel(segmentModel);
                        if (segmentVM == null)
                        {
                            return;
                        }
                        // The protocol index without the preview is needed to read the previous
                        // segment's model below.
                        segmentVMIndexExclPreview = this.GetSegmentVMIndexWithoutNewSegmentPreview(segmentVM);
                        int addedRampIndex = e.NewStartingIndex - 1;
                        ThermalProfileProtocolRamp segmentRampModel = segmentModel.IntervalList[addedRampIndex] as ThermalProfileProtocolRamp;
                        if (segmentModel != null && segmentRampModel != null)
                        {
                            double leftTemp = 25.0;
                            // A first ramp starts from the previous segment's last plateau
                            // temperature, or 25 degrees for the first segment; any later ramp
                            // starts from the plateau just before it in the same segment.
                            if (addedRampIndex == 0)
                            {
                                if (segmentVMIndexExclPreview > 0)
                                {
                                    leftTemp = ((ThermalProfileProtocolPlateau)(parentThermalProfileModel[segmentVMIndexExclPreview - 1].IntervalList.Last)).RightTemperature;
                                }
                            }
                            else
                            {
                                leftTemp = ((ThermalProfileProtocolPlateau)segmentModel.IntervalList[addedRampIndex - 1]).RightTemperature;
                            }
                            plateauVM = new PlateauViewModel(plateauModel, segmentRampModel, leftTemp,
                                segmentRampModel == null ? false : segmentRampModel.IsCollectDataEnabled,
                                segmentModel.NumberOfCyclesRequested,
                                ItemControlIndexer.Last, segmentVM.CurrentSegmentIndexer, false);
                            segmentVM.Plateaus.Insert(newItemViewModelSegmentIndex, plateauVM);
                            plateauVM.IsNewSegment = segmentVM.IsNewSegment;
                            // New plateaus take this view's read-only and mini-mode flags, and in
                            // an editable view they are hooked for selection and selected
                            // immediately.
                            plateauVM.IsReadOnly = this.IsReadOnly;
                            plateauVM.IsMiniMode = this.IsMiniMode;
                            plateauVM.DataMarkerSelectionChanged += segmentVM.plateauViewModel_DataMarkerSelectionChanged;
                            plateauVM.RampDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged += ThermalProfileProtocolInterval_PropertyChanged;
                            plateauVM.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged += ThermalProfileProtocolInterval_PropertyChanged;
                            if (!plateauVM.IsReadOnly && !plateauVM.IsMiniMode)
                            {
                                plateauVM.SelectedPlateauChanged += HandlePlateauVM_SelectedPlateauChanged;
                                plateauVM.IsSelected = true;
                            }
                            else
                            {
                                plateauVM.SelectedPlateauChanged -= HandlePlateauVM_SelectedPlateauChanged;
                            }

                            // When the plateau is not the first one, the plateau before it stops
                            // being the last in its segment.
                            if (e.NewStartingIndex > 1)
                            {
                                int lastIndex = newItemViewModelSegmentIndex - 1;
                                segmentVM.Plateaus[lastIndex].CurrentPlateauIndexer = ItemControlIndexer.Middle;
                            }

                            if (plateauModel == segmentModel.Last)
                            {
                                plateauVM.CurrentPlateauIndexer = ItemControlIndexer.Last;
                            }
                            else
                            {
                                plateauVM.CurrentPlateauIndexer = ItemControlIndexer.Middle;
                            }

                            // The plateau is reported as added, but its previous/next ramps are added as well
                            segmentVM.UpdateAllPlateaus();

                            // Derived views receive the model segment index, without the preview,
                            // and the plateau index.
                            this.UpdateDataMarkerWhenAddPlateau(segmentVM.SegmentType, segmentVMIndexExclPreview, newItemViewModelSegmentIndex);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ThermalProfileProtocolRamp rampModel = e.OldItems[0] as ThermalProfileProtocolRamp;
                    if (rampModel != null)
                    {
                        // A removed ramp at interval 4 takes plateau view index 4 / 2 = 2 with it.
                        newItemViewModelSegmentIndex = e.OldStartingIndex / 2;
                        segmentModel = rampModel.ParentSegment as ThermalProfileProtocolSegment;
                        segmentVM = this.GetSegmentVMFromModel(segmentModel);
                        if (segmentVM == null)
                        {
                            return;
                        }
                        segmentVMIndexExclPreview = this.GetSegmentVMIndexWithoutNewSegmentPreview(segmentVM);
                        
                        SegmentType segmentType = segmentVM.SegmentType;

                        //Notify PCR result, the data marker is deleted
                        if(segmentType != SegmentType.Melt)
                        {
                            if (this.m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber == segmentVMIndexExclPreview &&
                                this.m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentElementNumber == newItemViewModelSegmentIndex)
                            {
                                this.SelectFirstDataMarkerWhenRemovePlateau(SegmentType.Amplification, null);
                            }
                        }
                        else if(segmentType == SegmentType.Melt)
                        {
                            if (this.m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber == segmentVMIndexExclPreview &&
                                this.m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentElementNumber == newItemViewModelSegmentIndex)
                            {
                                this.SelectFirstDataMarkerWhenRemovePlateau(SegmentType.Melt, null);
                            }
                        }
                        segmentVM.Plateaus.RemoveAt(newItemViewModelSegmentIndex);

                        MiniThermalProfileDataMarker dataMarker = null;
                        int index;
                        // Finds the first segment whose marker a derived view reports; after the
                        // loop segmentType holds that segment's type, or the last segment's type
                        // if none reported a marker.
                        foreach(var svm in Segments)
                        {
                            index = Segments.IndexOf(svm);
                            dataMarker = GetDataMarkerInRemovedSegment(index);
                            segmentType = svm.SegmentType;
                            if(dataMarker != null)
                            {
                                break;
                            }
                        }

                        SelectFirstDataMarkerWhenRemovePlateau(segmentType, dataMarker);
                        // Any tracked plateau selection is dropped, since plateau positions in the
                        // segment have shifted.
                        if(m_lastSelectedPlateau != null)
                        {
                            m_lastSelectedPlateau = null;
                        }
                        segmentVM.UpdateAllPlateaus();
                        this.UpdateSelectedDataMarker();
                    }
                    break;
                default:
                    break;
            }
            UpdateAllSegments();
            CalculatePlateauWidth();
            // Derived views are told which segment changed, for both adds and removals.
            if (segmentVM != null)
            {
                this.Segment_Selected(segmentVM);
            }
        }

        /// <summary>
        /// Override point called after a plateau is added to or removed from the given segment.
        /// </summary>
        protected virtual void Segment_Selected(SegmentViewModel segment)
        {
        }

        /// <summary>
        /// Converts a Segments index to a protocol index: indices after the preview drop by one, so
        /// with the preview at 1 view index 3 gives 2. The preview's own index, earlier indices and
        /// -1 for a missing segment are returned unchanged.
        /// </summary>
        protected int GetSegmentVMIndexWithoutNewSegmentPreview(SegmentViewModel segment)
        {
            int index = Segments.IndexOf(segment);
            if (m_newSegmentPreviewIndex != -1 && m_newSegmentPreviewIndex < index)
            {
                index--;
            }
            return index;
        }

        /// <summary>
        /// Finds the model's position in the protocol by reference and returns null when it is not
        /// there; when a preview exists and that position lies past the preview index, the entry
        /// one place earlier in Segments is returned.
        /// </summary>
        protected SegmentViewModel GetSegmentVMFromModel(ThermalProfileProtocolSegment segmentModel)
        {
            var parentThermalProfileModel = m_thermalProfileSetupScreenModel.ThermalProfileProtocol as ThermalProfileProtocolModel;
            SegmentViewModel segmentVM = null;
            int index = -1;
            for (int i = 0; i < parentThermalProfileModel.SegmentCount; i++)
            {
                if (ReferenceEquals(parentThermalProfileModel[i], segmentModel))
                {
                    index = i;
                    break;
                }
            }
            // Segment cannot be found from given ThermalProfileProtocolSegment.
            if (index == -1)
            {
                return null;
            }

            if (m_newSegmentPreviewIndex != -1 && index > m_newSegmentPreviewIndex)
            {
                segmentVM = Segments[index - 1];
            }
            else
            {
                segmentVM = Segments[index];
            }
            return segmentVM;
        }

        /// <summary>
        /// Disposes the unapplied preview model with ClosingExperimentKey set to this key only
        /// during Dispose, then clears the field so HandleSegmentVM_ApplyNewSegment will not apply
        /// it.
        /// </summary>
        protected void DisposePreviewSegmentModel()
        {
            if (m_previewNewSegmentModel != null)
            {
                var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                experimentService.ClosingExperimentKey = Key;
                m_previewNewSegmentModel.Dispose();
                m_previewNewSegmentModel = null;
                experimentService.ClosingExperimentKey = null;
            }
        }

        /// <summary>
        /// Pushes this view's read-only and mini-mode flags to every segment and plateau.
        /// Wheel-scroll handlers are removed before being added, so repeated calls leave one
        /// subscription; plateau selection is hooked only while the view is editable and outside
        /// mini mode, and unhooked otherwise.
        /// </summary>
        internal void SubscribeEventsForThermalProfileSetup()
        {
            foreach (SegmentViewModel vm in this.Segments)
            {
                vm.IsReadOnly = this.m_isReadOnly;
                vm.IsMiniMode = this.m_isMiniMode;
                vm.SegmentWheelScroll -= this.Segment_Scroll;
                vm.SegmentWheelScroll += this.Segment_Scroll;
                foreach (PlateauViewModel plt in vm.Plateaus)
                {
                    plt.IsReadOnly = vm.IsReadOnly;
                    plt.IsMiniMode = vm.IsMiniMode;
                    if (!this.IsReadOnly && !this.IsMiniMode)
                    {
                        plt.SelectedPlateauChanged -= HandlePlateauVM_SelectedPlateauChanged;
                        plt.SelectedPlateauChanged += HandlePlateauVM_SelectedPlateauChanged;
                    }
                    else
                    {
                        plt.SelectedPlateauChanged -= HandlePlateauVM_SelectedPlateauChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a segment's wheel event to the view's scroll action if one is set.
        /// </summary>
        private void Segment_Scroll(MouseWheelEventArgs e)
        {
            if (this.WheelScrollThermalProfileAction != null)
            {
                this.WheelScrollThermalProfileAction(e);
            }
        }

        /// <summary>
        /// Single-segment variant used when a view model enters Segments; the segment keeps its own
        /// flags, while plateau selection is hooked or unhooked according to this view's read-only
        /// and mini-mode state.
        /// </summary>
        private void SubscribeEventsForThermalProfileSetup(SegmentViewModel segmentVM)
        {
            segmentVM.IsReadOnly = segmentVM.IsReadOnly;
            segmentVM.IsMiniMode = segmentVM.IsMiniMode;
            segmentVM.SegmentWheelScroll += this.Segment_Scroll;
            foreach (PlateauViewModel plt in segmentVM.Plateaus)
            {
                plt.IsReadOnly = segmentVM.IsReadOnly;
                plt.IsMiniMode = segmentVM.IsMiniMode;
                if (!this.IsReadOnly && !this.IsMiniMode)
                {
                    plt.SelectedPlateauChanged += HandlePlateauVM_SelectedPlateauChanged;
                }
                else
                {
                    plt.SelectedPlateauChanged -= HandlePlateauVM_SelectedPlateauChanged;
                }
            }
        }

        /// <summary>
        /// Looks up a segment in the protocol with Equals; returns -1 for null or for a segment not
        /// found.
        /// </summary>
        private int GetSegmentModelIndex(IThermalProfileProtocolSegment segment)
        {
            int index = -1;
            if (segment != null)
            {
                for (int i = 0; i < this.m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount; i++)
                {
                    if (segment.Equals(this.m_thermalProfileSetupScreenModel.ThermalProfileProtocol[i]))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Builds the commands; their CanExecute results are re-evaluated whenever WPF requeries
        /// commands, which IsReadyToRun triggers on every assignment.
        /// </summary>
        protected override void InitializeCommands()
        {
            // After a confirmed ramp mode dialog, the 0.2 option gives every melt segment 0.2
            // resolution, the dialog's soak time and the HRM subtitle; the 0.5 option copies the
            // soak time to the context-menu segment only and sets every melt segment to 0.5.
            // UpdateAllSegments then renames melts from their new resolution.
            this.ActivateRampModeCommand = new RelayCommand(n =>
            {
                if (OpenRampModeDialogBox.Invoke())
                {
                    if (ContextMenuSegment.RampModeSettingViewModel.Is02ResolutionSelected)
                    {
                        foreach (SegmentViewModel segment in this.Segments)
                        {
                            if (segment.SegmentType == SegmentType.Melt)
                            {
                                segment.SoakTime = ContextMenuSegment.RampModeSettingViewModel.SoakTime;
                                segment.Resolution = DEFAULT_HRM_RESOLUTION;
                                segment.IsHRMSubtitleVisible = true;
                            }
                        }
                    }
                    else if (ContextMenuSegment.RampModeSettingViewModel.Is05ResolutionSelected)
                    {
                        this.ContextMenuSegment.SoakTime = ContextMenuSegment.RampModeSettingViewModel.SoakTime;
                        foreach (SegmentViewModel segment in this.Segments)
                        {
                            if (segment.SegmentType == SegmentType.Melt)
                            {
                                segment.Resolution = DEFAULT_STANDARD_RESOLUTION;
                                segment.IsHRMSubtitleVisible = false;
                            }
                        }
                    }
                    UpdateAllSegments();
                }
            },
            n =>
            {
                // Enabled only when no preview is open and the context-menu segment has an enabled
                // data marker.
                return CheckIfSelectedSegmentDataMarkerExist();
            });

            this.InsertPlateauCommand = new RelayCommand(
                n => {
                    this.AddPlateau(ContextMenuSegment);
                }, n =>
                {
                    // Both the context-menu segment and the segment of the selected plateau are
                    // checked against the per-segment limit, since AddPlateau inserts into the
                    // latter when a plateau is selected.
                    return ContextMenuSegment != null
                      && NewSegmentPreviewIndex <= -1
                      && (m_lastSelectedPlateau == null ? true : m_lastSelectedPlateau.ParentSegment.Plateaus.Count < MAX_PLATEAU_PER_SEGMENT)
                      && ContextMenuSegment.Plateaus.Count < MAX_PLATEAU_PER_SEGMENT;
                });

            this.AddLeftSegmentCommand = new RelayCommand(
                n => {
                    this.AddSegmentPreview(ContextMenuSegment, AddSegmentDirection.Left);
                }, n => {
                    // Adding is blocked while a preview is open; AddSegmentPreview applies its own
                    // 20-segment check against the protocol.
                    return (NewSegmentPreviewIndex <= -1 && Segments.Count < MAX_SEGMENT_PER_THERMALPROFILE);
                });

            this.AddRightSegmentCommand = new RelayCommand(
                n => {
                    this.AddSegmentPreview(ContextMenuSegment, AddSegmentDirection.Right);
                }, n => {
                    return (NewSegmentPreviewIndex <= -1 && Segments.Count < MAX_SEGMENT_PER_THERMALPROFILE);
                });

            this.ExportToPowerPointCommand = new RelayCommand(
                n =>
                {
                    this.OnSendToPowerPoint();
                },
                n =>
                {
                     // Export is allowed only while the profile has at most 38 plateaus.
                     if(PlateauWithinLimitToExportImage())
                     {
                        return true;
                     }
                     return false;
                });

            // Reset needs a loaded plate, an original type other than qualification test results,
            // an editable view and no open preview.
            this.ResetThermalProfileCommand = new RelayCommand(
                n =>
                {
                    this.OnResetThermalProfileCommand();
                },
                n => m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.OriginalProtocolType != ProtocolType.QualificationTestResults &&
                 (!IsReadOnly && NewSegmentPreviewIndex == -1));

            this.ImportThermalProfileSetup = new RelayCommand(
                n =>
                {
                    this.OnImportThermalProfileSetupCommand();
                },
                n => m_plateRunScreenSetModel != null && (!IsReadOnly && NewSegmentPreviewIndex == -1));

            this.StartOverCommand = new RelayCommand(
                n =>
                {
                    this.ResetThermalProfileSegmentSelections();
                },
                n => (this.ThermalProfileList.Count != 0));

            // Adds each queued type at positions 0, 1, 2 and so on, so the list order becomes the
            // order at the front of the protocol; the position advances even for entries
            // GetNewSegmentModel does not recognise. The cycle-limit rules are re-evaluated after
            // each segment is added.
            this.DoneCommand = new RelayCommand(
                n =>
                {
                    int pos = 0;
                    foreach (string item in this.ThermalProfileList)
                    {
                        var selectedSegmentModel = this.GetNewSegmentModel(item);
                        if (selectedSegmentModel != null)
                        {
                            this.m_thermalProfileSetupScreenModel.AddSegment(pos, selectedSegmentModel);
                            m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Publish("NumberOfCyclesRequested");
                        }
                        pos++;
                    }
                    this.ResetThermalProfileSegmentSelections();
                },
                n => (this.ThermalProfileList.Count != 0));

            // Enabled only while the selected plateau belongs to an amplification segment;
            // OpenTouchdownSettingsDialogBox is invoked without a null check.
            this.ActivateTouchdownSettingsCommand = new RelayCommand(
             n =>
             {
                 OpenTouchdownSettingsDialogBox.Invoke();
             },
             n => (m_lastSelectedPlateau != null && m_lastSelectedPlateau.ParentSegment.SegmentType == SegmentType.Amplification));
        }

        /// <summary>
        /// After a confirmed dialog, the context-menu segment's HRM subtitle and resolution option
        /// are set from the 0.2 choice, then its resolution and soak time are copied from the
        /// dialog model by one of the two helpers below.
        /// </summary>
        private void OpenSelectedSegmentRampModeDialogSettings()
        {
            if (OpenRampModeDialogBox.Invoke())
            {
                if (ContextMenuSegment.RampModeSettingViewModel.Is02ResolutionSelected)
                {
                    ContextMenuSegment.IsHRMSubtitleVisible = true;
                    ContextMenuSegment.RampModeSettingViewModel.Is02ResolutionSelected = true;
                }
                else
                {
                    ContextMenuSegment.IsHRMSubtitleVisible = false;
                    ContextMenuSegment.RampModeSettingViewModel.Is05ResolutionSelected = true;
                }

                if (ContextMenuSegment.IsHRMSubtitleVisible)
                {
                    OpenSelectedSegmentHRMFeature();
                }
                else
                {
                    CloseSelectedSegmentHRMFeature();
                }
            }
        }
        
        /// <summary>
        /// True when any plateau of the context-menu segment has an enabled plateau or ramp marker.
        /// An open preview or a missing context-menu segment gives false, and a segment without
        /// plateaus returns the cached value from the previous call, which starts as true.
        /// </summary>
        private bool CheckIfSelectedSegmentDataMarkerExist()
        {
            if (NewSegmentPreviewIndex > -1)
            {
                return false;
            }
            if (ContextMenuSegment == null)
            {
                return false;
            }
            foreach (PlateauViewModel plateau in ContextMenuSegment.Plateaus)
            {
                if (plateau.PlateauDataMarkerViewModel.IsEnabled || plateau.RampDataMarkerViewModel.IsEnabled)
                {
                    m_isDataMarkerSelected = true;
                    break;
                }
                else
                {
                    m_isDataMarkerSelected = false;

                }
            }
            return m_isDataMarkerSelected;
        }
        
        /// <summary>
        /// Both this method and CloseSelectedSegmentHRMFeature copy resolution and soak time from
        /// the segment's ramp mode settings; the HRM difference lies in the flags their callers set
        /// first.
        /// </summary>
        private void OpenSelectedSegmentHRMFeature()
        {
            ContextMenuSegment.Resolution = ContextMenuSegment.RampModeSettingViewModel.Resolution;
            ContextMenuSegment.SoakTime = ContextMenuSegment.RampModeSettingViewModel.SoakTime;
        }

        private void CloseSelectedSegmentHRMFeature()
        {
            ContextMenuSegment.Resolution = ContextMenuSegment.RampModeSettingViewModel.Resolution;
            ContextMenuSegment.SoakTime = ContextMenuSegment.RampModeSettingViewModel.SoakTime;
        }

        /// <summary>
        /// Called from the IsReadOnly setter, so switching to read-only discards an unapplied
        /// preview.
        /// </summary>
        private void RemoveNewSegmentPreview_IfTPIsReadOnly()
        {
            if (IsReadOnly)
            {
                RemoveNewSegmentPreview();
            }
        }

        /// <summary>
        /// Removes the preview view model, which runs HandleSegments_CollectionChanged, and resets
        /// the index, which re-enables the other segments through ToggleBlurSegment.
        /// </summary>
        internal void RemoveNewSegmentPreview()
        {
            if (NewSegmentPreviewIndex > -1)
            {
                m_experimentService.IsExperimentShowPreviewSegment[Key] = false;
                Segments.RemoveAt(NewSegmentPreviewIndex);
                NewSegmentPreviewIndex = -1;
            }
        }

        /// <summary>
        /// Rebuilds Segments from the protocol. Each segment view model is created with its left
        /// temperature chained from the previous segment's last plateau, starting at 25 degrees,
        /// its position marker, run cycle count and handlers, and the finished list replaces
        /// Segments in one assignment. Handlers are removed before being added, so repeated
        /// initialisation does not stack subscriptions.
        /// </summary>
        internal void InitializeThermalProfile()
        {
            this.IsModified_Report = true;
            // UnsubscribeEvents sets SelectedDataMarker to null, so the two marker slots are
            // recreated here before anything indexes them.
            if (this.SelectedDataMarker == null)
            {
                SelectedDataMarker = new ObservableCollection<MiniThermalProfileDataMarker>();
            }

            if (SelectedDataMarker.Count == 0)
            {
                SelectedDataMarker.Add(new MiniThermalProfileDataMarker());
                SelectedDataMarker.Add(new MiniThermalProfileDataMarker());
            }
            else
            {
                SelectedDataMarker[0] = new MiniThermalProfileDataMarker();
                SelectedDataMarker[1] = new MiniThermalProfileDataMarker();
            }

            // Any preview is dropped by resetting the index, because the preview view model is not
            // carried into the rebuilt list.
            NewSegmentPreviewIndex = -1;
            var n = 0;
            var leftTempatureOfCurrentSegment = 25.0;
            ItemControlIndexer indexer;
            List<SegmentViewModel> segmentViewModelList = new List<SegmentViewModel>();
            bool isIgnoreMeltEnable = false;
            if (m_plateRunScreenSetModel != null &&
                m_plateRunScreenSetModel.AnalysisScreenModel != null &&
                m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                isIgnoreMeltEnable =
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsIgnoreMeltAnalysis;
            }

            // The protocol-level handler is removed before it is added, so repeated initialisation
            // leaves one subscription.
            m_thermalProfileSetupScreenModel.ThermalProfileChanged -= HandleThermalProfileChanged;
            m_thermalProfileSetupScreenModel.ThermalProfileChanged += HandleThermalProfileChanged;
            ThermalProfileProtocolModel parentThermalProfileModel = (ThermalProfileProtocolModel)m_thermalProfileSetupScreenModel.ThermalProfileProtocol;
            foreach (ThermalProfileProtocolSegment segmentModel in parentThermalProfileModel)
            {
                // A single segment is marked OnlyOne, otherwise the first is First, the last is
                // Last and the rest are Middle; the item controls use these markers for their
                // edges.
                if (n == 0 && parentThermalProfileModel.ElementCount == 1)
                {
                    indexer = ItemControlIndexer.OnlyOne;
                }
                else if (n == 0)
                {
                    indexer = ItemControlIndexer.First;
                }
                else if (n == parentThermalProfileModel.ElementCount - 1)
                {
                    indexer = ItemControlIndexer.Last;
                }
                else
                {
                    indexer = ItemControlIndexer.Middle;
                }
                RampModeSettingViewModel rampModeSettingViewModel = null;
                switch (segmentModel.SegmentType)
                {              
                    case SegmentType.Melt:
                        rampModeSettingViewModel = new RampModeSettingViewModel();
                        break;

                    default:
                        break;
                }
                SegmentViewModel segmentViewModel = new SegmentViewModel(segmentModel, this.Type,
                    leftTempatureOfCurrentSegment, indexer, m_eventAggregator, isIgnoreMeltEnable);
                if (rampModeSettingViewModel != null)
                {
                    segmentViewModel.RampModeSettingViewModel = rampModeSettingViewModel;
                }
                segmentViewModel.UpdateCurrentRunCycle(GetSegmentLastCycle(n));
                segmentViewModel.OpenRampModeDialog -= Handle_OpenRampModeSettingsChanged;
                segmentViewModel.DataMarkerSelectionChanged -= DataMarkerSelectionChanged;
                segmentViewModel.RampModeSettingChanged -= SegmentVM_RampModeSettingChanged;
                segmentViewModel.OpenRampModeDialog += Handle_OpenRampModeSettingsChanged;
                segmentViewModel.DataMarkerSelectionChanged += DataMarkerSelectionChanged;
                segmentViewModel.RampModeSettingChanged += SegmentVM_RampModeSettingChanged;

                this.ApplyLimitCheck(segmentViewModel);
                // Amplification segments get their cycle maximum by the same rule ApplyLimitCheck
                // uses: above 50 cycles allows 255, otherwise 50 once five high-cycle segments
                // have been counted, and 255 before that.
                if (segmentViewModel.SegmentType == SegmentType.Amplification)
                {
                    if(segmentViewModel.NumberOfCyclesRequested > MAX_AMP_CYCLE_AFTER_LIMIT)
                    {
                        m_ampCycleExceedLimits++;
                        segmentViewModel.CycleMaxValue = MAX_AMP_CYCLE;
                    }
                    else if(m_ampCycleExceedLimits >= LIMIT_CHECK_FOR_AMP_CYCLE)
                    {             
                        segmentViewModel.CycleMaxValue = MAX_AMP_CYCLE_AFTER_LIMIT;
                    }
                    else
                    {
                        segmentViewModel.CycleMaxValue = MAX_AMP_CYCLE;
                    }
                }

                segmentViewModelList.Add(segmentViewModel);
                segmentModel.UpdatePlateauAndRampModel();

                // Each plateau's ramp and plateau intervals are watched for CollectionType
                // changes, which drive the data-marker hooks.
                foreach (var plt in segmentViewModel.Plateaus)
                {
                    plt.RampDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged -=
                        ThermalProfileProtocolInterval_PropertyChanged;
                    plt.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged -=
                        ThermalProfileProtocolInterval_PropertyChanged;
                    plt.RampDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged +=
                        ThermalProfileProtocolInterval_PropertyChanged;
                    plt.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged +=
                        ThermalProfileProtocolInterval_PropertyChanged;
                }
                // The result of this loop is the segment's last plateau right temperature, which
                // becomes the next segment's left temperature.
                foreach (object interval in segmentModel.IntervalList)
                {
                    leftTempatureOfCurrentSegment =
                        ((ThermalProfileProtocolPlateau)segmentModel.Last).RightTemperature;
                }
                n++;
            }

            // The old view models are detached and the old collection cleared with its handler
            // removed, then the Segments setter installs the new list and hooks every protocol
            // segment.
            foreach (SegmentViewModel vm in this.Segments)
            {
                this.UnsubscribeSegmentViewModelEvents(vm);
            }
            Segments.CollectionChanged -= HandleSegments_CollectionChanged;
            Segments.Clear();
            Segments = new ObservableCollection<SegmentViewModel>(segmentViewModelList);

            // Derived views choose their default markers only after the new view models exist.
            SelectDataMarkerByDefault();

            if (m_plateRunScreenSetModel != null &&
                m_plateRunScreenSetModel.PlateRunInstrumentData != null)
            {
                HasAnalysisData = m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData;
            }

            // Names segments and re-chains temperatures; skipped for an empty profile.
            if (Segments.Count > 0)
            {
                UpdateAllSegments();
            }
        }

        /// <summary>
        /// Republishes a segment's ramp mode change on the event aggregator with this screen's key.
        /// </summary>
        private void SegmentVM_RampModeSettingChanged(object sender, EventArgs e)
        {
            if (m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<RampModeSettingChangedEvent>().Publish(Key);
            }
        }

        /// <summary>
        /// Reacts only to CollectionType changes on watched intervals. Switching data collection
        /// off on the interval of a currently selected marker calls
        /// SelectFirstDataMarkerWhenEnabling; any other CollectionType change calls
        /// SelectFirstDataMarkerWhenDisabling.
        /// </summary>
        private void ThermalProfileProtocolInterval_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CollectionType")
            {
                ThermalProfileProtocolInterval interval = sender as ThermalProfileProtocolInterval;
                SegmentType type = interval.ParentSegment.SegmentType;
                if (!interval.IsCollectDataEnabled && IsCurrentDataMarkerSelected(interval))
                {
                    SelectFirstDataMarkerWhenEnabling(type);
                }
                else
                {
                    SelectFirstDataMarkerWhenDisabling(type);
                }
            }
        }

        /// <summary>
        /// Checks both marker slots for one pointing at this interval, comparing by reference
        /// against the ramp or plateau interval of the marked plateau; the marker indices are used
        /// on Segments without range checks.
        /// </summary>
        private bool IsCurrentDataMarkerSelected(ThermalProfileProtocolInterval thermalProfileProtocolInterval)
        {
            for (int i = 0; i < SelectedDataMarker.Count; i++)
            {
                if (SelectedDataMarker[i].IsSelected)
                {
                    int segmentVMIndex = SelectedDataMarker[i].SegmentNumber;
                    int plateauVMIndex = SelectedDataMarker[i].SegmentElementIndex;

                    PlateauViewModel vm = Segments[segmentVMIndex].Plateaus[plateauVMIndex];
                    bool isRamp = thermalProfileProtocolInterval is IThermalProfileProtocolRamp;
                    if (isRamp)
                    {
                        if (ReferenceEquals(vm.RampDataMarkerViewModel.ThermalProfileProtocolInterval, thermalProfileProtocolInterval))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (ReferenceEquals(vm.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval, thermalProfileProtocolInterval))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Re-chains left temperatures and assigns display names. The preview segment is skipped: a
        /// segment after it takes the temperature of the segment before the preview, or 25 degrees
        /// when the preview is first. Names count per type, so amplification, melt, amplification
        /// become Amplification, Melt, Amplification 2 in their localised form.
        /// </summary>
        private void UpdateAllSegments()
        {
            if (Segments != null && Segments.Count > 0)
            {
                // Set temperature for first segment. Need to set first because later this segment will pass its temperature to the next one.
                if (!Segments[0].IsNewSegment)
                {
                    Segments[0].SetSegmentLeftTemperature(25.0);
                }
                double leftTempatureOfCurrentSegment = 0;

                // Dictonary to keep track of how many segments were added already for segment with certain type
                // e.g. if there are 3 amplication segments, plot title for the third one should be: Amplication 3
                Dictionary<SegmentType, int> segmentTypeToNumAdded = new Dictionary<SegmentType, int>();
                // Every segment type starts with counter 1, so the dictionary lookup below
                // succeeds for any type.
                foreach (SegmentType segmentType in Enum.GetValues(typeof(SegmentType)))
                {
                    segmentTypeToNumAdded.Add(segmentType, 1);
                }

                for (int i = 0; i < Segments.Count; i++)
                {
                    if (!Segments[i].IsNewSegment)
                    {
                        if (i > 0)
                        {
                            if (Segments[i - 1].IsNewSegment)
                            {
                                if (i == 1)
                                {
                                    leftTempatureOfCurrentSegment = 25.0;
                                }
                                else
                                {
                                    leftTempatureOfCurrentSegment = Segments[i - 2].GetSegmentRightTemperature();
                                }
                            }
                            else
                            {
                                leftTempatureOfCurrentSegment = Segments[i - 1].GetSegmentRightTemperature();
                            }
                            Segments[i].SetSegmentLeftTemperature(leftTempatureOfCurrentSegment);
                        }
                        if (segmentTypeToNumAdded[Segments[i].SegmentType] == 1)
                        {
                            this.m_segmentSuffix = "";
                        }
                        else
                        {
                            this.m_segmentSuffix = " " + segmentTypeToNumAdded[Segments[i].SegmentType];
                        }
                        if (Segments[i].SegmentType == SegmentType.Amplification)
                        {
                            Segments[i].Name = LocalizationManager.Amplification + m_segmentSuffix;
                        }
                        else if (Segments[i].SegmentType == SegmentType.HotStart)
                        {
                            Segments[i].Name = LocalizationManager.HotStart + m_segmentSuffix;
                        }
                        else if (Segments[i].SegmentType == SegmentType.RT)
                        {
                            Segments[i].Name = LocalizationManager.RT + m_segmentSuffix;
                        }
                        else if (Segments[i].SegmentType == SegmentType.UDG)
                        {
                            Segments[i].Name = LocalizationManager.UDG + m_segmentSuffix;
                        }
                        else if (Segments[i].SegmentType == SegmentType.Melt)
                        {
                            // A melt segment at 0.2 resolution is named HRM, any other resolution
                            // Melt.
                            if (Segments[i].Resolution == DEFAULT_HRM_RESOLUTION)
                            {
                                Segments[i].Name = LocalizationManager.HRM + m_segmentSuffix;
                            }
                            else
                            {
                                Segments[i].Name = LocalizationManager.Melt + m_segmentSuffix;
                            }
                            Segments[i].IsHRMSubtitleVisible = true;
                        }

                        ++segmentTypeToNumAdded[Segments[i].SegmentType];
                    }
                }
            }
        }

        /// <summary>
        /// Keeps neighbour markers, flags and subscriptions right after Segments changes, then
        /// recomputes widths, names and data markers. Adds and removes mark the profile as changed,
        /// update the First, Middle or Last markers of the affected neighbours, and subscribe or
        /// unsubscribe the segment.
        /// </summary>
        private void HandleSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsChanged = true;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var segmentViewModel = e.NewItems[0] as SegmentViewModel;
                    if (e.NewStartingIndex >= 0)
                    {
                        // An applied segment added at the end becomes Last and its left neighbour
                        // Middle; added elsewhere it is Middle. A preview is always marked Last
                        // and its left neighbour Middle.
                        if (!Segments[e.NewStartingIndex].IsNewSegment)
                        {
                            if (e.NewStartingIndex == Segments.Count - 1)
                            {
                                Segments[e.NewStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Last;
                                if (e.NewStartingIndex > 0)
                                {
                                    Segments[e.NewStartingIndex - 1].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                                }
                            }
                            else
                            {
                                Segments[e.NewStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                            }
                        }
                        else
                        {
                            if (e.NewStartingIndex > 0)
                            {
                                Segments[e.NewStartingIndex - 1].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                            }
                            Segments[e.NewStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Last;
                        }
                    }

                    segmentViewModel.IsReadOnly = m_isReadOnly;
                    segmentViewModel.IsMiniMode = m_isMiniMode;
                    this.SubscribeEventsForThermalProfileSetup(segmentViewModel);
                    this.SubscribeEventsForSegment(segmentViewModel);
                    // Any add, including a preview insert, clears the experiment's show-preview
                    // entry.
                    this.m_experimentService.IsExperimentShowPreviewSegment[Key] = false;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var segmentVM = e.OldItems[0] as SegmentViewModel;
                    // When the removed item was at the end, the new final segment becomes Last.
                    if(e.OldStartingIndex != 0)
                    {
                        if(e.OldStartingIndex == Segments.Count)
                        {
                            Segments[e.OldStartingIndex - 1].CurrentSegmentIndexer = ItemControlIndexer.Last;
                        }
                    }
                    // The removed view model is made read-only before it is released.
                    segmentVM.IsReadOnly = true;
                    this.UnsubscribeEventsForSegment(segmentVM);
                    // In an editable view any removal ends preview mode, hides both add glyphs and
                    // re-enables run commands.
                    if (!IsReadOnly && !IsMiniMode)
                    {
                        NewSegmentPreviewIndex = -1;
                        IsAddLeftSegmentShown = false;
                        IsAddRightSegmentShown = false;
                        IsReadyToRun = true;
                    }
                    break;

                // A move touching the final position re-marks the segments at both ends of the
                // move.
                case NotifyCollectionChangedAction.Move:
                    var movedSegment = e.NewItems[0];
                    if (e.NewStartingIndex >= 0)
                    {
                        if (e.NewStartingIndex == Segments.Count - 1)
                        {
                            Segments[e.NewStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Last;
                            Segments[e.NewStartingIndex - 1].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                            Segments[e.OldStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                        }
                        if (e.OldStartingIndex == Segments.Count - 1)
                        {
                            Segments[e.OldStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Last;
                            Segments[e.OldStartingIndex - 1].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                            Segments[e.NewStartingIndex].CurrentSegmentIndexer = ItemControlIndexer.Middle;
                        }
                    }
                    break;

                default:
                    break;
            }

            this.CalculatePlateauWidth();
            UpdateAllSegments();
            this.UpdateSelectedDataMarker();
        }

        /// <summary>
        /// Mirrors segment-level changes of the protocol. An added model gets a new view model at
        /// the same index with a 25 degree start, corrected by UpdateAllSegments through the
        /// Segments handler, plus a handler for its own interval changes. A removal clears raw-data
        /// and analysis selections that pointed at the removed index, moves them to the earliest
        /// remaining marker and detaches the view model. A move repeats the move on Segments.
        /// </summary>
        private void HandleThermalProfileChanged(NotifyCollectionChangedEventArgs e)
        {
            this.IsChanged = true;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    ThermalProfileProtocolSegment segmentModel = e.NewItems[0] as ThermalProfileProtocolSegment;
                    ItemControlIndexer indexer = ItemControlIndexer.Middle;

                    if (segmentModel != null)
                    {
                        if (e.NewStartingIndex == 0)
                        {
                            indexer = ItemControlIndexer.Last;
                        }

                        RampModeSettingViewModel rampModeSettingViewModel = null;

                        switch (segmentModel.SegmentType)
                        {
                            case SegmentType.Melt:
                                rampModeSettingViewModel = new RampModeSettingViewModel();
                                rampModeSettingViewModel.Resolution = segmentModel.Resolution;
                                rampModeSettingViewModel.SoakTime = segmentModel.SoakTime;
                                break;

                            default:
                                break;
                        }
                        
                        // Left temperature 25 is provisional; inserting into Segments runs
                        // HandleSegments_CollectionChanged, whose UpdateAllSegments call chains
                        // the real value.
                        var vm = new SegmentViewModel(segmentModel, this.Type, 25.0, indexer,
                            m_eventAggregator, false);
                        if (rampModeSettingViewModel != null)
                        {
                            vm.RampModeSettingViewModel = rampModeSettingViewModel;
                        }
                        vm.IsNewSegment = false;
                        vm.DataMarkerSelectionChanged += DataMarkerSelectionChanged;
                        vm.RampModeSettingChanged += SegmentVM_RampModeSettingChanged;
                        vm.OpenRampModeDialog += Handle_OpenRampModeSettingsChanged;
                        vm.IsReadOnly = this.IsReadOnly;
                        vm.IsMiniMode = this.IsMiniMode;
                        vm.SegmentWheelScroll += Segment_Scroll;
                        ApplyLimitCheck(vm);

                        foreach (var plt in vm.Plateaus)
                        {
                            plt.RampDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged +=
                                ThermalProfileProtocolInterval_PropertyChanged;
                            plt.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged +=
                                ThermalProfileProtocolInterval_PropertyChanged;
                        }
                        Segments.Insert(e.NewStartingIndex, vm);
                        // Plateau-level changes of the new segment are mirrored by
                        // HandleSegmentModel_CollectionChanged from now on.
                        segmentModel.CollectionChanged += HandleSegmentModel_CollectionChanged;

                        this.UpdateDataMarkerWhenAddSegment(vm.SegmentType);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    var oldSegment = e.OldItems[0];
                    var index = e.OldStartingIndex;
                    SegmentType oldSegmentType = Segments[index].SegmentType;
                    SegmentViewModel oldSegmentVM = Segments[index];

                    // Raw-data plot and analysis selections pointing at the removed index are
                    // cleared to -1 so they cannot reference the wrong segment after indices
                    // shift.
                    if (m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentNumber == index)
                    {
                        m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(
                            -1, -1, SegmentElement.Unknown);
                    }
                    if (oldSegmentType == SegmentType.Amplification &&
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber == index)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.Unknown);
                    }
                    if (oldSegmentType == SegmentType.Melt &&
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber == index)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.Unknown);
                    }
                    oldSegmentVM.SegmentWheelScroll -= Segment_Scroll;
                    foreach (var plt in oldSegmentVM.Plateaus)
                    {
                        plt.RampDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged -=
                            ThermalProfileProtocolInterval_PropertyChanged;
                        plt.PlateauDataMarkerViewModel.ThermalProfileProtocolInterval.PropertyChanged -=
                            ThermalProfileProtocolInterval_PropertyChanged;
                    }
                    Segments.RemoveAt(index);

                    // The first amplification and first melt markers are looked up in the protocol
                    // after the removal; the one in the earlier segment drives the raw-data plots,
                    // for example an amplification marker in segment 1 wins over a melt marker in
                    // segment 3, and when only one exists it is used.
                    MiniThermalProfileDataMarker firstAmpMcDataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, true, false);
                    MiniThermalProfileDataMarker firstMeltMcDataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, false, false);
                    MiniThermalProfileDataMarker selectedDataMarker = null;
                    if(firstAmpMcDataMarker != null && firstMeltMcDataMarker != null && firstAmpMcDataMarker.SegmentNumber < firstMeltMcDataMarker.SegmentNumber)
                    {
                        selectedDataMarker = firstAmpMcDataMarker;
                    }
                    else if (firstAmpMcDataMarker != null && firstMeltMcDataMarker != null && firstAmpMcDataMarker.SegmentNumber > firstMeltMcDataMarker.SegmentNumber)
                    {
                        selectedDataMarker = firstMeltMcDataMarker;
                    }
                    else if (firstAmpMcDataMarker != null && firstMeltMcDataMarker == null)
                    {
                        selectedDataMarker = firstAmpMcDataMarker;
                    }
                    else if (firstMeltMcDataMarker != null && firstAmpMcDataMarker == null)
                    {
                        selectedDataMarker = firstMeltMcDataMarker;
                    }

                    if (selectedDataMarker != null)
                    {
                        m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(
                            selectedDataMarker.SegmentNumber,
                            selectedDataMarker.SegmentElementIndex,
                            selectedDataMarker.SegmentElementType);

                        // Derived views are told about both markers found, not only the one chosen
                        // for the plots.
                        if (firstAmpMcDataMarker != null)
                        {
                            this.UpdateDataMarkerSelection(firstAmpMcDataMarker.SegmentNumber, firstAmpMcDataMarker);
                        }

                        if (firstMeltMcDataMarker != null)
                        {
                            this.UpdateDataMarkerSelection(firstMeltMcDataMarker.SegmentNumber, firstMeltMcDataMarker);
                        }
                    }

                    if (index != Segments.Count && e.OldStartingIndex > 0)
                    {
                        Segments[index - 1].GetSegmentRightTemperature();
                    }                    

                    // Tracked plateaus belonging to the removed segment are forgotten so no
                    // handler touches a detached view model.
                    if(this.m_lastPlateau != null && ReferenceEquals(this.m_lastPlateau.ParentSegment, oldSegmentVM))
                    {
                        this.m_lastPlateau = null;
                    }

                    if(this.m_lastSelectedPlateau != null && ReferenceEquals(this.m_lastSelectedPlateau.ParentSegment, oldSegmentVM))
                    {
                        this.m_lastSelectedPlateau = null;
                    }
                    this.UnsubscribeSegmentViewModelEvents(oldSegmentVM);
                    break;

                case NotifyCollectionChangedAction.Move:
                    int oldIndex = e.OldStartingIndex;
                    int newIndex = e.NewStartingIndex;
                    Segments.Move(oldIndex, newIndex);
                    this.UpdateDataMarkerWhenAddSegment(Segments[newIndex].SegmentType);
                    this.UpdateDataMarkerWhenAddSegment(Segments[oldIndex].SegmentType);
                    break;

                default:
                    break;
            }
            // Any protocol change re-enables run commands and triggers a command requery.
            IsReadyToRun = true;
        }

        /// <summary>
        /// Returns the first plateau whose ramp or plateau marker is selected, checking the ramp
        /// first at each position; with no match it returns null, index -1 and type Plateau.
        /// </summary>
        private PlateauViewModel GetFirstSelectedDataMarkerInSegment(SegmentViewModel segment, out int plateauIndex, out SegmentElement plateauType)
        {
            plateauIndex = -1;
            plateauType = SegmentElement.Plateau;
            for (int i = 0; i < segment.Plateaus.Count; i++)
            {
                if (segment.Plateaus[i].RampDataMarkerViewModel.IsSelected)
                {
                    plateauIndex = i;
                    plateauType = SegmentElement.Ramp;
                    return segment.Plateaus[i];
                }
                else if (segment.Plateaus[i].PlateauDataMarkerViewModel.IsSelected)
                {
                    plateauIndex = i;
                    plateauType = SegmentElement.Plateau;
                    return segment.Plateaus[i];
                }
            }
            return null;
        }

        /// <summary>
        /// At cycle 0 the link into the current segment is reset on the previous segment; from
        /// cycle 1 on the current segment's first plateau takes the previous end temperature.
        /// Negative cycles change nothing.
        /// </summary>
        private void AdjustTemperatureLink(int segmentNumber, int cycle)
        {
            if (cycle == 0)
            {
                this.ResetLink(segmentNumber - 1);
            }
            else if (cycle >= 1)
            {
                this.AdjustFirstLink(segmentNumber);
            }
        }

        /// <summary>
        /// Out-of-range numbers are ignored, so segment 0 at cycle 0 passes -1 and nothing happens.
        /// </summary>
        private void ResetLink(int segmentNumber)
        {
            if (segmentNumber < 0 || segmentNumber >= Segments.Count)
            {
                return;
            }
            Segments[segmentNumber].ResetPreviousSegmentEndTemperature();
        }

        private void AdjustFirstLink(int segmentNumber)
        {
            if (segmentNumber < 0 || segmentNumber >= Segments.Count)
            {
                return;
            }
            Segments[segmentNumber].SetFirstPlateauLastEndTemperature();
        }

        /// <summary>
        /// Entering a new segment fills every earlier segment completely as its last cycle; each
        /// new cycle after the first refills the current segment in the first-cycle state; then the
        /// partial region for the current element is drawn. Cycle 0 never triggers the refill.
        /// </summary>
        private void UpdateTemperatureProgressRegion(int segmentNumber, int segmentElementNumber, SegmentElement elementType, int cycle, double plateauElapsedTime, double temperature)
        {
            if (m_currentRunSegmentNumber != segmentNumber)
            {
                m_currentRunCycle = 0;
                m_currentRunSegmentNumber = segmentNumber;
                if (segmentNumber > 0)
                {
                    for (int i = 0; i < segmentNumber; i++)
                    {
                        Segments[i].ResetCurrentRunSegmentViewFillArea();
                        Segments[i].FillFullSegmentViewArea(ProgressRegionFillState.LastCycle);
                    }
                }
            }

            if (cycle > 0 && m_currentRunCycle != cycle)
            {
                m_currentRunCycle = cycle;
                Segments[segmentNumber].ResetCurrentRunSegmentViewFillArea();
                Segments[segmentNumber].FillFullSegmentViewArea(ProgressRegionFillState.FirstCycle);
            }

            bool isPlateau = false;
            if (elementType == SegmentElement.Plateau)
            {
                isPlateau = true;
            }
            Segments[segmentNumber].UpdateCurrentRunProgressRegion(segmentElementNumber, isPlateau, plateauElapsedTime, cycle, temperature);
        }

        /// <summary>
        /// Number of cycles already run in a segment, from instrument data. Data for this segment
        /// gives the last cycle of its first element, and melt segments report 1. Without data for
        /// it, data in any later segment means the segment ran all requested cycles, otherwise 0.
        /// Any exception, such as missing instrument data, also gives 0.
        /// </summary>
        private int GetSegmentLastCycle(int segmentIndex)
        {
            try
            {
                int lastCycleNumber;
                if (m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                {
                    if (m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(segmentIndex)
                        && m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[segmentIndex].SegmentElementData.Values.Count > 0)
                    {
                        lastCycleNumber = m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[segmentIndex].SegmentElementData.Values.First().LastCycleNumber;
                        if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segmentIndex].SegmentType == SegmentType.Melt)
                            lastCycleNumber = 1;
                    }
                    else
                    {
                        bool isDataAvailable = false;
                        int count = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount;
                        if (segmentIndex < count - 1)
                        {
                            for (int i = segmentIndex + 1; i < count; i++)
                            {
                                Agilent.AriaMx.Model.PlateRunData.SegmentData data = null;
                                m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.TryGetValue(i, out data);
                                if (data != null)
                                {
                                    lastCycleNumber = data.SegmentElementData.Values.First().LastCycleNumber;
                                    isDataAvailable = true;
                                }
                            }
                        }
                        if (isDataAvailable)
                        {
                            lastCycleNumber = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segmentIndex].NumberOfCyclesRequested;
                        }
                        else
                        {
                            lastCycleNumber = 0;
                        }
                    }
                }
                else
                {
                    lastCycleNumber = 0;
                }

                return lastCycleNumber;
            }

            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets an amplification segment's cycle maximum: above 50 requested cycles it is counted
        /// in m_ampCycleExceedLimits and allowed 255; otherwise it is capped at 50 once five
        /// high-cycle segments have been counted, and allowed 255 before that. The count persists
        /// between calls until the cycle-change handler recounts it.
        /// </summary>
        private void ApplyLimitCheck(SegmentViewModel segmentVM)
        {
            if (segmentVM.SegmentType == SegmentType.Amplification)
            {
                if (segmentVM.NumberOfCyclesRequested > MAX_AMP_CYCLE_AFTER_LIMIT)
                {
                    m_ampCycleExceedLimits++;
                    segmentVM.CycleMaxValue = MAX_AMP_CYCLE;
                }
                else if (m_ampCycleExceedLimits >= LIMIT_CHECK_FOR_AMP_CYCLE)
                {
                    segmentVM.CycleMaxValue = MAX_AMP_CYCLE_AFTER_LIMIT;
                }
                else
                {
                    segmentVM.CycleMaxValue = MAX_AMP_CYCLE;
                }
            }
        }

        /// <summary>
        /// The incoming argument is replaced by the currently selected segment. A selected plateau
        /// in another segment is deselected, that segment becomes the context-menu segment, and the
        /// ramp mode command runs if the segment has an enabled data marker.
        /// </summary>
        protected void Handle_OpenRampModeSettingsChanged(SegmentViewModel selectedSegmentViewModel)
        {
            selectedSegmentViewModel     = this.m_selectedSegment;
            if (m_lastSelectedPlateau != null && m_lastSelectedPlateau.IsSelected && m_lastSelectedPlateau.ParentSegment != selectedSegmentViewModel)
            {
                m_lastSelectedPlateau.IsSelected = false;
                m_lastSelectedPlateau = null;
            }
            if (selectedSegmentViewModel != null)
            {
                ContextMenuSegment = selectedSegmentViewModel;
                if (CheckIfSelectedSegmentDataMarkerExist())
                {
                    ActivateRampModeCommand.Execute(ContextMenuSegment);
                }
            }
        }

        /// <summary>
        /// Asks only for experiments whose original protocol type is HRM and only when the view
        /// supplied a prompt. No restores HRM settings when the previous resolution was 0.2,
        /// renames segments and returns false; Yes returns true; without a prompt the result is
        /// false.
        /// </summary>
        public bool ShowChangeMeltSegmentMessage(double previousResolution)
        {
            var oriProtocolType = m_plateRunScreenSetModel.OriginalProtocolType;
            if (this.ShowChangeMeltSegmentWarningMessage != null && oriProtocolType.Equals(ProtocolType.HRM))
            {
                MessageBoxCustomResult viewResult = this.ShowChangeMeltSegmentWarningMessage.Invoke(
                    string.Format(LocalizationManager.ChangeMeltSegmentWarningMessage, ExperimentInfoUtil.GetExperimentType(oriProtocolType)),
                    LocalizationManager.ChangeMeltSegment,
                    MessageBoxCustomButton.YesNo,
                    MessageBoxCustomIcon.Question);

                if (viewResult == MessageBoxCustomResult.No)
                {
                    if (previousResolution.Equals(DEFAULT_HRM_RESOLUTION))
                    {
                        ContextMenuSegment.IsHRMSubtitleVisible = true;
                        ContextMenuSegment.RampModeSettingViewModel.Is02ResolutionSelected = true;
                        OpenSelectedSegmentHRMFeature();
                    }
                    UpdateAllSegments();
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the melt marker, slot 1, to the position in the analysis criteria. It is ignored
        /// while the view and protocol segment counts differ, as with an open preview, for negative
        /// positions, or when the target segment's interval count / 2 disagrees with its plateau
        /// count; the previous highlight is cleared before the new ramp or plateau is highlighted.
        /// </summary>
        private void AnalysisCriteria_MeltSegmentChanged(object sender, EventArgs e)
        {
            var analysisCriteria = sender as AnalysisCriteria;
            if (ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount != Segments.Count)
            {
                return;
            }
            if (analysisCriteria.MeltSegmentNumber < 0 ||
                analysisCriteria.MeltSegmentElementNumber < 0 ||
                ThermalProfileSetupScreenModel.ThermalProfileProtocol[analysisCriteria.MeltSegmentNumber].IntervalCount / 2 != Segments[analysisCriteria.MeltSegmentNumber].Plateaus.Count)
            {
                return;
            }
            if (SelectedDataMarker[1].IsSelected)
            {
                Segments[SelectedDataMarker[1].SegmentNumber].Plateaus[SelectedDataMarker[1].SegmentElementIndex].SetCurrentSelectedRawDataMarker(false, false);
            }
            SelectDataMarker(1, analysisCriteria.MeltSegmentNumber, analysisCriteria.MeltSegmentElementNumber, analysisCriteria.MeltSegmentElementType);

            if (analysisCriteria.MeltSegmentElementType == SegmentElement.Plateau)
            {
                Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber].SetCurrentSelectedRawDataMarker(true, false);
            }
            else if (analysisCriteria.MeltSegmentElementType == SegmentElement.Ramp)
            {
                Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber].SetCurrentSelectedRawDataMarker(false, true);
            }
        }

        /// <summary>
        /// Same as the melt handler but for the amplification marker in slot 0 and the
        /// amplification fields of the analysis criteria.
        /// </summary>
        private void AnalysisCriteria_SegmentChanged(object sender, EventArgs e)
        {
            var analysisCriteria = sender as AnalysisCriteria;
            if (ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount != Segments.Count)
            {
                return;
            }
            if (analysisCriteria.AmpSegmentNumber < 0 ||
                analysisCriteria.AmpSegmentElementNumber < 0 ||
                ThermalProfileSetupScreenModel.ThermalProfileProtocol[analysisCriteria.AmpSegmentNumber].IntervalCount / 2 != Segments[analysisCriteria.AmpSegmentNumber].Plateaus.Count)
            {
                return;
            }
            if (SelectedDataMarker[0].IsSelected)
            {
                Segments[SelectedDataMarker[0].SegmentNumber].Plateaus[SelectedDataMarker[0].SegmentElementIndex].SetCurrentSelectedRawDataMarker(false, false);
            }
            SelectDataMarker(0, analysisCriteria.AmpSegmentNumber, analysisCriteria.AmpSegmentElementNumber, analysisCriteria.AmpSegmentElementType);

            if (analysisCriteria.AmpSegmentElementType == SegmentElement.Plateau)
            {
                Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber].SetCurrentSelectedRawDataMarker(true, false);
            }
            else if (analysisCriteria.AmpSegmentElementType == SegmentElement.Ramp)
            {
                Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber].SetCurrentSelectedRawDataMarker(false, true);
            }
        }

        /// <summary>
        /// Converts the sending segment's view index to its protocol index before handing the
        /// marker to derived views.
        /// </summary>
        private void DataMarkerSelectionChanged(object sender, Infrastructure.EventArgs<MiniThermalProfileDataMarker> e)
        {
            MiniThermalProfileDataMarker dataMarker = e.Data;
            int index = this.GetSegmentVMIndexWithoutNewSegmentPreview(sender as SegmentViewModel);
            this.UpdateDataMarkerSelection(index, dataMarker);
        }

        /// <summary>
        /// While a preview is shown every applied segment is disabled; the preview itself is never
        /// touched.
        /// </summary>
        private void ToggleBlurSegment(bool isNewSegmentPreviewShown)
        {
            foreach (var segment in Segments)
            {
                if (!segment.IsNewSegment)
                {
                    if (isNewSegmentPreviewShown)
                    {
                        segment.IsEnabled = false;
                    }
                    else
                    {
                        segment.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Raises SendToPowerPoint if the view subscribed; ExportToPowerPointCommand calls this.
        /// </summary>
        public void OnSendToPowerPoint()
        {
            if (SendToPowerPoint != null)
            {
                SendToPowerPoint();
            }
        }

        /// <summary>
        /// Detaches view-model and model handlers first, then releases the event-aggregator
        /// subscriptions that keep this instance alive.
        /// </summary>
        public virtual void CleanUp()
        {
            UnsubscribeEvents();
            UnsubscribeEventAggregatorEvents();
        }
    }
}
