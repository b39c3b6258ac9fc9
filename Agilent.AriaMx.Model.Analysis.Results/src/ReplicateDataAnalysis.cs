/*
 * Averages analysis data across replicate wells in place, for each plate and optical path. For
 * each plate that is not filtered out, it walks the replicate groups from that plate's protocol.
 * For each group, it first collects the data of wells that are selected and have a result into one
 * vector per well. It then passes all of those vectors to CalculateAverage once for each well in
 * the group, with that well's Data as the destination. The collection passed in is modified, and
 * nothing is returned.
 */
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class ReplicateDataAnalysis
    {
        /// <summary>
        /// Supplies the plate count, filter state, replicate groups, protocol and well selection;
        /// it is set once in the constructor.
        /// </summary>
        private readonly MultiPlateRunScreenSetModel r_multiPlateRunScreenSetModel;

        public ReplicateDataAnalysis(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            r_multiPlateRunScreenSetModel = multiPlateRunScreenSetModel;
        }

        public void ComputeReplicateAveraging(WellAnalysisResultDataCollection analysisData)
        {
            for (int i = 0; i < r_multiPlateRunScreenSetModel.PlateCount; ++i)
            {
                if (r_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                {
                    continue;
                }
                var prsScreenSet = r_multiPlateRunScreenSetModel[i];
                var replicateInfo = prsScreenSet.PlateSetupScreenModel.PlateProtocol.GetReplicateInfo();
                foreach (int replicateIndex in replicateInfo.ReplicateIndexes)
                {
                    // The wells under replicate index -1 are skipped, so their results are left as
                    // they were.
                    if (replicateIndex == -1)
                    {
                        continue;
                    }
                    var repWellIndices = replicateInfo[replicateIndex];
                    for (int optPath = 0; optPath < prsScreenSet.PlateSetupScreenModel.PlateProtocol.OpticalPathCount; ++optPath)
                    {
                        // Counts positions in repWellIndices so each well's data goes into its own
                        // vector; an unselected well or one without data leaves its vector empty
                        // but still advances rep.
                        int rep = 0;
                        IDoubleVector[] dataVectors = new DataDoubleVector[repWellIndices.Length];
                        for (int repIndex = 0; repIndex < dataVectors.Length; ++repIndex)
                        {
                            dataVectors[repIndex] = new DataDoubleVector();
                        }
                        foreach (int repWellIndex in repWellIndices)
                        {
                            if (prsScreenSet.PlateSetupScreenModel.ShallowPlateSelection[repWellIndex]
                                && analysisData[i, repWellIndex, optPath] != null
                                && analysisData[i, repWellIndex, optPath].Data != null)
                            {
                                dataVectors[rep].Data.AddRange(analysisData[i, repWellIndex, optPath].Data.Data);
                            }
                            ++rep;
                        }
                        foreach (int repWellIndex in repWellIndices)
                        {
                            // A well with no result or no data gets an empty entry first so it can
                            // still receive the average.
                            if (analysisData[i, repWellIndex, optPath] == null
                                || analysisData[i, repWellIndex, optPath].Data == null)
                            {
                                string dyeName = prsScreenSet.PlateSetupScreenModel.PlateProtocol[repWellIndex][optPath].AssignedDyeName;
                                analysisData[i, repWellIndex, optPath] = new WellAnalysisResultData(i, repWellIndex, optPath, dyeName, new DataDoubleVector());
                            }
                            // Every vector of the group is passed, including empty ones from
                            // unselected wells, and each well in the group, selected or not, is
                            // given as a destination.
                            IDoubleVectorOps.CalculateAverage(dataVectors, analysisData[i, repWellIndex, optPath].Data);
                        }
                    }
                }
            }
        }
    }
}
