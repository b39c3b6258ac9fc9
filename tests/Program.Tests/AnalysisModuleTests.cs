using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Reports;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The result table of part 011: its rows (AnalysisResultDataRowItem, as ResultDataViewModel makes them) over
    /// the analysis of parts 027/023, and its view model's export to Excel. The table's view loads WPF, so the rows
    /// are made here directly; the plate, the run data and the analysis are made by the helpers of AnalysisTests (reached by reflection),
    /// whose constructor also sets the service locator.
    /// </summary>
    public class AnalysisModuleTests
    {
        private const string FAM = "FAM";

        public AnalysisModuleTests()
        {
            new AnalysisTests();
        }

        private static object Call(string name, params object[] args)
        {
            return typeof(AnalysisTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// One plate of one FAM well of the given type whose curve rises at cycle 18, analysed as a fluorescent
        /// probe experiment with the user's dR threshold for FAM at 100.
        /// </summary>
        private static MultiPlateRunScreenSetModel AnalysedRun(QpcrWellType type)
        {
            var wells = new List<IPlateProtocolWell> { (IPlateProtocolWell)Call("Well", type, double.NaN, new[] { FAM }) };
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.ComparativeQuantitation, wells, new[] { new[] { (Func<int, double>)Call("Rising", 18) } });
            Call("FixBaseline", run, 1);
            typeof(AnalysisTests).GetMethod("Analyse", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(ThresholdAnalysisResult))
                .Invoke(null, new object[] { run, (Func<MultiPlateRunScreenSetModel, IPlateAnalysis>)(r => new FluorescentProbeAnalysis(r)), AnalysisResultType.ThresholdAnalysisResult });
            return run;
        }

        [Fact]
        public void TheTableShowsTheCtOfTheThresholdAndTheNewCtAfterTheThresholdChanges()
        {
            MultiPlateRunScreenSetModel run = AnalysedRun(QpcrWellType.UNKNOWN);
            var row = new AnalysisResultDataRowItem(run, 0, 0, 0, AnalysisMode.Experiment, AnalysisTerm.dR, false);

            // dR doubles each cycle from 18 and passes 100 between 64 and 128; the table counts cycles from 1.
            Assert.Equal(18 + 6 + Math.Log(100.0 / 64, 2) + 1, row.Ct, 6);

            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Clear();
            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, FAM) { ThresholdValue = 200, IsLocked = true });
            typeof(WellAnalysisResult).GetMethod("ComputeFluorescenceResults", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(run.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult], null);

            Assert.Equal(18 + 7 + Math.Log(200.0 / 128, 2) + 1, row.Ct, 6);
        }

        [Fact]
        public void AManualCallIsKeptOnTheUnknownWellAndMarksTheAnalysisSettingsChanged()
        {
            MultiPlateRunScreenSetModel run = AnalysedRun(QpcrWellType.UNKNOWN);
            var row = new AnalysisResultDataRowItem(run, 0, 0, 0, AnalysisMode.Experiment, AnalysisTerm.dR, false);

            row.HRMManualCall = "Allele A";

            Assert.Equal("Allele A", run[0].PlateSetupScreenModel.PlateProtocol[0][0].HRMManualCall);
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            Assert.True(service.GetUndoRedoManager(service.SelectedExperimentKey, "AnalysisSettings").IsChanged);
            // Without HRM calibration offsets (and the licensed HRM feature) the table shows no call label.
            Assert.Equal(string.Empty, row.HRMManualCall);

            MultiPlateRunScreenSetModel standards = AnalysedRun(QpcrWellType.STANDARD);
            new AnalysisResultDataRowItem(standards, 0, 0, 0, AnalysisMode.Experiment, AnalysisTerm.dR, false).HRMManualCall = "Allele A";
            Assert.NotEqual("Allele A", standards[0].PlateSetupScreenModel.PlateProtocol[0][0].HRMManualCall);
        }

        [Fact]
        public void SendToExcelWithNoExcelTellsTheUser()
        {
            MultiPlateRunScreenSetModel run = AnalysedRun(QpcrWellType.UNKNOWN);
            typeof(PlateSetupScreenModel).GetField("m_plateProtocolModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(run[0].PlateSetupScreenModel,
                new AlleleCallTests.DyeList(run[0].PlateSetupScreenModel.PlateProtocol).GetTransparentProxy());

            // The table of experiment "E1" as the analysis screen has it, its events delivered on the publishing thread.
            var events = TestSetup.PublisherThreadEvents();
            var locator = new AlleleCallTests.Locator();
            locator.Services.Add(typeof(IEventAggregator), events);
            locator.Services.Add(typeof(IExperimentService), new AlleleCallTests.Service().GetTransparentProxy());
            locator.Services.Add(typeof(IExperimentsContainer), new ExperimentsContainer());
            ServiceLocator.SetLocatorProvider(() => locator);
            locator.GetInstance<IExperimentsContainer>().AddNewExperiment("E1", run);
            var table = new ResultDataViewModel(events, locator.GetInstance<IExperimentService>(), locator.GetInstance<IExperimentsContainer>())
            {
                ExcelService = new ExcelManager()
            };
            var errors = new List<string>();
            table.ShowErrorMessageAction = errors.Add;
            table.MultiPlateRunScreenSetModel = run;

            // File > Export Experiment File and Results sends the table to Excel through this event.
            events.GetEvent<SendToExcelEvent>().Publish(Tuple.Create("E1", true, false, Path.Combine(Path.GetTempPath(), "E1.csv"), true));

            Assert.Equal(new[] { "NoExcelError" }, errors);
        }

        [Fact]
        public void TickingOffAnExperimentWithALongNameInTheExperimentFilterPanelFiltersThatExperiment()
        {
            MultiPlateRunScreenSetModel run = AnalysedRun(QpcrWellType.UNKNOWN);
            run[0].Name = "Experiment 12";
            TestSetup.CacheBrush("#FF000000");
            var panel = new FilterPanelViewModel(TestSetup.PublisherThreadEvents(), (IExperimentService)new AlleleCallTests.Service().GetTransparentProxy(), null)
            {
                FilterType = FilterType.Experiment,
                MultiPlateRunScreenSetModel = run
            };

            // The checkbox passes its text, the name as the list shows it.
            panel.OnFilterElementSelectionChanged(panel.FilterElements[0].ElementName);

            Assert.Equal(new[] { "Experiment 12" }, run.AnalysisModel.FilterModel.ExperimentFilter);
        }

        [Fact]
        public void AWellSelectionOverALockedThresholdLeavesTheNextThresholdEditToTheAuditTrail()
        {
            MultiPlateRunScreenSetModel run = AnalysedRun(QpcrWellType.UNKNOWN);
            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Clear();
            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, FAM) { ThresholdValue = 200, IsLocked = true });
            var locator = new AlleleCallTests.Locator();
            locator.Services.Add(typeof(IEventAggregator), TestSetup.PublisherThreadEvents());
            locator.Services.Add(typeof(IExperimentService), new AlleleCallTests.Service().GetTransparentProxy());
            ServiceLocator.SetLocatorProvider(() => locator);
            var settings = new ThresholdControlSettings(run);

            // A change of the plate's well selection runs this visibility pass.
            settings.UpdateThresholdDataVisibility();

            Assert.False(settings.IsIgnoreAuditTrail);
        }

        [Fact]
        public void AGridSizeChangeRebuildsTheThresholdListOnTheUIThreadKeepingItsLocks()
        {
            MultiPlateRunScreenSetModel run = AnalysedRun(QpcrWellType.UNKNOWN);
            var locator = new AlleleCallTests.Locator();
            locator.Services.Add(typeof(IEventAggregator), TestSetup.PublisherThreadEvents());
            locator.Services.Add(typeof(IExperimentService), new AlleleCallTests.Service().GetTransparentProxy());
            ServiceLocator.SetLocatorProvider(() => locator);
            var ui = new TabHubTests.UIThread();
            SynchronizationContext kept = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                var settings = new ThresholdControlSettings(run);
                // The user locks FAM's dR threshold (the lock button of the threshold list).
                settings.SetLockSate(AnalysisTerm.dR, FAM, true);
                var changedOn = new List<int>();
                var rebuilt = new ManualResetEvent(false);
                settings.ThresholdFluorescenceData.CollectionChanged += (s, e) => changedOn.Add(Thread.CurrentThread.ManagedThreadId);
                settings.ThresholdFluorescenceSelectionChanged += (s, e) => rebuilt.Set();

                // The plate protocol raises this when the plate's grid size changes.
                typeof(ThresholdControlSettings).GetMethod("PlateProtocol_ElementChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(settings, new object[] { null, new GridSizeChangedEventArgs(12, 8, 12, 8, 0, 0) });
                for (int wait = 0; wait < 500 && !rebuilt.WaitOne(10); wait++)
                {
                    ui.Run();
                }

                Assert.True(rebuilt.WaitOne(0));
                Assert.NotEmpty(changedOn);
                Assert.All(changedOn, id => Assert.Equal(Thread.CurrentThread.ManagedThreadId, id));
                Assert.Contains(settings.ThresholdFluorescenceData, d => d.RType == AnalysisTerm.dR && d.Target == FAM && d.IsLocked);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(kept);
            }
        }
    }
}
