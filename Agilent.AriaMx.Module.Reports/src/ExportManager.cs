/*
 * Turns plate-run readings and report-page data into delimited text, CSV files, Excel workbooks or
 * two-dimensional object arrays. For run data, ExportInstrumentData gets each plate's readings as
 * a flat ExportElement list from GetDataToExport. WriteInstrumentData and GetExportDataAsString
 * write that list to CSV, starting numbered part files when a configured row limit is reached and
 * listing them in m_extCsvFiles. ExportToExcel then copies every CSV into one workbook as sheets,
 * saves it, deletes the CSVs and reopens the workbook in a visible Excel instance. Report pages
 * use GetExportDataAsString(ExportData, ...) for text or GetExportData for arrays, both choosing a
 * layout by PageType, and all number text goes through the shared static NumberFormatInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.PlateRun;
using C1.WPF.C1Chart;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using Agilent.AriaMx.ModelNew.PlateSetup;
using System.Text;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    ///     class ExportManager
    /// </summary>
    [Export(typeof(IExport))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExportManager : IExport
    {
        #region ..Constants..

        /// <summary>
        /// Constant variable for comma
        /// </summary>
        private const string COMMA = ",";

        /// <summary>
        /// The tab
        /// </summary>
        public const string TAB = "\t";
        /// <summary>
        /// The space
        /// </summary>
        public const string SPACE = " ";
        /// <summary>
        /// Constant variable for file seperator
        /// </summary>
        private const string FILE_SEPARATOR = @"\";

        /// <summary>
        /// The delimiter comma
        /// </summary>
        public const char DELIMITER_COMMA = ',';
        /// <summary>
        /// The delimiter semicolon
        /// </summary>
        public const char DELIMITER_SEMICOLON = ';';
        /// <summary>
        /// The delimiter tab
        /// </summary>
        public const char DELIMITER_TAB = '\t';
        /// <summary>
        /// The delimiter space
        /// </summary>
        public const char DELIMITER_SPACE = ' ';

        /// <summary>
        /// The ITE m_ SEPARATOR
        /// </summary>
        public const char ITEM_SEPARATOR = '|';

        /// <summary>
        /// The CSV_ fil e_ EXTENSION
        /// </summary>
        private const string CSV_FILE_EXTENSION = ".csv";
        /// <summary>
        /// The XLS_ fil e_ EXTENSION
        /// </summary>
        private const string XLS_FILE_EXTENSION = ".xls";
        /// <summary>
        /// The XL s2007_ fil e_ EXTENSION
        /// </summary>
        private const string XLS2007_FILE_EXTENSION = ".xlsx";
        /// <summary>
        /// The LOG_ SCAL e_ SUBSTITUTE
        /// </summary>
        private const string LOG_SCALE_SUBSTITUTE = "#N/A";
        /// <summary>
        /// The TX t_ fil e_ EXTENSION
        /// </summary>
        private const string TXT_FILE_EXTENSION = ".txt";
        /// <summary>
        /// The export instrument data
        /// </summary>
        private const string EXPORT_INSTRUMENT_DATA = "ExportInstrumentData()";
        /// <summary>
        /// The export to note
        /// </summary>
        private const string EXPORT_TO_NOTE = "ExportToNote()";
        /// <summary>
        /// The get export data as string
        /// </summary>
        private const string GET_EXPORT_DATA_AS_STRING = "GetExportDataAsString()";
        #endregion

        #region ..Variables..
        /// <summary>
        /// The m_instrument data
        /// </summary>
        private PlateRunInstrumentData m_instrumentData;
        /// <summary>
        /// The m_plate run screen set model
        /// </summary>
        private PlateSetupScreenModel m_plateRunScreenSetModel;
        /// <summary>
        /// The m_analysis model
        /// </summary>
        private AnalysisSettings m_analysisModel;
        /// <summary>
        /// The ext csv files
        /// </summary>
        private List<string> m_extCsvFiles;
        /// <summary>
        /// The m_export data elements
        /// </summary>
        private List<ExportElement> m_exportDataElements;
        /// <summary>
        /// The number format used for exported values
        /// </summary>
        private static NumberFormatInfo nfi = new NumberFormatInfo();
        #endregion

        #region ..Methods..

        /// <summary>
        /// Function triggered when export button on Run data screen is triggered
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">The multi plate run screen set model.</param>
        /// <param name="fileFullPathName">Full pathname of the file.</param>
        /// <param name="exportDestinationProgram">The export destination program.</param>
        /// <param name="exportDataGrouping">The export data grouping.</param>
        /// <param name="errorMessage">The error message.</param>
        public void ExportInstrumentData(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, string fileFullPathName, ExportDestinationProgram exportDestinationProgram, ExportDataGrouping exportDataGrouping, out string errorMessage)
        {
            // csvFiles gathers every CSV written during this call, in the order they later become
            // sheets. It is local, while m_extCsvFiles is rebuilt by each GetExportDataAsString
            // call, so the part-file names must be copied out right after each plate is written,
            // before the next plate overwrites them.
            List<string> csvFiles = new List<string>();
            errorMessage = string.Empty;
            try
            {
                // Each failure path below sets errorMessage to a localized text and returns
                // instead of throwing. The finally block at the end clears the per-export lists on
                // every exit, including the early returns.
                switch (exportDestinationProgram)
                {
                    case ExportDestinationProgram.MicrosoftExcel:
                        // The CSVs are only an intermediate step that ExportToExcel turns into a
                        // workbook, so the check for an installed Excel comes before any file is
                        // written; an empty component path means none was found.
                        if (string.IsNullOrEmpty(OfficeComponentsVersion.GetComponentPath(OfficeComponentsVersion.OfficeComponent.Excel)))
                        {
                            LogErrorMessage("Excel is not installed.", EXPORT_INSTRUMENT_DATA);
                            errorMessage = LocalizationManager.GetLocalizedString("NoExcelError");
                            return;
                        }

                        {
                            // The folder of this path is where the CSVs are written, so an empty
                            // path stops the export before any file is touched.
                            if (string.IsNullOrEmpty(fileFullPathName))
                            {
                                LogErrorMessage("fileFullPathName cannot be null", EXPORT_INSTRUMENT_DATA);
                                errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                                return;
                            }
                            var csvFile = string.Empty;
                            string csvFileName = string.Empty;
                            short csvFileNameDuplicateCount = 0;
                            var secondCsvFile = string.Empty;
                            var secondCsvFileName = string.Empty;
                            // One pass per plate. Each plate gives one CSV, or several when its
                            // readings go past the configured row limit for one file.
                            for (int plateIndex = 0; plateIndex < multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                            {
                                // The target workbook is removed at the start of every plate pass;
                                // ExportToExcel removes it again, after clearing its attributes,
                                // just before saving.
                                if (File.Exists(fileFullPathName))
                                {
                                    File.Delete(fileFullPathName);
                                }
                                // Kept in the field rather than a local so that the finally block
                                // can clear it whichever way the method exits.
                                m_exportDataElements = GetDataToExport(plateIndex, multiPlateRunScreenSetModel);
                                if (multiPlateRunScreenSetModel[plateIndex] == null || string.IsNullOrEmpty(multiPlateRunScreenSetModel[plateIndex].Name))
                                {
                                    LogErrorMessage("multiPlateRunScreenSetModel[plateIndex].Name cannot be null or empty", EXPORT_INSTRUMENT_DATA);
                                    errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                                    return;
                                }

                                // Worked example for the name rules below: a 30-character plate
                                // name is cut to its first 26 characters and gets "~1", giving 28
                                // characters. A short name such as "Plate" that already occurs
                                // anywhere inside a listed file name, for instance in
                                // "MyPlate.csv", becomes "Plate~1", then "Plate~2" if that is
                                // taken too.
                                csvFileName = multiPlateRunScreenSetModel[plateIndex].Name;
                                var csvBaseFileName = csvFileName.Length > 26 ? csvFileName.Substring(0, 26) : csvFileName;
                                //Export Run Data To Microsoft Excel Fails When Well Plate Has Same Name [Excel File Name > 31 Characters]
                                if (csvFileName.Length > 26 || csvFiles.Any(n => Path.GetFileName(n).IndexOf(csvFileName, StringComparison.OrdinalIgnoreCase) >= 0))
                                {
                                    // The counter restarts for every plate, so suffixes always
                                    // begin at 1; the loop tries 1, 2, 3 and so on until no listed
                                    // path contains the candidate, comparing case-insensitively
                                    // against the whole path.
                                    csvFileNameDuplicateCount = 0;
                                    do
                                    {
                                        csvFileNameDuplicateCount++;
                                        csvFileName = string.Format("{0}~{1}", csvBaseFileName, csvFileNameDuplicateCount);
                                    }
                                    while (csvFiles.Any(n => n.IndexOf(csvFileName, StringComparison.OrdinalIgnoreCase) >= 0));
                                }

                                // The CSV is written beside the target workbook and named after
                                // the plate, so the target folder must be writable.
                                csvFile = Path.Combine(Path.GetDirectoryName(fileFullPathName), string.Format("{0}{1}", csvFileName, CSV_FILE_EXTENSION));
                                // A leftover CSV with the same name is removed so this plate's
                                // data starts in an empty file.
                                if (File.Exists(csvFile))
                                {
                                    File.Delete(csvFile);
                                }
                                {
                                    // The Excel destination makes WriteInstrumentData use commas
                                    // between fields.
                                    WriteInstrumentData(exportDestinationProgram, exportDataGrouping, m_exportDataElements, csvFile, out errorMessage);
                                    // The export stops at the first plate that fails. CSVs already
                                    // written for earlier plates stay on disk, since only
                                    // ExportToExcel deletes them.
                                    if (!string.IsNullOrEmpty(errorMessage))
                                    {
                                        return;
                                    }
                                    // A non-empty m_extCsvFiles means this plate overflowed the
                                    // row limit. The first file is renamed with "_1" so the parts
                                    // read in order before its extra parts. Example: "Run.csv"
                                    // that overflowed twice becomes Run_1.csv, followed by
                                    // Run_2.csv and Run_3.csv from m_extCsvFiles.
                                    if (m_extCsvFiles != null && m_extCsvFiles.Count > 0)
                                    {
                                        secondCsvFile = string.Format("{0}_1{1}", Path.GetFileNameWithoutExtension(csvFile), Path.GetExtension(csvFile));
                                        secondCsvFileName = Path.Combine(Path.GetDirectoryName(csvFile), secondCsvFile);
                                        // File.Move throws when the destination already exists, so
                                        // an old "_1" file is deleted first.
                                        if (File.Exists(secondCsvFileName))
                                        {
                                            File.Delete(secondCsvFileName);
                                        }
                                        File.Move(csvFile, secondCsvFileName);
                                        csvFiles.Add(secondCsvFileName);
                                        foreach (var fileName in m_extCsvFiles)
                                        {
                                            csvFiles.Add(fileName);
                                        }
                                        // Skips the Add below, because the plain file name no
                                        // longer exists after the move.
                                        continue;
                                    }
                                    csvFiles.Add(csvFile);
                                }
                            }
                        }
                        // An empty list means no plate produced a file, for instance when
                        // PlateCount is zero, so there would be no sheets to build.
                        if (!csvFiles.Any())
                        {
                            LogErrorMessage("m_csvFiles cannot be empty", EXPORT_INSTRUMENT_DATA);
                            errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                            return;
                        }
                        // ExportToExcel merges the CSVs into one workbook at fileFullPathName,
                        // deletes them and shows the workbook; it reports every failure as false.
                        if (!ExportToExcel(csvFiles, fileFullPathName))
                        {
                            LogErrorMessage("isExportToExcel returned false", EXPORT_INSTRUMENT_DATA);
                            errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                            return;
                        }
                        break;
                    case ExportDestinationProgram.Notepad:
                        break;
                    case ExportDestinationProgram.CSV:
                        // One comma-separated file of the first plate's readings, opened with the
                        // program the system gives to .csv files.
                        m_exportDataElements = GetDataToExport(0, multiPlateRunScreenSetModel);
                        // MicrosoftExcel is passed only to get comma separators; the CSV is
                        // written straight to the chosen path.
                        WriteInstrumentData(ExportDestinationProgram.MicrosoftExcel, exportDataGrouping, m_exportDataElements, fileFullPathName, out errorMessage);
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            Process.Start(fileFullPathName);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends with the generic localized message; the details go only to
                // the temp log.
                Logger.LogToTemp(ex.ToString());
                errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
            }
            finally
            {
                // The part is shared, so these lists are cleared and dropped here so that the next
                // export on the same instance starts with no leftover rows or part-file names.
                if (m_exportDataElements != null)
                {
                    m_exportDataElements.Clear();
                    m_exportDataElements = null;
                }
                if (csvFiles != null)
                {
                    csvFiles.Clear();
                    csvFiles = null;
                }
                if (m_extCsvFiles != null)
                {
                    m_extCsvFiles.Clear();
                    m_extCsvFiles = null;
                }
            }
        }

        /// <summary>
        /// Gets the data to export.
        /// </summary>
        /// <param name="plateIndex">Index of the plate.</param>
        /// <param name="multiPlateRunScreenSetModel">The multi plate run screen set model.</param>
        /// <returns>List&lt;ExportElement&gt;.</returns>
        private List<ExportElement> GetDataToExport(int plateIndex, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            // The three fields hold this plate's models only for the duration of the walk below
            // and are set back to null before returning.
            m_instrumentData = (PlateRunInstrumentData)multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData;
            m_plateRunScreenSetModel = multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel;
            m_analysisModel = multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;
            var data = new List<ExportElement>();
            // Walks segment, segment element, well, path (dye), step and fluorescence reading,
            // producing one ExportElement for each reading; the order of the list follows the
            // order of these dictionary keys.
            foreach (int segmentKey in m_instrumentData.SegmentDataList.Keys)
            {
                var segment = m_instrumentData.SegmentDataList[segmentKey];
                foreach (int segmentElementKey in segment.SegmentElementData.Keys)
                {
                    var segmentElement = segment.SegmentElementData[segmentElementKey];
                    foreach (int wellKey in segmentElement.WellData.Keys)
                    {
                        var well = segmentElement.WellData[wellKey];
                        foreach (int pathKey in well.PathData.Keys)
                        {
                            var path = well.PathData[pathKey];
                            // A path holds either plateau or ramp/melt step data. Plateau wins
                            // when both have entries, and a path with neither leaves stepData null
                            // and adds no rows.
                            var segmentElementType = SegmentElement.Plateau;
                            IDictionary<int, StepData> stepData = null;
                            // The count checks only confirm the dictionaries being read are
                            // non-empty; the real choice is made by which step collection has
                            // entries.
                            if (path != null && segmentElement.WellData.Count > 0 && segmentElement.WellData[wellKey].PathData.Count > 0)
                            {
                                if (segmentElement.WellData[wellKey].PathData[pathKey].PlateauStepData.Count > 0)
                                {
                                    segmentElementType = SegmentElement.Plateau;
                                    stepData = path.PlateauStepData;
                                }
                                else if (segmentElement.WellData[wellKey].PathData[pathKey].RampMeltStepData.Count > 0)
                                {
                                    segmentElementType = SegmentElement.Ramp;
                                    stepData = path.RampMeltStepData;
                                }
                            }

                            // The dye name is looked up in the plate protocol by well key and path
                            // key; an empty name is not filtered here, but the writers later skip
                            // such readings.
                            if (stepData != null)
                            {
                                foreach (var stepKey in stepData.Keys)
                                {
                                    foreach (var fluorescenceKey in stepData[stepKey].FluorescentStepData.Keys)
                                    {
                                        // Dictionary keys are zero-based and are shifted by one
                                        // for display, except StepIndex, which keeps the raw key.
                                        // Example: segment key 0, well key 5, path key 1 and
                                        // fluorescence key 39 give Segment 1, Well 6, Dye 2, Cycle
                                        // 40.
                                        var element = new ExportElement
                                        {
                                            SegmentNumber = segmentKey + 1,
                                            SegmentElementNumber = segmentElementKey + 1,
                                            SegmentElementType = segmentElementType,
                                            WellIndex = wellKey + 1,
                                            DyeIndex = pathKey + 1,
                                            StepIndex = stepKey,

                                            DyeName = m_plateRunScreenSetModel.PlateProtocol[wellKey][pathKey].AssignedDyeName,

                                            CycleNumber = fluorescenceKey + 1,
                                            FluroscenceValue = stepData[stepKey].FluorescentStepData[fluorescenceKey].FluorescentValue,
                                            Temperature = stepData[stepKey].FluorescentStepData[fluorescenceKey].Temperature,
                                        };

                                        data.Add(element);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Releasing the fields keeps the run data from being held by the shared instance after
            // this call.
            m_instrumentData = null;
            m_plateRunScreenSetModel = null;
            m_analysisModel = null;
            return data;
        }

        /// <summary>
        /// Writes the instrument data.
        /// </summary>
        /// <param name="exportDestinationProgram">The export destination program.</param>
        /// <param name="grouping">The grouping.</param>
        /// <param name="exportDataElements">The export data elements.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="errorMessage">The error message.</param>
        private void WriteInstrumentData(ExportDestinationProgram exportDestinationProgram, ExportDataGrouping grouping, List<ExportElement> exportDataElements, string fileName, out string errorMessage)
        {
            // The destination only chooses the separator: comma for Excel, tab for Notepad. Any
            // other destination writes nothing and leaves errorMessage empty.
            try
            {
                errorMessage = string.Empty;
                switch (exportDestinationProgram)
                {
                    case ExportDestinationProgram.MicrosoftExcel:
                        GetExportDataAsString(exportDataElements, grouping, COMMA, fileName, out errorMessage);
                        break;
                    case ExportDestinationProgram.Notepad:
                        GetExportDataAsString(exportDataElements, grouping, TAB, fileName, out errorMessage);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the writer become the generic localized message, so callers only
                // need to test errorMessage.
                Logger.LogToTemp(ex.ToString());
                errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
            }
        }

        /// <summary>
        /// Gets the export data as string.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="grouping">The grouping.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="errorMessage">The error message.</param>
        private void GetExportDataAsString(List<ExportElement> elements, ExportDataGrouping grouping, string separator, string filename, out string errorMessage)
        {
            // keyCount counts readings written to the current file and dataRowCount counts the
            // extra rows it costs, such as the header or block titles. After a split they restart
            // at dataRowMinCount (1) and filenameMinCount (0). filenameCount starts at 1 because
            // the given file is the first part, so the first extra part is numbered 2.
            errorMessage = string.Empty;
            StringBuilder sb = new StringBuilder();
            StreamWriter streamWriter = null;
            int keyCount = 0;
            short dataRowCount = 0;
            short dataRowMinCount = 1;
            short filenameCount = 1;
            short filenameMinCount = 0;
            var firstCsvFilename = string.Empty;
            try
            {
                // Opened with append false, so any content already in the file is replaced.
                // m_extCsvFiles is recreated here so it lists only the parts of this call, which
                // ExportInstrumentData reads right afterwards.
                streamWriter = new StreamWriter(filename, false);
                m_extCsvFiles = new List<string>();
                // The row limit comes from configuration and applies to each file separately.
                var maximumRowsAllowedPerSheet = ApplicationConfigurations.ExportMaximumRows;
                int maxRows = 0;
                switch (grouping)
                {
                    case ExportDataGrouping.ByPlate:
                    case ExportDataGrouping.ByColumns:
                        // The flat layout: one fixed header line, then one line per reading from
                        // GetExportElementString.
                        streamWriter.WriteLine(GetDefaultHeader(separator));
                        dataRowCount++;
                        foreach (var element in elements)
                        {
                            // Readings without a dye name are neither written nor counted toward
                            // the limit.
                            if (string.IsNullOrEmpty(element.DyeName))
                            {
                                continue;
                            }
                            keyCount++;
                            // Example with a limit of 1000: the header counts as one row, so
                            // maxRows is 999 and the 1000th reading goes past it. That reading
                            // then starts file name_2 with keyCount 1 and dataRowCount 0, so the
                            // new file takes up to 1000 readings and has no header line.
                            maxRows = maximumRowsAllowedPerSheet - dataRowCount;
                            if (keyCount > maxRows)
                            {
                                dataRowCount = filenameMinCount;
                                keyCount = dataRowMinCount;
                                filenameCount++;
                                // The helper closes the current writer before opening the next
                                // part and returns null on any failure, which ends the export with
                                // the generic message.
                                streamWriter = CreateNewExtendedCsvStreamWriter(streamWriter, filename, filenameCount);
                                if (streamWriter == null)
                                {
                                    LogErrorMessage("m_streamWriter cannot be empty", GET_EXPORT_DATA_AS_STRING);
                                    errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                                    return;
                                }
                            }
                            streamWriter.WriteLine(GetExportElementString(element, separator));
                        }
                        break;
                    case ExportDataGrouping.ByWellByElement:
                    case ExportDataGrouping.ByWells:

                        // Readings are grouped by well, then element type, then segment number,
                        // and each group is split again by dye name; every dye group becomes one
                        // block with its own two title lines.
                        var segmentGroupByWellAndSegmentElementType = elements.GroupByMany(p => p.WellIndex, p => p.SegmentElementType, p => p.SegmentNumber);

                        // True means the next dye group still owes its title lines; it is set back
                        // to true after each group is written.
                        bool isHeaderPrinted = true;
                        if (segmentGroupByWellAndSegmentElementType != null)
                        {
                            foreach (var groupByWellAndSegmentElementType in segmentGroupByWellAndSegmentElementType)
                            {
                                IEnumerable<ExportElement> expElements = groupByWellAndSegmentElementType.Items.OfType<ExportElement>();
                                var segmentGroupByDyeName = expElements.GroupByMany(p => p.DyeName);
                                foreach (var dyeNameItem in segmentGroupByDyeName)
                                {
                                    // Each dye block adds one to dataRowCount, and the limit below
                                    // subtracts two rows per block for its two title lines.
                                    dataRowCount++;
                                    foreach (ExportElement item in dyeNameItem.Items)
                                    {
                                        if (string.IsNullOrEmpty(item.DyeName))
                                        {
                                            continue;
                                        }
                                        keyCount++;
                                        // Example with a limit of 1000: after three blocks
                                        // dataRowCount is 3, so 994 readings fit before a new part
                                        // starts. A split in the middle of a block carries on in
                                        // the new file without repeating that block's titles.
                                        maxRows = maximumRowsAllowedPerSheet - dataRowCount * 2;
                                        if (keyCount > maxRows)
                                        {
                                            dataRowCount = filenameMinCount;
                                            keyCount = dataRowMinCount;
                                            filenameCount++;
                                            streamWriter = CreateNewExtendedCsvStreamWriter(streamWriter, filename, filenameCount);
                                            if (streamWriter == null)
                                            {
                                                LogErrorMessage("m_streamWriter cannot be empty", GET_EXPORT_DATA_AS_STRING);
                                                errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                                                return;
                                            }
                                        }

                                        // The title lines are built in one buffer and written with
                                        // one WriteLine: segment, element type, element number,
                                        // well and dye on the first line, then the column titles
                                        // shifted one separator to the right.
                                        if (isHeaderPrinted)
                                        {
                                            sb.Clear();
                                            sb.AppendFormat("{0}{1}{2}", LocalizationManager.Segment, SPACE, item.SegmentNumber);
                                            sb.AppendFormat("{0}{1}{2}", SPACE, item.SegmentElementType, SPACE);
                                            sb.AppendFormat("{0}{1}{2}", SPACE, item.SegmentElementNumber, SPACE);
                                            sb.AppendFormat("{0}{1}{2}{3}", LocalizationManager.Well, SPACE, item.WellIndex, SPACE);
                                            sb.AppendFormat("{0}{1}{2}", SPACE, item.DyeName, separator);
                                            sb.AppendFormat("{0}{1}", Environment.NewLine, separator);
                                            sb.AppendFormat("{0}#{1}", LocalizationManager.ThermalProfileCycles, separator);
                                            sb.AppendFormat("{0}{1}", LocalizationManager.Fluorescence, separator);
                                            sb.AppendFormat("{0}{1}", LocalizationManager.Temperature, separator);
                                            streamWriter.WriteLine(sb.ToString());
                                            isHeaderPrinted = false;
                                        }

                                        // Each reading line starts with a separator so its values
                                        // line up under the shifted titles. Numbers use the
                                        // invariant culture, so the decimal point can never be
                                        // taken for the comma separator.
                                        sb.Clear();
                                        sb.Append(separator);
                                        sb.Append(item.CycleNumber.ToString(CultureInfo.InvariantCulture) + separator);
                                        sb.Append(item.FluroscenceValue.ToString(CultureInfo.InvariantCulture) + separator);
                                        sb.Append(item.Temperature.ToString(CultureInfo.InvariantCulture));
                                        streamWriter.WriteLine(sb.ToString());
                                    }
                                    isHeaderPrinted = true;
                                }
                            }
                        }
                        break;

                    case ExportDataGrouping.ByWellByDye:
                    case ExportDataGrouping.ByTarget:
                        // The side-by-side layout: one block per well, element type and segment
                        // group, with each dye taking three columns (cycle, fluorescence,
                        // temperature). This layout writes everything to the one file; the row
                        // limit and m_extCsvFiles are not used.
                        var allGroup = elements.GroupByMany(p => p.WellIndex, p => p.SegmentElementType, p => p.SegmentNumber);
                        if (allGroup != null)
                        {
                            foreach (var combinedGroup in allGroup)
                            {
                                sb.Clear();
                                var segmentElementList = combinedGroup.Items.OfType<ExportElement>();
                                // Null dye names are dropped here. Empty names stay in the
                                // grouping but their cells are skipped while the rows are written.
                                var list = segmentElementList.Select(p => p).Where(p => p.DyeName != null);
                                if (list.Count() == 0)
                                {
                                    continue;
                                }
                                // The first dye group decides the block title and the number of
                                // rows. Every other dye group must have at least as many readings
                                // as the first, or ElementAt throws and the catch reports the
                                // generic message.
                                var group = list.GroupByMany(p => p.DyeName);
                                List<GroupResult> groups = group.ToList();
                                if (groups == null || groups.Count <= 0 || groups[0].Items.OfType<ExportElement>().Count() <= 0)
                                {
                                    continue;
                                }
                                var exportElements = groups[0].Items.OfType<ExportElement>();
                                sb.AppendFormat("{0}{1}{2}", LocalizationManager.Segment, SPACE, exportElements.First().SegmentNumber);
                                sb.AppendFormat("{0}{1}{2}", SPACE, exportElements.First().SegmentElementType, SPACE);
                                sb.AppendFormat("{0}{1}{2}", SPACE, exportElements.First().SegmentElementNumber, SPACE);
                                sb.AppendFormat("{0}{1}{2}", LocalizationManager.Well, SPACE, exportElements.First().WellIndex);
                                sb.AppendLine();
                                // Each dye name is followed by two more separators so it sits
                                // above its own three columns. Example with "," and dyes D1 and
                                // D2: ",D1,,,D2,,".
                                for (int i = 0; i < groups.Count; i++)
                                {
                                    sb.Append(separator + groups[i].Key + separator + separator);
                                }
                                sb.AppendLine();
                                sb.Append(separator);
                                // The leading separator keeps the first column free for the block
                                // title; the three column titles are repeated once per dye.
                                for (int i = 0; i < groups.Count; i++)
                                {
                                    sb.AppendFormat("{0}#{1}", LocalizationManager.ThermalProfileCycles, separator);
                                    sb.AppendFormat("{0}{1}", LocalizationManager.Fluorescence, separator);
                                    sb.AppendFormat("{0}{1}", LocalizationManager.Temperature, separator);
                                }
                                sb.AppendLine();
                                // Row i holds the i-th reading of every dye side by side, so
                                // readings with the same position in each dye list share a row.
                                for (int i = 0; i < exportElements.Count(); i++)
                                {
                                    for (int k = 0; k < groups.Count; k++)
                                    {
                                        var element = groups[k].Items.OfType<ExportElement>().ElementAt(i);
                                        if (string.IsNullOrEmpty(element.DyeName))
                                        {
                                            continue;
                                        }
                                        sb.Append(separator);
                                        sb.Append(element.CycleNumber.ToString(CultureInfo.InvariantCulture) + separator);
                                        sb.Append(element.FluroscenceValue.ToString(CultureInfo.InvariantCulture) + separator);
                                        sb.Append(element.Temperature.ToString(CultureInfo.InvariantCulture));
                                    }
                                    sb.AppendLine();
                                }
                                // The whole block is written at once, after it has been fully
                                // built in the buffer.
                                streamWriter.Write(sb.ToString());
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one in the middle of a block, gives the generic
                // message; rows already written stay in the file.
                errorMessage = LocalizationManager.GetLocalizedString("ExportInstrumentDataErrorMessage");
                Logger.LogToTemp(ex.ToString());
            }
            finally
            {
                // Closing here flushes whichever file is current, which after a split is the last
                // part rather than the original file.
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
                sb = null;
            }
        }

        /// <summary>
        /// Creates the new extended CSV stream writer.
        /// </summary>
        /// <param name="streamWriter">The stream writer.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="filenameCount">The filename count.</param>
        /// <returns>StreamWriter.</returns>
        private StreamWriter CreateNewExtendedCsvStreamWriter(StreamWriter streamWriter, string filename, short filenameCount)
        {
            // The current part is closed first so its rows are flushed before the next one opens.
            // Example: "C:\out\Run.csv" with count 2 gives "C:\out\Run_2.csv", which replaces any
            // file of that name and is added to m_extCsvFiles. On any failure it logs and returns
            // null, and the caller turns that into the generic message.
            try
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
                string newFilename = Path.GetFileNameWithoutExtension(filename);
                newFilename = string.Format("{0}_{1}{2}", newFilename, filenameCount, Path.GetExtension(filename));
                string newFullPathFilename = Path.Combine(Path.GetDirectoryName(filename), newFilename);
                if (File.Exists(newFullPathFilename))
                {
                    File.Delete(newFullPathFilename);
                }
                streamWriter = new StreamWriter(newFullPathFilename, false);
                m_extCsvFiles.Add(newFullPathFilename);
                return streamWriter;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Gets the default header.
        /// </summary>
        /// <param name="separator">The separator.</param>
        /// <returns>System.String.</returns>
        private string GetDefaultHeader(string separator)
        {
            // Fixed English titles, unlike the localized block titles of the grouped layouts.
            // Their order matches the fields written by GetExportElementString, so a change to one
            // needs the same change in the other.
            StringBuilder sb = new StringBuilder();
            sb.Append("Segment Number" + separator);
            sb.Append("Ramp/Plateau" + separator);
            sb.Append("Ramp/Plateau #" + separator);
            sb.Append("Well" + separator);
            sb.Append("Dye" + separator);
            sb.Append("Cycle #" + separator);
            sb.Append("Fluorescence" + separator);
            sb.Append("Temperature");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the export element string.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>System.String.</returns>
        private string GetExportElementString(ExportElement element, string separator)
        {
            // Element type is written as "P" for plateau and "R" for anything else. Example line
            // with a comma separator: "1,P,2,6,Dye1,40,1234.5,60". The reading values use the
            // invariant culture, while the integer numbers use the default ToString.
            StringBuilder sb = new StringBuilder();
            sb.Append(element.SegmentNumber + separator);
            string segmentElementType = (element.SegmentElementType == SegmentElement.Plateau) ? "P" : "R";
            sb.Append(segmentElementType + separator);
            sb.Append(element.SegmentElementNumber + separator);
            sb.Append(element.WellIndex + separator);
            sb.Append(element.DyeName + separator);
            sb.Append(element.CycleNumber.ToString(CultureInfo.InvariantCulture) + separator);
            sb.Append(element.FluroscenceValue.ToString(CultureInfo.InvariantCulture) + separator);
            sb.Append(element.Temperature.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Determines whether [is export to excel] [the specified fileFullPathName].
        /// </summary>
        /// <param name="csvfiles">The CSV files.</param>
        /// <param name="fileFullPathName">Full pathname of the file.</param>
        /// <returns><c>true</c> if [is export to excel] [the specified fileFullPathName]; otherwise, <c>false</c>.</returns>
        private bool ExportToExcel(List<string> csvfiles, string fileFullPathName)
        {
            // A null list gives false before any Excel instance is started.
            if (csvfiles == null)
            {
                return false;
            }

            // A hidden instance with alerts turned off, plus one new empty workbook that collects
            // a copy of every CSV sheet. These COM objects are created before the try, so a
            // failure while creating them reaches the caller's catch rather than the one here.
            Excel.Application excelApp = null;
            Excel.Workbook excelTempWorkbook = null;
            Excel.Workbook excelWorkbook = null;
            Excel.Worksheet excelWorksheet = null;
            excelApp = new Excel.Application();
            excelApp.DisplayAlerts = false;
            excelWorkbook = excelApp.Workbooks.Add(Type.Missing);
            string filename = fileFullPathName;
            string fileNameCorrected = string.Empty;
            try
            {
                // Each CSV is opened as a temporary workbook in the same hidden instance and its
                // sheets are copied into the collecting workbook, so the sheet order follows the
                // order of csvfiles.
                for (int index = 0; index < csvfiles.Count; index++)
                {
                    //Excel Crashes When Exporting Run With 2 or More Sample Labeled As 1
                    excelTempWorkbook = excelApp.Workbooks.Open(csvfiles[index], 0, false, 2, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    //Excel Crashes When Exporting Run With 2 or More Sample Labeled As 1
                    try
                    {
                        // The copy goes after the currently active sheet of the collecting
                        // workbook.
                        excelWorksheet = (Excel.Worksheet)excelWorkbook.ActiveSheet;
                        excelTempWorkbook.Sheets.Copy(Type.Missing, excelWorksheet);
                        excelWorkbook.Saved = true;
                    }
                    catch (Exception ex)
                    {
                        // One failed copy ends the whole export with false; the finally block
                        // still closes the temporary workbook and the outer finally shuts the
                        // instance down.
                        Logger.LogToTemp(ex.ToString());
                        return false;
                    }
                    finally
                    {
                        // Each temporary workbook is closed without saving and its COM reference
                        // released on every pass, so only the collecting workbook stays open.
                        excelTempWorkbook.Close(false, null, null);
                        Marshal.ReleaseComObject(excelTempWorkbook);
                        excelTempWorkbook = null;
                    }
                }

                // Blank default sheets with these exact names are deleted so only the copied CSV
                // sheets remain; default sheets with any other name are kept. The break stops
                // walking the Sheets collection right after it has been changed.
                string[] defaultWorksheetNames = { "Sheet1", "Sheet2", "Sheet3" };
                foreach (var defaultName in defaultWorksheetNames)
                {
                    foreach (Excel.Worksheet wk in excelWorkbook.Sheets)
                    {
                        if (wk.Name.Equals(defaultName))
                        {
                            wk.Delete();
                            break;
                        }
                    }
                }

                // The attributes are reset to Normal first so a read-only target can still be
                // deleted.
                if (File.Exists(filename))
                {
                    File.SetAttributes(filename, FileAttributes.Normal);
                    File.Delete(filename);
                }

                if (excelWorkbook != null)
                {
                    //For apply macro to particular cell, file name should not contain [] characters.
                    //So replacing [] with {} characters.
                    //Once save process done, replace {} with [] characters. 
                    filename = filename.Replace("[", "{").Replace("]", "}");
                    // Saved under the brace-replaced name; the file is renamed back after this
                    // instance has been shut down.
                    excelWorkbook.SaveAs(filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }

                //Excel Crashes When Exporting Run With 2 or More Sample Labeled As 1
                foreach (string csvFile in csvfiles)
                {
                    // The CSVs are deleted only after a successful save, so a failure earlier
                    // leaves them on disk.
                    if (File.Exists(csvFile))
                    {
                        File.Delete(csvFile);
                    }
                }
                //Excel Crashes When Exporting Run With 2 or More Sample Labeled As 1
            }
            catch (Exception ex)
            {
                // Any failure during copy, clean-up or save gives false after logging; the finally
                // block below still runs.
                Logger.LogToTemp(ex.ToString());
                return false;
            }
            finally
            {
                // COM objects are released from the inside out: worksheet, collecting workbook,
                // any leftover temporary workbook, then the application.
                if (excelWorksheet != null)
                {
                    Marshal.ReleaseComObject(excelWorksheet);
                    excelWorksheet = null;
                }
                if (excelWorkbook != null)
                {
                    // Closed without saving again, since SaveAs has already written the file.
                    excelWorkbook.Close(false, filename, null);
                    Marshal.ReleaseComObject(excelWorkbook);
                    excelWorkbook = null;
                }
                if (excelTempWorkbook != null)
                {
                    excelTempWorkbook.Close(false, null, null);
                    excelTempWorkbook.Close(0);
                    Marshal.ReleaseComObject(excelTempWorkbook);
                    excelTempWorkbook = null;
                }
                if (excelApp != null)
                {
                    // Quit is followed by releasing the COM reference so the hidden instance can
                    // end.
                    excelApp.Application.Quit();
                    excelApp.Quit();
                    Marshal.ReleaseComObject(excelApp);
                    excelApp = null;

                    //[Start] Kill all excess un-visible Excel instances. Undocumented Excel issue open more than one instances
                    Process[] processes = Process.GetProcessesByName("Excel");
                    foreach (Process excelProcess in processes)
                    {
                        // Every Excel process with an empty main window title is ended, not only
                        // the one started here. A failure to end one is logged and the loop goes
                        // on.
                        if (!string.IsNullOrEmpty(excelProcess.ProcessName) && string.IsNullOrEmpty(excelProcess.MainWindowTitle))
                        {
                            try
                            {
                                excelProcess.Kill();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogToTemp(ex.ToString());
                            }
                        }
                    }
                    //[End] Kill all excess un-visible Excel instances. Undocumented Excel issue open more than one instances
                }
            }

            // Second phase: the saved file is reopened in a new, visible instance for the user.
            try
            {
                //For apply macro to particular cell, file name should not contain [] characters.
                //So replacing [] with {} characters.
                //Once save process done, replace {} with [] characters. 
                fileNameCorrected = filename.Replace("{", "[").Replace("}", "]");
                // Example: "Run [A].xlsx" was saved as "Run {A}.xlsx" and is now moved back to
                // "Run [A].xlsx". A name that already had braces also ends with brackets.
                File.Move(filename, fileNameCorrected);

                // A new instance, because the first one has been shut down in the finally block
                // above.
                excelApp = new Excel.Application();
                excelApp.Visible = true;
                excelApp.UseSystemSeparators = false; // Import/Export with en-EN format causes
                // numeric field to become text despite localized // 
                excelApp.DecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
                // The workbook is opened read-only and the file on disk is deleted right away, so
                // the user is left with only the open workbook. If the delete throws, the method
                // logs and returns false although the workbook is already on screen.
                excelWorkbook = excelApp.Workbooks.Open(fileNameCorrected, 0, true, 2);
                File.Delete(fileNameCorrected);

                //File Receive Error If Export to Excel When Editing Excel Macro
                object originalCellValue = ((Excel.Worksheet)excelWorkbook.ActiveSheet).get_Range("A1", "A1").Value2;
                ((Excel.Worksheet)excelWorkbook.ActiveSheet).get_Range("A1", "A1").Value2 = "Edit";
                ((Excel.Worksheet)excelWorkbook.ActiveSheet).get_Range("A1", "A1").Value2 = originalCellValue;

                excelApp.Visible = true;
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                return false;
            }
            finally
            {
                // Only COM references are released here; the visible instance keeps running for
                // the user.
                if (excelWorkbook != null)
                {
                    Marshal.ReleaseComObject(excelWorkbook);
                    excelWorkbook = null;
                }
                if (excelApp != null)
                {
                    Marshal.ReleaseComObject(excelApp);
                    excelApp = null;
                }
            }
        }

        /// <summary>
        /// Exports to note.
        /// </summary>
        /// <param name="csvFiles">The CSV files.</param>
        /// <param name="fileFullPathName">Full pathname of the file.</param>
        /// <param name="exportDataGrouping">The export data grouping.</param>
        /// <param name="errorMessage">The error message.</param>
        private void ExportToNote(List<string> csvFiles, string fileFullPathName, ExportDataGrouping exportDataGrouping, out string errorMessage)
        {
            // For each CSV name, a .txt file with the same base name is written beside the target,
            // using tab separators and the rows in m_exportDataElements. The first failing write
            // returns with its error.
            errorMessage = string.Empty;
            List<string> files = new List<string>();
            for (int index = 0; index < csvFiles.Count; index++)
            {
                // The target is forced to a .txt extension. Example: "C:\out\Run.xls" becomes
                // "C:\out\Run.txt".
                fileFullPathName = Path.Combine(Path.GetDirectoryName(fileFullPathName), string.Format("{0}{1}", Path.GetFileNameWithoutExtension(fileFullPathName), TXT_FILE_EXTENSION));
                string fileName = Path.Combine(Path.GetDirectoryName(fileFullPathName), string.Format("{0}{1}", Path.GetFileNameWithoutExtension(csvFiles[index]), TXT_FILE_EXTENSION));
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // An empty file is created and its handle closed at once, so WriteInstrumentData
                // can open the same path again.
                if (!File.Exists(fileName))
                {
                    FileStream fileStream = File.Create(fileName);
                    StreamWriter sw = new StreamWriter(fileStream);
                    sw.Close();
                    WriteInstrumentData(ExportDestinationProgram.Notepad, exportDataGrouping, m_exportDataElements, fileName, out errorMessage);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return;
                    }
                    files.Add(fileName);
                }
            }
            // With more than one file, every file is copied into the target in turn: its base
            // name, two line breaks, its content, then one more line break. The single files are
            // deleted afterwards.
            if (csvFiles.Count > 1)
            {
                if (File.Exists(fileFullPathName))
                {
                    File.Delete(fileFullPathName);
                }
                using (var output = File.Create(fileFullPathName))
                {
                    foreach (var file in files)
                    {
                        // The name is written as UTF-8 bytes and the line break as ASCII bytes,
                        // straight onto the output stream.
                        var bytes = new UTF8Encoding(true).GetBytes(Path.GetFileNameWithoutExtension(file));
                        var bytesWithNewLine = Encoding.ASCII.GetBytes(Environment.NewLine);
                        output.Write(bytes, 0, bytes.Length);
                        output.Write(bytesWithNewLine, 0, bytesWithNewLine.Length);
                        output.Write(bytesWithNewLine, 0, bytesWithNewLine.Length);
                        using (var input = File.OpenRead(file))
                        {
                            input.CopyTo(output);
                        }
                        output.Write(bytesWithNewLine, 0, bytesWithNewLine.Length);
                    }
                }
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            // The target path is handed to Notepad as its argument.
            Process.Start("notepad.exe", fileFullPathName);
        }

        /// <summary>
        /// Funtion To export the data grid to note
        /// </summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="fileFullPathName">Full pathname of the file.</param>
        /// <param name="exportDataString">The export data string.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        public void ExportToNote(string fileName, string fileFullPathName, string exportDataString, bool isCsvFormat)
        {
            // The folder and file name are joined with a backslash, and FileMode.Create replaces
            // any existing file. The text is written in the StreamWriter's default UTF-8 encoding,
            // and the writer is closed in the finally block even when writing fails.
            StreamWriter sw = null;
            try
            {
                fileName = fileFullPathName + FILE_SEPARATOR + fileName;
                sw = new StreamWriter(new FileStream(fileName, FileMode.Create));
                sw.Write(exportDataString);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                sw = null;
            }
        }

        /// <summary>
        /// Funtion To export the data grid to excel
        /// </summary>
        /// <param name="fileName">Filename of the file.</param>
        /// <param name="fileFullPathName">Full pathname of the file.</param>
        /// <param name="exportData">The export data.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        public void ExportToExcelOrCSV(string fileName, string fileFullPathName, ExportData exportData, bool isCsvFormat)
        {
            // The text is built with a comma separator, which the callee turns into a semicolon
            // when the configured decimal separator is also a comma. It is written to a CSV in the
            // temp folder that Excel then converts and saves at the target path.
            StreamWriter sw = null;
            string tempfile = string.Empty;
            try
            {
                string exportDataString = GetExportDataAsString(exportData, COMMA, isCsvFormat);
                tempfile = Path.GetTempPath() + FILE_SEPARATOR + fileName + CSV_FILE_EXTENSION;
                fileName = fileFullPathName + FILE_SEPARATOR + fileName;
                sw = new StreamWriter(new FileStream(tempfile, FileMode.Create));
                sw.Write(exportDataString);
                // The writer is closed before Excel opens the temp file, so this process no longer
                // holds it open.
                if (sw != null)
                {
                    sw.Close();
                }

                // A hidden instance with overwrite and other alerts turned off, so SaveAs can
                // replace an existing target without asking.
                Excel.Application csvFileToExcelFile = new Excel.Application();
                Excel.Workbooks workBooks = csvFileToExcelFile.Workbooks;

                csvFileToExcelFile.AlertBeforeOverwriting = false;
                csvFileToExcelFile.DisplayAlerts = false;
                workBooks.Open(tempfile, Type.Missing, false, Type.Missing, Type.Missing, Type.Missing, true, Type.Missing,
                    Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                Excel.Workbook current = csvFileToExcelFile.ActiveWorkbook;
                // Saved in the xlWorkbookNormal file format at the target path; the instance is
                // then told to quit.
                current.SaveAs(fileName, Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange,
                   Excel.XlSaveConflictResolution.xlLocalSessionChanges, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                current.Close(false, Type.Missing, Type.Missing);
                csvFileToExcelFile.Quit();
            }
            finally
            {
                // The temp CSV is deleted even when the conversion throws. There is no catch here,
                // so the exception still reaches the caller.
                if (!string.IsNullOrEmpty(tempfile) && File.Exists(tempfile))
                {
                    File.Delete(tempfile);
                }
                if (sw != null)
                {
                    sw.Close();
                }
                sw = null;
            }
        }

        /// <summary>
        /// Method to get the export data as string
        /// </summary>
        /// <param name="exportData">Export Data</param>
        /// <param name="seperator">Seperator</param>
        /// <param name="isCsvFormat">Is CSV Format</param>
        public string GetExportDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // Numbers written with a decimal comma keep their fields apart by a semicolon.
            if (seperator == ApplicationConfigurations.ExportDecimalSeparator)
            {
                seperator = DELIMITER_SEMICOLON.ToString();
            }
            // Each page type has its own text layout; every page type not listed falls back to the
            // results-grid layout.
            switch (exportData.PageType)
            {
                case PageType.TemperatureProfile:
                    return GetThermalProfileDataAsString(exportData, seperator, isCsvFormat);
                case PageType.ExperimentNotes:
                case PageType.ProjectNotes:
                    return GetExperimentNotesDataAsString(exportData, seperator, isCsvFormat);
                case PageType.MeltDifferentialPlots:
                case PageType.MeltRawDerivativePlots:
                case PageType.PopulationDistribution:
                case PageType.AmplificationPlots:
                    return GetExportPlotDataAsString(exportData, seperator, isCsvFormat);
                case PageType.AllelePlots:
                    return GetAllelePlotDataAsString(exportData, seperator, isCsvFormat);
                case PageType.RelativeQuantityPlots:
                    return GetRelativePlotDataAsString(exportData, seperator, isCsvFormat);
                case PageType.EndpointPlots:
                    return GetStandardPlotDataAsString(exportData, seperator, isCsvFormat);
                default:
                    return GetExportDataAsStringForDefault(exportData, seperator, isCsvFormat);
            }
        }

        /// <summary>
        /// Gets the export data as string for default.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetExportDataAsStringForDefault(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // Two passes. First, each visible column's width is set to the longest of its header
            // and its formatted values, and the header is written. Second, the data rows are
            // written. When isCsvFormat is false, values are padded with spaces to that width.
            // Example: header "Cq" with values "23,45" and "19,1" gives width 5, so the header
            // gets three spaces. ColumnWidth is stored on the caller's column objects.
            var exportString = new StringBuilder();
            string columnDisplayValue = string.Empty;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
            foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
            {
                if (columnHeaderDataItem.IsVisible)
                {
                    columnHeaderDataItem.ColumnWidth = columnHeaderDataItem.Name.Length;
                    foreach (var resultDataRow in exportData.ResultDataRowCollection)
                    {
                        // Only values that resolve and are not null count toward the width. Dashes
                        // put in later for negative replicates or empty values are not measured,
                        // so a dash cell wider than its column gets no padding.
                        if (resultDataRow.GetDisplayValue(columnHeaderDataItem.PropertyField, out columnDisplayValue)
                            && columnDisplayValue != null)
                        {
                            columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                            if (columnHeaderDataItem.ColumnWidth < columnDisplayValue.Length)
                            {
                                columnHeaderDataItem.ColumnWidth = columnDisplayValue.Length;
                            }
                        }
                    }

                    exportString.Append(columnHeaderDataItem.Name);
                    if (!isCsvFormat && columnHeaderDataItem.ColumnWidth > columnHeaderDataItem.Name.Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(columnHeaderDataItem.ColumnWidth) - columnHeaderDataItem.Name.Length));
                    }
                    exportString.Append(seperator);
                }
            }
            exportString.Append(Environment.NewLine);

            foreach (var resultDataRow in exportData.ResultDataRowCollection)
            {
                foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
                {
                    if (!columnHeaderDataItem.IsVisible)
                    {
                        continue;
                    }

                    // A negative replicate number is shown as dashes instead of the number.
                    if (columnHeaderDataItem.PropertyField == "Replicate" && resultDataRow.Replicate < 0)
                    {
                        columnDisplayValue = LocalizationManager.ThreeDash; //A replicate of -1 exports as dashes
                    }
                    else
                    {
                        resultDataRow.GetDisplayValue(columnHeaderDataItem.PropertyField, out columnDisplayValue);
                        // GetStringToExport parses the value with the current culture and, when it
                        // is a number, writes it back with the configured decimal separator; other
                        // text passes through unchanged.
                        columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                    }

                    if (string.IsNullOrEmpty(columnDisplayValue))
                    {
                        columnDisplayValue = LocalizationManager.ThreeDash;
                    }

                    exportString.Append(columnDisplayValue);
                    // Every line ends with a separator, the last column included.
                    if (!isCsvFormat && columnDisplayValue.Length <= columnHeaderDataItem.ColumnWidth)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(columnHeaderDataItem.ColumnWidth) - columnDisplayValue.Length));
                    }
                    exportString.Append(seperator);
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Gets the standard plot data as string.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetStandardPlotDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // A null series list gives an empty string rather than a header-only text.
            var exportString = new StringBuilder();
            if (exportData.StandardPlotData.DataSeries == null)
            {
                return string.Empty;
            }

            var dataSeries = exportData.StandardPlotData.DataSeries;
            int labelMaxLength = 0;
            int xValueMaxLength = 0;
            int yValueMaxLength = 0;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
            // The widths are needed only for padded text. The x and y widths are measured on each
            // value's default ToString and compared with the axis titles. Each series must have at
            // least one point, since Max on an empty list throws.
            if (!isCsvFormat && dataSeries.Count > 0)
            {
                labelMaxLength = dataSeries.Max(data => data.Label.Length);
                xValueMaxLength = System.Math.Max(dataSeries.Max(data => data.XValues.Max(xValue => xValue.ToString().Length)), exportData.StandardPlotData.XLabel.Length);
                yValueMaxLength = System.Math.Max(dataSeries.Max(data => data.Values.Max(value => value.ToString().Length)), exportData.StandardPlotData.YLabel.Length);
            }

            // Each series gives a title line (its label, then XLabel and YLabel), then one line
            // per point with an empty label column, then a blank line.
            foreach (var data in dataSeries)
            {
                var seriesLabel = data.Label;
                exportString.Append(seriesLabel);
                if (!isCsvFormat && labelMaxLength > seriesLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(labelMaxLength) - seriesLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.StandardPlotData.XLabel);
                if (!isCsvFormat && xValueMaxLength > exportData.StandardPlotData.XLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(xValueMaxLength) - exportData.StandardPlotData.XLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.StandardPlotData.YLabel);
                if (!isCsvFormat && yValueMaxLength > exportData.StandardPlotData.YLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(yValueMaxLength) - exportData.StandardPlotData.YLabel.Length));
                }
                exportString.Append(seperator);
                exportString.Append(Environment.NewLine);

                for (int index = 0; index < data.XValues.Count; index++)
                {
                    if (!isCsvFormat)
                    {
                        exportString.Append(string.Empty.PadRight(labelMaxLength));
                    }
                    exportString.Append(seperator);

                    // Values are written with the configured decimal separator, so the padding
                    // matches the measured width whenever that separator is one character long.
                    var xString = GetStringToExport(data.XValues[index], exportDecimalSeparator);
                    exportString.Append(xString);
                    if (!isCsvFormat && xValueMaxLength > xString.ToString().Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(xValueMaxLength) - xString.ToString().Length));
                    }
                    exportString.Append(seperator);

                    var yString = GetStringToExport(data.Values[index], exportDecimalSeparator);
                    exportString.Append(yString);
                    if (!isCsvFormat && yValueMaxLength > yString.ToString().Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(yValueMaxLength) - yString.ToString().Length));
                    }
                    exportString.Append(seperator);
                    exportString.Append(Environment.NewLine);
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Gets the relative plot data as string.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetRelativePlotDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // Nothing is written when there are no series or no x labels, since every point's x
            // text is taken from XLabels.
            if (exportData.RelativePlotData.DataSeries == null || exportData.RelativePlotData.DataSeries.Count == 0
                                                               || exportData.RelativePlotData.XLabels.Count == 0)
            {
                return string.Empty;
            }

            var exportString = new StringBuilder();
            int seriesLabelMaxLength = 0;
            int xLabelMaxLength = 0;
            int yLabelMaxLength = 0;
            int lowLabelMaxLength = 0;
            int hiLabelMaxLength = 0;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
            // Widths come from the series labels, the y values and the x labels, each compared
            // with its axis title; the error-bar widths below are measured only when both error
            // lists have values.
            if (!isCsvFormat && exportData.RelativePlotData.DataSeries.Count > 0)
            {
                foreach (var data in exportData.RelativePlotData.DataSeries)
                {
                    seriesLabelMaxLength = System.Math.Max(data.Label.Length, seriesLabelMaxLength);
                    yLabelMaxLength = System.Math.Max(data.Values.Max(value => value.ToString().Length), exportData.RelativePlotData.YLabel.Length);
                }
                xLabelMaxLength = System.Math.Max(exportData.RelativePlotData.XLabels.Max(value => value.Length), exportData.RelativePlotData.XLabel.Length);

                //Error Bars case
                if (exportData.RelativePlotData.HiLoSeries != null && ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues.Count > 0 && ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues.Count > 0)
                {
                    lowLabelMaxLength = System.Math.Max(((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues.Max(value => value.ToString().Length), LocalizationManager.UpperErrorBars.Length);
                    hiLabelMaxLength = System.Math.Max(((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues.Max(value => value.ToString().Length), LocalizationManager.LowerErrorBars.Length);
                }
            }

            foreach (var data in exportData.RelativePlotData.DataSeries)
            {
                exportString.Append(data.Label);
                if (!isCsvFormat && seriesLabelMaxLength > data.Label.Length)
                {
                    exportString.Append(string.Empty.PadRight(seriesLabelMaxLength - data.Label.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.RelativePlotData.XLabel);
                if (!isCsvFormat && xLabelMaxLength > exportData.RelativePlotData.XLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(xLabelMaxLength - exportData.RelativePlotData.XLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.RelativePlotData.YLabel);
                if (!isCsvFormat && yLabelMaxLength > exportData.RelativePlotData.YLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(yLabelMaxLength - exportData.RelativePlotData.YLabel.Length));
                }
                exportString.Append(seperator);

                // An error-bar column appears only when its list has values, and the same two
                // flags decide whether each data line gets that column.
                var errorBars = exportData.RelativePlotData.HiLoSeries != null && ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues.Count > 0;
                if (errorBars)
                {
                    exportString.Append(LocalizationManager.UpperErrorBars);
                    if (!isCsvFormat && lowLabelMaxLength > LocalizationManager.UpperErrorBars.Length)
                    {
                        exportString.Append(string.Empty.PadRight(lowLabelMaxLength - LocalizationManager.UpperErrorBars.Length));
                    }
                    exportString.Append(seperator);
                }

                var errorBarsHigh = exportData.RelativePlotData.HiLoSeries != null && ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues.Count > 0;
                if (errorBarsHigh)
                {
                    exportString.Append(LocalizationManager.LowerErrorBars);
                    if (!isCsvFormat && hiLabelMaxLength > LocalizationManager.LowerErrorBars.Length)
                    {
                        exportString.Append(string.Empty.PadRight(hiLabelMaxLength - LocalizationManager.LowerErrorBars.Length));
                    }
                    exportString.Append(seperator);
                }

                exportString.Append(Environment.NewLine);
                // Points are written only while both the value list and the x-label list still
                // have entries.
                for (int index = 0; index < data.Values.Count && index < exportData.RelativePlotData.XLabels.Count; index++)
                {
                    if (!isCsvFormat)
                    {
                        exportString.Append(string.Empty.PadRight(seriesLabelMaxLength));
                    }
                    exportString.Append(seperator);

                    // An x value is a 1-based position in XLabels. Example: an x value of 3.0 is
                    // written as XLabels[2].
                    var strXValue = exportData.RelativePlotData.XLabels[(int)data.XValues[index] - 1];
                    exportString.Append(strXValue);
                    if (!isCsvFormat && xLabelMaxLength > strXValue.ToString().Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(xLabelMaxLength) - strXValue.ToString().Length));
                    }
                    exportString.Append(seperator);

                    var strYValue = GetStringToExport(data.Values[index], exportDecimalSeparator);
                    exportString.Append(strYValue);
                    if (!isCsvFormat && yLabelMaxLength > strYValue.ToString().Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(yLabelMaxLength) - strYValue.ToString().Length));
                    }
                    exportString.Append(seperator);

                    if (errorBars)
                    {
                        // The error bar is found by exact match of the point's x value in the
                        // error series; a point without a match gets an empty cell, and its
                        // separator is still written.
                        var strErrValue = GetErrorBarToExport(((HighLowSeries)exportData.RelativePlotData.HiLoSeries).XValues, ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues, data.XValues[index], exportDecimalSeparator);
                        exportString.Append(strErrValue);
                        if (!isCsvFormat && lowLabelMaxLength > strErrValue.ToString().Length)
                        {
                            exportString.Append(string.Empty.PadRight(lowLabelMaxLength - strErrValue.ToString().Length));
                        }
                        exportString.Append(seperator);
                    }

                    if (errorBarsHigh)
                    {
                        var strErrValue = GetErrorBarToExport(((HighLowSeries)exportData.RelativePlotData.HiLoSeries).XValues, ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues, data.XValues[index], exportDecimalSeparator);
                        exportString.Append(strErrValue);
                        if (!isCsvFormat && hiLabelMaxLength > strErrValue.ToString().Length)
                        {
                            exportString.Append(string.Empty.PadRight(hiLabelMaxLength - strErrValue.ToString().Length));
                        }
                        exportString.Append(seperator);
                    }

                    exportString.Append(Environment.NewLine);
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Gets the allele plot data as string.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetAllelePlotDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // A null series list gives an empty string.
            if (exportData.ExportPlotData.DataSeriesInfo == null)
            {
                return string.Empty;
            }

            var exportString = new StringBuilder();
            var dataSeries = exportData.ExportPlotData.DataSeriesInfo;
            int targetLabelMaxLength = 0;
            int xLabelMaxLength = 0;
            int yLabelMaxLength = 0;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
            // The widths are needed only for padded text; they come from the formatted x and y
            // values and the axis titles.
            if (!isCsvFormat)
            {
                for (int index = 0; index < dataSeries.Count; index++)
                {

                    if (exportData.ExportPlotData.XLabel.Length > xLabelMaxLength)
                    {
                        xLabelMaxLength = exportData.ExportPlotData.XLabel.Length;
                    }
                    if (exportData.ExportPlotData.YLabel.Length > yLabelMaxLength)
                    {
                        yLabelMaxLength = exportData.ExportPlotData.YLabel.Length;
                    }
                    for (int valueIndex = 0; valueIndex < dataSeries[index].XValues.Count; valueIndex++)
                    {

                        var xValue = GetStringToExport(dataSeries[index].XValues[valueIndex], exportDecimalSeparator);
                        if (xValue.ToString().Length > xLabelMaxLength)
                        {
                            xLabelMaxLength = xValue.ToString().Length;
                        }

                        var yValue = GetStringToExport(dataSeries[index].Values[valueIndex], exportDecimalSeparator);
                        if (yValue.ToString().Length > yLabelMaxLength)
                        {
                            yLabelMaxLength = yValue.ToString().Length;
                        }
                    }
                }
            }
            // Distinct keeps each target in the order it first appears, and the blocks below
            // follow that order.
            var targetLabels = dataSeries.Select(e => e.Target).Distinct();
            targetLabelMaxLength = targetLabels.Max(e => e.Length);

            // One block per target: a title line, then the points of every series with that target
            // listed together, then a blank line.
            foreach (var targetLabel in targetLabels)
            {
                exportString.Append(targetLabel);
                if (!isCsvFormat && targetLabelMaxLength > targetLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(targetLabelMaxLength) - targetLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.ExportPlotData.XLabel);
                if (!isCsvFormat && xLabelMaxLength > exportData.ExportPlotData.XLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(xLabelMaxLength) - exportData.ExportPlotData.XLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.ExportPlotData.YLabel);
                if (!isCsvFormat && yLabelMaxLength > exportData.ExportPlotData.YLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(yLabelMaxLength) - exportData.ExportPlotData.YLabel.Length));
                }
                exportString.Append(seperator);
                exportString.Append(Environment.NewLine);

                foreach (var data in dataSeries.Where(e => e.Target == targetLabel))
                {
                    for (int valueIndex = 0; valueIndex < data.XValues.Count; valueIndex++)
                    {
                        if (!isCsvFormat)
                        {
                            exportString.Append(string.Empty.PadRight(targetLabelMaxLength));
                        }
                        exportString.Append(seperator);

                        var strXValue = GetStringToExport(data.XValues[valueIndex], exportDecimalSeparator);
                        exportString.Append(strXValue);
                        if (!isCsvFormat && xLabelMaxLength > strXValue.ToString().Length)
                        {
                            exportString.Append(string.Empty.PadRight(Convert.ToInt32(xLabelMaxLength) - strXValue.ToString().Length));
                        }
                        exportString.Append(seperator);

                        var strYValue = GetStringToExport(data.Values[valueIndex], exportDecimalSeparator);
                        exportString.Append(strYValue);
                        if (!isCsvFormat && yLabelMaxLength > strYValue.ToString().Length)
                        {
                            exportString.Append(string.Empty.PadRight(Convert.ToInt32(yLabelMaxLength) - strYValue.ToString().Length));
                        }
                        exportString.Append(seperator);
                        exportString.Append(Environment.NewLine);
                    }
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Gets the export plot data as string.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetExportPlotDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // A null series list gives an empty string; a null series label is treated as empty in
            // both the width pass and the output.
            if (exportData.ExportPlotData.DataSeriesInfo == null)
            {
                return string.Empty;
            }

            var exportString = new StringBuilder();
            int labelMaxLength = 0;
            int xLabelMaxLength = 0;
            int yLabelMaxLength = 0;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
            var dataSeries = exportData.ExportPlotData.DataSeriesInfo;
            // The widths are needed only for padded text; they come from the series labels, the
            // formatted x and y values and the axis titles.
            if (!isCsvFormat)
            {
                for (int index = 0; index < dataSeries.Count; index++)
                {
                    if (dataSeries[index].Label != null && dataSeries[index].Label.Length > labelMaxLength)
                    {
                        labelMaxLength = dataSeries[index].Label.Length;
                    }
                    if (exportData.ExportPlotData.XLabel.Length > xLabelMaxLength)
                    {
                        xLabelMaxLength = exportData.ExportPlotData.XLabel.Length;
                    }
                    if (exportData.ExportPlotData.YLabel.Length > yLabelMaxLength)
                    {
                        yLabelMaxLength = exportData.ExportPlotData.YLabel.Length;
                    }
                    for (int valueIndex = 0; valueIndex < dataSeries[index].XValues.Count; valueIndex++)
                    {
                        var xValue = GetStringToExport(dataSeries[index].XValues[valueIndex], exportDecimalSeparator);
                        if (xValue.ToString().Length > xLabelMaxLength)
                        {
                            xLabelMaxLength = xValue.ToString().Length;
                        }

                        var yValue = GetStringToExport(dataSeries[index].Values[valueIndex], exportDecimalSeparator);
                        if (yValue.ToString().Length > yLabelMaxLength)
                        {
                            yLabelMaxLength = yValue.ToString().Length;
                        }
                    }
                }
            }

            // One block per series: a title line with its label and the axis titles, one line per
            // point with an empty label column, and a blank line.
            for (int index = 0; index < dataSeries.Count; index++)
            {
                var seriesLabel = dataSeries[index].Label ?? string.Empty;
                exportString.Append(seriesLabel);
                if (!isCsvFormat && labelMaxLength > seriesLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(labelMaxLength) - seriesLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.ExportPlotData.XLabel);
                if (!isCsvFormat && xLabelMaxLength > exportData.ExportPlotData.XLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(xLabelMaxLength) - exportData.ExportPlotData.XLabel.Length));
                }
                exportString.Append(seperator);

                exportString.Append(exportData.ExportPlotData.YLabel);
                if (!isCsvFormat && yLabelMaxLength > exportData.ExportPlotData.YLabel.Length)
                {
                    exportString.Append(string.Empty.PadRight(Convert.ToInt32(yLabelMaxLength) - exportData.ExportPlotData.YLabel.Length));
                }
                exportString.Append(seperator);
                exportString.Append(Environment.NewLine);

                for (int valueIndex = 0; valueIndex < dataSeries[index].XValues.Count; valueIndex++)
                {
                    if (!isCsvFormat)
                    {
                        exportString.Append(string.Empty.PadRight(labelMaxLength));
                    }
                    exportString.Append(seperator);

                    var xString = GetStringToExport(dataSeries[index].XValues[valueIndex], exportDecimalSeparator);
                    exportString.Append(xString);
                    if (!isCsvFormat && xLabelMaxLength > xString.ToString().Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(xLabelMaxLength) - xString.ToString().Length));
                    }
                    exportString.Append(seperator);

                    var yString = GetStringToExport(dataSeries[index].Values[valueIndex], exportDecimalSeparator);
                    exportString.Append(yString);
                    if (!isCsvFormat && yLabelMaxLength > yString.ToString().Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(yLabelMaxLength) - yString.ToString().Length));
                    }
                    exportString.Append(seperator);
                    exportString.Append(Environment.NewLine);
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Gets the experiment notes data as string.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetExperimentNotesDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // The same two-pass scheme as the results grid, but a row cell is written only when
            // GetDisplayValue finds it. A cell it cannot find leaves out both the value and its
            // separator, so the later cells of that row move one column left.
            var exportString = new StringBuilder();
            string columnDisplayValue = string.Empty;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;

            foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
            {
                if (columnHeaderDataItem.IsVisible)
                {
                    columnHeaderDataItem.ColumnWidth = columnHeaderDataItem.Name.Length;
                    foreach (var expNotesDataRowItem in exportData.ExperimentNotesDataRowCollection)
                    {
                        if (expNotesDataRowItem.GetDisplayValue(columnHeaderDataItem.PropertyField, ref columnDisplayValue))
                        {
                            columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                            if (columnHeaderDataItem.ColumnWidth < columnDisplayValue.Length)
                            {
                                columnHeaderDataItem.ColumnWidth = columnDisplayValue.Length;
                            }
                        }
                    }

                    exportString.Append(columnHeaderDataItem.Name);
                    if (!isCsvFormat && columnHeaderDataItem.ColumnWidth > columnHeaderDataItem.Name.Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(columnHeaderDataItem.ColumnWidth) - columnHeaderDataItem.Name.Length));
                    }
                    exportString.Append(seperator);
                }
            }
            exportString.Append(Environment.NewLine);

            foreach (var expNotesDataRow in exportData.ExperimentNotesDataRowCollection)
            {
                foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
                {
                    if (columnHeaderDataItem.IsVisible && expNotesDataRow.GetDisplayValue(columnHeaderDataItem.PropertyField, ref columnDisplayValue))
                    {
                        columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                        if (columnDisplayValue.Length == 0)
                        {
                            columnDisplayValue = LocalizationManager.ThreeDash; //A replicate of -1 exports as dashes
                        }
                        exportString.Append(columnDisplayValue);
                        if (!isCsvFormat && columnDisplayValue.Length <= columnHeaderDataItem.ColumnWidth)
                        {
                            exportString.Append(string.Empty.PadRight(Convert.ToInt32(columnHeaderDataItem.ColumnWidth) - columnDisplayValue.Length));
                        }
                        exportString.Append(seperator);
                    }
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Gets the thermal profile data as string.
        /// </summary>
        /// <param name="exportData">The export data.</param>
        /// <param name="seperator">The seperator.</param>
        /// <param name="isCsvFormat">if set to <c>true</c> [is CSV format].</param>
        /// <returns>System.String.</returns>
        private static string GetThermalProfileDataAsString(ExportData exportData, string seperator, bool isCsvFormat)
        {
            // The same two-pass scheme over the thermal profile rows. A cell that GetDisplayValue
            // cannot find leaves out both the value and its separator, and an empty formatted
            // value is written as dashes.
            var exportString = new StringBuilder();
            string columnDisplayValue = string.Empty;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;

            foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
            {
                if (columnHeaderDataItem.IsVisible)
                {
                    columnHeaderDataItem.ColumnWidth = columnHeaderDataItem.Name.Length;
                    foreach (var thermalProfileDataRowItem in exportData.ThermalProfileDataRowCollection)
                    {
                        if (thermalProfileDataRowItem.GetDisplayValue(columnHeaderDataItem.PropertyField, out columnDisplayValue))
                        {
                            columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                            if (columnHeaderDataItem.ColumnWidth < columnDisplayValue.Length)
                            {
                                columnHeaderDataItem.ColumnWidth = columnDisplayValue.Length;
                            }
                        }
                    }

                    exportString.Append(columnHeaderDataItem.Name);
                    if (!isCsvFormat && columnHeaderDataItem.ColumnWidth > columnHeaderDataItem.Name.Length)
                    {
                        exportString.Append(string.Empty.PadRight(Convert.ToInt32(columnHeaderDataItem.ColumnWidth) - columnHeaderDataItem.Name.Length));
                    }
                    exportString.Append(seperator);
                }
            }
            exportString.Append(Environment.NewLine);

            foreach (var thermalProfileDataRow in exportData.ThermalProfileDataRowCollection)
            {
                foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
                {
                    if (columnHeaderDataItem.IsVisible && thermalProfileDataRow.GetDisplayValue(columnHeaderDataItem.PropertyField, out columnDisplayValue))
                    {
                        columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                        if (columnDisplayValue.Length == 0)
                        {
                            columnDisplayValue = LocalizationManager.ThreeDash;
                        }
                        exportString.Append(columnDisplayValue);
                        if (!isCsvFormat && columnDisplayValue.Length <= columnHeaderDataItem.ColumnWidth)
                        {
                            exportString.Append(string.Empty.PadRight(Convert.ToInt32(columnHeaderDataItem.ColumnWidth) - columnDisplayValue.Length));
                        }
                        exportString.Append(seperator);
                    }
                }
                exportString.Append(Environment.NewLine);
            }

            return exportString.ToString();
        }

        /// <summary>
        /// Builds the two-dimensional array a caller can place straight onto a worksheet, with the
        /// layout chosen by page type. textFormatColumns collects column indexes the caller should
        /// treat as text; only the notes pages add one. The horizontal layout is used only for the
        /// melt and population pages, and amplification plots are always vertical.
        /// </summary>
        public object[,] GetExportData(ExportData exportData, ref List<int> textFormatColumns, ExportFormat exportFormat = ExportFormat.Vertical)
        {
            switch (exportData.PageType)
            {
                case PageType.TemperatureProfile:
                    return GetThermalProfileData(exportData);
                case PageType.AllelePlots:
                    return GetAllelePlotData(exportData);
                case PageType.RelativeQuantityPlots:
                    return GetRelativePlotData(exportData);
                case PageType.MeltDifferentialPlots:
                case PageType.MeltRawDerivativePlots:
                case PageType.PopulationDistribution:
                    return exportFormat == ExportFormat.Vertical ? GetExportPlotData(exportData) : GetExportPlotDataHorizontal(exportData);
                case PageType.AmplificationPlots:
                    return GetExportPlotData(exportData);
                case PageType.EndpointPlots:
                    return GetStandardPlotData(exportData);

                case PageType.ExperimentNotes:
                case PageType.ProjectNotes:
                    // The Contains check keeps column 0 from being added twice when the same list
                    // is passed again.
                    if (!textFormatColumns.Contains(0))
                    {
                        textFormatColumns.Add(0);
                    }
                    return GetExperimentNotesData(exportData);

                default:
                    return GetExportDataForDefault(exportData);
            }
        }

        /// <summary>
        /// Row 0 holds the visible column names and each result follows on its own row. The array
        /// has one more column than there are visible columns, and that last column stays null.
        /// Values stay strings using the configured decimal separator.
        /// </summary>
        private static object[,] GetExportDataForDefault(ExportData exportData)
        {
            int columnNumber = 0;
            int rowNumber = 0;
            int columnCount = exportData.ColumnHeaderDataCollection.Where(col => col.IsVisible).Count() + 1;
            int rowCount = exportData.ResultDataRowCollection.Count + 1;
            object[,] data = new object[rowCount, columnCount];

            foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
            {
                if (!columnHeaderDataItem.IsVisible)
                {
                    continue;
                }
                data[rowNumber, columnNumber] = columnHeaderDataItem.Name;
                columnNumber++;
            }

            string columnDisplayValue = string.Empty;
            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;
            foreach (var resultDataRow in exportData.ResultDataRowCollection)
            {
                columnNumber = 0;
                rowNumber++;
                foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
                {
                    if (!columnHeaderDataItem.IsVisible)
                    {
                        continue;
                    }

                    // Negative replicate numbers and empty values become dashes, as in the text
                    // layout.
                    if (columnHeaderDataItem.PropertyField == "Replicate" && resultDataRow.Replicate < 0)
                    {
                        columnDisplayValue = LocalizationManager.ThreeDash; //A replicate of -1 exports as dashes
                    }
                    else
                    {
                        resultDataRow.GetDisplayValue(columnHeaderDataItem.PropertyField, out columnDisplayValue);

                        columnDisplayValue = GetStringToExport(columnDisplayValue, exportDecimalSeparator);

                        if (string.IsNullOrEmpty(columnDisplayValue))
                        {
                            columnDisplayValue = LocalizationManager.ThreeDash;
                        }
                    }

                    data[rowNumber, columnNumber] = columnDisplayValue;
                    columnNumber++;
                }
            }
            return data;
        }

        /// <summary>
        /// Values go in as the raw display text, with no number reformatting. A cell
        /// GetDisplayValue cannot find is skipped, so the later cells of that row move one column
        /// left.
        /// </summary>
        private static object[,] GetExperimentNotesData(ExportData exportData)
        {
            int columnNumber = 0;
            int rowNumber = 0;
            int columnCount = exportData.ColumnHeaderDataCollection.Where(col => col.IsVisible).Count() + 1;
            int rowCount = exportData.ExperimentNotesDataRowCollection.Count + 1;
            object[,] data = new object[rowCount, columnCount];

            foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
            {
                if (!columnHeaderDataItem.IsVisible)
                {
                    continue;
                }
                data[rowNumber, columnNumber] = columnHeaderDataItem.Name;
                columnNumber++;
            }

            string columnDisplayValue = string.Empty;
            foreach (var experimentNotesData in exportData.ExperimentNotesDataRowCollection)
            {
                columnNumber = 0;
                rowNumber++;
                foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
                {
                    if (!columnHeaderDataItem.IsVisible || !experimentNotesData.GetDisplayValue(columnHeaderDataItem.PropertyField, ref columnDisplayValue))
                    {
                        continue;
                    }

                    data[rowNumber, columnNumber] = columnDisplayValue;
                    columnNumber++;
                }
            }
            return data;
        }

        /// <summary>
        /// Layout: page title in the first cell, a blank row, then per series a title row (label,
        /// XLabel, YLabel in columns 0 to 2), its points in columns 1 and 2, and a blank row.
        /// Example: series of 10 and 8 points allocate 3 + 12 + 10 + 4 = 29 rows and fill 24; the
        /// spare rows stay null.
        /// </summary>
        private static object[,] GetStandardPlotData(ExportData exportData)
        {
            if (exportData.StandardPlotData.DataSeries == null)
            {
                return GetTitleData(exportData.PageType);
            }

            var dataSeries = exportData.StandardPlotData.DataSeries;
            int rowCount = 3;
            foreach (var data in dataSeries)
            {
                rowCount += data.XValues.Count;
                rowCount += 2;
            }

            object[,] exportSource = new object[rowCount + dataSeries.Count * 2, 5];
            int rowNumber = 0;
            exportSource[rowNumber, 0] = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
            rowNumber += 2;
            foreach (var data in dataSeries)
            {
                exportSource[rowNumber, 0] = data.Label;
                exportSource[rowNumber, 1] = exportData.StandardPlotData.XLabel;
                exportSource[rowNumber, 2] = exportData.StandardPlotData.YLabel;
                rowNumber++;
                for (int index = 0; index < data.XValues.Count; index++)
                {
                    // GetObjectToExport returns a number when it can, so the sheet gets numeric
                    // cells; a non-positive value on a log axis becomes the "#N/A" text.
                    exportSource[rowNumber, 1] = GetObjectToExport(data.XValues[index], exportData.ExportPlotData.IsXLogarithmic);
                    exportSource[rowNumber, 2] = GetObjectToExport(data.Values[index], exportData.ExportPlotData.IsYLogarithmic);
                    rowNumber++;
                }
                rowNumber++;
            }
            return exportSource;
        }

        /// <summary>
        /// Same layout and row sizing as the endpoint plot, built from ExportPlotData. Any
        /// exception is logged and null is returned, so callers must be ready for a null array.
        /// </summary>
        private static object[,] GetExportPlotData(ExportData exportData)
        {
            try
            {
                if (exportData.ExportPlotData.DataSeriesInfo == null)
                {
                    return GetTitleData(exportData.PageType);
                }

                var dataSeries = exportData.ExportPlotData.DataSeriesInfo;
                int rowCount = 3;
                foreach (var data in dataSeries)
                {
                    rowCount += data.XValues.Count;
                    rowCount += 2;
                }

                object[,] exportSource = new object[rowCount + dataSeries.Count * 2, 5];
                int rowNumber = 0;
                exportSource[rowNumber, 0] = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
                rowNumber += 2;
                for (int index = 0; index < dataSeries.Count; index++)
                {
                    exportSource[rowNumber, 0] = dataSeries[index].Label;
                    exportSource[rowNumber, 1] = exportData.ExportPlotData.XLabel;
                    exportSource[rowNumber, 2] = exportData.ExportPlotData.YLabel;
                    rowNumber++;
                    for (int dataIndex = 0; dataIndex < dataSeries[index].XValues.Count; dataIndex++)
                    {
                        exportSource[rowNumber, 1] = GetObjectToExport(dataSeries[index].XValues[dataIndex], exportData.ExportPlotData.IsXLogarithmic);
                        exportSource[rowNumber, 2] = GetObjectToExport(dataSeries[index].Values[dataIndex], exportData.ExportPlotData.IsYLogarithmic);
                        rowNumber++;
                    }
                    rowNumber++;
                }
                return exportSource;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Series go across as columns and share the first series' x values. Example: 3 series of
        /// 40 points make 45 rows by 5 columns: title in row 0, labels in row 2 from column 2, axis
        /// titles in row 3, and points in rows 4 to 43. Every series needs at least as many values
        /// as the first, or the catch logs the error and returns null.
        /// </summary>
        private static object[,] GetExportPlotDataHorizontal(ExportData exportData)
        {
            try
            {
                if (exportData.ExportPlotData.DataSeriesInfo == null)
                {
                    return GetTitleData(exportData.PageType);
                }

                var dataSeries = exportData.ExportPlotData.DataSeriesInfo;
                int rowCount;
                int columnCount;
                object[,] exportSource;
                int rowNumber = 0;
                // With no series only the title cell is returned.
                if (dataSeries.Count == 0)
                {
                    rowCount = 1;
                    columnCount = 1;
                    exportSource = new object[rowCount, columnCount];
                    exportSource[0, 0] = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
                    return exportSource;
                }
                rowCount = dataSeries[0].XValues.Count + 5;
                columnCount = dataSeries.Count + 2;
                exportSource = new object[rowCount, columnCount];

                exportSource[rowNumber, 0] = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
                rowNumber += 2;
                for (int index = 0; index < dataSeries.Count; index++)
                {
                    exportSource[rowNumber, index + 2] = dataSeries[index].Label;
                }
                rowNumber++;

                exportSource[rowNumber, 1] = exportData.ExportPlotData.XLabel;
                for (int index = 0; index < dataSeries.Count; index++)
                {
                    exportSource[rowNumber, index + 2] = exportData.ExportPlotData.YLabel;
                }
                rowNumber++;

                for (int pointIndex = 0; pointIndex < dataSeries[0].Values.Count; pointIndex++)
                {
                    exportSource[rowNumber, 1] = GetObjectToExport(dataSeries[0].XValues[pointIndex], exportData.ExportPlotData.IsXLogarithmic);
                    for (int index = 0; index < dataSeries.Count; index++)
                    {
                        exportSource[rowNumber, index + 2] = GetObjectToExport(dataSeries[index].Values[pointIndex], exportData.ExportPlotData.IsYLogarithmic);
                    }
                    rowNumber++;
                }
                return exportSource;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same block layout as the other plots, with the lower and upper error bars in columns 3
        /// and 4. The row count is 3 plus each series' values plus 2, plus 2 spare rows.
        /// </summary>
        private static object[,] GetRelativePlotData(ExportData exportData)
        {
            if (exportData.RelativePlotData.DataSeries == null || exportData.RelativePlotData.DataSeries.Count == 0
                                                               || exportData.RelativePlotData.XLabels.Count == 0)
            {
                return GetTitleData(exportData.PageType);
            }

            int rowCount = 3;
            foreach (var data in exportData.RelativePlotData.DataSeries)
            {
                rowCount += data.Values.Count;
                rowCount += 2;
            }

            object[,] exportSource = new object[rowCount + 2, 5];
            int rowNumber = 0;
            exportSource[rowNumber, 0] = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
            rowNumber += 2;
            foreach (var data in exportData.RelativePlotData.DataSeries)
            {
                exportSource[rowNumber, 0] = data.Label;
                exportSource[rowNumber, 1] = exportData.RelativePlotData.XLabel;
                exportSource[rowNumber, 2] = exportData.RelativePlotData.YLabel;

                //Error Bars case
                if (exportData.RelativePlotData.HiLoSeries != null)
                {
                    if (((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues.Count > 0)
                    {
                        exportSource[rowNumber, 3] = LocalizationManager.UpperErrorBars;
                    }

                    if (((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues.Count > 0)
                    {
                        exportSource[rowNumber, 4] = LocalizationManager.LowerErrorBars;
                    }
                }
                rowNumber++;

                for (int index = 0; index < data.Values.Count && index < exportData.RelativePlotData.XLabels.Count; index++)
                {
                    // An x value is a 1-based position in XLabels, so an x value of 1.0 shows
                    // XLabels[0]. The y value is written without any log-scale handling.
                    exportSource[rowNumber, 1] = exportData.RelativePlotData.XLabels[(int)data.XValues[index] - 1];
                    exportSource[rowNumber, 2] = GetObjectToExport(data.Values[index]);

                    //Error Bars case
                    if (exportData.RelativePlotData.HiLoSeries != null)
                    {
                        // The error bars run beside the x positions of the points that have one.
                        var errorIndex = ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).XValues.IndexOf(data.XValues[index]);
                        if (errorIndex >= 0 && ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues.Count > errorIndex)
                        {
                            exportSource[rowNumber, 3] = GetObjectToExport(((HighLowSeries)exportData.RelativePlotData.HiLoSeries).LowValues[errorIndex]);
                        }

                        if (errorIndex >= 0 && ((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues.Count > errorIndex)
                        {
                            exportSource[rowNumber, 4] = GetObjectToExport(((HighLowSeries)exportData.RelativePlotData.HiLoSeries).HighValues[errorIndex]);
                        }
                    }
                    rowNumber++;
                }
                rowNumber++;
            }

            return exportSource;
        }

        /// <summary>
        /// Points are grouped into one block per distinct target, in the order each target first
        /// appears; the row count is sized per series, as in the other plot layouts.
        /// </summary>
        private static object[,] GetAllelePlotData(ExportData exportData)
        {
            if (exportData.ExportPlotData.DataSeriesInfo == null)
            {
                return GetTitleData(exportData.PageType);
            }

            var dataSeries = exportData.ExportPlotData.DataSeriesInfo;
            int rowCount = 3;
            foreach (var data in dataSeries)
            {
                rowCount += data.XValues.Count;
                rowCount += 2;
            }

            object[,] exportSource = new object[rowCount + dataSeries.Count * 2, 5];
            int rowNumber = 0;
            exportSource[rowNumber, 0] = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
            rowNumber += 2;
            var targetLabels = dataSeries.Select(e => e.Target).Distinct();
            foreach (var targetLabel in targetLabels)
            {
                exportSource[rowNumber, 0] = targetLabel;
                exportSource[rowNumber, 1] = exportData.ExportPlotData.XLabel;
                exportSource[rowNumber, 2] = exportData.ExportPlotData.YLabel;
                rowNumber++;
                foreach (var data in dataSeries.Where(e => e.Target == targetLabel))
                {
                    for (int index = 0; index < data.XValues.Count; index++)
                    {
                        exportSource[rowNumber, 1] = GetObjectToExport(data.XValues[index], exportData.ExportPlotData.IsXLogarithmic);
                        exportSource[rowNumber, 2] = GetObjectToExport(data.Values[index], exportData.ExportPlotData.IsYLogarithmic);
                        rowNumber++;
                    }
                }

                rowNumber++;
            }
            return exportSource;
        }

        /// <summary>
        /// Cells that GetDisplayValue cannot find are skipped, so the later cells of that row move
        /// one column left. In the time and temperature step columns an empty value becomes dashes;
        /// in other columns a null value stays null.
        /// </summary>
        private static object[,] GetThermalProfileData(ExportData exportData)
        {
            int columnCount = exportData.ColumnHeaderDataCollection.Where(col => col.IsVisible).Count() + 1;
            int rowCount = exportData.ThermalProfileDataRowCollection.Count + 1;

            string exportDecimalSeparator = ApplicationConfigurations.ExportDecimalSeparator;

            object[,] data = new object[rowCount, columnCount];
            string columnDisplayValue = string.Empty;
            int columnNumber = 0;
            int rowNumber = 0;
            foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
            {
                if (columnHeaderDataItem.IsVisible)
                {
                    data[rowNumber, columnNumber] = columnHeaderDataItem.Name;
                    columnNumber++;
                }
            }
            foreach (var thermalProfileDataRow in exportData.ThermalProfileDataRowCollection)
            {
                columnNumber = 0;
                rowNumber++;
                foreach (var columnHeaderDataItem in exportData.ColumnHeaderDataCollection)
                {
                    if (!columnHeaderDataItem.IsVisible || !thermalProfileDataRow.GetDisplayValue(columnHeaderDataItem.PropertyField, out columnDisplayValue))
                    {
                        continue;
                    }

                    if ((columnHeaderDataItem.PropertyField == LocalizationManager.TimeStep || columnHeaderDataItem.PropertyField == LocalizationManager.TemperatureStep))
                    {
                        if (string.IsNullOrEmpty(columnDisplayValue))
                        {
                            data[rowNumber, columnNumber] = LocalizationManager.ThreeDash;
                        }
                        else
                        {
                            data[rowNumber, columnNumber] = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                        }
                    }
                    else
                    {
                        data[rowNumber, columnNumber] = GetStringToExport(columnDisplayValue, exportDecimalSeparator);
                    }

                    columnNumber++;
                }
            }
            return data;
        }

        /// <summary>
        /// A one-cell array with the localized page name, returned when a plot page has nothing to
        /// list.
        /// </summary>
        private static object[,] GetTitleData(PageType pageType)
        {
            object[,] data = new object[1, 1];
            data[0, 0] = LocalizationManager.GetLocalizedString(pageType.ToString());
            return data;
        }

        #endregion

        #region ..Static Methods..

        /// <summary>
        /// Gets the object to export. Change the string to double datatype if possible.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isLogScale">if set to <c>true</c> [is log scale].</param>
        /// <returns>System.Object.</returns>
        private static object GetObjectToExport(string value, bool isLogScale = false)
        {
            // Parsing uses the current culture. A parsable value is returned as a double, so a
            // spreadsheet receives a number rather than text; anything else is returned as the
            // same text.
            if (value == null)
                return null;

            double doubleValue;
            if (double.TryParse(value.ToString(), out doubleValue))
            {
                return GetObjectToExport(doubleValue, isLogScale);
            }
            return value.ToString();
        }

        /// <summary>
        /// Gets the object to export. Change the string to double datatype if possible.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isLogScale">if set to <c>true</c> [is log scale].</param>
        /// <returns>System.Object.</returns>
        private static object GetObjectToExport(double value, bool isLogScale = false)
        {
            // Example: 0 or -1.5 on a log axis becomes the "#N/A" text. NaN and infinities are
            // returned as invariant-culture text such as "NaN"; every other value comes back as
            // the boxed double.
            if (isLogScale && value <= 0.0)
            {
                return LOG_SCALE_SUBSTITUTE;
            }
            if (Double.IsInfinity(value) || Double.IsNaN(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>
        /// Gets the string to export.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <param name="isLogScale">if set to <c>true</c> [is log scale].</param>
        /// <returns>System.String.</returns>
        private static string GetStringToExport(string value, string format, bool isLogScale = false)
        {
            // Parsing uses the current culture. A parsable value is rewritten with the given
            // decimal separator, and any other text comes back unchanged.
            if (value == null)
                return null;

            double doubleValue;
            if (double.TryParse(value.ToString(), out doubleValue))
            {
                return GetStringToExport(doubleValue, format, isLogScale);
            }
            return value.ToString();
        }

        /// <summary>
        /// Gets the error bar of the point at the x position as text, or an empty string when that point has none.
        /// </summary>
        /// <param name="xValues">The x positions of the points that have an error bar.</param>
        /// <param name="values">The error bar values, one for each of those x positions.</param>
        /// <param name="xValue">The x position of the point.</param>
        /// <param name="format">The format.</param>
        /// <returns>System.String.</returns>
        private static string GetErrorBarToExport(IList<double> xValues, IList<double> values, double xValue, string format)
        {
            // The lookup is an exact double comparison, so a point matches only when its x value
            // is exactly equal to an entry in the error series.
            int index = xValues.IndexOf(xValue);
            return index < 0 ? string.Empty : GetStringToExport(values[index], format);
        }

        /// <summary>
        /// Gets the string to export.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <param name="isLogScale">if set to <c>true</c> [is log scale].</param>
        /// <returns>System.String.</returns>
        private static string GetStringToExport(double value, string format, bool isLogScale = false)
        {
            // Non-positive values on a log axis become the "#N/A" text instead of a number.
            if (isLogScale && value <= 0.0)
            {
                return LOG_SCALE_SUBSTITUTE;
            }
            return GetFormattedDoubleString(value, format);
        }

        /// <summary>
        /// Returns formatted string.
        /// </summary>
        /// <param name="value">Double value.</param>
        /// <param name="format">Formatting type.</param>
        /// <returns>Formatted string.</returns>
        private static string GetFormattedDoubleString(double value, string format)
        {
            // The one static NumberFormatInfo is changed before every use, so its decimal
            // separator is always the one passed in. Example: 1234.5 with "," gives "1234,5"; the
            // default general format adds no group separators.
            nfi.NumberDecimalSeparator = format;
            return value.ToString(nfi);
        }


        /// <summary>
        /// Gets a valid extension for the system to continue opening.
        /// </summary>
        /// <param name="exApp"></param>
        public string GetValidFileExtension(Excel.Application exApp)
        {
            // Example: a version "16.0" gives "16", which parses to 16 and picks ".xlsx". A
            // version "9.0" gives "9.", which does not parse, so major stays 0 and ".xls" is
            // chosen.
            string extension = XLS_FILE_EXTENSION;
            if (!string.IsNullOrEmpty(exApp.Version))
            {
                int major;
                int.TryParse(exApp.Version.Substring(0, 2), out major);
                extension = major >= 12 ? XLS2007_FILE_EXTENSION : XLS_FILE_EXTENSION;
            }
            return extension;
        }
        #endregion

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="errorLogMessage">Message to be logged.</param>
        /// <param name="errorMethodName">Name of the method that caught the error.</param>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            // Example log line: "ExportManager.cs - ExportInstrumentData(): Excel is not
            // installed."
            Logger.LogToTemp(string.Format(@"ExportManager.cs - {0}: {1}", errorMethodName, errorLogMessage));
        }
    }
}
