/*
 * Builds default screen models for the classic workflow from a single ProtocolType fixed at
 * construction. For each plate from GetModel(), InitializePlateSetupScreenModel assigns a default
 * optical path per dye. For EndPointAnalysis plates it also sets every baseline window to cycles 0
 * through 1. InitializeProtocolInfo gives each plate new current and original ProtocolInfo objects
 * carrying that type, and the run screen is left as it is.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.MainExperiment
{
   internal class ClassicModelGenerator : ModelGenerator
   {
      /// <summary>
      /// The only per-instance input; InitializeProtocolInfo stamps it onto every plate.
      /// </summary>
      protected readonly ProtocolType r_experimentType;

      public ClassicModelGenerator(ProtocolType protocolType)
      {
         this.r_experimentType = protocolType;
      }

      #region InitializePlateSetupScreenModel
      /// <summary>
      /// Initializes the PlateSetup screen models for each SinglePlateRunScreenSetModel
      /// </summary>
      protected override void InitializePlateSetupScreenModel()
      {
         foreach (SinglePlateRunScreenSetModel model in this.GetModel())
         {
            // The as cast is not null-checked, so each plate's PlateProtocol must be a
            // PlateProtocolModel. Dyes map to optical path indices in OpticSet enumeration order.
            ModelNew.PlateSetup.PlateProtocolModel qPCRPlateSetupModel = model.PlateSetupScreenModel.PlateProtocol as ModelNew.PlateSetup.PlateProtocolModel;
            List<DyeInfo> filterDyeList = qPCRPlateSetupModel.AriaMxDyeConfiguration.OpticSet.ToList<DyeInfo>();

            for(int i = 0; i < filterDyeList.Count; i++)
            {
               qPCRPlateSetupModel.SetDefaultOpticalPath(i,filterDyeList[i],false);
            }

            // Only EndPointAnalysis does any work; the other listed types, and any unlisted type,
            // leave the plate unchanged.
            switch (model.CurrentProtocolType)
            {
               case ProtocolType.EndPointAnalysis:

                  
                  var endPointPlateAssayType =
                     model.AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData;

                  // Every optical path of every element gets the window StartCycle 0 to EndCycle
                  // 1, and each entry must be a BaselineCorrectionData or the cast throws.
                  for (int i = 0; i < endPointPlateAssayType.ElementCount; i++)
                  {
                     for (int j = 0; j < endPointPlateAssayType[i].OpticalPathCount; j++)
                     {
                        BaselineCorrectionData bc =
                           (BaselineCorrectionData)endPointPlateAssayType[i][j];

                        bc.StartCycle = 0;
                        bc.EndCycle = 1;

                     }
                  }

                  break;
               case ProtocolType.Quantitation:


                  break;

               case ProtocolType.GeneScan:

                  break;

               case ProtocolType.AFTASsay:

                  break;

               case ProtocolType.UserDefined:

                  break;
            }
         }
      }
      #endregion InitializePlateSetupScreenModel

      #region InitializeRunScreenModel

      /// <summary>
      /// The RunSetup screen models need no initialization in the Classic workflow.
      /// </summary>
      protected override void InitializeRunScreenModel()
      {
      }

      #endregion

      #region Init Protocol Info

      //Sets the CurrentProtocolInfo for each SinglePlateRunScreenSetModel in the collection to the appropriate value.
      protected override void InitializeProtocolInfo()
      {
         foreach (SinglePlateRunScreenSetModel model in this.GetModel())
         {
            ProtocolInfo info = new ProtocolInfo{CurrentProtocolType = r_experimentType};
            model.CurrentProtocolInfo = info;
            // The current and original infos are separate objects, so later changes to the current
            // info's fields leave the original one unchanged.
            model.OriginalProtocolInfo = new ProtocolInfo { CurrentProtocolType = r_experimentType };
         }
      }

      #endregion
   }
}
