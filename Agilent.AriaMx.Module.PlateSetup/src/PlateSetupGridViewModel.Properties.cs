namespace Agilent.AriaMx.Module.PlateSetup
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// The properties of the plate grid view model that its other pieces and its view use,
    /// written from their uses.
    /// </summary>
    public partial class PlateSetupGridViewModel
    {
        #region Constructor

        /// <summary>
        /// Makes a grid view model for the given services; the callers set the plate models after.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        public PlateSetupGridViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerPoint)
            : base(eventAggregator, service, container)
        {
            PowerPointService = powerPoint;
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The wells drawn on the grid, one per plate well.
        /// </summary>
        public ObservableCollection<Well> WellCollection
        {
            get
            {
                return m_wellsCollection;
            }
            set
            {
                m_wellsCollection = value;
                RaisePropertyChanged(() => WellCollection);
            }
        }

        /// <summary>
        /// The wells inside the current zoom boundary.
        /// </summary>
        public ObservableCollection<Well> WellsToDisplay
        {
            get
            {
                return m_wellsToDisplay;
            }
            set
            {
                m_wellsToDisplay = value;
                RaisePropertyChanged(() => WellsToDisplay);
            }
        }

        /// <summary>
        /// The display mode the grid was made for (plate setup, run data, analysis).
        /// </summary>
        public WellDisplayMode OriginalWellDisplayMode
        {
            get
            {
                return m_originalWellDisplayMode;
            }
            set
            {
                m_originalWellDisplayMode = value;
                // A grid switched to another mode after it got its model (the run and analysis
                // screens' grids) loads it again, so its wells are made in that mode; a run data
                // grid follows the run from then on.
                if (m_multiPlateRunScreenSetModel != null)
                {
                    this.ReloadExperimentModel();
                }
                this.SubscribePlateRunInstrumentDataEvents();
                RaisePropertyChanged(() => OriginalWellDisplayMode);
            }
        }

        /// <summary>
        /// The display mode of the wells now.
        /// </summary>
        public WellDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// The screen the grid is shown on.
        /// </summary>
        public MajorScreen MajorScreen
        {
            get
            {
                return m_majorScreen;
            }
            set
            {
                m_majorScreen = value;
            }
        }

        /// <summary>
        /// The event aggregator the view model publishes on.
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get
            {
                return m_eventAggregator;
            }
            set
            {
                m_eventAggregator = value;
            }
        }

        /// <summary>
        /// The experiment service the view model was made with.
        /// </summary>
        public IExperimentService ExperimentService
        {
            get
            {
                return m_experimentService;
            }
            set
            {
                m_experimentService = value;
            }
        }

        /// <summary>
        /// The PowerPoint export service; null where none is given.
        /// </summary>
        public IPowerPoint PowerPointService { get; set; }

        /// <summary>
        /// Whether the plate setup page is the one shown.
        /// </summary>
        public bool IsPlateSetupPageSelected { get; set; }

        /// <summary>
        /// Whether the grid keeps its plate when the plate index changes.
        /// </summary>
        public bool IgnorePlateIndexChanged
        {
            get
            {
                return m_ignorePlateIndexChanged;
            }
            set
            {
                m_ignorePlateIndexChanged = value;
            }
        }

        /// <summary>
        /// The number of plate rows.
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// The number of plate columns.
        /// </summary>
        public int Columns { get; set; }

        /// <summary>
        /// The row header buttons.
        /// </summary>
        public GenericPlateHeaderButtonInfo[] RowHeaderButtonsInfo { get; set; }

        /// <summary>
        /// The column header buttons.
        /// </summary>
        public GenericPlateHeaderButtonInfo[] ColumnHeaderButtonsInfo { get; set; }

        /// <summary>
        /// Whether the wells can not be selected.
        /// </summary>
        public bool WellSelectionDisabled
        {
            get
            {
                return m_wellSelectionDisabled;
            }
            set
            {
                m_wellSelectionDisabled = value;
                RaisePropertyChanged(() => WellSelectionDisabled);
            }
        }

        /// <summary>
        /// Whether every well is selected.
        /// </summary>
        public bool IsAllWellsSelected { get; set; }

        /// <summary>
        /// Whether the Ctrl key is held.
        /// </summary>
        public bool IsCtrlKeyPress { get; set; }

        /// <summary>
        /// Whether the Shift key is held.
        /// </summary>
        public bool IsShiftKeyPress { get; set; }

        /// <summary>
        /// Whether the last mouse click was on a row or column header.
        /// </summary>
        public bool IsHeaderMouseClicked { get; set; }

        /// <summary>
        /// The index of the well under the mouse; -1 for none.
        /// </summary>
        public int MouseOverWellIndex { get; set; }

        /// <summary>
        /// The zoom mode of the plate display.
        /// </summary>
        public ZoomModes PlateDisplayZoomMode { get; set; }

        /// <summary>
        /// The segment element the run data are shown for.
        /// </summary>
        public SegmentElement SelectedSegmentElementTypeForRunData { get; set; }

        /// <summary>
        /// The lowest x value of the run data.
        /// </summary>
        public double RunDataMinX { get; set; }

        /// <summary>
        /// The highest x value of the run data.
        /// </summary>
        public double RunDataMaxX { get; set; }

        /// <summary>
        /// The lowest fluorescence of the run data.
        /// </summary>
        public int RunDataMinFluorescenceValue { get; set; }

        /// <summary>
        /// The highest fluorescence of the run data.
        /// </summary>
        public int RunDataMaxFluorescenceValue { get; set; }

        /// <summary>
        /// Whether replicates are treated collectively.
        /// </summary>
        public bool IsReplicatesTreatCollectively { get; set; }

        /// <summary>
        /// The replicate number the next assignment uses.
        /// </summary>
        public int CurrentReplicateNumber { get; set; }

        /// <summary>
        /// Whether the replicate number goes up after each assignment.
        /// </summary>
        public bool IsAutoAssignReplicateNumber { get; set; }

        /// <summary>
        /// The protocol type of the plate.
        /// </summary>
        public ProtocolType CurrentProtocolType { get; set; }

        /// <summary>
        /// Whether the plate is a qualification test plate.
        /// </summary>
        public bool IsQualificationTest { get; set; }

        /// <summary>
        /// Whether the grid shows a plate that belongs to no experiment.
        /// </summary>
        public bool IsDummyPlateSetup { get; set; }

        /// <summary>
        /// Whether the multi-experiment options show.
        /// </summary>
        public bool ShowMEAOptions { get; set; }

        /// <summary>
        /// Whether Cq values show in the wells.
        /// </summary>
        public bool IsShowCq { get; set; }

        /// <summary>
        /// Whether this plate is in the analysis, that is not filtered out.
        /// </summary>
        public bool IsIncludedInAnalysis
        {
            get
            {
                return m_multiPlateRunScreenSetModel == null || !m_multiPlateRunScreenSetModel.IsPlateFiltered(PlateIndex);
            }
        }

        /// <summary>
        /// The dyes shown.
        /// </summary>
        public ObservableCollection<DyeInfo> DisplayDyes
        {
            get
            {
                return m_displayDyes;
            }
            set
            {
                m_displayDyes = value;
                RaisePropertyChanged(() => DisplayDyes);
            }
        }

        /// <summary>
        /// The well types shown.
        /// </summary>
        public ObservableCollection<IWellType> DisplayWell
        {
            get
            {
                return m_displayWell;
            }
            set
            {
                m_displayWell = value;
                RaisePropertyChanged(() => DisplayWell);
            }
        }

        /// <summary>
        /// Set by the view: asks the user a yes/no question.
        /// </summary>
        public Func<string, bool> ShowMessageBoxFunc { get; set; }

        /// <summary>
        /// Set by the view: releases what the view holds of this view model.
        /// </summary>
        public Action DisposeAction { get; set; }

        /// <summary>Undo.</summary>
        public ICommand UndoCommand { get; set; }
        /// <summary>Redo.</summary>
        public ICommand RedoCommand { get; set; }
        /// <summary>Selects a row.</summary>
        public ICommand SelectRowCommand { get; set; }
        /// <summary>Selects a column.</summary>
        public ICommand SelectColumnCommand { get; set; }
        /// <summary>Selects all wells.</summary>
        public ICommand SelectAllWellsCommand { get; set; }
        /// <summary>Zooms in.</summary>
        public ICommand MenuZoomInCommand { get; set; }
        /// <summary>Zooms out.</summary>
        public ICommand MenuZoomOutCommand { get; set; }
        /// <summary>Copies the selected wells.</summary>
        public ICommand MenuCopySelectedWellCommand { get; set; }
        /// <summary>Pastes the copied wells.</summary>
        public ICommand MenuPasteSelectedWellCommand { get; set; }
        /// <summary>Clears the selected wells.</summary>
        public ICommand MenuClearSelectedWellCommand { get; set; }
        /// <summary>Clears the plate.</summary>
        public ICommand MenuClearPlateWellCommand { get; set; }
        /// <summary>Clears quadrant A.</summary>
        public ICommand MenuClearQuadrantAWellCommand { get; set; }
        /// <summary>Clears quadrant B.</summary>
        public ICommand MenuClearQuadrantBWellCommand { get; set; }
        /// <summary>Clears quadrant C.</summary>
        public ICommand MenuClearQuadrantCWellCommand { get; set; }
        /// <summary>Clears quadrant D.</summary>
        public ICommand MenuClearQuadrantDWellCommand { get; set; }
        /// <summary>Clears the replicate assignment.</summary>
        public ICommand MenuClearReplicateCommand { get; set; }
        /// <summary>Clears the standard quantity assignment.</summary>
        public ICommand MenuClearStdQtyAssignmentCommand { get; set; }
        /// <summary>Turns auto increment on or off.</summary>
        public ICommand MenuAutoIncrementCommand { get; set; }
        /// <summary>Enters sample names in batch mode.</summary>
        public ICommand MenuInputSampleNameInBatchModeCommand { get; set; }
        /// <summary>Imports well names from a file.</summary>
        public ICommand MenuImportWellNameCommand { get; set; }
        /// <summary>Applies the well selection to all experiments.</summary>
        public ICommand ApplyWellSelectionToAllExperimentsCommand { get; set; }
        /// <summary>Exports the plate to PowerPoint.</summary>
        public ICommand ExportToPowerPointCommand { get; set; }

        /// <summary>
        /// The dye and well type filters of the run screens; the wells show only what it lets through.
        /// </summary>
        public FilterPanelInfo PlateRunFilterPanel
        {
            get
            {
                return m_plateRunFilterPanel;
            }
            set
            {
                m_plateRunFilterPanel = value;
            }
        }

        /// <summary>
        /// The border that marks the grid of the selected experiment.
        /// </summary>
        public System.Windows.Media.Brush ExperimentBorderBrush
        {
            get
            {
                return m_experimentBorderBrush;
            }
            set
            {
                m_experimentBorderBrush = value;
                RaisePropertyChanged(() => ExperimentBorderBrush);
            }
        }

        #endregion
    }
}
