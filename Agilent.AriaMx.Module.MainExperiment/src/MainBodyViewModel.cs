/*
 * Drives the main body of one experiment tab. It tracks which page is selected across setup, run,
 * analysis and results, which page view is on top and visible, whether analysis and results are
 * enabled, the notes editor, and, in multiple-experiments mode, the list of project experiments.
 * Selection is a two-level hierarchy: each top-level flag remembers its last sub-page in a
 * MajorScreen field and reselects it, while each sub-page setter raises its parent. The setters
 * call into each other, and equality guards stop the recursion. Event-aggregator handlers filtered
 * by Key, plus PostUpdateForNewMultiPlateRunScreenSetModel whenever a new model is installed, feed
 * most state changes into these setters. View-supplied delegates load regions and show dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Module.MainExperiment.Events;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Exported to MEF as a non-shared part, so each import gets a new instance. All events it
    /// publishes or accepts are tagged with or filtered on the Key held by the base class, which
    /// keeps instances for different experiments from reacting to each other.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainBodyViewModel : QPCRViewModelBase
    {
        #region Constructors
          /// <summary>
        /// The constructor of MainBodyViewModel
        /// </summary>
        /// <param name="eventAggregator">Event Aggregator</param>
        /// <param name="experimentService">experiment serveice</param>
        [ImportingConstructor]
        public MainBodyViewModel(IEventAggregator eventAggregator, IExperimentService experimentService, IExperimentsContainer container) : base(eventAggregator, experimentService, container)
        {
            // TryParse leaves the value at 0 when parsing fails.
            int maxExperimentsInMEA;
            // A missing setting falls back to "8". A setting that is present but not an integer
            // parses to 0, which makes CanAddExperiment false for every count. For example, "12"
            // allows 12 experiments, a missing key allows 8, and "abc" allows none.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxExperimentsInMEA") ?? "8", out maxExperimentsInMEA);
            r_maximumAllowedExperimentsInMEA = maxExperimentsInMEA;
            // With m_checkViewUpdate true, the next time IsViewVisible is set to true the body
            // view is re-selected from m_updatedMode.
            m_checkViewUpdate = true;
            // Unknown is handled by UpdateSelectedBodyView the same way as Instrument_PlateSetup,
            // so a first show lands on plate setup unless a BodyViewSelectionChangedEvent has
            // requested another page first.
            m_updatedMode = MajorScreen.Unknown;
            // Arms SetVisibilityForFirstTime so the first page selection makes the setup, run and
            // analysis views visible once before the z-order is settled.
            m_firstTimeVisibility = true;
            // The same brush key is used again whenever a setup page is selected, and for a
            // single-plate or selected-experiment view in analysis. Results pages swap it for a
            // transparent brush.
            m_selectedProjectItemBrush = ShareResources.GetBrush("#FFBADDE9");
        }
        #endregion

        #region Commands

        /// <summary>
        /// Update BodyView Command
        /// </summary>
        public System.Windows.Input.ICommand UpdateBodyViewCommand { get; private set; }

        /// <summary>
        /// Open experiments selection panel command
        /// </summary>
        public System.Windows.Input.ICommand OpenExperimentsSelectionPanelCommand { get; private set; }

        /// <summary>
        /// Save experiment notes
        /// </summary>
        public System.Windows.Input.ICommand SaveExperimentNoteCommand { get; private set; }

        /// <summary>
        /// Remove experiment
        /// </summary>
        public System.Windows.Input.ICommand RemoveCommand { get; private set; }

        /// <summary>
        /// Plate Setup Help command
        /// </summary>
        public System.Windows.Input.ICommand PlateSetupHelpCommand { get; set; }

        /// <summary>
        /// Thermal Profile Help command
        /// </summary>
        public System.Windows.Input.ICommand ThermalProfileHelpCommand { get; set; }
        
        /// <summary>
        /// Run Status Help command
        /// </summary>
        public System.Windows.Input.ICommand RunStatusHelpCommand { get; set; }
        
        /// <summary>
        /// Run Raw Data Plots Help command
        /// </summary>
        public System.Windows.Input.ICommand RunRawDataPlotsHelpCommand { get; set; }

        /// <summary>
        /// Set Analysis Criteria Help command
        /// </summary>
        public System.Windows.Input.ICommand SetAnalysisCriteriaHelpCommand { get; set; }
        
        /// <summary>
        /// Analysis Graphical Displays Help command
        /// </summary>
        public System.Windows.Input.ICommand GraphicalDisplaysHelpCommand { get; set; }

        /// <summary>
        /// Generate Report Results Help command
        /// </summary>
        public System.Windows.Input.ICommand GenerateReportResultsHelpCommand { get; set; }
        
        /// <summary>
        /// Export Data Results command
        /// </summary>
        public System.Windows.Input.ICommand ExportDataResultsHelpCommand { get; set; }
        #endregion
        
        #region Properties

        /// <summary>
        /// whether is new experiment created
        /// </summary>
        public bool IsNewExperimentCreated { get; internal set; }

        /// <summary>
        /// The delegate bound with OpenExperimentsSelectionDialog method
        /// </summary>
        public Func<List<Infrastructure.Model.ProjectItemData>> OpenExperimentsSelectionDialogFunc { get; set; }


        /// <summary>
        /// To show message box
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

       /// <summary>
        /// Audit trail service
        /// </summary>
        public IAuditTrailService AuditTrailService
        {
            // Resolved lazily so the service locator is only queried when an audit entry is
            // actually written, which happens from SaveExperimentNote in compliance mode.
            get
            {
                if (m_auditTrailService == null)
                {
                    // Resolved on the first read only; the instance is cached in
                    // m_auditTrailService for every later read.
                    m_auditTrailService = ServiceLocator.Current.GetInstance<IAuditTrailService>();
                }
                return m_auditTrailService;
            }
        }

        /// <summary>
        /// Set by the view and called through OnLoadRegionComponent with a region name
        /// ("PlateRunRegion", "AnalysisRegion" or "GenerateReportRegion") and whether to load it.
        /// While it is null, region loads are skipped.
        /// </summary>
        public Action<String, bool> LoadRegionComponent { get; set; }
        
        /// <summary>
        /// Invoked when the user picks Cancel in the save-note prompt of
        /// CheckAndPromptToSaveExperimentNote, so the editor keeps focus instead of closing.
        /// </summary>
        public Action RevertFocusToExperimentNotes { get; set; }
        
        /// <summary>
        /// Invoked once, when a newly created user-defined experiment is first shown and is routed
        /// to the thermal profile page.
        /// </summary>
        public Action UpdateTrianglePointerState { get; set; }

        /// <summary>
        /// is this experiment in Multiple Experiments mode
        /// </summary>
        public bool IsMultipleExperimentsMode
        {
            get
            {
                return m_isMultipleExperimentsMode;
            }
            set
            {
                // The guard keeps repeated sets from reloading the plate run region or re-raising
                // the title change.
                if (m_isMultipleExperimentsMode == value)
                {
                    return;
                }
                m_isMultipleExperimentsMode = value;
                RaisePropertyChanged(() => IsMultipleExperimentsMode);
                // The plate run region is loaded only in single-experiment mode. Switching to
                // multiple-experiments mode passes false, and switching back passes true.
                OnLoadRegionComponent("PlateRunRegion", !value);
                if (value)
                {
                    // The notes title tracks the mode. Changing it also refreshes
                    // NotesLimitReachedMessage, which embeds the title.
                    ExperimentNoteTitle = LocalizationManager.ProjectNotes;
                }
                else
                {
                    ExperimentNoteTitle = LocalizationManager.ExperimentNotes;
                }
            }
        }

        /// <summary>
        /// if there is no experiment in  m_experiments dictionary
        /// </summary>
        public bool NoExperimentInProject
        {
            get
            {
                // Reads the observable list, not the plate model. The two are kept aligned by
                // AddExperiments, RemoveExperiment and
                // PostUpdateForNewMultiPlateRunScreenSetModel.
                return Experiments.Count == 0;
            }
        }
	
        public bool CanAddExperiment
        {
            get
            {
                // Both conditions must hold. With the default limit of 8, seven experiments allow
                // one more and eight do not. Any count is blocked while a results page has
                // disabled the project list.
                return Experiments.Count < r_maximumAllowedExperimentsInMEA && m_isProjectListEnabled;
            }
        }

        /// <summary>
        /// project list is enable or not
        /// </summary>
        public bool IsProjectListEnabled
        {
            get
            {
                return m_isProjectListEnabled;
            }
            set
            {
                if (m_isProjectListEnabled == value)
                {
                    return;
                }
                // The field is stored before the notifications so bindings re-reading
                // CanAddExperiment see the new value.
                m_isProjectListEnabled = value;
                RaisePropertyChanged(() => IsProjectListEnabled);
                // CanAddExperiment is derived from this flag, so it has to be raised here as well.
                RaisePropertyChanged(() => CanAddExperiment);
            }
        }

        /// <summary>
        /// Chosen by the page setters and by the ToggleSelectedExperimentModeEvent handler. It is
        /// only changed while IsMultipleExperimentsType is true.
        /// </summary>
        public Brush SelectedProjectItemBrush
        {
            get
            {
                return m_selectedProjectItemBrush;
            }
            set
            {
                // Brush reference equality; a different brush instance of the same colour still
                // raises a change.
                if (m_selectedProjectItemBrush == value)
                {
                    return;
                }
                m_selectedProjectItemBrush = value;
                RaisePropertyChanged(() => SelectedProjectItemBrush);
            }
        }

        /// <summary>
        /// is note enabled or not
        /// </summary>
        public bool IsExperimentNoteEnabled
        {
            get
            {
                return m_isExperimentNoteEnabled;
            }
            set
            {
                if (m_isExperimentNoteEnabled == value)
                {
                    return;
                }
                m_isExperimentNoteEnabled = value;
                RaisePropertyChanged(() => IsExperimentNoteEnabled);
            }
        }

       /// <summary>
        /// is note read only or not
        /// </summary>
        public bool IsExperimentNoteReadOnly
        {
            get
            {
                return m_isExperimentNoteReadOnly;
            }
            set
            {
                if (m_isExperimentNoteReadOnly == value)
                {
                    return;
                }
                m_isExperimentNoteReadOnly = value;
                RaisePropertyChanged(() => IsExperimentNoteReadOnly);
            }
        }

        /// <summary>
        /// Experiments
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProjectItemData> Experiments
        {
            get
            {
                return m_experiments;
            }
            set
            {
                if (m_experiments == value)
                {
                    return;
                }
                m_experiments = value;
                UpdateExperimentsStates();
            }
        }

        /// <summary>
        /// Selected plate index
        /// </summary>
        public int SelectedPlateIndex
        {
            get
            {
                return m_selectedPlateIndex;
            }
            set
            {
                if (m_selectedPlateIndex == value)
                {
                    return;
                }
                // Stored and announced before any side effects, so a -1 (no selection) is still
                // pushed to bindings even though nothing is published for it.
                m_selectedPlateIndex = value;
                RaisePropertyChanged(() => SelectedPlateIndex);
                // Negative indices never publish. m_ignorePlateIndexChange suppresses publication
                // while RemoveExperiment or AddExperiments are restructuring the list;
                // ExperimentsAddedInProjectEvent and PostUpdateForNewMultiPlateRunScreenSetModel
                // clear it again before they pick a selection.
                if (m_selectedPlateIndex >= 0 && !m_ignorePlateIndexChange)
                {
                    //All experiments are excluded from  analysis
                    if (Experiments.All(n => !n.IsIncluded))
                    {
                        // Keeps at least one experiment included: if every one is excluded, the
                        // one just selected is re-included. The index must therefore be valid for
                        // Experiments as well as for the plate model.
                        Experiments[value].IsIncluded = true;
                    }
                    // Other view models receive the Key and the new index, so only the tab owning
                    // this experiment reacts.
                    m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Publish(new KeyValuePair<string, int>(Key, value));
                }
                // In read-only note mode the note editor follows the selection. Selecting plate 2
                // shows that plate's stored note in TextNote; this happens even while index
                // changes are being ignored.
                if (IsExperimentNoteReadOnly && value >= 0)
                {
                    // Indexes the multi-plate model directly, so the value must be below its
                    // PlateCount.
                    TextNote = m_multiPlateRunScreenSetModel[value].Note;
                }
            }
        }

        /// <summary>
        /// is plate setup thermal profile selected
        /// </summary>
        public bool IsPlateSetupThermalProfileSelected
        {
            get
            {
                return m_isPlateSetupThermalProfileSelected;
            }
            set
            {
                if (value == m_isPlateSetupThermalProfileSelected)
                {
                    return;
                }
                // The field is written before the sub-page setters run. When those setters set
                // this property back to true, the equality guard returns at once, which stops the
                // mutual recursion.
                m_isPlateSetupThermalProfileSelected = value;
                if (value)
                {
                    if (IsMultipleExperimentsType)
                    {
                        SelectedProjectItemBrush = ShareResources.GetBrush("#FFBADDE9");
                    }
                    // With no remembered setup page, plate setup is the default. Otherwise the
                    // last visited sub-page from m_setupPage is restored.
                    if (m_setupPage == MajorScreen.Unknown)
                    {
                        IsPlateSetupSelected = true;
                    }
                    else if (m_setupPage == MajorScreen.Instrument_PlateSetup)
                    {
                        IsPlateSetupSelected = true;
                    }
                    else if (m_setupPage == MajorScreen.Instrument_ThermalProfile)
                    {
                        IsThermalProfileSelected = true;
                    }
                }
                else
                {
                    // Deselecting clears only the active sub-page, and m_setupPage is left
                    // untouched, so reselecting this group returns to the same sub-page.
                    if (IsPlateSetupSelected)
                    {
                        IsPlateSetupSelected = false;
                    }
                    else if (IsThermalProfileSelected)
                    {
                        IsThermalProfileSelected = false;
                    }
                }
                // Raised after the sub-page changes, so listeners of the group flag already see
                // the sub-page state.
                RaisePropertyChanged(() => IsPlateSetupThermalProfileSelected);
            }
        }

        /// <summary>
        /// is plate setup selected
        /// </summary>
        public bool IsPlateSetupSelected
        {
            get
            {
                return m_isPlateSetupSelected;
            }
            set
            {
                if (value == m_isPlateSetupSelected)
                {
                    return;
                }
                // The field is set before raising the parent, so the parent's attempt to select
                // this page again hits the equality guard.
                m_isPlateSetupSelected = value;
                if (value)
                {
                    // Remembered so IsPlateSetupThermalProfileSelected can restore plate setup the
                    // next time the setup group is chosen.
                    m_setupPage = MajorScreen.Instrument_PlateSetup;
                    IsPlateSetupThermalProfileSelected = true;
                }
                RaisePropertyChanged(() => IsPlateSetupSelected);
                // Runs on both select and deselect. On deselect it recomputes from whatever page
                // is still selected, and leaves things unchanged if none is.
                UpdateZIndicesAndVisibility();
                // Returning to a setup page in multiple-experiments mode re-enables the project
                // list that the results pages switch off. Deselecting never disables it here.
                if (IsMultipleExperimentsType)
                {
                    if (value)
                    {
                        IsProjectListEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// is Thermal Profile selected
        /// </summary>
        public bool IsThermalProfileSelected
        {
            get
            {
                return m_isThermalProfileSelected;
            }
            set
            {
                if (value == m_isThermalProfileSelected)
                {
                    return;
                }
                m_isThermalProfileSelected = value;
                if (value)
                {
                    // Remembered so the setup group restores the thermal profile page when
                    // reselected.
                    m_setupPage = MajorScreen.Instrument_ThermalProfile;
                    IsPlateSetupThermalProfileSelected = true;
                }
                RaisePropertyChanged(() => IsThermalProfileSelected);
                // Plate setup and thermal profile are separate views, so a switch between them
                // always needs a z-order recompute.
                UpdateZIndicesAndVisibility();
                // As with plate setup, selecting this page re-enables the project list in
                // multiple-experiments mode.
                if (IsMultipleExperimentsType)
                {
                    if (value)
                    {
                        IsProjectListEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// is Plate Run selected
        /// </summary>
        public bool IsPlateRunSelected
        {
            get
            {
                return m_isPlateRunSelected;
            }
            set
            {
                if (value == m_isPlateRunSelected)
                {
                    return;
                }
                m_isPlateRunSelected = value;
                if (value)
                {
                    // Unknown means the run group has never been visited, so run status is the
                    // default.
                    if (m_runPage == MajorScreen.Unknown)
                    {
                        IsRunStatusSelected = true;
                    }
                    else if (m_runPage == MajorScreen.Run_Status)
                    {
                        IsRunStatusSelected = true;
                    }
                    else if (m_runPage == MajorScreen.Run_RawDataPlots)
                    {
                        IsRunRawDataPlotsSelected = true;
                    }
                }
                else
                {
                    // Only the active sub-page is cleared; m_runPage keeps it for the next visit.
                    if (IsRunStatusSelected)
                    {
                        IsRunStatusSelected = false;
                    }
                    else if (IsRunRawDataPlotsSelected)
                    {
                        IsRunRawDataPlotsSelected = false;
                    }
                }
                RaisePropertyChanged(() => IsPlateRunSelected);
                // Both run sub-pages share the plate run view, so the z-order is recomputed at
                // group level rather than in the sub-page setters.
                UpdateZIndicesAndVisibility();
            }
        }

        /// <summary>
        /// is run status selected
        /// </summary>
        public bool IsRunStatusSelected
        {
            get
            {
                return m_isRunStatusSelected;
            }
            set
            {
                if (value == m_isRunStatusSelected)
                {
                    return;
                }
                m_isRunStatusSelected = value;
                if (value)
                {
                    // Remembered for IsPlateRunSelected. Raising the parent is what brings the
                    // plate run view to the top, through its UpdateZIndicesAndVisibility call.
                    m_runPage = MajorScreen.Run_Status;
                    IsPlateRunSelected = true;
                }
                RaisePropertyChanged(() => IsRunStatusSelected);

                // Only a selection is published; clearing the flag sends nothing, so subscribers
                // keep the last mode until another sub-page is chosen.
                if (m_eventAggregator != null)
                {
                    if (value)
                    {
                        m_eventAggregator.GetEvent<PlateRunModeChangedEvent>().Publish(new KeyValuePair<string, PlateRunMode>(Key, PlateRunMode.RunStatus));
                    }
                }
            }
        }
        
        /// <summary>
        /// is run raw data selected
        /// </summary>
        public bool IsRunRawDataPlotsSelected
        {
            get
            {
                return m_isRunRawDataPlotsSelected;
            }
            set
            {
                if (value == m_isRunRawDataPlotsSelected)
                {
                    return;
                }
                m_isRunRawDataPlotsSelected = value;
                if (value)
                {
                    // Remembered so a later run-group selection reopens the raw data plots.
                    m_runPage = MajorScreen.Run_RawDataPlots;
                    IsPlateRunSelected = true;
                }
                RaisePropertyChanged(() => IsRunRawDataPlotsSelected);

                if (m_eventAggregator != null)
                {
                    if (value)
                    {
                        // Publishes the mode with Key so the plate run views of this experiment
                        // switch their content.
                        m_eventAggregator.GetEvent<PlateRunModeChangedEvent>().Publish(new KeyValuePair<string, PlateRunMode>(Key, PlateRunMode.RawDataPlots));
                    }
                }
            }
        }

        /// <summary>
        /// is analysis selected
        /// </summary>
        public bool IsAnalysisSelected
        {
            get
            {
                return m_isAnalysisSelected;
            }
            set
            {
                if (value == m_isAnalysisSelected)
                {
                    return;
                }
                m_isAnalysisSelected = value;
                if (value)
                {
                    if (IsMultipleExperimentsType)
                    {
                        // In multiple-experiments mode the selected-item highlight stays only when
                        // a single experiment is being viewed. For example, with three plates and
                        // the selected-experiment toggle off the brush becomes transparent; with
                        // one plate it stays highlighted.
                        SelectedProjectItemBrush = m_showSelectedExperimentInMEA || m_multiPlateRunScreenSetModel.PlateCount == 1 ? ShareResources.GetBrush("#FFBADDE9") : Brushes.Transparent;
                    }
                    // Restores the last analysis sub-page, with analysis criteria as the default
                    // for a first visit.
                    if (m_analysisPage == MajorScreen.Unknown)
                    {
                        IsAnalysisCriteriaSelected = true;
                    }
                    else if (m_analysisPage == MajorScreen.Analysis_AnalysisCriteria)
                    {
                        IsAnalysisCriteriaSelected = true;
                    }
                    else if (m_analysisPage == MajorScreen.Analysis_GraphicalDisplays)
                    {
                        IsAnalysisPlotsSelected = true;
                    }
                    // The first time only, after a new experiment's drag drops Amp Plot or the HCP file is loaded, prompt the user to open the corresponding file.
                    if (!m_isPromptHCPFileDialog)
                    {
                        m_eventAggregator.GetEvent<GetIsAnalysisSelectedEvent>().Publish(new KeyValuePair<string, bool>(Key, true));
                        m_isPromptHCPFileDialog = true;
                    }
                }
                else
                {
                    // Only the first selected sub-page in this order is cleared. The text report
                    // page does not update m_analysisPage, so it is never the one restored on
                    // reselection.
                    if (IsAnalysisCriteriaSelected)
                    {
                        IsAnalysisCriteriaSelected = false;
                    }
                    else if (IsAnalysisPlotsSelected)
                    {
                        IsAnalysisPlotsSelected = false;
                    }
                    else if (IsAnalysisTextReportSelected)
                    {
                        IsAnalysisTextReportSelected = false;
                    }
                }
                RaisePropertyChanged(() => IsAnalysisSelected);
                // Criteria and plots share the analysis view, so the z-order is recomputed at
                // group level only.
                UpdateZIndicesAndVisibility();
            }
        }

        /// <summary>
        /// is analysis criteria selected
        /// </summary>
        public bool IsAnalysisCriteriaSelected
        {
            get
            {
                return m_isAnalysisCriteriaSelected;
            }
            set
            {
                if (value == m_isAnalysisCriteriaSelected)
                {
                    return;
                }
                m_isAnalysisCriteriaSelected = value;
                if (value)
                {
                    // Remembered for the next analysis-group selection; raising the parent brings
                    // the analysis view forward.
                    m_analysisPage = MajorScreen.Analysis_AnalysisCriteria;
                    IsAnalysisSelected = true;
                }
                RaisePropertyChanged(() => IsAnalysisCriteriaSelected);

                if (m_eventAggregator != null)
                {
                    if (value)
                    {
                        // Tells the analysis views of this Key which content to show. Deselection
                        // publishes nothing.
                        m_eventAggregator.GetEvent<AnalysisSelectionModeChangedEvent>().Publish(new KeyValuePair<string, AnalysisSelectionMode>(Key, AnalysisSelectionMode.AnalysisCriteria));
                    }
                }
                // Selecting analysis criteria re-enables the project list in multiple-experiments
                // mode, undoing a results page's disable.
                if (IsMultipleExperimentsType)
                {
                    if (value)
                    {
                        IsProjectListEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// is analysis plots selected
        /// </summary>
        public bool IsAnalysisPlotsSelected
        {
            get
            {
                return m_isAnalysisPlotsSelected;
            }
            set
            {
                if (value == m_isAnalysisPlotsSelected)
                {
                    return;
                }
                m_isAnalysisPlotsSelected = value;

                if (value)
                {
                    // Once set, this flag stops the ActivateMainAnalysisEvent handler from forcing
                    // the plots page again. Nothing in this class sets it back to false.
                    m_isGraphicalDisplaysEnabledFirstTime = true;
                    // Remembered so the analysis group reopens graphical displays next time.
                    m_analysisPage = MajorScreen.Analysis_GraphicalDisplays;
                    IsAnalysisSelected = true;
                }
                RaisePropertyChanged(() => IsAnalysisPlotsSelected);

                if (m_eventAggregator != null)
                {
                    if (value)
                    {
                        // Announces the plots mode for this Key only on selection.
                        m_eventAggregator.GetEvent<AnalysisSelectionModeChangedEvent>().Publish(new KeyValuePair<string, AnalysisSelectionMode>(Key, AnalysisSelectionMode.Plots));
                    }
                }
                // Like criteria, selecting plots re-enables the project list in
                // multiple-experiments mode.
                if (IsMultipleExperimentsType)
                {
                    if (value)
                    {
                        IsProjectListEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// is analysis text reporting selected
        /// </summary>
        public bool IsAnalysisTextReportSelected
        {
            get
            {
                return m_isAnalysisTextReportSelected;
            }
            set
            {
                if (value == m_isAnalysisTextReportSelected)
                {
                    return;
                }
                m_isAnalysisTextReportSelected = value;
                // Raises the analysis group but does not record itself in m_analysisPage, so it is
                // never the remembered analysis sub-page.
                if (value)
                {
                    IsAnalysisSelected = true;
                }
                RaisePropertyChanged(() => IsAnalysisTextReportSelected);

                if (m_eventAggregator != null)
                {
                    if (value)
                    {
                        // Publishes the text report mode for this Key on selection only.
                        m_eventAggregator.GetEvent<AnalysisSelectionModeChangedEvent>().Publish(new KeyValuePair<string, AnalysisSelectionMode>(Key, AnalysisSelectionMode.TextReport));
                    }
                }
            }
        }

        /// <summary>
        /// is result selected
        /// </summary>
        public bool IsResultSelected
        {
            get
            {
                return m_isResultSelected;
            }
            set
            {
                if (value == m_isResultSelected)
                {
                    return;
                }
                m_isResultSelected = value;
                if (value)
                {
                    if (IsMultipleExperimentsType)
                    {
                        // In multiple-experiments mode the results pages never highlight a
                        // selected experiment.
                        SelectedProjectItemBrush = Brushes.Transparent;
                    }
                    // Generate report is the default results page; m_reportPage restores the last
                    // one otherwise.
                    if (m_reportPage == MajorScreen.Unknown)
                    {
                        IsGenerateReportSelected = true;
                    }
                    else if (m_reportPage == MajorScreen.GenerateReport_Results)
                    {
                        IsGenerateReportSelected = true;
                    }
                    else if (m_reportPage == MajorScreen.ExportData_Results)
                    {
                        IsExportDataSelected = true;
                    }
                }
                else
                {
                    // Only the active results sub-page is cleared; m_reportPage keeps it.
                    if (IsGenerateReportSelected)
                    {
                        IsGenerateReportSelected = false;
                    }
                    else if (IsExportDataSelected)
                    {
                        IsExportDataSelected = false;
                    }
                }
                // This setter does no z-order work; each results sub-page has its own view, so the
                // sub-page setters recompute it.
                RaisePropertyChanged(() => IsResultSelected);
            }
        }

        /// <summary>
        /// is generate report selected
        /// </summary>
        public bool IsGenerateReportSelected
        {
            get
            {
                return m_isGenerateReportSelected;
            }
            set
            {
                if (value == m_isGenerateReportSelected)
                {
                    return;
                }
                m_isGenerateReportSelected = value;
                if (value)
                {
                    // Remembered for the next results-group selection.
                    m_reportPage = MajorScreen.GenerateReport_Results;
                    IsResultSelected = true;
                }
                RaisePropertyChanged(() => IsGenerateReportSelected);
                // Generate report has its own view, so the z-order is recomputed whenever this
                // flag changes.
                UpdateZIndicesAndVisibility();

                // Inside the value branch the assignment always sets the list to disabled. That
                // also turns CanAddExperiment false until a setup or analysis page re-enables it.
                if (IsMultipleExperimentsType)
                {
                    if (value)
                    {
                        IsProjectListEnabled = !value;
                    }
                }

                // Read after all side effects, so the section is loaded each time this page
                // becomes selected, including re-selection after another page.
                if (IsGenerateReportSelected)
                {
                    LoadGenerateReportSection();
                }
            }
        }

        /// <summary>
        /// is export data selected
        /// </summary>
        public bool IsExportDataSelected
        {
            get
            {
                return m_isExportDataSelected;
            }
            set
            {
                if (value == m_isExportDataSelected)
                {
                    return;
                }
                m_isExportDataSelected = value;
                if (value)
                {
                    // Remembered so the results group can reopen export data.
                    m_reportPage = MajorScreen.ExportData_Results;
                    IsResultSelected = true;
                }
                RaisePropertyChanged(() => IsExportDataSelected);
                // Export data has its own view, so a z-order recompute follows every change.
                UpdateZIndicesAndVisibility();

                // As with generate report, this always disables the project list while export data
                // is selected in multiple-experiments mode.
                if (IsMultipleExperimentsType)
                {
                    if (value)
                    {
                        IsProjectListEnabled = !value;
                    }
                }

                // Each selection shows the progress bar and queues the export section load for
                // this Key.
                if (IsExportDataSelected)
                {
                    LoadExportDataSection();
                }
            }

        }

        /// <summary>
        /// whether has thermal profile
        /// </summary>
        public bool IsThermalProfileAvailable
        {
            get
            {
                return m_isThermalProfileAvailable;
            }
            set
            {
                if (value == m_isThermalProfileAvailable)
                {
                    return;
                }
                // Only changed by UpdateAvailableViews; protocols it does not list leave the
                // previous value in place.
                m_isThermalProfileAvailable = value;
                RaisePropertyChanged(() => IsThermalProfileAvailable);
            }
        }

        /// <summary>
        /// is enable analysis module
        /// </summary>
        public bool IsEnableAnalysisModule
        {
            get
            {
                return m_isEnableAnalysisModule;
            }
            set
            {
                //If the protocol is Missing Data, disable the analysis module and result module

                if (value && (PlateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.IsMissingData)
                {
                    value = false;
                }
                // Runs before the equality guard, so every assignment of true, even a repeated
                // one, re-arms first-time visibility and queues another z-order refresh.
                if (value)
                {
                    m_firstTimeVisibility = true;
                    SetVisibilityForFirstTime();
                }

                if (value == m_isEnableAnalysisModule)
                {
                    return;
                }
                // Results availability depends on analysis being enabled, so both properties are
                // raised together.
                m_isEnableAnalysisModule = value;

                RaisePropertyChanged(() => IsEnableAnalysisModule);
                RaisePropertyChanged(() => IsEnableResultModule);
                // Enabling loads the analysis region and disabling unloads it, through the view's
                // callback.
                OnLoadRegionComponent("AnalysisRegion", value);
            }
        }

        /// <summary>
        /// is enable result module
        /// </summary>
        public bool IsEnableResultModule
        {
            get
            {
                return m_isEnableResultModule;
            }
            set
            {
                // The override only applies once a plate model exists; without one the value is
                // stored as given.
                if (PlateRunScreenSetModel != null)
                {
                    // HRM experiments and missing-data experiments never get a results module.
                    // Like the analysis setter, this needs the model to be a
                    // SinglePlateRunScreenSetModel unless the protocol is HRM.
                    if (PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.HRM || (PlateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.IsMissingData)
                    {
                        if(value)
                            value = false;
                    }
                }
                if (m_isEnableResultModule == value)
                {
                    return;
                }
                m_isEnableResultModule = value;
                RaisePropertyChanged(() => IsEnableResultModule);
                // Loads or unloads the report region through the view's callback.
                OnLoadRegionComponent("GenerateReportRegion", value);
            }
        }

        /// <summary>
        /// is view visible
        /// </summary>
        public bool IsViewVisible
        {
            get
            {
                return m_isViewVisible;
            }
            set
            {
                // There is no equality guard. The field is stored first because
                // UpdateSelectedBodyView returns at once while IsViewVisible is false.
                m_isViewVisible = value;
                if (value)
                {
                    // A pending selection is applied only if one was requested (m_checkViewUpdate)
                    // and it differs from the last mode actually applied (m_selectedMode).
                    if (m_checkViewUpdate && m_selectedMode != m_updatedMode)
                    {
                        // A freshly created user-defined experiment with at least one plate opens
                        // on the thermal profile page once. IsNewExperimentCreated is cleared so
                        // later shows use the requested mode.
                        if (IsNewExperimentCreated && m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 && m_multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.UserDefined)
                        {
                            UpdateSelectedBodyView(MajorScreen.Instrument_ThermalProfile);
                            IsNewExperimentCreated = false;
                            if (UpdateTrianglePointerState != null)
                            {
                                UpdateTrianglePointerState.Invoke();
                            }
                        }
                        else
                        {
                            // Applies the mode last requested by BodyViewSelectionChangedEvent or
                            // reset by the constructor and UpdateConvertedExperimentEvent.
                            UpdateSelectedBodyView(m_updatedMode);
                        }
                    }
                    // The help topic is refreshed on every show, even when no page change was
                    // pending.
                    UpdateHelpProviderState();
                }
            }
        }
        
        /// <summary>
        /// is experiment note open
        /// </summary>
        public bool IsExperimentNoteOpen
        {
            get
            {
                return m_isExperimentNoteOpen;
            }
            set
            {
                if (value == m_isExperimentNoteOpen)
                {
                    return;
                }
                m_isExperimentNoteOpen = value;
                RaisePropertyChanged(() => IsExperimentNoteOpen);
            }
        }

        /// <summary>
        /// is edit by user
        /// </summary>
        public bool IsEditByUser
        {
            get
            {
                return m_isEditByUser;
            }
            set
            {
                if (value == m_isEditByUser)
                {
                    return;
                }
                m_isEditByUser = value;
                RaisePropertyChanged(() => IsEditByUser);
            }
        }

        /// <summary>
        /// is experiment note save into amxa file
        /// </summary>
        public bool IsExperimentNoteSaveIntoAMXD
        {
            get
            {
                return m_isExperimentNoteSaveIntoAMXD;
            }
            set
            {
                // No equality guard: every assignment rewrites the note undo manager's changed
                // flag.
                m_isExperimentNoteSaveIntoAMXD = value;
                if (m_isExperimentNoteSaveIntoAMXD)
                {
                    // True marks the note undo manager as unchanged and false marks it changed.
                    // This requires an undo manager registered under Key and EXPERIMENTNOTE_KEY.
                    m_experimentService.GetUndoRedoManager(Key, EXPERIMENTNOTE_KEY).IsChanged = false;
                }
                else if (!m_isExperimentNoteSaveIntoAMXD)
                {
                    m_experimentService.GetUndoRedoManager(Key, EXPERIMENTNOTE_KEY).IsChanged = true;
                }
                RaisePropertyChanged(() => IsExperimentNoteSaveIntoAMXD);
            }
        }

        /// <summary>
        /// is ExperimentNote Button checked or not
        /// </summary>
        public bool IsExperimentNoteButtonChecked
        {
            get
            {
                return m_isExperimentNoteButtonChecked;
            }
            set
            {
                if (value == m_isExperimentNoteButtonChecked)
                {
                    return;
                }
                m_isExperimentNoteButtonChecked = value;
                RaisePropertyChanged(() => IsExperimentNoteButtonChecked);
            }
        }

        /// <summary>
        /// is ExperimentNote Image Button checked or not
        /// </summary>
        public bool IsExperimentNoteImageButtonChecked
        {
            get
            {
                return m_isExperimentNoteImageButtonChecked;
            }
            set
            {
                if (value == m_isExperimentNoteImageButtonChecked)
                {
                    return;
                }
                m_isExperimentNoteImageButtonChecked = value;
                RaisePropertyChanged(() => IsExperimentNoteImageButtonChecked);
            }
        }

        /// <summary>
        /// Z index of Setup Plate View
        /// </summary>
        public int ZIndexOfSetupPlateView
        {
            get
            {
                return m_zIndexOfSetupPlateView;
            }
            set
            {
                if (value == m_zIndexOfSetupPlateView)
                {
                    return;
                }
                m_zIndexOfSetupPlateView = value;
                RaisePropertyChanged(() => ZIndexOfSetupPlateView);
            }
        }

        /// <summary>
        /// Z index of Setup thermal profile View
        /// </summary>
        public int ZIndexOfSetupThermalProfileView
        {
            get
            {
                return m_zIndexOfSetupThermalProfileView;
            }
            set
            {
                if (value == m_zIndexOfSetupThermalProfileView)
                {
                    return;
                }
                m_zIndexOfSetupThermalProfileView = value;
                RaisePropertyChanged(() => ZIndexOfSetupThermalProfileView);
            }
        }

        /// <summary>
        /// Z index of plate run View
        /// </summary>
        public int ZIndexOfPlateRunView
        {
            get
            {
                return m_zIndexOfPlateRunView;
            }
            set
            {
                if (value == m_zIndexOfPlateRunView)
                {
                    return;
                }
                m_zIndexOfPlateRunView = value;
                RaisePropertyChanged(() => ZIndexOfPlateRunView);
            }
        }

        /// <summary>
        /// Z index of analysis View
        /// </summary>
        public int ZIndexOfAnalysisView
        {
            get
            {
                return m_zIndexOfAnalysisView;
            }
            set
            {
                if (value == m_zIndexOfAnalysisView)
                {
                    return;
                }
                m_zIndexOfAnalysisView = value;
                RaisePropertyChanged(() => ZIndexOfAnalysisView);
            }
        }

        /// <summary>
        /// Z index of generate report View
        /// </summary>
        public int ZIndexOfGenerateReportView
        {
            get
            {
                return m_zIndexOfGenerateReportView;
            }
            set
            {
                if (value == m_zIndexOfGenerateReportView)
                {
                    return;
                }
                m_zIndexOfGenerateReportView = value;
                RaisePropertyChanged(() => ZIndexOfGenerateReportView);
            }
        }

        /// <summary>
        /// Z index of export data View
        /// </summary>
        public int ZIndexOfExportDataView
        {
            get
            {
                return m_zIndexOfExportDataView;
            }
            set
            {
                if (value == m_zIndexOfExportDataView)
                {
                    return;
                }
                m_zIndexOfExportDataView = value;
                RaisePropertyChanged(() => ZIndexOfExportDataView);
            }
        }


        /// <summary>
        /// visibility of Setup Plate View
        /// </summary>
        public Visibility VisibilityOfSetupPlateView
        {
            get
            {
                return m_visibilityOfSetupPlateView;
            }
            set
            {
                if (value == m_visibilityOfSetupPlateView)
                {
                    return;
                }
                m_visibilityOfSetupPlateView = value;
                RaisePropertyChanged(() => VisibilityOfSetupPlateView);
            }
        }

        /// <summary>
        /// visibility of Setup thermal profile View
        /// </summary>
        public Visibility VisibilityOfSetupThermalProfileView
        {
            get
            {
                return m_visibilityOfSetupThermalProfileView;
            }
            set
            {
                if (value == m_visibilityOfSetupThermalProfileView)
                {
                    return;
                }
                m_visibilityOfSetupThermalProfileView = value;
                RaisePropertyChanged(() => VisibilityOfSetupThermalProfileView);
            }
        }

        /// <summary>
        /// visibility of plate run View
        /// </summary>
        public Visibility VisibilityOfPlateRunView
        {
            get
            {
                return m_visibilityOfPlateRunView;
            }
            set
            {
                if (value == m_visibilityOfPlateRunView)
                {
                    return;
                }
                m_visibilityOfPlateRunView = value;
                RaisePropertyChanged(() => VisibilityOfPlateRunView);
            }
        }

        /// <summary>
        /// visibility of analysis View
        /// </summary>
        public Visibility VisibilityOfAnalysisView
        {
            get
            {
                return m_visibilityOfAnalysisView;
            }
            set
            {
                if (value == m_visibilityOfAnalysisView)
                {
                    return;
                }
                m_visibilityOfAnalysisView = value;
                RaisePropertyChanged(() => VisibilityOfAnalysisView);
            }
        }

        /// <summary>
        /// visibility of generate report View
        /// </summary>
        public Visibility VisibilityOfGenerateReportView
        {
            get
            {
                return m_visibilityOfGenerateReportView;
            }
            set
            {
                if (value == m_visibilityOfGenerateReportView)
                {
                    return;
                }
                m_visibilityOfGenerateReportView = value;
                RaisePropertyChanged(() => VisibilityOfGenerateReportView);
            }
        }

        /// <summary>
        /// visibility of export data View
        /// </summary>
        public Visibility VisibilityOfExportDataView
        {
            get
            {
                return m_visibilityOfExportDataView;
            }
            set
            {
                if (value == m_visibilityOfExportDataView)
                {
                    return;
                }
                m_visibilityOfExportDataView = value;
                RaisePropertyChanged(() => VisibilityOfExportDataView);
            }
        }

        /// <summary>
        /// caption what content need to be editted
        /// </summary>
        public string TextNote
        {
            get
            {
                return m_textNote;
            }
            set
            {
                if (value == m_textNote)
                {
                    return;
                }
                m_textNote = value;
                RaisePropertyChanged(() => TextNote);
            }
        }

        /// <summary>
        /// experiment note should save
        /// </summary>
        public string ExperimentNote
        {
            get
            {
                return m_experimentNote;
            }
            set
            {
                if (value == m_experimentNote)
                {
                    return;
                }
                m_experimentNote = value;
                RaisePropertyChanged(() => ExperimentNote);
            }
        }

        /// <summary>
        /// experiment note title
        /// </summary>
        public string ExperimentNoteTitle
        {
            get
            {
                return m_experimentNoteTitle;
            }
            set
            {
                if (value == m_experimentNoteTitle)
                {
                    return;
                }
                m_experimentNoteTitle = value;
                RaisePropertyChanged(() => ExperimentNoteTitle);
                // The limit message embeds the title, so it must be refreshed when the title
                // changes.
                RaisePropertyChanged(() => NotesLimitReachedMessage);
            }
        }

        public string NotesLimitReachedMessage
        {
            get
            {
                // The text limit takes precedence. If both limits are reached only the text
                // message is shown, and if neither is reached the result is an empty string.
                if (IsTextLimitReached)
                {
                    // For example, with the title set to the localized project notes string, the
                    // format inserts that title into the limit message.
                    return string.Format(LocalizationManager.NotesLimitReachedMessage, ExperimentNoteTitle);
                }
                else if (IsEntryLimitReached)
                {
                    return LocalizationManager.EntryLimitReachedMessage;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// This flag is to check whether two parts finished with one or one part is still running.
        /// </summary>
        public bool IsExperimentCompleted { get; set; }

        /// <summary>
        /// Flag indicates if our instrument show error icon.
        /// </summary>
        public bool ShowInstrumentErrorIcon
        {
            get
            {
                return m_showInstrumentErrorIcon;
            }
            set
            {
                if (m_showInstrumentErrorIcon == value)
                {
                    return;
                }
                m_showInstrumentErrorIcon = value;
                RaisePropertyChanged(() => ShowInstrumentErrorIcon);
            }
        }

        /// <summary>
        /// Instrument error text shown in Error tooltip.
        /// </summary>
        public string InstrumentErrorText
        {
            get
            {
                return m_instrumentErrorText;
            }
            set
            {
                // No equality guard, because CheckForInstrumentErrors rebuilds this text in
                // several steps and bindings should see the final value.
                m_instrumentErrorText = value;
                RaisePropertyChanged(() => InstrumentErrorText);
            }
        }

        public string DisableAddExperimentTooltip
        {
            get
            {
                // Formats the configured limit into the tooltip, e.g. 8 with the default setting,
                // or 0 when the setting did not parse.
                return string.Format(LocalizationManager.DisableAddExperimentReachLimitTooltip, r_maximumAllowedExperimentsInMEA);
            }
        }

        public bool IsTextLimitReached
        {
            get
            {
                return m_isTextLimitReached;
            }
            set
            {
                if (m_isTextLimitReached == value)
                {
                    return;
                }
                m_isTextLimitReached = value;
                // Only the derived message is raised; nothing binds to this flag through change
                // notification here.
                RaisePropertyChanged(() => NotesLimitReachedMessage);
            }
        }

        public bool IsEntryLimitReached
        {
            get
            {
                return m_isEntryLimitReached;
            }
            set
            {
                if (m_isEntryLimitReached == value)
                {
                    return;
                }
                m_isEntryLimitReached = value;
                // Same as the text limit: only the derived message is refreshed.
                RaisePropertyChanged(() => NotesLimitReachedMessage);
            }
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// initial commands
        /// </summary>
        protected override void InitializeCommands()
        {
            //init command
            UpdateBodyViewCommand = new RelayCommand(n =>
            {
                // The parameter's text is parsed as a MajorScreen name by UpdateBodyView(string).
                // Names that do not parse do nothing.
                UpdateBodyView(n.ToString());
            },
            n => true);

            SaveExperimentNoteCommand = new RelayCommand(n =>
            {
                SaveExperimentNote();
            },
           n =>
           {
               // Saving is allowed only after a user edit, once the experiment service reports
               // this Key as created, and while the note is editable.
               return IsEditByUser && m_experimentService.IsExperimentCreated.ContainsKey(Key) && (m_experimentService.IsExperimentCreated[Key]) && !IsExperimentNoteReadOnly;
           });

            OpenExperimentsSelectionPanelCommand = new RelayCommand(n =>
            {
                // Without a dialog delegate from the view the command does nothing.
                if (OpenExperimentsSelectionDialogFunc == null)
                {
                    return;
                }
                // The dialog returns the complete list the user wants in the project, not just
                // additions. AddExperiments works out what to add and remove by comparing it with
                // Experiments.
                var result = OpenExperimentsSelectionDialogFunc();
                // A null result is treated as a cancelled dialog and leaves the project unchanged.
                if (result == null)
                {
                    return;
                }
                AddExperiments(result);
            });

            RemoveCommand = new RelayCommand(n =>
            {
                // The parameter is matched against ExperimentFilename, so the view must pass the
                // file name, not the numbered display name.
                var experimentName = n.ToString();
                ProjectItemData experiment = Experiments.FirstOrDefault(x => x.ExperimentFilename == experimentName);
                int includedCount = Experiments.Count(x => x.IsIncluded);
                // Refuses to remove the last included experiment while others remain. For example,
                // with A and C excluded and B included, removing B shows an error; removing the
                // only experiment in the project is allowed.
                if (includedCount == 1 && Experiments.Count > 1 && experiment.IsIncluded)
                {
                    ShowErrorMessageAction(string.Format(LocalizationManager.GetLocalizedString("MEAUnableRemoveSelectedExperiment"), n));
                    return;
                }
                // Removal needs an explicit Yes. If no message-box delegate is set, nothing is
                // removed.
                if (ShowMessageBoxFunc == null || ShowMessageBoxFunc(string.Format(LocalizationManager.GetLocalizedString("MEARemoveSelectedExperiment"), n), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) != MessageBoxCustomResult.Yes)
                {
                    return;
                }
                // Removes by position, so Experiments and the plate model must share the same
                // order.
                RemoveExperiment(Experiments.IndexOf(experiment));
            });

            // Each help command hands its Pages argument straight to HelpProvider; the view
            // decides which page each button sends.
            PlateSetupHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });
            
            ThermalProfileHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            RunStatusHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            RunRawDataPlotsHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            SetAnalysisCriteriaHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            GraphicalDisplaysHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            GenerateReportResultsHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });

            ExportDataResultsHelpCommand = new RelayCommand<Pages>(n =>
            {
                HelpProvider.SetState(n);
            });
        }

        /// <summary>
        /// remove an existing project item
        /// </summary>
        /// <param name="index">experiment index</param>
        private void RemoveExperiment(int index)
        {
            // The plate model is captured before removal so it can still be disposed after the
            // multi-plate model drops it.
            var experimentModel = MultiPlateRunScreenSetModel[index];
            // If the multi-plate model refuses the removal, an error is shown and neither the list
            // nor any flags are touched.
            if (!base.MultiPlateRunScreenSetModel.RemoveAt(index))
            {
                base.ShowErrorMessageAction?.Invoke(LocalizationManager.GetLocalizedString("CannotDeleteExperiment"));
                return;
            }

            // Moves the shared progress bar to 50 while the removal is processed.
            m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(new ProgressData(50));
            // This instance's own handler for this event detaches the instrument-data handler from
            // plate 0, because plate 0 may be a different plate after the removal.
            m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Publish(Key);
            // Marks the plate setup undo manager as changed so the project counts as modified.
            m_experimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
            // Stops SelectedPlateIndex from publishing or re-including items while the list
            // shrinks. It stays set until ExperimentsAddedInProjectEvent or
            // PostUpdateForNewMultiPlateRunScreenSetModel clears it.
            m_ignorePlateIndexChange = true;

            // The handler is detached before the item leaves the list, so its later IsIncluded
            // changes no longer move the selection.
            this.Experiments[index].PropertyChanged -= ProjectItemData_PropertyChanged;
            this.Experiments.RemoveAt(index);
            
            // Renumbers the visible names from 1. For example, removing the second of "1. A", "2.
            // B", "3. C" gives "1. A", "2. C".
            ChangeExperimentDisplayNameMea();
            // A null list in this event means only that experiments were removed; AddExperiments
            // sends the added items instead.
            m_eventAggregator.GetEvent<AddNewExperimentsEvent>().Publish(new KeyValuePair<string, List<ProjectItemData>>(Key, null));

            UpdateExperimentsStates();
            
            // The closing key is set just before disposal, so disposal can tell which experiment
            // the plate belonged to.
            m_experimentService.ClosingExperimentKey = Key;
            experimentModel.Dispose();
        }

        /// <summary>
        /// add new experiments
        /// </summary>
        /// <param name="result">add these experiments</param>
        private void AddExperiments(List<ProjectItemData> result)
        {
            // Except and Intersect use the default equality comparer of ProjectItemData. Only
            // valid items are added, and each added item starts included.
            List<ProjectItemData> addedItems = result.Except(Experiments).Where(x => x.IsValid).ToList();
            addedItems.ForEach(item => item.IsIncluded = true);
            // Items currently listed but absent from the dialog result are removed.
            List<ProjectItemData> removedItems = Experiments.Except(result).ToList();
            // A pure removal is refused when every valid experiment that would remain is excluded.
            // For example, keeping A and B (both excluded) while removing C (included) shows an
            // error and changes nothing. Removing everything is allowed because nothing remains.
            if (addedItems.Count == 0 && removedItems.Count > 0)
            {
                var sameExperiments = result.Intersect(Experiments).Where(x => x.IsValid);
                bool allRemovedExperimentsExcluded = true;
                foreach (var experiment in sameExperiments)
                {
                    if (experiment.IsIncluded)
                    {
                        allRemovedExperimentsExcluded = false;
                        break;
                    }
                }
                // Count() re-runs the Intersect query; a non-zero count means there are remaining
                // experiments, all of them excluded.
                if (allRemovedExperimentsExcluded && sameExperiments.Count() > 0)
                {
                    ShowErrorMessageAction(LocalizationManager.GetLocalizedString("MEAUnableRemoveExperiments"));
                    return;
                }
            }
            // Handlers on plate 0 instrument data are detached once, before any change, since
            // plate 0 may change.
            if (addedItems.Count > 0 || removedItems.Count > 0)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Publish(Key);
            }
            foreach (var item in removedItems)
            {
                //update model
                m_ignorePlateIndexChange = true;
                // The index is looked up on each pass because each earlier removal shifts later
                // positions; the list and the model are removed at the same index to stay aligned.
                int index = Experiments.IndexOf(item);
                var experimentModel = MultiPlateRunScreenSetModel[index];
                if (!base.MultiPlateRunScreenSetModel.RemoveAt(index))
                {
                    base.ShowErrorMessageAction?.Invoke(LocalizationManager.GetLocalizedString("CannotDeleteExperiment"));
                    // Returning here leaves the earlier removals in place and adds nothing.
                    return;
                }
                // Set immediately before disposal, as in RemoveExperiment.
                m_experimentService.ClosingExperimentKey = Key;
                experimentModel.Dispose();

                // Each removal marks the plate setup undo manager changed.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
                
                // unhook old event handler.
                item.PropertyChanged -= ProjectItemData_PropertyChanged;

                // Removed by reference after the model, which keeps both collections in the same
                // order.
                Experiments.Remove(item);
            }

            // Detaching first means an item that already had the handler ends up with exactly one
            // subscription.
            foreach (var item in addedItems)
            {
                // unhook old event handler.
                item.PropertyChanged -= ProjectItemData_PropertyChanged;
			    // add new event handler.
                item.PropertyChanged += ProjectItemData_PropertyChanged;
                // New experiments are appended after the existing ones.
                Experiments.Add(item);
            }

            {

                // Indices are renumbered 0..n-1 after removals and additions, because
                // ProjectItemData_PropertyChanged and selection use Index as a plate position.
                for (var index = 0; index < Experiments.Count; index++)
                    Experiments[index].Index = index;
                // Additions take precedence: when both happened, only the added list is published;
                // a removal-only change publishes null.
                if (addedItems.Count > 0)
                {
                    m_eventAggregator.GetEvent<AddNewExperimentsEvent>().Publish(new KeyValuePair<string, List<ProjectItemData>>(Key, addedItems));
                }
                else if (removedItems.Count > 0)
                {
                    m_eventAggregator.GetEvent<AddNewExperimentsEvent>().Publish(new KeyValuePair<string, List<ProjectItemData>>(Key, null));
                }
                // Raises the list-derived properties and, in multiple-experiments mode, enables
                // notes only if experiments remain.
                UpdateExperimentsStates();
            }
        }
        
        /// <summary>
        /// subscribe all events revelant to this viewmodel
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Base subscriptions come first. The token check below makes repeated calls a no-op
            // for this class's own subscriptions.
            base.InitializeAggregateEvents();

            // All subscriptions in this method share this guard. UnsubscribeEventAggregatorEvents
            // nulls the token so a later call subscribes again.
            if (m_createNewExperimentEventToken != null)
            {
                return;
            }

            // Runs on a background thread and only for this Key; it updates the thermal-profile
            // availability from the new experiment's type.
            m_createNewExperimentEventToken = m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Subscribe(n =>
                {
                    UpdateAvailableViews(n.Value.ExperimentType);
                },
                ThreadOption.BackgroundThread,
                true,
                n => n.Key == Key
            );
            // Create experiment new time visibility will be true.
            m_createNewExperimentEventTokenForFirstTimeVisibility = m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Subscribe(n =>
                {
                    // Marks a new experiment so the ExperimentModelCreatedEvent that follows does
                    // not re-arm first-time visibility, which this handler switches off.
                    m_firstTimeVisibilityIsNewExperiment = true;
                    m_firstTimeVisibility = false;
                    // Only multiple-experiments creations switch the mode and seed the list.
                    if (n.Value.IsMultipleExperiments)
                    {
                        IsMultipleExperimentsMode = true;
                        if (n.Value is NewMultipleExperimentsOptions)
                        {
                            // Replaces the whole collection with the files chosen at creation. The
                            // setter raises the list-derived properties;
                            // ProjectItemData_PropertyChanged is not attached to these items here.
                            Experiments = new System.Collections.ObjectModel.ObservableCollection<ProjectItemData>((n.Value as NewMultipleExperimentsOptions).ExperimentFiles);
                            for (var index = 0; index < Experiments.Count; index++)
                            {
                                Experiments[index].Index = index;
                                // New project entries start with the minimum date and all
                                // included.
                                Experiments[index].Date = DateTime.MinValue;
                                Experiments[index].IsIncluded = true;
                            }
                            // Tells the next PostUpdateForNewMultiPlateRunScreenSetModel to keep
                            // this seeded list instead of rebuilding it from the model.
                            m_isMultipleExperimentsNewlyCreated = true;
                        }
                    }
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key
            );

            // Experiment Model Created time visibility will be true.
            m_experimentModelCreatedEventTokenForFirstTimeVisibility = m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Subscribe(n =>
                {
                    // Opened experiments re-arm first-time visibility; newly created ones were
                    // handled by the creation handler.
                    if (!m_firstTimeVisibilityIsNewExperiment)
                    {
                        m_firstTimeVisibility = true;
                    }
                    // The mode follows what the experiment service reports for the selected
                    // experiment.
                    IsMultipleExperimentsMode = m_experimentService.IsSelectedExperimentSupportMEA;
                    // A results page shown while a model comes into the tab loads its sections for
                    // that model, as its selection does.
                    if (IsGenerateReportSelected)
                    {
                        LoadGenerateReportSection();
                    }
                    if (IsExportDataSelected)
                    {
                        LoadExportDataSection();
                    }
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key
            );

            m_bodyViewSelectionChangedEventToken = m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Subscribe(n =>
                {
                    // Records the request so that, if the view is hidden now, IsViewVisible
                    // applies it on the next show.
                    m_checkViewUpdate = true;
                    m_updatedMode = n.Value.Item1;
                    // Item2 is passed as isIgnorePreviousState. UpdateSelectedBodyView does
                    // nothing while the view is hidden.
                    UpdateSelectedBodyView(n.Value.Item1, n.Value.Item2);
                },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key
            );

            m_updateHasInstrumentDataChangedEventToken = m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Subscribe(n =>
            {
                // Enabling is recomputed from plate 0 data before errors are checked, and a
                // warning is shown at most once per model.
                CheckForEnableAnalysisModule();
                CheckForInstrumentErrors();
                // Launch message of connection error to user.
                ShowWarningMessageIfNecessary();
            },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key
            );

            m_experimentRunStopEventToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Subscribe(n =>
            {
                // A run that ended normally or was cancelled counts as completed; NotRunning and
                // every other state do not.
                if (n.Value == PlateRunState.Cancelled || n.Value == PlateRunState.Normal)
                {
                    IsExperimentCompleted = true;
                    // Needs at least one plate with instrument data. Analysis follows HaveData,
                    // and results need analysis plus SaveData.
                    if ((m_multiPlateRunScreenSetModel != null) && m_multiPlateRunScreenSetModel.PlateCount != 0)
                    {
                        if ((m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData != null) && IsExperimentCompleted)
                        {
                            // Region loads triggered by the enable setters are aimed at the
                            // running experiment while the key is set, then it is cleared.
                            m_experimentService.LoadComponentsExperimentKey = m_experimentService.RunningExperimentKey;
                            IsEnableAnalysisModule = m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData;
                            IsEnableResultModule = IsEnableAnalysisModule && m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.SaveData;
                            m_experimentService.LoadComponentsExperimentKey = null;
                        }
                    }
                }
                else if (n.Value == PlateRunState.NotRunning)
                {
                    IsExperimentCompleted = false;
                    m_experimentService.LoadComponentsExperimentKey = m_experimentService.RunningExperimentKey;
                    // When the plate is not running, the analysis region is loaded for the running
                    // experiment without changing the enable flags.
                    OnLoadRegionComponent("AnalysisRegion", true);
                    m_experimentService.LoadComponentsExperimentKey = null;
                }
                else
                {
                    IsExperimentCompleted = false;
                    // During any other run state results are disabled; analysis keeps its current
                    // value.
                    IsEnableResultModule = false;
                }
                // Errors are recomputed for every run state, and the warning dialog shows only if
                // it has not been shown for this model.
                CheckForInstrumentErrors();
                // Launch message of connection error to user.
                ShowWarningMessageIfNecessary();
            },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key
            );

            m_openRecentExperimentEventToken = m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Subscribe(n =>
            {
                // This subscription has no filter, so the Key is checked here. Opening a recent
                // experiment closes the note editor and discards unsaved text without prompting.
                if (Key == n.Key)
                {
                    if (IsExperimentNoteOpen)
                    {
                        IsExperimentNoteOpen = false;
                        IsExperimentNoteButtonChecked = false;
                        IsExperimentNoteImageButtonChecked = false;
                        ExperimentNote = string.Empty;
                        TextNote = string.Empty;
                    }
                    // Clears the new-experiment mark so the next model creation re-arms first-time
                    // visibility.
                    m_firstTimeVisibilityIsNewExperiment = false;
                }
            },
                ThreadOption.UIThread,
                true
            );

            m_saveCurrentExperimentEventToken = m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Subscribe(n =>
            {
                // Only a save-start for this Key triggers it; SaveExperimentNote itself returns
                // unless the user edited the note.
                if (Key == n.Key && n.Value == WaitingMode.WaitSaving)
                {
                    // Runs on the publisher thread when a save starts, so the note is stored in the
                    // model before the experiment is written.
                    SaveExperimentNote();
                }
            },
                ThreadOption.PublisherThread,
                true
            );

            m_openExperimentNotesEventToken = m_eventAggregator.GetEvent<OpenEditDialogEvent>().Subscribe(n =>
            {
                // The note button is checked only when a report-generation request for experiment
                // or project notes arrives for this Key.
                if (IsExperimentNoteButtonChecked == false)
                {
                    IsExperimentNoteButtonChecked = true;
                }
            },
                ThreadOption.UIThread,
                true,
                n =>
                {
                    // The filter accepts only this Key, the ReportGeneration module and a notes
                    // page type; everything else is ignored.
                    if (n.Key == Key)
                    {
                        if (n.Value.Key == ResultsModule.ReportGeneration)
                        {
                            return n.Value.Value == PageType.ExperimentNotes || n.Value.Value == PageType.ProjectNotes;
                        }
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            );

            m_experimentsAddedInProjectToken = m_eventAggregator.GetEvent<ExperimentsAddedInProjectEvent>().Subscribe(n =>
            {
                // Selects the rightmost included experiment. For example, included flags [true,
                // false, true, false] select index 2. If none is included, the last one is
                // re-included and selected.
                if (Experiments.Count > 0)
                {
                    // Cleared first so the SelectedPlateIndex assignment publishes again. If the
                    // index equals the current one, the setter's guard means nothing is published.
                    m_ignorePlateIndexChange = false;
                    var rightIndex = Experiments.Count - 1;
                    if (Experiments[rightIndex].IsIncluded)
                    {
                        SelectedPlateIndex = rightIndex;
                    }
                    else if (Experiments.All(m => !m.IsIncluded))
                    {
                        Experiments[rightIndex].IsIncluded = true;
                        SelectedPlateIndex = rightIndex;
                    }
                    else
                    {
                        for (var index = rightIndex; index >= 0; index--)
                        {
                            if (Experiments[index].IsIncluded)
                            {
                                SelectedPlateIndex = index;
                                break;
                            }
                        }
                    }
                    // Both modules are requested on; the setters still force them off for
                    // missing-data or HRM experiments.
                    IsEnableAnalysisModule = true;
                    IsEnableResultModule = true;

                }
                else
                {
                    // An empty project returns to plate setup with analysis and results disabled.
                    IsPlateSetupSelected = true;
                    IsEnableAnalysisModule = false;
                    IsEnableResultModule = false;
                }
                // A project with zero or one experiment asks for its model to be reloaded.
                if (Experiments.Count <= 1)
                {
                    m_eventAggregator.GetEvent<ExperimentModelReloadEvent>().Publish(Key);
                }
            },
                ThreadOption.UIThread,
                true,
                n => n == Key
            );

            m_activateMainAnalysisEventToken = m_eventAggregator.GetEvent<ActivateMainAnalysisEvent>().Subscribe(n =>
            {
                // The analysis criteria request only makes sure the analysis module is enabled; it
                // does not change the selected page.
                if (n.Item2 == MajorScreen.Analysis_AnalysisCriteria)
                {
                    if (!IsEnableAnalysisModule)
                    {
                        IsEnableAnalysisModule = true;
                    }
                }
                else
                {
                    // The analysis screen is made now if the plate had no data yet, so that what
                    // is published for it next (an import of instrument data) reaches it.
                    if (n.Item2 == MajorScreen.Analysis)
                    {
                        // The region is loaded under this Key and the key is cleared again right
                        // after, so other loads are not redirected.
                        m_experimentService.LoadComponentsExperimentKey = Key;
                        OnLoadRegionComponent("AnalysisRegion", true);
                        m_experimentService.LoadComponentsExperimentKey = null;
                    }
                    // Plots are forced only until the plots page has been shown once, because
                    // IsAnalysisPlotsSelected sets this flag and nothing clears it.
                    if (!m_isGraphicalDisplaysEnabledFirstTime)
                    {
                        IsAnalysisPlotsSelected = true;
                    }
                }
                    
            },
               ThreadOption.PublisherThread,
               true,
               n => n.Item1 == Key
           );

            m_savePostRunExperimentCompletedEventToken = m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Subscribe(n =>
            {
                // After a post-run save completes, analysis and results are turned off for this
                // Key.
                IsEnableAnalysisModule = false;
                IsEnableResultModule = false;
            },
                ThreadOption.UIThread,
                true,
                n => n == Key
            );

            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(n =>
            {
                // The flag is cleared first, so any request that does not meet the conditions
                // below leaves it off.
                m_showSelectedExperimentInMEA = false;
                if (n.Value)
                {
                    // Turning the mode on needs a selection and more than one plate. With a single
                    // plate the flag stays off; the analysis highlight is then kept by the
                    // PlateCount == 1 rule in IsAnalysisSelected.
                    if ((SelectedPlateIndex >= 0) && (m_multiPlateRunScreenSetModel.PlateCount > 1))
                    {
                        m_showSelectedExperimentInMEA = true;
                        if (IsPlateSetupThermalProfileSelected || IsAnalysisSelected)
                        {
                            SelectedProjectItemBrush = ShareResources.GetBrush("#FFBADDE9");
                        }
                    }
                }
                else if (IsAnalysisSelected && (m_multiPlateRunScreenSetModel.PlateCount > 1))
                {
                    SelectedProjectItemBrush = Brushes.Transparent;
                }
            },
                ThreadOption.UIThread,
                true,
                n => (n.Key == Key && IsMultipleExperimentsType)
            );

            m_getPrintPageAvailabilityEventToken = m_eventAggregator.GetEvent<GetPrintPageAvailabilityEvent>().Subscribe(n =>
            {
                // While the note button is checked nothing is printable.
                if (IsExperimentNoteButtonChecked)
                {
                    n.Value(false, false, PageType.Unknown);
                    return;
                }

                bool bIsMEA = m_experimentService.IsSelectedExperimentSupportMEA;

                bool bPrintable = false;
                PageType type = PageType.Unknown;
                // The first selected page in this order decides printability. Run status, text
                // report and results pages fall through as not printable. The first callback
                // argument is always false here.
                if (IsPlateSetupSelected)
                {
                    bPrintable = true;
                    type = PageType.PlateSetup;
                }
                else if (IsThermalProfileSelected)
                {
                    bPrintable = true;
                    type = PageType.ThermalProfile;
                }
                else if (IsRunRawDataPlotsSelected)
                {
                    bPrintable = true;
                    type = PageType.RawDataPlots;
                }
                else if (IsAnalysisCriteriaSelected)
                {
                    // Analysis pages print only for single experiments; in multiple-experiments
                    // mode they report Unknown.
                    if (bIsMEA)
                    {
                        bPrintable = false;
                        type = PageType.Unknown;
                    }
                    else
                    {
                        bPrintable = true;
                        type = PageType.AnalysisCriteria;
                    }
                }
                else if (IsAnalysisPlotsSelected)
                {
                    if (bIsMEA)
                    {
                        bPrintable = false;
                        type = PageType.Unknown;
                    }
                    else
                    {
                        bPrintable = true;
                        type = PageType.PlotPage;
                    }
                }

                // The reply goes through the callback carried by the event; the subscription runs
                // on the publisher thread so the answer is available when Publish returns.
                n.Value(false, bPrintable, type);
            },
                ThreadOption.PublisherThread,
                true,
                n => n.Key == Key
            );
            
            m_HRMCalibrationDataChangedToken = m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Subscribe(n =>
            {
                // Calibration changes recompute the error text and icon without showing the
                // warning dialog.
                CheckForInstrumentErrors();
            },
            ThreadOption.UIThread,
            true,
            n => n.Key == Key
            );

            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe(n =>
            {
                // After a conversion, the next show re-selects from Unknown (plate setup) and
                // re-runs first-time visibility.
                m_checkViewUpdate = true;
                m_updatedMode = MajorScreen.Unknown;
                m_firstTimeVisibility = true;
            },
                ThreadOption.UIThread,
                true,
                n => n.Key == Key
            );

            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n =>
            {
                // Runs on the publisher thread, so the handler is detached before RemoveExperiment
                // or AddExperiments continue past their Publish call.
                if ((m_multiPlateRunScreenSetModel != null) && (m_multiPlateRunScreenSetModel.PlateCount > 0))
                {
                    m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
                }

            },
                ThreadOption.PublisherThread,
                true,
                n => n == Key
            );
        }

        /// <summary>
        /// unsubscribe all events revelant to this viewmodel
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Every token is unsubscribed and nulled, which lets InitializeAggregateEvents
            // subscribe again later.
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                if (m_saveCurrentExperimentEventToken != null)
                {
                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Unsubscribe(m_saveCurrentExperimentEventToken);
                    m_saveCurrentExperimentEventToken = null;
                }
                if (m_openRecentExperimentEventToken != null)
                {
                    m_eventAggregator.GetEvent<OpenRecentExperimentEvent>().Unsubscribe(m_openRecentExperimentEventToken);
                    m_openRecentExperimentEventToken = null;
                }
                if (m_activateMainAnalysisEventToken != null)
                {
                    m_eventAggregator.GetEvent<ActivateMainAnalysisEvent>().Unsubscribe(m_activateMainAnalysisEventToken);
                    m_activateMainAnalysisEventToken = null;
                }
                if (m_experimentRunStopEventToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopEventToken);
                    m_experimentRunStopEventToken = null;
                }
                if (m_createNewExperimentEventToken != null)
                {
                    m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Unsubscribe(m_createNewExperimentEventToken);
                    m_createNewExperimentEventToken = null;
                }
                if (m_createNewExperimentEventTokenForFirstTimeVisibility != null)
                {
                    m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Unsubscribe(m_createNewExperimentEventTokenForFirstTimeVisibility);
                    m_createNewExperimentEventTokenForFirstTimeVisibility = null;
                }
                if (m_experimentModelCreatedEventTokenForFirstTimeVisibility != null)
                {
                    m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Unsubscribe(m_experimentModelCreatedEventTokenForFirstTimeVisibility);
                    m_experimentModelCreatedEventTokenForFirstTimeVisibility = null;
                }
                if (m_bodyViewSelectionChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Unsubscribe(m_bodyViewSelectionChangedEventToken);
                    m_bodyViewSelectionChangedEventToken = null;
                }
                if (m_openExperimentNotesEventToken != null)
                {
                    m_eventAggregator.GetEvent<OpenEditDialogEvent>().Unsubscribe(m_openExperimentNotesEventToken);
                    m_openExperimentNotesEventToken = null;
                }
                if (m_experimentsAddedInProjectToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentsAddedInProjectEvent>().Unsubscribe(m_experimentsAddedInProjectToken);
                    m_experimentsAddedInProjectToken = null;
                }
                if (m_updateHasInstrumentDataChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Unsubscribe(m_updateHasInstrumentDataChangedEventToken);
                    m_updateHasInstrumentDataChangedEventToken = null;
                }
                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }
                if (m_savePostRunExperimentCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Unsubscribe(m_savePostRunExperimentCompletedEventToken);
                    m_savePostRunExperimentCompletedEventToken = null;
                }
                if (m_getPrintPageAvailabilityEventToken != null)
                {
                    m_eventAggregator.GetEvent<GetPrintPageAvailabilityEvent>().Unsubscribe(m_getPrintPageAvailabilityEventToken);
                    m_getPrintPageAvailabilityEventToken = null;
                }
                if (m_HRMCalibrationDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Unsubscribe(m_HRMCalibrationDataChangedToken);
                    m_HRMCalibrationDataChangedToken = null;
                }
                if (m_updateConvertedExperimentToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                    m_updateConvertedExperimentToken = null;
                }
                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }
            }
            // Plain .NET handlers are detached as well: the one on plate 0 instrument data and the
            // one on each project item.
            if ((m_multiPlateRunScreenSetModel != null) && (m_multiPlateRunScreenSetModel.PlateCount > 0))
            {
                m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
            }
            for (int i = 0; i < Experiments.Count; i++)
            {
                Experiments[i].PropertyChanged -= ProjectItemData_PropertyChanged;
            }
        }

        /// <summary>
        /// Do preprocess before update for new multi-plate run screen set model
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            // Detaches from the outgoing plate 0 before the model is replaced;
            // PostUpdateForNewMultiPlateRunScreenSetModel attaches to the new one.
            if ((m_multiPlateRunScreenSetModel != null) && (m_multiPlateRunScreenSetModel.PlateCount > 0))
            {
                m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
            }
        }

        /// <summary>
        /// Do postprocess after update for new multi-plate run screen set model.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            //if this is a new created Multiple Experiments, nothing more to do
            if (m_isMultipleExperimentsNewlyCreated)
            {
                // A newly created multiple-experiments project keeps the list seeded at creation.
                // Returning here also skips the note, enable, error and prompt-flag updates below.
                m_isMultipleExperimentsNewlyCreated = false;
                return;
            }
            else
            {
                // The service decides the mode for opened experiments; it is only switched on
                // here, never off.
                if (m_experimentService.IsSelectedExperimentSupportMEA)
                {
                    IsMultipleExperimentsMode = true;
                }
                if (m_isMultipleExperimentsMode)
                {
                    // The list is rebuilt from the model, one item per plate in plate order, so
                    // list and model indices match.
                    Experiments.Clear();
                    for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        // Filter set names come from the plate protocol of each plate.
                        var filterSetList = m_multiPlateRunScreenSetModel[i].PlateSetupScreenModel.PlateProtocol.PlateFilterSets.Select(n => n.FilterName).ToList();
                        var thermalSegmentList = new List<string>();
                        int segCount = m_multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount;
                        for (int j = 0; j < segCount; j++)
                        {
                            // Segment names are stored without spaces. For example, "Hot Start"
                            // becomes "HotStart".
                            thermalSegmentList.Add(m_multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j].Name.Replace(" ", string.Empty));
                        }
                        var experimentTypeSubType = GetExperimentTypeSubType(m_multiPlateRunScreenSetModel[i].OriginalProtocolType,
                            m_multiPlateRunScreenSetModel[i].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe);
                        // The experiment's start time replaces the run time whenever it is set,
                        // i.e. not DateTime.MinValue.
                        DateTime experimentRunTime = m_multiPlateRunScreenSetModel[i].PlateRunInstrumentData.ExperimentRunTime;
                        DateTime experimentStartTime = m_multiPlateRunScreenSetModel[i].ExperimentInfo.Experiment.GetStartTime();

                        if (experimentStartTime != DateTime.MinValue)
                        {
                            experimentRunTime = experimentStartTime;
                        }
                        // The second argument is whether the plate is not filtered in the
                        // multi-plate model. Display names are numbered from 1, e.g. "1. Name".
                        var itemData = new ProjectItemData(base.MultiPlateRunScreenSetModel,
                            !m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                        {
                            ExperimentFilename = m_multiPlateRunScreenSetModel[i].Name,
                            ExperimentDisplayName = String.Format("{0}. {1}", i + 1, m_multiPlateRunScreenSetModel[i].Name),
                            NewExperimentType = experimentTypeSubType.Item1,
                            NewExperimentSubType = experimentTypeSubType.Item2,
                            ThermalSegmentList = thermalSegmentList,
                            FiltersetList = filterSetList,
                            IsValid = true,
                            Index = i,
                            Date = experimentRunTime,
                            HasData = true,
                            FullPath = m_multiPlateRunScreenSetModel[i].FullPath,
                            IsLargeFileSize = m_multiPlateRunScreenSetModel[i].IsLargeFileSize,
                            ProtocolType = m_multiPlateRunScreenSetModel[i].CurrentProtocolType,
                            InstrumentWarningsOrErrors = m_multiPlateRunScreenSetModel[i].ExperimentInfo.Experiment.ErrorList.Select(n => n.ErrorMessage).ToList()
                        };

                        // Items carrying instrument errors get a localized comment.
                        if (itemData.ContainsInstrumentWarningsOrErrors)
                        {
                            itemData.Comment = LocalizationManager.ContainsInstrumentError;
                        }
                        // unhook old event handler.
                        itemData.PropertyChanged -= ProjectItemData_PropertyChanged;
                        // add new event handler.
                        itemData.PropertyChanged += ProjectItemData_PropertyChanged;

                        Experiments.Add(itemData);
                    }

                    // Reassigns Index 0..n-1 for consistency with AddExperiments.
                    for (var index = 0; index < Experiments.Count; index++)
                        Experiments[index].Index = index;
                    UpdateExperimentsStates();
                    ExperimentNoteTitle = LocalizationManager.ProjectNotes;
                    // A selection is picked only when none exists yet, with the same
                    // rightmost-included rule as the ExperimentsAddedInProjectEvent handler.
                    if (m_multiPlateRunScreenSetModel.PlateCount > 0 && SelectedPlateIndex == -1)
                    {
                        m_ignorePlateIndexChange = false;
                        var rightIndex = Experiments.Count - 1;
                        if (Experiments[rightIndex].IsIncluded)
                        {
                            SelectedPlateIndex = rightIndex;
                        }
                        else if (Experiments.All(m => !m.IsIncluded))
                        {
                            Experiments[rightIndex].IsIncluded = true;
                            SelectedPlateIndex = rightIndex;
                        }
                        else
                        {
                            for (var index = rightIndex; index >= 0; index--)
                            {
                                if (Experiments[index].IsIncluded)
                                {
                                    SelectedPlateIndex = index;
                                    break;
                                }
                            }
                        }
                    }
                    // Makes sure one top-level group is selected; the setup group then restores
                    // its remembered sub-page.
                    if (!IsPlateSetupThermalProfileSelected && !IsAnalysisSelected && !IsResultSelected)
                    {
                        IsPlateSetupThermalProfileSelected = true;
                    }
                    // A single-plate project always highlights its only item.
                    if (m_multiPlateRunScreenSetModel.PlateCount == 1)
                    {
                        SelectedProjectItemBrush = ShareResources.GetBrush("#FFBADDE9");
                    }
                }
                else
                {
                    // Single-experiment mode always has an enabled note titled for experiments.
                    ExperimentNoteTitle = LocalizationManager.ExperimentNotes;
                    IsExperimentNoteEnabled = true;
                }
            }
            // Notes become editable again for each new model.
            IsExperimentNoteReadOnly = false;

            // Without a model or plates, both modules are disabled.
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount == 0)
            {
                IsEnableResultModule = false;
                IsEnableAnalysisModule = false;
            }
            else
            {
                //Enable Analysis menu and result menu button based on whether has Data
                if (m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData)
                {
                    if (m_experimentService.IsExperimentConnectedToInstument.ContainsKey(Key) && m_experimentService.IsExperimentConnectedToInstument[Key])
                    {
                        IsExperimentCompleted = false;
                        IsEnableResultModule = false;
                    }
                    else
                    {
                        IsExperimentCompleted = true;
                        IsEnableResultModule = true;
                    }
                    // In compliance mode analysis waits for completion; otherwise analysis is
                    // enabled whenever data exists. For example, connected with data in compliance
                    // mode gives analysis off and results off.
                    IsEnableAnalysisModule = ApplicationConfigurations.InComplianceMode ? IsExperimentCompleted : true;
                }
                else
                {
                    IsEnableResultModule = false;
                    IsEnableAnalysisModule = false;
                }
                
                // Detach-then-attach keeps one instrument-data handler on the new plate 0.
                if ((m_multiPlateRunScreenSetModel != null) && (m_multiPlateRunScreenSetModel.PlateCount > 0))
                {
                    m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
                    m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.InstrumentDataChanged += PlateRunInstrumentData_InstrumentDataChanged;
                }
                // User-defined experiments open on the thermal profile page.
                if (m_multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.UserDefined)
                {
                    IsThermalProfileSelected = true;
                }
            }

            CheckForInstrumentErrors();

            // Both one-shot flags are reset, so each new model can show the instrument warning and
            // the analysis prompt once.
            m_isInstrumentErrorMessageShown = false;
            m_isPromptHCPFileDialog = false;
        } // End PostUpdateForNewMultiPlateRunScreenSetModel

        /// <summary>
        /// Check for Instrument errors.
        /// </summary>
        private void CheckForInstrumentErrors()
        {
            // The text is rebuilt from scratch on every call.
            InstrumentErrorText = string.Empty;
            // Errors are shown only in single-experiment mode with a non-null plate 0; every other
            // case hides the icon.
            if (!IsMultipleExperimentsMode && m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 && m_multiPlateRunScreenSetModel[0] != null)
            {
                bool containsInstrumentInitCommError = false;
                int startingWarningIndex = 0;
                if (m_multiPlateRunScreenSetModel[0].ExperimentInfo != null && m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment != null
                     && m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.ErrorList != null && m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.ErrorList.Count > 0)
                {
                    containsInstrumentInitCommError = true;
                    // For example, two entries in the error list produce the header, a line break
                    // and both formatted errors.
                    InstrumentErrorText = string.Format("{0}:{1}{2}", LocalizationManager.InstrumentError, Environment.NewLine, InstrumentErrorHelper.GetFormatedInstrumentError(m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.ErrorList));
                    // Warnings are numbered after the errors. For example, with two errors the
                    // first warning is number 3.
                    startingWarningIndex = m_multiPlateRunScreenSetModel[0].ExperimentInfo.Experiment.ErrorList.Count;
                }
                
                bool containsInstrumentWarnings = false;
                // Only HRM experiments add calibration warnings, and only if calibration data with
                // at least one temperature offset exists.
                if (PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.HRM)
                {
                    var hrmCalibrationWarningList = PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData;
                    bool hrmCalibrationDataExists = hrmCalibrationWarningList != null ? hrmCalibrationWarningList.TemperatureOffsetList.Count() > 0 : false;
                    containsInstrumentWarnings = hrmCalibrationDataExists ? PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.WarningList.Count > 0 : false;
                    if (containsInstrumentWarnings)
                    {
                        // The header is added only when no error text came before; otherwise the
                        // warnings follow on a new line.
                        if (!string.IsNullOrEmpty(InstrumentErrorText))
                        {
                            InstrumentErrorText += Environment.NewLine;
                        }
                        else
                        {
                            InstrumentErrorText = LocalizationManager.InstrumentError + ":" + Environment.NewLine;
                        }
                        // The failed calibration status is passed to the formatter together with
                        // the warnings and the starting number.
                        InstrumentErrorText += InstrumentErrorHelper.GetFormatedHCPWarnings((PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.CalibrationStatus == HRMCalibrationStatus.Failed), PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.WarningList, startingWarningIndex + 1);
                    }
                }
                // The icon shows if there are errors, warnings or both.
                ShowInstrumentErrorIcon = containsInstrumentWarnings || containsInstrumentInitCommError;
            }
            else
            {
                ShowInstrumentErrorIcon = false;
            }
        } // End CheckForInstrumentErrors

        /// <summary>
        /// get experiment type
        /// </summary>
        /// <param name="type">protocol type</param>
        /// <returns>experiment type</returns>
        private Tuple<string, string> GetExperimentTypeSubType(AriaMx.Configuration.ProtocolType type, bool isAlleleDiscriminationFluorescenceProbe)
        {
            // Maps a protocol to localized type and subtype strings for project items. Protocols
            // without a case, such as HRM, get two empty strings.
            switch (type)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("QuantitativePCR"),
                        LocalizationManager.GetLocalizedString("DNABindingDye"));
                case ProtocolType.QPCRFluorescentProbe:
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("QuantitativePCR"),
                        LocalizationManager.GetLocalizedString("FluorescenceProbe"));
                case ProtocolType.ComparativeQuantitation:
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("ComparativeQuantitation"), string.Empty);
                case ProtocolType.AlleleDiscrimination:
                    // The allele discrimination subtype depends on the flag: fluorescence probe
                    // when true, otherwise the real-time-with-HRM text.
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("AlleleDiscrimination"), isAlleleDiscriminationFluorescenceProbe ?
                        LocalizationManager.GetLocalizedString("FluorescenceProbe") : LocalizationManager.GetLocalizedString("RealTimeWithHRM"));
                case ProtocolType.PlateRead:
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("AlleleDiscrimination"), LocalizationManager.GetLocalizedString("PlateRead"));
                case ProtocolType.UserDefined:
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("UserDefined"), string.Empty);
                case ProtocolType.QualificationTestResults:
                    return Tuple.Create<string, string>(LocalizationManager.GetLocalizedString("QualificationTest"), string.Empty);
                case ProtocolType.CNVFluorescenceProbe:
                    // CNV and plate read are listed under the allele discrimination type with
                    // their own subtypes.
                    return Tuple.Create<string,string>(LocalizationManager.GetLocalizedString("AlleleDiscrimination"), LocalizationManager.GetLocalizedString("FluorescenceProbe"));
                default:
                    return Tuple.Create<string, string>(String.Empty, String.Empty);
            }
        }


        /// <summary>
        /// Changes the display name of the experiment in MEA
        /// </summary>
        private void ChangeExperimentDisplayNameMea()
        {
            if (this.Experiments != null)
            {
                // Display names are rebuilt 1-based from file names, so they match the list order
                // after a removal.
                for (var index = 0; index < this.Experiments.Count; index++)
                    this.Experiments[index].ExperimentDisplayName = String.Format("{0}. {1}", index + 1, this.Experiments[index].ExperimentFilename);
            }
        }

        /// <summary>
        /// Update project item state
        /// </summary>
        private void UpdateExperimentsStates()
        {
            // Raised together because all three depend on the list or its count.
            RaisePropertyChanged(() => Experiments);
            RaisePropertyChanged(() => NoExperimentInProject);
            RaisePropertyChanged(() => CanAddExperiment);
            // In multiple-experiments mode notes are enabled only if at least one experiment
            // exists; single mode is left alone.
            if (IsMultipleExperimentsMode)
            {
                IsExperimentNoteEnabled = !NoExperimentInProject;
            }
        }

        /// <summary>
        /// update available views
        /// </summary>
        /// <param name="type">protocol type</param>
        public void UpdateAvailableViews(AriaMx.Configuration.ProtocolType type)
        {
            // The thermal profile is unavailable only for plate read. Protocols not listed here
            // leave the current value unchanged.
            switch (type)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                case ProtocolType.QPCRFluorescentProbe:
                case ProtocolType.ComparativeQuantitation:
                case ProtocolType.AlleleDiscrimination:
                case ProtocolType.HRM:
                    IsThermalProfileAvailable = true;
                    break;
                case ProtocolType.PlateRead:
                    IsThermalProfileAvailable = false;
                    break;
            }
        }

        /// <summary>
        /// update current body view
        /// </summary>
        /// <param name="value">selection mode</param>
        private void UpdateBodyView(string value)
        {
            MajorScreen selectionMode;
            // Enum.TryParse is case-sensitive here, e.g. "Run_Status" parses and "run_status" does
            // not; text that fails to parse is ignored.
            if (Enum.TryParse(value, out selectionMode))
            {
                UpdateBodyView(selectionMode);
            }
        }

        /// <summary>
        /// update current body view
        /// </summary>
        /// <param name="selectionMode">selection mode</param>
        private void UpdateBodyView(MajorScreen selectionMode)
        {
            // Only four screens are handled; any other value does nothing. Selecting a top-level
            // group restores its remembered sub-page.
            switch (selectionMode)
            {
                case MajorScreen.Instrument_PlateSetup:
                    IsPlateSetupThermalProfileSelected = true;
                    break;
                case MajorScreen.Run_Status:
                    IsPlateRunSelected = true;
                    break;
                case MajorScreen.Analysis_AnalysisCriteria:
                    // Analysis and results are only entered if their modules are enabled.
                    if (IsEnableAnalysisModule)
                    {
                        IsAnalysisSelected = true;
                    }
                    break;
                case MajorScreen.ExportData_Results:
                    if (IsEnableResultModule)
                    {
                        IsResultSelected = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// update selected body view
        /// </summary>
        public void UpdateSelectedBodyView(MajorScreen selectionMode, bool isIgnorePreviousState = false)
        {
            // While hidden nothing changes and m_checkViewUpdate keeps its value, so IsViewVisible
            // applies the request on the next show.
            if (!IsViewVisible)
            {
                return;
            }
            // Cleared so the next show does not apply the same request again.
            m_checkViewUpdate = false;
            m_selectedMode = selectionMode;
            switch (m_selectedMode)
            {
                // Unknown falls through to plate setup. In each case the group flag is set first
                // and the wanted sub-page is then forced explicitly.
                case MajorScreen.Instrument_PlateSetup:
                case MajorScreen.Unknown:
                    IsPlateSetupThermalProfileSelected = true;
                    IsPlateSetupSelected = true;
                    IsThermalProfileSelected = false;
                    IsPlateRunSelected = false;
                    IsAnalysisSelected = false;
                    IsResultSelected = false;
                    break;

                // Setting the group first may briefly select plate setup; the explicit assignments
                // then leave thermal profile as the selected sub-page.
                case MajorScreen.Instrument_ThermalProfile:
                    IsPlateSetupThermalProfileSelected = true;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = true;
                    IsPlateRunSelected = false;
                    IsAnalysisSelected = false;
                    IsResultSelected = false;
                    break;

                case MajorScreen.Run_Status:
                    IsPlateSetupThermalProfileSelected = false;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = false;
                    // The run group is cleared first, so the run status selection below raises it
                    // again and records Run_Status.
                    IsPlateRunSelected = false;
                    // Raw data plots are cleared before run status is set, so run status is the only
                    // sub-page selected and the one remembered in m_runPage.
                    IsRunRawDataPlotsSelected = false;
                    IsRunStatusSelected = true;
                    IsAnalysisSelected = false;
                    IsResultSelected = false;
                    break;
                case MajorScreen.Run_RawDataPlots:
                    IsPlateSetupThermalProfileSelected = false;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = false;
                    // Here the group is raised first; clearing run status then selecting raw data
                    // plots leaves raw data as the remembered page.
                    IsPlateRunSelected = true;
                    IsRunStatusSelected = false;
                    IsRunRawDataPlotsSelected = true;
                    IsAnalysisSelected = false;
                    IsResultSelected = false;
                    break;
                case MajorScreen.Analysis_AnalysisCriteria:
                    // Forgetting the last analysis page makes IsAnalysisSelected fall back to
                    // criteria.
                    if (isIgnorePreviousState == true)
                    {
                        m_analysisPage = MajorScreen.Unknown;
                    }
                    IsPlateSetupThermalProfileSelected = false;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = false;
                    IsPlateRunSelected = false;
                    IsAnalysisSelected = true;
                    IsResultSelected = false;
                    break;
                case MajorScreen.Analysis_GraphicalDisplays:
                    // With the memory reset, criteria is chosen by the group setter first, then
                    // plots is selected explicitly.
                    if (isIgnorePreviousState == true)
                    {
                        m_analysisPage = MajorScreen.Unknown;
                    }
                    IsPlateSetupThermalProfileSelected = false;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = false;
                    IsPlateRunSelected = false;
                    IsAnalysisSelected = true;
                    IsAnalysisPlotsSelected = true;
                    IsResultSelected = false;
                    break;
                case MajorScreen.GenerateReport_Results:
                    IsPlateSetupThermalProfileSelected = false;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = false;
                    IsPlateRunSelected = false;
                    IsAnalysisSelected = false;
                    IsAnalysisPlotsSelected = false;
                    // The results group is raised by the sub-page setter; report selection also
                    // loads the report section.
                    IsGenerateReportSelected = true;
                    IsExportDataSelected = false;
                    break;
                case MajorScreen.ExportData_Results:
                    IsPlateSetupThermalProfileSelected = false;
                    IsPlateSetupSelected = false;
                    IsThermalProfileSelected = false;
                    IsPlateRunSelected = false;
                    IsAnalysisSelected = false;
                    IsAnalysisPlotsSelected = false;
                    IsGenerateReportSelected = false;
                    // Export selection loads the export section through its own setter.
                    IsExportDataSelected = true;
                    break;
            }
            // Runs after every applied selection; it does anything only while first-time
            // visibility is armed.
            SetVisibilityForFirstTime();
        }

        /// <summary>
        /// Update help provider state 
        /// </summary>
        private void UpdateHelpProviderState()
        {
            // The first selected page in this order decides the help topic; with none selected the
            // topic is left as it was.
            if (IsPlateSetupSelected)
            {
                HelpProvider.SetState(Pages.ExpSetup_PlateSetup);
            }
            else if (IsThermalProfileSelected)
            {
                HelpProvider.SetState(Pages.ExpSetup_ThermalProfileSetup);
            }
            else if (IsRunStatusSelected)
            {
                HelpProvider.SetState(Pages.RunStatus);
            }
            else if (IsRunRawDataPlotsSelected)
            {
                HelpProvider.SetState(Pages.RunRawDataPlots);
            }
            else if (IsAnalysisCriteriaSelected)
            {
                HelpProvider.SetState(Pages.Result_AnalysisCriteria);
            }
            else if (IsAnalysisPlotsSelected)
            {
                HelpProvider.SetState(Pages.Result_GraphicalDisplays);
            }
            else if (IsGenerateReportSelected)
            {
                HelpProvider.SetState(Pages.Result_GenerateReport);
            }
            else if (IsExportDataSelected)
            {
                HelpProvider.SetState(Pages.Result_ExportData);
            }
        }

        /// <summary>
        /// Shows the progress bar and loads the report section. The progress bar is requested
        /// first. The section-loaded event is queued at ContextIdle, which lets the bar render
        /// before the report section starts its work.
        /// </summary>
        private void LoadGenerateReportSection()
        {
            // The progress bar for the report module is requested synchronously with this Key.
            m_eventAggregator.GetEvent<ShowProgressBarEvent>().Publish(new KeyValuePair<string, ReprtingProgressData>(Key,
                new ReprtingProgressData { ResultModule = ResultsModule.ReportGeneration, Text = LocalizationManager.LoadingReportMessage }));

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Published with this Key only once the dispatcher reaches ContextIdle.
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Publish(Key);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Shows the progress bar and loads the export section, queued at ContextIdle for the same
        /// reason as the report load: the progress bar must paint first.
        /// </summary>
        private void LoadExportDataSection()
        {
            // Same pattern as the report load, with the export module and text.
            m_eventAggregator.GetEvent<ShowProgressBarEvent>().Publish(new KeyValuePair<string, ReprtingProgressData>(Key,
                new ReprtingProgressData { ResultModule = ResultsModule.Export, Text = LocalizationManager.LoadingExportMessage }));

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Publish(Key);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// set visibility for first time
        /// </summary>
        private void SetVisibilityForFirstTime()
        {
            //The following code actually fixes a bug with module regions being empty and the content showing is animating onto
            //the views. (The Tab selection changing header hack) By setting the visibility to visible and updating the values of
            //z-index only we avoid the header "flip" animation that was showing on tab selection change.
            if (m_firstTimeVisibility)
            {
                // The setup, plate run and analysis views become visible together, while report
                // and export stay collapsed.
                VisibilityOfSetupPlateView = Visibility.Visible;
                VisibilityOfSetupThermalProfileView = Visibility.Visible;
                VisibilityOfPlateRunView = Visibility.Visible;
                VisibilityOfAnalysisView = Visibility.Visible;
                VisibilityOfGenerateReportView = Visibility.Collapsed;
                VisibilityOfExportDataView = Visibility.Collapsed;
                // The recompute waits for ContextIdle, then collapses all but the selected view.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateZIndicesAndVisibility();
                }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                // One-shot: it is re-armed by IsEnableAnalysisModule being set to true, by
                // ExperimentModelCreatedEvent for opened experiments, by
                // UpdateConvertedExperimentEvent, and by the constructor.
                m_firstTimeVisibility = false;
            }
        }

        /// <summary>
        /// save experiment note
        /// </summary>
        private void SaveExperimentNote()
        {
            if (IsEditByUser == true)
            {
                //Audit trail - Add experiment note (common for SE/MEA)
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    // An audit entry is written only in compliance mode, and only when an auditor
                    // exists for this Key.
                    if (AuditTrailService.ExperimentAuditorExists(Key))
                    {
                        IExperimentAuditor experimentAuditor = AuditTrailService.GetExperimentAuditor(Key);
                        experimentAuditor.Write(LocalizationManager.GetLocalizedString("AuditExperimentNote"));
                    }
                }
                
                // A carriage return is appended. For example, "abc" becomes "abc\r", while an
                // empty or null TextNote becomes "\r", which the next check empties.
                ExperimentNote = TextNote + '\r';

                // A note that is only one or two carriage returns is saved as empty.
                if ((!string.IsNullOrEmpty(ExperimentNote)) && ((ExperimentNote == ("\r\r")) || (ExperimentNote == ("\r"))))
                {
                    ExperimentNote = string.Empty;
                }
            }
            else
            {
                return;
            }
            //to sure whether this note is belongs to multiple experiment or single experiment
            if (m_experimentContainer.GetExperiment(Key) == null)
            {
                return;
            }
            // The model field is refreshed from the container before the note is stored.
            m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // Multiple-experiments mode stores a project note on the multi-plate model; single
                // mode stores it on the single plate model.
                if (IsMultipleExperimentsMode)
                {
                    m_multiPlateRunScreenSetModel.Note = ExperimentNote;
                }
                else
                {
                    m_plateRunScreenSetModel.Note = ExperimentNote;
                }
            }
            // The editor is closed and the note undo manager is marked changed so the experiment
            // counts as modified.
            IsEditByUser = false;
            IsExperimentNoteOpen = false;
            IsExperimentNoteButtonChecked = false;
            IsExperimentNoteImageButtonChecked = false;
            m_experimentService.GetUndoRedoManager(Key, EXPERIMENTNOTE_KEY).IsChanged = true;
            // Announces the changed note text for this Key.
            m_eventAggregator.GetEvent<TextDataModifiedEvent>().Publish(new KeyValuePair<string, PageType>(Key, PageType.ExperimentNotes));
        }

        public void CheckAndPromptToSaveExperimentNote()
        {
            // The prompt calls ShowMessageBoxFunc without a null check, so the view must set it
            // before edits can happen.
            if (IsEditByUser == true)
            {
                // Marked changed before asking, so the experiment counts as modified even if the
                // dialog is cancelled.
                m_experimentService.GetUndoRedoManager(Key, EXPERIMENTNOTE_KEY).IsChanged = true;
                var result = ShowMessageBoxFunc(string.Format(LocalizationManager.GetLocalizedString("WouldYouLikeToSaveYourChangesInNote"), ExperimentNoteTitle), String.Format(LocalizationManager.GetLocalizedString("SaveCurrentNote"), ExperimentNoteTitle), CommonControls.MessageBoxCustomButton.YesNoCancel, CommonControls.MessageBoxCustomIcon.Question);
                if (result == CommonControls.MessageBoxCustomResult.Yes)
                {
                    // Yes saves through the same path as the save command.
                    SaveExperimentNote();                   
                }
                else if (result == CommonControls.MessageBoxCustomResult.No)
                {
                    // No discards the text, closes the editor and marks the note unchanged.
                    TextNote = string.Empty;
                    IsExperimentNoteOpen = false;
                    IsExperimentNoteButtonChecked = false;
                    IsExperimentNoteImageButtonChecked = false;
                    m_experimentService.GetUndoRedoManager(Key, EXPERIMENTNOTE_KEY).IsChanged = false;
                   
                }
                else if (result == CommonControls.MessageBoxCustomResult.Cancel)
                {
                    // Cancel keeps the editor open and hands focus back to it.
                    if (RevertFocusToExperimentNotes != null)
                    {
                        RevertFocusToExperimentNotes();
                    }
                    return;
                }
            }
            else
            {
                // Without edits the editor is just closed.
                IsExperimentNoteOpen = false;
                IsExperimentNoteButtonChecked = false;
                IsExperimentNoteImageButtonChecked = false;
            }
        }
        
        /// <summary>
        /// update the Z index
        /// </summary>
        private void UpdateZIndicesAndVisibility()
        {
            // The first selected sub-page in this order wins. Its view gets z-index 1 and Visible,
            // every other view gets 0 and Collapsed. If none is selected, nothing changes.
            if (IsPlateSetupSelected)
            {
                ZIndexOfSetupPlateView = 1;
                ZIndexOfSetupThermalProfileView = 0;
                ZIndexOfPlateRunView = 0;
                ZIndexOfAnalysisView = 0;
                ZIndexOfGenerateReportView = 0;
                ZIndexOfExportDataView = 0;

                VisibilityOfSetupPlateView = Visibility.Visible;
                VisibilityOfSetupThermalProfileView = Visibility.Collapsed;
                VisibilityOfPlateRunView = Visibility.Collapsed;
                VisibilityOfAnalysisView = Visibility.Collapsed;
                VisibilityOfGenerateReportView = Visibility.Collapsed;
                VisibilityOfExportDataView = Visibility.Collapsed;

            }
            else if (IsThermalProfileSelected)
            {
                ZIndexOfSetupPlateView = 0;
                ZIndexOfSetupThermalProfileView = 1;
                ZIndexOfPlateRunView = 0;
                ZIndexOfAnalysisView = 0;
                ZIndexOfGenerateReportView = 0;
                ZIndexOfExportDataView = 0;

                VisibilityOfSetupPlateView = Visibility.Collapsed;
                VisibilityOfSetupThermalProfileView = Visibility.Visible;
                VisibilityOfPlateRunView = Visibility.Collapsed;
                VisibilityOfAnalysisView = Visibility.Collapsed;
                VisibilityOfGenerateReportView = Visibility.Collapsed;
                VisibilityOfExportDataView = Visibility.Collapsed;
            }
            else if ((IsRunStatusSelected) || (IsRunRawDataPlotsSelected))
            {
                // Both run sub-pages map to the plate run view.
                ZIndexOfSetupPlateView = 0;
                ZIndexOfSetupThermalProfileView = 0;
                ZIndexOfPlateRunView = 1;
                ZIndexOfAnalysisView = 0;
                ZIndexOfGenerateReportView = 0;
                ZIndexOfExportDataView = 0;

                VisibilityOfSetupPlateView = Visibility.Collapsed;
                VisibilityOfSetupThermalProfileView = Visibility.Collapsed;
                VisibilityOfPlateRunView = Visibility.Visible;
                VisibilityOfAnalysisView = Visibility.Collapsed;
                VisibilityOfGenerateReportView = Visibility.Collapsed;
                VisibilityOfExportDataView = Visibility.Collapsed;
            }
            else if ((IsAnalysisCriteriaSelected) || (IsAnalysisPlotsSelected))
            {
                // Criteria and plots share the analysis view; the text report page has no branch
                // and changes nothing.
                ZIndexOfSetupPlateView = 0;
                ZIndexOfSetupThermalProfileView = 0;
                ZIndexOfPlateRunView = 0;
                ZIndexOfAnalysisView = 1;
                ZIndexOfGenerateReportView = 0;
                ZIndexOfExportDataView = 0;
                VisibilityOfSetupPlateView = Visibility.Collapsed;
                VisibilityOfSetupThermalProfileView = Visibility.Collapsed;
                VisibilityOfPlateRunView = Visibility.Collapsed;
                VisibilityOfAnalysisView = Visibility.Visible;
                VisibilityOfGenerateReportView = Visibility.Collapsed;
                VisibilityOfExportDataView = Visibility.Collapsed;
            }
            else if (IsGenerateReportSelected)
            {
                ZIndexOfSetupPlateView = 0;
                ZIndexOfSetupThermalProfileView = 0;
                ZIndexOfPlateRunView = 0;
                ZIndexOfAnalysisView = 0;
                ZIndexOfGenerateReportView = 1;
                ZIndexOfExportDataView = 0;
                VisibilityOfSetupPlateView = Visibility.Collapsed;
                VisibilityOfSetupThermalProfileView = Visibility.Collapsed;
                VisibilityOfPlateRunView = Visibility.Collapsed;
                VisibilityOfAnalysisView = Visibility.Collapsed;
                VisibilityOfGenerateReportView = Visibility.Visible;
                VisibilityOfExportDataView = Visibility.Collapsed;
            }
            else if (IsExportDataSelected)
            {
                ZIndexOfSetupPlateView = 0;
                ZIndexOfSetupThermalProfileView = 0;
                ZIndexOfPlateRunView = 0;
                ZIndexOfAnalysisView = 0;
                ZIndexOfGenerateReportView = 0;
                ZIndexOfExportDataView = 1;
                VisibilityOfSetupPlateView = Visibility.Collapsed;
                VisibilityOfSetupThermalProfileView = Visibility.Collapsed;
                VisibilityOfPlateRunView = Visibility.Collapsed;
                VisibilityOfAnalysisView = Visibility.Collapsed;
                VisibilityOfGenerateReportView = Visibility.Collapsed;
                VisibilityOfExportDataView = Visibility.Visible;
            }
        }

        /// <summary>
        /// Send the Experiment Notes to the report generation page
        /// </summary>
        private void SendExperimentNotesToReport()
        {
            // The note is sent with the result-note page type as both the key and the tag.
            TextData experimentNotesTextData = new TextData()
            {
                TextValue = this.ExperimentNote,
                Tag = PageType.ResultExperimentNote.ToString()
            };

            // Published with this Key so only this experiment's report page receives it.
            m_eventAggregator.GetEvent<TextDataAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<PageType, TextData>>(Key, new KeyValuePair<PageType, TextData>(PageType.ResultExperimentNote, experimentNotesTextData)));
        }

        /// <summary>
        /// Load experiment or not
        /// </summary>
        /// <param name="regionName">region name</param>
        /// <param name="load">load or not</param>
        private void OnLoadRegionComponent(string regionName, bool load)
        {
            // A null delegate means the view has not hooked up region loading yet, and the request
            // is dropped.
            if (LoadRegionComponent != null)
            {
                LoadRegionComponent(regionName, load);
            }
        }

        /// <summary>
        /// Display Warning message if necessary.
        /// </summary>
        private void ShowWarningMessageIfNecessary()
        {
            // The dialog appears at most once per model;
            // PostUpdateForNewMultiPlateRunScreenSetModel resets the flag.
            if (ShowInstrumentErrorIcon && !m_isInstrumentErrorMessageShown && ShowMessageBoxFunc != null)
            {
                ShowMessageBoxFunc(LocalizationManager.InstrumentErrorMessage, LocalizationManager.InstrumentError, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                m_isInstrumentErrorMessageShown = true;
            }
        }

        /// <summary>
        /// Evaluate for enable analysis module.
        /// </summary>
        private void CheckForEnableAnalysisModule()
        {
            // This reads m_multiPlateRunScreenSetModel without a null check, so a model must be
            // installed first. No plates disables both modules.
            if (m_multiPlateRunScreenSetModel.PlateCount == 0)
            {
                IsEnableAnalysisModule = false;
                IsEnableResultModule = false;
            }
            else
            {
                // When completed, analysis follows HaveData, and results need analysis plus
                // SaveData. For example, HaveData true and SaveData false give analysis on and
                // results off.
                if (IsExperimentCompleted)
                {
                    IsEnableAnalysisModule = m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData;
                    IsEnableResultModule = IsExperimentCompleted && IsEnableAnalysisModule && m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.SaveData;
                }
                else
                {
                    //If we are in compliance mode, we are to disable the analysis module unless
                    //the PCR part is over. Otherwise, we need to sync the instrument data and
                    //not disable the entire EA/PR.
                    if(!ApplicationConfigurations.InComplianceMode)
                    {
                        // Outside compliance mode, analysis follows the data during a run and
                        // results stay off; in compliance mode both are off until completion.
                        IsEnableAnalysisModule = m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData;
                        IsEnableResultModule = false;
                    }
                    else
                    {
                        IsEnableAnalysisModule = false;
                        IsEnableResultModule = false;
                    }
                }
            }
        }

        void PlateRunInstrumentData_InstrumentDataChanged(object sender, InstrumentDataEventArgs e)
        {
            // Region loads triggered by the enable setters are aimed at the running experiment,
            // then the key is cleared.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                m_experimentService.LoadComponentsExperimentKey = m_experimentService.RunningExperimentKey;
                CheckForEnableAnalysisModule();
                m_experimentService.LoadComponentsExperimentKey = null;
            }
        }

        void ProjectItemData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only inclusion changes move the selection; other property changes are ignored.
            if (e.PropertyName == "IsIncluded")
            {
                var itemData = (ProjectItemData)sender;
                if (!itemData.IsIncluded)
                {
                    // Excluding an item that is not selected leaves the selection alone.
                    if (SelectedPlateIndex == itemData.Index)
                    {
                        // If every plate is filtered, the selection becomes -1, which publishes
                        // nothing.
                        if (base.MultiPlateRunScreenSetModel.IsWholePlateFiltered())
                        {
                            SelectedPlateIndex = -1;
                            return;
                        }
                        // Searches forward from the excluded plate for an unfiltered one, then
                        // backward. For example, with five plates where plate 2 was excluded,
                        // plates 3 and 4 filtered and plate 1 not, the selection becomes 1. Filter
                        // state is read from the model, not from Experiments.
                        for (var i = itemData.Index; i < base.MultiPlateRunScreenSetModel.PlateCount; i++)
                        {
                            if (!base.MultiPlateRunScreenSetModel.IsPlateFiltered(i))
                            {
                                SelectedPlateIndex = i;
                                return;
                            }
                        }
                        for (var i = itemData.Index; i >= 0; i--)
                        {
                            if (!base.MultiPlateRunScreenSetModel.IsPlateFiltered(i))
                            {
                                SelectedPlateIndex = i;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Counts unfiltered plates, stopping at two.
                    var includeCount = 0;
                    for (var i = 0; i < base.MultiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        if (!base.MultiPlateRunScreenSetModel.IsPlateFiltered(i))
                        {
                            includeCount += 1;
                        }
                        if (includeCount > 1)
                        {
                            break;
                        }
                    }
                    // If the newly included item is the only included plate, it becomes the
                    // selection.
                    if (includeCount == 1)
                    {
                        SelectedPlateIndex = itemData.Index;
                    }
                }
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Key of the undo manager that tracks note edits for an experiment, used together with
        /// Key.
        /// </summary>
        public const string EXPERIMENTNOTE_KEY = "ExperimentNote";

        /// <summary>
        /// is plate setup thermal profile selected
        /// </summary>
        private bool m_isPlateSetupThermalProfileSelected;

        /// <summary>
        /// is plate setup selected
        /// </summary>
        private bool m_isPlateSetupSelected;

        /// <summary>
        /// is Thermal Profile selected
        /// </summary>
        private bool m_isThermalProfileSelected;

        /// <summary>
        /// is Plate Run selected
        /// </summary>
        private bool m_isPlateRunSelected;

        /// <summary>
        /// is run status selected
        /// </summary>
        private bool m_isRunStatusSelected;

        /// <summary>
        /// is run raw data plots selected
        /// </summary>
        private bool m_isRunRawDataPlotsSelected;

        /// <summary>
        /// is analysis selected
        /// </summary>
        private bool m_isAnalysisSelected;

        /// <summary>
        /// is analysis criteria selected
        /// </summary>
        private bool m_isAnalysisCriteriaSelected;

        /// <summary>
        /// is analysis plots selected
        /// </summary>
        private bool m_isAnalysisPlotsSelected;

        /// <summary>
        /// is analysis text reporting selected
        /// </summary>
        private bool m_isAnalysisTextReportSelected;

        /// <summary>
        /// is result selected
        /// </summary>
        private bool m_isResultSelected;

        /// <summary>
        /// is generate report selected
        /// </summary>
        private bool m_isGenerateReportSelected;

        /// <summary>
        /// is export data selected
        /// </summary>
        private bool m_isExportDataSelected;

        /// <summary>
        /// whether the project list is enabled
        /// </summary>
        private bool m_isProjectListEnabled = true;

        /// <summary>
        /// whether the experiment note is enabled
        /// </summary>
        private bool m_isExperimentNoteEnabled = true;

        /// <summary>
        /// whether is a experiment note has been read only or not
        /// </summary>
        private bool m_isExperimentNoteReadOnly;

        /// <summary>
        /// whether prompt HCP file dialog has been showed or not
        /// </summary>
        private bool m_isPromptHCPFileDialog;

        /// <summary>
        /// Backing field for SelectedProjectItemBrush; starts as the constructor's brush.
        /// </summary>
        private Brush m_selectedProjectItemBrush;
        /// <summary>
        /// Set when the plots page is first selected; it stops ActivateMainAnalysisEvent from
        /// forcing plots again.
        /// </summary>
        private bool m_isGraphicalDisplaysEnabledFirstTime;
        /// <summary>
        /// firstTime visibility for all regions.
        /// </summary>
        private bool m_firstTimeVisibility;

        /// <summary>
        /// This is to show whether new experiment was created for first time
        /// </summary>
        private bool m_firstTimeVisibilityIsNewExperiment;

        /// <summary>
        /// Z zndex of setup plate view
        /// </summary>
        private int m_zIndexOfSetupPlateView;

        /// <summary>
        /// Z zndex of setup thermal profile view
        /// </summary>
        private int m_zIndexOfSetupThermalProfileView;

        /// <summary>
        /// Z zndex of plate run view
        /// </summary>
        private int m_zIndexOfPlateRunView;

        /// <summary>
        /// Z zndex of analysis view
        /// </summary>
        private int m_zIndexOfAnalysisView;

        /// <summary>
        /// Z zndex of generate report view
        /// </summary>
        private int m_zIndexOfGenerateReportView;

        /// <summary>
        /// Z zndex of export data view
        /// </summary>
        private int m_zIndexOfExportDataView;                                

        /// <summary>
        /// Visibility of setup plate view
        /// </summary>
        private Visibility m_visibilityOfSetupPlateView;

        /// <summary>
        /// Visibility of setup thermal profile view
        /// </summary>
        private Visibility m_visibilityOfSetupThermalProfileView = Visibility.Collapsed;

        /// <summary>
        /// Visibility of plate run view
        /// </summary>
        private Visibility m_visibilityOfPlateRunView = Visibility.Collapsed;

        /// <summary>
        /// Visibility of analysis view
        /// </summary>
        private Visibility m_visibilityOfAnalysisView = Visibility.Collapsed;

        /// <summary>
        /// Visibility of generate report view
        /// </summary>
        private Visibility m_visibilityOfGenerateReportView = Visibility.Collapsed;

        /// <summary>
        /// Visibility of export data view
        /// </summary>
        private Visibility m_visibilityOfExportDataView = Visibility.Collapsed;

        /// <summary>
        /// experiments of the project
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ProjectItemData> m_experiments = new System.Collections.ObjectModel.ObservableCollection<ProjectItemData>();

        /// <summary>
        /// selected plate index
        /// </summary>
        private int m_selectedPlateIndex = -1;

        /// <summary>
        /// is experiment note open
        /// </summary>
        private bool m_isExperimentNoteOpen;

        /// <summary>
        /// whether this note has been toggled or not
        /// </summary>
        private bool m_isEditByUser;

        /// <summary>
        /// Backing field whose every assignment rewrites the note undo manager's changed flag.
        /// </summary>
        private bool m_isExperimentNoteSaveIntoAMXD;

        /// <summary>
        /// whether is expeirment note button checked
        /// </summary>
        private bool m_isExperimentNoteButtonChecked;

        /// <summary>
        /// whether is expeirment note image button checked
        /// </summary>
        private bool m_isExperimentNoteImageButtonChecked;

        /// <summary>
        /// caption for note need to be edited
        /// </summary>
        private string m_textNote;

        /// <summary>
        /// notes should save
        /// </summary>
        private string m_experimentNote;

        /// <summary>
        /// experiment note title
        /// </summary>
        private string m_experimentNoteTitle;

        /// <summary>
        /// The text and entry limit flags feed NotesLimitReachedMessage; the text limit takes
        /// precedence.
        /// </summary>
        private bool m_isTextLimitReached;
        private bool m_isEntryLimitReached;

        /// <summary>
        /// Enum to remember the current tab.
        /// </summary>
        private MajorScreen m_setupPage = MajorScreen.Unknown;

        /// <summary>
        /// Enum to remember the current tab.
        /// </summary>
        private MajorScreen m_runPage = MajorScreen.Unknown;

        /// <summary>
        /// whether has thermal profile
        /// </summary>
        private bool m_isThermalProfileAvailable;

        /// <summary>
        /// is this experiment in Multiple Experiments mode
        /// </summary>
        private bool m_isMultipleExperimentsMode;

        /// <summary>
        /// Enum to remember the current tab.
        /// </summary>
        private MajorScreen m_analysisPage = MajorScreen.Unknown;

        /// <summary>
        /// Set by the creation handler for a new multiple-experiments project and consumed by the
        /// next PostUpdateForNewMultiPlateRunScreenSetModel.
        /// </summary>
        private bool m_isMultipleExperimentsNewlyCreated;
        /// <summary>
        /// True only while the selected-experiment toggle is on with a selection and more than one
        /// plate; it keeps the highlight on analysis pages.
        /// </summary>
        private bool m_showSelectedExperimentInMEA;
        /// <summary>
        /// Read once in the constructor from configuration; it bounds CanAddExperiment and appears
        /// in the add tooltip.
        /// </summary>
        private readonly Int32 r_maximumAllowedExperimentsInMEA;

        /// <summary>
        /// Enum to remember the current tab.
        /// </summary>
        private MajorScreen m_reportPage = MajorScreen.Unknown;

        /// <summary>
        /// whether is analysis module enable
        /// </summary>
        private bool m_isEnableAnalysisModule;

        /// <summary>
        /// whether is result module enable
        /// </summary>
        private bool m_isEnableResultModule;

        /// <summary>
        /// To ignore plate index change
        /// </summary>
        private bool m_ignorePlateIndexChange;

        /// <summary>
        /// View visible
        /// </summary>
        private bool m_isViewVisible;

        /// <summary>
        /// whether the body view should be updated when the view becomes visible
        /// </summary>
        private bool m_checkViewUpdate;

        /// <summary>
        /// token for new experiment created
        /// </summary>
        private SubscriptionToken m_createNewExperimentEventToken;

        /// <summary>
        /// token for new experiment created  (any experiment type)
        /// </summary>
        private SubscriptionToken m_createNewExperimentEventTokenForFirstTimeVisibility;

        /// <summary>
        /// token for experiment model created  (any experiment type)
        /// </summary>
        private SubscriptionToken m_experimentModelCreatedEventTokenForFirstTimeVisibility;

        /// <summary>
        /// token for updating selected body view
        /// </summary>
        private SubscriptionToken m_bodyViewSelectionChangedEventToken;

        /// <summary>
        /// Subscription token for has instrumentdata changed
        /// </summary>
        private SubscriptionToken m_updateHasInstrumentDataChangedEventToken;

        /// <summary>
        /// Token for experiments added in project event
        /// </summary>
        private SubscriptionToken m_experimentsAddedInProjectToken;

        /// <summary>
        /// Token for open experiment notes event
        /// </summary>
        private SubscriptionToken m_openExperimentNotesEventToken;

        /// <summary>
        /// Token for experiment run stop event
        /// </summary>
        private SubscriptionToken m_experimentRunStopEventToken;

        /// <summary>
        /// Token for active main analysis event
        /// </summary>
        private SubscriptionToken m_activateMainAnalysisEventToken;

        /// <summary>
        /// Token for save current experiment event
        /// </summary>
        private SubscriptionToken m_saveCurrentExperimentEventToken;

        /// <summary>
        /// Token for open recent experiment event
        /// </summary>
        private SubscriptionToken m_openRecentExperimentEventToken;

        /// <summary>
        /// toggle selected experiment token
        /// </summary>
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;

        /// <summary>
        /// Token for save post run experiment completed event
        /// </summary>
        private SubscriptionToken m_savePostRunExperimentCompletedEventToken;

        /// <summary>
        /// Token for printability update event from ReportGenerationViewModel.
        /// </summary>
        private SubscriptionToken m_getPrintPageAvailabilityEventToken;

        /// <summary>
        /// HRM calibration event token
        /// </summary>
        private SubscriptionToken m_HRMCalibrationDataChangedToken;

        /// <summary>
        /// m_selectedMode is the last mode applied by UpdateSelectedBodyView; m_updatedMode is the
        /// last one requested. IsViewVisible reapplies when they differ.
        /// </summary>
        private MajorScreen m_selectedMode;
        private MajorScreen m_updatedMode;

        /// <summary>
        /// Cache for the lazily resolved audit trail service.
        /// </summary>
        private Infrastructure.AuditTrailServices.IAuditTrailService m_auditTrailService;

        /// <summary>
        /// Token for handle update converted experiment.
        /// </summary>
        private SubscriptionToken m_updateConvertedExperimentToken;

        //whether UI should show error flag
        private string m_instrumentErrorText;
        /// <summary>
        /// Set by CheckForInstrumentErrors and read by ShowWarningMessageIfNecessary.
        /// </summary>
        private bool m_showInstrumentErrorIcon;
        /// <summary>
        /// One-shot flag for the warning dialog, reset for each new model.
        /// </summary>
        private bool m_isInstrumentErrorMessageShown;
        /// <summary>
        /// Token for the handler that detaches plate 0's instrument-data handler before list
        /// changes.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        #endregion

    }
}
