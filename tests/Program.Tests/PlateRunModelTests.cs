/*
 * Tests how the multi-plate run model tracks its plates and their analysis. It checks which
 * analysis results it adds and removes as melt steps and standard wells come and go, how plates,
 * filter slots and the experiment key stay aligned, which plates it refuses, and how protocol info
 * is kept and serialized. A RealProxy subclass answers every interface call by return type and
 * records calls and event subscriptions, so layouts and the plate analysis can be both driven and
 * observed. The constructor points the global service locator at such a recorder before any plate
 * is built through Plate. One test builds the run screen without its constructor, injects its
 * private fields and calls its event wiring and start/stop step by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.PlateRun;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The run models of part 005 as the experiment screens build them: plates of one run (plate setup, thermal
    /// profile, run data, analysis settings) held together by the multi-plate model. The plate layout itself
    /// (PlateProtocolModel) holds WPF brushes through its dyes and cannot load under Mono, so each plate's layout
    /// is a proxy made here; so is the plate analysis (its classes live in higher parts). Plates are made as the storage
    /// loads them, without experiment info: a new ExperimentInfo reads the entry assembly, which a test host lacks.
    /// </summary>
    public class PlateRunModelTests
    {
        /// <summary>
        /// Answers calls from the values set by the test, records the calls and keeps the handlers added to it.
        /// </summary>
        private class Stand : RealProxy
        {
            /// <summary>
            /// Each intercepted call is logged by method name, with its argument in parentheses
            /// only when the call has exactly one in-argument; for example, a call to
            /// AddAnalysisResults with MeltCurveAndDifferencePlots is logged as
            /// "AddAnalysisResults(MeltCurveAndDifferencePlots)", the exact text the tests compare.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Keyed by event name without the "add_" prefix; a later subscription to the same
            /// event overwrites the earlier one, so only the last handler added can be raised.
            /// </summary>
            public readonly Dictionary<string, Delegate> Handlers = new Dictionary<string, Delegate>();
            /// <summary>
            /// Keyed by return type, not by member: every member returning that type gets the same
            /// object, so all int-returning members of a layout answer 1.
            /// </summary>
            public readonly Dictionary<Type, object> Answers = new Dictionary<Type, object>();

            public Stand(Type type) : base(type)
            {
            }

            /// <summary>
            /// All calls on the transparent proxy arrive here. The call is logged, an event
            /// subscription is stored, and the result is chosen: the Answers entry for the declared
            /// return type, else a default instance for a value type, else null (void is excluded
            /// because Activator cannot create it).
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName + (call.InArgs.Length == 1 ? "(" + call.InArgs[0] + ")" : string.Empty));
                if (call.MethodName.StartsWith("add_"))
                {
                    // Substring(4) strips "add_", so "add_ElementCollectionChanged" is stored
                    // under "ElementCollectionChanged", the key ChangeWellType looks up.
                    Handlers[call.MethodName.Substring(4)] = (Delegate)call.InArgs[0];
                }
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = Answers.ContainsKey(type) ? Answers[type]
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Service locator whose GetInstance casts the one Service object to whatever type is
        /// requested, so every request gets the same object.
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
        /// Handed out by the experiment-service recorder as its IActionManager answer, so undo
        /// steps recorded by the models in a test go to this instance.
        /// </summary>
        private readonly IActionManager m_undoRedoManager = new ActionManager<INotifyActionModel>();
        /// <summary>
        /// One recorder serves as the plate analysis for the whole test; its Calls list is what the
        /// result-tracking tests assert on.
        /// </summary>
        private readonly Stand m_analysis = new Stand(typeof(IPlateAnalysis));
        /// <summary>
        /// Returned as the analysis' results dictionary; a test adds a key to make a result type
        /// count as already present, even with a null value.
        /// </summary>
        private readonly Dictionary<AnalysisResultType, IAnalysisResult> m_results = new Dictionary<AnalysisResultType, IAnalysisResult>();

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets fresh recorders and resets the
        /// global locator provider before building any model.
        /// </summary>
        public PlateRunModelTests()
        {
            var experimentService = new Stand(typeof(IExperimentService));
            experimentService.Answers[typeof(IActionManager)] = m_undoRedoManager;
            var locator = new Locator { Service = experimentService.GetTransparentProxy() };
            ServiceLocator.SetLocatorProvider(() => locator);
            // Every member of the analysis returning this dictionary type answers m_results, which
            // starts empty in each test.
            m_analysis.Answers[typeof(IDictionary<AnalysisResultType, IAnalysisResult>)] = m_results;
        }

        /// <summary>
        /// Builds a layout recorder whose int members answer 1, whose HashSet&lt;IWellType&gt;
        /// members answer the given well types and whose HashSet&lt;string&gt; members answer an
        /// empty set; with no arguments the layout reports no well types.
        /// </summary>
        private static Stand Layout(params IWellType[] wellTypes)
        {
            var layout = new Stand(typeof(IPlateProtocolModel));
            layout.Answers[typeof(int)] = 1;
            layout.Answers[typeof(HashSet<IWellType>)] = new HashSet<IWellType>(wellTypes);
            layout.Answers[typeof(HashSet<string>)] = new HashSet<string>();
            return layout;
        }

        /// <summary>
        /// Wraps the layout proxy in a plate setup model and pairs it with a fresh thermal profile,
        /// run data and analysis settings; the name is what the run's filters and GetPlateIndex go
        /// by.
        /// </summary>
        private static SinglePlateRunScreenSetModel Plate(string name, Stand layout)
        {
            var plateSetup = new PlateSetupScreenModel((IPlateProtocolModel)layout.GetTransparentProxy());
            return new SinglePlateRunScreenSetModel(plateSetup, new ThermalProfileSetupScreenModel(), new PlateRunInstrumentData(), new AnalysisSettings(), null) { Name = name };
        }

        /// <summary>
        /// A melt segment of two plateaus, 30 at 95.0 with no collection and then 30 at 65.0
        /// collecting all, marked with SegmentType.Melt.
        /// </summary>
        private static ThermalProfileProtocolSegment MeltSegment()
        {
            var melt = new ThermalProfileProtocolSegment("Melt", 1) { SegmentType = SegmentType.Melt };
            melt.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None));
            melt.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 65.0, CollectionType.All));
            return melt;
        }

        /// <summary>
        /// Raises whichever handler the models subscribed to the layout's ElementCollectionChanged,
        /// with the layout as sender and a change for element 0 carrying a well-type change from
        /// oldType to newType. If nothing subscribed, the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private static void ChangeWellType(Stand layout, IWellType oldType, IWellType newType)
        {
            var wells = (IElementCollection<IPlateProtocolWell>)layout.GetTransparentProxy();
            ((EventHandler<ItemEventArgs<IPlateProtocolWell>>)layout.Handlers["ElementCollectionChanged"])(wells,
                new ItemChangedEventArgs<IPlateProtocolWell>(wells, 0, null, false, new WellTypeChangedEventArgs(oldType, newType)));
        }

        /// <summary>
        /// Two plates gain a melt step each and then one plate loses its own; the analysis hears
        /// nothing on removal until no plate holds a melt step.
        /// </summary>
        [Fact]
        public void MeltResultsComeWithTheFirstMeltStepAndGoWithTheLast()
        {
            SinglePlateRunScreenSetModel first = Plate("Plate 1", Layout());
            SinglePlateRunScreenSetModel second = Plate("Plate 2", Layout());
            var run = new MultiPlateRunScreenSetModel(new List<SinglePlateRunScreenSetModel> { first, second });
            // Set before any segment changes, so the first add is already recorded.
            run.AnalysisModel.PlateAnalysis = (IPlateAnalysis)m_analysis.GetTransparentProxy();

            first.ThermalProfileSetupScreenModel.AddSegment(0, MeltSegment());
            second.ThermalProfileSetupScreenModel.AddSegment(0, MeltSegment());
            first.ThermalProfileSetupScreenModel.RemoveSegment(0);
            // Trace: plate 1's melt step gives one add, and plate 2's gives a second because
            // m_results never gains the key. Removing plate 1's step gives no call, since plate 2
            // still holds one.
            Assert.Equal(new[] { "AddAnalysisResults(MeltCurveAndDifferencePlots)", "AddAnalysisResults(MeltCurveAndDifferencePlots)" }, m_analysis.Calls);

            second.ThermalProfileSetupScreenModel.RemoveSegment(0);
            // Index 2 is the first call after the two adds, made once the last melt step is gone.
            Assert.Equal("RemoveAnalysisResults(MeltCurveAndDifferencePlots)", m_analysis.Calls[2]);
        }

        /// <summary>
        /// A well change into STANDARD adds the standard-curve result once; a later such change
        /// adds nothing when the result is already present, and a change out of STANDARD removes it
        /// once no standard wells remain.
        /// </summary>
        [Fact]
        public void StandardResultsComeWithTheFirstStandardWellAndGoWithTheLast()
        {
            Stand layout = Layout(QpcrWellType.UNKNOWN, QpcrWellType.STANDARD);
            var run = new MultiPlateRunScreenSetModel(Plate("Plate 1", layout));
            run.AnalysisModel.PlateAnalysis = (IPlateAnalysis)m_analysis.GetTransparentProxy();

            ChangeWellType(layout, QpcrWellType.UNKNOWN, QpcrWellType.STANDARD);
            // ContainsKey is true even for a null value, so the second change finds the result
            // already present.
            m_results[AnalysisResultType.StandardCurveAnalysisResult] = null;
            ChangeWellType(layout, QpcrWellType.UNKNOWN, QpcrWellType.STANDARD);
            Assert.Equal(1, m_analysis.Calls.FindAll(c => c.StartsWith("AddAnalysisResults")).Count);

            // The well-type set is swapped before the change is raised, so the layout already
            // reports no standard well when the handler runs.
            layout.Answers[typeof(HashSet<IWellType>)] = new HashSet<IWellType> { QpcrWellType.UNKNOWN };
            ChangeWellType(layout, QpcrWellType.STANDARD, QpcrWellType.UNKNOWN);
            Assert.Equal("RemoveAnalysisResults(StandardCurve)", m_analysis.Calls[m_analysis.Calls.Count - 1]);
        }

        /// <summary>
        /// Inserting at 0 gives each plate its own filter slot and the shared experiment key.
        /// Removing plate 0 raises PlateRemoved with that plate as sender, shifts the other plate
        /// to index 0 and drops the removed plate's filter entries.
        /// </summary>
        [Fact]
        public void PlatesTheirFilterSlotsAndTheExperimentKeyStayInStep()
        {
            var run = new MultiPlateRunScreenSetModel(Plate("Plate 1", Layout()));
            SinglePlateRunScreenSetModel inserted = Plate("Plate 0", Layout());
            Assert.True(run.Insert(0, inserted));
            run.AnalysisModel.FilterModel.DyeFilter[0].Add("FAM");
            run.AnalysisModel.FilterModel.ExperimentFilter.Add("Plate 0");
            run.ExperimentKey = "experiment-1";

            // One well-type slot per plate: the starting plate plus the inserted one.
            Assert.Equal(2, run.AnalysisModel.FilterModel.WellTypeFilter.Count);
            Assert.Equal("experiment-1", inserted.AnalysisScreenModel.AnalysisCriteria.ExperimentKey);
            Assert.False(run.IsWholePlateFiltered());

            object removed = null;
            run.PlateRemoved += (sender, e) => removed = sender;
            Assert.True(run.RemoveAt(0));
            Assert.Same(inserted, removed);
            Assert.Equal("Plate 1", run[0].Name);
            // Slot 0 now belongs to "Plate 1", which was never given a dye, so the "FAM" entry
            // left with the removed plate.
            Assert.Empty(run.AnalysisModel.FilterModel.DyeFilter[0]);
            Assert.DoesNotContain("Plate 0", run.AnalysisModel.FilterModel.ExperimentFilter);
        }

        /// <summary>
        /// The first plate fixes the run's protocol type, so a plate of another type is refused by
        /// Add and Insert alike. With one plate, position 2 is past the end. Index 1 fails for the
        /// indexer (exception) and for RemoveAt (false).
        /// </summary>
        [Fact]
        public void PlatesOfAnotherProtocolOrPastTheEndAreRefused()
        {
            var run = new MultiPlateRunScreenSetModel(Plate("Plate 1", Layout()));
            SinglePlateRunScreenSetModel other = Plate("Plate 2", Layout());
            other.CurrentProtocolType = ProtocolType.QuantitativePCR;

            Assert.False(run.Add(other));
            Assert.False(run.Insert(0, other));
            Assert.False(run.InsertAt(2, Plate("Plate 3", Layout())));
            Assert.Equal(1, run.PlateCount);
            Assert.Equal(-1, run.GetPlateIndex("Plate 2"));
            Assert.Throws<IndexOutOfRangeException>(() => run[1]);
            Assert.False(run.RemoveAt(1));
        }

        /// <summary>
        /// Switching a plate to allele discrimination turns smoothing off. Once the original
        /// protocol type is the experimental standard-curve-allele type, a later set and a null
        /// OriginalProtocolInfo both leave it as it is.
        /// </summary>
        [Fact]
        public void AlleleDiscriminationTurnsSmoothingOffAndAnExperimentalOriginalIsKept()
        {
            SinglePlateRunScreenSetModel plate = Plate("Plate 1", Layout());
            Assert.True(plate.AnalysisScreenModel.AnalysisCriteria.UseSmoothing);

            plate.CurrentProtocolType = ProtocolType.AlleleDiscrimination;
            Assert.False(plate.AnalysisScreenModel.AnalysisCriteria.UseSmoothing);

            plate.OriginalProtocolType = ProtocolType.StandardCurveAlleleExperimental;
            plate.OriginalProtocolType = ProtocolType.QuantitativePCR;
            plate.OriginalProtocolInfo = null;
            Assert.Equal(ProtocolType.StandardCurveAlleleExperimental, plate.OriginalProtocolType);
        }

        /// <summary>
        /// The run screen of part 036, whose constructor reaches the views, made without it and given the fields named.
        /// </summary>
        internal static PlateRunViewModel RunScreen(IDictionary<string, object> fields)
        {
            // GetUninitializedObject runs no constructor and no field initializer, so only the
            // fields set from the dictionary hold values; every other field the invoked methods
            // touch is null or zero.
            var screen = (PlateRunViewModel)FormatterServices.GetUninitializedObject(typeof(PlateRunViewModel));
            foreach (var field in fields)
            {
                // Names must match private instance fields declared on PlateRunViewModel itself;
                // an unknown name makes GetField return null and this line throw
                // NullReferenceException.
                typeof(PlateRunViewModel).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, field.Value);
            }
            return screen;
        }

        /// <summary>
        /// Run on the run screen of part 036 while another tab's experiment runs on the instrument. The screen (its
        /// constructor and state setter reach the views) is made without its constructor and given the fields it holds.
        /// </summary>
        [Fact]
        public void RunWhileAnotherTabRunsShowsTheRunningExperimentsMessage()
        {
            var events = TestSetup.PublisherThreadEvents();
            // The run's display info reads the plate's experiment info: the plates are new experiments (see ExperimentJobsTests).
            var jobs = new ExperimentJobsTests();
            var experiments = new ExperimentsContainer();
            // Key "2" holds the other tab's experiment, the one reported as running below.
            experiments.AddNewExperiment("2", ExperimentJobsTests.NewExperiment(ProtocolType.GeneralPurpose));
            SinglePlateRunScreenSetModel plate = ExperimentJobsTests.NewExperiment(ProtocolType.GeneralPurpose)[0];
            // Display info for this tab's key "1"; it listens on the same aggregator as the
            // screen.
            var display = new PlateRunDisplayInfo(plate, "1", experiments, events, null);
            PlateRunViewModel screen = RunScreen(new Dictionary<string, object> { { "m_key", "1" }, { "m_eventAggregator", events },
                { "m_plateRunScreenSetModel", plate }, { "m_plateRunState", display.CurrentPlateRunState }, { "m_plateRunDisplayInfo", display } });
            // Subscribes the screen to the aggregator as its constructor would, so the status
            // event published below reaches it.
            typeof(PlateRunViewModel).GetMethod("InitializeAggregateEvents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
            var messages = new List<string>();
            // Message boxes are collected instead of shown and always answered OK, so the
            // assertion can read the text.
            screen.ShowMessageBoxFunc = (text, title, buttons, icon) => { messages.Add(text); return MessageBoxCustomResult.OK; };

            // Tab 2's run starts on the instrument; the screen takes its display info's state.
            plate.InstrumentConnector.CurrentRunningExperimentKey = "2";
            try
            {
                // The "2" Started status updates the display info's state. The screen's field is
                // then copied from it directly because the state setter reaches the views.
                events.GetEvent<ExperimentRunStatusChangedEvent>().Publish(new KeyValuePair<string, PlateRunState>("2", PlateRunState.Started));
                typeof(PlateRunViewModel).GetField("m_plateRunState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, display.CurrentPlateRunState);
                // Tab "1" now tries to start while the connector reports "2" running, which should
                // produce exactly one restriction message.
                typeof(PlateRunViewModel).GetMethod("StartStopExperiment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
            }
            finally
            {
                // Cleared even if the calls above throw, so the running key does not outlive this
                // test.
                plate.InstrumentConnector.CurrentRunningExperimentKey = string.Empty;
                display.CleanUp();
                jobs.Dispose();
            }
            // Under Mono the string table is empty and each text is its key (the running plate's name fills its {0}).
            Assert.Equal("RestrictedOnlyOneRunPerAppMessage", Assert.Single(messages));
        }

        /// <summary>
        /// A ProtocolInfo written with XmlSerializer reads back its type, version and probe flag.
        /// When the protocol type is unknown, the object keeps its defaults:
        /// ComparativeQuantitation and AppVersion 0, not the 3 that was written.
        /// </summary>
        [Fact]
        public void ProtocolInfoIsSavedAndReadBackAndAnUnknownTypeKeepsTheDefaults()
        {
            var serializer = new XmlSerializer(typeof(ProtocolInfo));
            var text = new StringWriter();
            serializer.Serialize(text, new ProtocolInfo(ProtocolType.AlleleDiscrimination) { AppVersion = 3, IsAlleleDiscriminationFluorescenceProbe = true });

            var loaded = (ProtocolInfo)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(ProtocolType.AlleleDiscrimination, loaded.CurrentProtocolType);
            Assert.Equal(3, loaded.AppVersion);
            Assert.True(loaded.IsAlleleDiscriminationFluorescenceProbe);

            // Only the quoted attribute value changes, so the rest of the XML still parses.
            var unknown = (ProtocolInfo)serializer.Deserialize(new StringReader(text.ToString().Replace("\"AlleleDiscrimination\"", "\"Quantum\"")));
            Assert.Equal(ProtocolType.ComparativeQuantitation, unknown.CurrentProtocolType);
            Assert.Equal(0, unknown.AppVersion);
        }
    }
}
