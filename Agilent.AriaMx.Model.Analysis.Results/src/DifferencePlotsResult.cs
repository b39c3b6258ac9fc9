/*
 * Builds melt "difference" curves by subtracting a chosen control well's curve, frame by frame,
 * from the other wells' curves, for four series read from a melt-curve result: R, RN, R' and RN'.
 * The class subscribes to that melt result's change event and recomputes whenever it fires, then
 * raises its own change event. For each plate that is not filtered out,
 * GetValidControlTargetWellType first repairs the plate's analysis criteria (well type, replicate
 * or well ID, target dye) in place. GetControlTarget then turns those criteria into a control well
 * index and optical path index, and the Compute methods subtract that control's curve. RN, R' and
 * RN' are computed for a plate only when the R output already holds data. Disposing unsubscribes
 * and also disposes the melt result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    //Used for Dissociation plot.
    public class DifferencePlotsResult : IAnalysisResult, IDisposable
    {
        #region private data members

        /// <summary>
        /// Source of the four input series and of the plate models; Dispose disposes it, so this
        /// object ends its lifetime.
        /// </summary>
        private MeltCurveAnalysisResult m_meltCurveResultObject;

        /// <summary>
        /// Taken from the melt result in the constructor; GetControlTarget, FilterWellData and
        /// GetValidControlTargetWellType reach the same model through m_meltCurveResultObject
        /// instead.
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;

        /// <summary>
        /// Output collections, one difference curve per plate, well and path; ComputeAnalysisResult
        /// clears all four and refills them, so readers see only the latest computation.
        /// </summary>
        public DifferencePlotsAnalysisResultDataCollection RValues;

        public DifferencePlotsAnalysisResultDataCollection RNValues;

        public DifferencePlotsAnalysisResultDataCollection RDash;

        public DifferencePlotsAnalysisResultDataCollection RNDash;

        /// <summary>
        /// Raised after every computation that gets past the data checks, whether or not any curve
        /// was produced.
        /// </summary>
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        #endregion

        #region construction/destruction

        /// <summary>
        /// Subscribes but does not compute, so the outputs stay empty until the melt result changes
        /// or ComputeAnalysisResult is called; meltCurveResult must be non-null because the next
        /// lines dereference it.
        /// </summary>
        public DifferencePlotsResult(MeltCurveAnalysisResult meltCurveResult)
        {
            m_meltCurveResultObject = meltCurveResult;
            m_multiPlateRunScreenSetModel = m_meltCurveResultObject.MultiplePlateRunScreenSetModel;

            AnalysisType = AnalysisResultType.DifferencePlotsResult;
            m_meltCurveResultObject.AnalysisResultChanged += MeltCurveResultObject_AnalysisResultChanged;

            RValues = new DifferencePlotsAnalysisResultDataCollection();
            RDash = new DifferencePlotsAnalysisResultDataCollection();
            RNValues = new DifferencePlotsAnalysisResultDataCollection();
            RNDash = new DifferencePlotsAnalysisResultDataCollection();
        }

        #region IAnalysisResult

        /// <summary>
        /// Written only by ComputeAnalysisResult; it keeps its previous value when a computation is
        /// skipped or throws.
        /// </summary>
        public bool HasData
        {
            get;
            private set;
        }

        public AnalysisResultType AnalysisType
        {
            get;
            private set;
        }

        public void ResetAnalysisResultData()
        {
        }

        /// <summary>
        /// Does nothing when the melt result is missing or has no data, leaving the previous
        /// outputs and HasData in place. An exception is logged and swallowed; in that case no
        /// event is raised and the collections may be only partly refilled.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            if (m_meltCurveResultObject != null)
            {
                if (m_meltCurveResultObject.HasData)
                {
                    // Clearing before the plate loop keeps curves from an earlier run, or from a
                    // now-filtered plate, out of the new result.
                    RValues.Clear();
                    RDash.Clear();
                    RNValues.Clear();
                    RNDash.Clear();
                    try
                    {
                        for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                        {
                            if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex)) continue;

                            // Must run before ComputeR because it writes the criteria that
                            // GetControlTarget reads; without it a stale or filtered control could
                            // be used.
                            GetValidControlTargetWellType(plateIndex);

                            ComputeR(plateIndex);

                            // RValues accumulates across plates, so after any earlier plate
                            // produced R data, this test passes for later plates as well.
                            if (RValues.HasData)
                            {
                                ComputeRN(plateIndex);
                                ComputeRDash(plateIndex);
                                ComputeRNDash(plateIndex);
                            }
                        }

                        // Both branches raise the same event so listeners refresh even when the
                        // result became empty.
                        if (RValues.HasData || RNValues.HasData || RDash.HasData || RNDash.HasData)
                        {
                            HasData = true;
                            OnAnalysisResultChanged(new AnalysisResultEventArgs(AnalysisResultType.DifferencePlotsResult));
                        }
                        else
                        {
                            HasData = false;
                            OnAnalysisResultChanged(new AnalysisResultEventArgs(AnalysisResultType.DifferencePlotsResult));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
        }
        #endregion

        #endregion

        #region private methods
        /// <summary>
        /// The control's R curve is the baseline. For each dye-bearing optical path of the control
        /// well, distinct target names are gathered from the selected wells at that path index.
        /// Every R series for each name on this plate then has the baseline subtracted. The control
        /// well's own series is included and yields an all-zero curve.
        /// </summary>
        private void ComputeR(int plateIndex)
        {
            int baselineReplicateWellIndex;
            int baselinePathIndex;
            GetControlTarget(plateIndex, out baselineReplicateWellIndex, out baselinePathIndex);

            // -1 from either output means no usable control, so nothing is added for this plate.
            if (baselineReplicateWellIndex == -1 || baselinePathIndex == -1) return;

            DissociationPlotsAnalysisData baselineValueData = m_meltCurveResultObject.RValues.Get(plateIndex,
                    baselineReplicateWellIndex, baselinePathIndex);

            if (baselineValueData == null || baselineValueData.CycleData.Count <= 0) return;

            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];

            // Path indexes are taken from the control well's layout and reused for every well in
            // GetTargetNamesForOpticalPath.
            OpticalPathList<IPlateProtocolOpticalPath> opticalPathList = model.PlateSetupScreenModel.PlateProtocol[baselineReplicateWellIndex].OpticalPathList;

            for (int opticalPathIndex = 0; opticalPathIndex < opticalPathList.ElementCount; opticalPathIndex++)
            {
                if (string.IsNullOrEmpty(opticalPathList[opticalPathIndex].AssignedDyeName))
                    continue;

                List<string> targetNames = GetTargetNamesForOpticalPath(model, opticalPathIndex);

                if (targetNames.Count <= 0)
                    continue;

                IEnumerable<string> assignedDyeNames = targetNames;

                foreach (string assignedDyeName in assignedDyeNames)
                {
                    DissociationPlotsAnalysisData[] rValueData = m_meltCurveResultObject.RValues.Get(assignedDyeName);

                    if (rValueData == null) continue;

                    List<DissociationPlotsAnalysisData> filteredRValueData = new List<DissociationPlotsAnalysisData>();

                    // Get by name returns series from every plate, so only entries of the current
                    // plate are kept.
                    for (int i = 0; i < rValueData.Length; i++)
                    {
                        if (rValueData[i].PlateIndex == plateIndex)
                            filteredRValueData.Add(rValueData[i]);
                    }

                    if (filteredRValueData.Count == 0)
                        continue;

                    for (int i = 0; i < filteredRValueData.Count; i++)
                    {
                        var outputData = new Dictionary<int, CycleDataPoint>();

                        // A fresh dictionary per well is needed because GetDifferencePlots adds
                        // keys and would throw on a key that is already present.
                        GetDifferencePlots(
                            filteredRValueData[i].CycleData,
                            baselineValueData.CycleData,
                            outputData);

                        DissociationPlotsAnalysisData diffData = new DissociationPlotsAnalysisData
                        {
                            AssignedDyeName = assignedDyeName,
                            CycleData = outputData,
                            PlateIndex = filteredRValueData[i].PlateIndex,
                            WellIndex = filteredRValueData[i].WellIndex,
                            PathIndex = filteredRValueData[i].PathIndex
                        };
                        RValues.Set(diffData);
                    }
                }
            }
        }

        /// <summary>
        /// Both outputs start at -1 and stay -1 when any step fails to resolve. A numeric
        /// ReplicateWellID is a replicate group key, and the group's first well is the control; for
        /// example "2" with group 2 holding wells {14, 15} gives 14. A non-numeric ID is looked up
        /// as a well identifier. The path is the first optical path of that well whose dye name
        /// equals Target exactly, so the comparison is case-sensitive.
        /// </summary>
        private void GetControlTarget(int plateIndex, out int baselineReplicateWellIndex, out int baselinePathIndex)
        {
            baselineReplicateWellIndex = -1;
            baselinePathIndex = -1;

            var plateProtocol =
                (PlateProtocolModel)m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex].
                    PlateSetupScreenModel.PlateProtocol;

            ReplicateInfo replicateInfo = plateProtocol.GetReplicateInfo();

            var replicateScreenModel = m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex].AnalysisScreenModel;

            IAnalysisCriteria analysisCriteria = replicateScreenModel.AnalysisCriteria;

            int replicateGroupIndex;

            // Numeric IDs come from the replicate branch of GetValidControlTargetWellType, which
            // stores group numbers as decimal strings.
            if (int.TryParse(analysisCriteria.ReplicateWellID, out replicateGroupIndex))
            {
                // A number that is not a group key leaves the well at -1.
                if (replicateInfo.ContainsKey(replicateGroupIndex))
                {
                    if (replicateInfo[replicateGroupIndex] != null && replicateInfo[replicateGroupIndex].Length > 0)
                        baselineReplicateWellIndex = replicateInfo[replicateGroupIndex][0];
                    else
                        baselineReplicateWellIndex = -1;
                }
            }
            else if (!string.IsNullOrEmpty(analysisCriteria.ReplicateWellID))
            {
                baselineReplicateWellIndex = plateProtocol.GetWellNumber(analysisCriteria.ReplicateWellID);
            }
            else
                baselineReplicateWellIndex = -1;

            if (baselineReplicateWellIndex != -1)
            {
                if(!string.IsNullOrEmpty(analysisCriteria.Target))
                {
                    for (int opticalPathIndex = 0;
                        opticalPathIndex < plateProtocol[baselineReplicateWellIndex].OpticalPathList.ElementCount;
                        opticalPathIndex++)
                    {
                        IPlateProtocolOpticalPath opticalPath = plateProtocol[baselineReplicateWellIndex].OpticalPathList[opticalPathIndex];

                        if (!string.IsNullOrEmpty(opticalPath.AssignedDyeName) &&
                            opticalPath.AssignedDyeName.Equals(analysisCriteria.Target))
                        {
                            baselinePathIndex = opticalPathIndex;
                            break;
                        }
                    }
                }
                else
                    baselinePathIndex = -1;

            }
            else
                baselinePathIndex = -1;
        }

        /// <summary>
        /// Returns true only when at least one selected well has this well-type abbreviation and
        /// the plate's well-type filter does not list it. A null or unmatched name never matches,
        /// so false is returned without consulting the filter.
        /// </summary>
        private bool FilterWellData(int plateIndex, string wellTypeName)
        {
            bool isSelectedWellType = false;

            var model = m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex];

            var plateSetupModel = model.PlateSetupScreenModel;

            for (int wellIndex = 0; wellIndex < plateSetupModel.PlateProtocol.WellCount; wellIndex++)
            {
                if (plateSetupModel.PlateProtocol[wellIndex].WellType != null)
                {
                    if (plateSetupModel.PlateProtocol[wellIndex].WellType.Abbreviation.Equals(wellTypeName))
                    {
                        if (plateSetupModel.ShallowPlateSelection[wellIndex])
                        {
                            isSelectedWellType = true;
                            break;
                        }
                    }
                }
            }

            if (!isSelectedWellType)
                return isSelectedWellType;

            // Reached only when a selected well of this type exists.
            isSelectedWellType = !m_meltCurveResultObject.MultiplePlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[plateIndex].Contains(wellTypeName);

            return isSelectedWellType;
        }

        /// <summary>
        /// Mutates the plate's AnalysisCriteria in three dependent stages: well type, then
        /// replicate or well ID, then target dye. Each stage keeps the current value when it is
        /// still valid and otherwise takes the first valid candidate. A stage that ends empty stops
        /// the later stages.
        /// </summary>
        private void GetValidControlTargetWellType(int plateIndex)
        {
            var analysisCriteria = m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria;

            if (!FilterWellData(plateIndex, analysisCriteria.WellType))
            {
                // The ID and target were chosen for the old well type, so all three are cleared
                // together.
                analysisCriteria.WellType = null;
                analysisCriteria.ReplicateWellID = null;
                analysisCriteria.Target = null;
            }
            

            // Update well type for the controlwelltype
            if (string.IsNullOrEmpty(analysisCriteria.WellType))
            {
                // The candidates follow the HashSet's enumeration order, so which valid type is
                // picked depends on that order.
                HashSet<IWellType> uniqueWellTypes = m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol.GetUniqueWellTypes();
                // Validate for each WellType against model's XmlPlateSetupData.
                var wellTypeNames = uniqueWellTypes.Select(p => p.Abbreviation).Distinct().ToList();

                for (int i = 0; i < wellTypeNames.Count; i++)
                {
                    // Check whether it is selected for analysis within this plate.
                    if (!FilterWellData(plateIndex, wellTypeNames[i])) continue;

                    analysisCriteria.WellType = wellTypeNames[i];
                    break;
                }
            }

            if (string.IsNullOrEmpty(analysisCriteria.WellType))
                return;

            // Holds the candidates as strings: replicate group numbers (for example "3") and well
            // identifiers, matching the two parse paths in GetControlTarget.
            var replicatesWellIndex = new List<string>();

            PlateProtocolModel plateProtocol =
                (PlateProtocolModel)m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

            //Update Well Type specific wells.
            if (m_meltCurveResultObject.MultiplePlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
            {
                IntegerVector replicateSets = plateProtocol.GetReplicateSetForAnalysis(analysisCriteria.WellType);

                foreach (int item in replicateSets)
                {
                    replicatesWellIndex.Add(item.ToString());
                }

                IntegerVector nonReplicatesWellIndex = plateProtocol.GetNonReplicateWellIDsForAnalysis(analysisCriteria.WellType);

                foreach (int item in nonReplicatesWellIndex)
                {
                    replicatesWellIndex.Add(plateProtocol.GetWellIdentifier(item));
                }

                if (replicatesWellIndex.Count > 0)
                {
                    if (string.IsNullOrEmpty(analysisCriteria.ReplicateWellID) ||
                        !replicatesWellIndex.Contains(analysisCriteria.ReplicateWellID))
                    {
                        // A missing or unknown ID falls back to the first candidate, which is a
                        // replicate group when any exist.
                        analysisCriteria.ReplicateWellID = replicatesWellIndex.First();
                    }
                }
            }
            else
            {
                IntegerVector wellIndexes = plateProtocol.GetWellIndexesForAnalysis(analysisCriteria.WellType);

                foreach (int item in wellIndexes)
                {
                    replicatesWellIndex.Add(plateProtocol.GetWellIdentifier(item));
                }

                if (string.IsNullOrEmpty(analysisCriteria.ReplicateWellID) ||
                    !replicatesWellIndex.Contains(analysisCriteria.ReplicateWellID))
                {
                    analysisCriteria.ReplicateWellID = replicatesWellIndex.First();
                }
            }

            // Without an ID there is no well whose dyes can be offered as the target.
            if (string.IsNullOrEmpty(analysisCriteria.ReplicateWellID))
                return;

            //Update Target Dye
            if (!FilterDyeData(plateIndex, analysisCriteria.Target))
                analysisCriteria.Target = null;

            // Picks the first dye used by the chosen ID and well type that the plate's dye filter
            // does not exclude.
            if (string.IsNullOrEmpty(analysisCriteria.Target))
            {
                List<string> AssignedDyeName = plateProtocol.GetUniqueAssignedDyeNamesForReplicateWellID(analysisCriteria.ReplicateWellID, analysisCriteria.WellType);
                for (int i = 0; i < AssignedDyeName.Count; i++)
                {
                    if (!FilterDyeData(plateIndex, AssignedDyeName[i]))
                        continue;

                    analysisCriteria.Target = AssignedDyeName[i];
                    break;
                }
            }
        }

        /// <summary>
        /// True when the plate's dye filter does not list this dye, meaning the dye is still shown.
        /// </summary>
        private bool FilterDyeData(int plateIndex, string dyeName)
        {
            return !m_meltCurveResultObject.MultiplePlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(dyeName);
        }

        /// <summary>
        /// Same procedure as ComputeR, applied to the RN series, with the control's RN curve as the
        /// baseline.
        /// </summary>
        private void ComputeRN(int plateIndex)
        {
            int baselineReplicateWellIndex;
            int baselinePathIndex;
            GetControlTarget(plateIndex, out baselineReplicateWellIndex, out baselinePathIndex);

            if (baselineReplicateWellIndex == -1 || baselinePathIndex == -1) return;

            DissociationPlotsAnalysisData baselineValueData = m_meltCurveResultObject.RNValues.Get(plateIndex,
                    baselineReplicateWellIndex, baselinePathIndex);

            if (baselineValueData == null || baselineValueData.CycleData.Count <= 0) return;

            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];

            OpticalPathList<IPlateProtocolOpticalPath> opticalPathList = model.PlateSetupScreenModel.PlateProtocol[baselineReplicateWellIndex].OpticalPathList;

            for (int opticalPathIndex = 0; opticalPathIndex < opticalPathList.ElementCount; opticalPathIndex++)
            {
                if (string.IsNullOrEmpty(opticalPathList[opticalPathIndex].AssignedDyeName))
                    continue;

                List<string> targetNames = GetTargetNamesForOpticalPath(model, opticalPathIndex);

                if (targetNames.Count <= 0)
                    continue;

                foreach (string assignedDyeName in targetNames)
                {
                    var allRnValueData = m_meltCurveResultObject.RNValues.Get(assignedDyeName);

                    // Keeps only the current plate's series, since the name lookup spans all
                    // plates.
                    var rnValueData = allRnValueData.Where(value => value.PlateIndex == plateIndex).ToArray();

                    if (rnValueData == null)
                        continue;

                    for (int i = 0; i < rnValueData.Length; i++)
                    {
                        var outputData = new Dictionary<int, CycleDataPoint>();

                        GetDifferencePlots(
                            rnValueData[i].CycleData,
                            baselineValueData.CycleData,
                            outputData);

                        DissociationPlotsAnalysisData diffData = new DissociationPlotsAnalysisData
                        {
                            AssignedDyeName = assignedDyeName,
                            CycleData = outputData,
                            PlateIndex = rnValueData[i].PlateIndex,
                            WellIndex = rnValueData[i].WellIndex,
                            PathIndex = rnValueData[i].PathIndex
                        };
                        RNValues.Set(diffData);
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as ComputeR, applied to the R' series, with the control's R' curve as the
        /// baseline.
        /// </summary>
        private void ComputeRDash(int plateIndex)
        {
            int baselineReplicateWellIndex;
            int baselinePathIndex;
            GetControlTarget(plateIndex, out baselineReplicateWellIndex, out baselinePathIndex);

            if (baselineReplicateWellIndex == -1 || baselinePathIndex == -1) return;

            DissociationPlotsAnalysisData baselineValueData = m_meltCurveResultObject.RDash.Get(plateIndex,
                    baselineReplicateWellIndex, baselinePathIndex);

            if (baselineValueData == null || baselineValueData.CycleData.Count <= 0) return;

            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];

            OpticalPathList<IPlateProtocolOpticalPath> opticalPathList = model.PlateSetupScreenModel.PlateProtocol[baselineReplicateWellIndex].OpticalPathList;

            for (int opticalPathIndex = 0; opticalPathIndex < opticalPathList.ElementCount; opticalPathIndex++)
            {
                if (string.IsNullOrEmpty(opticalPathList[opticalPathIndex].AssignedDyeName))
                    continue;

                List<string> targetNames = GetTargetNamesForOpticalPath(model, opticalPathIndex);

                if (targetNames.Count <= 0)
                    continue;

                foreach (string assignedDyeName in targetNames)
                {
                    var rDashValueData = m_meltCurveResultObject.RDash.Get(assignedDyeName).Where(value => value.PlateIndex == plateIndex).ToArray();

                    if (rDashValueData == null)
                        continue;

                    for (int i = 0; i < rDashValueData.Length; i++)
                    {
                        var outputData = new Dictionary<int, CycleDataPoint>();

                        GetDifferencePlots(
                            rDashValueData[i].CycleData,
                            baselineValueData.CycleData,
                            outputData);

                        DissociationPlotsAnalysisData diffData = new DissociationPlotsAnalysisData
                        {
                            AssignedDyeName = assignedDyeName,
                            CycleData = outputData,
                            PlateIndex = rDashValueData[i].PlateIndex,
                            WellIndex = rDashValueData[i].WellIndex,
                            PathIndex = rDashValueData[i].PathIndex
                        };
                        RDash.Set(diffData);
                    }
                }
            }
        }

        /// <summary>
        /// Helper method to retrieve distinct target names for selected wells and for a given pathIndex.
        /// </summary>
        /// <param name="singlePlateModel"><see cref="SinglePlateRunScreenSetModel"/>.</param>
        /// <param name="pathIndex">Path Index.</param>
        /// <returns>List of distinct target names.</returns>
        private static List<string> GetTargetNamesForOpticalPath(SinglePlateRunScreenSetModel singlePlateModel, int pathIndex)
        {
            // Scans wells in index order and skips wells that are not selected or have no dye at
            // this path. The linear Contains keeps the first-seen order and drops repeats.
            var targetNames = new List<string>();

            for (int wellIndex = 0; wellIndex < singlePlateModel.PlateSetupScreenModel.PlateProtocol.ElementCount; wellIndex++)
            {
                if (singlePlateModel.PlateSetupScreenModel.ShallowPlateSelection[wellIndex] &&
                    !string.IsNullOrEmpty(singlePlateModel.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName) &&
                    !targetNames.Contains(singlePlateModel.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName))
                {
                    targetNames.Add(singlePlateModel.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName);
                }
            }

            return targetNames;
        }
        
        /// <summary>
        /// Same procedure as ComputeR, applied to the RN' series, with the control's RN' curve as
        /// the baseline.
        /// </summary>
        private void ComputeRNDash(int plateIndex)
        {
            int baselineReplicateWellIndex;
            int baselinePathIndex;
            GetControlTarget(plateIndex, out baselineReplicateWellIndex, out baselinePathIndex);

            if (baselineReplicateWellIndex == -1 || baselinePathIndex == -1) return;

            DissociationPlotsAnalysisData baselineValueData = m_meltCurveResultObject.RNDash.Get(plateIndex,
                    baselineReplicateWellIndex, baselinePathIndex);

            if (baselineValueData == null || baselineValueData.CycleData.Count <= 0) return;

            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];

            OpticalPathList<IPlateProtocolOpticalPath> opticalPathList = model.PlateSetupScreenModel.PlateProtocol[baselineReplicateWellIndex].OpticalPathList;

            for (int opticalPathIndex = 0; opticalPathIndex < opticalPathList.ElementCount; opticalPathIndex++)
            {
                if (string.IsNullOrEmpty(opticalPathList[opticalPathIndex].AssignedDyeName))
                    continue;

                List<string> targetNames = GetTargetNamesForOpticalPath(model, opticalPathIndex);

                if (targetNames.Count <= 0)
                    continue;

                IEnumerable<string> assignedDyeNames = targetNames;

                foreach (string assignedDyeName in assignedDyeNames)
                {
                    var rnDashValueData = m_meltCurveResultObject.RNDash.Get(assignedDyeName).Where(value => value.PlateIndex == plateIndex).ToArray();

                    if (rnDashValueData == null)
                        continue;

                    for (int i = 0; i < rnDashValueData.Length; i++)
                    {
                        var outputData = new Dictionary<int, CycleDataPoint>();

                        GetDifferencePlots(
                            rnDashValueData[i].CycleData,
                            baselineValueData.CycleData,
                            outputData);

                        DissociationPlotsAnalysisData diffData = new DissociationPlotsAnalysisData
                        {
                            AssignedDyeName = assignedDyeName,
                            CycleData = outputData,
                            PlateIndex = rnDashValueData[i].PlateIndex,
                            WellIndex = rnDashValueData[i].WellIndex,
                            PathIndex = rnDashValueData[i].PathIndex
                        };
                        RNDash.Set(diffData);
                    }
                }
            }
        }

        /// <summary>
        /// Output fluorescence is source minus baseline, and temperature is kept from the source.
        /// For example, a frame at 1200 and 80.5 degrees against a baseline of 1000 gives 200 at
        /// 80.5. Frames missing from the baseline are dropped, so the output can be shorter than
        /// the source.
        /// </summary>
        private void GetDifferencePlots(
            Dictionary<int, CycleDataPoint> sourceData,
            Dictionary<int, CycleDataPoint> baselineData,
            Dictionary<int, CycleDataPoint> outputData)
        {
            //Frames are numbered 0 to N-1, where N is total number of frames
            foreach (var frame in sourceData.Keys)
            {
                var sourceCycleData = sourceData[frame];

                if (baselineData.ContainsKey(frame))
                {
                    var baselineCycleData = baselineData[frame];

                    CycleDataPoint cycleData = new CycleDataPoint
                    {
                        Fluorescence = sourceCycleData.Fluorescence - baselineCycleData.Fluorescence,
                        Temperature = sourceCycleData.Temperature
                    };

                    outputData.Add(frame, cycleData);
                }
            }
        }
        #endregion

        #region event raising
        protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
        {
            // The null check makes raising safe when nobody is subscribed.
            if (AnalysisResultChanged != null)
                AnalysisResultChanged(this, e);
        }
        #endregion

        #region IDispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribing first stops a late melt change from recomputing on a half-torn-down
        /// object; a second call finds the field null and only clears the event and model again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_meltCurveResultObject != null)
                {
                    m_meltCurveResultObject.AnalysisResultChanged -= MeltCurveResultObject_AnalysisResultChanged;
                    m_meltCurveResultObject.Dispose();
                    m_meltCurveResultObject = null;
                }

                AnalysisResultChanged = null;
                m_multiPlateRunScreenSetModel = null;
            }
        }
        #endregion

        /// <summary>
        /// Recomputes synchronously on the raising thread each time the melt result changes.
        /// </summary>
        private void MeltCurveResultObject_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            ComputeAnalysisResult();
        }

    }
}
