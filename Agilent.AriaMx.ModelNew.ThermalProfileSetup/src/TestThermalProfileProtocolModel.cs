/*
 * Builds small protocol models for tests. The first has one segment with one plateau, the second
 * has two segments with one and two plateaus, and the third has two segments whose plateaus are
 * given explicit values and collection types. Each plateau goes in through AddPlateauAndRamp. The
 * one-segment instance checks that this single call produced two intervals.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using ModelNew = Agilent.AriaMx.ModelNew;

using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.UndoRedo;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup {
	/// <summary>
	/// Test instances of ThermalProfileModels
	/// </summary>
	public class TestThermalProfileProtocolModel
	{
		public static IThermalProfileProtocolModel GetTestInstance0_OneSegment()
		{
			//+---------+
			//| segment | 
			//|---------|
			//|1     p  |    plateau
			//+---------+
			IThermalProfileProtocolModel model = new ThermalProfileProtocolModel();

			ThermalProfileProtocolSegment segment = new ThermalProfileProtocolSegment();

			// One call yields two intervals, as the assertion below expects: the plateau and its
			// ramp.
			segment.AddPlateauAndRamp(new ThermalProfileProtocolPlateau());

			model.Add(segment);

			// Fails the build of this instance unless the model counts exactly 2 intervals.
			AssertOps.AssertEqualEa<int>(2, model.TotalIntervalCount);

			return model;
		}

		public static IThermalProfileProtocolModel GetTestInstance1_TwoSegments()
		{
			//+---------+---------+
			//| s|segment | segment | 
			//|----------|---------|
			//| 0|1     p |1      p | p == plateau
			//+---------+---------+
			IThermalProfileProtocolModel model = new ThermalProfileProtocolModel();

			ThermalProfileProtocolSegment segment0 = new ThermalProfileProtocolSegment();

			segment0.AddPlateauAndRamp(new ThermalProfileProtocolPlateau());

			ThermalProfileProtocolSegment segment1 = new ThermalProfileProtocolSegment();

			// segment1 receives two plateau/ramp pairs, so this model holds three plateaus in all.
			segment1.AddPlateauAndRamp(new ThermalProfileProtocolPlateau());
			segment1.AddPlateauAndRamp(new ThermalProfileProtocolPlateau());

			model.Add(segment0);
			model.Add(segment1);

			return model;
		}

		public static IThermalProfileProtocolModel GetTestInstance2_Analysis0()
		{
			//+---------+---------------+
			//| segment |+-++-----+-----+
			//|---------||p||p    |p    |
			//|1       p||1||2    |3    |
			//+---------++-++-----+-----+
			IThermalProfileProtocolModel model = new ThermalProfileProtocolModel();
			ThermalProfileProtocolPlateau p0 = new ThermalProfileProtocolPlateau(
				60, 65.0, CollectionType.All);
			ThermalProfileProtocolPlateau p1 = new ThermalProfileProtocolPlateau(
				120, 95.0, CollectionType.End);
			ThermalProfileProtocolPlateau p2 = new ThermalProfileProtocolPlateau(
				60, 55.0, CollectionType.End);
			// With CollectionType.None this plateau reports IsCollectDataEnabled as false, while
			// p0 to p2 collect data.
			ThermalProfileProtocolPlateau p3 = new ThermalProfileProtocolPlateau(
				30, 80.0, CollectionType.None);

			ThermalProfileProtocolSegment segment0 = new ThermalProfileProtocolSegment();
			segment0.AddPlateauAndRamp(p0);
			ThermalProfileProtocolSegment segment1 = new ThermalProfileProtocolSegment();
			segment1.AddPlateauAndRamp(p1);
			segment1.AddPlateauAndRamp(p2);
			segment1.AddPlateauAndRamp(p3);

			model.Add(segment0);
			model.Add(segment1);

			return model;
		}
	}
}
