using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Helpers that select the control wells of a plate which have usable R results for a dye.
    /// </summary>
    public static class AnalysisResultsHelper
    {
        /// <summary>
        /// Returns indexes of selected wells whose type fits the protocol and that have non-empty R
        /// data for the given dye. The list is empty when no R results exist.
        /// </summary>
        public static List<int> GetControlWellsForPath(this MultiPlateRunScreenSetModel multiPlateModel,
                                                       int plateIndex, string dyeName, AnalysisTerm rType)
        {
            var plate = multiPlateModel[plateIndex];

            var wellsToTest = new List<QpcrWellType>();
            //Select wells containing standard or calibrator material, then update the type of wells.
            switch(plate.CurrentProtocolType)
            {
                case ProtocolType.GeneQuantificationProt:
                    wellsToTest.Add(QpcrWellType.CALIBRATOR);
                    wellsToTest.Add(QpcrWellType.STANDARD);
                    break;
                case ProtocolType.AllelicDiscriminationProt:
                case ProtocolType.SNP_GenotypingProt:
                case ProtocolType.SNVsGenotypingProt:
                    wellsToTest.Add(QpcrWellType.ALLELE_A_POSITIVE_CONTROL);
                    wellsToTest.Add(QpcrWellType.ALLELE_B_POSITIVE_CONTROL);
                    break;
                default:
                    wellsToTest.Add(QpcrWellType.STANDARD);
                    break;
            }

            //Always check that NTC, NAC are in wells selected for testing and unannotated are included.
            wellsToTest.Add(QpcrWellType.NTC);
            wellsToTest.Add(QpcrWellType.NAC);
            wellsToTest.Add(QpcrWellType.UNKNOWN);

            //Sort out the wells that are in the dye path and are one of the wells to be tested from plate.
            List<int> wellList = GetWellsForType(plate.PlateSetupScreenModel, wellsToTest, rType);

            //Now that we have the list of wells that are one of the control types
            //Get the wells for the dye path and the wells with well types. This lets us determine if we have valid data to compare.
            return GetWellsForPathFromSpecificWells(multiPlateModel, plateIndex, wellList, dyeName);
        }

        private static List<int> GetWellsForType(PlateSetupScreenModel plateSetupScreenModel,
                                      List<QpcrWellType> wellTypes,
                                      AnalysisTerm rType)
        {
            var retval = new List<int>(); 
            var plateModel = plateSetupScreenModel.PlateProtocol;

            for (int well = 0; well < plateModel.WellCount; well++)
            {
                // Wells without a type, of another type or not selected are skipped.
                if (plateModel[well].WellType == null ||
                    !wellTypes.Contains<IWellType>(plateModel[well].WellType) ||
                    !plateSetupScreenModel.ShallowPlateSelection[well])
                    continue;

                //special case for multiplex R268, if reference dye is not assigned, reject this well
                if ((rType == AnalysisTerm.R268) && (plateModel.ReferenceDyeIndex == -1))
                    continue;

                retval.Add(well);
            }

            return retval;
        }

        private static List<int> GetWellsForPathFromSpecificWells(
            MultiPlateRunScreenSetModel multiPlateModel,
            int plateIndex, 
            List<int> wellList,
            string dyeName)
        {
            var scrm = multiPlateModel[plateIndex].PlateSetupScreenModel;

            var analysisgModel = multiPlateModel.AnalysisModel;
            var plateAnalysis = analysisgModel.PlateAnalysis;
            var validWells = new List<int>();

            WellAnalysisResult rResults = null;
            if (plateAnalysis != null &&
                plateAnalysis.AnalysisResults != null &&
                plateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult))
            {
                rResults = plateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult] as WellAnalysisResult;
            }

            if (rResults == null)
                return validWells;

            for (int wellIndex = 0; wellIndex < wellList.Count; wellIndex++)
            {
                var currentWell = wellList[wellIndex];

                for (int pathIndex = 0; pathIndex < scrm.PlateProtocol.OpticalPathCount; pathIndex++)
                {
                    // Selection is checked again here because this method is applied to the given
                    // list as is.
                    if (scrm.PlateProtocol[currentWell][pathIndex].AssignedDyeName != dyeName ||
                        !scrm.ShallowPlateSelection[currentWell])
                        continue;

                    var wad = rResults.RValues[plateIndex, currentWell, pathIndex];

                    // Wells whose path has no R values cannot be compared, so they are left out.
                    if (wad == null || wad.Data == null || wad.Data.ElementCount == 0)
                        continue;

                    validWells.Add(currentWell);
                    // Each well is listed at most once, even if several paths carry the dye.
                    break; //only check against the well for one path!
                }
            }

            return validWells;
        }
    }
}
