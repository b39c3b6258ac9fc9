/*
 * Serves the plate setup section of a results export: it keeps the export column list, the plate
 * setup rows and the user's row selection, and hands them to the exporter. All traffic goes
 * through event aggregator events filtered by this view's Key. When the section loads while the
 * data is marked modified, it publishes a data request. The reply refills the rows and clears the
 * flag, and an export request packages columns and rows and publishes them back. Model events from
 * the filter, the protocol wells and the analysis results only set the modified flag, so a reload
 * happens at the next section load. Aggregator subscriptions are made in
 * InitializeAggregateEvents, and model handlers are attached in PostUpdate and detached in
 * PreUpdate and Cleanup.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;


namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// ViewModel for ResultPage
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PlateSetupExportDataViewModel : ResultPageViewModelBase
    {
        #region Constants

        /// <summary>
        /// Analysis parameter names
        /// </summary>
        private const string PATH_INDEX = "PathIndex";
        /// <summary>
        /// Each of these constants serves twice: as the localization key for a column title and as
        /// the PropertyField name the column binds to.
        /// </summary>
        private const string PLATE_NAME = "PlateName";
        private const string WELL = "Well";
        private const string WELL_TYPE = "WellType";
        private const string REPLICATE = "Replicate";
        private const string SAMPLE_NAME = "SampleName";
        private const string DYE = "Dye";
        private const string TARGET = "Target";
        /// <summary>
        /// The WellNames column takes its title from WellName but binds to the WellNamesToDisplay
        /// property, so the two constants differ.
        /// </summary>
        private const string WELL_NAME_TITLE = "WellName";
        private const string WELL_NAME = "WellNamesToDisplay";
        private const string TF_THRESHOLDVALUE_DR = "TFdRThresholdValue";
        #endregion
        #region Memeber Variables

        /// <summary>
        /// Event token for get analysis result event
        /// </summary>
        private SubscriptionToken m_getAnalysisResultData;
        /// <summary>
        /// Token for the ExportDataEvent subscription. It is released and nulled in
        /// UnsubscribeEventAggregatorEvents.
        /// </summary>
        private SubscriptionToken m_exportData;

        /// <summary>
        /// Token for the ExportDataSectionLoadedEvent subscription, which triggers a data request
        /// while the data is marked modified.
        /// </summary>
        private SubscriptionToken m_exportDataSectionLoadedSection;
        /// <summary>
        /// Set to true when fresh plate setup rows arrive. Nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool m_refreshSelectedList = false;

        /// <summary>
        /// Edit dialog token event for open edit dialog for column selection
        /// </summary>
        private SubscriptionToken m_openEditDialogEventToken;
        /// <summary>
        /// Token for ExportSaveTypeChangedEvent, which stores the chosen output type in
        /// SelectedExportOutputType.
        /// </summary>
        private SubscriptionToken m_exportSaveTypeChangedEventToken;

        /// <summary>
        /// Column Headers collection
        /// </summary>
        private ObservableCollection<IColumnHeaderDataItem> m_columnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem>();

        /// <summary>
        /// Selected result data row items
        /// </summary>
        private ObservableCollection<IResultDataRowItem> m_selectedResultDataRowItemsCollection = new ObservableCollection<IResultDataRowItem>();

        /// <summary>
        /// Selected result data row rearranged items
        /// </summary>
        private ObservableCollection<IResultDataRowItem> m_selectedRearrangeResultDataRowItemsCollection = new ObservableCollection<IResultDataRowItem>();

        /// <summary>
        /// Result data collection that needs to be displayed
        /// </summary>
        private ObservableCollection<IResultDataRowItem> m_resultDataRowItems = new ObservableCollection<IResultDataRowItem>();

        /// <summary>
        /// WellAnalysis Collection
        /// </summary>
        private ObservableCollection<PlateSetupData> m_wellCollection = new ObservableCollection<PlateSetupData>();

        /// <summary>
        /// Checks if data is modified or not
        /// </summary>
        private bool m_isDataModified = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        public PlateSetupExportDataViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // The column set is built once from the state available when the constructor runs.
            // Nothing else in this class rebuilds it; later calls only change visibility.
            ColumnHeaderDataItems = GetPlateSetupColumns();
        }
        #endregion

        #region Delegate

        /// <summary>
        /// Invoked at the start of each export, before rows are gathered, so whatever the view
        /// assigns here runs first.
        /// </summary>
        public Action RefreshSortedDataAction { get; set; }
        /// <summary>
        /// Invoked when the column settings dialog event arrives. If it is null, that handler does
        /// nothing at all, including syncing column visibility into the page settings.
        /// </summary>
        public Action EditAction { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// Unlike the other properties, its setter raises no change notification.
        /// </summary>
        public bool RefreshSelectedListRow
        {
            get { return m_refreshSelectedList; }
            set
            {
                if (m_refreshSelectedList == value)
                    return;
                m_refreshSelectedList = value;
            }
        }
        /// <summary>
        /// Plate Setup Collection
        /// </summary>
        public ObservableCollection<PlateSetupData> WellCollection
        {
            get { return m_wellCollection; }
            set
            {
                if (m_wellCollection == value)
                    return;
                m_wellCollection = value;
                RaisePropertyChanged(() => WellCollection);
            }
        }
        /// <summary>
        /// The setter raises no change notification. GetExportDataAsObject reads Count on this
        /// collection, so it must not be set to null while exports can run.
        /// </summary>
        public ObservableCollection<IResultDataRowItem> SelectedResultDataRowItems
        {
            get { return this.m_selectedResultDataRowItemsCollection; }
            set
            {
                if (m_selectedResultDataRowItemsCollection == value)
                    return;

                m_selectedResultDataRowItemsCollection = value;
            }
        }
        /// <summary>
        /// Result data collection that needs to be displayed
        /// </summary>
        public ObservableCollection<IResultDataRowItem> ResultDataRowItems
        {
            get { return m_resultDataRowItems; }
            set
            {
                if (m_resultDataRowItems == value)
                    return;

                m_resultDataRowItems = value;
                RaisePropertyChanged(() => ResultDataRowItems);
            }
        }

        /// <summary>
        /// The constructor fills this collection and the dialog and export code reads it.
        /// UpdateExportDataColumnSetting and the save type handler raise its change notification
        /// after changing items in place.
        /// </summary>
        public ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataItems
        {
            get
            {
                return m_columnHeaderDataItems;
            }
            set
            {
                if (value == m_columnHeaderDataItems)
                    return;

                m_columnHeaderDataItems = value;
                RaisePropertyChanged(() => ColumnHeaderDataItems);
            }
        }

        /// <summary>
        /// An auto property with no notification. The save type handler raises
        /// ColumnHeaderDataItems instead, so views re-read the columns after the type changes.
        /// </summary>
        public ExportSaveType SelectedExportOutputType { get; set; }

        #endregion

        #region Overriding methods

        /// <summary>
        /// Initializes aggregation events
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            //Subscribes event for getting analysis result
            m_getAnalysisResultData = m_eventAggregator.GetEvent<PlateSetupDataAvailableEvent>().Subscribe((n) =>
            {
                // Existing rows are cleared in place, so the collection instance exposed by
                // ResultDataRowItems stays the same.
                if (m_resultDataRowItems != null && m_resultDataRowItems.Count > 0)
                {
                    m_resultDataRowItems.Clear();
                }

                // WellCollection takes the incoming collection instance itself, while the rows are
                // copied one by one into m_resultDataRowItems.
                WellCollection = n.Value.PlateSetupDataCollection;

                foreach (var item in n.Value.PlateSetupDataCollection)
                {
                    this.m_resultDataRowItems.Add(item as IResultDataRowItem);
                }

                RefreshSelectedListRow = true;
                // Clearing the flag stops the next section load from requesting data again until a
                // model event marks the data modified.
                m_isDataModified = false;
            },
            ThreadOption.UIThread, true, (n) =>
            {
                return n.Key == Key;
            });

            m_exportData = m_eventAggregator.GetEvent<ExportDataEvent>().Subscribe((n) =>
            {
                if (RefreshSortedDataAction != null)
                {
                    RefreshSortedDataAction.Invoke();
                }
                GetExportDataAsObject();
            },
                ThreadOption.PublisherThread, true, (n) =>
                {
                    // Only export requests for this Key whose page type is PlateSetup are
                    // handled. Any other page type is ignored by this view.
                    return n.Key == Key && n.Value == PageType.PlateSetup;
                });

            m_exportDataSectionLoadedSection = m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Subscribe((n) =>
            {
                // Only a stale view asks for data. The reply comes back through the
                // PlateSetupDataAvailableEvent handler, which clears the flag.
                if (m_isDataModified)
                {
                    GetPlateSetupData();
                }
            },
            ThreadOption.UIThread, true, (n) =>
            {
                // The payload of this event is the key itself, not a key/value pair.
                return (n == Key);
            });

            m_openEditDialogEventToken = m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Subscribe((n) =>
            {
                if (EditAction != null)
                {
                    EditAction.Invoke();
                    // pageData holds the saved column configuration for this page. Its entries are
                    // matched to columns by field type, not by index.
                    var pageData = n.Value.Value;
                    var refresh = false;

                    foreach (var updatedCol in ColumnHeaderDataItems)
                    {
                        // In LIMS mode the PathIndex, PlateName, Well and Dye columns are skipped,
                        // so their saved settings are left as they were.
                        if (SelectedExportOutputType == ExportSaveType.LIMS)
                        {
                            switch (updatedCol.TypeOfField)
                            {
                                case ColumnFieldType.PathIndex:
                                case ColumnFieldType.PlateName:
                                case ColumnFieldType.Well:
                                case ColumnFieldType.Dye:
                                    continue;
                            }
                        }
                        // Takes the first config entry with the same field type. Any later
                        // duplicates are left untouched.
                        var col = pageData.ColumnConfigInfoCollection.Where(c => c.FieldType == updatedCol.TypeOfField).FirstOrDefault();
                        // A missing entry is created with the column's current Index. For example,
                        // in a single experiment that uses replicates, Target gets ColumnIndex 4
                        // (Well 0, WellType 1, Replicate 2, Dye 3, Target 4). An existing entry is
                        // updated only when its IsChecked differs from the column's visibility.
                        if (col == null || col.IsChecked != updatedCol.IsVisible)
                        {
                            if (col == null)
                            {
                                col = new ColumnConfigInfo();
                                col.ColumnIndex = updatedCol.Index;
                                col.FieldType = updatedCol.TypeOfField;
                                pageData.ColumnConfigInfoCollection.Add(col);
                            }

                            col.IsChecked = updatedCol.IsVisible;
                            refresh = true;
                        }

                    }

                    // OnColumnSettingChanged fires only when at least one entry was added or
                    // changed, so an unchanged dialog causes no refresh.
                    if (refresh)
                    {
                        n.Value.Value.OnColumnSettingChanged();
                    }

                }

            },
            ThreadOption.UIThread, true, (n) =>
            {
                // The outer key must match this view, the inner key must be ResultsModule.Export,
                // and the page must be PlateSetup; every other case returns false.
                if (n.Key == Key)
                {
                    var key = n.Value;
                    if (key.Key == ResultsModule.Export)
                    {
                        // Only dialogs for the Table module of this Key on the PlateSetup
                        // page are handled.
                        return (n.Value.Value.PageType == PageType.PlateSetup);
                    }
                }
                return false;
            });

            m_exportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Subscribe((n) =>
            {
                // The type is stored first, so views re-reading ColumnHeaderDataItems on this
                // notification see the new output type.
                this.SelectedExportOutputType = n.Value;
                this.RaisePropertyChanged("ColumnHeaderDataItems");
            },
            ThreadOption.UIThread, true, (n) =>
            {
                return n.Key == Key;
            });

        }

        /// <summary>
        /// Unsubscribes all event aggregator events
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // With a null aggregator this returns early, which also skips detaching the model
            // handlers through UnsubscribeEvents.
            if (m_eventAggregator == null)
                return;

            UnsubscribeEvents();

            // Each token is nulled after unsubscribing, so repeated calls (Cleanup calls this too)
            // skip what is already released.
            if (m_getAnalysisResultData != null)
            {
                m_eventAggregator.GetEvent<PlateSetupDataAvailableEvent>().Unsubscribe(m_getAnalysisResultData);
                m_getAnalysisResultData = null;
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

            if (m_openEditDialogEventToken != null)
            {
                m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Unsubscribe(m_openEditDialogEventToken);
                m_openEditDialogEventToken = null;
            }
            if (m_exportSaveTypeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Unsubscribe(m_exportSaveTypeChangedEventToken);
                m_exportSaveTypeChangedEventToken = null;
            }
        }

        /// <summary>
        /// call this function before model update
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            // Model handlers are detached while the old models are still referenced, before they
            // are replaced.
            UnsubscribeEvents();      
        }

        /// <summary>
        /// call this function to update content after multiplate run screen model was changed
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // Rows from the previous model are dropped. The data is marked modified below, so the
            // next section load fetches rows for the new model.
            this.ResultDataRowItems.Clear();

            // Handlers are attached only when this whole chain is non-null. UnsubscribeEvents
            // checks the same chain before detaching.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null && m_plateRunScreenSetModel.PlateSetupScreenModel != null &&
                m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null && MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                // The filter handler is attached only for multiple-experiment types. The protocol
                // and analysis handlers are attached in every case.
                if (IsMultipleExperimentsType)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += new EventHandler<Model.Analysis.FilterChangedEventArgs>(FilterModel_FilterChanged);
                }
 
                m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += new EventHandler<ModelNew.Generic.GeneralNew.ItemEventArgs<ModelNew.PlateSetup.IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);
                MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += new EventHandler<Model.Analysis.PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);
            }

            m_isDataModified = true;
        }

        /// <summary>
        /// Cleanup all resources
        /// </summary>
        /// <param name="isCleaning"></param>
        protected override void Cleanup(bool isCleaning)
        {
            // Releasing happens at most once; base Cleanup is called whether or not this block
            // ran.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    // Called directly as well, so model handlers are detached even if
                    // UnsubscribeEventAggregatorEvents returned early on a null aggregator.
                    UnsubscribeEvents();

                    // Each collection is cleared and then set to null through its setter, which
                    // raises a change notification (except for selections, which are not touched).
                    if (ResultDataRowItems != null)
                    {
                        ResultDataRowItems.Clear();
                        ResultDataRowItems = null;
                    }

                    if (ColumnHeaderDataItems != null)
                    {
                        ColumnHeaderDataItems.Clear();
                        ColumnHeaderDataItems = null;
                    }

                    if (WellCollection != null)
                    {
                        WellCollection.Clear();
                        WellCollection = null;
                    }

                }
            }

            base.Cleanup(isCleaning);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Filter changed events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FilterModel_FilterChanged(object sender, Model.Analysis.FilterChangedEventArgs e)
        {
            // This handler and the two below only mark the data stale. The actual reload waits for
            // the next ExportDataSectionLoadedEvent.
            m_isDataModified = true;
        }

        /// <summary>
        /// Receives elementCollection changed event and refreshes data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PlateProtocol_ElementCollectionChanged(object sender, ModelNew.Generic.GeneralNew.ItemEventArgs<ModelNew.PlateSetup.IPlateProtocolWell> e)
        {
            m_isDataModified = true;
        }

        /// <summary>
        /// Analysis result changed events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PlateAnalysis_AnalysisResultChanged(object sender, Model.Analysis.PlateAnalysisEventArgs e)
        {
            m_isDataModified = true;
        }

        /// <summary>
        /// Unsubscribes all events
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Uses the same null chain as the attach code in PostUpdate, so handlers are removed
            // from the same objects they were added to.
            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null &&
                    m_plateRunScreenSetModel.PlateSetupScreenModel != null && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null &&
                    MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= new EventHandler<Model.Analysis.FilterChangedEventArgs>(FilterModel_FilterChanged);

                    m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= new EventHandler<ModelNew.Generic.GeneralNew.ItemEventArgs<ModelNew.PlateSetup.IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);
                    MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= new EventHandler<Model.Analysis.PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);
                }
            }


        }

        /// <summary>
        /// Get column settings
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<IColumnHeaderDataItem> GetPlateSetupColumns()
        {
            var expService = ServiceLocator.Current.GetInstance<IExperimentService>();
            // isMea is true when the selected experiment supports MEA, or when the analysis
            // criteria do not use replicates. It moves the Replicate column rather than removing
            // it.
            var isMea = (expService != null && expService.IsSelectedExperimentSupportMEA) ||
                ((m_plateRunScreenSetModel != null && !m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates));
            ObservableCollection<IColumnHeaderDataItem> columns = new ObservableCollection<IColumnHeaderDataItem>();

            // Multiple-experiment views get PathIndex and PlateName as the first two columns.
            if (IsMultipleExperimentsType)
            {
                columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(PATH_INDEX), PropertyField = PATH_INDEX, ShowByDefault = true, TypeOfField = ColumnFieldType.PathIndex });
                columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(PLATE_NAME), PropertyField = PLATE_NAME, ShowByDefault = true, TypeOfField = ColumnFieldType.PlateName });

            }
            columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(WELL), PropertyField = WELL, ShowByDefault = true, TypeOfField = ColumnFieldType.Well });
            columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(WELL_TYPE), PropertyField = WELL_TYPE, ShowByDefault = true, TypeOfField = ColumnFieldType.WellType });
            // Exactly one of the two Replicate branches runs. Without MEA, Replicate comes before
            // Dye; with MEA it comes after Target. For example, a single MEA experiment gets Well,
            // WellType, Dye, Target, Replicate, SampleName, WellNames: 7 columns, or 9 for
            // multiple experiments.
            if (!isMea)
            {
                columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(REPLICATE), PropertyField = REPLICATE, ShowByDefault = true, TypeOfField = ColumnFieldType.Replicate });
            }
            columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(DYE), PropertyField = DYE, ShowByDefault = true, TypeOfField = ColumnFieldType.Dye });
            columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(TARGET), PropertyField = TARGET, ShowByDefault = true, TypeOfField = ColumnFieldType.Target });
            if (isMea)
            {
                columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(REPLICATE), PropertyField = REPLICATE, ShowByDefault = true, TypeOfField = ColumnFieldType.Replicate });
            }
            columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(SAMPLE_NAME), PropertyField = SAMPLE_NAME, ShowByDefault = true, TypeOfField = ColumnFieldType.SampleName });
            columns.Add(new ColumnOption() { Name = LocalizationManager.GetLocalizedString(WELL_NAME_TITLE), PropertyField = WELL_NAME, ShowByDefault = true, TypeOfField = ColumnFieldType.WellNames });

            // Every column starts visible, and Index is numbered from 0 in list order. The dialog
            // handler copies that Index into new config entries.
            int index = 0;
            foreach (var item in columns)
            {
                item.IsVisible = true;
                item.Index = index++;
            }
            return columns;
        }

        /// <summary>
        /// object for export
        /// </summary>
        private void GetExportDataAsObject()
        {
            // Any exception is written to the temp log and nothing is published, so the exporter
            // gets no ExportDataAvailableEvent for this request.
            try
            {
                ExportData exportDatObj = new ExportData();
                // The export object shares this view's column collection instance rather than a
                // copy, so visibility changes show through it.
                exportDatObj.ColumnHeaderDataCollection = this.ColumnHeaderDataItems;

                //if rows are selected
                if (SelectedResultDataRowItems.Count != 0)
                {
                    m_selectedRearrangeResultDataRowItemsCollection.Clear();
                    foreach (var row in this.ResultDataRowItems)
                    {
                        foreach (var rowNew in SelectedResultDataRowItems)
                        {
                            if (row == rowNew)
                            {
                                m_selectedRearrangeResultDataRowItemsCollection.Add(row);
                            }
                        }
                    }
                    // The same member collection is reused for every export. It is cleared at the
                    // start of the next export that has a selection.
                    exportDatObj.ResultDataRowCollection = m_selectedRearrangeResultDataRowItemsCollection;
                }
                else
                {
                    exportDatObj.ResultDataRowCollection = this.ResultDataRowItems;
                }
                exportDatObj.PageType = PageType.PlateSetup;
                // The title is the selected experiment name, a dash, and the localized name of the
                // page type.
                exportDatObj.Title = string.Format("{0} - {1}", m_experimentService.SelectedExperimentName, LocalizationManager.GetLocalizedString(exportDatObj.PageType.ToString()));
                m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Publish(new KeyValuePair<string, ExportData>(Key, exportDatObj));
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Publishes a request carrying an AmpPlots PlateSetupData under this Key. The rows come
        /// back asynchronously through PlateSetupDataAvailableEvent.
        /// </summary>
        public void GetPlateSetupData()
        {
            PlateSetupData plt = new PlateSetupData();
            plt.Plot = Plots.AmpPlots;
            m_eventAggregator.GetEvent<GetPlateSetupDataEvent>().Publish(new KeyValuePair<string, PlateSetupData>(Key, plt));
        }

        /// <summary>
        /// Applies saved column settings. An empty list resets every column to its ShowByDefault
        /// value. Otherwise, only columns with a matching entry change visibility; the rest keep
        /// their current state, and entries with no matching column are ignored.
        /// </summary>
        public void UpdateExportDataColumnSetting(ObservableCollection<ColumnConfigInfo> colSettingItems)
        {
            if (colSettingItems.Count <= 0)
            {
                foreach (IColumnHeaderDataItem col in ColumnHeaderDataItems)
                {
                    col.IsVisible = col.ShowByDefault;
                }
            }
            else
            {
                foreach (ColumnConfigInfo colOp in colSettingItems)
                {
                    var col = ColumnHeaderDataItems.Where(c => c.TypeOfField == colOp.FieldType).FirstOrDefault();
                    if (col != null)
                    {
                        col.IsVisible = colOp.IsChecked;
                    }
                }
            }
            // The collection instance is unchanged, so this notification is raised explicitly to
            // make bindings re-read the columns' visibility.
            this.RaisePropertyChanged("ColumnHeaderDataItems");
        }


        #endregion

    }

}
