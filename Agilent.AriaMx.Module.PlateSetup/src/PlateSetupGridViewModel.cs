namespace Agilent.AriaMx.Module.PlateSetup
{
    using System.ComponentModel;
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Math;
    using Agilent.AriaMx.Model.Analysis.Results;
    using Agilent.AriaMx.ModelNew.Analysis;
    using Agilent.AriaMx.UndoRedo;
    using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Util;
    using System.IO.Compression;
    using System.IO.IsolatedStorage;
    using Microsoft.Practices.Prism;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PlateSetupGridViewModel : PlateSetupGridBase, IAddPowerPointSlide, INotifyAction
    {
        #region Member Variables

        /// <summary>
        /// the row/column button font size in the plate setup
        /// </summary>
        public double PlateButtonRowColumnFontSize
        {
            get
            {
                return this.m_plateButtonRowColumnFontSize;
            }
            set
            {
                if (this.m_plateButtonRowColumnFontSize == value)
                {
                    return;
                }
                else
                {
                    this.m_plateButtonRowColumnFontSize = value;
                    this.RaisePropertyChanged(() => PlateButtonRowColumnFontSize);
                }
            }
        }

        /// <summary>
        /// The selected wells of the plate; setting them records an undo action and restores the selection
        /// </summary>
        public IntegerVector SelectedWells
        {
            get
            {
                return this.m_selectedWells;
            }
            set
            {
                // Compare element by element so that reassigning an identical selection records no
                // undo step and does not rebuild the grid selection. The check only runs when both
                // the old and new vectors are non-null and have the same length.
                if(this.m_selectedWells != null && value != null && this.m_selectedWells.Length == value.Length)
                {
                    bool equal = true;
                    for (int i = 0; i < this.m_selectedWells.Length; i++)
                    {
                        if (this.m_selectedWells[i] != value[i])
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal)
                    {
                        return;
                    }
                }

                // A dummy plate setup never touches the undo manager. A real one records the
                // previous selection between StartAction and EndAction, so undoing restores the
                // old wells as one step. The action ends after the selection model is rewritten,
                // so a batch input well that follows the new selection is in the same step.
                if (!this.m_isDummyPlateSetup)
                {
                    m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").StartAction();
                    this.NotifyUndoRedo("SelectedWells", this.m_selectedWells);
                }
                this.m_selectedWells = value;

                // The flag is set while the selection model is rewritten. This lets the
                // SelectionChanged handler tell that this change came from the property itself, so
                // it does not write the selection back and record a second undo step.
                this.m_ignoreSelectedWells = true;
                // The selection is cleared first, within the current boundary setting, so wells
                // missing from the new vector end up deselected. Select only adds wells.
                this.ShallowPlateSelectionModel.DeselectAll(this.m_includeBoundary);
                this.ShallowPlateSelectionModel.Select(this.m_selectedWells);
                this.m_ignoreSelectedWells = false;
                if (!this.m_isDummyPlateSetup)
                {
                    m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
                }
            }
        }

        /// <summary>
        /// To check if the experiment is Read only or not
        /// </summary>
        public bool IsExperimentReadonly
        {
            get
            {
                return this.m_isExperimentReadonly;
            }
            set
            {
                if (this.m_isExperimentReadonly != value)
                {
                    this.m_isExperimentReadonly = value;
                    this.RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }

        public bool IsExperimentRunning
        {
            get
            {
                return this.m_isExperimentrunning;
            }
            set
            {
                if (this.m_isExperimentrunning != value)
                {
                    this.m_isExperimentrunning = value;
                    this.RaisePropertyChanged(() => IsExperimentRunning);
                }
            }
        }

        /// <summary>
        /// So the report can check if it needs to save/generate for this tile
        /// </summary>
        public bool IsModified_Report { get; set; }

        public bool IsEnabledPlateSetup
        {
            get { return this.m_enabledPlateSetup; }
            set
            {
                if (this.m_enabledPlateSetup == value)
                {
                    return;
                }
                else
                {
                    this.m_enabledPlateSetup = value;
                    this.RaisePropertyChanged(() => IsEnabledPlateSetup);
                }
            }
        }

        #endregion Member Variables

        /// <summary>
        /// variable to indicate when the ui is in simple name input mode.
        /// This mode is activated after clicking on the plate setup icon in the ribbon or the ui
        /// the Sample name textbox when samples have replicates that are treated as individual samples
        /// </summary>
        public bool IsInSimpleNameBatchInputMode
        {
            get
            {
                return this.m_isInSimpleNameBatchInputMode;
            }
            set
            {
                if (value == m_isInSimpleNameBatchInputMode) { return; }

                m_isInSimpleNameBatchInputMode = value;
                RaisePropertyChanged(() => IsInSimpleNameBatchInputMode);
                // CanPlateSetupDoGeneralEditing depends on this flag, so bindings to it must be
                // told to refresh as well.
                RaisePropertyChanged(() => CanPlateSetupDoGeneralEditing);
            }
        }

        public int CurrentSampleNameInputWellIndex
        {
            get
            {
                return m_currentSampleNameInputWellIndex;
            }
            set
            {
                if (m_currentSampleNameInputWellIndex == value) { return; }
                if (!IsInSimpleNameBatchInputMode) { return; }
                // A negative value (no active well) keeps the last input well. The active well
                // follows the new value, so an undo that restores an earlier input well activates
                // it. Changes are ignored unless batch name input mode is on.
                if (value >= 0) { m_currentSampleNameInputWellIndex = value; }
                SetActiveWellOnShallowSelectionChange(value);
                RaisePropertyChanged(() => CurrentSampleNameInputWellIndex);
            }
        }

        /// <summary>
        /// IsQualificationTest and not in simple name batch input mode
        /// </summary>
        public bool CanPlateSetupDoGeneralEditing
        {
            get
            {
                // General editing is only allowed for protocols other than GenericData, and never
                // while batch name input is active.
                return IsQualificationTest && !IsInSimpleNameBatchInputMode;
            }
        }

        /// <summary>
        /// update the other things that need to be updated after the model has been updated
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // nothing more to do for run data of multiple experiments
            if(this.OriginalWellDisplayMode == WellDisplayMode.RunData && this.IsMultipleExperimentsType)
            {
                return;
            }
            
            if(this.m_plateProtocolModel != null)
            {
                // Removed first, as in InitializeNewPlateSetupModel, so each event is handled once.
                this.m_plateProtocolModel.ElementCollectionChanged -= this.PlateProtocolModel_ElementCollectionChanged;
                this.m_plateProtocolModel.PropertyChanged -= this.PlateProtocolModel_PropertyChanged;
                this.m_plateProtocolModel.ElementCollectionChanged += new EventHandler<ItemEventArgs<IPlateProtocolWell>>(this.PlateProtocolModel_ElementCollectionChanged);
                this.m_plateProtocolModel.PropertyChanged += new PropertyChangedEventHandler(this.PlateProtocolModel_PropertyChanged);
            }

            // update replicate usage when replicate useage changes
            if(this.m_plateRunScreenSetModel != null && 
                this.m_plateRunScreenSetModel.AnalysisScreenModel != null && 
                base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                this.IsReplicatesTreatCollectively = base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;
                base.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += new EventHandler(this.AnalysisCriteria_ReplicateUsageChanged);
            }

            this.SubscribeThresholdResultChangedEvent();
            this.SubscribeFluorescenceTermChangedEvent();
            this.SubscribePlateRunInstrumentDataEvents();

            // set if this is a QT 
            this.IsQualificationTest = this.CurrentProtocolType != ProtocolType.GenericData;

            // disable plate setup button if this is not Qual Test and not internal mode
            this.IsEnabledPlateSetup = (this.IsQualificationTest || ApplicationConfigurations.IsInternalMode) ? true : false;
        }

        /// <summary>
        /// initialize the new plate setup model to the ribbon button controller and other things that need
        /// to be done before the wells can be updated and displayed in the grid
        /// </summary>
        protected override void InitializeNewPlateSetupModel()
        {
            // Without a plate protocol there are no row or column counts, so the grid is left as
            // it was.
            if(this.m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol == null)
            {
                return;
            }

            this.m_contextMenuAutoIncrementText = LocalizationManager.GetLocalizedString("TurnOnAutoIncrement");
            // Rows and Columns must be set before UpdateWells, and the wells must exist before the
            // boundary below reads the selection model size.
            this.Rows = this.m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.RowCount;
            this.Columns = this.m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ColumnCount;
            // The whole plate shows, which is the zoom mode of the plate's own size.
            this.PlateDisplayZoomMode = ZoomModes.Maximum;
            this.CurrentProtocolType = this.m_plateRunScreenSetModel.CurrentProtocolType;
            this.UpdateWells();

            // The boundary covers the full grid. For example, a plate 12 wide and 8 high gives end
            // indices of 11 and 7.
            this.m_boundary = new ShallowPlateBoundary
            {
                StartColumnBoundIndex = 0,
                StartRowBoundIndex = 0,
                EndColumnBoundIndex = this.ShallowPlateSelectionModel.Width - 1,
                EndRowBoundIndex = this.ShallowPlateSelectionModel.Height - 1
            };
            this.m_shallowPlateSelectionModel.Boundaries = this.m_boundary;
            this.RefreshRowHeaderButtons();
            this.RefreshColumnHeaderButtons();

            // The header buttons and displayed wells are refreshed before the active well is
            // chosen, so that the active well is picked from the new layout.
            this.UpdateHeaderButtonsStates();
            this.UpdateDisplayWells();
            this.SetActiveWellOnShallowSelectionChange(this.ShallowPlateSelectionModel.GetActiveWell(this.m_includeBoundary));
            this.RaisePropertyChanged(() => this.ShallowPlateSelectionModel);
            // The field is assigned directly rather than through SelectedWells. This seeds the
            // starting selection without recording an undo action or reselecting the grid.
            this.m_selectedWells = this.ShallowPlateSelectionModel.GetSelectedWells();
            // Registering after the initial selection is seeded means undo and redo start from the
            // freshly loaded plate state.
            m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").Register(this);

            // Update the experiment  state
            if (ApplicationConfigurations.InComplianceMode)
            {
                // The read-only state is only recomputed in compliance mode. Otherwise
                // IsExperimentReadonly keeps its current value.
                UpdateExperimentReadonlyState();
            }

            if (this.m_shallowPlateSelectionModel != null)
            {
                this.m_shallowPlateSelectionModel.SelectionChanged -= this.ShallowPlateSelectionModel_SelectionChanged;       // this one is also needed to provide the change back to the screenset
                // Removing the handler before adding it keeps one subscription even when a new
                // plate setup model is loaded into the same view model.
                this.m_shallowPlateSelectionModel.SelectionChanged += this.ShallowPlateSelectionModel_SelectionChanged;
            }
            // Replicate errors are checked once the selection and wells reflect the new protocol.
            CheckForReplicateError();

            if (this.m_plateProtocolModel != null)
            {
                // Unsubscribing first stops handlers from piling up each time the model is
                // reinitialised.
                this.m_plateProtocolModel.ElementCollectionChanged -= this.PlateProtocolModel_ElementCollectionChanged;
                this.m_plateProtocolModel.PropertyChanged -= this.PlateProtocolModel_PropertyChanged;

                this.m_plateProtocolModel.ElementCollectionChanged += this.PlateProtocolModel_ElementCollectionChanged;
                this.m_plateProtocolModel.PropertyChanged += this.PlateProtocolModel_PropertyChanged;
            }

            // update replicate usage when replicate useage changes
            if (this.m_plateRunScreenSetModel != null &&
                this.m_plateRunScreenSetModel.AnalysisScreenModel != null &&
                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                // The replicate treatment is copied from the analysis criteria now, and the
                // ReplicateUsageChanged event keeps it in step later.
                this.IsReplicatesTreatCollectively = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;

                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= this.AnalysisCriteria_ReplicateUsageChanged;
                this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += this.AnalysisCriteria_ReplicateUsageChanged;
            }

            this.SubscribeThresholdResultChangedEvent();
            this.SubscribeFluorescenceTermChangedEvent();

            // The filter subscription applies only to analysis data, or to run data for a single
            // experiment. The && binds tighter than ||, so the multiple experiment check only
            // limits the run data case.
            if (this.OriginalWellDisplayMode == WellDisplayMode.AnalysisData || 
                this.OriginalWellDisplayMode == WellDisplayMode.RunData && !this.IsMultipleExperimentsType)
            {
                // subscribe to filter model change
                if (this.m_multiPlateRunScreenSetModel != null && this.m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= this.FilterModel_OnFilterChange;
                    this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += this.FilterModel_OnFilterChange;
                }
            }
        }
    }
}
