/*
 * Tests of the analysis settings model. They cover saving and loading criteria and thresholds,
 * linked analysis terms, threshold locking and copying, adaptive baseline ranges, shrinking the
 * plate, reading faulty XML, culture-independent crosstalk values, chart legends and older
 * experiment files. xUnit builds a new instance for each test, so the constructor reinstalls the
 * global service locator every time. The locator hands out an experiment-service proxy whose calls
 * return a second proxy, standing for the undo/redo manager. Tests read that proxy's IsChanged to
 * see that an edit reached it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The analysis settings of part 022 (criteria, terms, thresholds, baseline cycles), driven as the analysis
    /// screens and the storage drive them.
    /// </summary>
    public class AnalysisModelTests
    {
        /// <summary>
        /// Answers every call with the value given for its return type (else the default); records IsChanged.
        /// </summary>
        private class Stand : RealProxy
        {
            /// <summary>
            /// Returned for any call whose return type this object fits; when null, every call gets
            /// the return type's default instead.
            /// </summary>
            private readonly object m_answer;

            /// <summary>
            /// Holds the last value passed to an IsChanged setter; reading IsChanged through the
            /// proxy still returns the default, false.
            /// </summary>
            public bool IsChanged;

            public Stand(Type type, object answer) : base(type)
            {
                m_answer = answer;
            }

            /// <summary>
            /// A method returning an interface the answer implements gets the answer; a bool method
            /// with no fitting answer gets false; a string or other reference type gets null.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "set_IsChanged")
                {
                    IsChanged = (bool)call.InArgs[0];
                }
                // Interface proxies receive method calls only, so the cast to MethodInfo is what
                // exposes ReturnType.
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // typeof(void) counts as a value type but cannot be created, so void calls are
                // excluded and return null.
                object result = m_answer != null && type.IsInstanceOfType(m_answer) ? m_answer
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                // No out or ref arguments are passed back; only the return value.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Answers every GetInstance request with the same Service object, whatever type is asked
        /// for.
        /// </summary>
        private class Locator : IServiceLocator
        {
            public object Service;

            public TService GetInstance<TService>()
            {
                return (TService)Service;
            }
        }

        /// <summary>
        /// Built with no answer, so all its getters return defaults and only the IsChanged setter
        /// leaves a trace.
        /// </summary>
        private readonly Stand m_undoRedo = new Stand(typeof(IActionManager), null);

        public AnalysisModelTests()
        {
            // The experiment service's calls that return IActionManager get this test's undo/redo
            // proxy; other calls get defaults.
            var service = new Stand(typeof(IExperimentService), m_undoRedo.GetTransparentProxy());
            var locator = new Locator { Service = service.GetTransparentProxy() };
            // The provider is static, so the lambda captures this instance's locator until the
            // next test replaces it.
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        [Fact]
        public void AnalysisSettingsAreSavedAndLoadedBack()
        {
            var settings = new AnalysisSettings();
            IAnalysisCriteria criteria = settings.AnalysisCriteria;
            criteria.BackgroundThresholdStartCycle = 3;
            criteria.BackgroundThresholdEndCycle = 12;
            criteria.SigmaMultiplier = 7.5;
            criteria.RQAnalysisMode = RQAnalysisMode.Livak;
            // Only the second entry of element 5 is edited; its sibling checked below must keep
            // the default end cycle.
            criteria.BaselineCorrectionData[5][1].EndCycle = 20;
            // True here shows the setters above reported through the undo/redo manager taken from
            // the locator.
            Assert.True(m_undoRedo.IsChanged);
            settings.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, "T1") { ThresholdValue = 0.25 });
            settings.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, "T1") { ThresholdValue = 0.5 });
            // No ThresholdValue is set, so this entry loads back as NaN.
            settings.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dRn, "T1"));

            var serializer = new XmlSerializer(typeof(AnalysisSettings));
            var text = new StringWriter();
            serializer.Serialize(text, settings);
            var loaded = (AnalysisSettings)serializer.Deserialize(new StringReader(text.ToString()));

            IAnalysisCriteria back = loaded.AnalysisCriteria;
            // The unedited [5][0] entry coming back at DEFAULT_END_CYCLE shows the edit did not
            // spread to other entries.
            Assert.Equal(new object[] { 3, 12, 7.5, RQAnalysisMode.Livak, 20, BaselineCorrectionData.DEFAULT_END_CYCLE },
                new object[] { back.BackgroundThresholdStartCycle, back.BackgroundThresholdEndCycle, back.SigmaMultiplier,
                    back.RQAnalysisMode, back.BaselineCorrectionData[5][1].EndCycle, back.BaselineCorrectionData[5][0].EndCycle });
            // One threshold per term and target: the second dR/T1 entry is not saved.
            Assert.Equal(new[] { "dR 0.25", "dRn NaN" }, loaded.ThresholdFluorescenceDataCollection.Select(t => t.RType + " " + t.ThresholdValue));
        }

        [Fact]
        public void TermSettingsKeepOneFamilyAndRefuseATermOutsideTheirList()
        {
            var terms = new AnalysisTermSettings();
            terms.ThresholdTerm = AnalysisTerm.dRn;
            // Setting the threshold term to dRn moves the fluorescence, dissociation and allele
            // terms to the same family.
            Assert.Equal(new[] { AnalysisTerm.dRn, AnalysisTerm.MinusRn, AnalysisTerm.dRnLastFluoroscence },
                new[] { terms.FluorescenceTerm, terms.DissociationTerm, terms.AlleleRealTimeTerm });
            Assert.True(m_undoRedo.IsChanged);

            terms.DissociationTerm = AnalysisTerm.R;
            // Choosing R for dissociation switches the whole family, and the threshold term
            // becomes dR.
            Assert.Equal(new[] { AnalysisTerm.R, AnalysisTerm.dR, AnalysisTerm.RLastFluoroscence },
                new[] { terms.FluorescenceTerm, terms.ThresholdTerm, terms.AlleleRealTimeTerm });

            // R is not in the threshold term's list, so the setter asserts and the value stays dR.
            Assert.Throws<AssertException>(() => terms.ThresholdTerm = AnalysisTerm.R);
            Assert.Equal(AnalysisTerm.dR, terms.ThresholdTerm);
            // An unknown term name is refused with ArgumentException rather than mapped to a
            // default.
            Assert.Throws<ArgumentException>(() => terms.ParseAnalysisTerm("DeltaRn"));
        }

        [Fact]
        public void ThresholdIgnoresTinyChangesAndLockedValues()
        {
            var threshold = new ThresholdFluorescenceControlData(AnalysisTerm.dR, "T1");
            int raised = 0;
            // Counts only ThresholdValue notifications, not other property changes.
            threshold.PropertyChanged += (s, e) => raised += e.PropertyName == ThresholdFluorescenceControlData.THRESHOLD_VALUE ? 1 : 0;
            threshold.ThresholdValue = 1.0;
            // A step of 0.00005 is treated as no change; the value stays 1.0 and nothing is
            // raised.
            threshold.ThresholdValue = 1.00005;
            Assert.Equal(1.0, threshold.ThresholdValue);
            threshold.IsLocked = true;
            threshold.ThresholdValue = 2.0;
            // Raised is 1 because only the first set to 1.0 notified; the tiny step and the set to
            // 2.0 while locked were both ignored.
            Assert.Equal(new[] { 1.0, 1.0 }, new[] { threshold.ThresholdValue, raised });

            // A threshold's term cannot change after construction, and copying from null is
            // refused.
            Assert.Throws<AssertException>(() => threshold.RType = AnalysisTerm.MinusR);
            Assert.Throws<ArgumentNullException>(() => threshold.CopyFrom(null));
        }

        [Fact]
        public void ACopyTakesTheThresholdOfALockedSource()
        {
            var source = new ThresholdFluorescenceControlData(AnalysisTerm.dR, "T1") { ThresholdValue = 0.3, IsLocked = true };
            var copy = new ThresholdFluorescenceControlData(AnalysisTerm.dR, "T1");
            copy.CopyFrom(source);
            Assert.Equal(new object[] { 0.3, true }, new object[] { copy.ThresholdValue, copy.IsLocked });

            source = new ThresholdFluorescenceControlData(AnalysisTerm.dR, "T1") { ThresholdValue = 0.7, IsLocked = true };
            // The copy is already locked from the first CopyFrom, yet it still takes 0.7, so a
            // lock on the target does not block copying.
            copy.CopyFrom(source);
            Assert.Equal(new object[] { 0.7, true }, new object[] { copy.ThresholdValue, copy.IsLocked });
        }

        [Fact]
        public void BaselineRangeFollowsTheAdaptiveRangeUntilTheUserChangesIt()
        {
            IAnalysisCriteriaBaselineCorrectionData path = new AnalysisCriteria().BaselineCorrectionData[0][0];
            path.AdaptiveStartCycle = 4;
            // Setting only the adaptive start gives a range of 4 to 14, because the range follows
            // the adaptive values.
            Assert.Equal(new[] { 4, 14 }, new[] { path.StartCycle, path.EndCycle });

            path.EndCycle = 20;
            path.AdaptiveEndCycle = 18;
            // Once the user has set EndCycle to 20, a later adaptive end of 18 is stored but no
            // longer moves EndCycle, and the entry still counts as computed.
            Assert.Equal(new[] { 4, 20, 18 }, new[] { path.StartCycle, path.EndCycle, path.AdaptiveEndCycle });
            Assert.True(path.IsComputed);
        }

        [Fact]
        public void CopiedCriteriaReportAThresholdSettingChangeOnlyWhenOneDiffers()
        {
            var criteria = new AnalysisCriteria();
            criteria.BaselineCorrectionData[0][0].StartCycle = 6;
            AnalysisCriteria copy = criteria.Clone();
            int changed = 0;
            // Subscribing after Clone keeps the clone's own setup from counting.
            copy.ThresholdAnalysisSettingChanged += (s, e) => changed++;

            // The first copy finds nothing different and raises nothing.
            copy.CopyFrom(criteria);
            criteria.SigmaMultiplier = 5;
            criteria.BaselineCorrectionData[0][0].StartCycle = 8;
            copy.CopyFrom(criteria);
            // The second copy after the edits raises once; this third one matches again and raises
            // nothing, so changed ends at 1.
            copy.CopyFrom(criteria);

            Assert.Equal(new object[] { 1, 5.0, 8 }, new object[] { changed, copy.SigmaMultiplier, copy.BaselineCorrectionData[0][0].StartCycle });
            // The copy holds its own baseline entries, not shared references to the source's.
            Assert.NotSame(criteria.BaselineCorrectionData[0][0], copy.BaselineCorrectionData[0][0]);
        }

        [Fact]
        public void ShrinkingThePlateKeepsTheSelectedBlockOfWells()
        {
            var criteria = new AnalysisCriteria();
            // On the 12-column plate, index 2 * 12 + 4 = 28 is row 2, column 4, counted from zero.
            criteria.BaselineCorrectionData[2 * 12 + 4][0].StartCycle = 9;

            // Columns 3 and 4 of rows 1 and 2 of the 12 x 8 plate become the 2 x 2 plate.
            criteria.RegenerateBaselineCorrectionData(2, 2, 3, 1, 2, 2);

            Assert.Equal(4, criteria.BaselineCorrectionData.ElementCount);
            // New element 3 (row 1, column 1 of the 2 x 2) maps to old row 2, column 4, index 28,
            // and keeps 9; new element 0 maps to old index 15 and holds the default start cycle 2.
            Assert.Equal(new[] { 2, 9 }, new[] { criteria.BaselineCorrectionData[0][0].StartCycle, criteria.BaselineCorrectionData[3][0].StartCycle });
            // A zero size in the first argument is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => criteria.RegenerateBaselineCorrectionData(0, 8, 0, 0, 12, 8));
        }

        [Fact]
        public void AFaultyCriteriaFileKeepsWhatWasReadBeforeTheFault()
        {
            var criteria = new AnalysisCriteria();
            string xml = "<AnalysisCriteria><BackgroundThresholdStartCycle Value=\"3\" /><BackgroundThresholdEndCycle Value=\"x\" />"
                + "<SigmaMultiplier Value=\"4\" /></AnalysisCriteria>";

            var reader = System.Xml.XmlReader.Create(new StringReader(xml));
            // ReadXml expects the reader on the root element, which MoveToContent provides.
            reader.MoveToContent();
            criteria.ReadXml(reader);

            // Reading stops at the unreadable end cycle "x": start 3 is kept, end keeps its
            // default 9, and SigmaMultiplier 4 after the fault is never read, so it stays 10.0.
            Assert.Equal(new object[] { 3, 9, 10.0 }, new object[] { criteria.BackgroundThresholdStartCycle, criteria.BackgroundThresholdEndCycle, criteria.SigmaMultiplier });
        }

        [Fact]
        public void CrosstalkPercentagesSavedUnderADecimalCommaLoadBackUnderADecimalPoint()
        {
            var saved = new CrosstalkCorrectionData();
            saved.CrosstalkCorrectionInfoDictionary =
                new Dictionary<string, Dictionary<string, double>> { { "FAM", new Dictionary<string, double> { { "HEX", 1.5 } } } };
            var loaded = new CrosstalkCorrectionData();
            var text = new StringWriter();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE a culture-dependent write would put 1,5; the read under en-US then
                // checks the value is written and parsed independent of culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                using (var writer = System.Xml.XmlWriter.Create(text))
                {
                    saved.WriteXml(writer);
                }
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                var reader = System.Xml.XmlReader.Create(new StringReader(text.ToString()));
                reader.MoveToContent();
                loaded.ReadXml(reader);
            }
            finally
            {
                // Restored in finally so a failing read cannot leave later tests running under
                // another culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(1.5, loaded.CrosstalkCorrectionInfoDictionary["FAM"]["HEX"]);
        }

        /// <summary>
        /// A chart's legend entry without a label, saved and loaded back as its chart setting does it: its tick comes
        /// back with it.
        /// </summary>
        [Fact]
        public void ALegendEntryWithoutALabelKeepsItsTickWhenSavedAndLoadedBack()
        {
            var chart = new ChartSetting(ChartSettingKey.AmplificationPlot);
            chart.LegendList.Add(new LegendListInfo { DataSeriesColor = "#FF2B79FE", IsSelected = true, SeriesInfo = new SeriesInfo { Well = "A1", Target = "FAM" } });
            var text = new System.Text.StringBuilder();
            // Without the XML declaration, the text can be read back as a bare fragment by the new
            // chart's ReadXml.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(text, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                chart.WriteXml(writer);
            }

            var loaded = new ChartSetting(ChartSettingKey.AmplificationPlot);
            loaded.ReadXml(System.Xml.XmlReader.Create(new StringReader(text.ToString())));
            Assert.True(loaded.LegendList.Single().IsSelected);
        }

        /// <summary>
        /// An experiment file of the older layout, whose plate keeps its charts in the flat ChartSettings list of its
        /// analysis (a file the program saves, with a chart put in that list), opens with that chart's settings.
        /// </summary>
        [Fact]
        public void AnOlderExperimentFileOpensWithTheChartsOfItsFlatList()
        {
            // A random folder name keeps concurrent or earlier runs from colliding; finally
            // deletes it even on failure.
            string folder = Path.Combine(Path.GetTempPath(), "AnalysisModelTests-" + Path.GetRandomFileName());
            using (new ExperimentJobsTests())
            {
                try
                {
                    // The storage takes whatever experiment service the locator holds at that
                    // moment.
                    var storage = new StorageManager { Package = new PGPPackage(), EventAggregator = new EventAggregator(),
                        m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>() };
                    string file = Path.Combine(folder, "Run.amxd");
                    string files = Path.Combine(folder, "files");
                    Directory.CreateDirectory(files);
                    storage.Save(ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe), file, StorageOption.Experiment, -1, false);
                    // Unpacking exposes the plate folder "00Run" so its analysis file can be
                    // edited by hand.
                    new PGPPackage().Unpack(file, files);

                    var chart = new System.Text.StringBuilder();
                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(chart, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
                    {
                        new ChartSetting(ChartSettingKey.AmplificationPlot) { GraphTitle = "Old run" }.WriteXml(writer);
                    }
                    string analysis = Path.Combine(files, "00Run", AnalysisSettings.ANALYSIS_FILENAME);
                    // String.Replace inserts the chart after each "<ChartSettings>" tag, placing
                    // it in the flat list of the older layout.
                    File.WriteAllText(analysis, File.ReadAllText(analysis).Replace("<ChartSettings>", "<ChartSettings>" + chart));
                    // The plate folder is packed back to its .SPM before the whole folder is
                    // packed over the experiment file, mirroring the unpacked structure.
                    new PGPPackage().Pack(Path.Combine(files, "00Run"), Path.Combine(files, "00Run.SPM"));
                    new PGPPackage().Pack(files, file);

                    var opened = (MultiPlateRunScreenSetModel)storage.Load(file, StorageOption.Experiment, false, false);
                    Assert.Equal("Old run", opened.AnalysisModel.ChartSettings[ChartSettingKey.AmplificationPlot].GraphTitle);
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
