/*
 * Builds a two-dimensional object table of analysis results for reports or export. An optional
 * target-information block from standard-curve results sits on top, followed by a blank row, then
 * a header row and one row per filtered result. The main GetResultTableData resolves the analysis
 * term and loads or creates the screen's stored column settings. It then asks
 * GetNewResultDataColumnList for the columns and their visibility, gathers rows through
 * FillResultData and FilterResultData, and converts each cell with GetDataInCorrectFormat. The
 * model, plate index and target-info column order are instance state, set by a constructor or by
 * the overloads before they delegate, so later calls reuse them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Interface;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Analysis.Services
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so the model, plate index and
    /// column order held below belong to one importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IAnalysisResults))]
    public class AnalysisResultsHelper : IAnalysisResults
    {
        /// <summary>
        /// Set by the three-argument constructor or by GetResultTableData(model, plateIndex,
        /// allColumns); UpdateElements and GetCurrentTermSetting skip their lookups when it is
        /// null, while the other methods dereference it directly.
        /// </summary>
        private MultiPlateRunScreenSetModel m_model;
        /// <summary>
        /// Plate used by GetNewResultDataColumnList and GetCurrentTermSetting; the plateIndex
        /// argument of the main GetResultTableData does not change it.
        /// </summary>
        private int m_plateIndex;
        /// <summary>
        /// Stored by the overload that takes targetInfoColumnOrder and read by
        /// ConvertToStandardEnum; it stays set for later calls on this instance.
        /// </summary>
        private List<string> m_targetInfoColumnOrder;

        /// <summary>
        /// Used by MEF; the model stays null until GetResultTableData(model, plateIndex,
        /// allColumns) supplies it.
        /// </summary>
        public AnalysisResultsHelper()
        {
        }

        /// <summary>
        /// Binds the helper to a model and plate up front, so the main GetResultTableData can be
        /// called directly.
        /// </summary>
        public AnalysisResultsHelper(MultiPlateRunScreenSetModel model, int plateIndex, AnalysisMode analysisMode)
        {
            m_model = model;
            m_plateIndex = plateIndex;
            AnalysisMode = analysisMode;
        }

        /// <summary>
        /// Passed to AnalysisResultDataProvider when the main rows are generated; the target-info
        /// rows always use Experiment mode instead.
        /// </summary>
        public AnalysisMode AnalysisMode { get; set; }

        /// <summary>
        /// Returns null when no column list can be built. Layout traced for 3 target-info rows and
        /// 4 result rows: target header at row 0, target values at rows 1-3, row 4 left empty, main
        /// header at row 5 and results at rows 6-9, giving 4 + 1 + 2 + 3 = 10 rows. Without
        /// standard-curve results the main header is row 0. Cells that are never written stay null.
        /// </summary>
        public object[,] GetResultTableData(bool allColumns, ResultDataDisplayMode displayMode, Plots currentActivePlots, int plateIndex, List<IResultDataRowItem> itemsToExport = null)
        {
            object[,] result = null;

            var analysisTerm = GetCurrentTermSetting(displayMode, currentActivePlots);

            // Get the settings related to the column info setting.
            string screenName = !string.IsNullOrEmpty(currentActivePlots.ToString (
            )) ? currentActivePlots.ToString() : "AmpPlots";

            // Settings for this plot are kept in the plate's analysis criteria under the plot
            // name; the branches below make sure a TextReportScreenSettings is in hand and stored
            // there.
            TextReportScreenSettings resultDataScreenSetting = new TextReportScreenSettings();

            var screenObject = m_model[plateIndex].AnalysisScreenModel.AnalysisCriteria.GetApplicationData(screenName);

            // 1. Not present
            // 2. Present, but can't cast to this class (since the object may not be de-serialized, need more work)
            if (screenObject == null)
            {
                // No stored settings yet: defaults are built from the full column list and the
                // default main-report order for this term, then stored so later calls take the
                // last branch.
                resultDataScreenSetting.ScreenName = screenName;
                ColumnHeaderDataProvider provider = new ColumnHeaderDataProvider(m_model, plateIndex);

                var useReplicates = m_model[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
                var columns = provider.GetMainReportColumnHeaderList(m_model[plateIndex].OriginalProtocolType,m_model[plateIndex].CurrentProtocolType, GetCurrentTermSetting(displayMode, currentActivePlots), useReplicates, typeof(AnalysisResultDataRowItem));
                resultDataScreenSetting.SetDefault(columns);
                resultDataScreenSetting.SetDefaulMainReportColumnsOrder(analysisTerm, columns.Select(p => p.PropertyField).ToArray());

                m_model[plateIndex].AnalysisScreenModel.AnalysisCriteria.SetApplicationData(resultDataScreenSetting.ScreenName, resultDataScreenSetting);
            }
            else if (!screenObject.GetType().Equals(typeof(TextReportScreenSettings)))
            {
                // A stored object of another type is copied into a fresh TextReportScreenSettings,
                // which then replaces it in the criteria.
                resultDataScreenSetting.UpdateScreenSettingsObject(screenObject);
                m_model[plateIndex].AnalysisScreenModel.AnalysisCriteria.SetApplicationData(currentActivePlots.ToString(), resultDataScreenSetting);
            }
            else
            {
                resultDataScreenSetting = screenObject as TextReportScreenSettings;
            }

            // Null when the plate or its criteria are missing; each column's visibility comes from
            // the settings resolved above.
            var columnsToDisplay = GetNewResultDataColumnList(analysisTerm, displayMode, currentActivePlots, resultDataScreenSetting);

            if (columnsToDisplay == null)
            {
                return result;
            }

            IEnumerable<ColumnHeaderDataItem> columnHeaderWithOrder;
            // With allColumns every column is kept, otherwise only visible ones; both lists are
            // sorted by Index.
            if (allColumns)
            {
                columnHeaderWithOrder = columnsToDisplay.OrderBy(x => x.Index);
            }
            else
            {
                columnHeaderWithOrder = columnsToDisplay.Where(x => x.IsVisible).OrderBy(x => x.Index);
            }

            // For Main Report seperate preference is required
            if (resultDataScreenSetting.SelectedColumnHeaderWithOrder != null && resultDataScreenSetting.SelectedColumnHeaderWithOrder.Count > 0)
            {
                // A non-empty stored main-report selection replaces both choices above; the fill
                // loop below still skips its hidden columns unless allColumns is set.
                columnHeaderWithOrder = resultDataScreenSetting.SelectedColumnHeaderWithOrder;
            }

            int columnCount = 0;
            int rowCount = 0;
            int targetInfoRowCount = 0;

            var headerData = new List<IResultDataRowItem>();

            // for the export function
            if (itemsToExport != null && itemsToExport.Count > 0)
            {
                // Rows supplied by the caller are used as given, without filtering.
                headerData = itemsToExport;
            }
            else
            {
                // These rows are already filtered; when there are none the table holds only the
                // header row.
                var resultData = FillResultData(analysisTerm, currentActivePlots, AnalysisMode);

                if (resultData.Count > 0)
                {
                    headerData.AddRange(FillResultData(analysisTerm, currentActivePlots, AnalysisMode));
                }
            }

            // One row is added for the header; the width is the ordered column count, or the full
            // column count when the ordered list is empty.
            rowCount = headerData.Count + 1;
            columnCount = (columnHeaderWithOrder.Count() > 0) ? columnHeaderWithOrder.Count() : columnsToDisplay.Count;
            bool isShowStartRow = false;

            // add target info table
            if (m_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
            {
                // The target-info block uses the standard-curve term; analysisTerm is not read
                // again afterwards, so the main table keeps the columns chosen earlier.
                analysisTerm = GetCurrentTermSetting(displayMode, Plots.StandardCurve);
                var tragetInfoRowItems = UpdateElements(analysisTerm);
                if (tragetInfoRowItems.Count > 0)
                {
                    isShowStartRow = true;
                    // Two extra rows: the target-info header and the blank row that separates it
                    // from the main header.
                    rowCount = rowCount + 2 + tragetInfoRowItems.Count;

                    // The array is widened to six columns for the target-info block when the main
                    // table is narrower.
                    if (columnCount < 6)
                    {
                        columnCount = 6;
                    }

                    targetInfoRowCount = rowCount;
                    result = new object[rowCount, columnCount];
                    rowCount = 0;
                    columnCount = 0;
                    // Each target-info column is written top-down: its name at row 0, then one
                    // value per target row, with numeric text converted to double.
                    var columns = ConvertToStandardEnum();

                    if (resultDataScreenSetting != null)
                    {
                        foreach (StandardCurveTableColumn column in columns)
                        {
                            rowCount = 0;
                            result[rowCount, columnCount] = column.ToString();
                            rowCount++;
                            foreach (var row in tragetInfoRowItems)
                            {
                                result[rowCount, columnCount] = this.GetDataInCorrectFormat(row.DisplayValue(column));
                                rowCount++;
                            }

                            columnCount++;
                        }
                    }
                }
                // After the fill, rowCount equals the target rows plus one, so adding one leaves a
                // blank row; with 3 targets the main header lands on row 5. When there are no
                // target rows, this value is reset to 0 below.
                targetInfoRowCount = rowCount + 1;
            }

            columnCount = 0;

            // No target-info block: the array is sized to the rows plus header and to the full
            // column list.
            if (result == null)
            {
                result = new object[headerData.Count + 1, columnsToDisplay.Count];
            }

            if (!isShowStartRow)
            {
                targetInfoRowCount = 0;
            }

            // Columns are packed to the left: columnCount advances only for columns that are
            // written, so skipped columns leave no gaps.
            foreach (var column in columnHeaderWithOrder)
            {
                rowCount = targetInfoRowCount;

                if (column.IsVisible || allColumns)
                {
                    // Fill Header
                    result[rowCount, columnCount] = this.GetDataInCorrectFormat(column.Name);
                    rowCount++;

                    // Fill Rows
                    foreach (var dataRow in headerData)
                    {
                        string valueString;
                        // Values are read by property name as display strings, then converted so
                        // that numeric cells export as doubles.
                        dataRow.GetDisplayValue(column.PropertyField, out valueString);
                        object value = this.GetDataInCorrectFormat(valueString);

                        // A %Distinct value that parses to NaN is shown as an empty cell rather
                        // than NaN.
                        if (column.Name == "%Distinct" && value is double && double.IsNaN((double)value))
                        {
                            result[rowCount, columnCount] = string.Empty;
                        }
                        else
                        {
                            result[rowCount, columnCount] = value;
                        }

                        rowCount++;
                    }

                    columnCount++;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the result data column list.
        /// </summary>
        /// <param name="analysisTerm">The analysis term.</param>
        /// <param name="displayMode">The display mode.</param>
        /// <param name="plotType">Type of the plot.</param>
        /// <param name="screenSettings">The screen settings.</param>
        /// <returns></returns>
        public List<ColumnHeaderDataItem> GetNewResultDataColumnList(AnalysisTerm analysisTerm, ResultDataDisplayMode displayMode, Plots plotType, TextReportScreenSettings screenSettings)
        {
            // Returns null when the plate index exceeds the plate count, or when the plate, its
            // screen model or its criteria is missing. Works on the instance's m_plateIndex.
            if (m_model.PlateCount < m_plateIndex || m_model[m_plateIndex] == null || m_model[m_plateIndex].AnalysisScreenModel == null || m_model[m_plateIndex].AnalysisScreenModel.AnalysisCriteria == null)
            {
                return null;
            }

            var useReplicates = m_model[m_plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            ColumnHeaderDataProvider provider = new ColumnHeaderDataProvider(m_model, m_plateIndex);
            var columns = provider.GetMainReportColumnHeaderList(m_model[m_plateIndex].OriginalProtocolType, m_model[m_plateIndex].CurrentProtocolType, analysisTerm, useReplicates, typeof(AnalysisResultDataRowItem));

            if (columns == null)
            {
                return null;
            }

            RelativeQuantityAnalysisSettingData relativeQuantityAnalysisSettingData = null;
            // Relative-quantity settings are read only for the RQ text report, where the
            // fold-change column has its own rule.
            if (displayMode == ResultDataDisplayMode.TextReport && plotType == Plots.RelativeQuantity)
            {
                relativeQuantityAnalysisSettingData = new RelativeQuantityAnalysisSettingData(m_model.AnalysisModel.ScreenSettings);
            }

            List<ColumnHeaderDataItem> columnOrder = new List<ColumnHeaderDataItem>();

            for (int i = 0; i < columns.Length; i++)
            {
                if (displayMode == ResultDataDisplayMode.TextReport && plotType == Plots.RelativeQuantity && relativeQuantityAnalysisSettingData != null)
                {
                    if (columns[i].PropertyField == "FoldChangeToCalibrator")
                    {
                        // When fold change is applied but the column is hidden in the settings,
                        // the column is forced visible and the change is written back to the
                        // settings; in every other case visibility comes from the settings.
                        if (relativeQuantityAnalysisSettingData.IsApplyFoldChange && !screenSettings.IsVisible(columns[i]))
                        {
                            columns[i].IsVisible = true;
                            screenSettings.Update(columns[i], true);
                        }
                        else
                        {
                            columns[i].IsVisible = screenSettings.IsVisible(columns[i]);
                        }
                    }
                    else
                    {
                        columns[i].IsVisible = screenSettings.IsVisible(columns[i]);
                    }
                }
                else
                {
                    columns[i].IsVisible = screenSettings.IsVisible(columns[i]);
                }
                columnOrder.Add(columns[i]);
            }

            // For Main Report seperate preference is required
            int columnOrderCount = screenSettings.GetMainReportColumnOrderCount(analysisTerm);

            // If the stored main-report order has a different number of entries than the current
            // columns, it is rewritten in the current sequence; for example, 12 stored entries
            // against 14 columns rewrites all 14 positions.
            if (columnOrderCount != columnOrder.Count())
            {
                for (int i = 0; i < columnOrder.Count; i++)
                {
                    screenSettings.UpdateMainReportColumnOrder(analysisTerm, i, columnOrder[i].PropertyField, false);
                }
            }

            return columnOrder;
        }

        /// <summary>
        /// Fills the result data rows for the specified plot.
        /// </summary>
        /// <param name="analysisTerm">The analysis term.</param>
        /// <param name="plotType">Type of the plot.</param>
        /// <param name="analysisMode">The analysis mode.</param>
        /// <returns></returns>
        public List<IResultDataRowItem> FillResultData(AnalysisTerm analysisTerm, Plots plotType, AnalysisMode analysisMode)
        {
            List<IResultDataRowItem> resultDataRows = new List<IResultDataRowItem>();
            AnalysisResultDataProvider provider = new AnalysisResultDataProvider() { Model = m_model, AnalysisTerm = analysisTerm, AnalysisMode = analysisMode };
            // The provider uses the instance model together with the given term and mode; each
            // generated row is kept only if FilterResultData passes it.
            List<IResultDataRowItem> allResultDataRows = provider.GenerateMainTextReportRowItems(plotType);

            var filteredRows = new List<IResultDataRowItem>();
            for (int i = 0; i < allResultDataRows.Count; i++)
            {
                if (FilterResultData(allResultDataRows[i]))
                {
                    filteredRows.Add(allResultDataRows[i]);
                }
            }
            // Both values of AscendingSorting copy the filtered rows in the order the provider
            // produced them.
            if (AnalysisResultDataProvider.AscendingSorting)
            {
                var filteredResultData = from resultData in filteredRows select resultData;
                if (filteredResultData.Count() > 0)
                {
                    foreach (var resultData in filteredResultData)
                    {
                        resultDataRows.Add(resultData);
                    }
                }
            }
            else
            {
                var filteredResultData = from resultData in filteredRows select resultData;
                if (filteredResultData.Count() > 0)
                {
                    foreach (var resultData in filteredResultData)
                    {
                        resultDataRows.Add(resultData);
                    }
                }
            }
            return resultDataRows;
        }

        /// <summary>
        /// Builds target-info rows for every plate, not just m_plateIndex: one per unique assigned
        /// dye name, with its dye resolved by GetDyenameforTarget and values computed in Experiment
        /// mode. Rows whose Efficiency text is "Reference" are left out, and an empty list comes
        /// back when the model is null.
        /// </summary>
        public List<TargetInfoRowItem> UpdateElements(AnalysisTerm analysisTerm)
        {
            List<TargetInfoRowItem> modelList = new List<TargetInfoRowItem>();

            if (m_model != null)
            {
                for (int i = 0; i < m_model.PlateCount; i++)
                {
                    var uniqueDyeNames =
                        m_model[i].PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();

                    foreach (var target in uniqueDyeNames)
                    {
                        var dyeName = GetDyenameforTarget(m_model[i], target);
                        var trgtInfoRowItm = new TargetInfoRowItem();
                        trgtInfoRowItm.UpdateAll(m_model, target, dyeName, analysisTerm, i,
                            AnalysisMode.Experiment);
                        if (trgtInfoRowItm.Efficiency != "Reference")
                        {
                            modelList.Add(trgtInfoRowItm);
                        }
                    }
                }
            }

            return modelList;
        }

        /// <summary>
        /// Text reports pick the term from the current plate's protocol: the allele plate-read term
        /// for allele discrimination and the threshold term otherwise. Other modes pick by plot:
        /// the dissociation term for melt plots, the threshold term for standard-curve,
        /// relative-quantity and amplification plots, and R for Plots.None or any plot not listed.
        /// </summary>
        public AnalysisTerm GetCurrentTermSetting(ResultDataDisplayMode displayMode, Plots plotType)
        {
            // R is the default for a null model and for the 3D amplification plot.
            AnalysisTerm analysisTerm = AnalysisTerm.R;

            if (m_model != null)
            {
                if (displayMode == ResultDataDisplayMode.TextReport)
                {
                    ProtocolType currentProtocolType = m_model[m_plateIndex].CurrentProtocolType;
                    if (currentProtocolType == ProtocolType.AlleleDiscrimination)
                    {
                        analysisTerm = m_model.AnalysisModel.TermSettings.AllelePlateReadTerm;
                    }
                    else
                    {
                        analysisTerm = m_model.AnalysisModel.TermSettings.ThresholdTerm;
                    }
                }
                else
                {
                    if (plotType == Plots.None)
                    {
                        return analysisTerm;
                    }

                    switch (plotType)
                    {
                        case Plots.Melt_DerivativeCurve:
                        case Plots.Melt_DifferencePlots:
                            analysisTerm = m_model.AnalysisModel.TermSettings.DissociationTerm;
                            break;
                        case Plots.StandardCurve:
                            analysisTerm = m_model.AnalysisModel.TermSettings.ThresholdTerm;
                            break;
                        case Plots.RelativeQuantity:
                            analysisTerm = m_model.AnalysisModel.TermSettings.ThresholdTerm;
                            break;
                        case Plots.Amplification_Baseline_Corrected:
                        case Plots.AmpPlots:
                            analysisTerm = m_model.AnalysisModel.TermSettings.ThresholdTerm;
                            break;
                    }
                }
            }

            return analysisTerm;
        }

        /// <summary>
        /// Returns false, hiding the row, when its target is in the dye filter or its well type is
        /// in the well-type filter for the row's plate, so the filters list what is excluded. Both
        /// filters are indexed by PlateIndex and need an entry for each plate the rows come from.
        /// </summary>
        public bool FilterResultData(IResultDataRowItem rowItem)
        {
            var dyeFilter = m_model.AnalysisModel.FilterModel.DyeFilter;
            var wellTypeFilter = m_model.AnalysisModel.FilterModel.WellTypeFilter;

            if (dyeFilter[rowItem.PlateIndex].Contains(rowItem.Target))
            {
                return false;
            }

            if (wellTypeFilter[rowItem.PlateIndex].Contains(rowItem.WellType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns any value whose text parses as a double into that double and returns everything
        /// else unchanged, null included: "12.5" becomes 12.5 and "Pass" stays a string. Parsing
        /// uses the current culture's number format.
        /// </summary>
        public object GetDataInCorrectFormat(object data)
        {
            if (data == null)
            {
                return data;
            }

            double doubleValue;
            if (!double.TryParse(data.ToString(), out doubleValue))
            {
                return data;
            }

            return doubleValue;
        }

        /// <summary>
        /// Finds the first well, in protocol order, whose optical path at position i has the target
        /// as its assigned dye name, and returns the default dye name at that same position i; when
        /// no well matches, the target name itself is returned.
        /// </summary>
        public string GetDyenameforTarget(SinglePlateRunScreenSetModel model, string target)
        {
            string result = target;
            foreach (PlateProtocolWell well in model.PlateSetupScreenModel.PlateProtocol)
            {
                for (int i = 0; i < well.OpticalPathList.ElementCount; ++i)
                {
                    if (well.OpticalPathList[i].AssignedDyeName == target)
                    {
                        return model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeName;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the instance model and plate index, then builds the analysis-result table for
        /// amplification plots; the new values remain in effect for later calls.
        /// </summary>
        public object[,] GetResultTableData(MultiPlateRunScreenSetModel model, int plateIndex, bool allColumns)
        {
            m_model = model;
            m_plateIndex = plateIndex;
            return GetResultTableData(allColumns, ResultDataDisplayMode.AnaysisResult, Plots.AmpPlots, m_plateIndex);
        }

        /// <summary>
        /// Stores the target-info column order before delegating; it stays in effect for later
        /// calls on this instance until it is replaced.
        /// </summary>
        public object[,] GetResultTableData(bool allColumns, ResultDataDisplayMode displayMode, Plots currentActivePlots,
            List<string> targetInfoColumnOrder, int plateIndex, List<IResultDataRowItem> itemsToExport = null)
        {
            m_targetInfoColumnOrder = targetInfoColumnOrder;
            return GetResultTableData(allColumns, displayMode, currentActivePlots, plateIndex, itemsToExport);
        }

        private StandardCurveTableColumn[] ConvertToStandardEnum()
        {
            // With no stored order, every StandardCurveTableColumn value is used in declared
            // order. Otherwise the names fill a five-slot array in the given order, and a name
            // that is not a member makes Enum.Parse throw ArgumentException.
            if (m_targetInfoColumnOrder == null || m_targetInfoColumnOrder.Count == 0) return (StandardCurveTableColumn[])Enum.GetValues(typeof(StandardCurveTableColumn));
            StandardCurveTableColumn[] result = new StandardCurveTableColumn[5];
            for (int i = 0; i < m_targetInfoColumnOrder.Count; i++)
            {
                result[i] = (StandardCurveTableColumn)Enum.Parse(typeof(StandardCurveTableColumn), m_targetInfoColumnOrder[i]);
            }
            return result;
        }
    }
}
