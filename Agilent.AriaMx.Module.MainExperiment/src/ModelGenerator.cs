/*
 * Builds the screen-set model for a new experiment. The constructor creates a multi-plate model
 * holding one plate, and Initialize fills it in four steps in a fixed order, three of them left to
 * subclasses, then picks the fluorescence term from the first plate's reference-dye flag. The
 * thermal-profile step appends default segments chosen by each plate's protocol type, and static
 * helpers build the same default profile as a standalone model. ConvertWellTypes rewrites the
 * wells of every plate when an experiment moves to another protocol type: it resets unsupported
 * well types and clears names where the target type keeps none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Generates PlateSetup and PlateRun models for a protocol
    /// </summary>
    public abstract class ModelGenerator
    {
        #region Protected Members

        /// <summary>
        /// Created in the constructor and filled by Initialize; index 0 is the plate whose protocol
        /// decides the fluorescence term.
        /// </summary>
        protected MultiPlateRunScreenSetModel m_model;

        
        #endregion

        #region Private Methods

        /// <summary>
        /// Initialize calls this first, before any screen model is built.
        /// </summary>
        protected abstract void InitializeProtocolInfo();

        /// <summary>
        /// Creates and loads the plate setup model if the model has not been created and loaded already
        /// </summary>
        protected abstract void InitializePlateSetupScreenModel();

        /// <summary>
        /// Initialize calls this last, after the thermal profiles have been added.
        /// </summary>
        protected abstract void InitializeRunScreenModel();

        #endregion

        #region Public Methods
        /// <summary>
        /// Contructor
        /// </summary>
        public ModelGenerator()
        {
            // Every generator starts with exactly one plate, which is what Initialize and
            // CreateModel reach through index 0.
            m_model = new MultiPlateRunScreenSetModel(new SinglePlateRunScreenSetModel());
            
        }

        /// <summary>
        /// Returns the model containing all 3 screens.
        /// </summary>
        /// <returns></returns>
        public MultiPlateRunScreenSetModel GetModel()
        {
            return m_model;
        }

        /// <summary>
        /// Returns a default thermal profile model for new experiment
        /// </summary>
        /// <returns></returns>
        public static ThermalProfileProtocolModel DefaultThermalProfileScreenModel(ProtocolType type)
        {
            // Delegates to the static builder, so both give the same profile, and each call
            // returns a new model.
            return GetThermalProfileProtocolModelStatic(type);
        }
        #region Experimental screen 1 models
        /// <summary>
        /// Returns a default thermalprofile model for new experiment
        /// </summary>
        /// <returns></returns>
        public static ThermalProfileProtocolModel GetThermalProfileProtocolModelStatic(ProtocolType type)
        {
            // Example by type: AbsoluteQuantification gets one segment; CellCycleAssay and
            // GeneralPurpose get two; TmGenotyping gets three with melt resolution 0.2 and soak
            // 10; every other type gets three with resolution 0.5 and soak 5.
            var model = new ThermalProfileProtocolModel();

            if (type != ProtocolType.AbsoluteQuantification)
            {
                // First segment: a single plateau built from (180, 95.0), marked as a Plateau
                // segment; the second segment is built with 40 where this one has 1.
                var segment1 = new ThermalProfileProtocolSegment("", 1);
                //Plateau 1
                segment1.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(180, 95.0));
                segment1.SegmentType = SegmentType.Plateau;
                var segment2 = new ThermalProfileProtocolSegment("", 40);
                segment2.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.One));
                segment2.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(10, 60, CollectionType.None));
                segment2.SegmentType = SegmentType.Amplification;          
                if (model != null)
                {
                    model.Add(segment1);
                    model.Add(segment2);
                    // Only CellCycleAssay and GeneralPurpose stop after two segments; every other
                    // non-absolute type also gets a melt segment.
                    if (type != ProtocolType.CellCycleAssay && type != ProtocolType.GeneralPurpose)
                    {
                        ThermalProfileProtocolSegment segment3 = new ThermalProfileProtocolSegment("", 1);
                        // TmGenotyping gets a finer resolution and a longer soak than the other
                        // melt types.
                        if (type == ProtocolType.TmGenotyping)
                        {
                            segment3.Resolution = 0.2;
                            segment3.SoakTime = 10;
                        }
                        else
                        {
                            segment3.Resolution = 0.5;
                            segment3.SoakTime = 5;
                        }
                        segment3.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None));
                        segment3.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 65, CollectionType.None));
                        var plat = new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None);
                        segment3.AddPlateauAndRamp(plat);
                        // The collection type is set on the ramp that leads into the last 95.0
                        // plateau, coming up from the 65 plateau, not on the plateau itself; the
                        // ramp is read only after the plateau has been added.
                        plat.PreviousRamp.CollectionType = CollectionType.Zero;
                        segment3.SegmentType = SegmentType.Melt;
                        model.Add(segment3);
                    }

                }
            }
            else
            {
                // AbsoluteQuantification gets one Amplification segment holding a single (10, 25)
                // plateau with no collection.
                var segment1 = new ThermalProfileProtocolSegment(string.Empty, 1);
                var plat1 = new ThermalProfileProtocolPlateau(10, 25) { CollectionType = CollectionType.None };
                segment1.AddPlateauAndRamp(plat1);
                segment1.SegmentType = SegmentType.Amplification;

                if (model != null)
                {
                    model.Add(segment1);
                }
                
            }
            return model;
        }

        /// <summary>
        /// Initializes the Thermal Screen Model
        /// </summary>
        protected virtual void InitializeThermalProfileScreenModel()
        {
            // Runs for every plate, and the segments are appended to whatever protocol the plate
            // already holds; nothing here clears it first.
            foreach (SinglePlateRunScreenSetModel sm in GetModel())
            {    
                ProtocolType type = sm.CurrentProtocolType;
                // The cast uses as, so if the plate's protocol is of another type, model is null
                // and the segments are built but never added.
                ThermalProfileProtocolModel model = sm.ThermalProfileSetupScreenModel.ThermalProfileProtocol as ThermalProfileProtocolModel; 
                if (type != ProtocolType.AbsoluteQuantification)
                {
                    ThermalProfileProtocolSegment segment1 = new ThermalProfileProtocolSegment("", 1);
                    //Plateau 1
                    segment1.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(180, 95.0));
                    segment1.SegmentType = SegmentType.Plateau;
                    ThermalProfileProtocolSegment segment2 = new ThermalProfileProtocolSegment("", 40);
                    segment2.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.One));
                    segment2.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(10, 60, CollectionType.None));
                    segment2.SegmentType = SegmentType.Amplification;
                    if (model != null)
                    {
                        model.Add(segment1);
                        model.Add(segment2);

                        if (type != ProtocolType.CellCycleAssay && type != ProtocolType.GeneralPurpose)
                        {
                            ThermalProfileProtocolSegment segment3 = new ThermalProfileProtocolSegment("", 1);
                            if (type == ProtocolType.TmGenotyping)
                            {
                                segment3.Resolution = 0.2;
                                segment3.SoakTime = 10;
                            }
                            else
                            {
                                segment3.Resolution = 0.5;
                                segment3.SoakTime = 5;
                            }
                            segment3.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None));
                            segment3.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 65, CollectionType.None));
                            var plat = new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None);
                            segment3.AddPlateauAndRamp(plat);
                            plat.PreviousRamp.CollectionType = CollectionType.Zero;
                            segment3.SegmentType = SegmentType.Melt;
                            model.Add(segment3);
                        }
                    }
                
                }
                else
                {
                    ThermalProfileProtocolSegment segment1 = new ThermalProfileProtocolSegment(string.Empty, 1);
                    var plat1 = new ThermalProfileProtocolPlateau(10, 25) { CollectionType = CollectionType.None };
                    segment1.AddPlateauAndRamp(plat1);
                    segment1.SegmentType = SegmentType.Amplification;
                    if (model != null)
                    {
                       model.Add(segment1);
                    }
                    
                    
                    // Only the AbsoluteQuantification branch updates the analysis criteria; the
                    // static builders never touch analysis settings.
                    sm.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(0, 0, SegmentElement.SegmentType);
                }
               

            }
        }

        /// <summary>
        /// Instance counterpart of the static builder with the same segment rules; being virtual, a
        /// subclass can return a different default profile.
        /// </summary>
        protected virtual ThermalProfileProtocolModel GetThermalProfileProtocolModel(ProtocolType type)
        {
            var model = new ThermalProfileProtocolModel();

            if (type != ProtocolType.AbsoluteQuantification)
            {
                var segment1 = new ThermalProfileProtocolSegment("", 1);
                //Plateau 1
                segment1.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(180, 95.0));
                segment1.SegmentType = SegmentType.Plateau;
                var segment2 = new ThermalProfileProtocolSegment("", 40);
                segment2.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.One));
                segment2.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(10, 60, CollectionType.None));
                segment2.SegmentType = SegmentType.Amplification;          
                if (model != null)
                {
                    model.Add(segment1);
                    model.Add(segment2);
                    if (type != ProtocolType.CellCycleAssay && type != ProtocolType.GeneralPurpose)
                    {
                        ThermalProfileProtocolSegment segment3 = new ThermalProfileProtocolSegment("", 1);
                        if (type == ProtocolType.TmGenotyping)
                        {
                            segment3.Resolution = 0.2;
                            segment3.SoakTime = 10;
                        }
                        else
                        {
                            segment3.Resolution = 0.5;
                            segment3.SoakTime = 5;
                        }

                        segment3.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None));
                        segment3.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 65, CollectionType.None));
                        var plat = new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None);
                        segment3.AddPlateauAndRamp(plat);
                        plat.PreviousRamp.CollectionType = CollectionType.Zero;
                        segment3.SegmentType = SegmentType.Melt;
                        model.Add(segment3);
                    }

                }
            }
            else
            {
                var segment1 = new ThermalProfileProtocolSegment(string.Empty, 1);
                var plat1 = new ThermalProfileProtocolPlateau(10, 25) { CollectionType = CollectionType.None };
                segment1.AddPlateauAndRamp(plat1);
                segment1.SegmentType = SegmentType.Amplification;

                if (model != null)
                {
                    model.Add(segment1);
                }
             
                
            }
            return model;
        }

        /// <summary>
        /// Initializes the models.
        /// </summary>
        public virtual void Initialize()
        {
            // The order matters: the thermal step reads each plate's protocol type, and the final
            // line reads the first plate's plate protocol, so both depend on the earlier steps
            // having set them.
            InitializeProtocolInfo();
            InitializePlateSetupScreenModel();
            InitializeThermalProfileScreenModel();
            InitializeRunScreenModel();
            // Rn is chosen when the first plate's protocol has a reference dye, otherwise R; only
            // plate 0 is looked at, even when there are several plates.
            m_model.AnalysisModel.TermSettings.FluorescenceTerm = m_model[0].PlateSetupScreenModel.PlateProtocol.HaveReferenceDye ? AnalysisTerm.Rn : AnalysisTerm.R;
        }

        /// <summary>
        /// Shows Plate Setup screen for the specified ProtocolType
        /// </summary>
        /// <param name="experimentType"></param>
        public static void ShowPlate(ProtocolType experimentType)
        {
            CreateModel(experimentType);
        }

        private static void CreateModel(ProtocolType experimentType)
        {
            // Always uses ClassicModelGenerator, whatever the protocol type.
            ModelGenerator modelGenerator = new ClassicModelGenerator(experimentType);
            modelGenerator.Initialize();
            // Set after Initialize so the screen mode applies to the fully built first plate; the
            // generator is local and nothing is returned.
            modelGenerator.GetModel()[0].PlateSetupScreenModel.CurrentScreenMode = ScreenMode.QpcrPlateSetup;
        }

        /// <summary>
        /// Converts all well types to a new type.
        /// </summary>
        /// <returns></returns>
        public static bool ConvertWellTypes(MultiPlateRunScreenSetModel model, ProtocolType destinationProtocolType)
        {
            bool retVal = false;

            // Only these six destination types are handled; for any other type no well is touched
            // and the result is false.
            if (destinationProtocolType == ProtocolType.AbsoluteQuantification ||
                destinationProtocolType == ProtocolType.Dissociation ||
                destinationProtocolType == ProtocolType.GeneralPurpose ||
                destinationProtocolType == ProtocolType.CellCycleAssay ||
                destinationProtocolType == ProtocolType.TmGenotyping ||
                destinationProtocolType == ProtocolType.VariantCalling)
            {
                // List.Contains below compares these entries with the well's current type through
                // Equals.
                List<IWellType> supportedWellTypes =
                    QpcrWellType.GetExperimentWells(destinationProtocolType).OfType<IWellType>().ToList();

                // Only GeneralPurpose, TmGenotyping and AbsoluteQuantification keep sample names.
                bool experimentTypeSupportsSampleName = IsSampleNameSupported(destinationProtocolType);

                foreach (SinglePlateRunScreenSetModel singlePlateModel in model)
                {
                    IPlateProtocolModel plateProtocol = singlePlateModel.PlateSetupScreenModel.PlateProtocol;

                    if (plateProtocol != null)
                    {
                        // The flag brackets the batch of well edits and is cleared after the last
                        // well; plates with a null protocol are skipped entirely.
                        plateProtocol.ValueIsAdjusting = true;

                        foreach (IPlateProtocolWell plateProtocolWell in plateProtocol)
                        {
                            if (plateProtocolWell.WellType != null)
                            {
                                // Wells with a null well type are left alone, including their
                                // normalizer dyes.
                                if (!supportedWellTypes.Contains(plateProtocolWell.WellType))
                                {
                                    // Example: a well whose name equals its type's abbreviation
                                    // loses the name; a different custom name survives only if the
                                    // target type keeps sample names.
                                    plateProtocolWell.CustomWellName =
                                        plateProtocolWell.CustomWellName == plateProtocolWell.WellType.Abbreviation ||
                                        !experimentTypeSupportsSampleName
                                            ? string.Empty
                                            : plateProtocolWell.CustomWellName;
                                    plateProtocolWell.WellType = QpcrWellType.UNKNOWN;
                                    // The result reports whether any well was reset to UNKNOWN,
                                    // not whether names or dyes changed.
                                    retVal = true;
                                }
                                else if (!experimentTypeSupportsSampleName)
                                {
                                    // A supported well keeps its type, but its name is still
                                    // cleared when the target type has no sample names.
                                    plateProtocolWell.CustomWellName = String.Empty;
                                }

                                // for 1.8 we removed the concept of a dye being assigned per channel.
                                // for 1.6 and earlier we would default normalizer dyes to the same number as its index.
                                for (int i = 0; i < plateProtocolWell.NormalizerDyesIndexes.Count; i++)
                                {
                                    // Every normalizer index of every typed well becomes -1,
                                    // whether or not its type changed.
                                    plateProtocolWell.NormalizerDyesIndexes[i] = -1;
                                }
                            }
                        }

                        plateProtocol.ValueIsAdjusting = false;
                    }
                }
            }

            // False also when every well type was already supported.
            return retVal;
        }

        private static bool IsSampleNameSupported(ProtocolType protocolType)
        {
            bool retVal = false;

            // Every protocol type other than the three listed falls to default and returns false.
            switch (protocolType)
            {
                case ProtocolType.GeneralPurpose:
                case ProtocolType.TmGenotyping:
                case ProtocolType.AbsoluteQuantification:
                    retVal = true;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        #endregion
    }
    #endregion
}
