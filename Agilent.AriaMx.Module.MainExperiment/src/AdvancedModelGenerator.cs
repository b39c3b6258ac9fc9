/*
 * Builds the default screen models for the advanced experiment workflow from one stored set of
 * AdvancedExperimentOptions, overriding ModelGenerator hooks. A thermal profile is put together
 * from up to three segments: pre-amplification, amplification and melt. Each segment is chosen by
 * its own option, and they are appended in that order. The same recipes appear twice:
 * GetThermalProfileProtocolModel returns them in a fresh model, and
 * InitializeThermalProfileScreenModel appends them to each plate's existing model. For each plate
 * from GetModel(), the other hooks set protocol info, default optical paths, end point baseline
 * windows and well type filters, while the run screen is left untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.MainExperiment
{
   /// <summary>
   /// The overrides that read options all use the one options object, so every plate they loop over
   /// gets identical defaults.
   /// </summary>
   public class AdvancedModelGenerator : ModelGenerator
   {
      /// <summary>
      /// Set once by the constructor and read by the overrides when they run. They take the
      /// pre-amplification, amplification step and melt curve modes, the experiment type, the
      /// specific well type mode and the well type selection flags from it.
      /// </summary>
      Infrastructure.AdvancedExperimentOptions m_advancedExperimentOptions;

      public AdvancedModelGenerator(Infrastructure.AdvancedExperimentOptions options)
      {
         this.m_advancedExperimentOptions = options;
      }

      #region InitializeThermalProfileScreenModels

      /// <summary>
      /// Returns a ThermalProfileProtocolModel holding the default segments for the selected advanced options
      /// </summary>
      protected override ModelNew.ThermalProfileSetup.ThermalProfileProtocolModel GetThermalProfileProtocolModel(ProtocolType type)
      {
         // Segments come only from the stored options. When no pre-amplification or amplification
         // mode matches and the melt curve mode is None, the model is returned with no segments.
         ModelNew.ThermalProfileSetup.ThermalProfileProtocolModel model = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolModel();

         // Each segment stays null unless its option selects a recipe, and the assembly step below
         // adds only the non-null ones.
         ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment preSegment = null;
         ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment firstSegment = null;
         ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment meltSegment = null;

         // Every pre-amplification case builds a one-cycle segment. The modes differ in plateau
         // count, plateau values and SegmentType tag. For example, ExtensionUsingExternalPrimer
         // gives two plateaus, (1800, 48.0) then (180, 95.0), tagged TwoStepRT. A mode not listed
         // here leaves preSegment null, so no pre-amplification segment is added.
         switch (m_advancedExperimentOptions.PreAmplificationMode)
         {
            case PreAmplificationMode.AnnealingAndInitialDenaturation:
               preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);

               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(180, 95.0));
               preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.PreAmplification;
               break;


            case PreAmplificationMode.AnnealingAndInitialDenaturationWithCollection:
               preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(1800, 48.0));
               preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.TwoStepRT;
               break;
            case PreAmplificationMode.Extension:
               preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(120, 50.0));
               preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.OneStepRT;
               break;

            case PreAmplificationMode.ExtensionUsingExternalPrimer:
               preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(1800, 48.0));
               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(180, 95.0));
               preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.TwoStepRT;
               break;

            case PreAmplificationMode.ExtensionUsingExternalPrimerWithCollection:
               preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(120, 50.0));
               preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(180, 95.0));
               preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.OneStepRT;
               break;
         }

         // Declared outside the switch because both amplification cases assign them; only the
         // second case adds a third plateau.
         ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau acquisitionPlateau1;
         ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau acquisitionPlateau2;
         // Both amplification recipes repeat 40 times and start with a (5, 95.0) plateau without
         // collection. The optical plateau is (10, 60.0) for AnnealingAndExtension and (10, 55.0)
         // for AnnealingWithAcquisitionAndExtension, and the latter ends with a (6, 72.0) plateau.
         // The Amplification tag is not set here but during assembly.
         switch (m_advancedExperimentOptions.AmplificationStepMode)
         {
            case AmplificationStepMode.AnnealingAndExtension:
               firstSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 40);
               acquisitionPlateau1 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(5, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None);
               firstSegment.AddPlateauAndRamp(acquisitionPlateau1);
               acquisitionPlateau2 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(10, 60.0, ModelNew.ThermalProfileSetup.CollectionType.Optical);
               firstSegment.AddPlateauAndRamp(acquisitionPlateau2);
               break;

            case AmplificationStepMode.AnnealingWithAcquisitionAndExtension:
               firstSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 40);
               acquisitionPlateau1 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(5, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None);
               firstSegment.AddPlateauAndRamp(acquisitionPlateau1);
               acquisitionPlateau2 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(10, 55.0, ModelNew.ThermalProfileSetup.CollectionType.Optical);
               firstSegment.AddPlateauAndRamp(acquisitionPlateau2);
               var acquisitionPlateau3 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(6, 72.0, ModelNew.ThermalProfileSetup.CollectionType.None);
               firstSegment.AddPlateauAndRamp(acquisitionPlateau3);
               break;
         }

         // Any MeltCurveMode other than None gets the same one-cycle melt recipe: plateaus at
         // 95.0, 65.0 and 95.0, each with 30 as its first argument and CollectionType.None.
         if (m_advancedExperimentOptions.MeltCurveMode != MeltCurveMode.None)
         {
            meltSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
            var meltPlateau1 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(30, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None);
            meltSegment.AddPlateauAndRamp(meltPlateau1);
            var meltPlateau2 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(30, 65.0, ModelNew.ThermalProfileSetup.CollectionType.None);
            meltSegment.AddPlateauAndRamp(meltPlateau2);
            var meltPlateau3 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(30, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None);
            meltSegment.AddPlateauAndRamp(meltPlateau3);
            // PreviousRamp is read only after the third plateau has been added. So it is the ramp
            // from the 65.0 plateau up to the final 95.0 plateau that switches to continuous
            // collection, while all three plateaus collect nothing.
            meltPlateau3.PreviousRamp.CollectionType = ModelNew.ThermalProfileSetup.CollectionType.Continuous;
            meltSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.Melt;
         }

         // Segments are appended pre-amplification first, then amplification, then melt, and that
         // is their order in the returned model; null segments are skipped.
         if (model != null)
         {
            if (preSegment != null)
            {
               model.Add(preSegment);
            }
            if (firstSegment != null)
            {
               // The tag is set here rather than inside the switch, so either amplification recipe
               // ends up tagged Amplification.
               firstSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.Amplification;
               model.Add(firstSegment);
            }
            if (meltSegment != null)
            {
               model.Add(meltSegment);
            }
         }

         return model;
      }
      #endregion
      #region InitializeScreens

      /// <summary>
      /// Adds the default thermal profile segments to the thermal profile screen model of each plate.
      /// </summary>
      protected override void InitializeThermalProfileScreenModel()
      {
         // Uses the same recipes as GetThermalProfileProtocolModel but appends them to each
         // plate's existing protocol model. Changing a default value in only one of the two
         // methods makes the returned model and the plate models disagree.
         foreach (SinglePlateRunScreenSetModel oModel in this.GetModel())
         {
            ModelNew.ThermalProfileSetup.ThermalProfileProtocolModel thermalModel =
            oModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol as
               ModelNew.ThermalProfileSetup.ThermalProfileProtocolModel;

            // The as cast gives null when a plate's protocol is not a ThermalProfileProtocolModel,
            // and that plate is then skipped and left unchanged.
            if (thermalModel == null) continue;

            // Segments are built inside the loop, so each plate gets its own segment and plateau
            // objects rather than sharing them with other plates.
            ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment preSegment = null;
            ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment firstSegment = null;
            ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment meltSegment = null;

            switch (m_advancedExperimentOptions.PreAmplificationMode)
            {
               case PreAmplificationMode.AnnealingAndInitialDenaturation:
                  preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
                  preSegment.AddPlateauAndRamp(
                     new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(180, 95.0));
                  preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.PreAmplification;
                  break;
               case PreAmplificationMode.AnnealingAndInitialDenaturationWithCollection:
                  preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
                  preSegment.AddPlateauAndRamp(
                     new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(1800, 48.0));
                  preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.TwoStepRT;
                  break;
               case PreAmplificationMode.Extension:
                  preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
                  preSegment.AddPlateauAndRamp(
                     new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(120, 50.0));
                  preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.OneStepRT;
                  break;

               case PreAmplificationMode.ExtensionUsingExternalPrimer:
                  preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
                  preSegment.AddPlateauAndRamp(new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(1800, 48.0));
                  preSegment.AddPlateauAndRamp(
                     new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(180, 95.0));
                  preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.TwoStepRT;
                  break;

               case PreAmplificationMode.ExtensionUsingExternalPrimerWithCollection:
                  preSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
                  preSegment.AddPlateauAndRamp(
                     new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(120, 50.0));
                  preSegment.AddPlateauAndRamp(
                     new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(180, 95.0));
                  preSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.OneStepRT;
                  break;
            }

            // Locals declared in the first case are in scope for the whole switch block, which is
            // why the second case can assign acquisitionPlateau2 without declaring it.
            switch (m_advancedExperimentOptions.AmplificationStepMode)
            {
               case AmplificationStepMode.AnnealingAndExtension:
                  firstSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 40);
                  ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau acquisitionPlateau1 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(5, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None); 
                  firstSegment.AddPlateauAndRamp(acquisitionPlateau1);
                  ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau acquisitionPlateau2 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(10, 60.0, ModelNew.ThermalProfileSetup.CollectionType.Optical);
                  firstSegment.AddPlateauAndRamp(acquisitionPlateau2); 
                  break;

               case AmplificationStepMode.AnnealingWithAcquisitionAndExtension:
                  firstSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 40);
                  ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau acquisitionPlateau3 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(5, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None); 
                  firstSegment.AddPlateauAndRamp(acquisitionPlateau3);
                  acquisitionPlateau2 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(10, 55.0, ModelNew.ThermalProfileSetup.CollectionType.Optical);
                  firstSegment.AddPlateauAndRamp(acquisitionPlateau2);
                  var acquisitionPlateau4 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(6, 72.0, ModelNew.ThermalProfileSetup.CollectionType.None);
                  firstSegment.AddPlateauAndRamp(acquisitionPlateau4); 
                  break;
            }

            if (m_advancedExperimentOptions.MeltCurveMode != MeltCurveMode.None)
            {
               meltSegment = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment(string.Empty, 1);
               var meltPlateau1 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(30, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None);
               meltSegment.AddPlateauAndRamp(meltPlateau1);
               var meltPlateau2 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(30, 65.0, ModelNew.ThermalProfileSetup.CollectionType.None);
               meltSegment.AddPlateauAndRamp(meltPlateau2);
               var meltPlateau3 = new ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau(30, 95.0, ModelNew.ThermalProfileSetup.CollectionType.None);
               meltSegment.AddPlateauAndRamp(meltPlateau3);
               meltPlateau3.PreviousRamp.CollectionType = ModelNew.ThermalProfileSetup.CollectionType.Continuous;
               meltSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.Melt;
            }

            if (thermalModel != null)
            {
               if (preSegment != null)
               {
                  thermalModel.Add(preSegment);
               }
               if (firstSegment != null)
               {
                  firstSegment.SegmentType = ModelNew.ThermalProfileSetup.SegmentType.Amplification;
                  thermalModel.Add(firstSegment);
               }
               if (meltSegment != null)
               {
                  thermalModel.Add(meltSegment);
               }
            }
         }
      }
      #endregion InitializeScreens 

      #region Init Protocol Info

      //Sets the CurrentProtocolInfo for each SinglePlateRunScreenSetModel in the collection to the appropriate value.
      protected override void InitializeProtocolInfo()
      {
         // Each plate gets a new ProtocolInfo carrying the experiment type and the specific well
         // type mode, and the well type mode is also written directly onto the plate model.
         foreach (SinglePlateRunScreenSetModel model in this.GetModel())
         {
            ProtocolInfo info = new ProtocolInfo { CurrentProtocolType = m_advancedExperimentOptions.ExperimentType, SpecificWellType = m_advancedExperimentOptions.SpecificWellTypeMode};
            model.CurrentProtocolInfo = info;
            model.SpecificWellType = m_advancedExperimentOptions.SpecificWellTypeMode;
         }
      }

      #endregion

      #region InitializePlateSetupScreenModel
      /// <summary>
      /// Initializes the PlateSetup screen models for each SinglePlateRunScreenSetModel
      /// </summary>
      protected override void InitializePlateSetupScreenModel()
      {
         // For each plate this sets default optical paths for each dye, then baseline windows for
         // end point experiments, then the well type filters.
         foreach (SinglePlateRunScreenSetModel model in this.GetModel())
         {
            // The as cast is not followed by a null check, so each plate's PlateProtocol must be a
            // PlateProtocolModel.
            ModelNew.PlateSetup.PlateProtocolModel plateSetupModel = model.PlateSetupScreenModel.PlateProtocol as ModelNew.PlateSetup.PlateProtocolModel;
            List<DyeInfo> filterDyeList = plateSetupModel.AriaMxDyeConfiguration.OpticSet.ToList<DyeInfo>();

            // Dyes are assigned to optical path indices in the order OpticSet enumerates them; for
            // example, the third dye goes to index 2.
            for(int i = 0; i < filterDyeList.Count; i++)
            {
               plateSetupModel.SetDefaultOpticalPath(i,filterDyeList[i],false);
            }

            // Only EndPointAnalysis changes anything; the other listed types and the default case
            // leave the plate as it is.
            switch (model.CurrentProtocolType)
            {
               case ProtocolType.EndPointAnalysis:


                  var endPointPlateAssayType =
                     model.AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData;

                  // Walks every element and each of its optical paths, giving each baseline
                  // correction entry StartCycle 0 and EndCycle 1. Every entry must be a
                  // BaselineCorrectionData or the cast throws.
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


               default:

                  break;

            }

            //Add any well types to our well type filter. These will never be filled. 
            if (m_advancedExperimentOptions.SpecificWellTypeMode == ModelNew.PlateRun.SpecificWellType.Standard)
            {
               plateSetupModel.WellTypeFilters.Add(ModelNew.PlateSetup.QpcrWellType.STANDARD);
            }
            // Each of the four remaining types goes into the filters when its selection flag is
            // false. For example, with only NTC selected, BUFFER, NAC and NO_RT are added and NTC
            // is not.
            if (!m_advancedExperimentOptions.IsBufferWellTypeSelected)
            {
               plateSetupModel.WellTypeFilters.Add(ModelNew.PlateSetup.QpcrWellType.BUFFER);
            }
            if (!m_advancedExperimentOptions.IsNACWellTypeSelected)
            {
               plateSetupModel.WellTypeFilters.Add(ModelNew.PlateSetup.QpcrWellType.NAC);
            }
            if (!m_advancedExperimentOptions.IsNTCWellTypeSelected)
            {
               plateSetupModel.WellTypeFilters.Add(ModelNew.PlateSetup.QpcrWellType.NTC);
            }
            if (!m_advancedExperimentOptions.IsNoRTWellTypeSelected)
            {
               plateSetupModel.WellTypeFilters.Add(ModelNew.PlateSetup.QpcrWellType.NO_RT);
            }
         }
      }
      #endregion InitializePlateSetupScreenModel


      #region InitializeRunScreenModel

      //In Advanced workflow we don't touch the runsetup screen.
      protected override void InitializeRunScreenModel()
      {
      }

      #endregion

   }
}
