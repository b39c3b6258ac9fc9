/*
 * Backs the thermal profile export section: it builds a fixed set of export columns, requests
 * thermal profile rows through events, and publishes those rows with the columns when an export is
 * asked for. When the section loads and m_isDataModified is set, GetThermalProfileData publishes a
 * request, and the reply arrives through ThermalProfleDataAvailableEvent, which stores the rows
 * and clears the flag. A filter change or a new multi-plate model sets the flag again, so the next
 * load asks for fresh rows. Column visibility is copied into the page's ColumnConfigInfoCollection
 * when the settings dialog event arrives, and UpdateExportDataColumnSetting reads such settings
 * back. Each subscription ignores events whose key differs from this view's Key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Util;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.PlateSetup;

namespace Agilent.AriaMx.Module.Reports
{

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ThermalProfileDataExportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// These strings serve as both the localization lookup key and the PropertyField of a
        /// column. CYCLES is the exception: its display name comes from
        /// LocalizationManager.ThermalProfileCycles instead.
        /// </summary>
        private const string PATH_INDEX = "PathIndex";
        private const string PLATE_NAME = "PlateName";
        private const string SEGMENT = "Segment";
        private const string PLATEAU = "Plateau";
        private const string TEMPERATURE = "Temperature";
        private const string DURATION = "Duration";
        private const string CYCLES = "Cycle";
        private const string DATA_MARKER = "DataMarker";
        private const string TIMESTEP = "TimeStep";
        private const string TEMPERATURESTEP = "TemperatureStep";

        #region "Event Tokens"
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_getAnalysisResultData;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_exportData;
        private Microsoft.Practices.Prism.Events.SubscriptionToken m_exportDataSectionLoadedSection;
        #endregion

        #region Fields       
        private bool m_refreshSelectedList = false;

        private Microsoft.Practices.Prism.Events.SubscriptionToken m_openEditDialogEventToken;

        private Microsoft.Practices.Prism.Events.SubscriptionToken m_exportSaveTypeChangedEventToken;
        #endregion

        /// <summary>
        /// Replaced as a whole, not merged, when ThermalProfleDataAvailableEvent delivers rows, and
        /// emptied when a new multi-plate model is applied.
        /// </summary>
        private ObservableCollection<ThermalProfileExportData> m_thermalProfileDataCollection = new ObservableCollection<ThermalProfileExportData>();
        private ObservableCollection<ThermalProfileExportData> m_selectedThermalProfileDataCollection = new ObservableCollection<ThermalProfileExportData>();
        /// <summary>
        /// Scratch list reused on every export that has a selection. The ExportData that is
        /// published keeps a reference to this same instance, which the next such export clears and
        /// refills.
        /// </summary>
        private ObservableCollection<ThermalProfileExportData> m_selectedRearrangeThermalProfileDataCollection = new ObservableCollection<ThermalProfileExportData>();
        private ObservableCollection<IColumnHeaderDataItem> m_columnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem>();
        /// <summary>
        /// Starts true so that the first section load requests data. It is cleared only when rows
        /// arrive.
        /// </summary>
        private bool m_isDataModified = true;

        [ImportingConstructor]
        public ThermalProfileDataExportViewModel(IEventAggregator eventAggregator,
                                   IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // The column set is fixed here, so it follows the value IsMultipleExperimentsType has
            // during construction.
            ColumnHeaderDataItems = GetPlateSetupColumns();

        }

        /// <summary>
        /// Invoked, when set, just before export rows are gathered.
        /// </summary>
        public System.Action RefreshSortedDataAction
        {
            get; set;
        }

        /// <summary>
        /// The column settings dialog event is ignored entirely unless this is set. It is invoked
        /// before visibility is copied to the page.
        /// </summary>
        public System.Action EditAction
        {
            get; set;
        }

        #region Public Properties
        public bool RefreshSelectedListRow
        {
            get { return m_refreshSelectedList; }
            // Unlike ThermalProfileDataCollection, this setter raises no change notification.
            set
            {
                if (m_refreshSelectedList == value)
                {
                    return;
                }

                m_refreshSelectedList = value;
            }
        }
        public ObservableCollection<ThermalProfileExportData> ThermalProfileDataCollection
        {
            get
            {
                return m_thermalProfileDataCollection;
            }
            set
            {
                if (m_thermalProfileDataCollection == value)
                {
                    return;
                }

                m_thermalProfileDataCollection = value;             
                RaisePropertyChanged(() => ThermalProfileDataCollection);
            }
        }
        public ObservableCollection<ThermalProfileExportData> SelectedThermalProfileDataCollection
        {
            get
            {
                return m_selectedThermalProfileDataCollection;
            }
            // The setter raises no change notification. GetExportDataAsObject reads whichever
            // collection is current.
            set
            {
                if (m_selectedThermalProfileDataCollection == value)
                {
                    return;
                }
                m_selectedThermalProfileDataCollection = value;

            }
        }

        public ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataItems
        {
            get
            {
                return m_columnHeaderDataItems;
            }

            set
            {
                if (value == m_columnHeaderDataItems)
                {
                    return;
                }
                m_columnHeaderDataItems = value;
                RaisePropertyChanged("ColumnHeaderDataItems");
            }
        }

        public ExportSaveType SelectedExportOutputType { get; set; }
        #endregion

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();           
            // Runs on the UI thread. It stores the delivered collection and clears
            // m_isDataModified, so later section loads do not ask again until something sets the
            // flag.
            m_getAnalysisResultData = m_eventAggregator.GetEvent<Infrastructure.ThermalProfleDataAvailableEvent>().Subscribe((n) => 
            {
                this.ThermalProfileDataCollection = n.Value.ThermalProfileDataCollection;
                m_isDataModified = false;
                this.RefreshSelectedListRow = true;
            }, Microsoft.Practices.Prism.Events.ThreadOption.UIThread, true, (n) => { return n.Key == Key; });

            // Uses PublisherThread, so the handler runs in the publisher's call and
            // ExportDataAvailableEvent is published before that Publish returns. Only requests for
            // this Key with page type TemperatureProfile are handled.
            m_exportData = m_eventAggregator.GetEvent<ExportDataEvent>().Subscribe((n) =>
            {
                if (RefreshSortedDataAction != null)
                {
                    RefreshSortedDataAction();
                }
                GetExportDataAsObject();
            }
            , Microsoft.Practices.Prism.Events.ThreadOption.PublisherThread, true, (n) => { return n.Key == Key && n.Value == PageType.TemperatureProfile; });

            // A request is made only while the data is marked modified. For example, two loads
            // with no filter change in between produce one request.
            m_exportDataSectionLoadedSection = m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Subscribe((n) => 
            {
                if (m_isDataModified)
                {
                    GetThermalProfileData();
                }
            }, Microsoft.Practices.Prism.Events.ThreadOption.UIThread, true, (n) => { return n == Key; });

            m_openEditDialogEventToken = m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Subscribe((n) =>
            {
                if (EditAction != null)
                {
                    EditAction();

                    // The PageData whose column configuration is updated in place to match this
                    // view's columns.
                    PageData selectedPage = n.Value.Value;
                    bool colSettingIsChanged = false;
                    foreach (var updatedCol in ColumnHeaderDataItems)
                    {
                        // For LIMS output, the bound and HTML fields (path index and plate name)
                        // are skipped and keep their existing page settings.
                        if (SelectedExportOutputType == ExportSaveType.LIMS)
                        {
                            if (updatedCol.TypeOfField == ColumnFieldType.BoundField ||
                                updatedCol.TypeOfField == ColumnFieldType.HTMLField)
                                continue;
                        }

                        // Matches by field type. If the page holds several entries with the same
                        // type, only the first is compared and updated.
                        var columnElement = selectedPage.ColumnConfigInfoCollection.Where(c => c.FieldType == updatedCol.TypeOfField).FirstOrDefault();
                        if (columnElement == null || columnElement.IsChecked != updatedCol.IsVisible)
                        {
                            // A column with no page entry gets a new one carrying its index and
                            // type, so the page records every column after one pass.
                            if (columnElement == null)
                            {
                                columnElement = new ColumnConfigInfo();
                                columnElement.ColumnIndex = updatedCol.Index;
                                columnElement.FieldType = updatedCol.TypeOfField; 
                                selectedPage.ColumnConfigInfoCollection.Add(columnElement);
                            }

                            columnElement.IsChecked = updatedCol.IsVisible;
                            colSettingIsChanged = true;
                        }                        
                    }

                    // The page is notified only when at least one entry was added or changed its
                    // checked state.
                    if (colSettingIsChanged)
                    {
                        n.Value.Value.OnColumnSettingChanged();
                    }
                }
            }, Microsoft.Practices.Prism.Events.ThreadOption.UIThread, true, (n) =>
            {
                // Only handled for this view's Key, the ThermalProfile module and the
                // TemperatureProfile page type. Every other combination returns false.
                if (n.Key == Key)
                {
                    var col = n.Value;

                    if (col.Key == ResultsModule.Export)
                    {
                        return n.Value.Value.PageType == PageType.TemperatureProfile;
                    }
                }

                return false;
            });

            m_exportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Subscribe((n) =>
            {
                // Raising a change for the same column collection makes bindings read the columns
                // again under the new save type.
                SelectedExportOutputType = n.Value;
                RaisePropertyChanged("ColumnHeaderDataItems");

            }, Microsoft.Practices.Prism.Events.ThreadOption.UIThread, true, (n) => { return n.Key == Key; });
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Runs the base unsubscription first. It returns early when there is no aggregator,
            // and in that case the filter handler is not detached either.
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null)
            {
                return;
            }

            // Detaches the filter handler from the current model before the tokens are released.
            UnsubscribeEvents();

            // Each token is nulled after it is unsubscribed, so calling this method a second time
            // does nothing for that token.
            if (m_getAnalysisResultData != null)
            {
                m_eventAggregator.GetEvent<Infrastructure.ThermalProfleDataAvailableEvent>().Unsubscribe(m_getAnalysisResultData);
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

            if ((m_eventAggregator != null) && (m_exportSaveTypeChangedEventToken != null))
            {
                m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Unsubscribe(m_exportSaveTypeChangedEventToken);
                m_exportSaveTypeChangedEventToken = null;
            }
        }

        /// <summary>
        /// Detaches from the outgoing model's filter before the model is replaced, so its filter
        /// changes no longer set the flag.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();
            this.UnsubscribeEvents();
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();
            // Clears the old rows. The flag is set afterwards so the next section load requests
            // rows for the new model.
            ThermalProfileDataCollection.Clear();

            // The filter handler is attached only for multiple-experiment views and only when the
            // whole model chain is present.
            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
            }

            m_isDataModified = true;
        }

        /// <summary>
        /// Runs only on the first cleanup that has isCleaning true. It calls the base
        /// unsubscription directly, so this class's override, which releases its own tokens, does
        /// not run from here.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning == true)
                {
                    base.UnsubscribeEventAggregatorEvents();
                    UnsubscribeEvents();
                }
            }                        

            base.Cleanup(isCleaning);
        }

        /// <summary>
        /// Any filter change marks the rows stale, and they are fetched again at the next section
        /// load.
        /// </summary>
        void FilterModel_FilterChanged(object sender, Model.Analysis.FilterChangedEventArgs e)
        {
            m_isDataModified = true;
        }

        /// <summary>
        /// Removing the handler when it is not attached does nothing, so this can be called more
        /// than once.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
            }
        }

        /// <summary>
        /// Builds the columns in a fixed order and then numbers them. In a multiple-experiment view
        /// PathIndex is 0, PlateName is 1 and TemperatureStep is 9. Otherwise Segment is 0 and
        /// TemperatureStep is 7.
        /// </summary>
        private ObservableCollection<IColumnHeaderDataItem> GetPlateSetupColumns()
        {
            var columnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem>();
            if (IsMultipleExperimentsType)
            {
                columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(PATH_INDEX), PropertyField = PATH_INDEX, ShowByDefault = true, TypeOfField = ColumnFieldType.BoundField });
                columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(PLATE_NAME), PropertyField = PLATE_NAME, ShowByDefault = true, TypeOfField = ColumnFieldType.HTMLField });
            }
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(SEGMENT), PropertyField = SEGMENT, ShowByDefault = true, TypeOfField = ColumnFieldType.Segment });   
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(PLATEAU), PropertyField = PLATEAU, ShowByDefault = true, TypeOfField = ColumnFieldType.Plateau });
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(TEMPERATURE), PropertyField = TEMPERATURE, ShowByDefault = true, TypeOfField = ColumnFieldType.Temperature });   
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(DURATION), PropertyField = DURATION, ShowByDefault = true, TypeOfField = ColumnFieldType.Duration });
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.ThermalProfileCycles, PropertyField = CYCLES, ShowByDefault = true, TypeOfField = ColumnFieldType.Cycles });         
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(DATA_MARKER), PropertyField = DATA_MARKER, ShowByDefault = true, TypeOfField = ColumnFieldType.DataMarker });
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(TIMESTEP), PropertyField = TIMESTEP, ShowByDefault = true, TypeOfField = ColumnFieldType.TimeStep });
            columnHeaderDataItems.Add(new ColumnOption { Name = LocalizationManager.GetLocalizedString(TEMPERATURESTEP), PropertyField = TEMPERATURESTEP, ShowByDefault = true, TypeOfField = ColumnFieldType.TemperatureStep });

            int i = 0;
            foreach (var columnItem in columnHeaderDataItems)
            {
                // Every column starts visible, matching ShowByDefault, which is true for all of
                // them.
                columnItem.IsVisible = true; //ColumnOption use this property to check on/off of column
                columnItem.Index = i++;
            }

            return columnHeaderDataItems;
        }

        private void GetExportDataAsObject()
        {
            try
            {
                var toExportdata = new ExportData();
                toExportdata.ColumnHeaderDataCollection = ColumnHeaderDataItems;
                // With a selection, the chosen rows are put in the order of the full collection.
                // For example, full [A, B, C] and selected [C, A] export [A, C]. The match uses
                // ==, and a row listed twice in the selection is added twice.
                if (SelectedThermalProfileDataCollection.Count != 0)
                {
                    m_selectedRearrangeThermalProfileDataCollection.Clear();
                    foreach (var resultItem in ThermalProfileDataCollection)
                    {
                        foreach (var selectedItem in SelectedThermalProfileDataCollection)
                        {
                            if (resultItem == selectedItem)
                            {
                                m_selectedRearrangeThermalProfileDataCollection.Add(resultItem);
                            }
                        }
                    }
                    toExportdata.ThermalProfileDataRowCollection = m_selectedRearrangeThermalProfileDataCollection;                    
                }
                else
                {
                    // An empty selection exports every row.
                    toExportdata.ThermalProfileDataRowCollection = ThermalProfileDataCollection;
                }
                
                toExportdata.PageType = PageType.TemperatureProfile;
                // The title is the experiment name, a separator, and the localized page type name.
                // For example, "Run1" gives "Run1 - " followed by the localized TemperatureProfile
                // text.
                toExportdata.Title = string.Format("{0} - {1}", m_experimentService.SelectedExperimentName, LocalizationManager.GetLocalizedString(toExportdata.PageType.ToString()));
                m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Publish(new KeyValuePair<string, ExportData>(Key, toExportdata));
            }
            catch (Exception e)
            {
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", e.Message, e.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Sends a request keyed by this view and carrying the thermal profile plot type. The rows
        /// come back through ThermalProfleDataAvailableEvent.
        /// </summary>
        public void GetThermalProfileData()
        {
            ThermalProfileExportData plot = new ThermalProfileExportData();
            plot.Plot = ModelNew.Generic.ChartSetting.Plots.ThermalProfilePlot;

            m_eventAggregator.GetEvent<GetThermalProfileDataEvent>().Publish(new KeyValuePair<string, ThermalProfileExportData>(Key, plot));
        }

        /// <summary>
        /// With settings present, each matching column takes its IsChecked value, and columns with
        /// no setting keep their current visibility. With an empty list, every column returns to
        /// ShowByDefault, which makes them all visible here.
        /// </summary>
        public void UpdateExportDataColumnSetting(ObservableCollection<ColumnConfigInfo> colSettingItems)
        {
            if (colSettingItems.Count > 0)
            {
                foreach (var colOp in colSettingItems)
                {
                    // Settings whose field type matches no column are ignored.
                    var column = ColumnHeaderDataItems.Where(c => c.TypeOfField == colOp.FieldType).FirstOrDefault();
                    if (column != null)
                    {
                        column.IsVisible = colOp.IsChecked;
                    }
                }
            }
            else
            {
                foreach (var column in ColumnHeaderDataItems)
                {
                    column.IsVisible = column.ShowByDefault;
                }
            }
            // Raised in both branches, so bindings read the visibility again even though the
            // collection instance is unchanged.
            RaisePropertyChanged("ColumnHeaderDataItems");
        }
    }
}
