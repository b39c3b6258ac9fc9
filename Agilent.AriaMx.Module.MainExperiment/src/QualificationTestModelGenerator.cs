/*
 * Fills every run screen set from the base GetModel with a fixed qualification-test setup: qPCR
 * protocol info, a two-segment thermal profile (hot-start hold, then amplification) and a plate
 * layout of unknowns, NTC wells and a five-level standard series read on the SYBR path with ROX as
 * reference dye. Each override walks all sets and writes into that set's own screen models.
 * GeneratePlateSetupSettings repeats the well layout without the dye setup. The static
 * GetThermalProfileProtocolModel returns a separate model with the same two-segment shape,
 * attached to no set.
 */
using System.Linq;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Overrides the ModelGenerator hooks. The run screen hook is left empty, so the run screen
    /// model keeps whatever the base gives it.
    /// </summary>
    public class QualificationTestModelGenerator : ModelGenerator
    {
        #region protected
        /// <summary>
        /// Generates the thermal profile object for qualification tests.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static ThermalProfileProtocolModel GetThermalProfileProtocolModel(ProtocolType type)
        {
            // Generate the model
            ThermalProfileProtocolModel model = new ThermalProfileProtocolModel();

            // Generate a segment
            ThermalProfileProtocolSegment hotStart = new ThermalProfileProtocolSegment(LocalizationManager.GetLocalizedString("HotStart"),1);
            // Create and add plateau number 1 to the segment
            hotStart.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(0,180,95));
            // This segment has one plateau and no collection type, so it is a hold only.
            hotStart.SegmentType = SegmentType.Holding;

            // Generate a segment
            ThermalProfileProtocolSegment amplification = new ThermalProfileProtocolSegment(LocalizationManager.GetLocalizedString("Amplification"), 40);

            // Create the first plateau in the segment.
            ThermalProfileProtocolPlateau plateauInSegment4 = new ThermalProfileProtocolPlateau(0, 5, 95);
            // The amplification plateaus here use the constructor that takes a leading 0;
            // InitializeThermalProfileScreenModel builds the same steps through the overload
            // without it.
            amplification.AddPlateauAndRamp(plateauInSegment4);

            // Create and add plateau number 2 to the segment
            amplification.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(0,15,60,CollectionType.SingleCollection));
            // Only the second plateau carries CollectionType.SingleCollection, so within each
            // amplification pass it is the only step marked for collection.
            amplification.SegmentType = SegmentType.Amplification;

            // Add segments to the model
            model.Add(hotStart);
            // Segments run in the order they are added, so the hot start must be added before
            // amplification.
            model.Add(amplification);

            // A new model is built on each call, so callers can change it without touching other
            // results or any run screen set.
            return model;
        }

        #endregion protected

        #region private

        /// <summary>
        /// Represent a contract that all sub classes have to initialize different screen's model.
        /// </summary>
        protected override void InitializePlateSetupScreenModel()
        {
            // Each set gets its own dye paths and well layout, so a multi-plate run gets identical
            // plates.
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                // The as cast yields null for any other protocol type; the dye and well setup is
                // then skipped for that set.
                PlateProtocolModel model = singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol as PlateProtocolModel;

                if (model != null)
                {
                    List<DyeInfo> allDyes = model.AriaMxDyeConfiguration.OpticSet.ToList();
                    // Single throws unless exactly one configured dye has each name, so the
                    // configuration must hold all six dyes named exactly as written.
                    var syber = model.AriaMxDyeConfiguration.Dyes.Single(d => d.DyeName == "SYBR");
                    var fam = model.AriaMxDyeConfiguration.Dyes.Single(d => d.DyeName == "FAM");
                    var rox = model.AriaMxDyeConfiguration.Dyes.Single(d => d.DyeName == "ROX");
                    var cy5 = model.AriaMxDyeConfiguration.Dyes.Single(d => d.DyeName == "CY5");
                    var hex = model.AriaMxDyeConfiguration.Dyes.Single(d => d.DyeName == "HEX");
                    var cy3 = model.AriaMxDyeConfiguration.Dyes.Single(d => d.DyeName == "CY3");

                    // Path indexes are fixed: index 3 is SYBR and index 1 is ROX. The per-well dye
                    // names and standard quantities below write to those same indexes.
                    model.SetDefaultOpticalPath(0, cy5, true);
                    model.SetDefaultOpticalPath(1, rox, true);
                    model.SetDefaultOpticalPath(2, hex, true);
                    model.SetDefaultOpticalPath(3, syber, true);
                    model.SetDefaultOpticalPath(4, fam, true);
                    model.SetDefaultOpticalPath(5, cy3, true);

                    // With copies as the unit, the standard quantities set below (1000 to 20000)
                    // are read as copy numbers.
                    singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.Unit =
                        DyeQuantityUnits.copies;
                    // ROX is both the reference dye and the dye assigned to path 1 in every well.
                    model.ReferenceDye = "ROX";
                    // Create the well content.
                    for (int well = 0; well < model.RowCount * model.ColumnCount; well++)
                    {
                        // Wells are addressed by flat index up to 95, not through RowCount or
                        // ColumnCount. Indexes 0 to 35 become unknowns in replicate group 1.
                        for (int i = 0; i < 36; i++)
                        {
                            model[i].ReplicateIndex = 1;
                            model[i].WellType = QpcrWellType.UNKNOWN;
                        }
                        // Indexes 36 to 39 are the four no-template controls, in replicate group
                        // 2.
                        for (int i = 36; i < 40; i++)
                        {
                            model[i].WellType = QpcrWellType.NTC;
                            model[i].ReplicateIndex = 2;
                        }
                        // Indexes 40 to 59 are standards in five groups of four, with replicate 3
                        // to 7 and quantities 1000, 2000, 5000, 10000 and 20000 on path 3. For
                        // example, well 45 lies in 44 to 47, so it gets replicate 4 and quantity
                        // 2000.
                        for (int i = 40; i < 60; i++)
                        {
                            model[i].WellType = QpcrWellType.STANDARD;
                            for (int j = 40; j < 44; j++)
                            {
                                model[j].ReplicateIndex = 3;
                                model[j].OpticalPathList[3].InitialQuantity = 1000;
                            }
                            for (int j = 44; j < 48; j++)
                            {
                                model[j].ReplicateIndex = 4;
                                model[j].OpticalPathList[3].InitialQuantity = 2000;
                            }
                            for (int i1 = 48; i1 < 52; i1++)
                            {
                                model[i1].ReplicateIndex = 5;
                                model[i1].OpticalPathList[3].InitialQuantity = 5000;
                            }
                            for (int j = 52; j < 56; j++)
                            {
                                model[j].ReplicateIndex = 6;
                                model[j].OpticalPathList[3].InitialQuantity = 10000;
                            }
                            for (int j = 56; j < 60; j++)
                            {
                                model[j].ReplicateIndex = 7;
                                model[j].OpticalPathList[3].InitialQuantity = 20000;
                            }
                        }
                        // Indexes 60 to 95 are unknowns again, but in their own replicate group 8,
                        // apart from wells 0 to 35.
                        for (int i = 60; i < 96; i++)
                        {
                            model[i].WellType = QpcrWellType.UNKNOWN;
                            model[i].ReplicateIndex = 8;
                        }

                        // Set SYBR optical path for all wells
                        model[well].OpticalPathList[3].AssignedDyeName = "SYBR";
                        // Across all passes of the outer loop, each well from 0 to RowCount *
                        // ColumnCount - 1 gets SYBR on path 3 and ROX on path 1.
                        model[well].OpticalPathList[1].AssignedDyeName = "ROX";
                    }
                }

                // Set all wells as selected
                singlePlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectAll(true);
            }

        }
        /// <summary>
        /// Represent a contract ...
        /// </summary>
        protected override void InitializeRunScreenModel()
        {

        }

        /// <summary>
        /// Represent a contract ...
        /// </summary>
        protected override void InitializeThermalProfileScreenModel()
        {
            // Plateaus are appended to whatever profile the set already holds; nothing is cleared
            // first.
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                ThermalProfileProtocolModel thermalProfileProtocolModel =
                    singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol as ThermalProfileProtocolModel;

                // Generate a segment
                ThermalProfileProtocolSegment hotStart = new ThermalProfileProtocolSegment(LocalizationManager.GetLocalizedString("HotStart"),1);
                // Create and add plateau number 1 to the segment
                hotStart.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(180, 95));
                // As in the static builder, the hot start is a single plateau with no collection.
                hotStart.SegmentType = SegmentType.Holding;

                // Generate a segment
                ThermalProfileProtocolSegment amplification = new ThermalProfileProtocolSegment(LocalizationManager.GetLocalizedString("Amplification"), 40);

                // Create the first plateau in the segment.
                ThermalProfileProtocolPlateau plateauInSegment4 = new ThermalProfileProtocolPlateau(5, 95);
                // The plateau constructor here takes two values, where the static builder passes a
                // leading 0 first.
                amplification.AddPlateauAndRamp(plateauInSegment4);

                // Create and add plateau number 2 to the segment
                amplification.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(15, 60, CollectionType.SingleCollection));
                // Only the second amplification plateau carries SingleCollection.
                amplification.SegmentType = SegmentType.Amplification;

                // Add segments to the model
                thermalProfileProtocolModel.Add(hotStart);
                // Adding the hot start first makes it run before amplification.
                thermalProfileProtocolModel.Add(amplification);
            }
        }

        /// <summary>
        /// Represent a contract that the protocol info must be initialized correctly
        /// </summary>
        protected override void InitializeProtocolInfo()
        {
            // Current and original protocol info are both set to qPCR, so the two start out equal.
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                ProtocolInfo currentProtocolInfo = new ProtocolInfo();

                currentProtocolInfo.CurrentProtocolType = ProtocolType.qPCR;
                // The current info is a separate object from the original assigned next, so later
                // edits to one leave the other unchanged.
                singlePlateRunScreenSetModel.CurrentProtocolInfo = currentProtocolInfo;

                singlePlateRunScreenSetModel.OriginalProtocolInfo = new ProtocolInfo
                {
                    CurrentProtocolType = ProtocolType.qPCR
                };
            }
        }


        /// <summary>
        /// A public method that initialize the plate setup screen model for a multiple plate run
        /// </summary>
        public void GeneratePlateSetupSettings()
        {
            // Writes the same well layout as InitializePlateSetupScreenModel, but does not set
            // optical paths, the quantity unit or the reference dye. It relies on those being set
            // already, and the dye names it writes must match them.
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                PlateProtocolModel model = singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol as PlateProtocolModel;
                PlateSetupScreenModel plateSetupScreenModel = new PlateSetupScreenModel();

                // Sets whose protocol is not a PlateProtocolModel are skipped for the layout but
                // still have all wells selected.
                if (model != null)
                {
                    for (int well = 0; well < model.RowCount * model.ColumnCount; well++)
                    {
                        // Indexes 0 to 35 are unknowns, group 1; 36 to 39 are NTC, group 2; 40 to
                        // 59 are standards, groups 3 to 7; 60 to 95 are unknowns, group 8.
                        for (int i = 0; i < 36; i++)
                        {
                            model[i].ReplicateIndex = 1;
                            model[i].WellType = QpcrWellType.UNKNOWN;
                        }
                        for (int i = 36; i < 40; i++)
                        {
                            model[i].WellType = QpcrWellType.NTC;
                            model[i].ReplicateIndex = 2;
                        }
                        for (int i = 40; i < 60; i++)
                        {
                            // Standard quantities go on path 3, the SYBR path, in steps of 1000,
                            // 2000, 5000, 10000 and 20000 per group of four wells.
                            model[i].WellType = QpcrWellType.STANDARD;
                            for (int j = 40; j < 44; j++)
                            {
                                model[j].ReplicateIndex = 3;
                                model[j].OpticalPathList[3].InitialQuantity = 1000;
                            }
                            for (int j = 44; j < 48; j++)
                            {
                                model[j].ReplicateIndex = 4;
                                model[j].OpticalPathList[3].InitialQuantity = 2000;
                            }
                            for (int i1 = 48; i1 < 52; i1++)
                            {
                                model[i1].ReplicateIndex = 5;
                                model[i1].OpticalPathList[3].InitialQuantity = 5000;
                            }
                            for (int j = 52; j < 56; j++)
                            {
                                model[j].ReplicateIndex = 6;
                                model[j].OpticalPathList[3].InitialQuantity = 10000;
                            }
                            for (int j = 56; j < 60; j++)
                            {
                                model[j].ReplicateIndex = 7;
                                model[j].OpticalPathList[3].InitialQuantity = 20000;
                            }
                        }
                        for (int i = 60; i < 96; i++)
                        {
                            model[i].WellType = QpcrWellType.UNKNOWN;
                            model[i].ReplicateIndex = 8;
                        }

                        // Set SYBR optical path for all wells
                        model[well].OpticalPathList[3].AssignedDyeName = "SYBR";
                        // Path indexes 3 and 1 must hold SYBR and ROX in the plate's optical path
                        // setup for these names to line up with the dyes.
                        model[well].OpticalPathList[1].AssignedDyeName = "ROX";
                    }
                }
                // Set all wells as selected
                singlePlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectAll(true);
            }
        }

        #endregion private

    }
}
