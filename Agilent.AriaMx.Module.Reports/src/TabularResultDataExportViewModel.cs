/*
 * Holds the column headers and rows of the tabular analysis result for an export page, and
 * supplies them when an export is requested. Any event that changes the analysis marks the data
 * stale: active plots, plate analysis results, filter, term settings or HRM manual call state.
 * When the export section loads with stale data, it publishes a request and accepts only the reply
 * to that request, keeping the current column visibility on the new headers. On an export request
 * it publishes an ExportData built from the ordered columns and the selected rows, or all rows if
 * none are selected. Every event subscription is filtered by this instance's Key, so pages with
 * different keys do not react to each other.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.Views;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import, so each page keeps its own
    /// rows, columns and flags.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class TabularResultDataExportViewModel : ResultPageViewModelBase
    {
        #region Members

        #region Subscription Tokens
        /// <summary>
        /// Subscription tokens are kept so UnsubscribeEventAggregatorEvents can remove each
        /// subscription and null its token.
        /// </summary>
        private SubscriptionToken m_exportData;
        private SubscriptionToken m_exportDataSectionLoadedSection;
        private SubscriptionToken m_getAnalysisResultData;

        /// <summary>
        /// True only between GetTabularResultData publishing a request and the matching
        /// AnalysisResultDataAvailableEvent reply; the reply filter rejects results while this is
        /// false.
        /// </summary>
        private bool m_isDataRequested = false;
        /// <summary>
        /// Stale-data flag: set by model and aggregator events, cleared when fresh rows arrive, and
        /// checked when the export section loads to decide whether to request data again.
        /// </summary>
        private bool m_isResultDataModified = false;
        /// <summary>
        /// Set to true whenever new result data arrives; nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool m_refreshSelectedList = false;

        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_openEditDialogEventToken;
        private SubscriptionToken m_hrmManualCallCheckStateToken;
        private SubscriptionToken m_exportSaveTypeChangedEventToken;
        #endregion

        #region private vars
        private ObservableCollection<IColumnHeaderDataItem> m_columnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem>();

        private ObservableCollection<IResultDataRowItem> m_resultDataRowItems = new ObservableCollection<IResultDataRowItem>();
        private ObservableCollection<IResultDataRowItem> m_selectedResultDataRowItems = new ObservableCollection<IResultDataRowItem>();
        /// <summary>
        /// Scratch list reused by each export of selected rows: it is cleared, refilled in row
        /// order, and then handed to the ExportData.
        /// </summary>
        private ObservableCollection<IResultDataRowItem> m_selectedRearrangeResultDataRowItems = new ObservableCollection<IResultDataRowItem>();
        #endregion
        #endregion

        #region CDTors
        /// <summary>
        /// creates an instance of this class
        /// </summary>
        /// <param name="eventAggregator">given even aggregator</param>
        /// <param name="service">given experiment service</param>
        /// <param name="container">given experiments container</param>
        [ImportingConstructor]
        public TabularResultDataExportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Created empty so the property is never null after construction.
            ResultDataRowItemsForExport = new ObservableCollection<IResultDataRowItem>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Optional callback run just before export data is built; a null value is skipped.
        /// </summary>
        public Action RefreshSortedDataAction
        {
            get;
            set;
        }

        /// <summary>
        /// Optional callback for the column settings dialog; while it is null, the dialog event
        /// handler does nothing, including the column sync.
        /// </summary>
        public Action EditAction
        {
            get;
            set;
        }

        /// <summary>
        /// The setter raises no property change notification; it only stores the value.
        /// </summary>
        public bool RefreshSelectedListRow
        {
            get
            {
                return m_refreshSelectedList;
            }
            set
            {
                if (m_refreshSelectedList == value)
                {
                    return;
                }

                m_refreshSelectedList = value;
            }
        }

        /// <summary>
        /// Replacing the collection raises a notification; clearing it in
        /// PostUpdateForNewMultiPlateRunScreenSetModel changes the current instance instead.
        /// </summary>
        public ObservableCollection<IResultDataRowItem> ResultDataRowItems
        {
            get { return m_resultDataRowItems; }
            set
            {
                if (m_resultDataRowItems == value) return;

                m_resultDataRowItems = value;

                RaisePropertyChanged(() => ResultDataRowItems);
            }
        }

        /// <summary>
        /// Raises no notification. When it is non-empty, export is limited to these rows.
        /// </summary>
        public ObservableCollection<IResultDataRowItem> SelectedResultDataRowItems
        {
            get { return m_selectedResultDataRowItems; }
            set
            {
                if (m_selectedResultDataRowItems == value) return;

                m_selectedResultDataRowItems = value;
            }
        }

        public ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataItems
        {
            get { return m_columnHeaderDataItems; }
            set
            {
                if (value == m_columnHeaderDataItems) return;

                m_columnHeaderDataItems = value;
                RaisePropertyChanged(() => ColumnHeaderDataItems);
            }
        }

        /// <summary>
        /// Updated by ExportSaveTypeChangedEvent; the LIMS value makes the column settings sync
        /// skip some field types.
        /// </summary>
        public ExportSaveType SelectedExportOutputType { get; set; }

        public ObservableCollection<IResultDataRowItem> ResultDataRowItemsForExport { get; set; }
        #endregion

        #region Event aggregator subscriptions

        /// <summary>
        /// Initializes the event aggregator events.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {

            // Base subscriptions are set up first, before this class adds its own.
            base.InitializeAggregateEvents();

            // subscribe ActivePlotsChangedEvent
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(
                (item) =>
                {
                    // Only marks the data stale; it is reloaded the next time the export section
                    // loads.
                    m_isResultDataModified = true;
                },
                ThreadOption.UIThread, // Updates must be on the UI thread.
                true, // Keep a strong ref so our handler isn't collected
                (item) =>
                {
                    return (item.Key == base.Key);
                });

            // Handles the reply to GetTabularResultData: it takes the new rows and headers and
            // clears both flags.
            m_getAnalysisResultData = m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>().Subscribe(
                (item) =>
                {
                    ResultDataRowItems = item.Value.ResultDataRowCollection;

                    // Carries the visibility of each current header over to the incoming header
                    // with the same PropertyField, so a user's choice survives a reload. Example:
                    // a current header hidden and an incoming one shown by default leaves the
                    // incoming header hidden. Incoming headers with no match keep their own
                    // visibility.
                    foreach (var colOp in ColumnHeaderDataItems)
                    {
                        var files = item.Value.ColumnHeaderDataCollection.Where(c => c.PropertyField == colOp.PropertyField).FirstOrDefault();
                        if (files != null)
                        {
                            files.IsVisible = colOp.IsVisible;
                        }
                    }

                    ColumnHeaderDataItems = item.Value.ColumnHeaderDataCollection;

                    // Once cleared, further replies for this key are ignored until the next
                    // request.
                    m_isDataRequested = false;
                    m_isResultDataModified = false;
                    RefreshSelectedListRow = true;
                  
                },
                ThreadOption.UIThread,
                true,
                (item) =>
                {
                    return (item.Key == base.Key && item.Value.Plot == Plots.TabularResult && m_isDataRequested == true);
                });

            // PublisherThread makes the handler run on the publisher's thread, so the export is
            // built during the Publish call.
            m_exportData = m_eventAggregator.GetEvent<ExportDataEvent>().Subscribe(
                (item) =>
                {
                    if (RefreshSortedDataAction != null)
                    {
                        RefreshSortedDataAction();
                    }

                    GetExportDataAsObject();
                },
                ThreadOption.PublisherThread,
                true,
                (item) =>
                {
                    return (item.Key == base.Key && item.Value == PageType.AnalysisResult);
                });

            // A section load only triggers a new request when something has marked the data stale,
            // so an unchanged table is not fetched again.
            m_exportDataSectionLoadedSection = m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Subscribe(
                (item) =>
                {
                    if (m_isResultDataModified)
                    {
                        GetTabularResultData();
                    }
                },
                ThreadOption.UIThread,
                true,
                (item) =>
                {
                    return (item == base.Key);
                });

            // Writes the current column visibility back into the page's ColumnConfigInfoCollection
            // after the edit callback has run.
            m_openEditDialogEventToken = m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Subscribe(
            (item) =>
            {
                if (EditAction != null)
                {
                    EditAction();

                    var page = item.Value.Value;
                    var isUpdate = false;
                    foreach (var updatedCol in ColumnHeaderDataItems)
                    {
                        // For LIMS output, the well colour, notes, index and mean temperature
                        // columns are left out of the sync, so their stored settings stay as they
                        // are.
                        if (SelectedExportOutputType == ExportSaveType.LIMS)
                        {
                            switch (updatedCol.TypeOfField)
                            {
                                // do not update
                                case ColumnFieldType.WellColor:
                                case ColumnFieldType.Notes:
                                case ColumnFieldType.Index:
                                case ColumnFieldType.MeanTempareture:
                                    continue;
                                default:
                                    break;
                            }
                        }

                        // A setting is matched by field type; if none exists, one is created with
                        // the header's index and added to the page.
                        var columnSetting = page.ColumnConfigInfoCollection.Where(c => c.FieldType == updatedCol.TypeOfField).FirstOrDefault();
                        // A setting is written only when it is missing or its checked state
                        // differs. Example: a header hidden in the view but checked in the
                        // settings is unchecked and marks an update.
                        if (columnSetting == null || columnSetting.IsChecked != updatedCol.IsVisible)
                        {
                            if (columnSetting == null)
                            {
                                columnSetting = new ColumnConfigInfo();
                                columnSetting.ColumnIndex = updatedCol.Index;
                                columnSetting.FieldType = updatedCol.TypeOfField;
                                page.ColumnConfigInfoCollection.Add(columnSetting);
                            }

                            columnSetting.IsChecked = updatedCol.IsVisible;
                            isUpdate = true;
                        }
                    }

                    // OnColumnSettingChanged is called at most once, after the whole loop, and
                    // only if some setting changed.
                    if (isUpdate)
                    {
                        item.Value.Value.OnColumnSettingChanged();
                    }
                }
            },
            ThreadOption.UIThread,
            true,
            (item) =>
            {
                // Accepted only for this key, the Export module and an AnalysisResult page;
                // anything else returns false.
                if (item.Key == base.Key)
                {
                    if (item.Value.Key == ResultsModule.Export)
                    {
                        return item.Value.Value.PageType == PageType.AnalysisResult;
                    }
                }

                return false;
            }
            );

            m_exportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Subscribe((item) =>
            {
                SelectedExportOutputType = item.Value;
                // Raised by name even though the collection is unchanged, so bindings re-read the
                // columns for the new output type.
                RaisePropertyChanged("ColumnHeaderDataItems");
            },
              ThreadOption.UIThread,
              true,
              (item) =>
              {
                  return (item.Key == base.Key);

              }
             );

            m_hrmManualCallCheckStateToken = m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Subscribe((item) =>
            {
                // HRM manual call changes also mark the data stale.
                m_isResultDataModified = true;
            },
              ThreadOption.UIThread,
              true,
              (item) =>
              {
                  return (item.Key == base.Key);

              }
             );

        }
        /// <summary>
        /// Removes this class's aggregator subscriptions and the model event handlers after the
        /// base class has removed its own.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // With no aggregator it returns early, so the model handlers are not removed on this
            // path either.
            if (m_eventAggregator == null)
            {
                return;
            }

            RemoveEventHandlers();

            if (m_activePlotsChangedToken != null)
            {
                m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }

            if (m_exportData != null)
            {
                m_eventAggregator.GetEvent<ExportDataEvent>().Unsubscribe(m_exportData);
                m_exportData = null;
            }

            if (m_exportDataSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(m_exportDataSectionLoadedSection);
                m_exportDataSectionLoadedSection = null;
            }

            if (m_getAnalysisResultData != null)
            {
                m_eventAggregator.GetEvent<AnalysisResultDataAvailableEvent>().Unsubscribe(m_getAnalysisResultData);
                m_getAnalysisResultData = null;
            }

            if (m_openEditDialogEventToken != null)
            {
                m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Unsubscribe(m_openEditDialogEventToken);
                m_openEditDialogEventToken = null;
            }

            if (m_eventAggregator != null && m_exportSaveTypeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Unsubscribe(m_exportSaveTypeChangedEventToken);
                m_exportSaveTypeChangedEventToken = null;
            }


            if (m_hrmManualCallCheckStateToken != null)
            {
                m_eventAggregator.GetEvent<HRMManualCallCheckStateChangedEvent>().Unsubscribe(m_hrmManualCallCheckStateToken);
                m_hrmManualCallCheckStateToken = null;
            }

        }
        #endregion

        #region Model

        /// <summary>
        /// Handlers are removed from the current model before it is replaced, so an old model
        /// cannot keep marking this instance stale.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            RemoveEventHandlers();
        }

        /// <summary>
        /// After the model is replaced, the old rows are cleared and handlers are attached to the
        /// new model. The handlers and the stale flag are set only when TermSettings is present.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            ResultDataRowItems.Clear();

            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null)
                {
                    if (m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                    {
                        // Removing first keeps the handlers from being attached twice if this runs
                        // again for the same model; removing a handler that was never added has no
                        // effect.
                        RemoveEventHandlers();
                        m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;

                        if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                        {
                            m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += PlateAnalysis_AnalysisResultChanged;
                        }

                        if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                        {
                            m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
                        }

                        m_isResultDataModified = true;
                    }
                }
            }
        }

        /// <summary>
        /// The IsCleaned check makes the unsubscribe and handler removal run only once;
        /// base.Cleanup is still called every time.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    // This calls the base class method directly, not this class's override.
                    base.UnsubscribeEventAggregatorEvents();

                    RemoveEventHandlers();
                }
            }

            base.Cleanup(isCleaning);
        }

        /// <summary>
        /// A new plate analysis result marks the data stale.
        /// </summary>
        private void PlateAnalysis_AnalysisResultChanged(object sender, PlateAnalysisEventArgs e)
        {
            m_isResultDataModified = true;
        }
        
        /// <summary>
        /// A filter change marks the data stale.
        /// </summary>
        private void FilterModel_FilterChanged(object sender, FilterChangedEventArgs e)
        {
            m_isResultDataModified = true;
        }

        /// <summary>
        /// Detaches the three model handlers, checking for null at each level, so a partly built
        /// model is handled safely.
        /// </summary>
        private void RemoveEventHandlers()
        {
            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null)
                {
                    if (m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                    {
                        m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
                    }

                    if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                    {
                        m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= PlateAnalysis_AnalysisResultChanged;
                    }

                    if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                    {
                        m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
                    }
                }
            }

        }

        #endregion

        #region Private Method

        /// <summary>
        /// Builds the export payload and publishes it as ExportDataAvailableEvent under this Key;
        /// any exception is logged and nothing is published.
        /// </summary>
        private void GetExportDataAsObject()
        {
            try
            {
                ExportData exportData = new ExportData();    
                // The sorted copy goes into a new collection, so the live header collection keeps
                // its own order.
                exportData.ColumnHeaderDataCollection = new ObservableCollection<IColumnHeaderDataItem>(ColumnHeaderDataItems.OrderBy(col => col.Index));
                
                // Selected rows are exported in table order, not in selection order. Example: rows
                // A, B, C with C then A selected export as A, C. A row listed twice in the
                // selection is added twice.
                if (SelectedResultDataRowItems.Count != 0)
                {
                    m_selectedRearrangeResultDataRowItems.Clear();
                    foreach (var row in ResultDataRowItems)
                    {
                        foreach (var selectedRow in SelectedResultDataRowItems)
                        {
                            if (row == selectedRow)
                                m_selectedRearrangeResultDataRowItems.Add(row);
                        }
                    }
                    exportData.ResultDataRowCollection = m_selectedRearrangeResultDataRowItems;
                }
                else
                {
                    // With no selection, the live row collection itself is exported.
                    exportData.ResultDataRowCollection = ResultDataRowItems;
                }
                exportData.PageType = PageType.AnalysisResult;
                // The title combines the selected experiment name with the localized name of the
                // page type; a page type whose name is "AnalysisResult" gives "Name - "
                // followed by that localized string.
                exportData.Title = string.Format("{0} - {1}", m_experimentService.SelectedExperimentName, LocalizationManager.GetLocalizedString(exportData.PageType.ToString()));
                m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Publish(new KeyValuePair<string, ExportData>(Key, exportData));
            }
            catch (Exception ex)
            {
                // Errors go to the temporary log, and the caller sees no exception.
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Requests fresh tabular data for this Key. The request flag is set before publishing so
        /// the reply passes the AnalysisResultDataAvailableEvent filter.
        /// </summary>
        public void GetTabularResultData()
        {
            AnalysisResultData analysisResultData = new AnalysisResultData();
            analysisResultData.Plot = Plots.TabularResult;
            m_isDataRequested = true;
            m_eventAggregator.GetEvent<GetAnalysisResultDataEvent>().Publish(new KeyValuePair<string, AnalysisResultData>(Key, analysisResultData));
        }

        /// <summary>
        /// Applies saved column settings to the headers. An empty list resets every header to its
        /// ShowByDefault value. Otherwise each setting is matched by field type, settings with no
        /// matching header are ignored, and headers with no setting keep their visibility.
        /// </summary>
        public void UpdateExportDataColumnSetting(ObservableCollection<ColumnConfigInfo> colSettingItems)
        {
            if (colSettingItems.Count <= 0)
            {
                foreach (var updatedCol in ColumnHeaderDataItems)
                {
                    updatedCol.IsVisible = updatedCol.ShowByDefault;
                }
            }
            else
            {
                foreach (var colOp in colSettingItems)
                {
                    var files = ColumnHeaderDataItems.Where(c => c.TypeOfField == colOp.FieldType).FirstOrDefault();
                    if (files != null)
                    {
                        files.IsVisible = colOp.IsChecked;
                    }
                }
            }

            // Raised by name because only item properties changed, not the collection reference.
            RaisePropertyChanged("ColumnHeaderDataItems");
        }

        /// <summary>
        /// Any term settings property change marks the data stale.
        /// </summary>
        private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            m_isResultDataModified = true;
        }
        #endregion
    }
}
