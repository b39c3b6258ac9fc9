/*
 * Backs the audit log view: it loads experiments and their snapshots from the database into a flat
 * list for a tree grid, and shows the audit entries of the node the user selects. A selection
 * flows through SelectedNode, SetSelectedExperiment, SelectedExperiment and SelectedTimeStamp.
 * Choosing an experiment fetches all its logs once into m_allAuditLogs, and choosing a snapshot
 * filters that cache by timestamp and resolves the snapshot's base. AuditLog holds what is
 * displayed, and both printing (through a Telerik report) and Excel export read from it. Search
 * marks matches among the owner nodes and sets a message when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.AuditTrail;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using System.Data;

namespace Agilent.AriaMx.Module.AuditTrail
{
    /// <summary>
    /// Viewmodel for audit log
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AuditLogViewModel : QPCRViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Held as the concrete AuditTrailService because GetExperimentsFromDatabase and
        /// GetExperimentAuditLogs are internal members of that class; the 'as' cast in the
        /// constructor leaves this null for any other IAuditTrailService implementation.
        /// </summary>
        readonly AuditTrailService r_auditTrailService;

        private IList<LogResult> m_auditLogs;
        /// <summary>
        /// Cache of every log of the selected experiment, filled by FetchAuditLogs;
        /// FilterBySelectedDateTime reads it to narrow AuditLog to one snapshot without going back
        /// to storage.
        /// </summary>
        private IList<LogResult> m_allAuditLogs;
        private ObservableCollection<FlatDataInfo<ExperimentDataInfo>> m_experimentInfoCol;
        /// <summary>
        /// Root nodes handed back alongside the flat list in InitializeVM; SetSelectedExperiment
        /// walks their children to find a snapshot's experiment, and Search runs over them.
        /// </summary>
        private List<HierarchicalDataInfo<ExperimentDataInfo>> m_ownerNodes;        
        private FlatDataInfo <ExperimentDataInfo> m_selectedNode;
        private HierarchicalDataInfo<ExperimentDataInfo> m_selectedExperiment;
        private HierarchicalDataInfo<ExperimentDataInfo> m_selectedTimeStamp;
        private DelegateCommand m_printCommand;
        private DelegateCommand m_exportToExcelCommand;
        private bool m_showDateColumn;
        private string m_baseExperiment;
        private bool m_showZeroResultSearchmessage;
        private string m_searchMessage;
        /// <summary>
        /// Snapshot that the selected snapshot names as its base, set by GetBaseExperiment and null
        /// when there is none; printing and export read its date from here.
        /// </summary>
        private HierarchicalDataInfo<ExperimentDataInfo> m_baseExperimentSnapshot;

        #endregion Private fields

        #region IExporter imports

        /// <summary>
        /// Callback set by the view; ShowDateColumn invokes it with the new value each time the
        /// flag changes.
        /// </summary>
        public Action<bool> DateColumnVisiblityAction { set; get; }

        /// <summary>
        /// Excel service
        /// </summary>
        public IExcel ExcelService {private set; get;}

        #endregion

        /// <summary>
        /// Host and database name joined by a backslash, set in InitializeVM only when the
        /// experiment service is an IExtendedExperimentService, otherwise left null; it is printed
        /// in the report header.
        /// </summary>
        public string DatabaseDetailsString { private set; get; }

        #region Property
        /// <summary>
        /// Gets or sets the flat list of experiments and snapshots
        /// </summary>
        public ObservableCollection<FlatDataInfo<ExperimentDataInfo>> ExperimentInfoCollection
        {
            get
            {
                return m_experimentInfoCol;
            }
            set
            {
                m_experimentInfoCol = value;
                RaisePropertyChanged(() => ExperimentInfoCollection);
            }
        }

        /// <summary>
        /// Gets the displayed audit log entries
        /// </summary>
        public IList<LogResult> AuditLog
        {
            get
            {
                return m_auditLogs;
            }
            private set
            {
                if (m_auditLogs != value)
                {
                    m_auditLogs = value;
                    RaisePropertyChanged(() => AuditLog);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected node in the experiment list
        /// </summary>
        public FlatDataInfo<ExperimentDataInfo> SelectedNode
        {
            get
            {
                return m_selectedNode;
            }
            set
            {
                // Reassigning the same node does nothing, so the selection chain and the log fetch
                // run only on a real change.
                if (m_selectedNode != value)
                {
                    m_selectedNode = value;
                    SetSelectedExperiment();              
                }
            }
        }          

        /// <summary>
        /// Gets or sets the selected experiment node
        /// </summary>
        HierarchicalDataInfo<ExperimentDataInfo> SelectedExperiment
        {
            get
            {
                return m_selectedExperiment;
            }
            // There is no equality check here, so assigning the same experiment again reloads its
            // logs from storage.
            set
            {
                m_selectedExperiment = value;
                // Clearing the snapshot must come before FetchAuditLogs: if it were cleared
                // afterwards, the timestamp setter would run FilterBySelectedDateTime and reset
                // AuditLog to null, wiping the list just fetched. When the timestamp is already
                // null its setter does nothing.
                SelectedTimeStamp = null;
                FetchAuditLogs();
                RaisePropertyChanged(() => SelectedExperiment);
                // Print and export are enabled only while an experiment is selected, so their
                // state is refreshed on every change.
                PrintCommand.RaiseCanExecuteChanged();
                ExportToExcelCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected snapshot node
        /// </summary>
        HierarchicalDataInfo<ExperimentDataInfo> SelectedTimeStamp
        {
            get
            {
                return m_selectedTimeStamp;
            }
            set
            {
                if (m_selectedTimeStamp != value)
                {
                    m_selectedTimeStamp = value;     
                    // Relies on m_allAuditLogs already holding this snapshot's experiment;
                    // SetSelectedExperiment sets the experiment before the timestamp to guarantee
                    // that.
                    FilterBySelectedDateTime();
                    GetBaseExperiment();
                    RaisePropertyChanged(() => SelectedTimeStamp);
                }
            }
        }

        /// <summary>
        /// Finds the base snapshot of the selected snapshot among the children of
        /// SelectedExperiment and publishes its name and date as BaseExperiment, or an empty string
        /// when no snapshot is selected or it names no base.
        /// </summary>
        void GetBaseExperiment()
        {
            string name = string.Empty;
            m_baseExperimentSnapshot = null;
            if (SelectedTimeStamp != null && !string.IsNullOrEmpty(SelectedTimeStamp.Data.ComplianceExperimentInfo.BaseExperimentDataId))
            {
                // Single requires exactly one child with the matching ExperimentDataId and throws
                // if there are none or several.
                m_baseExperimentSnapshot = SelectedExperiment.Children.Single(n => n.Data.ComplianceExperimentInfo.ExperimentDataId == SelectedTimeStamp.Data.ComplianceExperimentInfo.BaseExperimentDataId);
                if (m_baseExperimentSnapshot != null)
                {
                    // The text is the experiment name, one space, then the snapshot date in the
                    // en-US culture's default date and time form.
                    name = String.Concat(m_baseExperimentSnapshot.Data.ComplianceExperimentInfo.ExperimentName, " ", m_baseExperimentSnapshot.Data.ComplianceExperimentInfo.Date.ToString(LocalizationManager.EnUSCulture));
                }
            }
            BaseExperiment = name;
        }

        /// <summary>
        /// Command to print log
        /// </summary>
        public DelegateCommand PrintCommand
        {
            get
            {
                // Created on first access; CanPrintLog gates it on SelectedExperiment, and the
                // SelectedExperiment setter re-evaluates that.
                return m_printCommand ?? (m_printCommand = new DelegateCommand(DoPrintLog, CanPrintLog));
            }
        }


        /// <summary>
        /// Command to export to excel
        /// </summary>
        public DelegateCommand ExportToExcelCommand
        {
            get
            {
                return m_exportToExcelCommand ?? (m_exportToExcelCommand = new DelegateCommand(DoExportToExcel, CanExportToExcel));
            }
        }

        /// <summary>
        /// Gets or sets date column's visibility
        /// </summary>
        public bool ShowDateColumn
        {
            get { return m_showDateColumn; }
            set
            {
                if (m_showDateColumn != value)
                {
                    m_showDateColumn = value;
                    RaisePropertyChanged(() => ShowDateColumn);
                    // The view is told through this callback in addition to the property-changed
                    // notification; nothing is called if no view has set it.
                    if (DateColumnVisiblityAction != null)
                        DateColumnVisiblityAction(m_showDateColumn);
                }
            }

        }

        /// <summary>
        /// Gets base experiment name
        /// </summary>
        public string BaseExperiment
        {
            get { return m_baseExperiment; }
            set
            {
                if (m_baseExperiment != value)
                {
                    m_baseExperiment = value;
                    RaisePropertyChanged(() => BaseExperiment);
                }
            }
        }

        /// <summary>
        /// Gets or sets flag if to display zero result search message.
        /// </summary>
        public bool ShowSearchMessage
        {
            get { return m_showZeroResultSearchmessage; }
            set
            {
                if (m_showZeroResultSearchmessage != value)
                {
                    m_showZeroResultSearchmessage = value;
                    RaisePropertyChanged(() => ShowSearchMessage);
                }
            }
        }

        /// <summary>
        /// Gets the search message
        /// </summary>
        public string SearchMessage
        {
            get { return m_searchMessage; }
            set
            {
                if (m_searchMessage != value)
                {
                    m_searchMessage = value;
                    RaisePropertyChanged(() => SearchMessage);
                }
            }
        }
        #endregion Property

        #region Constructors

        /// <summary>
        /// Initializes a new instance of AuditLogViewModel and imports experiment information service
        /// </summary>
        [ImportingConstructor]
        public AuditLogViewModel(IAuditTrailService auditTrailService, IEventAggregator eventAggregator,IExperimentService experimentService, IExcel excelService)
            : base(eventAggregator, experimentService)
        {
            r_auditTrailService = auditTrailService as AuditTrailService;
            ExcelService = excelService;
            // InitializeVM needs r_auditTrailService, so it runs only after that field is
            // assigned.
            InitializeVM();
        }
        #endregion

        #region Private functions
        void InitializeVM()
        {
            // Loads every experiment from the database once; the helper returns the flat list for
            // the grid and hands back the hierarchical owner nodes through the out parameter.
            ExperimentInfoCollection = HierarchicalExperimentDataGridHelper.GetFlatDataInfoList(r_auditTrailService.GetExperimentsFromDatabase(), out m_ownerNodes);
            var databaseService = m_experimentService as IExtendedExperimentService;
            if (databaseService != null)
            {
                DatabaseDetailsString = string.Concat(databaseService.DatabaseInfo.Host, "\\", databaseService.DatabaseInfo.DatabaseName);
            }
        }

        void FilterBySelectedDateTime()
        {
            // Cleared first so that, with no snapshot selected, the list is empty rather than
            // showing the previous snapshot's entries.
            AuditLog = null;
            if (SelectedTimeStamp != null)
            {
                // Matches on exact equality of each log's timestamp with the snapshot's date.
                IEnumerable<LogResult> currentSnapshotLogs = m_allAuditLogs.Where(lg => lg.Timestamp == SelectedTimeStamp.Data.ComplianceExperimentInfo.Date);
                // A new list is assigned so that the AuditLog setter's reference check sees a
                // change and notifies the view.
                AuditLog = new List<LogResult>(currentSnapshotLogs);
            }
        }

        void FetchAuditLogs()
        {
            AuditLog = null;
            if (SelectedExperiment != null)
            {
                // The service keeps only logs that fall on one of this experiment's snapshots, so
                // the cache and the unfiltered view hold just those entries.
                m_allAuditLogs = r_auditTrailService.GetExperimentAuditLogs(SelectedExperiment);              
                // The cached list itself is shown, not a copy.
                AuditLog = m_allAuditLogs;              
            }
        }
        #endregion

        #region Printing
        void DoPrintLog()
        {
            try
            {
                AuditLogPrintSchema report = new AuditLogPrintSchema();
                report.MainHeader = LocalizationManager.Title;
                // The header date is the time of printing, not a snapshot date, in a fixed en-US
                // 'dd MMM yyyy  HH:mm:ss' form with two spaces before the time.
                report.Date = LocalizationManager.DateWithColon + DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                report.DatabaseDetail = LocalizationManager.DataBaseWithColon + DatabaseDetailsString;
                // The command is enabled only while SelectedExperiment is set, which this line
                // relies on.
                report.ExperimentNameField = SelectedExperiment.Data.Name;
                // The snapshot panel with its date and base date appears only when a single
                // snapshot is selected; the base date stays unset if the snapshot has no base.
                if (SelectedTimeStamp == null)
                {
                    report.IsSnapshotPanelVisible = false;                    
                }
                else
                {
                    report.IsSnapshotPanelVisible = true;

                    if (SelectedTimeStamp != null)
                    {
                        report.ExperimentDateField = SelectedTimeStamp.Data.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                    }

                    if (m_baseExperimentSnapshot != null)
                    {
                        report.BaseExperimentDateField = m_baseExperimentSnapshot.Data.ComplianceExperimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                    }
                }
                
                // The table is built from AuditLog, so the printout holds the same entries as the
                // view, filtered to the snapshot when one is selected.
                report.AuditLogDataTable = PopulateAuditLogTable();
                ReportProcessor repProcessor = new ReportProcessor();
                // Sends the report to printing through Telerik's ReportProcessor.
                repProcessor.PrintReport(report, null);
            }
            catch (Exception ex)
            {
                // Any failure while building or printing the report is shown to the user and
                // logged instead of propagating.
                this.OnShowErrorMessage(ex.Message);
                Logger.Log(ex);
            }
            
        }

        bool CanPrintLog()
        {
            if (SelectedExperiment == null)
                return false;
            return true;
        }

        #endregion
        #region Exporting
        void DoExportToExcel()
        {
            try
            {
                if (ExcelService != null)
                {
                    // The Excel service is reset and told a single worksheet follows before a new
                    // instance is created; WorkSheetIndex 1 below refers to that sheet.
                    ExcelService.ResetWorkSheetAmount();
                    ExcelService.ReportWorkSheetQuantity(1);
                    ExcelService.CreateNewInstance(true);
                    List<int> TextFormatColumns = new List<int>();
                    var workSheetData = new WorkSheetData
                    {
                        Title = LocalizationManager.AuditTrailLogs,
                        WorkSheetIndex = 1,
                        Data = ConvertAuditLogToObjectArray(ref TextFormatColumns)
                    };
                    // Data is null when AuditLog is null or empty, and then nothing is sent to the
                    // worksheet.
                    if (workSheetData.Data != null)
                    {
                        ExcelService.SendToWorkSheet(workSheetData, false, TextFormatColumns);
                    }
                }
            }
            catch (Exception ex)
            {
                // Export failures are likewise shown and logged, not rethrown.
                this.OnShowErrorMessage(ex.Message);
                Logger.Log(ex);
            }
        }

        bool CanExportToExcel()
        {
            if (SelectedExperiment == null)
                return false;
            return true;
        }

        /// <summary>
        /// Builds a grid of rows by 4 columns for the worksheet: rows 0 to 2 hold the experiment
        /// name, snapshot date and base snapshot date, row 3 stays empty, row 4 holds column
        /// headers and log entries start at row 5. It also records column indices 1 and 2 in
        /// textFormatColumns for the service to format as text.
        /// </summary>
        object[,] ConvertAuditLogToObjectArray(ref List<int> textFormatColumns)
        {
            object[,] arrayLog = null;

            if (AuditLog != null && AuditLog.Count > 0)
            {                
                const int rowExperimentName = 0;
                const int rowExperimentDate = 1;
                const int rowBaseExperimentDate = 2;
                const int rowTableHeader = 4;
                int rowData = 5;
                
                // Example: 3 entries give 3 + 5 = 8 rows, with the entries in rows 5, 6 and 7.
                int LogCount = AuditLog.Count + 5; //audit count + 5 header rows

                arrayLog = new object[LogCount, 4];
                arrayLog[rowExperimentName, 0] = LocalizationManager.ExperimentName;
                arrayLog[rowExperimentName, 1] = SelectedExperiment != null ? SelectedExperiment.Data.ComplianceExperimentInfo.ExperimentName : String.Empty;
                // Date and base-date rows are filled only for a snapshot; for a whole experiment
                // rows 1 and 2 stay null. The base date cell also stays null when the snapshot has
                // no base.
                if (SelectedTimeStamp != null)
                {
                    // The Contains checks keep each index in the list once, even if the caller's
                    // list already holds it.
                    if(!textFormatColumns.Contains(1))
                    textFormatColumns.Add(1);
                    arrayLog[rowExperimentDate, 0] = LocalizationManager.DateTime;
                    arrayLog[rowExperimentDate, 1] = SelectedTimeStamp.Data.ComplianceExperimentInfo.Date.ToString(LocalizationManager.EnUSCulture);
                    arrayLog[rowBaseExperimentDate, 0] = LocalizationManager.BaseExperimentLabel;
                    if (m_baseExperimentSnapshot != null)
                    {
                        arrayLog[rowBaseExperimentDate, 1] = m_baseExperimentSnapshot.Data.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                    }
                }
                if (!textFormatColumns.Contains(2))
                    textFormatColumns.Add(2);
                arrayLog[rowTableHeader, 0] = LocalizationManager.UserFullNameHeader;
                arrayLog[rowTableHeader, 1] = LocalizationManager.UserNameHeader;
                arrayLog[rowTableHeader, 2] = LocalizationManager.TimeStamp;
                arrayLog[rowTableHeader, 3] = LocalizationManager.Description;
                
                foreach (LogResult log in AuditLog)
                {
                    arrayLog[rowData, 0] = log.UserFullName;
                    arrayLog[rowData, 1] = log.Username;
                    // A missing timestamp becomes an empty cell; others use the en-US culture's
                    // default date and time text.
                    arrayLog[rowData, 2] = log.Timestamp != null ? log.Timestamp.Value.ToString(LocalizationManager.EnUSCulture) : String.Empty;
                    arrayLog[rowData, 3] = log.Description;
                    rowData++;
                }
            }
            return arrayLog;
        }
        #endregion
        #region Exporting

        DataTable PopulateAuditLogTable()
        {
            DataTable dataTable = new DataTable();            
            // The four columns mirror the export's data columns: full name, user name, timestamp
            // and description.
            dataTable.Columns.AddRange(new DataColumn[] { new DataColumn("FullName"), new DataColumn("UserName"), new DataColumn("TimeStamp"), new DataColumn("Description") });

            foreach (LogResult log in AuditLog)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow.ItemArray = new object[] { log.UserFullName, log.Username, log.Timestamp, log.Description };
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }
        #endregion Exporting
               
        /// <summary>
        /// The helper searches the owner nodes for the keyword and reports through resultFound
        /// whether anything matched.
        /// </summary>
        internal void Search(string searchKeyword)
        {
            bool resultFound;
            HierarchicalExperimentDataGridHelper.SearchExperiment(m_ownerNodes, searchKeyword, out resultFound);
            
            if (!resultFound)
            {
                SearchMessage = string.Format(LocalizationManager.ZeroSearchResultMessage, searchKeyword);
            }
            // The message is shown only when nothing matched; after a match it is hidden but keeps
            // its last text.
            ShowSearchMessage = !resultFound;
        }

        /// <summary>
        /// Maps the selected grid node onto the experiment and snapshot selection. Experiment-level
        /// nodes select the experiment and clear the snapshot; snapshot-level nodes make sure their
        /// parent experiment is selected and then select the snapshot; anything else, including
        /// null, clears the selection.
        /// </summary>
        void SetSelectedExperiment()
        {
            if (m_selectedNode != null && m_selectedNode.Link.Level == (int)CompliancExperimentLevel.OneLevel)
            {
                SelectedExperiment = m_selectedNode.Link;                
                ShowDateColumn = true;                
                return;
            }
            else if (m_selectedNode != null && m_selectedNode.Link.Level == (int)CompliancExperimentLevel.TwoLevel)
            {
                {
                    var snapshot = m_selectedNode;
                    // The experiment is switched only when the snapshot belongs to a different
                    // one, so moving between snapshots of the same experiment does not refetch its
                    // logs.
                    if (SelectedExperiment == null || !SelectedExperiment.Data.ComplianceExperimentInfo.ExperimentId.Equals(snapshot.Link.Data.ComplianceExperimentInfo.ExperimentId))
                    {
                        HierarchicalDataInfo<ExperimentDataInfo> experimentLink = null;
                        foreach(HierarchicalDataInfo<ExperimentDataInfo> node in m_ownerNodes)
                        {
                            // Looks through each owner's children for the experiment node with the
                            // snapshot's ExperimentId, stopping at the first owner that has it; if
                            // none matches, SelectedExperiment becomes null.
                            experimentLink = node.Children.FirstOrDefault(n => n.Data.ComplianceExperimentInfo.ExperimentId == snapshot.Data.ComplianceExperimentInfo.ExperimentId);
                            if (experimentLink != null)
                            {
                                break;
                            }
                        }
                        SelectedExperiment = experimentLink;
                    }
                    // Set after the experiment so that the experiment setter, which clears the
                    // snapshot, cannot undo this selection, and so that m_allAuditLogs is loaded
                    // before filtering.
                    SelectedTimeStamp = snapshot.Link;                    
                }
                // A single snapshot's entries all share its timestamp, so the date column is
                // hidden; it is shown for a whole experiment.
                ShowDateColumn = false;
                return;
            }            
            SelectedExperiment = null;
            ShowDateColumn = true;
            return;

        }        
    }
}
