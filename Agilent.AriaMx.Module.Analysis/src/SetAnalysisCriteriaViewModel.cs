/*
 * Drives the analysis-criteria screen's plate layout. For each plate in the current multi-plate
 * screen set model it builds one plate setup grid view model, or a single grid when there is only
 * one plate. It then works out how many rows and columns of grids to show and how wide their
 * container must be. PostUpdateForNewMultiPlateRunScreenSetModel is the main path: it rebuilds the
 * shared filter panel from the analysis filter model, disposes the old grids, creates new ones and
 * picks the highlighted plate. Event aggregator messages filtered by this instance's Key move the
 * highlight, toggle selected-plate-only mode, refresh the compliance read-only flag and trigger
 * clean-up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

using PlateRun = Agilent.AriaMx.ModelNew.PlateRun;
using PlateSetup = Agilent.AriaMx.Module.PlateSetup;
using PlateRunModel = Agilent.AriaMx.ModelNew.PlateRun;
using ExperimentInfrastructure = Agilent.AriaMx.Infrastructure;
using System.Windows;
using Agilent.AriaMx.Model.Analysis.Results;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for every import, so each experiment view
    /// gets its own layout state and its own Key-filtered subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class SetAnalysisCriteriaViewModel : ExperimentInfrastructure.QPCRViewModelBase,
        IMultipleExperiments
    {
        #region fields

        /// <summary>
        /// The grid shown as the current plate. With one plate it is the only grid and
        /// PlateGridViewModels stays empty; with several plates it is one of the items in
        /// PlateGridViewModels.
        /// </summary>
        PlateSetup.PlateSetupGridViewModel m_plateGridViewModel;

        /// <summary>
        /// One filter panel instance handed to every grid, so a dye or well filter change applied
        /// here is seen by all grids at once.
        /// </summary>
        PlateRunModel.FilterPanelInfo m_filterPanelInfo;
        bool m_showMEAOptions;
        int m_columns;
        int m_rows;
        double m_totalWidth;
        /// <summary>
        /// The last per-plate width passed to UpdateContainerWidth. It is kept so that an
        /// arrangement change can recompute the total width without a new layout pass.
        /// </summary>
        double m_containerWidth;
        int m_totalNoOfPlate;

        /// <summary>
        /// The arrangement in use before selected-plate-only mode forced Mode1; it is restored when
        /// that mode is switched off.
        /// </summary>
        PlotArrangementMode m_previousPlatesArrangementMode;
        bool m_showSelectedExperimentDataOnly;
        bool m_changeSelectedExperimentModeEnabled;
        bool m_isExperimentReadonly;

        // subscription tokens
        SubscriptionToken m_plateIndexChangedEventToken;
        SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        SubscriptionToken m_unsubscribeEventHandlersToken;
        SubscriptionToken m_experimentReadOnlyStateChangedToken;
        #endregion fields

        ObservableCollection<PlateSetup.PlateSetupGridViewModel> m_plateGridViewModels = new ObservableCollection<PlateSetup.PlateSetupGridViewModel>();

        PlotArrangementMode m_platesArrangementMode = PlotArrangementMode.Mode1;
        ScrollBarVisibility m_plateSetupGridsHorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

        #region Constructors
        /// <summary>
        /// Built by MEF through this constructor. The PowerPoint service is only stored here; grids
        /// created later resolve their own instance through the service locator.
        /// </summary>
        [ImportingConstructor()]
        public SetAnalysisCriteriaViewModel(IEventAggregator eventAggregator,
            IExperimentService service,
            IExperimentsContainer container, IPowerPoint powerPointService)
            :base(eventAggregator, service, container)
        {
            PowerPointService = powerPointService;
        }
        #endregion constructors

        #region Public Properties
        public IPowerPoint PowerPointService { get; set; }
        public ObservableCollection<PlateSetup.PlateSetupGridViewModel> PlateGridViewModels
        {
            get { return m_plateGridViewModels; }
            set
            {
                if (m_plateGridViewModels == value)
                    return;
                m_plateGridViewModels = value;
                RaisePropertyChanged(() => PlateGridViewModels);
            }
        }

        public PlateSetup.PlateSetupGridViewModel PlateGridViewModel
        {
            get
			{
				return m_plateGridViewModel;
			}
            set
            {
                if(m_plateGridViewModel == value)
                    return;
                m_plateGridViewModel = value;
                RaisePropertyChanged(() => PlateGridViewModel);
            }
        }

        /// <summary>
        /// Replaced on each new screen set model. The setter raises no change notification, so
        /// bindings are expected to reach the panel through the grids rather than through this
        /// property.
        /// </summary>
        public PlateRunModel.FilterPanelInfo PlateRunFilterPanelInfo
        {
            get { return m_filterPanelInfo; }
            private set
            {
                if (m_filterPanelInfo == value)
                    return;
                m_filterPanelInfo = value;
            }
        }
        public AnalysisMode AnalysisMode { get; set; }
        public bool ShowMEAOptions
        {
            get { return m_showMEAOptions; }
            set
            {
                if (m_showMEAOptions == value)
                    return;
                m_showMEAOptions = value;
                RaisePropertyChanged(() => ShowMEAOptions);
            }
        }
        public int Columns
        {
            get { return m_columns; }
            set
            {
                if (m_columns == value)
                    return;
                m_columns = value;
                RaisePropertyChanged(() => Columns);
            }
        }
        public int Rows
        {
            get { return m_rows; }
            set
            {
                if (m_rows == value)
                    return;
                m_rows = value;
                RaisePropertyChanged(() => Rows);
            }
        }
        /// <summary>
        /// This is the total width of all grids, backed by m_totalWidth, and not the per-plate
        /// width kept in m_containerWidth.
        /// </summary>
        public double ContainerWidth
        {
            get { return m_totalWidth; }
            set
            {
                if (m_totalWidth == value)
                    return;
                m_totalWidth = value;
                RaisePropertyChanged(() => ContainerWidth);
            }
        }
        public PlotArrangementMode PlatesArrangementMode
        {
            get
            {
                return m_platesArrangementMode;
            }

            set
            {
                if (m_platesArrangementMode == value)
                    return;
                m_platesArrangementMode = value;
                RaisePropertyChanged(() => PlatesArrangementMode);

                // Only multi-experiment views lay plates out in a grid. There, a new mode
                // immediately recomputes rows and columns, then the total width from the last
                // known per-plate width.
                if (ShowMEAOptions)
                {
                    RearrangeContainerDimension();
                    UpdateContainerWidth(m_containerWidth);
                }
            }
        }

        public PlotArrangementMode PreviousPlatesArrangementMode
        {
            get
            {
                return m_previousPlatesArrangementMode;
            }

            set
            {
                if (m_previousPlatesArrangementMode == value)
                    return;
                m_previousPlatesArrangementMode = value;
            }
        }
        /// <summary>
        /// Drives SetPlateArrangeMode; it is taken from the PlateGridViewModels count, not from the
        /// screen set model's plate count.
        /// </summary>
        public int TotalNoOfPlate
        {
            get { return m_totalNoOfPlate; }
            set
            {
                if(m_totalNoOfPlate == value)
                    return;
                m_totalNoOfPlate = value;
                RaisePropertyChanged(() => TotalNoOfPlate);
            }
        }
        public bool ShowSelectedExperimentDataOnly
        {
            get { return m_showSelectedExperimentDataOnly; }
            set
            {
                if (m_showSelectedExperimentDataOnly == value)
                    return;
                m_showSelectedExperimentDataOnly = value;
                RaisePropertyChanged(() => ShowSelectedExperimentDataOnly);
                // Turning the mode on saves the current arrangement and forces one row. Turning it
                // off restores the saved arrangement, which then reflows the layout through the
                // PlatesArrangementMode setter.
                if(ShowSelectedExperimentDataOnly)
                {
                    PreviousPlatesArrangementMode = PlatesArrangementMode;
                    PlatesArrangementMode = PlotArrangementMode.Mode1;
                }
                else
                {
                    PlatesArrangementMode = PreviousPlatesArrangementMode;
                }
                if (IsMultipleExperimentsType)
                {
                    // The published value comes back through this instance's own
                    // ToggleSelectedExperimentModeEvent subscription. Because the field already
                    // holds it, the equality guard at the top returns early and the message does
                    // not loop.
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Publish(new KeyValuePair<string, bool>(Key, (value)));
                }
            }
        }

        public bool ChangeSelectedExperimentModeEnabled
        {
            get { return m_changeSelectedExperimentModeEnabled; }
            set
            {
                if (m_changeSelectedExperimentModeEnabled == value)
                    return;
                m_changeSelectedExperimentModeEnabled = value;
                RaisePropertyChanged(() => ChangeSelectedExperimentModeEnabled);
            }
        }

        public bool IsExperimentReadonly
        {
            get { return m_isExperimentReadonly; }
            set
            {
                if (m_isExperimentReadonly != value)
                {
                    m_isExperimentReadonly = value;
                    RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }

        public ScrollBarVisibility PlateSetupGridsHorizontalScrollBarVisibility
        {
            get
            { 
                return m_plateSetupGridsHorizontalScrollBarVisibility; 
            }

            set
            {
                if (m_plateSetupGridsHorizontalScrollBarVisibility == value)
                    return;
                m_plateSetupGridsHorizontalScrollBarVisibility = value;
                RaisePropertyChanged(() => PlateSetupGridsHorizontalScrollBarVisibility);
            }
        }
        #endregion Public Properties

        #region Private Methods
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The payload is the experiment key itself, so only the view for that experiment
            // detaches its filter handler and disposes its grids.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe((n) => UnsubscribeEventHandlers(),
                    ThreadOption.PublisherThread, true, (n) => n == Key);

            m_plateIndexChangedEventToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe(
                (n) =>
                {
                    // The index is checked against the grid list. In single-plate mode that list
                    // is empty, so every index is ignored and the lone grid keeps its state.
                    if (PlateGridViewModels.Count > n.Value)
                    {
                        // reset old border
                        if (PlateGridViewModel != null)
                        {
                            // Only one grid carries the light blue highlight at a time. The
                            // previous one is cleared before the new one is marked.
                            PlateGridViewModel.ExperimentBorderBrush = Brushes.Transparent;
                        }

                        PlateGridViewModel = PlateGridViewModels[n.Value];
                        PlateGridViewModel.ExperimentBorderBrush = Brushes.LightBlue;
                    }
                },
                ThreadOption.UIThread, true, (n) => n.Key == Key);

            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(
                (n) =>
                {
                    ShowSelectedExperimentDataOnly = n.Value; 
                }, ThreadOption.UIThread, true, (n) => n.Key == Key);

            // Read-only tracking exists only in compliance mode. Outside it, IsExperimentReadonly
            // keeps whatever value it was last given.
            if (ApplicationConfigurations.InComplianceMode == true)
            {
                m_experimentReadOnlyStateChangedToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Subscribe(
                    (n) =>
                    {
                        UpdateExperimentReadonlyState();
                    },
                    ThreadOption.UIThread, true, (n) => n.Key == Key);
            }
        }

        void UpdateExperimentReadonlyState()
        {
            // The direct cast throws if the container does not implement
            // IExtendedExperimentContainer. A result that is not a ComplianceExperimentInfo
            // becomes null, and the flag is then left unchanged.
            ComplianceExperimentInfo complianceExp = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
            if (complianceExp != null)
            {
                IsExperimentReadonly = complianceExp.IsExperimentReadonly;
            }
        }

        void CleanUp()
        {
            // Without a screen set model no grids have been built from one, so there is nothing to
            // release.
            if(m_multiPlateRunScreenSetModel == null)
                return;

            if (PlateGridViewModel != null)
            {
                // Each grid is detached from this view model's handler, its shared filter panel
                // and its error callback before disposal, so a disposed grid keeps no references
                // back into this instance.
                PlateGridViewModel.PropertyChanged -= PlateGridViewModel_PropertyChanged;
                PlateGridViewModel.PlateRunFilterPanel = null;
                PlateGridViewModel.ShowErrorMessageAction = null;
                PlateGridViewModel.Dispose();
            }

            for (int i = 0; i < PlateGridViewModels.Count; ++i)
            {
                PlateGridViewModels[i].PropertyChanged -= PlateGridViewModel_PropertyChanged;
                PlateGridViewModels[i].PlateRunFilterPanel = null;
                PlateGridViewModels[i].ShowErrorMessageAction = null;
                PlateGridViewModels[i].Dispose();
            }
        }

        void UnsubscribeEventHandlers()
        {
            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
            }
            CleanUp();
        }

        /// <summary>
        /// The null check comes after the base call, so base tokens are released even when there is
        /// no aggregator. Each token is nulled so that a second call does nothing.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null)
                return;

            if (m_plateIndexChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(m_plateIndexChangedEventToken);
                m_plateIndexChangedEventToken = null;
            }

            if (m_toggleSelectedExperimentModeEventToken != null)
            {
                m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                m_toggleSelectedExperimentModeEventToken = null;
            }

            if (m_unsubscribeEventHandlersToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                m_unsubscribeEventHandlersToken = null;
            }

            if (m_experimentReadOnlyStateChangedToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Unsubscribe(m_experimentReadOnlyStateChangedToken);
                m_experimentReadOnlyStateChangedToken = null;
            }
        }

        /// <summary>
        /// Detaches from the filter model of the model that is about to be replaced.
        /// PostUpdateForNewMultiPlateRunScreenSetModel attaches to the new one, so the handler is
        /// never attached twice to the same filter model.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
            }
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Set first because CreateNewPlateSetupViewModel copies this flag into each grid, and
            // the branches below read it to decide the layout.
            ShowMEAOptions = IsMultipleExperimentsType;

            // The new panel starts from every dye and well name currently listed in the filter
            // model, each set to enabled. Later changes arrive through FilterModel_OnFilterChange.
            PlateRunFilterPanelInfo = new PlateRunModel.FilterPanelInfo();
            // AnalysisModel itself is read without a null check, so this method needs a screen set
            // model with an analysis model already in place.
            if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                foreach (List<string> dyeFilter in m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter)
                {
                    foreach (string dyeName in dyeFilter)
                    {
                        PlateRunFilterPanelInfo.SetDyeFilter(dyeName, true);
                    }
                }
                foreach (List<string> wellTypeFilter in m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter)
                {
                    foreach (string wellType in wellTypeFilter)
                    {
                        PlateRunFilterPanelInfo.SetWellFilter(wellType, true);
                    }
                }
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;
            }

            if (m_eventAggregator != null)
                m_eventAggregator.GetEvent<PostUpdatePropertyValue>()
                    .Publish(new KeyValuePair<string, bool>(Key, true));

            // Old grids are released before new ones are created, so handlers from the previous
            // model cannot raise error messages into this view.
            if (PlateGridViewModel != null)
            {
                PlateGridViewModel.PropertyChanged -= PlateGridViewModel_PropertyChanged;
                PlateGridViewModel.PlateRunFilterPanel = null;
                PlateGridViewModel.ShowErrorMessageAction = null;

                PlateGridViewModel.Dispose();
            }

            for (int i = 0; i < PlateGridViewModels.Count; ++i)
            {
                PlateGridViewModels[i].PropertyChanged -= PlateGridViewModel_PropertyChanged;
                PlateGridViewModels[i].PlateRunFilterPanel = null;
                PlateGridViewModels[i].ShowErrorMessageAction = null;

                PlateGridViewModels[i].Dispose();
            }
            PlateGridViewModels.Clear();


            // With one plate, only PlateGridViewModel is set and the list stays empty.
            if (m_multiPlateRunScreenSetModel.PlateCount == 1)
            {
                PlateGridViewModel = CreateNewPlateSetupViewModel(0);
                // Forcing the user to stay on the place plate selected only
                if (ShowSelectedExperimentDataOnly == false)
                {
                    ShowSelectedExperimentDataOnly = true;
                }
                ChangeSelectedExperimentModeEnabled = false;

                if (ShowMEAOptions)
                {
                    // In this branch the list is empty, so the count is 0. SetPlateArrangeMode
                    // then picks Mode0, and RearrangeContainerDimension treats Mode0 as the
                    // default: one row with one column for the single plate.
                    TotalNoOfPlate = PlateGridViewModels.Count();
                    SetPlateArrangeMode();
                    RearrangeContainerDimension();
                }
            }
            else
            {
                // The grids are built in a plain list and wrapped once, so the view gets a single
                // collection replacement instead of one change notification per plate.
                List<PlateSetup.PlateSetupGridViewModel> tempList = new List<PlateSetup.PlateSetupGridViewModel>();
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; ++i)
                {
                    tempList.Add(CreateNewPlateSetupViewModel(i));
                }
                PlateGridViewModels = new ObservableCollection<PlateSetup.PlateSetupGridViewModel>(tempList);

                if (PlateGridViewModels.Count > 0)
                {
                    int activePlateIndex = 0;
                    // Scans from the highest index down and takes the first plate that is not
                    // filtered out. For example, with 3 plates and plate 2 filtered, plate 1 is
                    // picked. If every plate is filtered, plate 0 is used.
                    for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; --i)
                    {
                        if (m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                            continue;
                        activePlateIndex = i;
                        break;
                    }
                    PlateGridViewModel = PlateGridViewModels[activePlateIndex];
                }

                ChangeSelectedExperimentModeEnabled = true;
                // Switching this off after it was on restores the saved arrangement. The MEA
                // branch below then overrides it with the mode chosen for the plate count.
                ShowSelectedExperimentDataOnly = false;

                if (!ShowMEAOptions)
                {
                    // A single-experiment view shows one grid at a time. Setting the mode here
                    // does not reflow, because the PlatesArrangementMode setter only rearranges
                    // when ShowMEAOptions is true.
                    Columns = 1;
                    Rows = 1;
                    PlatesArrangementMode = PlotArrangementMode.Mode1;
                }
                else
                {
                    TotalNoOfPlate = PlateGridViewModels.Count();
                    SetPlateArrangeMode();
                    RearrangeContainerDimension();
                }

                // Reuses the last per-plate width, because a layout pass may not report a new
                // width after the model changes.
                UpdateContainerWidth(m_containerWidth);
            }

            if (ApplicationConfigurations.InComplianceMode == true)
            {
                UpdateExperimentReadonlyState();
            }

            // Unlike the publish above, this one has no null check on the aggregator.
            m_eventAggregator.GetEvent<GetIsAnalysisSelectedEvent>()
                .Publish(new KeyValuePair<string, bool>(Key, false));
        }

        /// <summary>
        /// Pushes the current error callback down to the grids, for example after
        /// ShowErrorMessageAction is replaced. It requires a screen set model to be set.
        /// </summary>
        public void UpdateAction()
        { 
            if (m_multiPlateRunScreenSetModel.PlateCount == 1 && PlateGridViewModel != null)
            {
                PlateGridViewModel.ShowErrorMessageAction = ShowErrorMessageAction;
                return;
            }

            if (PlateGridViewModels.Count > 0)
            {
                foreach (var plateGridViewModel in PlateGridViewModels)
                {
                    plateGridViewModel.ShowErrorMessageAction = ShowErrorMessageAction;
                }
            }
        }

        PlateSetup.PlateSetupGridViewModel CreateNewPlateSetupViewModel(int plateIndex)
        {
            PlateSetup.PlateSetupGridViewModel viewModel = new PlateSetup.PlateSetupGridViewModel(
                m_eventAggregator,
                m_experimentService,
                m_experimentContainer,
                ServiceLocator.Current.GetInstance<IPowerPoint>());
            // The mode is set before the models, so the wells, the filter and the plate
            // (e-plate) inclusion are made for analysis data.
            viewModel.OriginalWellDisplayMode = PlateSetup.WellDisplayMode.AnalysisData;
            viewModel.MultiPlateRunScreenSetModel = m_multiPlateRunScreenSetModel;
            viewModel.PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[plateIndex];
            viewModel.ShowMEAOptions = ShowMEAOptions;
            viewModel.PlateIndex = plateIndex;
            // Each grid keeps its own plate: a pick only moves the border (InitializeAggregateEvents).
            viewModel.IgnorePlateIndexChanged = true;
            viewModel.MajorScreen = PlateRun.MajorScreen.Analysis;
            // Both display options come from that plate's own analysis criteria, so plates can
            // differ in replicate handling and Cq display.
            viewModel.IsReplicatesTreatCollectively = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            viewModel.IsShowCq = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.ShowCq;
            // Runs after the screen set model, plate index and display options above are set, so
            // the visible wells are computed from the final settings.
            viewModel.UpdateDisplayWells();
            viewModel.PropertyChanged += PlateGridViewModel_PropertyChanged;
            viewModel.PlateRunFilterPanel = PlateRunFilterPanelInfo;
            viewModel.ShowErrorMessageAction = this.ShowErrorMessageAction;

            // This is the same scan as in PostUpdateForNewMultiPlateRunScreenSetModel, so the grid
            // built for the chosen plate starts with the highlight that the selected
            // PlateGridViewModel would otherwise lack.
            int selectedPlateIndex = 0;
            for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; --i)
            {
                if (m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    continue;
                selectedPlateIndex = i;
                break;
            }
            if(IsMultipleExperimentsType && plateIndex == selectedPlateIndex)
                viewModel.ExperimentBorderBrush = Brushes.LightBlue;

            return viewModel;
        }

        void SetPlateArrangeMode()
        {
            // Maps plate count to layout: 0 plates give Mode0; 1 or 3 plates give a single row; 2
            // plates give Mode2_1; 4 or more give Mode4_1.
            switch (TotalNoOfPlate)
            {
                case 0:
                    PlatesArrangementMode = PlotArrangementMode.Mode0;
                    break;
                case 1:
                case 3:
                    PlatesArrangementMode = PlotArrangementMode.Mode1;
                    break;
                case 2:
                    PlatesArrangementMode = PlotArrangementMode.Mode2_1;
                    break;
                case 4:
          
                    PlatesArrangementMode = PlotArrangementMode.Mode4_1;
                    break;
                default:
                    PlatesArrangementMode = PlotArrangementMode.Mode4_1;
                    break;
            }
        }

        /// <summary>
        /// Mode2_1 and Mode4_1 use two rows and round the column count up. For example, 5 plates
        /// give 5/2=2 with remainder 1, so 3 columns. Every other mode, including Mode2_2, lays all
        /// plates out in one row.
        /// </summary>
        void RearrangeContainerDimension()
        {
            switch (PlatesArrangementMode)
            {
                case PlotArrangementMode.Mode1:
                case PlotArrangementMode.Mode2_2:
                default:
                    Rows = 1;
                    Columns = m_multiPlateRunScreenSetModel.PlateCount;
                    break;
                case PlotArrangementMode.Mode2_1:
                case PlotArrangementMode.Mode4_1:
                    Rows = 2;
                    int rowCountRest = m_multiPlateRunScreenSetModel.PlateCount / 2;
                    int rowCountCheckIsOdd = m_multiPlateRunScreenSetModel.PlateCount % 2;
                    Columns = (rowCountCheckIsOdd == 0) ? rowCountRest : rowCountRest + 1;
                    break;
            }
        }

        /// <summary>
        /// Called with the width of one plate's area. Multi-experiment views scale it by columns;
        /// otherwise the total width equals the given width.
        /// </summary>
        internal void UpdateContainerWidth(double containerWidth)
        {
            m_containerWidth = containerWidth;
            if (ShowMEAOptions)
            {
                switch (PlatesArrangementMode)
                {
                    case PlotArrangementMode.Mode2_1:
                    case PlotArrangementMode.Mode1:
                    default:
                        // For example, a 400 wide area in Mode2_1 with 3 columns gives 1200. In
                        // Mode4_1 with 3 columns, the line below gives 400*3/2 = 600.
                        ContainerWidth = containerWidth * Columns;
                        break;
                    case PlotArrangementMode.Mode2_2:
                    case PlotArrangementMode.Mode4_1:
                        ContainerWidth = containerWidth * Columns / 2;
                        break;
                }
                // The scroll bar is disabled only when everything fits in one area's width: one
                // column in Mode1 or Mode2_1, or two columns in Mode2_2 or Mode4_1.
                PlateSetupGridsHorizontalScrollBarVisibility = (ContainerWidth == containerWidth) ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            }
            else
                ContainerWidth = containerWidth;
        }
        #endregion Private Methods

        #region Private Events/Event handlers
        protected void PlateGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the grid's ErrorMessage property is forwarded. The callback receives the string
            // form of the event args rather than the grid's message.
            if (e.PropertyName.Equals("ErrorMessage"))
            {
                if (ShowErrorMessageAction != null)
                {
                    ShowErrorMessageAction(e.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps the shared filter panel in step with the analysis filter model, one name at a
        /// time. Filter types other than dye and well are ignored.
        /// </summary>
        void FilterModel_OnFilterChange(object sender, Agilent.AriaMx.Model.Analysis.FilterChangedEventArgs e)
        {
            if (e.FilterType == FilterType.Dye)
            {
                PlateRunFilterPanelInfo.SetDyeFilter(e.Filter, e.Enabled);
            }
            else if (e.FilterType == FilterType.Well)
            {
                PlateRunFilterPanelInfo.SetWellFilter(e.Filter, e.Enabled);
            }
        }
        #endregion Private Events/Event handlers      
    }
}
