/*
 * Loads the system audit log once, when the view model is built, and offers it for display,
 * printing and export to Excel. The constructor takes the SystemAuditor from the audit trail
 * service. InitializeVM then reads its logs into SystemLog and, when the experiment service also
 * offers database details, builds the database string shown with the log. The print and export
 * commands are created on first access and are enabled only while SystemLog holds at least one
 * entry. Errors from either action are passed to OnShowErrorMessage instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using Agilent.AriaMx.Localization;
using Telerik.Reporting.Processing;
using Agilent.AriaMx.CommonControls;


namespace Agilent.AriaMx.Module.AuditTrail
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class SystemLogViewModel : QPCRViewModelBase
    {
        //---------------------------------------- private member variables --------------------------------
        private readonly SystemAuditor          r_systemAuditor;
        /// <summary>
        /// Assigned only in InitializeVM; the setter raises a change notification only when a
        /// different list is assigned.
        /// </summary>
        private IList<LogResult>                m_systemLog;

        private DelegateCommand                 m_printCommand;
        private DelegateCommand                 m_exportToExcelCommand;
        //--------------------------------------------------------------------------------------------------
        public IExcel ExcelService { get; private set; }
        /// <summary>
        /// Stays null when the experiment service has no database details, so DoPrintLog then
        /// prints the label alone.
        /// </summary>
        public string DatabaseDetailsString { get;private set; }

        public IList<LogResult> SystemLog
        {
            get { return m_systemLog; }
            private set
            {
                if (m_systemLog != value)
                {
                    m_systemLog = value;
                    RaisePropertyChanged(() => SystemLog);
                }
            }
        }

        public DelegateCommand PrintCommand
        {
            get
            {
                // Built on first access so the instance keeps a single command, with CanPrintLog
                // deciding whether it can run.
                if (null == m_printCommand)
                {
                    m_printCommand = new DelegateCommand(DoPrintLog, CanPrintLog);
                }

                return m_printCommand;
            }
        }

        public DelegateCommand ExportToExcelCommand
        {
            get
            {
                if (null == m_exportToExcelCommand)
                {
                    m_exportToExcelCommand = new DelegateCommand(DoExportToExcel, CanExportToExcel);
                }

                return m_exportToExcelCommand;
            }
        }
        //--------------------------------------------------------------------------------------------------

        [ImportingConstructor]
        public SystemLogViewModel(IAuditTrailService auditTrailService, IEventAggregator eventAggregator, IExperimentService experimentService, IExcel excelService) :
                                  base(eventAggregator, experimentService)
        {
            r_systemAuditor = auditTrailService.SystemAuditorInstance as SystemAuditor;
            this.ExcelService = excelService;
            InitializeVM();
        }
        //--------------------------------------------------------------------------------------------------
        private void InitializeVM()
        {
            // The log is fetched only here; nothing in this class refreshes SystemLog later.
            SystemLog = r_systemAuditor.GetSystemLogs();

            IExtendedExperimentService service = m_experimentService as IExtendedExperimentService;

            if (null != service)
            {
                // For host H and database D the string is H\D.
                DatabaseDetailsString = service.DatabaseInfo.Host + @"\" + service.DatabaseInfo.DatabaseName;
            }
        }
        //-------------------------------------------------------------------------------------------------
        private void DoPrintLog()
        {
            try
            {
                // The header texts come from LocalizationManager, and the date is the moment of
                // printing.
                SystemLogPrintSchema schema = new SystemLogPrintSchema();
                schema.MainHeader = LocalizationManager.Title;
                // The format gives day, abbreviated month name and four-digit year, two spaces,
                // then 24-hour time with seconds, using US English month names.
                schema.Date = LocalizationManager.DateWithColon + DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                schema.DatabaseDetail = LocalizationManager.DataBaseWithColon + this.DatabaseDetailsString;
                schema.SystemLogSummaryHeader = LocalizationManager.SystemLogSummary;
                schema.SystemLogDataTable = PopulateSystemLogTable();

                ReportProcessor reportProcessor = new ReportProcessor();
                reportProcessor.PrintReport(schema, null);
            }
            catch (Exception ex)
            {
                // Shows error to user
                OnShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Same rule as CanExportToExcel: a null or empty log disables the command.
        /// </summary>
        private bool CanPrintLog()
        {
            if (null != SystemLog &&
                 0 < SystemLog.Count)
                return true;
            else
                return false;
        }

        private void DoExportToExcel()
        {
            try
            {
                if (null != ExcelService)
                {
                    // The worksheet count is reset and set to one before a new Excel instance is
                    // created, so this export fills only the sheet at index 1 below.
                    ExcelService.ResetWorkSheetAmount();
                    ExcelService.ReportWorkSheetQuantity(1);
                    ExcelService.CreateNewInstance(true);

                    // The sytem Log worksheet
                    List<int> textFormatColumns = new List<int>();
                    WorkSheetData systemLogWorkSheetData = new WorkSheetData
                    {
                        Title = LocalizationManager.SystemLogs,
                        WorkSheetIndex = 1,
                        Data = ConvertSystemLogToObjectArray(ref textFormatColumns)
                    };
                    // Data is null when the log is null or empty, and then nothing is sent to
                    // Excel.
                    if (null != systemLogWorkSheetData.Data)
                    {
                        ExcelService.SendToWorkSheet(systemLogWorkSheetData, false, textFormatColumns);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows error to user
                OnShowErrorMessage(ex.Message);
            }
        }

        private bool CanExportToExcel()
        {
            if (null != SystemLog &&
                 0 < SystemLog.Count)
                return true;
            else
                return false;

        }


        private object[,] ConvertSystemLogToObjectArray(ref List<int> textFormatColumns)
        {
            object[,] data = null;

            if (null != SystemLog && 0 < SystemLog.Count)
            {
                // One header row plus one row per entry, in four columns; three entries give a 4
                // by 4 array with the headers in row 0.
                data = new object[SystemLog.Count+1, 4];

                // The timestamp column is handed to SendToWorkSheet as a text-format column; the
                // check keeps index 2 from being listed twice if the same list is passed in again.
                if (!textFormatColumns.Contains(2))
                {   textFormatColumns.Add(2); // column index starting from 0.  2 <== date column                  
                }

                data[0, 0] = LocalizationManager.UserFullNameHeader;
                data[0, 1] = LocalizationManager.UserNameHeader;
                data[0, 2] = LocalizationManager.TimeStamp;
                data[0, 3] = LocalizationManager.Description;

                int index = 1;

                foreach (LogResult log in SystemLog)
                {
                    data[index, 0] = log.UserFullName;
                    data[index, 1] = log.Username;
                    // Timestamps are written as US English strings, and an entry without a
                    // timestamp gets an empty cell.
                    data[index, 2] = log.Timestamp.HasValue ? log.Timestamp.Value.ToString(LocalizationManager.EnUSCulture) : string.Empty ;
                    data[index, 3] = log.Description;
                    index++;
                }
            }

            return data;
        }

        /// <summary>
        /// Columns are created by name alone, so they hold strings; unlike the Excel export, the
        /// column names are fixed and the timestamp gets no explicit formatting.
        /// </summary>
        private DataTable PopulateSystemLogTable()
        {
            DataTable table = new DataTable();

            table.Columns.AddRange(new DataColumn[]
                {   new DataColumn("FullName"),
                    new DataColumn("UserName"),
                    new DataColumn("TimeStamp"),
                    new DataColumn("Description")
                }
                                  );

            // Reads the field directly; any exception while building the table is caught in
            // DoPrintLog and its message shown.
            foreach (LogResult log in m_systemLog)
            {
                DataRow row = table.NewRow();
                row.ItemArray = new object[] { log.UserFullName,  log.Username, log.Timestamp, log.Description};
                table.Rows.Add(row);
            }

            return table;
        }

        
    }
}
