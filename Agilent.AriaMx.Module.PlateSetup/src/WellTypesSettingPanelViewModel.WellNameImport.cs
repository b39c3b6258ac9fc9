/*
 * Imports well names for the plate from a comma-separated text file or an Excel workbook and
 * applies them to the plate protocol. It also handles plate protocol and dye setting change
 * events, data-error queries and undo-redo notifications for the well types panel. A background
 * worker's DoWork handler (ImportWellNameFromText or ImportWellNameFromExcel) leaves a
 * StreamReader of "well id,well name" lines in m_importWellNameReader. On failure it leaves that
 * field null with a message in m_importExcelErrorMessage. ImportWellNameWorker_RunWorkerCompleted
 * reads that shared state, matches each id to a well, writes the names inside one undo-redo action
 * and reports the outcome. Its finally block disposes the reader and unsubscribes the import
 * event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Agilent.AriaMx.Module.PlateSetup.Models;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, IDataErrorInfo, INotifyAction
    {
        #region Event Handlers

        /// <summary>
        /// Runs on completion of the import worker and consumes the reader it left behind. Every
        /// return below still passes through the finally block, which hides the progress bar,
        /// disposes the reader, clears the extension and unsubscribes the import event.
        /// </summary>
        private void ImportWellNameWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            var validWellId = false;
            bool truncated = false;
            string message = null;

            // Each entry is stored as "wellIndex,name". For example, an "A1,Sample" line whose id
            // matches well 0 becomes "0,Sample", which the apply loop splits again.
            var importedWellNames = new List<string>();

            try
            {
                // A null reader means the DoWork handler failed, so its saved message is shown and
                // then cleared so it is not reused by a later import.
                if (m_importWellNameReader == null) //null reader returned from worker
                {
                    ShowProgressBar(false);
                    ShowErrorMessageAction(m_importExcelErrorMessage);
                    m_importExcelErrorMessage = String.Empty;
                    return; //decided to return. there is nothing can be improved further at this point.
                }

                if (m_importWellNameReader.EndOfStream)
                {
                    m_importWellNameReader.Dispose();
                    ShowProgressBar(false);
                    ShowInformationMessageAction(LocalizationManager.NoWellNameImported);
                    return;
                }

                // Any line with two or more columns whose first column matches no well identifier
                // stops the whole read. A line with a single non-empty column leaves validWellId
                // false but reading continues, so such a line at the end of the file still yields
                // the invalid-id error.
                while (!m_importWellNameReader.EndOfStream)
                {
                    var line = m_importWellNameReader.ReadLine();
                    // Splitting on every comma means a name containing a comma keeps only the text
                    // before it, because only values[1] is used.
                    var values = line.Split(',');

                    validWellId = false; // will be set to true if a valid wellId is found in the line read

                    if (values.Length >= 2) //must be at least two columns, one for wellId, one for wellname
                    {
                        string wellIdString = values[0].ToUpper().Trim();

                        // search well id to see if this file contains wellnames for this plate type
                        // remember the well index when valid wellId's are found, skip any invalid wellIds
                        for (int wellIndex = 0; wellIndex < PlateProtocolModel.WellCount; wellIndex++)
                        {
                            // The id is compared after upper-casing and trimming, and it is
                            // matched against each well's identifier computed with the default
                            // plate width. Only the first matching well is taken.
                            if (wellIdString.Equals(PlateProtocolModel[wellIndex].GetWellIndentifier(wellIndex, Plate<object>.DefaultPlateWidth)))
                            {
                                importedWellNames.Add(String.Format("{0},{1}", wellIndex, values[1].Trim()));

                                validWellId = true;
                                break;
                            }
                        }

                        if (validWellId == false)
                            break; // this new db may be for another plate type, abort reading this file(db), break out of while loop
                    }
                    else if (values[0].Equals(String.Empty))
                    {
                        validWellId = true; // blank line
                    }
                }

                // This reflects the last line examined. After an early break it is false, so no
                // names are applied even if earlier lines matched.
                if (validWellId == false)
                {
                    ShowErrorMessageAction(LocalizationManager.InvalidWellId);
                    return;
                }

                if (importedWellNames.Count != 0)
                {
                    // StartAction here and EndAction below bracket the name changes and the
                    // NotifyUndoRedo calls within one undo-redo action of the "PlateSetup" manager
                    // for this Key.
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();

                    // The audit entry records the import source file and is written only in
                    // compliance mode when an audit trail service is available.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        AddAuditTrail(Agilent.AriaMx.Infrastructure.AuditTrailServices.AuditTrailStringBuilder.Compose(Infrastructure.AuditTrailServices.AuditComponent.PlateSetup, 
                            string.Format("{0} from {1}", LocalizationManager.ImportWellName, m_fileName)));
                    }

                    string[] nameAndValue;
                    int index;
                    foreach (var data in importedWellNames)
                    {
                        nameAndValue = data.Split(',');
                        index = Int32.Parse(nameAndValue[0]);
                        // A trailing semicolon is removed before the length check, so it does not
                        // count toward the 20-character limit.
                        if (nameAndValue[1].EndsWith(";"))
                            nameAndValue[1] = nameAndValue[1].TrimEnd(';');

                        // Names longer than 20 characters are cut to their first 20 characters and
                        // the user is told afterwards. For example, a 25-character name keeps
                        // characters 0 to 19.
                        if (nameAndValue[1].Length > 20)
                        {
                            truncated = true;
                            nameAndValue[1] = nameAndValue[1].Substring(0, 20);
                        }
                        PlateProtocolModel[index].WellNamesToDisplay = nameAndValue[1].Trim();
                    }

                    // NotifyUndoRedo is given the value before the change. When the type selection
                    // changed since the last notification, the old value is the negation of the
                    // current one; for example, a current true with the changed flag set reports
                    // false.
                    if (m_isSelectedTypeChanged)
                    {
                        NotifyUndoRedo("IsTypeSelected", !m_isTypeSelected);
                    }
                    else
                    {
                        NotifyUndoRedo("IsTypeSelected", m_isTypeSelected);
                    }
                    if (m_isSelectedSampleChanged)
                    {
                        NotifyUndoRedo("IsSampleSelected", !m_isSampleSelected);
                    }
                    else
                    {
                        NotifyUndoRedo("IsSampleSelected", m_isSampleSelected);
                    }
                    NotifyUndoRedo("IsNameSelected", m_isNameSelected);
                        

                    // Switches the display to well names and publishes the choice, so other
                    // listeners for this Key show names instead of sample names.
                    IsWellNamesToDisplay = true;
                    IsSampleName = false;
                    m_eventAggregator.GetEvent<ChangeWellNameEvent>()
                    .Publish(new KeyValuePair<string, Infrastructure.WellNameDisplayLabel>(Key,
                    Infrastructure.WellNameDisplayLabel.WellName));
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();

                    // The name option is marked selected only after the undo-redo action ends. The
                    // changed flags are then reset so the next import reports current values as
                    // old values.
                    m_isNameSelected = true;
                    m_isSelectedNameChanged = true;

                    RaisePropertyChanged<bool>(() => (IsTypeSelected));
                    RaisePropertyChanged<bool>(() => (IsNameSelected));
                    RaisePropertyChanged<bool>(() => (IsSampleSelected));
                    RaisePropertyChanged<bool>(() => (IsNameSelected));

                    m_isSelectedTypeChanged = false;
                    m_isSelectedNameChanged = false;
                    m_isSelectedSampleChanged = false;

                    if (truncated)
                        message = LocalizationManager.WellNameImportSuccess
                            + "\n\n" + LocalizationManager.WellNameTruncated;
                    else
                        message = LocalizationManager.WellNameImportSuccess;

                    ShowInformationMessageAction(message);
                }
                else ShowInformationMessageAction(LocalizationManager.NoWellNameImported);
            }
            catch
            {
                ShowErrorMessageAction(LocalizationManager.WellNameImportError);
                return; //decided to return. there is nothing can be improved further at this point.
            }
            finally
            {
                ShowProgressBar(false);
 
                CleanUpImportWellName();
                UnsubscribeImportWellnameEvent();
            }
        }

        /// <summary>
        /// Cleanup the import wellname from file resources and variables.
        /// </summary>
        private void CleanUpImportWellName()
        {
            if (m_importWellNameReader != null)
            {
                m_importWellNameReader.Dispose();
                m_importWellNameReader = null;
            }

            if (!string.IsNullOrEmpty(m_extension))
            {
                m_extension = String.Empty;
            }
        }

        /// <summary>
        /// Imports the well name from excel.
        /// </summary>
        private void ImportWellNameFromExcel(object sender, DoWorkEventArgs e)
        {
            // Looks up the registered ProgID first, so a machine without Excel gets a specific
            // message instead of a COM creation exception.
            Type excelType = Type.GetTypeFromProgID("Excel.Application");
            if (excelType == null)
            {
                m_importExcelErrorMessage = LocalizationManager.ExcelNotInstalledMessage;
                return;
            }

            Application excelInstance = null;
            try
            {
                //Excel application instance
                excelInstance = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

                // Workbooks.Open is given the file name as stored. Any exception from here on is
                // logged, and the error message carries the exception text.
                m_workbook = excelInstance.Workbooks.Open(m_fileName);

                if (m_workbook == null)
                {
                    m_importExcelErrorMessage = string.Format(LocalizationManager.InvalidWorksheetCount, m_workbook.Sheets.Count);
                    return;
                }

                m_totalSheets = m_workbook.Sheets.Count;
                if (m_totalSheets <= 0)
                {
                    m_importExcelErrorMessage = string.Format(LocalizationManager.InvalidWorksheetCount, m_workbook.Sheets.Count);
                    return;
                }
                
                CheckSheets();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                m_importWellNameReader = null;
                m_importExcelErrorMessage = string.Format("{0}. {1}", LocalizationManager.WellNameImportError, ex.Message);
            }
            finally
            {
                if (m_workbook != null)
                {
                    m_workbook.Close(false);
                }
                if (excelInstance != null)
                {
                    excelInstance.Quit();
                }
                ReleaseComObject(m_worksheet);
                ReleaseComObject(m_workbook);
                ReleaseComObject(excelInstance);
                ResetImportWellNameCounterAndFlag();
            }
        }

        /// <summary>
        /// Checks the sheets.
        /// </summary>
        private void CheckSheets()
        {
            string sheetName;
            for (int i = 1; i <= m_totalSheets; i++)
            {
                m_worksheet = m_workbook.Sheets[i];
                sheetName = m_worksheet.Name;

                var usedRange = m_worksheet.UsedRange;
                // A used range of a single cell is treated as an empty sheet.
                var totalRow = usedRange.Count;
                if (usedRange.Count == 1)
                {
                    if (i == m_totalSheets) //last sheets and found nothing
                    {
                        m_importExcelErrorMessage = LocalizationManager.EmptyWorksheet;
                        return;
                    }
                }
                else
                {
                    Range firstRow = usedRange.Rows[1];
                    int firstColumn = usedRange.Column;
                    // Last column index of the used range. For example, a used range starting in
                    // column 3 and spanning 4 columns gives 4 - 1 + 3 = 6, so columns 3 to 6 are
                    // checked.
                    int totalColumns = usedRange.Columns.Count - 1 + firstColumn;

                    // The flags and counters are reset for each sheet because CheckWellHeaderCell
                    // only adds to them.
                    m_hasWellID = false;
                    m_hasWellName = false;
                    m_wellIdColumnCounter = 0;
                    m_wellNameColumnCounter = 0;
                    CheckWellHeaderCell(firstColumn, totalColumns);
                    if (m_hasWellID == false || m_hasWellName == false)
                    {
                        if (i == m_totalSheets) //last sheet countdown, report when none match
                        {
                            m_importExcelErrorMessage = LocalizationManager.NoHeaderColumns;
                            return;
                        }
                    }
                    else
                    {
                        //2 cells found for 1 sheet meaning 1 header with this name
                        if (m_wellIdColumnCounter != 1 || m_wellNameColumnCounter != 1)
                        {
                            m_importExcelErrorMessage = string.Format(LocalizationManager.InvalidHeaderColumns, sheetName);
                            return;
                        }

                        // The well id header must fill the whole cell, but the well name header
                        // may be part of a cell's text. Both searches ignore case and look at cell
                        // values in the range's first row.
                        Range foundWellIdRange = firstRow.Find(LocalizationManager.WellId, Type.Missing, XlFindLookIn.xlValues, XlLookAt.xlWhole
                            , Type.Missing, XlSearchDirection.xlNext, false, Type.Missing, Type.Missing);
                        Range foundWellNameRange = firstRow.Find(LocalizationManager.WellName, Type.Missing, XlFindLookIn.xlValues, XlLookAt.xlPart
                            , Type.Missing, XlSearchDirection.xlNext, false, Type.Missing, Type.Missing);

                        if (foundWellIdRange == null || foundWellNameRange == null)
                        {
                            m_importExcelErrorMessage = LocalizationManager.NoHeaderColumns;
                            return;
                        }
                        
                        GetImportFromExcelStream(foundWellIdRange, foundWellNameRange);
                        return;
                    }
                }//end else
            }
        }

        /// <summary>
        /// Gets the import from excel stream.
        /// </summary>
        /// <param name="wellRange">The well range.</param>
        /// <param name="wellNameRange">Name of the well range.</param>
        private void GetImportFromExcelStream(Range wellRange, Range wellNameRange)
        {
            var firstRow = 2;
            var firstColumn = wellRange.Row;
            var wellColumn = wellRange.Column;
            var firstNameColumn = wellNameRange.Row;
            var wellNameColumn = wellNameRange.Column;

            Range firstCell = m_worksheet.Cells[firstColumn, wellColumn];
            Range lastCell = m_worksheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);
            var lastRow = lastCell.Row;

            MemoryStream stream = new MemoryStream();
            byte[] comma = Encoding.UTF8.GetBytes(",");
            byte[] crlf = Encoding.UTF8.GetBytes(Environment.NewLine);
            for (var i = firstRow; i <= lastRow; i++)
            {
                Range wellCell = m_worksheet.Cells[i, wellColumn];
                Range wellNameCell = m_worksheet.Cells[i, wellNameColumn];
                string wellText = wellCell.Text;
                string wellNameText = wellNameCell.Text;

                // A row is kept when either cell has text. A row with only a name becomes ",name",
                // whose empty id matches no well and so ends the read with the invalid-id error.
                if (!string.IsNullOrEmpty(wellText) || !string.IsNullOrEmpty(wellNameText))
                {
                    var wellByte = Encoding.UTF8.GetBytes(wellText);
                    var wellNameByte = Encoding.UTF8.GetBytes(wellNameText);
                    stream.Write(wellByte, 0, wellByte.Length);
                    stream.Write(comma, 0, comma.Length);
                    stream.Write(wellNameByte, 0, wellNameByte.Length);
                    stream.Write(crlf, 0, crlf.Length);
                }
            }
            // The position is rewound so the completion handler reads from the first line. The
            // reader takes over the stream and disposes it.
            stream.Position = 0;
            m_importWellNameReader = new StreamReader(stream);
        }

        /// <summary>
        /// Checks the well header cell.
        /// </summary>
        /// <param name="firstColumn">The first column.</param>
        /// <param name="totalColumns">The total columns.</param>
        private void CheckWellHeaderCell(int firstColumn, int totalColumns)
        {
            Range cell;
            string name;
            for (int j = firstColumn; j <= totalColumns; j++)
            {
                cell = m_worksheet.Cells[1, j];
                name = cell.Text;

                if (name.IndexOf(LocalizationManager.WellId, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    m_hasWellID = true;
                    m_wellIdColumnCounter++;
                }

                if (name.IndexOf(LocalizationManager.WellName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    m_hasWellName = true;
                    m_wellNameColumnCounter++;
                }
            }
        }

        /// <summary>
        /// Resets the import well name counter and flag.
        /// </summary>
        private void ResetImportWellNameCounterAndFlag()
        {
            m_wellIdColumnCounter = 0;
            m_wellNameColumnCounter = 0;
            m_totalSheets = 0;

            m_hasWellID = false;
            m_hasWellName = false;
        }

        /// <summary>
        /// Imports the well name from text.
        /// </summary>
        private void ImportWellNameFromText(object sender, DoWorkEventArgs e)
        {
            m_importWellNameReader = new StreamReader(m_fileName);
            
            if (m_importWellNameReader == null)
            {
                m_importExcelErrorMessage = LocalizationManager.WellNameImportError;
            }
        }

        /// <summary>
        /// Releases the COM object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        private void ReleaseComObject<T>(T obj) 
        {
            if (obj != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
            }
        }

        /// <summary>
        /// ActiveWellIndex changes only refresh the selection. Optical path list or reference dye
        /// changes also rebuild the normalizer dyes before refreshing the selection.
        /// </summary>
        private void PlateProtocolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveWellIndex")
            {
                UpdateActiveWellSelection();
            }
            else if (e.PropertyName == "DefaultOpticalPathList" || e.PropertyName == "ReferenceDye")
            {
                if (e.PropertyName == "DefaultOpticalPathList")
                {
                    UpdateReferenceDyes();
                }
                else if (e.PropertyName == "ReferenceDye")
                {
                    // The panel's ReferenceDye is updated only when it differs from the protocol's
                    // value. An empty protocol value is shown as the localized "None".
                    if (ReferenceDye != PlateSetupScreenModel.PlateProtocol.ReferenceDye)
                    {
                        var name = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                        if (string.IsNullOrEmpty(name))
                            name = LocalizationManager.GetLocalizedString("None");

                        ReferenceDye = name;
                    }

                    SetAnalysisTerms();
                }

                UpdateNormalizerDyes(); // update normalizer dyes on reference dye changes 
                UpdateActiveWellSelection(); //update normalizer selection 
            }
        }

        /// <summary>
        /// Plate Protocol's model elements' changed event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlateProtocolModel_ElementChanged(object sender, ModelNew.Generic.GeneralNew.ElementChangedEventArgs e)
        {
            // Element changes are ignored while the protocol is adjusting values. Otherwise, only
            // item changes caused by a well name change refresh the active well selection.
            if (PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting) return;

            if (e is ModelNew.Generic.GeneralNew.ItemChangedEventArgs<ModelNew.PlateSetup.IPlateProtocolWell>)
            {
                var eventArgs = (e as ModelNew.Generic.GeneralNew.ItemChangedEventArgs<ModelNew.PlateSetup.IPlateProtocolWell>)
                    .CauseEventArgs as ModelNew.PlateSetup.WellNameChangedEventArgs;
                if (eventArgs != null)
                {
                    UpdateActiveWellSelection();
                }
            }
        }


        /// <summary>
        /// Dyes the setting information_ property changed for undo redo.
        /// </summary>
        /// <remarks>For redo/undo history updating</remarks>
        private void DyeSettingInfo_PropertyChangedForUndoRedo(object sender, PropertyChangedEventArgs e)
        {
            if (!m_isPerformingUndoRedo) return;

            DyeSettingInfo obj = (DyeSettingInfo)sender;

            var dyeIndex = obj.PathIndex;

            switch(e.PropertyName)
            {
                case "IsUsed":
                    m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>()
                    .Publish(new KeyValuePair<string, DyeSettingInfo>(Key, m_dyeSettings[dyeIndex]));
                    break;
                default:
                    break;

            }
        }
        #endregion


        #region IDataErrorInfo Members

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the stored error message only for SampleName and BiologicalReplicateId, and only
        /// when it is non-empty. Every other property is reported as having no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "SampleName" || columnName == "BiologicalReplicateId")
                {
                    if (!String.IsNullOrEmpty(m_errorMessage))
                        return m_errorMessage;
                }

                return null;
            }
        }

        #endregion


        #region INotifyAction members
        public event EventHandler<NotifyActionEventArgs> NotifyAction;
        public void Register()
        {
        }

        public void Unregister()
        {
        }

        /// <summary>
        /// Notifies the undo redo.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyUndoRedo(string propertyName, object oldValue)
        {
            if (NotifyAction != null)
                NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
        }
        #endregion

        /// <summary>
        /// Builds a normalizer entry that starts unselected, with the dye name as both target and
        /// display text. It is enabled only when the dye has a name.
        /// </summary>
        private static NormalizerDyeData CreateNormalizer(DyeInfo p)
        {
            return new NormalizerDyeData {IsNormalizerDye = false,
                Target = p.DyeName,
                Display = p.DyeName,
                IsEnabled = !string.IsNullOrEmpty(p.DyeName)
            };
        }

        /// <summary>
        /// Returns true only when the dye is marked as a normalizer and its target is not
        /// m_noneDye.
        /// </summary>
        private bool IsNoneSelectedNormalizerDye(NormalizerDyeData dye) {
            return (dye.Target != m_noneDye && dye.IsNormalizerDye);
        }

    }
}
