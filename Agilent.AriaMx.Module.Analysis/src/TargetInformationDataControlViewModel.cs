/*
 * Backs a table of standard-curve target information with one row per assigned target: the current
 * plate in Experiment mode, every plate otherwise. Rows are rebuilt when the plate run model is
 * replaced or converted, when well dye assignments, grid size, reference dye, threshold term,
 * analysis results or dye filters change, and when aggregator events carrying this instance's Key
 * arrive. Row selection flows through RowItem_PropertyChanged into SelectedTargetInfoList and the
 * screen settings' SelectedResultData, then out as StandardCurveSelectedTargetChangedEvent. The
 * "apply standard curve efficiencies to Cq result" flags come from row efficiencies and analysis
 * mode, and are written to each plate's AnalysisCriteria and published. The
 * m_isUpdatingFilterElements flag keeps model change handlers from starting a second rebuild while
 * one is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis.Views;
using Microsoft.Practices.Prism.Events;
using System.Text.RegularExpressions;


namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so every view gets its own view
    /// model and its own Key for event filtering.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TargetInformationDataControlViewModel : PlotsControlViewModelBase
    {
        /// <summary>
        /// Rows bound to the table. While a row is in this list its PropertyChanged is hooked to
        /// RowItem_PropertyChanged, and every rebuild unhooks it before clearing.
        /// </summary>
        private ObservableCollection<TargetInfoRowItem> m_targetInfoList = new ObservableCollection<TargetInfoRowItem>();
        /// <summary>
        /// True while rows are being rebuilt. PlateProtocol_ElementChanged and
        /// PlateAnalysis_AnalysisResultChanged check it and skip their own rebuild while it is set.
        /// </summary>
        private bool m_isUpdatingFilterElements;
        /// <summary>
        /// Set from IsNewFilterFound in UpdateFilterElements, and reset to false by the reference
        /// dye and threshold term handlers before they rebuild.
        /// </summary>
        private bool m_newFilterFound;
        /// <summary>
        /// True only while answering GetTargetInformationTableTargetListEvent, so the first item of
        /// the published selection tuple lets receivers tell a reply from a spontaneous selection
        /// change.
        /// </summary>
        private bool m_isGetTargetInfo;
        /// <summary>
        /// Set by AnalysisModeChangedEvent. In Experiment mode rows come only from the unfiltered
        /// PlateIndex plate, and the efficiencies checkbox can be enabled only in this mode.
        /// </summary>
        private AnalysisMode m_analysisMode;
        /// <summary>
        /// Threshold term passed to each row's UpdateAll; TermSettings_PropertyChanged compares
        /// against it to skip rebuilds when the term did not really change.
        /// </summary>
        private AnalysisTerm m_selectedFluorescenceTerm;
        /// <summary>
        /// Kept so that UnsubscribeEvents detaches FilterChanged from the same instance it was
        /// attached to; its DyeFilter, indexed by plate, lists targets hidden from the table.
        /// </summary>
        private FilterModel m_filterModel;
        private TargetInfoRowItem m_highlightedTargetInfoRowItem;
        /// <summary>
        /// Stored in the plate's AnalysisCriteria under "TargetInformationTable"; holds the
        /// persisted row selection and column order. It stays null when no standard curve result
        /// exists.
        /// </summary>
        private TextReportScreenSettings m_screenSettings;
        private SubscriptionToken m_mouseOverGraphDataIndexChangeToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_synchronizeEfficienciesToken;
        private SubscriptionToken m_synchronizeEfficienciesEnabledToken;
        private SubscriptionToken m_analysisModeChangedEventToken;
        private SubscriptionToken m_updateImportedPlateSetupToken;
        /// <summary>
        /// Backing fields for the checkbox. Some methods write them directly to change the UI
        /// without the setter's side effects of updating every plate and publishing.
        /// </summary>
        private bool m_isApplyStdCurveEfficienciesToCQResult;
        private bool m_isApplyStdCurveEfficienciesToCQResultEnabled;
        private bool m_isApplyStdCurveEfficienciesToCQResultVisible;
        private bool m_isStandardCurveView;
        private bool m_isTextReportListViewVisible;
        private bool m_isStandardCurveListViewVisible;
        private SubscriptionToken m_targetColorChangedEventToken;
        private SubscriptionToken m_getTargetListEventToken;
        private SubscriptionToken m_updateThresholdControlSettingsToken;
        private SubscriptionToken m_getTargetInfoColumnOrderToken;
        /// <summary>
        /// Column names in display order, either the enum's default order or the order set by
        /// SetColumnOrder.
        /// </summary>
        private List<string> m_displayColumn = new List<string>();

        [ImportingConstructor]
        public TargetInformationDataControlViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        public ICommand SendToExcelCommand { get; private set; }
        public ObservableCollection<TargetInfoRowItem> TargetInfoList
        {
            get { return m_targetInfoList; }
            set
            {
                // Reference comparison; assigning the same collection raises no notification.
                if (m_targetInfoList == value)
                    return;

                m_targetInfoList = value;
                RaisePropertyChanged(() => TargetInfoList);
            }
        }

        public TargetInfoRowItem HighlightedTargetInfoRowItem
        {
            get
            {
                return m_highlightedTargetInfoRowItem;
            }

            set
            {
                if (m_highlightedTargetInfoRowItem == value)
                    return;

                m_highlightedTargetInfoRowItem = value;
                RaisePropertyChanged(() => HighlightedTargetInfoRowItem);
            }
        }

        /// <summary>
        /// Switches between the standard curve list and the text report list; exactly one of the
        /// two visibility properties is true after any change.
        /// </summary>
        public bool IsStandardCurveView
        {
            get { return m_isStandardCurveView; }
            set
            {
                if (m_isStandardCurveView == value)
                    return;

                m_isStandardCurveView = value;
                IsStandardCurveListViewVisible = value;
                IsTextReportListViewVisible = !value;
            }
        }

        public bool IsStandardCurveListViewVisible
        {
            get { return m_isStandardCurveListViewVisible; }
            set
            {
                if (m_isStandardCurveListViewVisible == value)
                    return;

                m_isStandardCurveListViewVisible = value;
                RaisePropertyChanged(() => IsStandardCurveListViewVisible);
            }
        }

        public bool IsTextReportListViewVisible
        {
            get { return m_isTextReportListViewVisible; }
            set
            {
                if (m_isTextReportListViewVisible == value)
                    return;

                m_isTextReportListViewVisible = value;
                RaisePropertyChanged(() => IsTextReportListViewVisible);
            }
        }

        public List<string> SelectedTargetInfoList { get; set; }

        /// <summary>
        /// Setting this writes the value into every plate's AnalysisCriteria and publishes
        /// SynchronizeEfficienciesEvent. The subscription at 324 receives this view's own
        /// publication and sets the property again, and the equality check below ends that loop.
        /// </summary>
        public bool IsApplyStdCurveEfficienciesToCQResult
        {
            get { return m_isApplyStdCurveEfficienciesToCQResult; }
            set
            {
                if (m_isApplyStdCurveEfficienciesToCQResult == value)
                    return;

                m_isApplyStdCurveEfficienciesToCQResult = value;
                RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResult);

                // With three plates, all three AnalysisCriteria get the same value, so the choice
                // is shared across plates rather than kept per plate.
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult = value;
                }

                if (m_eventAggregator != null)
                    m_eventAggregator.GetEvent<SynchronizeEfficienciesEvent>().
                        Publish(new KeyValuePair<string, bool>(this.Key, value));
            }
        }

        /// <summary>
        /// Coerced to false outside Experiment mode. The equality check runs before that coercion:
        /// with the flag false, setting true in another mode still raises and publishes false.
        /// </summary>
        public bool IsApplyStdCurveEfficienciesToCQResultEnabled
        {
            get 
            { return m_isApplyStdCurveEfficienciesToCQResultEnabled; }
            set
            {
                if (m_isApplyStdCurveEfficienciesToCQResultEnabled == value)
                    return;

                if (m_analysisMode != AnalysisMode.Experiment)
                    value = false;

                m_isApplyStdCurveEfficienciesToCQResultEnabled = value;
                RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResultEnabled);

                // Tagged with EfficienciesSettingsArea.TargetInformation, so the subscription at
                // 342 ignores this view's own publication while other areas with the same Key
                // react.
                if (m_eventAggregator != null)
                    m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().
                        Publish(Tuple.Create(this.Key, EfficienciesSettingsArea.TargetInformation, value));
            }
        }

        public bool IsApplyStdCurveEfficienciesToCQResultVisible
        {
            get { return m_isApplyStdCurveEfficienciesToCQResultVisible; }
            set
            {
                if (m_isApplyStdCurveEfficienciesToCQResultVisible == value)
                    return;

                m_isApplyStdCurveEfficienciesToCQResultVisible = value;
                RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResultVisible);
            }
        }
        /// <summary>
        /// Supplied from outside; when GetTargetInfoColumnOrderEvent arrives, its result is
        /// appended to the list carried by that event.
        /// </summary>
        public Func<List<string>> GetColumnOrderFunction { get; set; }
        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // Sends only this view's Key and fixed flags; the subscriber of SendToExcelEvent
            // decides what the flags mean.
            SendToExcelCommand = new RelayCommand(n =>
                m_eventAggregator.GetEvent<SendToExcelEvent>().Publish(Tuple.Create(this.Key, false, true, (string)null, false)));
        }

        /// <summary>
        /// Resets the view for a newly assigned plate run model. It detaches the old handlers,
        /// clears rows and selection, picks the plate, attaches handlers to the new model, loads
        /// the screen settings and finally rebuilds the rows.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Must run before the list is cleared, because UnsubscribeEvents unhooks the rows it
            // finds in TargetInfoList and the handlers on the model still referenced.
            UnsubscribeEvents();

            if (m_screenSettings != null)
                m_screenSettings = null;

            if (TargetInfoList != null && TargetInfoList.Count > 0)
            {
                foreach (TargetInfoRowItem targetInfo in TargetInfoList)
                    targetInfo.PropertyChanged -= RowItem_PropertyChanged;

                TargetInfoList.Clear();
            }

            if (SelectedTargetInfoList != null && SelectedTargetInfoList.Count > 0)
                SelectedTargetInfoList.Clear();

            // With no model, the view stays empty after the clearing above.
            if (MultiPlateRunScreenSetModel == null)
                return;
            // Picks the last unfiltered plate: with three plates where plate 2 is filtered and
            // plate 1 is not, PlateIndex becomes 1. If every plate is filtered, PlateIndex is left
            // as it was.
            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        this.PlateIndex = i;
                        break;
                    }
                }
            }
            else
            {
                this.PlateIndex = 0;
            }

            m_filterModel = MultiPlateRunScreenSetModel.AnalysisModel.FilterModel;

            foreach (SinglePlateRunScreenSetModel screenSet in MultiPlateRunScreenSetModel)
            {
                // Each plate's protocol is watched, so a dye assignment or reference dye change on
                // any plate triggers a rebuild.
                screenSet.PlateSetupScreenModel.PlateProtocol.PropertyChanged += new PropertyChangedEventHandler(PlateProtocolModel_PropertyChanged);
                screenSet.PlateSetupScreenModel.PlateProtocol.ElementChanged += new EventHandler<ElementChangedEventArgs>(PlateProtocol_ElementChanged);
            }

            if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged +=
                    new EventHandler<PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);

            if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged +=
                new PropertyChangedEventHandler(TermSettings_PropertyChanged);
            
            if (m_filterModel != null)
                m_filterModel.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterModel_OnFilterChange);

            // The checkbox is shown only when plate 0 uses absolute quantitation; its checked
            // state is read from plate 0's criteria.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                m_multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.AbsoluteQuantitation)
            {
                    IsApplyStdCurveEfficienciesToCQResultVisible = true;
                    // Written to the field so that the setter does not push the value back to
                    // every plate or publish; only the UI is notified.
                    m_isApplyStdCurveEfficienciesToCQResult =
                        m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult;
                    RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResult);
            }

            // Without a standard curve result, the method stops here: m_screenSettings stays null
            // and no rows are built. A null PlateAnalysis does not stop it.
            if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && 
                !MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                return;

            string screenName = "TargetInformationTable";
            m_screenSettings = new TextReportScreenSettings();
            object settings = null;
            if (this.PlateRunScreenSetModel != null)
                settings = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(screenName);
            // Three cases. If nothing is stored, a new settings object is saved. If an object of
            // another type is stored, its values are copied into a new TextReportScreenSettings
            // that replaces it. If the right type is stored, that instance is reused, so selection
            // edits change the stored object directly.
            if (settings == null)
            {
                m_screenSettings.ScreenName = screenName;
                if (this.PlateRunScreenSetModel != null)
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, m_screenSettings);
            }
            else if (!settings.GetType().Equals(typeof(TextReportScreenSettings)))
            {
                m_screenSettings.UpdateScreenSettingsObject(settings);
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetApplicationData(screenName, m_screenSettings);
            }
            else
            {
                m_screenSettings = settings as TextReportScreenSettings;
            }

            // Captured before FillTargetInfo because every row's UpdateAll uses this term.
            m_selectedFluorescenceTerm = m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
            FillTargetInfo();
        }

        /// <summary>
        /// A converted experiment is treated exactly like a newly assigned model.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }
        /// <summary>
        /// Every subscription filters on this instance's Key, so several views of this type can
        /// share the aggregator without reacting to each other.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            m_mouseOverGraphDataIndexChangeToken = m_eventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().
                Subscribe(n =>
                {
                    // Only hovering in the standard curve plot matters. In Experiment mode,
                    // hovering over a point from another plate is ignored.
                    if (n.Value.CurrentPlot == Plots.StandardCurve)
                    {
                        if (m_analysisMode == AnalysisMode.Experiment && n.Value.ResultData.PlateIndex != PlateIndex)
                            return;

                        HighlightMouseOverTargetInfo(n.Value);
                    }

                }, ThreadOption.UIThread, true, n => { return n.Key == this.Key; });

            m_analysisModeChangedEventToken = m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Subscribe(n =>
            {
                // Clearing the stored selection makes the rebuild below select every row, because
                // UpdateSelectedTargetInfoRowItems selects all when SelectedResultData is empty.
                if (m_screenSettings != null && m_screenSettings.SelectedResultData != null)
                    m_screenSettings.SelectedResultData.Clear();

                m_analysisMode = n.Value.Item2;
                // Runs before UpdateElements, so the checkbox state is computed from the rows as
                // they were before the rebuild.
                RefreshApplyStdCurveEfficienciesToCQResultStates();
                UpdateElements();
            }, ThreadOption.UIThread, true, n => { return n.Key == this.Key; });

            m_synchronizeEfficienciesToken = m_eventAggregator.GetEvent<SynchronizeEfficienciesEvent>().Subscribe(n =>
            {
                // Also receives this view's own publication from the setter; because the value is
                // then unchanged, the setter returns at once.
                IsApplyStdCurveEfficienciesToCQResult = n.Value;    
            }, ThreadOption.UIThread, true, n => { return n.Key == this.Key; });

            // PublisherThread makes the unsubscription finish before the publisher's Publish call
            // returns.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().
                Subscribe(n =>
                {
                    UnsubscribeEvents();

                }, ThreadOption.PublisherThread, true, n => { return n == this.Key; });

            m_targetColorChangedEventToken = m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Subscribe(n =>
            {
                UpdateElements();

            }, ThreadOption.UIThread, true, n => { return n.Key == this.Key; });

            m_synchronizeEfficienciesEnabledToken = m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().Subscribe(n =>
            {
                UpdateApplyStdCurveEfficienciesToCQResultState();
            }, ThreadOption.UIThread, true, n => { return n.Item1 == this.Key && n.Item2 != EfficienciesSettingsArea.TargetInformation; });

            m_getTargetListEventToken = m_eventAggregator.GetEvent<GetTargetInformationTableTargetListEvent>().Subscribe(n =>
            {
                // Replies only for the plate that was asked about; the flag marks the published
                // event as a reply and is cleared right after.
                if (SelectedTargetInfoList != null && n.Value == PlateIndex)
                {
                    m_isGetTargetInfo = true;
                    PublishSelectedTargetChangedEvent();
                    m_isGetTargetInfo = false; ;
                }
            }, ThreadOption.UIThread, true, n => { return n.Key == this.Key; });

            m_updateThresholdControlSettingsToken = m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().
                Subscribe(n =>
                    {
                        // Moves to the plate given by the threshold control and rebuilds rows for
                        // it.
                        PlateIndex = n.Value.Item1;
                        UpdateElements();
                    }, ThreadOption.UIThread, true,
                        n => { return n.Key == this.Key; });

            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().
                Subscribe(n =>
                {
                    PostUpdateForNewMultiPlateRunScreenSetModel();
                }, ThreadOption.UIThread, true,n => { return n == this.Key; });

            // PublisherThread makes the handler fill n.Value before Publish returns, so the
            // publisher can pass an empty list and read the column order from it afterwards.
            m_getTargetInfoColumnOrderToken = m_eventAggregator.GetEvent<GetTargetInfoColumnOrderEvent>().Subscribe(n =>
            {
                if (GetColumnOrderFunction != null)
                {
                    var result = GetColumnOrderFunction.Invoke();
                    n.Value.AddRange(result);
                }
            }, ThreadOption.PublisherThread, true, n => n.Key == this.Key);
        }

        /// <summary>
        /// Releases each token and nulls it, so repeated calls skip tokens that are already
        /// released; DisposeAction runs last.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_mouseOverGraphDataIndexChangeToken != null)
            {
                m_eventAggregator.GetEvent<MouseOverGraphDataIndexChangeEvent>().Unsubscribe(m_mouseOverGraphDataIndexChangeToken);
                m_mouseOverGraphDataIndexChangeToken = null;
            }

            if (m_synchronizeEfficienciesToken != null)
            {
                m_eventAggregator.GetEvent<SynchronizeEfficienciesEvent>().Unsubscribe(m_synchronizeEfficienciesToken);
                m_synchronizeEfficienciesToken = null;
            }

            if (m_unsubscribeEventHandlersToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                m_unsubscribeEventHandlersToken = null;
            }

            if (m_targetColorChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(m_targetColorChangedEventToken);
                m_targetColorChangedEventToken = null;
            }

            if (m_synchronizeEfficienciesEnabledToken != null)
            {
                m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().Unsubscribe(m_synchronizeEfficienciesEnabledToken);
                m_synchronizeEfficienciesEnabledToken = null;
            }

            if (m_getTargetListEventToken != null)
            {
                m_eventAggregator.GetEvent<GetTargetInformationTableTargetListEvent>().Unsubscribe(m_getTargetListEventToken);
                m_getTargetListEventToken = null;
            }

            if(m_updateThresholdControlSettingsToken != null)
            {
                m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().Unsubscribe
                    (m_updateThresholdControlSettingsToken);

                m_updateThresholdControlSettingsToken = null;
            }

            if (m_analysisModeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Unsubscribe(m_analysisModeChangedEventToken);
                m_analysisModeChangedEventToken = null;
            }

            if (m_updateImportedPlateSetupToken != null)
            {
                m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Unsubscribe(m_updateImportedPlateSetupToken);
                m_updateImportedPlateSetupToken = null;
            }
            if(m_getTargetInfoColumnOrderToken != null)
            {
                m_eventAggregator.GetEvent<GetTargetInfoColumnOrderEvent>().Unsubscribe(m_getTargetInfoColumnOrderToken);
                m_getTargetInfoColumnOrderToken = null;
            }

            if (DisposeAction != null)
                DisposeAction();
        }

        /// <summary>
        /// Detaches handlers from the current model and the rows. Removing with a new delegate
        /// instance works because delegates compare equal when target and method match.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if(MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null && 
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -=
                    new PropertyChangedEventHandler(TermSettings_PropertyChanged);

            if (m_filterModel != null)
                m_filterModel.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterModel_OnFilterChange);

            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                foreach (SinglePlateRunScreenSetModel screenSet in MultiPlateRunScreenSetModel)
                {
                    screenSet.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= new PropertyChangedEventHandler(PlateProtocolModel_PropertyChanged);
                    screenSet.PlateSetupScreenModel.PlateProtocol.ElementChanged -= new EventHandler<ElementChangedEventArgs>(PlateProtocol_ElementChanged);
                }
            }


            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null && MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -=
                    new EventHandler<PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);

            if (TargetInfoList != null && TargetInfoList.Count > 0)
            {
                for (int i = 0; i < TargetInfoList.Count; i++)
                {
                    TargetInfoList[i].PropertyChanged -= RowItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Sets IsMouseOver on every row whose target matches the hovered point.
        /// HighlightedTargetInfoRowItem becomes the matching row when highlighted and null when
        /// unhighlighted; the last match wins.
        /// </summary>
        private void HighlightMouseOverTargetInfo(HighlightedResultData highlightedResultData)
        {          
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount == 0 || TargetInfoList == null)
                return;

            for (int i = 0; i < TargetInfoList.Count; i++)
            {
                if (TargetInfoList[i].Target == highlightedResultData.ResultData.Target)
                {
                    TargetInfoList[i].IsMouseOver = highlightedResultData.IsHighlighted;
                    HighlightedTargetInfoRowItem = TargetInfoList[i].IsMouseOver ? TargetInfoList[i] : null;
                }
            }
        }

        /// <summary>
        /// Mirrors a row hover from the table to the plot by publishing
        /// HighlightedResultDataChangeEvent once for each row with the same target.
        /// </summary>
        public void UpdateMouseOverTargetInfo(TargetInfoRowItem targetInfo, bool isMouseEnter)
        {
            for(int i = 0; i < TargetInfoList.Count; i++)
            {
                if(TargetInfoList[i].Target.Equals(targetInfo.Target))
                {
                    TargetInfoList[i].IsMouseOver = isMouseEnter;
                    if (m_eventAggregator != null)
                    {
                        SelectedResultData selectedResultData = new SelectedResultData();
                        // Outside Experiment mode the plot is addressed as plate 0 whatever plate
                        // the row came from.
                        selectedResultData.PlateIndex = m_analysisMode == AnalysisMode.Experiment ? targetInfo.PlateIndex : 0;
                        selectedResultData.Target = targetInfo.Target;

                        HighlightedResultData highlightedResultData = new HighlightedResultData();
                        highlightedResultData.CurrentPlot = Plots.StandardCurve;
                        highlightedResultData.IsHighlighted = isMouseEnter;
                        highlightedResultData.ResultData = selectedResultData;

                        m_eventAggregator.GetEvent<HighlightedResultDataChangeEvent>().
                            Publish(new KeyValuePair<string, HighlightedResultData>(this.Key, highlightedResultData));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows and then sends the columns in default enum order to the screen
        /// settings.
        /// </summary>
        private void FillTargetInfo()
        {
            UpdateFilterElements();
            if (m_displayColumn.Count() > 0)
                m_displayColumn.Clear();
            // Enum.GetValues returns the members sorted by their underlying values, which gives
            // the default column order.
            StandardCurveTableColumn[] target = (StandardCurveTableColumn[])Enum.GetValues(typeof(StandardCurveTableColumn));
            for(int i = 0; i< target.Length; i++)
            {
                m_displayColumn.Add(target[i].ToString());
            }
            if(m_screenSettings!= null)
                m_screenSettings.UpdateTargetInfoColumnOrder(m_displayColumn);
        }

        /// <summary>
        /// The check for a new filter must run before the rebuild, since it compares the plate's
        /// display targets against the old rows. The checkbox state is recomputed last because it
        /// depends on the new rows' efficiencies.
        /// </summary>
        private void UpdateFilterElements()
        {
            m_newFilterFound = IsNewFilterFound();
            UpdateElements();
            UpdateApplyStdCurveEfficienciesToCQResultState();
        }

        /// <summary>
        /// Returns true when the current plate's display targets differ from the row targets.
        /// Display {A,B} with rows {A,C} gives true because B is missing; a different count also
        /// gives true. A null list gives true, and no plates gives false.
        /// </summary>
        private bool IsNewFilterFound()
        {
            bool isNewFilter = false;

            if (TargetInfoList == null)
                return isNewFilter = true;

            if (MultiPlateRunScreenSetModel == null || MultiPlateRunScreenSetModel.PlateCount == 0)
                return false;

            SinglePlateRunScreenSetModel model = MultiPlateRunScreenSetModel[PlateIndex];

            string[] displayTargets = model.PlateSetupScreenModel.GetDisplayTargets();

            if (displayTargets.Count() != TargetInfoList.Count)
                isNewFilter = true;
            else
            {
                foreach (string values in displayTargets)
                {
                    if (TargetInfoList.Where(d => d.Target == values).Count() == 0)
                    {
                        isNewFilter = true;
                        break;
                    }
                }
            }

            return isNewFilter;
        }

        /// <summary>
        /// Used on analysis mode changes. It writes the fields directly and raises both
        /// notifications, so nothing is written to the plates' criteria and nothing is published.
        /// </summary>
        private void RefreshApplyStdCurveEfficienciesToCQResultStates()
        {
            if (!m_isApplyStdCurveEfficienciesToCQResultVisible)
                return;
            
            // In Experiment mode with an RQ mode other than ActualConcentration, the flag is
            // enabled when some row efficiency has digits, and its checked state is restored from
            // the current plate's criteria.
            if (m_analysisMode == AnalysisMode.Experiment)
            {
                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                    m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode !=
                    RQAnalysisMode.ActualConcentration)
                {
                    m_isApplyStdCurveEfficienciesToCQResultEnabled = IsAnyValidEfficiencies();

                    if (m_isApplyStdCurveEfficienciesToCQResultEnabled)
                    {
                        m_isApplyStdCurveEfficienciesToCQResult =
                            m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult;
                    }
                    else
                    {
                        m_isApplyStdCurveEfficienciesToCQResult = false;
                    }
                }
                else
                {
                    if (IsApplyStdCurveEfficienciesToCQResultEnabled)
                    {
                        m_isApplyStdCurveEfficienciesToCQResultEnabled = false;
                        m_isApplyStdCurveEfficienciesToCQResult = false;
                    }
                }
            }
            else
            {
                // Outside Experiment mode both flags are cleared, matching the coercion in the
                // Enabled setter.
                m_isApplyStdCurveEfficienciesToCQResult = false;
                m_isApplyStdCurveEfficienciesToCQResultEnabled = false;
            }

            RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResult);
            RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResultEnabled);
        }

        /// <summary>
        /// Full rebuild. It unhooks and clears all rows, then adds one row for each assigned target
        /// of the included plates, skipping reference dyes, targets filtered for PlateIndex and
        /// duplicates. Afterwards it reapplies the stored selection and publishes it.
        /// </summary>
        private void UpdateElements()
        {
            m_isUpdatingFilterElements = true;

            for (int i = 0; i < TargetInfoList.Count; i++)
                TargetInfoList[i].PropertyChanged -= RowItem_PropertyChanged;

            // The bound collection is changed on the dispatcher thread; Invoke blocks until the
            // change is done, so the clearing still comes before the adds below.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TargetInfoList.Clear();
                    }),new object[]{});
            }
            else
                TargetInfoList.Clear();

            if (MultiPlateRunScreenSetModel != null)
            {
                for (int p = 0; p < m_multiPlateRunScreenSetModel.PlateCount; p++)
                {
                    // Outside Experiment mode every plate contributes. In Experiment mode only the
                    // unfiltered plate at PlateIndex does.
                    if (m_analysisMode != AnalysisMode.Experiment ||
                        (!m_multiPlateRunScreenSetModel.IsPlateFiltered(p) && PlateIndex == p))
                    {
                        // Each unique assigned dye name is treated as a target name;
                        // GetDyenameforTarget maps it to the dye of the optical path it sits on.
                        IEnumerable<string> findTargetResult = m_multiPlateRunScreenSetModel[p].PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();
                        foreach (string target in findTargetResult)
                        {
                            string dyename = GetDyenameforTarget(m_multiPlateRunScreenSetModel[p], target);
                            // Duplicates are judged on the pair of dye and target: two plates both
                            // assigning target A to dye X outside Experiment mode give one row,
                            // built from the lower plate index. The filter is looked up for
                            // PlateIndex, not for p.
                            if (!IsReferenceDye(m_multiPlateRunScreenSetModel[p], dyename) &&
                                !m_filterModel.DyeFilter[PlateIndex].Contains(target)
                                && TargetInfoList != null && TargetInfoList.Count(d => d.Dye == dyename && d.Target == target) == 0)
                            {
                                TargetInfoRowItem rowItem = new TargetInfoRowItem
                                {
                                    Color = GetColorforTarget(m_multiPlateRunScreenSetModel[p], target),
                                    
                                };

                                // The handler is attached after UpdateAll fills the row, so
                                // property changes raised while filling do not reach
                                // RowItem_PropertyChanged.
                                rowItem.UpdateAll(this.MultiPlateRunScreenSetModel, target, dyename,
                                    m_selectedFluorescenceTerm, p, m_analysisMode);
                                rowItem.PropertyChanged += RowItem_PropertyChanged;
                                
                                if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        TargetInfoList.Add(rowItem);
                                    }), new object[] { });
                                }
                                else
                                    TargetInfoList.Add(rowItem);
                            }
                        }
                    }
                }

                // False means the stored selection is applied; it falls back to selecting all rows
                // when nothing stored matches.
                UpdateSelectedTargetInfoRowItems(false);

                if (SelectedTargetInfoList != null)
                    PublishSelectedTargetChangedEvent();
            }

            m_isUpdatingFilterElements = false;
        }

        /// <summary>
        /// Adds back the single row for a target whose dye filter was turned off. It acts only in
        /// Experiment mode, for the current unfiltered plate, and then selects every row.
        /// </summary>
        private void UpdateElements(string filterChanged)
        {
            m_isUpdatingFilterElements = true;

            if (MultiPlateRunScreenSetModel != null && m_analysisMode == AnalysisMode.Experiment)
            {
                for (int p = 0; p < m_multiPlateRunScreenSetModel.PlateCount; p++)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(p) && PlateIndex == p)
                    {
                        IEnumerable<string> findTargetResult = m_multiPlateRunScreenSetModel[p].PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();

                        foreach (string target in findTargetResult)
                        {
                            string dyename = GetDyenameforTarget(m_multiPlateRunScreenSetModel[p], target);
                            // A reference dye target passes only when IsStandardCurveView is
                            // false; in the standard curve view reference dyes stay excluded.
                            if (!IsReferenceDye(m_multiPlateRunScreenSetModel[p], dyename) || !IsStandardCurveView)
                            {
                                if (target == filterChanged)
                                {
                                    TargetInfoRowItem rowItem = new TargetInfoRowItem
                                    {
                                        Color = GetColorforTarget(m_multiPlateRunScreenSetModel[p], target),
                                        
                                    };
                                    rowItem.UpdateAll(this.MultiPlateRunScreenSetModel, target, dyename,
                                        m_selectedFluorescenceTerm, p, m_analysisMode);
                                    rowItem.PropertyChanged += RowItem_PropertyChanged;

                                    if (TargetInfoList == null)
                                        TargetInfoList = new ObservableCollection<TargetInfoRowItem>();

                                    bool isExisted = false;

                                    // Compares by target only, unlike the dye and target pair used
                                    // in the full rebuild; either way, the loop ends after the
                                    // first matching target.
                                    foreach (TargetInfoRowItem tir in TargetInfoList)
                                    {
                                        if (tir.Target == rowItem.Target)
                                        {
                                            isExisted = true;
                                        }
                                    }

                                    if (isExisted)
                                        break;

                                    TargetInfoList.Add(rowItem);
                                    break;
                                }
                            }
                        }
                    }
                }

                UpdateSelectedTargetInfoRowItems(true);
            }

            m_isUpdatingFilterElements = false;
        }
        /// <summary>
        /// Exact, case-sensitive string comparison with the protocol's reference dye.
        /// </summary>
        bool IsReferenceDye(SinglePlateRunScreenSetModel singleModel, string dyename)
        {
            return (singleModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye == dyename);
        }

        /// <summary>
        /// Scans wells in protocol order and each well's optical paths. The first path whose
        /// assigned name equals the target gives that path index's default dye name; for example,
        /// path 2 assigned "T1" yields DefaultOpticalPathList[2].DyeName. With no match, the target
        /// name itself is returned.
        /// </summary>
        private string GetDyenameforTarget(SinglePlateRunScreenSetModel model, string target)
        {
            string dyeName = target;

            foreach (PlateProtocolWell well in model.PlateSetupScreenModel.PlateProtocol)
            {
                for (int path = 0; path < well.OpticalPathList.ElementCount; path++)
                {
                    if (well.OpticalPathList[path].AssignedDyeName == target)
                    {
                        return model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[path].DyeName;
                    }
                }
            }
            return dyeName;
        }

        /// <summary>
        /// Returns null when the target is not on any optical path. The dye configuration always
        /// comes from plate 0, while the optical path comes from the given plate.
        /// </summary>
        private System.Windows.Media.Brush GetColorforTarget(SinglePlateRunScreenSetModel model, string target)
        {
            System.Windows.Media.Brush color = null;
            int opticalPath = model.PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(target);
            if (opticalPath >= 0)
            { 
                color = DyeNameToForegroundConverter.ConvertToBrush(MultiPlateRunScreenSetModel[0].
                    PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, target,
                    model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[opticalPath]);
            }

            return color;
        }
      
        /// <summary>
        /// Selects every row when there are no settings, no stored selection, or when isSelectAll
        /// is set. Otherwise a row is selected if a stored entry's hash code equals the row's
        /// GetHashCode. Rows are already hooked, so each IsSelected change the row reports also
        /// runs RowItem_PropertyChanged.
        /// </summary>
        private void UpdateSelectedTargetInfoRowItems(bool isSelectAll)
        {
            if (m_screenSettings == null || m_screenSettings.SelectedResultData.Count == 0 || isSelectAll)
            {
                for (int i = 0; i < TargetInfoList.Count; i++)
                {
                    TargetInfoList[i].IsSelected = true;
                }
                return;
            }

            bool isSelected = false;
            if (TargetInfoList != null)
            {
                for (int i = 0; i < TargetInfoList.Count; i++)
                {
                    isSelected = false;
                    for (int j = 0; j < m_screenSettings.SelectedResultData.Count; j++)
                    {
                        if (m_screenSettings.SelectedResultData[j].ResultDataRowItemHashCode ==
                            TargetInfoList[i].GetHashCode())
                        {
                            isSelected = true;
                            break;
                        }
                    }

                    TargetInfoList[i].IsSelected = isSelected;
                }

                // If no stored entry matches any current row, for example after the stored targets
                // disappeared, every row is selected rather than leaving the table empty.
                if (TargetInfoList.Count > 0)
                {
                    if (TargetInfoList.Where(p => p.IsSelected).Count() <= 0)
                    {
                        for (int k = 0; k < TargetInfoList.Count; k++)
                            TargetInfoList[k].IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one entry per target. Adding replaces an existing entry for that target
        /// with the row's current hash code, and removing deletes the first entry for it. Nothing
        /// happens when there are no settings.
        /// </summary>
        private void UpdateSelectedResultDataInScreenSettings(TargetInfoRowItem rowItem, bool isAddToList)
        {
            if (m_screenSettings != null)
            {
                int existedIndex = -1;
                SelectedResultData selectedResultData = new SelectedResultData();
                selectedResultData.Target = rowItem.Target;
                selectedResultData.ResultDataRowItemHashCode = rowItem.GetHashCode();

                for (int i = 0; i < m_screenSettings.SelectedResultData.Count; i++)
                {
                    if (m_screenSettings.SelectedResultData[i].Target.Equals(rowItem.Target))
                    {
                        existedIndex = i;
                        break;
                    }
                }

                if (isAddToList)
                {
                    if (existedIndex != -1)
                    {
                        m_screenSettings.SelectedResultData[existedIndex] = selectedResultData;
                        return;
                    }

                    m_screenSettings.SelectedResultData.Add(selectedResultData);
                    return;
                }

                if (existedIndex != -1)
                    m_screenSettings.SelectedResultData.RemoveAt(existedIndex);
            }
        }

        /// <summary>
        /// Copies the given names into the view's own list, so later changes to the caller's list
        /// have no effect, and stores the order in the screen settings.
        /// </summary>
        public void SetColumnOrder(List<string> newList)
        {
            m_displayColumn.Clear();
            foreach (string n in newList)
                m_displayColumn.Add(n);
            if(m_screenSettings != null)
                m_screenSettings.UpdateTargetInfoColumnOrder(m_displayColumn);
        }

        /// <summary>
        /// True when any row's efficiency text contains a digit, for example "95.2"; text without
        /// digits does not count. An empty table gives false.
        /// </summary>
        private bool IsAnyValidEfficiencies()
        {
            foreach (TargetInfoRowItem rowItem in TargetInfoList)
            {
                if (Regex.Match(rowItem.Efficiency, @"\d+").Success)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike RefreshApplyStdCurveEfficienciesToCQResultStates, this goes through the public
        /// setters, so changes reach every plate's criteria and are published. With no valid
        /// efficiency, Enabled becomes false and then the checked flag false is written to every
        /// plate.
        /// </summary>
        private void UpdateApplyStdCurveEfficienciesToCQResultState()
        {
            if (!m_isApplyStdCurveEfficienciesToCQResultVisible) 
                return; 
            
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0 &&
                m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode !=
                RQAnalysisMode.ActualConcentration)
            {
                IsApplyStdCurveEfficienciesToCQResultEnabled = IsAnyValidEfficiencies();
                if (!IsApplyStdCurveEfficienciesToCQResultEnabled)
                    IsApplyStdCurveEfficienciesToCQResult = false;
            }
            else
            {
                // In ActualConcentration mode it acts only when the checkbox is currently enabled,
                // so an already disabled state is not published again.
                if (IsApplyStdCurveEfficienciesToCQResultEnabled)
                {
                    IsApplyStdCurveEfficienciesToCQResultEnabled = false;
                    IsApplyStdCurveEfficienciesToCQResult = false;
                }
            }

        }

        /// <summary>
        /// Payload is the Key with the reply flag, the current PlateIndex and the selected target
        /// list.
        /// </summary>
        private void PublishSelectedTargetChangedEvent()
        {
            if (m_eventAggregator != null)
                m_eventAggregator.GetEvent<StandardCurveSelectedTargetChangedEvent>().
                    Publish(new KeyValuePair<string, Tuple<bool, int, List<string>>>(this.Key,
                    Tuple.Create(m_isGetTargetInfo, PlateIndex, SelectedTargetInfoList)));
        }

        /// <summary>
        /// A reference dye change can add or remove rows, because reference dye targets are left
        /// out of the table.
        /// </summary>
        private void PlateProtocolModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e != null) && (e.PropertyName == "ReferenceDye"))
            {
                m_newFilterFound = false;
                UpdateElements();
            }
        }

        /// <summary>
        /// Rebuilds only when standard curve results exist and no rebuild is running. The triggers
        /// are a grid size change, or an assigned dye name change on an optical path inside a well;
        /// other element changes are ignored.
        /// </summary>
        private void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null || 
                !MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                return;

            if (m_isUpdatingFilterElements == false)
            {
                m_isUpdatingFilterElements = true;
                if (e is GridSizeChangedEventArgs)
                {
                    UpdateFilterElements();
                }
                else if (e is ItemChangedEventArgs<IPlateProtocolWell>)
                {
                    ItemChangedEventArgs<IPlateProtocolWell> itemArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
                    if (itemArgs != null)
                    {
                        // An exact type comparison, so subclasses of
                        // ItemChangedEventArgs<IPlateProtocolOpticalPath> do not match.
                        if (itemArgs.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
                        {
                            AssignedDyeNameChangedEventArgs oneArg = ((ItemChangedEventArgs<IPlateProtocolOpticalPath>)itemArgs.CauseEventArgs).CauseEventArgs as AssignedDyeNameChangedEventArgs;
                            if (oneArg != null)
                            {
                                UpdateFilterElements();
                            }
                        }
                    }
                }
                m_isUpdatingFilterElements = false;
            }
        }

        private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property name ending in "ThresholdTerm" matches. The rows are rebuilt only when
            // the term differs from the cached one.
            if ((e.PropertyName.EndsWith("ThresholdTerm")))
            {
                if (m_selectedFluorescenceTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
                {
                    return;
                }
                m_selectedFluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                m_newFilterFound = false;
                UpdateElements();
            }
        }

        /// <summary>
        /// Guarded by the flag so a result change raised during a rebuild does not start a nested
        /// one.
        /// </summary>
        private void PlateAnalysis_AnalysisResultChanged(object sender, PlateAnalysisEventArgs e)
        {
            if (m_isUpdatingFilterElements == false)
            {
                m_isUpdatingFilterElements = true;
                UpdateFilterElements();
                m_isUpdatingFilterElements = false;
            }
        }

        /// <summary>
        /// Handles dye filters only. When a filter is turned on, the first row with that target is
        /// removed and the selection is updated and published. The method returns at once, so the
        /// foreach does not continue over the changed collection. When a filter is turned off, the
        /// target's row is added back.
        /// </summary>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            if(e.FilterType != FilterType.Dye)
                return;

            if (TargetInfoList != null)
            {
                foreach (TargetInfoRowItem item in TargetInfoList)
                {
                    if (e.Filter == item.Target && e.Enabled)
                    {
                        TargetInfoList.Remove(item);
                        if (SelectedTargetInfoList != null)
                        {
                            if (SelectedTargetInfoList != null)
                            {
                                SelectedTargetInfoList.Remove(item.Target);

                                UpdateSelectedResultDataInScreenSettings(item, false);
                                PublishSelectedTargetChangedEvent();
                            }
                        }
                        UpdateApplyStdCurveEfficienciesToCQResultState();
                        return;
                    }
                }
            }
            // Reached when the filter matched no row or was turned off; only a filter that was
            // turned off adds a row back.
            if (!e.Enabled)
                UpdateElements(e.Filter);
            UpdateApplyStdCurveEfficienciesToCQResultState();
        }

        /// <summary>
        /// Keeps SelectedTargetInfoList and the stored selection in step with each row's
        /// IsSelected, without duplicate targets, and publishes after every change. A change to a
        /// row's efficiency recomputes the checkbox state instead.
        /// </summary>
        private void RowItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsSelected"))
            {
                TargetInfoRowItem rowItem = sender as TargetInfoRowItem;
                if (rowItem.IsSelected)
                {
                    if (SelectedTargetInfoList == null)
                        SelectedTargetInfoList = new List<string>();
                    if (!SelectedTargetInfoList.Contains(rowItem.Target))
                        SelectedTargetInfoList.Add(rowItem.Target);

                    if (m_screenSettings != null)
                    {
                        UpdateSelectedResultDataInScreenSettings(rowItem, true);
                    }
                }
                else
                {
                    if (SelectedTargetInfoList != null && SelectedTargetInfoList.Contains(rowItem.Target))
                        SelectedTargetInfoList.Remove(rowItem.Target);

                    if (m_screenSettings != null)
                    {
                        UpdateSelectedResultDataInScreenSettings(rowItem, false);
                    }
                }
                PublishSelectedTargetChangedEvent();
            }
            else if (e.PropertyName == "Efficiency")
            {
                UpdateApplyStdCurveEfficienciesToCQResultState();
            }
        }
    }
}
