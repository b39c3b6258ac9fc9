using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.Events;
using System.Linq;
using Agilent.AriaMx.UndoRedo;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// View model for the raw-data detail chart; NonShared gives each importing view its own
    /// instance, so subscriptions and worker state are never shared between charts.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SelectedRawDataDetailsPlotViewModel : QPCRViewModelBase
    {
        #region Private variables

        /// <summary>
        /// Upper Y bound used by the constructor, SetDefaultAxisSettings and YAxisDefaultMaxValue;
        /// divided by m_defaultYAxisUnitCount it gives the default major Y tick spacing.
        /// </summary>
        private const int DEFAULT_MAX_Y_AXIS_VALUE = 70000;

        /// <summary>
        /// Besides the MaxXValue setter, SetDataSeries writes this field directly with the highest
        /// melt temperature it sees, and SetMinMaxXValue reads that value back for ramp data.
        /// </summary>
        private double m_maxXValue;
        private double m_minXValue;
        /// <summary>
        /// The constructor overwrites this initial value with DEFAULT_MAX_Y_AXIS_VALUE, so a new
        /// instance starts with a Y maximum of 70000.
        /// </summary>
        private double m_maxYValue = 65535;
        private double m_minYValue;

        /// <summary>
        /// Y major spacing is derived in SetDefaultAxisSettings from the Y maximum; both spacings
        /// reach the view only through their notifying properties.
        /// </summary>
        private double m_yAxisUnitMajor;
        private double m_xAxisUnitMajor;

        private string m_xAxisTitle;
        private string m_yAxisTitle;
        private string m_plotTitle;
        private string m_xAxisMajorValueFormat;
        private string m_yAxisMajorValueFormat;

        /// <summary>
        /// Set when a plate protocol change arrives while the raw-data plots worker is busy; the
        /// worker's completion handler restarts it and clears the flag.
        /// </summary>
        private bool m_updateRunData;
        private bool m_isAutoRangeOnXAxis;
        private bool m_isAutoRangeOnYAxis;
        /// <summary>
        /// Pending flag for the instrument data worker; it pairs with m_lastInstrumentDataEvent and
        /// is cleared just before the replayed run starts.
        /// </summary>
        private bool m_triggerToUpdateInstrumentData;
        private bool m_isEnableChartPropertySetting;

        /// <summary>
        /// Number of major Y steps across the default range; with 70000 as the maximum each step is
        /// 3500.
        /// </summary>
        private int m_defaultYAxisUnitCount = 20;
        /// <summary>
        /// -1 means no well is hovered; any other value is a plate well index that PopulateGraph
        /// plots last and that SetDataSeries accepts even when the well is not selected.
        /// </summary>
        private int m_mouseOverWellIndex = -1;

        /// <summary>
        /// PopulateGraph replaces this list as a whole, the hover code adds to and removes from it
        /// in place, and UnsubcribeEvents empties it.
        /// </summary>
        private IList<DataSeriesInfo> m_dataSeriesList = new List<DataSeriesInfo>();
        /// <summary>
        /// Holds only the series added for a hovered well that was not already plotted, so that
        /// RemoveMouseOverTempDataSeries can take exactly those out of DataSeriesList again.
        /// </summary>
        private IList<DataSeriesInfo> m_mouseOverTempDataSeriesList = new List<DataSeriesInfo>();

        /// <summary>
        /// Chart setting object that receives the plot title whenever
        /// SetChartTitleAndXAxisMajorValueFormat runs while it is set.
        /// </summary>
        private ChartSetting m_vmCurrentChartSetting;
        /// <summary>
        /// Local dye and well filter consulted by SetDataSeries and IsWellFiltered; it is rebuilt
        /// by SetPlateRunFilterPanelInfo, and its PropertyChanged triggers PopulateGraph.
        /// </summary>
        private FilterPanelInfo m_filterData;

        /// <summary>
        /// Both workers are created lazily by their event handlers and reused; UnsubcribeEvents
        /// detaches, disposes and nulls them.
        /// </summary>
        private BackgroundWorker m_updateRawDataPlotsWorker;
        private BackgroundWorker m_updateInstrumentDataWorker;

        // model
        private RawDataPlotsModel m_rawDataPlotsModel;

        // EventAggregator tokens
        private SubscriptionToken m_updateTargetColorToken;
        /// <summary>
        /// Tokens are kept so that UnsubscribeEventAggregatorEvents can remove each subscription; a
        /// null token means the subscription is already gone or was never made.
        /// </summary>
        private SubscriptionToken m_importInstrumentDataChangedEventToken;
        private SubscriptionToken m_savePostRunExperimentCompletedEventToken;

        private IList<DataSeriesInfo> m_legendList;
        /// <summary>
        /// Only the latest event received while the worker was busy is kept; earlier ones are
        /// overwritten.
        /// </summary>
        private InstrumentDataEventArgs m_lastInstrumentDataEvent;
        private SubscriptionToken m_unsubscribeEventToken;
        /// <summary>
        /// The protocol and the raw-data model are held in fields so that UnsubcribeEvents detaches
        /// from the same instances that were attached, even if the screen set model now returns
        /// others.
        /// </summary>
        private IThermalProfileProtocolModel m_thermalProfileProtocol;
        private IPlateProtocolModel m_plateProtocol;

        #endregion

        #region Constructors

        /// <summary>
        /// MEF builds one instance per import through this constructor; the base receives the
        /// services, and the axes start at 0 to 0 on X and 0 to 70000 on Y with auto-range off.
        /// </summary>
        [ImportingConstructor]
        public SelectedRawDataDetailsPlotViewModel(IEventAggregator eventAggregator,
                                                   IExperimentService service,
                                                   IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            m_maxXValue = 0;
            m_minXValue = 0;
            m_minYValue = 0;
            m_maxYValue = DEFAULT_MAX_Y_AXIS_VALUE;
            m_isAutoRangeOnXAxis = false;
            m_isAutoRangeOnYAxis = false;
            // Goes through the property so that a bound legend receives change notification for
            // the empty list.
            LegendList = new List<DataSeriesInfo>();
            IsModified_Report = true;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Optional callback that PostUpdateForNewMultiPlateRunScreenSetModel runs before it
        /// applies the default axis settings; when it is null that step is skipped.
        /// </summary>
        public Action InitializeChartSettings { get; set; }

        /// <summary>
        /// Starts as true in the constructor; this class does not change it afterwards.
        /// </summary>
        public bool IsModified_Report { get; set; }

        /// <summary>
        /// Notification is raised only when a different value is assigned; title updates to the
        /// current setting change its GraphTitle and not this property.
        /// </summary>
        public ChartSetting VMCurrentChartSetting
        {
            get
            {
                return m_vmCurrentChartSetting;
            }
            set
            {
                if (m_vmCurrentChartSetting == value)
                {
                    return;
                }
                m_vmCurrentChartSetting = value;
                RaisePropertyChanged(() => VMCurrentChartSetting);
            }
        }

        /// <summary>
        /// Exposes the constant default Y maximum for bindings, apart from the current MaxYValue.
        /// </summary>
        public int YAxisDefaultMaxValue
        {
            get
            {
                return DEFAULT_MAX_Y_AXIS_VALUE;
            }
        }

        public IEventAggregator EventAggregator
        {
            get
            {
                return m_eventAggregator;
            }
        }

        /// <summary>
        /// Only PopulateGraph replaces the list through the private setter; because it always
        /// assigns a new list, every rebuild raises change notification.
        /// </summary>
        public IList<DataSeriesInfo> DataSeriesList
        {
            get
            {
                return m_dataSeriesList;
            }
            private set
            {
                if (m_dataSeriesList == value)
                {
                    return;
                }
                m_dataSeriesList = value;
                RaisePropertyChanged(() => DataSeriesList);
            }
        }

        /// <summary>
        /// Like the other axis properties, the setter returns early for an equal value, so repeated
        /// resets to the same bounds raise no notification.
        /// </summary>
        public double MaxXValue
        {
            get
            {
                return m_maxXValue;
            }
            set
            {
                if (m_maxXValue == value)
                {
                    return;
                }
                m_maxXValue = value;
                RaisePropertyChanged(() => MaxXValue);
            }
        }

        public double MinXValue
        {
            get
            {
                return m_minXValue;
            }
            set
            {
                if (m_minXValue == value)
                {
                    return;
                }
                m_minXValue = value;
                RaisePropertyChanged(() => MinXValue);
            }
        }

        public double MinYValue
        {
            get
            {
                return m_minYValue;
            }
            set
            {
                if (m_minYValue == value)
                {
                    return;
                }
                m_minYValue = value;
                RaisePropertyChanged(() => MinYValue);
            }
        }

        public double MaxYValue
        {
            get
            {
                return m_maxYValue;
            }
            set
            {
                if (m_maxYValue == value)
                {
                    return;
                }
                m_maxYValue = value;
                RaisePropertyChanged(() => MaxYValue);
            }
        }

        public double YAxisUnitMajor
        {
            get
            {
                return m_yAxisUnitMajor;
            }
            set
            {
                if (m_yAxisUnitMajor == value)
                {
                    return;
                }
                m_yAxisUnitMajor = value;
                RaisePropertyChanged(() => YAxisUnitMajor);
            }
        }

        public double XAxisUnitMajor
        {
            get
            {
                return m_xAxisUnitMajor;
            }
            set
            {
                if (m_xAxisUnitMajor == value)
                {
                    return;
                }
                m_xAxisUnitMajor = value;
                RaisePropertyChanged(() => XAxisUnitMajor);
            }
        }

        public string XAxisTitle
        {
            get
            {
                return m_xAxisTitle;
            }
            set
            {
                if (m_xAxisTitle == value)
                {
                    return;
                }
                m_xAxisTitle = value;
                RaisePropertyChanged(() => XAxisTitle);
            }
        }

        public string YAxisTitle
        {
            get
            {
                return m_yAxisTitle;
            }
            set
            {
                if (m_yAxisTitle == value)
                {
                    return;
                }
                m_yAxisTitle = value;
                RaisePropertyChanged(() => YAxisTitle);
            }
        }

        public string XAxisMajorValueFormat
        {
            get
            {
                return m_xAxisMajorValueFormat;
            }
            set
            {
                if (m_xAxisMajorValueFormat == value)
                {
                    return;
                }
                m_xAxisMajorValueFormat = value;
                RaisePropertyChanged(() => XAxisMajorValueFormat);
            }
        }

        public string YAxisMajorValueFormat
        {
            get
            {
                return m_yAxisMajorValueFormat;
            }
            set
            {
                if (m_yAxisMajorValueFormat == value)
                {
                    return;
                }
                m_yAxisMajorValueFormat = value;
                RaisePropertyChanged(() => YAxisMajorValueFormat);
            }
        }

        /// <summary>
        /// InitializeGraph sets this to false for plateau data and to true for ramp data; for other
        /// element types it keeps its previous value.
        /// </summary>
        public bool IsAutoRangeOnXAxis
        {
            get
            {
                return m_isAutoRangeOnXAxis;
            }            
            set
            {
                if (m_isAutoRangeOnXAxis == value)
                {
                    return;
                }
                m_isAutoRangeOnXAxis = value;
                RaisePropertyChanged(() => IsAutoRangeOnXAxis);
            }
        }

        public bool IsAutoRangeOnYAxis
        {
            get
            {
                return m_isAutoRangeOnYAxis;
            }
            set
            {
                if (m_isAutoRangeOnYAxis == value)
                {
                    return;
                }
                m_isAutoRangeOnYAxis = value;
                RaisePropertyChanged(() => IsAutoRangeOnYAxis);
            }
        }

        /// <summary>
        /// True only when a raw-data model is attached and its element type is Plateau; this class
        /// raises no change notification for it.
        /// </summary>
        public bool IsAmpSegmentDataMarkerSelected
        {
            get
            {
                return (m_rawDataPlotsModel != null) && (m_rawDataPlotsModel.RawDataSegmentElementType == SegmentElement.Plateau);
            }
        }

        /// <summary>
        /// The setter notifies, but UpdateMouseOverWellIndex and PlateProtocol_PropertyChanged
        /// write the field directly, so those updates do not raise this property's change
        /// notification.
        /// </summary>
        public int MouseOverWellIndex
        {
            get
            {
                return m_mouseOverWellIndex;
            }
            set
            {
                if (m_mouseOverWellIndex == value)
                {
                    return;
                }
                m_mouseOverWellIndex = value;
                RaisePropertyChanged(() => MouseOverWellIndex);
            }
        }

        public string PlotTitle
        {
            get
            {
                return m_plotTitle;
            }
            set
            {
                if (m_plotTitle == value)
                {
                    return;
                }
                m_plotTitle = value;
                RaisePropertyChanged(() => PlotTitle);
            }
        }

        /// <summary>
        /// Set to true whenever the raw-data plot selection changes, just before the graph is
        /// rebuilt.
        /// </summary>
        public bool IsResetZoom { get; set; }

        /// <summary>
        /// Called with true and the series when a hovered well's series is added, and with false
        /// when one is removed; while it is null the chart is not told about hover edits.
        /// </summary>
        public Action<bool, DataSeriesInfo> AddRemoveDataSeriesAction { get; set; }

        /// <summary>
        /// Invoked with true at the start of every model update, right after the old handlers are
        /// detached.
        /// </summary>
        public Action<bool> ResetGraphPropertiesAction { get; set; }

        /// <summary>
        /// Starts as an empty list from the constructor; the setter notifies only when a different
        /// list instance is assigned.
        /// </summary>
        public IList<DataSeriesInfo> LegendList
        {
            get
            {
                return m_legendList;
            }
            set
            {
                if (m_legendList == value)
                {
                    return;
                }
                m_legendList = value;
                RaisePropertyChanged(() => LegendList);
            }
        }

        /// <summary>
        /// PopulateGraph sets this from the run data's HaveData flag each time it gets past its
        /// null checks.
        /// </summary>
        public bool IsEnableChartPropertySetting
        {
            get
            {
                return m_isEnableChartPropertySetting;
            }
            set
            {
                if (m_isEnableChartPropertySetting == value)
                {
                    return;
                }
                m_isEnableChartPropertySetting = value;
                RaisePropertyChanged(() => IsEnableChartPropertySetting);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Every subscription passes true for keeping the subscriber reference, so the aggregator
        /// holds this instance strongly until UnsubscribeEventAggregatorEvents removes the tokens.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Handlers are filtered by Key so only events for this experiment reach this instance.
            m_updateTargetColorToken = m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Subscribe(n =>
                 {
                     UpdateTargetColor();
                 }, ThreadOption.PublisherThread, true, n => { return n.Key == Key; });

            // Rebuilds the graph on the UI thread when imported instrument data for this
            // experiment changes; the payload carries the key in its Key property.
            m_importInstrumentDataChangedEventToken = m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Subscribe(n =>
            {
                PopulateGraph();
            }, ThreadOption.UIThread, true, n => { return n.Key == Key; });

            // Here the payload itself is the key; a completed post-run save rebuilds every model
            // attachment through PostUpdateForNewMultiPlateRunScreenSetModel.
            m_savePostRunExperimentCompletedEventToken = m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Subscribe(n =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => { return n == Key; });

            // Runs synchronously on the publishing thread and detaches only the model handlers and
            // workers; the aggregator subscriptions, including this one, stay in place.
            m_unsubscribeEventToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n =>
            {
                UnsubcribeEvents();

            }, ThreadOption.PublisherThread, true, n => { return n == Key; });
        }

        /// <summary>
        /// The base runs first; each token is unsubscribed and then nulled, so a second call finds
        /// nothing left to remove.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator != null)
            {
                if (m_updateTargetColorToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Unsubscribe(m_updateTargetColorToken);
                    m_updateTargetColorToken = null;
                }

                if (m_importInstrumentDataChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<LoadImportInstrumentDataChangedEvent>().Unsubscribe(m_importInstrumentDataChangedEventToken);
                    m_importInstrumentDataChangedEventToken = null;
                }

                if (m_savePostRunExperimentCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Unsubscribe(m_savePostRunExperimentCompletedEventToken);
                    m_savePostRunExperimentCompletedEventToken = null;
                }

                if (m_unsubscribeEventToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventToken);
                    m_unsubscribeEventToken = null;
                }
            }

        }

        /// <summary>
        /// The order is detach, reset the view, attach to the new model, apply chart and axis
        /// defaults, set titles, seed the filter and populate; the filter must exist before
        /// PopulateGraph so that SetDataSeries applies it.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // Detaches all handlers first, so attaching again for a new model never doubles a
            // subscription.
            UnsubcribeEvents();

            // Lets the view reset its graph properties before any new data is drawn.
            if (ResetGraphPropertiesAction != null)
            {
                ResetGraphPropertiesAction(true);
            }

            // With multiple experiments nothing is attached and the chart stays empty.
            if (IsMultipleExperimentsType)
            {
                return;
            }

            // Each attachment has its own null check, so a missing part of the model leaves only
            // that handler unattached and the matching field null.
            if (PlateRunScreenSetModel != null)
            {
                if (PlateRunScreenSetModel.PlateRunInstrumentData != null)
                {
                    PlateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged += PlateRunInstrumentData_InstrumentDataChanged;
                    PlateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
                    PlateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged += PlateRunInstrumentData_InstrumentDataStructureChanged;
                }

                if (PlateRunScreenSetModel.PlateSetupScreenModel != null)
                {
                    if (PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                    {
                        PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
                    }

                    if(PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null)
                    {
                        // The protocol is stored before the handlers are attached, so the handlers
                        // removed later belong to this same instance.
                        m_plateProtocol = PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                        m_plateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;
                        m_plateProtocol.ElementCollectionChanged += PlateProtocol_ElementCollectionChanged;
                    }

                }

                if (PlateRunScreenSetModel.ThermalProfileSetupScreenModel != null)
                {
                    if (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel != null)
                    {
                        // Assigned here and used by PopulateGraph, InitializeGraph and the hover
                        // code from now on.
                        m_rawDataPlotsModel = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel;
                        m_rawDataPlotsModel.RawDataPlotsModelChanged += RawDataPlotsSetupModel_RawDataPlotsModelChanged;
                    }

                    if (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                    {
                        m_thermalProfileProtocol = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol;
                        m_thermalProfileProtocol.ElementChanged += ThermalProfileProtocol_ElementChanged;
                    } 
                }
            }

            // Chart settings and axis defaults are applied before the filter and the first
            // population, so the first draw uses reset axes.
            if (InitializeChartSettings != null)
            {
                InitializeChartSettings();
            }
            // The axis defaults run after InitializeChartSettings, so the first draw always starts
            // from 0 to 70000 on Y with auto-range off.
            SetDefaultAxisSettings();
            // Titles and X formats now follow the element type of the raw-data model just
            // attached.
            InitializeGraph();

            SetPlateRunFilterPanelInfo();

            PopulateGraph();
        }
        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Undoes everything PostUpdateForNewMultiPlateRunScreenSetModel and
        /// SetPlateRunFilterPanelInfo attach and leaves DataSeriesList empty.
        /// </summary>
        private void UnsubcribeEvents()
        {
            // Cancelling only requests a stop; a running DoWork still finishes its PopulateGraph.
            if (m_updateInstrumentDataWorker != null)
            {
                if (m_updateInstrumentDataWorker.IsBusy)
                {
                    m_updateInstrumentDataWorker.CancelAsync();
                }
                // The completion handler is removed before Dispose, so a cancelled run that
                // finishes later cannot restart the worker.
                m_updateInstrumentDataWorker.DoWork -= UpdateInstrumentDataWorker_DoWork;
                m_updateInstrumentDataWorker.RunWorkerCompleted -= UpdateInstrumentDataWorker_RunWorkerCompleted;
                m_updateInstrumentDataWorker.Dispose();
                m_updateInstrumentDataWorker = null;
            }

            if(m_updateRawDataPlotsWorker != null)
            {
                if(m_updateRawDataPlotsWorker.IsBusy)
                {
                    m_updateRawDataPlotsWorker.CancelAsync();
                }
                m_updateRawDataPlotsWorker.DoWork -= m_updateRawDataPlotsWorker_DoWork;
                m_updateRawDataPlotsWorker.RunWorkerCompleted -= m_updateRawDataPlotsWorker_RunWorkerCompleted;
                m_updateRawDataPlotsWorker.Dispose();
                m_updateRawDataPlotsWorker = null;
            }

            // Instrument data and selection handlers are removed from whatever the screen set
            // model currently returns, while the protocols and the raw-data model are detached
            // through the stored fields.
            if (PlateRunScreenSetModel != null)
            {
                if (PlateRunScreenSetModel.PlateRunInstrumentData != null)
                {
                    PlateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
                    PlateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
                    PlateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged -= PlateRunInstrumentData_InstrumentDataStructureChanged;
                }

                if (PlateRunScreenSetModel.PlateSetupScreenModel != null)
                {
                    if (PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                    {
                        PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
                    }
                }

                if (m_plateProtocol != null)
                {
                    m_plateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;
                    m_plateProtocol.ElementCollectionChanged -= PlateProtocol_ElementCollectionChanged;
                    m_plateProtocol = null;
                }

                if (m_rawDataPlotsModel != null)
                {
                    m_rawDataPlotsModel.RawDataPlotsModelChanged -= RawDataPlotsSetupModel_RawDataPlotsModelChanged;
                    m_rawDataPlotsModel = null;
                }

                if (m_thermalProfileProtocol != null)
                {
                    m_thermalProfileProtocol.ElementChanged -= ThermalProfileProtocol_ElementChanged;
                    m_thermalProfileProtocol = null;
                } 
            }

            // The handler is removed but the field is kept; the next SetPlateRunFilterPanelInfo
            // call replaces the instance.
            if (m_filterData != null)
            {
                m_filterData.PropertyChanged -= FilterData_PropertyChanged;
            }

            // Detaches the analysis filter handler that SetPlateRunFilterPanelInfo attached, so
            // filter changes no longer reach this instance.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null 
                && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_OnFilterChange;
            }

            // Clears the current list in place, so a view bound to it loses its series.
            if (m_dataSeriesList != null)
            {
                m_dataSeriesList.Clear();
            }
        }

        /// <summary>
        /// Builds a new local filter whose enabled keys are every dye key and every well-type key
        /// found in the analysis filter model; without that model the filter starts with no keys
        /// set.
        /// </summary>
        private void SetPlateRunFilterPanelInfo()
        {
            // The old filter is detached before a new one is made, so its changes no longer
            // repopulate this chart.
            if (m_filterData != null)
            {
                m_filterData.PropertyChanged -= FilterData_PropertyChanged;
                m_filterData = null;
            }

            m_filterData = new FilterPanelInfo();

            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null && MultiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {

                // DyeFilter yields collections of keys; each key is set as enabled, for example
                // two lists holding one dye each give two enabled dye keys.
                foreach (var dyeFilterList in MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter)
                {
                    foreach (string key in dyeFilterList)
                    {
                        m_filterData.SetDyeFilter(key, true);
                    }

                }

                foreach (var wellTypeFilterList in MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter)
                {
                    foreach (string key in wellTypeFilterList)
                    {
                        m_filterData.SetWellFilter(key, true);
                    }

                }

                // Not removed here; a second call without UnsubcribeEvents between would add this
                // handler twice.
                MultiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_OnFilterChange;
            }

            // The handler is attached only after seeding, so the SetDyeFilter and SetWellFilter
            // calls above do not trigger a rebuild for each key.
            m_filterData.PropertyChanged += FilterData_PropertyChanged;
        }

        /// <summary>
        /// Brings the axes back to 0 to 0 on X and 0 to 70000 on Y with auto-range off on both
        /// axes, and derives the Y tick spacing from that maximum.
        /// </summary>
        private void SetDefaultAxisSettings()
        {
            MinXValue = 0;
            MaxXValue = 0;
            MinYValue = 0;
            MaxYValue = DEFAULT_MAX_Y_AXIS_VALUE;
            // Major tick spacing is the max divided into m_defaultYAxisUnitCount steps, e.g. 70000
            // / 20 gives 3500.
            YAxisUnitMajor = (int)System.Math.Abs(MaxYValue / m_defaultYAxisUnitCount);
            IsAutoRangeOnXAxis = false;
            IsAutoRangeOnYAxis = false;
        }

        /// <summary>
        /// Rounds the run's fluorescence range outward to whole thousands; when neither bound is
        /// positive, it keeps the current Y range. It returns without changes when the current
        /// segment element has no data.
        /// </summary>
        private void SetMinMaxYValue()
        {
            double temp_minY = 0.0;
            double temp_maxY = 0.0;
            SegmentElementData currentSegElementData = GetCurrentSegmentElementData();

            if (currentSegElementData == null)
            {
                //Unable to retrieve segment element data.
                return;
            }
            // Comparing with double.NaN using == is always false, so this branch is never taken; a
            // NaN range falls through to the later checks instead.
            if (m_plateRunScreenSetModel.PlateRunInstrumentData.MinFluorescenceValue == double.NaN || m_plateRunScreenSetModel.PlateRunInstrumentData.MaxFluorescenceValue == double.NaN)
            {
                temp_minY = m_minYValue;
                temp_maxY = m_maxYValue;
            }
            else if (m_plateRunScreenSetModel.PlateRunInstrumentData.MinFluorescenceValue > 0.0 || m_plateRunScreenSetModel.PlateRunInstrumentData.MaxFluorescenceValue > 0.0)
            {
                // For example, a min of 1234 and a max of 56789 give 1000 and 57000.
                temp_minY = System.Math.Floor(m_plateRunScreenSetModel.PlateRunInstrumentData.MinFluorescenceValue / 1000) * 1000;
                temp_maxY = System.Math.Ceiling(m_plateRunScreenSetModel.PlateRunInstrumentData.MaxFluorescenceValue / 1000) * 1000;
            }
            else
            {
                temp_minY = m_minYValue;
                temp_maxY = m_maxYValue;
            }

            // Max is set before min so the axis never briefly holds a min above the old max.
            MaxYValue = temp_maxY;
            MinYValue = temp_minY;
        }

        /// <summary>
        /// X runs from 1 to the requested cycle count for amplification data and from 0 to the
        /// recorded maximum temperature for melt data; without a raw-data model, X is set to 0 to
        /// 0.
        /// </summary>
        private void SetMinMaxXValue()
        {
            MinXValue = 0;

            if (!HasDataMarkerSelected() || m_rawDataPlotsModel == null)
            {
                MaxXValue = 0;
                return;
            }

            // The element count check guards the indexer; without it a segment number past the
            // protocol's last element would throw.
            if ((IsAmpSegmentDataMarkerSelected && m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount > m_rawDataPlotsModel.RawDataSegmentNumber))
            {
                // Amplification plots run from cycle 1 to the requested cycle count, matching the
                // 1-based X values built in SetDataSeries.
                MaxXValue = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[m_rawDataPlotsModel.RawDataSegmentNumber].NumberOfCyclesRequested; 
                MinXValue = 1;
            }
            else
            {
                // For melt data the max comes from the highest temperature recorded by
                // SetDataSeries, which writes the field directly without raising change
                // notification.
                MaxXValue = m_maxXValue;
            }
        }

        private bool HasDataMarkerSelected()
        {
            if (m_rawDataPlotsModel == null)
            {
                return false;
            }
            // Returns true when either index is -1, i.e. when no segment or element is chosen, so
            // SetMinMaxXValue takes the early exit in that case.
            return m_rawDataPlotsModel.RawDataSegmentNumber == -1 || m_rawDataPlotsModel.RawDataSegmentElementNumber == -1 ;
        }

        /// <summary>
        /// The Y title and the "0" format are the same for every element type; only the plot title,
        /// X title and X format depend on whether plateau or ramp data is plotted.
        /// </summary>
        private void InitializeGraph()
        {
            YAxisTitle = LocalizationManager.GetLocalizedString("FluorescenceValue");
            YAxisMajorValueFormat = "0";

            if (m_rawDataPlotsModel != null)
            {
                if (m_rawDataPlotsModel.RawDataSegmentElementType == SegmentElement.Plateau)
                {
                    IsAutoRangeOnXAxis = false;
                    // "##" formats cycle ticks as whole numbers, for example 35 shows as "35".
                    SetChartTitleAndXAxisMajorValueFormat(LocalizationManager.GetLocalizedString("AmplificationData"), LocalizationManager.GetLocalizedString("Cycles"), "##");
                }
                else if (m_rawDataPlotsModel.RawDataSegmentElementType == SegmentElement.Ramp)
                {
                    IsAutoRangeOnXAxis = true;
                    // "0.0####" keeps at least one decimal and up to five, for example 60 shows as
                    // "60.0" and 72.123456 shows as "72.12346".
                    SetChartTitleAndXAxisMajorValueFormat(LocalizationManager.GetLocalizedString("MeltData"), LocalizationManager.GetLocalizedString("Temperature"), "0.0####");
                }
                else
                {
                    // Element types other than plateau and ramp get empty titles and the "#.####"
                    // format, and the X auto-range setting is left as it was.
                    SetChartTitleAndXAxisMajorValueFormat(string.Empty, string.Empty, "#.####");
                }
            }
            else
            {
                SetChartTitleAndXAxisMajorValueFormat(string.Empty, string.Empty, "#.####");
            }
        }

        /// <summary>
        /// Sets the three bindable properties, each of which notifies only on change, and also
        /// copies the title into the current chart setting when one is present.
        /// </summary>
        private void SetChartTitleAndXAxisMajorValueFormat(string plotTitle, string xAxisTitle, string xAxisMajorValueFormat)
        {
            PlotTitle = plotTitle;
            XAxisTitle = xAxisTitle;
            XAxisMajorValueFormat = xAxisMajorValueFormat;

            if (VMCurrentChartSetting != null)
            {
                VMCurrentChartSetting.GraphTitle = plotTitle;
            } 
        }

        /// <summary>
        /// Rebuilds every series from scratch for the current segment and element: wells are read
        /// from the element's well data, and each accepted well is passed to SetDataSeries, which
        /// applies the filter and selection rules.
        /// </summary>
        private void PopulateGraph()
        {
            // A new list every call, so the assignment to DataSeriesList below always notifies,
            // even when the content is the same.
            IList<DataSeriesInfo> dataSeriesCollection = new List<DataSeriesInfo>();

            if (m_plateRunScreenSetModel == null || m_plateRunScreenSetModel.PlateRunInstrumentData == null 
                || m_plateRunScreenSetModel.PlateSetupScreenModel == null || m_rawDataPlotsModel == null)
            {
                return;
            }

            // The chart property controls are enabled only when the run data reports HaveData; the
            // null checks cannot be true here because of the early return above.
            IsEnableChartPropertySetting = m_plateRunScreenSetModel == null 
                || m_plateRunScreenSetModel.PlateRunInstrumentData == null
                || (m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData) ? true : false;

            // Negative segment or element numbers mean nothing is chosen; in that case
            // DataSeriesList keeps its previous series.
            if (m_rawDataPlotsModel.RawDataSegmentNumber >= 0 && m_rawDataPlotsModel.RawDataSegmentElementNumber >= 0)
            {
                SegmentData segData;
                SegmentElementData segmentElementData;

                // When the segment or the element has no data, the new list stays empty and the
                // assignment below clears the chart.
                if(m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.TryGetValue(m_rawDataPlotsModel.RawDataSegmentNumber, out segData) 
                    && segData.SegmentElementData.TryGetValue(m_rawDataPlotsModel.RawDataSegmentElementNumber, out segmentElementData) 
                    && segmentElementData != null && segmentElementData.WellData != null)
                {
                    // Well indices come from the data's keys and are used directly as indexes into
                    // the plate protocol.
                    foreach (int wellIndex in segmentElementData.WellData.Keys)
                    {
                        if (segmentElementData.WellData[wellIndex] != null
                            && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType != null
                            && segmentElementData.WellData[wellIndex].PathData != null)
                        {
                            //ignore data series with mouserover wellindex since this will populate later
                            if (m_mouseOverWellIndex == -1 || m_mouseOverWellIndex != wellIndex)
                            {
                                SetDataSeries(wellIndex, segmentData: segmentElementData, dataSeriesCollection: ref dataSeriesCollection);
                            }

                        }
                    }

                    //if mouseover, update data series with mouseover wellindex
                    if (m_mouseOverWellIndex != -1 && segmentElementData.WellData.ContainsKey(m_mouseOverWellIndex)
                        && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[m_mouseOverWellIndex].WellType != null
                        && segmentElementData.WellData[m_mouseOverWellIndex].PathData != null)
                    {
                        // Adding the hovered well after the loop places its series at the end of
                        // the list.
                        SetDataSeries(m_mouseOverWellIndex, segmentElementData, ref dataSeriesCollection);
                    }
                }

                // Replacing the whole list, not editing it, is what raises DataSeriesList change
                // notification for the view.
                DataSeriesList = dataSeriesCollection;
            }

        }

        /// <summary>
        /// Adds one series per optical path of the well that has an assigned, unfiltered dye; wells
        /// that are filtered out, neither selected nor hovered, or lacking path data add nothing.
        /// </summary>
        private void SetDataSeries(int wellIndex, SegmentElementData segmentData, ref IList<DataSeriesInfo> dataSeriesCollection)
        {
            // With no filter this stays false; otherwise it is reassigned for each optical path
            // before it is tested.
            bool isTargetFiltered = false;
            bool isPathDataNotNull = segmentData.WellData[wellIndex].PathData != null ? true : false;

            // Wells hidden by a well-type filter, wells neither selected nor hovered, and wells
            // without path data add no series.
            if (IsWellFiltered(wellIndex) || !IsWellSelectedOrHovered(wellIndex) || !isPathDataNotNull)
            {
                return;
            }

            foreach (int pathKey in segmentData.WellData[wellIndex].PathData.Keys)
            {
                // Path keys at or past the well's optical path count are skipped, so the path
                // indexer below stays in range.
                if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList.OpticalPathCount > pathKey)
                {
                    string targetName = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[pathKey].AssignedDyeName;

                    if (m_filterData != null)
                    {
                        isTargetFiltered = m_filterData.IsDyeFiltered(targetName);
                    }

                    // Paths with no assigned dye are never plotted.
                    if (!string.IsNullOrEmpty(targetName) && !isTargetFiltered)
                    {
                        DataSeriesInfo data = new DataSeriesInfo();

                        if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType == Agilent.AriaMx.ModelNew.ThermalProfileSetup.SegmentElement.Plateau)
                        {
                            //Contains an array of array of cycle values
                            var plateauValues = segmentData.WellData[wellIndex].PathData[pathKey].GetPlateauCycleValues();

                            var cycles = new List<double>();
                            // X values are cycle numbers starting at 1, one per plateau value,
                            // e.g. three values give cycles 1, 2, 3.
                            for (int index = 0; index < plateauValues.Length; index++)
                            {
                                cycles.Add(index + 1);
                            }

                            data.XValues = cycles;
                            // X and Y lists have the same length by construction: one cycle number
                            // for each plateau value.
                            data.Values = plateauValues.Data.ToList();
                        }
                        else if (m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType == Agilent.AriaMx.ModelNew.ThermalProfileSetup.SegmentElement.Ramp)
                        {
                            var temperature = new List<double>();
                            var fluorescence = new List<double>();
                            // Points of every step are flattened in dictionary enumeration order,
                            // and the two lists are filled together so that index i in each
                            // describes the same point.
                            foreach (System.Collections.Generic.KeyValuePair<int, StepData> pair in segmentData.WellData[wellIndex].PathData[pathKey].RampMeltStepData)
                            {
                                foreach (System.Collections.Generic.KeyValuePair<int, FluorescentData> fluorescentData in pair.Value.FluorescentStepData)
                                {
                                    temperature.Add(fluorescentData.Value.Temperature);
                                    fluorescence.Add(fluorescentData.Value.FluorescentValue);
                                }

                            }

                            data.XValues = temperature;
                            data.Values = fluorescence;

                            // An empty melt trace leaves the previous X maximum untouched; Max()
                            // would throw on an empty list.
                            if (temperature.Count > 0)
                            {
                                this.m_maxXValue = temperature.Max();
                            }
                        }

                        // Series with no points are dropped so the chart never receives an empty
                        // curve.
                        if (data.Values.Count > 0)
                        {
                            // The identifier comes from the plate protocol and is shared by the
                            // label and the details text.
                            var wellIdentifier = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetWellIdentifier(wellIndex);

                            // The label spans two lines (well, then target), while Details puts
                            // the same facts on one line separated by a comma.
                            data.Label = string.Format("{0} : {1}\n{2} : {3}",
                                LocalizationManager.GetLocalizedString("Well"), wellIdentifier,
                                LocalizationManager.GetLocalizedString("Target"), targetName);

                            // The tag "well,path" is parsed back by the mouse-over and colour
                            // code; changing this format breaks both.
                            data.Tag = string.Format("{0},{1}",
                                wellIndex.ToString(), pathKey.ToString());

                            data.Details = string.Format("{0} : {1}, {2} : {3}",
                                LocalizationManager.GetLocalizedString("Well"), wellIdentifier,
                                LocalizationManager.GetLocalizedString("Target"), targetName);

                            // The packed key from GetDataSeriesKey, for example 1203 for well 12,
                            // path 3.
                            data.SeriesIndex = GetDataSeriesKey(wellIndex, pathKey);
                            
                            // New series start unhighlighted; the hover code turns on highlighting
                            // afterwards for the hovered well.
                            data.IsHighlighted = false;

                            dataSeriesCollection.Add(data);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// For example, a well typed with a filtered abbreviation returns true, and a well whose
        /// type is not filtered returns false.
        /// </summary>
        private bool IsWellFiltered(int wellIndex)
        {
            // A well with no well type is reported regardless of filters; the abbreviation lookup
            // below also dereferences WellType, so callers only pass wells whose type is set.
            bool isWellReportable = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType == null ? true : false;
            bool isWellFiltered = false;

            if (m_filterData != null)
            {
                isWellFiltered = m_filterData.IsWellFiltered(m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType.Abbreviation);
            }

            // A well is hidden only when it has a type and that type's abbreviation is filtered.
            if (!isWellReportable && isWellFiltered)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Letting a hovered well through here is what allows a well that is not selected to be
        /// drawn while the pointer is over it.
        /// </summary>
        private bool IsWellSelectedOrHovered(int wellIndex)
        {
            if (m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) || m_mouseOverWellIndex == wellIndex)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hover handling edits the current list in place and informs the chart through
        /// AddRemoveDataSeriesAction instead of rebuilding it.
        /// </summary>
        private void UpdateDataSeriesListWhenMouseOver(int mouseOverWellIndex)
        {
            if (IsMultipleExperimentsType)
            {
                return;
            }

            // -1 means the pointer left the plate.
            if (mouseOverWellIndex == -1)
            {
                //if mouseOverTemp data series is not empty, remove
                if (m_mouseOverTempDataSeriesList.Count > 0)
                {
                    // Temporary series exist only when the hovered well was not plotted before, so
                    // removing them restores the previous chart.
                    RemoveMouseOverTempDataSeries();
                }
                else //if mouseOverTemp data series is empty, reset the rest of the data series with highlight
                {
                    // Otherwise the hovered well was already plotted; its highlighting is turned
                    // off before any other change.
                    for (int index = 0; index < DataSeriesList.Count; index++)
                    {
                        if (DataSeriesList[index].IsHighlighted)
                        {
                            DataSeriesList[index].IsHighlighted = false;
                        }
                    }

                    //remove the mouseovered wellindex which is not selected
                    for (int index = 0; index < DataSeriesList.Count; index++)
                    {
                        string[] tagValues = DataSeriesList[index].Tag.Split(new char[] { ',' });
                        // The well index comes from the first tag field; Split always yields at
                        // least one element, so the count test always passes for a non-null tag.
                        if (tagValues.Count() > 0 && !m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(Convert.ToInt32(tagValues[0])))
                        {
                            var tempDataSeriesInfo = DataSeriesList[index];
                            DataSeriesList.Remove(tempDataSeriesInfo);
                            // Steps the index back after a removal so the element that shifted
                            // into this slot is still checked.
                            index--;

                            if (AddRemoveDataSeriesAction != null)
                            {
                                AddRemoveDataSeriesAction(false, tempDataSeriesInfo);
                            }
                        }
                    }
                }
            }
            else //add data series
            {
                // Records whether any series of the hovered well is already in the list.
                bool isExists = false;

                for (int index = 0; index < DataSeriesList.Count; index++)
                {
                    string[] tagValues = DataSeriesList[index].Tag.Split(new char[] { ',' });
                    // Every path of the hovered well already plotted is highlighted, not just the
                    // first.
                    if (tagValues.Count() > 0 && tagValues[0] == mouseOverWellIndex.ToString())
                    {
                        DataSeriesList[index].IsHighlighted = true;
                        isExists = true;
                    }
                }

                // A hovered well not already plotted is added as temporary series, which the -1
                // branch later removes.
                if (!isExists)
                {
                    // Clears any temporary series left by the previously hovered well, for example
                    // when the pointer moves straight from one unplotted well to another.
                    RemoveMouseOverTempDataSeries();

                    // Fills the temporary list through the same SetDataSeries rules that
                    // PopulateGraph uses, so a filtered well adds nothing.
                    AddNewDataSeries(mouseOverWellIndex, ref m_mouseOverTempDataSeriesList);

                    for (int index = 0; index < m_mouseOverTempDataSeriesList.Count; index++)
                    {
                        m_mouseOverTempDataSeriesList[index].IsHighlighted = true;
                        DataSeriesList.Add(m_mouseOverTempDataSeriesList[index]);

                        if (AddRemoveDataSeriesAction != null)
                        {
                            AddRemoveDataSeriesAction(true, m_mouseOverTempDataSeriesList[index]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the temporary series of a hovered, unplotted well off the list and the chart.
        /// </summary>
        private void RemoveMouseOverTempDataSeries()
        {
            // Each temporary series is removed from the shared list and reported to the chart one
            // by one.
            for (int index = 0; index < m_mouseOverTempDataSeriesList.Count; index++)
            {
                DataSeriesList.Remove(m_mouseOverTempDataSeriesList[index]);

                if (AddRemoveDataSeriesAction != null)
                {
                    AddRemoveDataSeriesAction(false, m_mouseOverTempDataSeriesList[index]);
                }
            }

            // The temporary list is cleared only after the loop, so the index stays valid while
            // the loop runs.
            m_mouseOverTempDataSeriesList.Clear();
        }

        /// <summary>
        /// Builds the series of a single well through the same lookup chain as PopulateGraph and
        /// adds them to the list passed in; when anything is missing it returns without adding.
        /// </summary>
        private void AddNewDataSeries(int wellIndex, ref IList<DataSeriesInfo> newDataSeriesList)
        {
            if (m_plateRunScreenSetModel.PlateRunInstrumentData == null
                || m_plateRunScreenSetModel.PlateSetupScreenModel == null
                || m_rawDataPlotsModel == null)
            {
                return;
            }

            if (m_rawDataPlotsModel.RawDataSegmentNumber >= 0 && m_rawDataPlotsModel.RawDataSegmentElementNumber >= 0)
            {
                SegmentData segData;
                SegmentElementData segElementData;

                if(m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.TryGetValue(m_rawDataPlotsModel.RawDataSegmentNumber, out segData) 
                    && segData.SegmentElementData.TryGetValue(m_rawDataPlotsModel.RawDataSegmentElementNumber, out segElementData) && segElementData != null 
                    && segElementData.WellData != null)
                {
                    // A hovered well with no recorded data in this element adds nothing.
                    if (!segElementData.WellData.ContainsKey(wellIndex))
                    {
                        return;
                    }

                    // The well count check keeps the plate protocol indexer in range for a hovered
                    // index coming from outside.
                    if (segElementData.WellData[wellIndex] != null && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.WellCount > wellIndex
                        && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType != null
                        && segElementData.WellData.Count > 0 && segElementData.WellData[wellIndex].PathData != null)
                    {
                        SetDataSeries(wellIndex, segElementData, ref newDataSeriesList);
                    }
                }
            }
        }

        private int GetDataSeriesKey(int wellIndex, int pathIndex)
        {
            // Series key packs well and optical path into one number, e.g. well 12, path 3 gives
            // 1203; it stays unique only while path indices are below 100.
            return 100 * wellIndex + pathIndex;
        }

        /// <summary>
        /// Returns null when no segment or element is chosen or the run has no data for it.
        /// </summary>
        private SegmentElementData GetCurrentSegmentElementData()
        {
            SegmentElementData currentSegElementData = null;
            SegmentData segData;
            SegmentElementData segmentElementData;

            if (m_rawDataPlotsModel != null && m_rawDataPlotsModel.RawDataSegmentNumber >= 0 && m_rawDataPlotsModel.RawDataSegmentElementNumber >= 0
                && m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.TryGetValue(m_rawDataPlotsModel.RawDataSegmentNumber, out segData) 
                && segData.SegmentElementData.TryGetValue(m_rawDataPlotsModel.RawDataSegmentElementNumber, out segmentElementData) 
                && segmentElementData != null && segmentElementData.WellData != null)
            {
                currentSegElementData = segmentElementData;
            }

            return currentSegElementData;
        }

        /// <summary>
        /// Recolours existing series from the dye of each tag's well and path; series with a
        /// missing or unparsable tag keep their colour.
        /// </summary>
        private void UpdateTargetColor()
        {
            // The parse results are reassigned for every series, so a failed parse on one series
            // has no effect on the next.
            int wellIndex;
            int pathIndex;
            bool wellIndexRes = false;
            bool pathIndexRes = false;
            for (int i = 0; i < DataSeriesList.Count; i++)
            {
                if (DataSeriesList[i].Tag != null)
                {
                    string[] pos = DataSeriesList[i].Tag.Split(new char[] { ',' });
                    // A tag needs both fields, for example "12,3" gives well 12 and path 3; a tag
                    // with only one field is skipped.
                    if (pos.Count() >= 2)
                    {
                        wellIndexRes = int.TryParse(pos[0].ToString(), out wellIndex);
                        pathIndexRes = int.TryParse(pos[1].ToString(), out pathIndex);
                        if (wellIndexRes)
                        {
                            // The bounds checks keep both protocol indexers in range before the
                            // dye name is read.
                            if (pathIndexRes && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.WellCount > wellIndex
                                && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList.ElementCount > pathIndex)
                            {
                                string dyeName = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[pathIndex].AssignedDyeName;
                                // The converter takes the dye configuration, the dye name and the
                                // default optical path for this index, and the result is stored as
                                // the Color's string form, for example "#FF0000FF".
                                Color seriesColor = Infrastructure.DyeNameToForegroundConverter.ConvertToColor(m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration,
                                    dyeName, m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[pathIndex]);
                                DataSeriesList[i].DataSeriesColor = seriesColor.ToString();
                            }
                        }

                    }
                }


            }
        }

        /// <summary>
        /// Setting the protocol's value raises its PropertyChanged, but the handler ignores it
        /// because the field already matches, so no hover update runs from here.
        /// </summary>
        public void UpdateMouseOverWellIndex(int mouseOverWellIndex)
        {
            // Writes the field directly, without property notification; the plate protocol then
            // gets the same index when it is present.
            m_mouseOverWellIndex = mouseOverWellIndex;
            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateSetupScreenModel!= null 
                && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null)
            {
                m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.MouseOverWellIndex = mouseOverWellIndex;
            }
        }
        #endregion Private methods

        #region Event Handlers

        /// <summary>
        /// A new segment, element or element type changes the titles and formats, so
        /// InitializeGraph runs before the data is rebuilt; the axis ranges are not reset here.
        /// </summary>
        private void RawDataPlotsSetupModel_RawDataPlotsModelChanged(object sender, RawDataPlotsModelChangedEventArgs e)
        {
            //reset zoom
            IsResetZoom = true;
            InitializeGraph();
            PopulateGraph();
        }

        private void PlateProtocol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Acts only when the protocol's hover index differs from ours, which filters out the
            // change this class caused itself.
            if (e.PropertyName == "MouseOverWellIndex" && m_mouseOverWellIndex != m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.MouseOverWellIndex)
            {
                m_mouseOverWellIndex = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.MouseOverWellIndex;
                // The field is updated before the call, so the hover code and any later
                // PopulateGraph see the new index.
                UpdateDataSeriesListWhenMouseOver(m_mouseOverWellIndex);
            }
        }

        /// <summary>
        /// Only well-type changes and optical-path changes inside a well event start a rebuild, and
        /// that rebuild runs on the raw-data plots worker.
        /// </summary>
        private void PlateProtocol_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> e)
        {
            // These change notifications are ignored and leave the plot as it is.
            if (e.IsHRMManulCallChangedEventArgs())
                return;

            ItemChangedEventArgs<IPlateProtocolWell> objIPlateProtocolWellEvent = e as ItemChangedEventArgs<IPlateProtocolWell>;

            if (objIPlateProtocolWellEvent != null)
            {
                ItemChangedEventArgs<IPlateProtocolOpticalPath> objIPlateProtocolOpticalPath = objIPlateProtocolWellEvent.CauseEventArgs as ItemChangedEventArgs<IPlateProtocolOpticalPath>;
                //Update target graph
                if (objIPlateProtocolWellEvent.CauseEventArgs is WellTypeChangedEventArgs || objIPlateProtocolOpticalPath != null)
                {
                    if (m_updateRawDataPlotsWorker == null)
                    {
                        // Cancellation support is switched on so that UnsubcribeEvents can call
                        // CancelAsync on a running worker without an exception.
                        m_updateRawDataPlotsWorker = new BackgroundWorker();
                        m_updateRawDataPlotsWorker.WorkerSupportsCancellation = true;
                        m_updateRawDataPlotsWorker.DoWork += m_updateRawDataPlotsWorker_DoWork;
                        m_updateRawDataPlotsWorker.RunWorkerCompleted += m_updateRawDataPlotsWorker_RunWorkerCompleted;
                    }

                    if (m_updateRawDataPlotsWorker.IsBusy != true)
                    {
                        // Start the asynchronous operation.
                        m_updateRawDataPlotsWorker.RunWorkerAsync();
                    }
                    else
                    {
                        // A change arriving while the worker runs is remembered and replayed once
                        // it completes, so rapid changes collapse into at most one more run.
                        m_updateRunData = true;
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the worker once when changes arrived during the run that just finished.
        /// </summary>
        void m_updateRawDataPlotsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_updateRunData == true)
            {
                if (!m_updateRawDataPlotsWorker.IsBusy)
                {
                    m_updateRawDataPlotsWorker.RunWorkerAsync();
                    // The flag is cleared after restarting, so a change arriving in between is not
                    // lost.
                    m_updateRunData = false;
                }
            }
        }


        /// <summary>
        /// Runs PopulateGraph on a thread-pool thread, so the list and property updates it makes
        /// happen off the thread that started the worker.
        /// </summary>
        private void m_updateRawDataPlotsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Run
            PopulateGraph();
        }

        /// <summary>
        /// A change in the well selection rebuilds the graph at once on the thread that raised it.
        /// </summary>
        private void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            PopulateGraph();
        }

        /// <summary>
        /// A change in the structure of the instrument data rebuilds the graph synchronously.
        /// </summary>
        private void PlateRunInstrumentData_InstrumentDataStructureChanged(object sender, InstrumentDataStructureChangedEventArgs e)
        {
            PopulateGraph();
        }

        /// <summary>
        /// A clear notification also rebuilds the graph, and with the data gone the rebuilt list
        /// comes out empty.
        /// </summary>
        private void PlateRunInstrumentData_InstrumentDataClearNotification(object sender, InstrumentDataClearNotification e)
        {
            PopulateGraph();
        }

        /// <summary>
        /// Every data change first marks the experiment as changed and then queues a rebuild on the
        /// instrument data worker.
        /// </summary>
        private void PlateRunInstrumentData_InstrumentDataChanged(object sender, InstrumentDataEventArgs e)
        {
            IPlateRunInstrumentData instrumentData = sender as IPlateRunInstrumentData;

            // Marks the instrument data as changed for the undo/redo manager so the experiment
            // counts as modified.
            if (instrumentData.HaveData == true)
            {
                // The undo/redo manager is looked up by this experiment's key and the
                // "InstrumentData" name; when none is returned, nothing is marked.
                IActionManager actionManager = this.m_experimentService.GetUndoRedoManager(this.Key, "InstrumentData");
                if (actionManager != null)
                {
                    actionManager.IsChanged = true;
                }
            }

            if (m_updateInstrumentDataWorker == null)
            {
                m_updateInstrumentDataWorker = new BackgroundWorker();
                m_updateInstrumentDataWorker.WorkerSupportsCancellation = true;
                m_updateInstrumentDataWorker.DoWork += UpdateInstrumentDataWorker_DoWork;
                m_updateInstrumentDataWorker.RunWorkerCompleted += UpdateInstrumentDataWorker_RunWorkerCompleted;
            }

            // Same coalescing as the plot worker: only the latest event is kept while a run is in
            // progress.
            if (m_updateInstrumentDataWorker.IsBusy)
            {
                m_triggerToUpdateInstrumentData = true;
                m_lastInstrumentDataEvent = e;
            }
            else
            {
                // The event arguments go to the worker as its argument; the rebuild itself reads
                // the current data from the model.
                m_updateInstrumentDataWorker.RunWorkerAsync(e);
            }
        }

        /// <summary>
        /// Clearing the flag before restarting means a burst of events during one run leads to
        /// exactly one more run, carrying the last event.
        /// </summary>
        private void UpdateInstrumentDataWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_triggerToUpdateInstrumentData)
            {
                m_triggerToUpdateInstrumentData = false;
                m_updateInstrumentDataWorker.RunWorkerAsync(m_lastInstrumentDataEvent);
            }
        }

        /// <summary>
        /// Same rebuild as the plots worker, run on a thread-pool thread.
        /// </summary>
        private void UpdateInstrumentDataWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            PopulateGraph();
        }

        /// <summary>
        /// Mirrors analysis filter changes into the local filter, whose PropertyChanged then
        /// repopulates the graph.
        /// </summary>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // Filter types other than dye and well are ignored.
            if (e.FilterType == FilterType.Dye)
            {
                m_filterData.SetDyeFilter(e.Filter, e.Enabled);
            }
            else if (e.FilterType == FilterType.Well)
            {
                m_filterData.SetWellFilter(e.Filter, e.Enabled);
            }
        }

        /// <summary>
        /// Any property change on the local filter, whether from seeding or from a mirrored
        /// analysis filter change, rebuilds the whole graph.
        /// </summary>
        private void FilterData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PopulateGraph();
        }

        private void ThermalProfileProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // Only segment-level item changes are considered here; other element changes leave the
            // plot unchanged.
            if (e is ItemChangedEventArgs<IThermalProfileProtocolSegment>)
            {
                ItemChangedEventArgs<IThermalProfileProtocolSegment> args = e as ItemChangedEventArgs<IThermalProfileProtocolSegment>;

                // Rebuilds only when the cycle count of the plotted amplification segment changes,
                // as that changes the X axis length.
                if (args != null && 
                    m_rawDataPlotsModel != null && 
                    m_rawDataPlotsModel.RawDataSegmentNumber != -1 && 
                    m_rawDataPlotsModel.RawDataSegmentNumber < base.PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount && 
                    args.CauseEventArgs is NumberOfCyclesRequestedChangedEventArgs &&
                    m_rawDataPlotsModel.RawDataSegmentElementType == SegmentElement.Plateau)
                {
                    InitializeGraph();
                    PopulateGraph();
                }
            }
        }
        #endregion Event Handlers
    }
}
