/*
 * Builds the rows of the main text report from a multi-plate run model, and sorts them for
 * display. GenerateMainTextReportRowItems walks plates, then selected wells, then optical paths.
 * It drops anything removed by the plate, well-type or dye filters and creates one row item for
 * each remaining well and dye. Each plate's baseline-correction check runs once, and its result is
 * handed to every row of that plate. Sorting attaches a comparer to the list's default collection
 * view and records the column and direction in static properties shared by all instances.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AnalysisResultDataProvider
    {
        public AnalysisResultDataProvider()
        {
            // Experiment is the mode when no model is given; the three-argument constructor chains
            // here first and then overwrites it with the caller's mode.
            AnalysisMode = AnalysisMode.Experiment;
        }

        public AnalysisResultDataProvider(MultiPlateRunScreenSetModel model, AnalysisMode mode, AnalysisTerm analysisTerm) : this()
        {
            Model = model;
            AnalysisMode = mode;
            this.AnalysisTerm = analysisTerm;
        }

        /// <summary>
        /// Get or set the current data model.
        /// </summary>
        public MultiPlateRunScreenSetModel Model { get; set; }

        /// <summary>
        /// Get or set the analysis mode.
        /// </summary>
        public AnalysisMode AnalysisMode { get; set; }

        public AnalysisTerm AnalysisTerm { get; set; }

        /// <summary>
        /// Get or set the sorting column.
        /// </summary>
        public static ColumnHeaderDataItem SortColumn { get; set; }

        /// <summary>
        /// Get or set the value whether the sorting is ascending or descending.
        /// </summary>
        public static bool AscendingSorting { get; set; }

        /// <summary>
        /// Generate the list of result data row item.
        /// </summary>
        /// <returns></returns>
        public List<IResultDataRowItem> GenerateMainTextReportRowItems(Plots activePlot)
        {
            // Passing false means the plate index is never compared, so every unfiltered plate
            // contributes rows.
            return GenerateMainTextReportRowItems(activePlot, false, -1);
        }

        /// <summary>
        /// Generate the list of result data row item.
        /// </summary>
        /// <returns></returns>
        public List<IResultDataRowItem> GenerateMainTextReportRowItems(Plots activePlot, bool selectedExperimentOnly,
            int selectedPlateIndex)
        {
            List<IResultDataRowItem> returnList = new List<IResultDataRowItem>();

            if (Model != null)
            {
                for (int plateIndex = 0; plateIndex < Model.PlateCount; plateIndex++)
                {
                    if (!Model.IsPlateFiltered(plateIndex))
                    {
                        // When selectedExperimentOnly is set, only the plate whose index equals
                        // selectedPlateIndex is processed; otherwise every plate that passes the
                        // plate filter is.
                        if ((!selectedExperimentOnly) || selectedPlateIndex == plateIndex)
                        {
                            PlateSetupScreenModel psm
                                = Model[plateIndex].PlateSetupScreenModel;
                            bool useReplicates
                                = Model[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
                            // Replicate group indexes already represented in the report, reset for
                            // each plate so groups on different plates are independent.
                            List<int> addedReplicate = new List<int>();

                            // Computed once per plate and passed unchanged into every row built
                            // for that plate.
                            bool hasBaselineCorrectionError = CheckBaselineCorrectionError(Model, plateIndex);

                            for (int wellIndex = 0; wellIndex < psm.PlateProtocol.ElementCount; wellIndex++)
                            {
                                if (psm.ShallowPlateSelection[wellIndex])
                                {
                                    string wellType = psm.PlateProtocol[wellIndex].WellTypeAbbreviation;
                                    // Wells with no well type are skipped, as are wells whose type
                                    // is filtered out for this plate.
                                    if (!Model.AnalysisModel.FilterModel.WellTypeFilter[plateIndex].Contains(wellType) && !string.IsNullOrEmpty(wellType))
                                    {
                                        int replicateIndex = psm.PlateProtocol[wellIndex].ReplicateIndex;
                                        // A negative replicate index means the well belongs to no
                                        // group and is always listed. With replicates in use, only
                                        // the first well of a group that produces a row is listed.
                                        // Example: wells 1 and 2 are both in group 4; well 1
                                        // yields a row, 4 is recorded, and well 2 is skipped
                                        // entirely.
                                        if ((replicateIndex < 0)
                                            || !useReplicates
                                            || !addedReplicate.Contains(replicateIndex))
                                        {
                                            // The replicate test runs before this loop, so every
                                            // dye of the chosen well still gets its own row after
                                            // the group is recorded by the first one.
                                            for (int opticalIndex = 0; opticalIndex < psm.PlateProtocol[wellIndex].OpticalPathList.ElementCount; opticalIndex++)
                                            {
                                                string dye = psm.PlateProtocol[wellIndex][opticalIndex].AssignedDyeName;

                                                if (!string.IsNullOrEmpty(dye) && !Model.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(dye))
                                                {
                                                    IResultDataRowItem dataRowItem = new AnalysisResultDataRowItem(
                                                            Model, plateIndex, wellIndex, opticalIndex,
                                                            AnalysisMode, AnalysisTerm, hasBaselineCorrectionError);

                                                    // On the relative-quantity plot, a row whose RQC is
                                                    // NaN is left out. This also skips the replicate
                                                    // bookkeeping below, so another well of the same
                                                    // group can still supply the row.
                                                    if (activePlot == Plots.RelativeQuantity && double.IsNaN(dataRowItem.RQC))
                                                    {
                                                        continue;
                                                    }

                                                    returnList.Add(dataRowItem);

                                                    // The group is recorded only after a row has
                                                    // actually been added.
                                                    if (replicateIndex >= 0)
                                                    {
                                                        if (useReplicates)
                                                        {
                                                            addedReplicate.Add(replicateIndex);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Empty when Model is null or when every plate, well and dye is filtered out.
            return returnList;
        }

        /// <summary>
        /// Returns true as soon as any selected well's dye-assigned optical path has a baseline
        /// window whose start and end cycles are equal; a null plate protocol gives false.
        /// </summary>
        private bool CheckBaselineCorrectionError(MultiPlateRunScreenSetModel model, int plateIndex)
        {
            int minNumberOfRows = 1;
            IPlateProtocolModel plateProtocol = model[plateIndex].PlateSetupScreenModel.PlateProtocol;

            if (plateProtocol != null)
            {
                Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> baselineCorrectionData = model[plateIndex].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData;
                PlateSetupScreenModel plateSetupModel = model[plateIndex].PlateSetupScreenModel;
                // Only selected wells are checked, the same selection the report loop uses.
                IntegerVector selectedWells = plateSetupModel.ShallowPlateSelection.GetSelectedWells();

                for (int flatWellIndex = 0; flatWellIndex < selectedWells.Length; flatWellIndex++)
                {
                    int wellIndex = selectedWells[flatWellIndex];
                    // The optical-path count comes from the protocol well, and
                    // baselineCorrectionData is indexed with the same well and path indexes.
                    int opticalPathListCount = plateProtocol[wellIndex].ElementCount;

                    for (int opticalPathIndex = 0; opticalPathIndex < opticalPathListCount; opticalPathIndex++)
                    {
                        if (!string.IsNullOrEmpty(plateSetupModel.PlateProtocol[wellIndex][opticalPathIndex].AssignedDyeName))
                        {
                            int intStartCycle = baselineCorrectionData[wellIndex][opticalPathIndex].StartCycle;
                            int intEndCycle = baselineCorrectionData[wellIndex][opticalPathIndex].EndCycle;
                            // With minNumberOfRows at 1, this holds only when start equals end.
                            // Start 3 and end 3 give 0 < 1, so an error is reported; start 3 and
                            // end 40 give 37, which passes.
                            if (System.Math.Abs(intStartCycle - intEndCycle) < minNumberOfRows)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static void SortMainTextReportRowItems(IList<IResultDataRowItem> listTextReportRowItem, ColumnHeaderDataItem columnToSort, bool sortOrder, MultiPlateRunScreenSetModel multiPlateRunModel)
        {
            // Sorting goes through the list's default collection view, so controls bound to this
            // same list show the new order while the list itself keeps its order.
            ListCollectionView v = CollectionViewSource.GetDefaultView(listTextReportRowItem) as ListCollectionView;
            ResultDataRowComparer compare = new ResultDataRowComparer(multiPlateRunModel);
            compare.ColumnToSort = columnToSort;
            compare.AscendingSorting = sortOrder;
            v.CustomSort = compare;
            // Stored statically, so the last sort column and direction are shared by every
            // provider instance.
            SortColumn = columnToSort;
            AscendingSorting = sortOrder;
        }
    }
}
