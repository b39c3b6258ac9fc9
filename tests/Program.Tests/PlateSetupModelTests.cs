/*
 * Tests single plate-setup wells built the way the plate setup screen builds them:
 * DefaultGenerateAction creates each well, then its type, replicate index and first target's dye
 * name and quantity are set. The tests check replicate compatibility, clearing, copying, undo/redo
 * grouping and an XML round trip. They also read filter sets from XML, alone and as a sequence
 * written one after another and read back in a loop. The constructor registers this test's undo
 * manager with the experiment service through TestSetup, so every well change in a test is
 * recorded in that test's own manager.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The wells of the plate setup model of part 026, set up as the plate setup screen sets them. The plate itself
    /// (PlateProtocolModel) loads the dye configuration, whose dyes hold WPF brushes, so it cannot be made under Mono.
    /// </summary>
    public class PlateSetupModelTests
    {
        /// <summary>
        /// One filter-set element with two crosstalk entries; the tests expect name to become
        /// FilterName, ID to become ModuleNumber and PreferredDye to become the display name.
        /// </summary>
        private const string FamFilterset = "<Filterset name=\"FAM Module\" excitationwavelength=\"492\" emissionwavelength=\"516\" ID=\"95\" PreferredDye=\"FAM\">"
            + "<CrosstalkList><Crosstalk filtersetName=\"ATTO425\" Percentage=\"9\" DefaultValue=\"9\" /><Crosstalk filtersetName=\"HEX-JOE\" Percentage=\"0\" DefaultValue=\"0\" /></CrosstalkList></Filterset>";

        /// <summary>
        /// A fresh manager per test instance, so undo history never crosses tests.
        /// </summary>
        private readonly IActionManager m_undoRedoManager = new ActionManager<INotifyActionModel>();

        public PlateSetupModelTests()
        {
            TestSetup.UseExperimentService(m_undoRedoManager);
        }

        /// <summary>
        /// Only optical path 0 gets a target and quantity; unknown wells pass NaN, the same value
        /// Clear leaves when no quantity is set.
        /// </summary>
        private static IPlateProtocolWell Well(QpcrWellType type, int replicate, string target, double quantity)
        {
            IPlateProtocolWell well = PlateProtocolWell.DefaultGenerateAction();
            well.WellType = type;
            well.ReplicateIndex = replicate;
            well[0].AssignedDyeName = target;
            well[0].InitialQuantity = quantity;
            return well;
        }

        /// <summary>
        /// Two unknowns with the same type, replicate and target on path 0 are compatible. Giving
        /// one of them a target on path 1 breaks it, so every path counts, not just the first.
        /// </summary>
        [Fact]
        public void SamplesWithTheSameTargetAreReplicatesOfEachOther()
        {
            IPlateProtocolWell a1 = Well(QpcrWellType.UNKNOWN, 1, "GAPDH", double.NaN);
            IPlateProtocolWell a2 = Well(QpcrWellType.UNKNOWN, 1, "GAPDH", double.NaN);

            // Every generated well has six optical paths.
            Assert.Equal(6, a1.ElementCount);
            Assert.Equal("Unknown", a1.WellName);
            Assert.Equal("1", a1.GetReplicateText());
            Assert.Equal("GAPDH", a1.GetOpticalPathText(0));
            Assert.True(a1.IsReplicateCompatible(a2));

            a2[1].AssignedDyeName = "ACTB";
            Assert.False(a1.IsReplicateCompatible(a2));
        }

        /// <summary>
        /// For standards the quantity also counts: 100 against 100 is compatible, 100 against 10 is
        /// not.
        /// </summary>
        [Fact]
        public void StandardsAreReplicatesOnlyWithEqualQuantities()
        {
            IPlateProtocolWell b1 = Well(QpcrWellType.STANDARD, 2, "GAPDH", 100);
            IPlateProtocolWell b2 = Well(QpcrWellType.STANDARD, 2, "GAPDH", 100);
            Assert.True(b1.IsReplicateCompatible(b2));

            b2[0].InitialQuantity = 10;
            Assert.False(b1.IsReplicateCompatible(b2));
        }

        /// <summary>
        /// A well with no type is compatible with nothing, not even itself, and has null replicate
        /// text. An unknown column key throws DoesNotExecuteException instead of returning a value.
        /// </summary>
        [Fact]
        public void AWellWithoutTypeIsNoReplicateAndAnUnknownKeyIsRefused()
        {
            IPlateProtocolWell sample = Well(QpcrWellType.UNKNOWN, 1, "GAPDH", double.NaN);
            IPlateProtocolWell empty = PlateProtocolWell.DefaultGenerateAction();

            Assert.False(sample.IsReplicateCompatible(empty));
            Assert.False(empty.IsReplicateCompatible(empty));
            Assert.Null(empty.GetReplicateText());
            Assert.Throws<DoesNotExecuteException>(() => sample.GetColumnarDataForPropertyKey("Colour"));
        }

        [Fact]
        public void AnEmptyTargetNameIsRefused()
        {
            IPlateProtocolWell well = PlateProtocolWell.DefaultGenerateAction();

            // The setter refuses an empty target name with AssertException.
            Assert.Throws<AssertException>(() => well[0].AssignedDyeName = string.Empty);
        }

        /// <summary>
        /// Clear resets everything set on the well, the custom name included.
        /// </summary>
        [Fact]
        public void ClearingAWellResetsTypeReplicateAndTargets()
        {
            IPlateProtocolWell well = Well(QpcrWellType.STANDARD, 3, "GAPDH", 100);
            well.CustomWellName = "Std 1";

            well.Clear();

            Assert.Null(well.WellType);
            // WellName is null after Clear even though a custom name was set before.
            Assert.Null(well.WellName);
            Assert.Equal(PlateProtocolWell.NO_REPLICATE_INDEX, well.ReplicateIndex);
            Assert.Null(well[0].AssignedDyeName);
            Assert.True(double.IsNaN(well[0].InitialQuantity));
        }

        /// <summary>
        /// Copy takes type, replicate and targets from the source, which makes the two wells
        /// compatible replicates.
        /// </summary>
        [Fact]
        public void PastingAWellCopiesTypeReplicateAndTargets()
        {
            IPlateProtocolWell source = Well(QpcrWellType.STANDARD, 4, "GAPDH", 100);
            IPlateProtocolWell target = PlateProtocolWell.DefaultGenerateAction();

            target.Copy(source);

            // Same, not Equal: well types are shared instances, and the copy keeps the very
            // instance.
            Assert.Same(QpcrWellType.STANDARD, target.WellType);
            Assert.Equal(4, target.ReplicateIndex);
            Assert.Equal("GAPDH", target[0].AssignedDyeName);
            Assert.True(source.IsReplicateCompatible(target));
        }

        /// <summary>
        /// StartAction and EndAction group the type change and the target change into one step, so
        /// one undo reverts both and one redo reapplies both.
        /// </summary>
        [Fact]
        public void AssigningAWellIsUndoneAndRedoneAsOneStep()
        {
            IPlateProtocolWell well = PlateProtocolWell.DefaultGenerateAction();

            m_undoRedoManager.StartAction();
            well.WellType = QpcrWellType.UNKNOWN;
            well[0].AssignedDyeName = "GAPDH";
            m_undoRedoManager.EndAction();

            m_undoRedoManager.ExecuteUndo();
            Assert.Null(well.WellType);
            Assert.Null(well[0].AssignedDyeName);

            m_undoRedoManager.ExecuteRedo();
            Assert.Same(QpcrWellType.UNKNOWN, well.WellType);
            Assert.Equal("GAPDH", well[0].AssignedDyeName);
        }

        [Fact]
        public void AWellIsSavedAndLoadedBack()
        {
            IPlateProtocolWell well = Well(QpcrWellType.STANDARD, 5, "GAPDH", 100);
            var text = new StringBuilder();
            // The well is written inside a wrapping "Wells" element, as a plate writes its wells.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Wells");
                well.WriteXml(writer);
                writer.WriteEndElement();
            }

            IPlateProtocolWell loaded = PlateProtocolWell.DefaultGenerateAction();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // MoveToContent leaves the reader on the wrapping element before ReadXml starts.
                reader.MoveToContent();
                loaded.ReadXml(reader);
            }

            Assert.Same(QpcrWellType.STANDARD, loaded.WellType);
            Assert.Equal(5, loaded.ReplicateIndex);
            Assert.Equal("GAPDH", loaded[0].AssignedDyeName);
            // The quantity survives the round trip as 100, not NaN.
            Assert.Equal(100, loaded[0].InitialQuantity);
            Assert.True(well.IsReplicateCompatible(loaded));
        }

        [Fact]
        public void AConfiguredFilterSetGivesItsModuleAndCrosstalk()
        {
            // Built with null and filled entirely from the XML.
            var filterSet = new FilterSetInfo(null);
            filterSet.ReadXml(XmlReader.Create(new StringReader(FamFilterset)));

            Assert.Equal("FAM Module", filterSet.FilterName);
            // The display name "FAM" differs from FilterName "FAM Module".
            Assert.Equal("FAM", filterSet.DisplayFilterName);
            // ModuleNumber is a decimal, hence 95m.
            Assert.Equal(95m, filterSet.ModuleNumber);
            Assert.Equal(492, filterSet.ExcitationWavelength);
            Assert.Equal(2, filterSet.CrosstalkCorrectionInfoList.Count);
            Assert.Equal("ATTO425", filterSet.CrosstalkCorrectionInfoList[0].FiltersetName);
            Assert.Equal(9.0, filterSet.CrosstalkCorrectionInfoList[0].Percentage);
            Assert.Equal(9.0, filterSet.CrosstalkCorrectionInfoList[0].DefaultValue);
        }

        /// <summary>
        /// The plate writes its filter sets one after another and reads them back in a loop that relies on each read
        /// moving past its filter set.
        /// </summary>
        [Fact]
        public void FilterSetsSavedWithAPlateAreReadBackOneByOne()
        {
            var fam = new FilterSetInfo(null);
            fam.ReadXml(XmlReader.Create(new StringReader(FamFilterset)));
            // The first crosstalk changes from 9 to 7.5, so the read-back value shows the edited
            // percentage was written.
            fam.CrosstalkCorrectionInfoList[0].Percentage = 7.5;
            // No crosstalk list is given here; after reading back, the list is empty.
            var rox = new FilterSetInfo(null) { FilterName = "ROX Module", ExcitationWavelength = 585, EmissionWavelength = 610, ModuleNumber = 155 };
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("FilterSets");
                fam.WriteXml(writer);
                rox.WriteXml(writer);
                writer.WriteEndElement();
            }

            var loaded = new System.Collections.Generic.List<FilterSetInfo>();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                // After MoveToContent the reader is on the start of FilterSets; Read moves it to
                // the first filter set.
                reader.Read();
                // The loop stops at the FilterSets end tag, so each ReadXml must leave the reader
                // on the next filter set or on that end tag; a read that does not advance keeps
                // the condition true forever.
                while (reader.LocalName != "FilterSets")
                {
                    var filterSet = new FilterSetInfo(null);
                    filterSet.ReadXml(reader);
                    loaded.Add(filterSet);
                }
            }

            Assert.Equal(2, loaded.Count);
            Assert.Equal(7.5, loaded[0].CrosstalkCorrectionInfoList[0].Percentage);
            // The ROX set was written without a preferred dye, yet reads back with display name
            // "ROX".
            Assert.Equal("ROX", loaded[1].DisplayFilterName);
            Assert.Equal(155m, loaded[1].ModuleNumber);
            Assert.Empty(loaded[1].CrosstalkCorrectionInfoList);
        }
    }
}
