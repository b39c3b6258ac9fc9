/*
 * Hosts the Analysis screen: a MEF-exported view whose view model receives the view's message-box
 * methods as delegates. The view model subscribes to three aggregator events, filtered by its
 * experiment Key. A selection-mode event sets three mutually exclusive selection flags and
 * restacks three panels by z-index. An import event parses an instrument file, reports the outcome
 * through the delegates and, on success, switches the major screen to Analysis. An unsubscribe
 * event removes all three subscriptions and drops the delegates. When a new multi-plate run model
 * arrives, unset amplification and melt criteria on the first plate are filled from the thermal
 * profile, and UseReplicates is cleared on every plate if no well has a replicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Analysis;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using System.Windows.Input;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Module.Analysis.Views;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for MainAnalysis.xaml
    /// </summary>
    [ViewExport(RegionName = RegionNames.ANALYSIS_REGION)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MainAnalysis : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MainAnalysis()
        {
            InitializeComponent();
        }

        #endregion Constructor

        /// <summary>
        /// MEF supplies the view model, which becomes the DataContext and shows its messages here.
        /// </summary>
        [Import]
        public MainAnalysisViewModel ViewModel
        {
            // Returns null when the DataContext is not a MainAnalysisViewModel.
            get { return DataContext as MainAnalysisViewModel; }
            set
            {
                DataContext = value;
                // Passes the view's message-box methods to the view model so it can report import
                // results without holding the view; UnsubscribeEventAggregator sets both delegates
                // back to null.
                value.ShowErrorMessage = this.ShowErrorMessageBox;
                value.ShowMessageBoxFunc = this.ShowMessageBox;
            }
        }
    }

    /// <summary>
    /// Main Analysis View Model.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class MainAnalysisViewModel : QPCRViewModelBase
    {
        #region Fields

        /// <summary>
        /// UpdateView sets exactly one of these three flags true for each known selection mode.
        /// </summary>
        private bool m_isTextReportSelected;
        private bool m_isPlotsSelected;
        private bool m_isAnalysisCriteriaSelected;

        /// <summary>
        /// Tokens are kept so UnsubscribeEventAggregator can remove each subscription; each is
        /// nulled after removal, so a second unsubscribe call skips it.
        /// </summary>
        private SubscriptionToken m_analysisModeChangedToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_importInstrumentDataChangedToken;

        #region ZIndex of Left Tab Contents

        /// <summary>
        /// UpdateZIndex always assigns these three a permutation of 0, 1 and 2, so exactly one
        /// panel has the highest value.
        /// </summary>
        private int m_AnalysisCriteriaZIndex;
        private int m_PlotsZIndex;
        private int m_TextReportZIndex;
        #endregion

        #endregion

        #region ctor
        /// <summary>
        /// MEF resolves the event aggregator, experiment service and experiments container and
        /// hands them to the base class; the methods below reach them through m_eventAggregator,
        /// m_experimentService and m_experimentContainer.
        /// </summary>
        [ImportingConstructor]
        public MainAnalysisViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
           : base(eventAggregator, service, container)
        {
        }
        #endregion

        #region Properties
        public bool IsAnalysisCriteriaSelected
        {
            get
            {
                return m_isAnalysisCriteriaSelected;
            }
            set
            {
                // Assigning the current value returns early, so no PropertyChanged is raised; the
                // other five properties follow the same pattern.
                if (value == m_isAnalysisCriteriaSelected)
                    return;
                m_isAnalysisCriteriaSelected = value;
                this.RaisePropertyChanged(() => IsAnalysisCriteriaSelected);
            }
        }

        public bool IsPlotsSelected
        {
            get
            {
                return m_isPlotsSelected;
            }
            set
            {
                if (value == m_isPlotsSelected)
                    return;
                m_isPlotsSelected = value;
                this.RaisePropertyChanged(() => IsPlotsSelected);
            }
        }

        public bool IsTextReportSelected
        {
            get
            {
                return m_isTextReportSelected;
            }
            set
            {
                if (value == m_isTextReportSelected)
                    return;
                m_isTextReportSelected = value;
                this.RaisePropertyChanged(() => IsTextReportSelected);
            }
        }




        #region ZIndex of Left Tab Contents

        public int AnalysisCriteriaZIndex
        {
            get
            {
                return m_AnalysisCriteriaZIndex;
            }
            set
            {
                if (value == m_AnalysisCriteriaZIndex)
                    return;
                m_AnalysisCriteriaZIndex = value;
                this.RaisePropertyChanged(() => AnalysisCriteriaZIndex);
            }
        }

        public int PlotsZIndex
        {
            get
            {
                return m_PlotsZIndex;
            }
            set
            {
                if (value == m_PlotsZIndex)
                    return;
                m_PlotsZIndex = value;
                this.RaisePropertyChanged(() => PlotsZIndex);
            }
        }

        public int TextReportZIndex
        {
            get
            {
                return m_TextReportZIndex;
            }
            set
            {
                if (value == m_TextReportZIndex)
                    return;
                m_TextReportZIndex = value;
                this.RaisePropertyChanged(() => TextReportZIndex);
            }
        }
        #endregion

        /// <summary>
        /// Set by the MainAnalysis view and cleared on unsubscription, so every caller checks it
        /// for null before invoking.
        /// </summary>
        public Action<string> ShowErrorMessage { get; set; }
        /// <summary>
        /// Takes message, title, buttons and icon; LoadImportInstrumentData ignores the returned
        /// result.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        #endregion Properties

        #region Overrides

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // Only a MultiPlateRunScreenSetModel continues. The helpers called below fetch the
            // model again, and UpdateSelectedDataMarker does no null check of its own, so it
            // relies on this guard.
            MultiPlateRunScreenSetModel multiPlateRunModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;

            if (null == multiPlateRunModel)
                return;

            UpdateSelectedDataMarker();
            UpdateReplicatesSetting();
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Prism's Subscribe here delivers on the UI thread and keeps a strong reference to the
            // handler. The filter passes only events whose Key matches this view model's, so other
            // experiments' events are ignored. Because of the strong reference, the aggregator
            // holds this instance until UnsubscribeEventAggregator runs.
            m_analysisModeChangedToken = m_eventAggregator.GetEvent<AnalysisSelectionModeChangedEvent>()
                                                .Subscribe(n => UpdateView(n.Value), ThreadOption.UIThread, true, (n) => n.Key == Key);

            // This event's payload is the key string itself, compared directly with Key.
            m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                                                      .Subscribe(n => UnsubscribeEventAggregator(), ThreadOption.UIThread, true, (n) => n == Key);
            // The payload's Value is the file name passed to LoadImportInstrumentData.
            m_importInstrumentDataChangedToken = m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>()
                                                      .Subscribe(n => LoadImportInstrumentData(n.Value), ThreadOption.UIThread, true, (n) => n.Key == Key);
        }

        #endregion Overrides

        #region methods

        /// <summary>
        /// Removes all three subscriptions, including the one that invoked this method, then drops
        /// the view's delegates. Nothing happens if m_eventAggregator is null. Calling it twice is
        /// harmless, because each token is null after its first removal.
        /// </summary>
        private void UnsubscribeEventAggregator()
        {
            if (m_eventAggregator != null)
            {
                if (m_analysisModeChangedToken != null)
                {
                    m_eventAggregator.GetEvent<AnalysisSelectionModeChangedEvent>().Unsubscribe(m_analysisModeChangedToken);
                    m_analysisModeChangedToken = null;
                }

                if (m_unsubscribeEventAggregatorToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }

                if (m_importInstrumentDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Unsubscribe(m_importInstrumentDataChangedToken);
                    m_importInstrumentDataChangedToken = null;
                }

                ShowErrorMessage = null;
                ShowMessageBoxFunc = null;
            }
        }

        /// <summary>
        /// An unlisted mode leaves the flags unchanged. UpdateZIndex is still called and likewise
        /// changes nothing for it. Example: Plots sets IsPlotsSelected true and the other two
        /// false.
        /// </summary>
        private void UpdateView(AnalysisSelectionMode analysisMode)
        {
            switch (analysisMode)
            {
                case AnalysisSelectionMode.TextReport:
                    IsPlotsSelected = false; IsAnalysisCriteriaSelected = false; IsTextReportSelected = true;
                    break;
                case AnalysisSelectionMode.Plots:
                    IsPlotsSelected = true; IsAnalysisCriteriaSelected = false; IsTextReportSelected = false;
                    break;
                case AnalysisSelectionMode.AnalysisCriteria:
                    IsPlotsSelected = false; IsAnalysisCriteriaSelected = true; IsTextReportSelected = false;
                    break;
            }
            UpdateZIndex(analysisMode);
        }

        private void UpdateZIndex(AnalysisSelectionMode analysisMode)
        {
            // Example: Plots gives PlotsZIndex 2, TextReportZIndex 1 and AnalysisCriteriaZIndex 0,
            // so the plot panel is on top and the criteria panel is at the bottom.
            switch (analysisMode)
            {
                //Default view, which always happens after entering Analysis mode to begin the analysis of a run
                //SetAnalysisCriteria is on top, PlotView is behind
                //TextReport hidden view is below PlotView, so hidden TextReport view is never viewed (unless ImportInstrumentData)
                case AnalysisSelectionMode.AnalysisCriteria:
                    PlotsZIndex = 1;
                    AnalysisCriteriaZIndex = 2;
                    TextReportZIndex = 0;
                    break;

                //PlotView displayed on Top (if Importing, TextReport hidden content is on top)
                //PlotView not on top, so Content controls in PlotView are not active, which makes Plot Adjustment in PlotView
                //inaccessible when SetAnalysisCriteria (AnalysisCriteria Tab) is on top
                case AnalysisSelectionMode.Plots:
                    PlotsZIndex = 2;
                    AnalysisCriteriaZIndex = 0;
                    TextReportZIndex = 1;
                    break;

                //SetAnalysisCriteria displayed on Top (if Importing, TextReport hidden content is hidden behind on bottom)
                //SetAnalysisCriteria is behind, which is not clickable, but can be displayed when ImportInstrument successful
                //Plots content region is not behind, so Plot View showing should be fast
                //TextReport is on top, but is hidden, so it's is never displayed
                case AnalysisSelectionMode.TextReport:
                    PlotsZIndex = 0;
                    AnalysisCriteriaZIndex = 1;
                    TextReportZIndex = 2;
                    break;
            }
        }
        private void LoadImportInstrumentData(string filename)
        {
            // A null or empty file name is ignored: no parse, no message and no screen change.
            if (!string.IsNullOrEmpty(filename))
            {
                // The using block disposes the parser only after the message and the screen-change
                // event have been handled.
                using (DummyAnalysisData service = new DummyAnalysisData(m_eventAggregator, this.Key))
                {

                    // This cast is not null-checked here, so a non-multi-plate experiment reaches
                    // the parser as null.
                    MultiPlateRunScreenSetModel multiPlateRunModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
                    string experimentName = m_experimentService.SelectedExperimentName;

                    // The parse result and the message to show are read separately. The screen
                    // change depends only on isParseDone; the message choice depends only on the
                    // text.
                    bool isParseDone = service.LoadImportInstrumentData(filename, experimentName, multiPlateRunModel);
                    string resultMsg = service.ImportInstrumentMsg;
                    // Success is detected by exact text: for experiment "Run1" the message must
                    // equal the localized success text, a space, then "Run1.". Any other text,
                    // including an empty one, goes to ShowErrorMessage, even when parsing
                    // succeeded.
                    string expectedSuccessMsg = $"{LocalizationManager.SuccessImportInformationMessage} {experimentName}.";

                    //display Success Message or Error Message
                    if (!string.IsNullOrEmpty(resultMsg) && resultMsg.Equals(expectedSuccessMsg))
                    {
                        if (ShowMessageBoxFunc != null)
                            ShowMessageBoxFunc(resultMsg, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                    }
                    else
                    {
                        if (ShowErrorMessage != null)
                            ShowErrorMessage(resultMsg);
                    }

                    // The Tuple's false flag is published alongside MajorScreen.Analysis; this
                    // happens regardless of which message box was shown.
                    if (isParseDone)
                    {
                        //Change MajorScreen selection to Analysis, Set AnalysisCriteria Screen will be displayed
                        m_eventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(
                                                                                    new KeyValuePair<string, Tuple<MajorScreen, bool>>(Key, new Tuple<MajorScreen, bool>(MajorScreen.Analysis, false)));
                    }
                }
            }
        }

        //MIQE: Selected data marker as auto selection – pick first predefined data marker as  
        //      Run Criteria, Amp Target Criteria, and Melt Temp Criteria.
        private void UpdateSelectedDataMarker()
        {
            // Only the first plate's criteria are read and filled; the other plates' criteria are
            // not touched here.
            MultiPlateRunScreenSetModel multiPlateRunModel = m_experimentContainer.GetExperiment(this.Key) as MultiPlateRunScreenSetModel;
            if (multiPlateRunModel.PlateCount > 0)
            {
                // Without an analysis model or criteria on plate 0 there is nothing to fill, so
                // both defaults are skipped.
                if ((null == multiPlateRunModel[0].AnalysisScreenModel) || (null == multiPlateRunModel[0].AnalysisScreenModel.AnalysisCriteria))
                    return;

                var analysisCriteria = multiPlateRunModel[0].AnalysisScreenModel.AnalysisCriteria;

                //Amp Target Criteria: if undefined
                if (analysisCriteria.AmpSegmentElementNumber < 0)
                {
                    // This call differs from the melt lookup below only in its last argument,
                    // false here and true there. A null result leaves the criterion unset.
                    var firstPointSegmentDataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(multiPlateRunModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                                          DataMarkerSelectionType.First, false);
                    if (null != firstPointSegmentDataMarker)
                    {
                        multiPlateRunModel[0].AnalysisScreenModel.AnalysisCriteria.SetSegmentData(firstPointSegmentDataMarker.SegmentNumber,
                                                                                                   firstPointSegmentDataMarker.SegmentElementIndex,
                                                                                                   firstPointSegmentDataMarker.SegmentElementType);
                    }       
                }

                //Melt Temp Criteria: if undefined and there is Melt Segment on Thermal Profile
                if (analysisCriteria.MeltSegmentNumber < 0 && IsMeltSegmentExists(multiPlateRunModel[0]))
                {
                    var firstMeltSegmentDataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(multiPlateRunModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                                          DataMarkerSelectionType.First, true);
                    if (null != firstMeltSegmentDataMarker)
                    {
                        multiPlateRunModel[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(firstMeltSegmentDataMarker.SegmentNumber,
                                                                                                    firstMeltSegmentDataMarker.SegmentElementIndex,
                                                                                                    firstMeltSegmentDataMarker.SegmentElementType);
                    }
                }
            }
        }

        /// <summary>
        //MIQE: Replicates settings – the Apply to settings should be disabled if no replicate is defined in plate setup. 
        //      If Replicate is already defined in Plate Setup when you arrive at Analysis stage, the Apply to settings should be enabled.
        /// </summary>
        private void UpdateReplicatesSetting()
        {
            // Starts false, so with zero wells on every plate, UseReplicates is cleared.
            bool replicatesExist = false;

            MultiPlateRunScreenSetModel multiPlateRunModel = m_experimentContainer.GetExperiment(this.Key) as MultiPlateRunScreenSetModel;

            // An absent model or zero plates means there is nothing to check or update.
            if (null == multiPlateRunModel || multiPlateRunModel.PlateCount <= 0)
                return;

            //not enough if just checking first plate, must check all plates
            for (int i = 0; i < multiPlateRunModel.PlateCount; i++)
            {
                IPlateProtocolModel currentPlateSetupProtocol = multiPlateRunModel[i].PlateSetupScreenModel.PlateProtocol;

                for (int j = 0; j < currentPlateSetupProtocol.WellCount; j++)
                {
                    // A ReplicateIndex of -1 marks a well without a replicate. The first other
                    // value stops the inner loop, and the check below then stops the plate loop.
                    // Example: if plate 1, well 5 has index 2, the scan ends there and
                    // UseReplicates is left untouched.
                    if (currentPlateSetupProtocol[j].ReplicateIndex != -1)
                    {
                        replicatesExist = true;
                        break;
                    }
                }

                if (replicatesExist)
                    break;
            }

            //disable "Use Replicates" if there are no replicates to use
            if (!replicatesExist)
            {
                // UseReplicates is only ever set false here, on every plate; when replicates
                // exist, the current value is kept rather than set true.
                for (int i = 0; i < multiPlateRunModel.PlateCount; i++)
                {
                    multiPlateRunModel[i].AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
                }
            }
        }

        /// <summary>
        /// Scans the first plate's thermal profile segments in order and returns true at the first
        /// Melt segment; a profile with zero segments yields false.
        /// </summary>
        private bool IsMeltSegmentExists(SinglePlateRunScreenSetModel plateRunModel)
        {
            for (int i = 0; i < plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount; i++)
            {
                if (plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[i].SegmentType == SegmentType.Melt)
                    return true;
            }
            return false;
        }

        #endregion methods
    }
}
