/*
 * Builds ready-made plate protocol models for tests. Each one starts from
 * PlateProtocolModel.DefaultGenerateAction and then resizes the grid or assigns dyes, well types
 * and replicate indexes. Instance 0 also checks its size with AssertOps before returning it.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    /// <summary>
    /// Plate protocol models used for testing
    /// </summary>
    public class TestPlateProtocolModel
    {
        #region Test Instances

        public static IPlateProtocolModel GetTestInstance0_ApplicationDefault()
        {
            IPlateProtocolModel model = PlateProtocolModel.DefaultGenerateAction();
            model.SetWidth(12);
            model.SetHeight(8);
            model.SetOpticalPathCount(4);

            AssertOps.AssertEqualEa<int>(12, model.Width);
            AssertOps.AssertEqualEa<int>(8, model.Height);
            AssertOps.AssertEqualEa<int>(4, model.OpticalPathCount);
            // 384 is 12 columns × 8 rows × 4 optical paths, so TotalOpticalPathCount counts paths
            // over every well.
            AssertOps.AssertEqualEa<int>(384, model.TotalOpticalPathCount);

            return model;
        }

        public static IPlateProtocolModel GetTestInstance1_Simple()
        {
            // Keeps the default dimensions; indexing well 0 at paths 0 to 3 below requires the
            // default model to have at least four optical paths.
            IPlateProtocolModel model = PlateProtocolModel.DefaultGenerateAction();
            IPlateProtocolWell well0 = model[0];
            IPlateProtocolWell well1 = model[1];
            IPlateProtocolWell well2 = model[2];

            string[] dyes = new string[] { "FAM", "HEX", "ROX", "CY5" };
            for (int pathIndex = 0; pathIndex < dyes.Length; pathIndex++)
            {
                well0[pathIndex].AssignedDyeName = dyes[pathIndex];
            }

            // Wells 1 and 2 share replicate index 1, while well 0 keeps its default index.
            well1.ReplicateIndex = 1;
            well2.ReplicateIndex = 1;

            return model;
        }

        public static IPlateProtocolModel GetTestInstance2_SmallPlate_4x3()
        {
            IPlateProtocolModel model = PlateProtocolModel.DefaultGenerateAction();
            model.SetWidth(4);
            model.SetHeight(3);
            model.SetOpticalPathCount(4);

            return model;
        }

        public static IPlateProtocolModel GetTestInstance3_Analysis0()
        {
            IPlateProtocolModel model = PlateProtocolModel.DefaultGenerateAction();
            // A 3 by 2 grid gives six wells, indices 0 to 5; well 4 is never fetched and keeps its
            // defaults.
            model.SetWidth(3);
            model.SetHeight(2);
            model.SetOpticalPathCount(3);
            model.ReferenceDye = "FAM";

            IPlateProtocolWell well0 = model[0];
            IPlateProtocolWell well1 = model[1];
            IPlateProtocolWell well2 = model[2];
            IPlateProtocolWell well3 = model[3];
            IPlateProtocolWell well5 = model[5];

            well0.WellType = QpcrWellType.UNKNOWN;
            // Wells 0, 1, 2 and 5 all share replicate index 0, even though wells 0 and 1 are
            // UNKNOWN and wells 2 and 5 are STANDARD.
            well0.ReplicateIndex = 0;
            well0[0].AssignedDyeName = "FAM";
            well0[1].AssignedDyeName = "HEX";
            well0[2].AssignedDyeName = "ROX";

            well1.WellType = QpcrWellType.UNKNOWN;
            well1.ReplicateIndex = 0;
            well1[0].AssignedDyeName = "FAM";
            well1[1].AssignedDyeName = "HEX";
            well1[2].AssignedDyeName = "ROX";

            well2.WellType = QpcrWellType.STANDARD;
            well2.ReplicateIndex = 0;
            well2[0].AssignedDyeName = "FAM";
            well2[1].AssignedDyeName = "HEX";
            well2[2].AssignedDyeName = "ROX";

            well3.WellType = QpcrWellType.STANDARD;
            well3.ReplicateIndex = 2;
            well3[0].AssignedDyeName = "FAM";
            // Path 1 of well 3 and path 0 of well 5 are set to null, which gives wells with gaps
            // in their dye assignment.
            well3[1].AssignedDyeName = null;
            well3[2].AssignedDyeName = "ROX";

            well5.WellType = QpcrWellType.STANDARD;
            well5.ReplicateIndex = 0;
            well5[0].AssignedDyeName = null;
            // CY5 appears only here, and well 5 puts FAM on path 2 rather than path 0.
            well5[1].AssignedDyeName = "CY5";
            well5[2].AssignedDyeName = "FAM";

            return model;
        }

        #endregion
    }
}
