/*
 * Exercises the thermal profile model through its screen model: building segments from plateaus,
 * change events, undo and redo, validation, run-time and data-point estimates, default data
 * markers and XML round trips. Segments are always built through AddPlateauAndRamp, so each
 * interval list alternates ramp then plateau, with ramps at even indexes and plateaus at odd ones.
 * The constructor gives the experiment service this class's action manager, and the undo test
 * relies on that manager recording a plateau edit it never registered itself. Most tests start
 * from the hold-plus-amplification profile and sometimes append the melt segment as a third.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.UndoRedo;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The thermal profile model of part 002, driven as the thermal profile screen and the storage drive it.
    /// </summary>
    public class ThermalProfileModelTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts with its
        /// own empty undo history.
        /// </summary>
        private readonly IActionManager m_undoRedoManager = new ActionManager<INotifyActionModel>();

        public ThermalProfileModelTests()
        {
            // Hands this manager to the experiment service; the plateau edit in the undo test is
            // recorded only through this link.
            TestSetup.UseExperimentService(m_undoRedoManager);
        }

        private static ThermalProfileProtocolSegment Segment(string name, int cycles, SegmentType type, params ThermalProfileProtocolPlateau[] plateaus)
        {
            // The segment type is set here because the validation, estimate and marker checks
            // treat amplification, hot start and melt segments differently.
            var segment = new ThermalProfileProtocolSegment(name, cycles) { SegmentType = type };
            foreach (var plateau in plateaus)
            {
                // Each call appends a ramp and then the plateau, so n plateaus give 2n intervals,
                // and the plateau's PreviousRamp is the ramp just added.
                segment.AddPlateauAndRamp(plateau);
            }
            return segment;
        }

        /// <summary>
        /// Hold: 180 s at 95; amplification, 40 cycles: 5 s at 95, then 10 s at 60 reading at the end.
        /// </summary>
        private static ThermalProfileSetupScreenModel HoldAndAmplification()
        {
            var screen = new ThermalProfileSetupScreenModel();
            // Hold intervals: 0 ramp, 1 plateau at 95.
            screen.AddSegment(0, Segment("Hold", 1, SegmentType.HotStart, new ThermalProfileProtocolPlateau(180, 95.0)));
            // Amplification intervals: 0 ramp, 1 plateau at 95, 2 ramp, 3 plateau at 60; only the
            // last one reads.
            screen.AddSegment(1, Segment("Amplification", 40, SegmentType.Amplification,
                new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.None), new ThermalProfileProtocolPlateau(10, 60.0, CollectionType.End)));
            return screen;
        }

        private static ThermalProfileProtocolSegment Melt()
        {
            // Intervals: 0 ramp, 1 plateau at 95, 2 ramp, 3 plateau at 65, 4 ramp, 5 plateau at
            // 95.
            var melt = Segment("Melt", 1, SegmentType.Melt, new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None),
                new ThermalProfileProtocolPlateau(30, 65.0, CollectionType.None), new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None));
            melt.Resolution = 0.5;
            // Index 4 is the ramp from 65 up to the last 95 plateau; reading all along it is what
            // the data-point count and the default melt marker depend on.
            melt[4].CollectionType = CollectionType.All;
            return melt;
        }

        [Fact]
        public void ProfileIsBuiltAndATemperatureChangeIsUndoneAndRedone()
        {
            var screen = new ThermalProfileSetupScreenModel();
            NotifyCollectionChangedEventArgs change = null;
            // Keeps only the latest event, so each assertion sees the most recent change.
            screen.ThermalProfileChanged += e => change = e;
            var anneal = new ThermalProfileProtocolPlateau(10, 60.0, CollectionType.End);
            var segment = Segment("Amplification", 40, SegmentType.Amplification, new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.None), anneal);
            screen.AddSegment(0, segment);

            Assert.Equal(NotifyCollectionChangedAction.Add, change.Action);
            Assert.Equal(1, screen.ShallowThermalProfileSelection.SegmentCount);
            // Two plateaus, each with its ramp in front, give 4 intervals.
            Assert.Equal(4, screen.ThermalProfileProtocol.TotalIntervalCount);
            Assert.Same(anneal.PreviousRamp, segment[2]);
            Assert.Same(segment, anneal.PreviousRamp.ParentSegment);
            // Index 3 is the anneal plateau, the only interval set to read.
            Assert.Equal(new[] { 3 }, screen.ThermalProfileProtocol.GetDataCollectionIntervals().Data);

            // Only changes made between StartAction and EndAction become one undoable step.
            m_undoRedoManager.StartAction();
            anneal.LeftTemperature = 55.0;
            m_undoRedoManager.EndAction();
            Assert.True(m_undoRedoManager.IsChanged);

            m_undoRedoManager.ExecuteUndo();
            Assert.Equal(60.0, anneal.LeftTemperature);
            m_undoRedoManager.ExecuteRedo();
            Assert.Equal(55.0, anneal.LeftTemperature);
        }

        [Fact]
        public void SegmentsAreMovedAndRemoved()
        {
            var screen = HoldAndAmplification();
            var melt = Melt();
            screen.AddSegment(2, melt);
            NotifyCollectionChangedEventArgs change = null;
            screen.ThermalProfileChanged += e => change = e;

            // Moving index 2 to 0 shifts the other two down by one.
            screen.MoveSegment(2, 0);
            Assert.Equal(NotifyCollectionChangedAction.Move, change.Action);
            Assert.Equal(new[] { "Melt", "Hold", "Amplification" }, new[] { screen.ThermalProfileProtocol[0].Name, screen.ThermalProfileProtocol[1].Name, screen.ThermalProfileProtocol[2].Name });

            screen.RemoveSegment(0);
            Assert.Equal(NotifyCollectionChangedAction.Remove, change.Action);
            // OldItems carries the removed segment object itself, not a copy.
            Assert.Same(melt, change.OldItems[0]);
            Assert.Equal(2, screen.ShallowThermalProfileSelection.SegmentCount);
            // Removing a segment also clears its intervals, ramps included.
            Assert.Equal(0, melt.IntervalCount);
            Assert.Null(melt.IntervalList);
        }

        [Fact]
        public void ValidationReportsTheFirstLimitTheProfileExceeds()
        {
            var screen = new ThermalProfileSetupScreenModel();
            // An empty string means no limit is exceeded; an empty profile passes.
            Assert.Equal(string.Empty, screen.ValidateThermalProfileSetup());

            for (int i = 0; i < 6; i++)
            {
                // Six segments of 51 cycles give 306 cycles in all, enough to exceed the cycle
                // limit.
                screen.AddSegment(i, Segment("Amp", 51, SegmentType.Amplification, new ThermalProfileProtocolPlateau(5, 95.0)));
            }
            Assert.Equal("MaxCycleValueExceed", screen.ValidateThermalProfileSetup());

            var longAmplification = Segment("Long", 1, SegmentType.Amplification);
            for (int i = 0; i < 21; i++)
            {
                longAmplification.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0));
            }
            screen.AddSegment(0, longAmplification);
            // The cycles are still over the limit, so this message shows the per-segment plateau
            // check is reported before the cycle check.
            Assert.Equal("PlateauExceedPerAmpSegment", screen.ValidateThermalProfileSetup());

            for (int s = 0; s < 4; s++)
            {
                var melt = Segment("Melt", 1, SegmentType.Melt);
                for (int i = 0; i < 40; i++)
                {
                    melt.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 65.0));
                }
                screen.AddSegment(0, melt);
            }
            // 4 × 40 melt plateaus plus the 27 before give 187; the total plateau check wins over
            // both earlier excesses.
            Assert.Equal("TotalPlateauExceed", screen.ValidateThermalProfileSetup());

            for (int i = 0; i < 10; i++)
            {
                // Empty segments raise the segment count without adding plateaus.
                screen.AddSegment(0, new ThermalProfileProtocolSegment());
            }
            // 21 segments in all; the segment count check is reported before every other.
            Assert.Equal("TotalSegmentExceed", screen.ValidateThermalProfileSetup());
        }

        [Fact]
        public void RunTimeIsEstimatedFromRampsPlateausAndRampReadings()
        {
            var screen = HoldAndAmplification();
            // Ramps of 70 degrees once (28 s) and of 35 degrees 79 times (1106 s), plateaus of 181 s and 40 * 17 s, 5 s to start.
            Assert.Equal(2000, screen.CalculateEstimatedRunTime());

            // Reading on the 95 -> 60 ramp of 40 cycles adds 560 points of 3.5 s.
            var amplification = screen.ThermalProfileProtocol[1];
            // Index 2 is the 95 -> 60 ramp of each cycle; reading on it adds 560 × 3.5 s = 1960 s
            // to the 2000.
            amplification[2].CollectionType = CollectionType.End;
            Assert.Equal(3960, screen.CalculateEstimatedRunTime());

            // A plateau without its ramp leaves an odd interval count: no estimate.
            amplification.IntervalList.Add(new ThermalProfileProtocolPlateau(10, 72.0));
            // Adding straight to IntervalList skips the ramp AddPlateauAndRamp would insert,
            // leaving 5 intervals; 0 means no estimate is made.
            Assert.Equal(0, screen.CalculateEstimatedRunTime());
        }

        [Fact]
        public void DataCollectionPointsCountCyclesAndMeltSteps()
        {
            var screen = HoldAndAmplification();
            // The hold reads nothing; the melt reads only along its 65 -> 95 ramp.
            screen.AddSegment(2, Melt());

            // 40 amplification readings, and 65 -> 95 at 0.5 degrees gives 60 steps plus the start point.
            Assert.Equal(40 + 61, screen.CalculateTotalDataCollectionPoint());
        }

        [Fact]
        public void DefaultMarkersPointAtTheReadingPlateauAndTheLastReadingMeltRamp()
        {
            int segmentId, elementId;
            var empty = new ThermalProfileSetupScreenModel().ThermalProfileProtocol;
            // An empty protocol reports -1 for both ids, meaning there is no marker to place.
            empty.GetDefaultAmplificationSegmentElement(out segmentId, out elementId);
            Assert.Equal(new[] { -1, -1 }, new[] { segmentId, elementId });

            var screen = HoldAndAmplification();
            screen.AddSegment(2, Melt());
            var protocol = screen.ThermalProfileProtocol;

            protocol.GetDefaultAmplificationSegmentElement(out segmentId, out elementId);
            // Element ids count elements of one kind inside a segment, not interval indexes:
            // plateau 1 of segment 1 is its second plateau, the 60 degree anneal that reads at the
            // end.
            Assert.Equal(new[] { 1, 1 }, new[] { segmentId, elementId });
            protocol.GetDefaultMeltSegmentElement(out segmentId, out elementId);
            // Ramp 2 of the melt is its third ramp, interval 4, the one set to read all.
            Assert.Equal(new[] { 2, 2 }, new[] { segmentId, elementId });

            Assert.True(protocol.HasDataMarker(1, 1, SegmentElement.Plateau));
            Assert.False(protocol.HasDataMarker(1, 0, SegmentElement.Plateau));
            Assert.True(protocol.HasDataMarker(2, 2, SegmentElement.Ramp));
            // A segment index past the end gives false rather than an exception.
            Assert.False(protocol.HasDataMarker(3, 0, SegmentElement.Plateau));
        }

        [Fact]
        public void ProfileIsSavedAndLoadedWithTheXmlSerializer()
        {
            var screen = HoldAndAmplification();
            screen.ThermalProfileProtocol[1].Resolution = 0.2;
            // Selects the anneal plateau for raw data plots; the loaded model must keep the
            // plateau element type.
            screen.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(1, 1, SegmentElement.Plateau);
            screen.AddSegment(2, Melt());
            // The standard XmlSerializer writes the public read/write properties, so the round
            // trip checks that everything the tests read is exposed that way.
            var serializer = new XmlSerializer(typeof(ThermalProfileSetupScreenModel));
            var text = new StringWriter();
            serializer.Serialize(text, screen);
            // Older files name the hold segment "PreAmp".
            string xml = text.ToString().Replace("SegmentType=\"HotStart\"", "SegmentType=\"PreAmp\"");

            // Loading the edited text must map the older PreAmp type back to HotStart.
            var loaded = (ThermalProfileSetupScreenModel)serializer.Deserialize(new StringReader(xml));
            var protocol = loaded.ThermalProfileProtocol;
            // The setup id must survive the round trip unchanged.
            Assert.Equal(screen.ThermalProfileProtocol.ThermalProfileSetupID, protocol.ThermalProfileSetupID);
            Assert.Equal(3, protocol.SegmentCount);
            Assert.Equal(SegmentType.HotStart, protocol[0].SegmentType);
            Assert.Equal("Amplification", protocol[1].Name);
            Assert.Equal(40, protocol[1].NumberOfCyclesRequested);
            Assert.True(protocol[1].IsHRMMeltSegment);
            // Index 3 is the anneal plateau and index 2 its ramp; loading must rebuild both as
            // their own kinds.
            var anneal = (IThermalProfileProtocolPlateau)protocol[1][3];
            Assert.Equal(new object[] { 10, 60.0, CollectionType.End }, new object[] { anneal.DurationInSeconds, anneal.LeftTemperature, anneal.CollectionType });
            Assert.IsAssignableFrom<IThermalProfileProtocolRamp>(protocol[1][2]);
            // File > Import copies the profile from this file: the melt's ramp into its last plateau keeps its collection.
            Assert.Equal(new[] { CollectionType.None, CollectionType.All, CollectionType.None }, new[] { protocol[2][3].CollectionType, protocol[2][4].CollectionType, protocol[2][5].CollectionType });
            Assert.Equal(SegmentElement.Plateau, loaded.RawDataPlotsSetupModel.RawDataSegmentElementType);
        }

        [Fact]
        public void AProfileSavedWithoutResolutionAndSoakTimeLoadsWithTheirDefaults()
        {
            var screen = HoldAndAmplification();
            screen.AddSegment(2, Melt());
            var serializer = new XmlSerializer(typeof(ThermalProfileSetupScreenModel));
            var text = new StringWriter();
            serializer.Serialize(text, screen);
            // A file of an older version holds neither attribute.
            string xml = Regex.Replace(text.ToString(), " (Resolution|SoakTime)=\"[^\"]*\"", string.Empty);

            // The pattern removes the leading space, the attribute name and its quoted value, so
            // the XML stays well formed; index 2 is the melt.
            var melt = ((ThermalProfileSetupScreenModel)serializer.Deserialize(new StringReader(xml))).ThermalProfileProtocol[2];
            // Melt() saved a resolution of 0.5, but the attribute was removed, so this 0.5 and the
            // soak time of 1 must come from the defaults.
            Assert.Equal(new object[] { 0.5, 1 }, new object[] { melt.Resolution, melt.SoakTime });
        }
    }
}
