/*
 * Builds an RDML export graph in memory, runs it through RdmlConverter's Fill methods, and checks
 * both the changed objects and the XML they serialize to. MakeRdml gives every test a fresh
 * two-well graph. Well makes each reaction, and Group wraps documentation links under one parent
 * node. Validate is the only step that touches XML: it serializes the graph, loads the result into
 * an XDocument, and collects every schema message instead of stopping at the first. Tests that
 * only inspect the object graph skip it, and no test shares its graph with another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The RDML export of part 042: the data RdmlConverter fills in, serialized as the export does
    /// and validated against the schema the assembly ships (Rdml/RDML_v1_1_REC.xml). The data is
    /// made here in the shape RdmlConverter.GetRdmlData gives: that method reads the program's title
    /// through LocalizationManager, whose class needs WPF and does not load under Mono.
    /// </summary>
    public class ReportServicesTests
    {
        /// <summary>
        /// Every element the serializer writes is in this namespace, so each Descendants or Element
        /// query must prefix it. A bare name would match nothing, and the assertions would see
        /// empty sequences.
        /// </summary>
        private static readonly XNamespace Rdml = "http://www.rdml.org";

        [Fact]
        public void RdmlExportWithTheUsersDetailsValidatesAndHoldsTheWellsAndCqValues()
        {
            RdmlType rdml = MakeRdml();
            // The experimenter Id is checked later on the run's experimenter reference, which
            // shows the Fill call writes references as well as the top-level list.
            RdmlConverter.FillExperimenterDetails(rdml, new ExperimenterType { Id = "Experimenter1", FirstName = "Ada", LastName = "Byron", Email = "ada@lab.example" });
            RdmlConverter.FillPublisherDetails(rdml, new RdmlIdType { Publisher = "Lab", SerialNumber = "SN-1" });
            RdmlConverter.FillSampleDetails(rdml, new List<SampleType>
            {
                new SampleType
                {
                    // Matches the Id of the unknown sample MakeRdml makes, so the cDNA details are
                    // expected on that existing sample. The cycling reference names the one
                    // profile MakeRdml defines.
                    Id = "Unk_FAM",
                    CdnaSynthesisMethod = new CdnaSynthesisMethodType
                    {
                        Enzyme = "RT-1", PrimingMethod = PrimingMethodType.Random, PrimingMethodSpecified = true,
                        ThermalCyclingConditions = new IdReferencesType { Id = "ThermalCyclingConditions1" },
                    },
                },
            });
            // The documentation text and its links travel separately: the entry goes into
            // Documentations, and the link from sample Unk_FAM to Doc1 sits inside a Group parent.
            var details = new DocumentationDetails();
            details.Documentations.Add(new DocumentationType { Id = "Doc1", Text = "Extraction kit lot 7" });
            details.AttachedTo.Add(Group(new AttachedTo { Id = "Unk_FAM", DocumentID = "Doc1" }));
            RdmlConverter.FillDocumentationDetails(rdml, details);

            XDocument document;
            // An empty list means the serialized document passed the schema with no error or
            // warning.
            List<string> errors = Validate(rdml, out document);

            Assert.Empty(errors);
            // Keys each reaction by its sample id and parses the Cq text with the invariant
            // culture, so a decimal-comma culture cannot change 24.4. ToDictionary also throws if
            // two reactions name the same sample.
            var cqBySample = document.Descendants(Rdml + "react").ToDictionary(
                r => (string)r.Element(Rdml + "sample").Attribute("id"),
                r => float.Parse((string)r.Element(Rdml + "data").Element(Rdml + "cq"), CultureInfo.InvariantCulture));
            Assert.Equal(new Dictionary<string, float> { { "Unk_FAM", 24.4f }, { "Std_FAM_1000", 18.25f } }, cqBySample);
            // An adp element sits in data, which sits in react, so Parent.Parent is the reaction.
            // Well gives every reaction cycles 1 to 3, hence 3 points for reaction "1".
            Assert.Equal(3, document.Descendants(Rdml + "adp").Count(a => (string)a.Parent.Parent.Attribute("id") == "1"));
            // Single also asserts the export kept exactly one run.
            Assert.Equal("Experimenter1", (string)document.Descendants(Rdml + "run").Single().Element(Rdml + "experimenter").Attribute("id"));
            Assert.Equal("RT-1", (string)document.Descendants(Rdml + "enzyme").Single());
        }

        [Fact]
        public void RdmlSchemaRejectsAReactionWhoseDataNamesNoTarget()
        {
            RdmlType rdml = MakeRdml();
            // React[1] is well "2". Pointing its data at a target Id that no target carries must
            // make validation report a message naming that Id.
            rdml.Experiment[0].Run[0].React[1].Data[0].Tar.Id = "HEX1";

            XDocument document;
            Assert.Contains(Validate(rdml, out document), e => e.Contains("HEX1"));
        }

        [Fact]
        public void ExperimenterDetailsReplaceTheExperimenterAndItsReferences()
        {
            RdmlType rdml = MakeRdml();
            // The old experimenter and the run's reference to it are seeded so the test can tell
            // replacing from appending: after the call each list should hold only "New".
            rdml.Experimenter.Add(new ExperimenterType { Id = "Old" });
            rdml.Experiment[0].Run[0].Experimenter = new List<IdReferencesType> { new IdReferencesType { Id = "Old" } };

            RdmlConverter.FillExperimenterDetails(rdml, new ExperimenterType { Id = "New" });

            Assert.Equal(new[] { "New" }, rdml.Experimenter.Select(e => e.Id));
            Assert.Equal(new[] { "New" }, rdml.Experiment[0].Run[0].Experimenter.Select(e => e.Id));
            // MakeRdml gave the cycling profile no experimenter list, yet the call is expected to
            // give it one that references the new experimenter.
            Assert.Equal(new[] { "New" }, rdml.ThermalCyclingConditions[0].Experimenter.Select(e => e.Id));
        }

        [Fact]
        public void DocumentationGoesToTheSampleBeforeATargetOfTheSameIdAndSkipsUnlinkedItems()
        {
            RdmlType rdml = MakeRdml();
            // Giving the target the sample's Id makes the link match both. The expected result is
            // that the sample takes the documentation and the target stays null.
            rdml.Target[0].Id = "Unk_FAM";
            var details = new DocumentationDetails();
            details.Documentations.Add(new DocumentationType { Id = "Doc1", Text = "note" });
            // The second link has an Id matching the experiment but no DocumentID, so it must be
            // skipped and the experiment keeps no documentation list.
            details.AttachedTo.Add(Group(new AttachedTo { Id = "Unk_FAM", DocumentID = "Doc1" }, new AttachedTo { Id = "Experiment1" }));

            RdmlConverter.FillDocumentationDetails(rdml, details);

            Assert.Equal("Doc1", rdml.Sample[0].Documentation.Single().Id);
            Assert.Null(rdml.Target[0].Documentation);
            Assert.Null(rdml.Experiment[0].Documentation);
            // The documentation entry itself lands once in the top-level list.
            Assert.Equal("Doc1", rdml.Documentation.Single().Id);
        }

        [Fact]
        public void CommercialAssayIsTakenOnlyWithCompanyAndOrderNumber()
        {
            RdmlType rdml = MakeRdml();
            // A commercial assay with a company but no order number is expected to be dropped,
            // while the description from the same update is still copied onto target FAM1.
            var update = new TargetType { Id = "FAM1", Description = "GAPDH", CommercialAssay = new CommercialAssayType { Company = "Acme" } };

            RdmlConverter.FillTargetDetails(rdml, new List<TargetType> { update });
            Assert.Equal("GAPDH", rdml.Target[0].Description);
            Assert.Null(rdml.Target[0].CommercialAssay);

            // The same update object is reused; with the order number now set, the second call
            // copies the commercial assay.
            update.CommercialAssay.OrderNumber = "A-17";
            RdmlConverter.FillTargetDetails(rdml, new List<TargetType> { update });
            Assert.Equal("A-17", rdml.Target[0].CommercialAssay.OrderNumber);
        }

        [Fact]
        public void PublisherWithoutNameOrSerialNumberRemovesTheIds()
        {
            RdmlType rdml = MakeRdml();
            RdmlConverter.FillPublisherDetails(rdml, new RdmlIdType { Publisher = "Lab" });

            // With neither publisher nor serial number set, the ids from the first call are
            // expected to go, leaving rdml.Id null.
            RdmlConverter.FillPublisherDetails(rdml, new RdmlIdType());

            Assert.Null(rdml.Id);
        }

        /// <summary>
        /// An export of one FAM target in two wells (an unknown and a 1000-copy standard), shaped as
        /// RdmlConverter.GetRdmlData builds it: the target Id carries "1", the dye Id is the bare dye
        /// name, one experiment with one run, one reaction per well with its Cq and curve.
        /// </summary>
        private static RdmlType MakeRdml()
        {
            // Documentation and Experimenter start as empty lists rather than null because tests
            // add to them directly, as the experimenter test does with rdml.Experimenter.Add.
            return new RdmlType
            {
                Documentation = new List<DocumentationType>(),
                Experimenter = new List<ExperimenterType>(),
                Dye = new List<DyeType> { new DyeType { Id = "FAM" } },
                Target = new List<TargetType>
                {
                    new TargetType { Id = "FAM1", Type = TargetTypeType.Toi, DyeId = new IdReferencesType { Id = "FAM" }, AmplificationEfficiency = 98.5f, AmplificationEfficiencySpecified = true },
                },
                Sample = new List<SampleType>
                {
                    new SampleType { Id = "Unk_FAM", Type = SampleTypeType.Unkn },
                    new SampleType { Id = "Std_FAM_1000", Type = SampleTypeType.Std, Quantity = new QuantityType { Value = 1000, Unit = QuantityUnitType.Cop } },
                },
                ThermalCyclingConditions = new List<ThermalCyclingConditionsType>
                {
                    new ThermalCyclingConditionsType
                    {
                        // The sample's cDNA synthesis in the first test references this Id.
                        Id = "ThermalCyclingConditions1",
                        Step = new List<StepType>
                        {
                            new StepType { Nr = "1", Item = new TemperatureType { Temperature = 95, Duration = "180" } },
                            new StepType { Nr = "2", Item = new TemperatureType { Temperature = 95, Duration = "15" } },
                            new StepType { Nr = "3", Item = new TemperatureType { Temperature = 60, Duration = "30", Ramp = 1.5f, RampSpecified = true } },
                            new StepType { Nr = "4", Item = new LoopType { Goto = "2", Repeat = "40" } },
                        },
                    },
                },
                Experiment = new List<ExperimentType>
                {
                    new ExperimentType
                    {
                        Id = "Experiment1",
                        Run = new List<RunType>
                        {
                            new RunType
                            {
                                // The run's React list holds well "1" (sample Unk_FAM, Cq 24.4) at
                                // index 0 and well "2" (the standard, Cq 18.25) at index 1. The
                                // tests index React[1] and compare Cq values by these sample ids.
                                Id = "Run1",
                                DataCollectionSoftware = new DataCollectionSoftwareType { Name = "AriaMx", Version = "2.0" },
                                Instrument = "Agilent AriaMx Instrument",
                                RunDate = new DateTime(2024, 3, 1, 10, 30, 0),
                                RunDateSpecified = true,
                                CqDetectionMethod = CqDetectionMethodType.Automatedthresholdandbaselinesettings,
                                CqDetectionMethodSpecified = true,
                                PcrFormat = new PcrFormatType { Rows = 8, Columns = 12, RowLabel = LabelFormatType.ABC, ColumnLabel = LabelFormatType.Item123 },
                                React = new List<ReactType> { Well("1", "Unk_FAM", 24.4f), Well("2", "Std_FAM_1000", 18.25f) },
                            },
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Every reaction gets its own single data entry for target FAM1, so changing one
        /// reaction's Tar leaves the other reaction intact.
        /// </summary>
        private static ReactType Well(string id, string sample, float cq)
        {
            var data = new DataType { Tar = new IdReferencesType { Id = "FAM1" }, Cq = cq, CqSpecified = true, Adp = new List<DpAmpCurveType>() };
            // Cycles 1 to 3 give fluorescence 1001, 1002 and 1003 at 60 degrees. TmpSpecified is
            // set because XmlSerializer leaves Tmp out while its Specified flag is false.
            for (int cycle = 1; cycle <= 3; cycle++)
            {
                data.Adp.Add(new DpAmpCurveType { Cyc = cycle, Fluor = 1000 + cycle, Tmp = 60, TmpSpecified = true });
            }

            return new ReactType { Id = id, Sample = new IdReferencesType { Id = sample }, Data = new List<DataType> { data } };
        }

        /// <summary>
        /// Wraps the links in one parent with Id "Group". FillDocumentationDetails is expected to
        /// take the links from its AttachedToList children.
        /// </summary>
        private static AttachedTo Group(params AttachedTo[] items)
        {
            var group = new AttachedTo { Id = "Group" };
            group.AttachedToList.AddRange(items);
            return group;
        }

        /// <summary>
        /// Serializes the data as the RDML export does and validates it against the schema read from
        /// the assembly's WPF resources, as the export's pack URI reads it.
        /// </summary>
        private static List<string> Validate(RdmlType rdml, out XDocument document)
        {
            // The schema lives in the assembly's "<name>.g.resources" set, where WPF stores
            // compiled resources under lower-case keys, hence the lower-case path below.
            var assembly = typeof(RdmlType).Assembly;
            var schemas = new XmlSchemaSet();
            using (var resources = new ResourceSet(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            using (var schema = (Stream)resources.GetObject("rdml/rdml_v1_1_rec.xml"))
            {
                // Add reads the whole schema from the reader at once, so the resource stream may
                // close when the using blocks end.
                schemas.Add("http://www.rdml.org", XmlReader.Create(schema));
            }

            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(RdmlType)).Serialize(stream, rdml);
                // Serializing leaves the position at the end; without rewinding, Load would find
                // no content and throw.
                stream.Seek(0, SeekOrigin.Begin);
                document = XDocument.Load(stream);
            }

            var errors = new List<string>();
            // With a handler, XDocument.Validate reports every error and warning to it instead of
            // throwing on the first, so a test can look for one particular message.
            document.Validate(schemas, (sender, e) => errors.Add(e.Message));
            return errors;
        }
    }
}
