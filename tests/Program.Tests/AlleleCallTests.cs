using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Analysis.ViewModels;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Allele calls: the plate-read scatter of an allele experiment (parts 027/023) on the terms the settings
    /// offer, and an HRM manual call made from a chart's menu that the result table (part 011) gives its checked
    /// wells. The plate, its run data and the analysis run are made by the helpers of AnalysisTests (reached by
    /// reflection), whose constructor sets the service locator.
    /// </summary>
    public class AlleleCallTests
    {
        private const string FAM = "FAM";
        private const string HEX = "HEX";

        public AlleleCallTests()
        {
            new AnalysisTests();
        }

        private static object Call(string name, params object[] args)
        {
            return typeof(AnalysisTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// The experiment service of one open experiment, "E1", whose every area has one undo/redo manager.
        /// </summary>
        internal class Service : RealProxy
        {
            private readonly IActionManager m_manager = new ActionManager<INotifyActionModel>();

            public Service() : base(typeof(IExperimentService))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = call.MethodName == "get_SelectedExperimentKey" ? "E1" : type == typeof(IActionManager) ? m_manager
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The plate layout of AnalysisTests with the dye list a table row reads (one FAM path) and its wells in turn.
        /// </summary>
        internal class DyeList : RealProxy
        {
            private readonly IPlateProtocolModel m_layout;

            public DyeList(IPlateProtocolModel layout) : base(typeof(IPlateProtocolModel))
            {
                m_layout = layout;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = call.MethodName == "get_DefaultOpticalPathList" ? new List<DyeInfo> { new DyeInfo { DyeName = FAM } }
                    : call.MethodName == "GetEnumerator" ? Enumerable.Range(0, m_layout.WellCount).Select(w => m_layout[w]).GetEnumerator()
                    : call.MethodBase.Invoke(m_layout, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        internal class Locator : IServiceLocator
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            public TService GetInstance<TService>()
            {
                return (TService)Services[typeof(TService)];
            }
        }

        [Fact]
        public void APlateReadAlleleExperimentScattersItsPreAndPostReadsOnTheSettingsTerms()
        {
            // Two reads a well: the pre read (first reading) and the post read (second); allele A on FAM, B on HEX.
            var wells = new List<IPlateProtocolWell>
            {
                (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { FAM, HEX }),
                (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { FAM, HEX })
            };
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.AlleleDiscriminationPlateRead, wells, new[]
            {
                new Func<int, double>[] { c => c == 0 ? 1000 : 5000, c => c == 0 ? 1000 : 1200 },
                new Func<int, double>[] { c => c == 0 ? 1100 : 1300, c => c == 0 ? 900 : 4000 }
            });
            run[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = FAM;
            run[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = HEX;

            var scatter = (ScatterPlotAnalysisResult)typeof(AnalysisTests).GetMethod("Analyse", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(ScatterPlotAnalysisResult))
                .Invoke(null, new object[] { run, (Func<MultiPlateRunScreenSetModel, IPlateAnalysis>)(r => new AlleleDiscriminationAnalysis(r)), AnalysisResultType.ScatterPlotAnalysisResult });

            Assert.Equal(1000, scatter.ThresholdFluoroscenceValues[AnalysisTerm.RPre][0, 0, 0]);
            Assert.Equal(5000, scatter.ThresholdFluoroscenceValues[AnalysisTerm.RPost][0, 0, 0]);
            Assert.Equal(4000, scatter.ThresholdFluoroscenceValues[AnalysisTerm.RPostMinusRPre][0, 0, 0]);
            Assert.Equal(5, scatter.ThresholdFluoroscenceValues[AnalysisTerm.RPostByRPre][0, 0, 0]);

            // The scatter shows the term chosen in the settings: each well's allele A read against its allele B read.
            scatter.ScatterPointType = AnalysisTerm.RPost;
            Assert.Equal(2, scatter.ScatterPlotResults[0].Count);
            Assert.Equal(5000, scatter.ScatterPlotResults[0][0].XValue);
            Assert.Equal(1200, scatter.ScatterPlotResults[0][0].YValue);
            Assert.Equal(4000, scatter.ScatterPlotResults[0][1].YValue);

            // A threshold term chosen elsewhere (which also moves the real-time allele term) leaves the plate-read scatter as it is.
            run.AnalysisModel.TermSettings.ThresholdTerm = AnalysisTerm.dRn;
            Assert.Equal(AnalysisTerm.RPost, scatter.ScatterPointType);
            Assert.Equal(2, scatter.ScatterPlotResults[0].Count);
        }

        /// <summary>
        /// The plate layout of AnalysisTests answering which path holds a dye (FAM on path 0, HEX on path 1).
        /// </summary>
        private class DyePaths : RealProxy
        {
            private readonly IPlateProtocolModel m_layout;

            public DyePaths(IPlateProtocolModel layout) : base(typeof(IPlateProtocolModel))
            {
                m_layout = layout;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = call.MethodName == "GetPathForAssignedDye" ? ((string)call.InArgs[0] == FAM ? 0 : 1)
                    : call.MethodBase.Invoke(m_layout, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// A run's 40 readings a well, converted to plate read: the pre read is the first reading, the post read the last.
        /// Replicates of three NTCs and of each allele's control (a control of one allele is a negative of the other) give
        /// each dye its controls; the last well is an empty well of the plate, selected as a new experiment selects all wells.
        /// </summary>
        private static MultiPlateRunScreenSetModel PlateReadOfControls()
        {
            var rising = (Func<int, double>)Call("Rising", 18);
            var types = new[] { QpcrWellType.NTC, QpcrWellType.NTC, QpcrWellType.NTC, QpcrWellType.ALLELE_A_POSITIVE_CONTROL,
                QpcrWellType.ALLELE_A_POSITIVE_CONTROL, QpcrWellType.ALLELE_B_POSITIVE_CONTROL, QpcrWellType.ALLELE_B_POSITIVE_CONTROL };
            var wells = new List<IPlateProtocolWell>();
            var curves = new List<Func<int, double>[]>();
            for (int w = 0; w < types.Length; w++)
            {
                IPlateProtocolWell well = (IPlateProtocolWell)Call("Well", types[w], double.NaN, new[] { FAM, HEX });
                well.ReplicateIndex = w < 3 ? 1 : w < 5 ? 2 : 3;
                wells.Add(well);
                int level = 1000 + 3 * w;
                curves.Add(new Func<int, double>[] { well.ReplicateIndex == 2 ? rising : c => level, well.ReplicateIndex == 3 ? rising : c => level - 7 });
            }
            wells.Add(PlateProtocolWell.DefaultGenerateAction());
            curves.Add(new Func<int, double>[0]);
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.AlleleDiscriminationPlateRead, wells, curves.ToArray());
            typeof(PlateSetupScreenModel).GetField("m_plateProtocolModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(run[0].PlateSetupScreenModel,
                new DyePaths(run[0].PlateSetupScreenModel.PlateProtocol).GetTransparentProxy());
            run[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates = true;
            run[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = FAM;
            run[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = HEX;
            return run;
        }

        private static ScatterPlotAnalysisResult AnalysePlateRead(MultiPlateRunScreenSetModel run)
        {
            return (ScatterPlotAnalysisResult)typeof(AnalysisTests).GetMethod("Analyse", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(ScatterPlotAnalysisResult))
                .Invoke(null, new object[] { run, (Func<MultiPlateRunScreenSetModel, IPlateAnalysis>)(r => new AlleleDiscriminationAnalysis(r)), AnalysisResultType.ScatterPlotAnalysisResult });
        }

        private static readonly AlleleGroup[] s_controlCalls = { AlleleGroup.AlleleNone, AlleleGroup.AlleleNone, AlleleGroup.AlleleNone,
            AlleleGroup.AlleleA, AlleleGroup.AlleleA, AlleleGroup.AlleleB, AlleleGroup.AlleleB };

        [Fact]
        public void APlateReadWithAnEmptyWellSelectedCallsItsAlleleControlsOnThePostRead()
        {
            MultiPlateRunScreenSetModel run = PlateReadOfControls();
            run.AnalysisModel.TermSettings.AllelePlateReadTerm = AnalysisTerm.RPost;

            ScatterPlotAnalysisResult scatter = AnalysePlateRead(run);

            Assert.Equal(s_controlCalls, scatter.ScatterPlotResults[0].Select(p => p.AlleleGroup).ToArray());
            // The empty well, which has no reading to test against the controls, keeps its P-value error.
            Assert.True(run.AnalysisModel.PlateAnalysis.AnalysisErrors[ErrorType.PValueError].ContainsError(new WellPathErrorParam(0, 7, 0)));
            // The result table's Rpost column shows the same post read.
            var row = new AnalysisResultDataRowItem(run, 0, 3, 0, AnalysisMode.Experiment, AnalysisTerm.RPost, false);
            Assert.Equal(61000, row.RPost);
            string shown;
            row.GetDisplayValue("RPost", out shown);
            Assert.Equal("61000", shown);
        }

        [Fact]
        public void ChoosingRpostInTheAllelePlotSettingsOfAPlateReadCallsItsControls()
        {
            MultiPlateRunScreenSetModel run = PlateReadOfControls();
            ScatterPlotAnalysisResult scatter = AnalysePlateRead(run);
            var events = TestSetup.PublisherThreadEvents();
            var container = new ExperimentsContainer();
            container.AddNewExperiment("E1", run);
            var settings = new AlleleDeterminationPlotSettingsViewModel(events, (IExperimentService)new Service().GetTransparentProxy(), container);

            // The settings offer the plate-read terms, the stored one (Rpre, where no well is called) ticked.
            Assert.Equal(AnalysisTermSettings.AlleleDiscriminationPlateReadCollection, settings.FluorescenceTermDataCollection.Select(d => d.AnalysisTerm));
            Assert.Equal(AnalysisTerm.RPre, settings.FluorescenceTermDataCollection.Single(d => d.IsChecked).AnalysisTerm);
            settings.FluorescenceTermDataCollection.Single(d => d.AnalysisTerm == AnalysisTerm.RPost).IsChecked = true;

            Assert.Equal(AnalysisTerm.RPost, run.AnalysisModel.TermSettings.AllelePlateReadTerm);
            Assert.Equal(s_controlCalls, scatter.ScatterPlotResults[0].Select(p => p.AlleleGroup).ToArray());
        }

        [Fact]
        public void ACallFromAChartMenuGoesToTheCheckedUnknownWellsOfTheResultTable()
        {
            var wells = new List<IPlateProtocolWell>
            {
                (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { FAM }),
                (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { FAM })
            };
            var rising = (Func<int, double>)Call("Rising", 18);
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.HRM, wells, new[] { new[] { rising }, new[] { rising } });
            typeof(AnalysisTests).GetMethod("Analyse", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(WellAnalysisResult))
                .Invoke(null, new object[] { run, (Func<MultiPlateRunScreenSetModel, IPlateAnalysis>)(r => new FluorescentProbeAnalysis(r)), AnalysisResultType.WellAnalysisResult });

            typeof(PlateSetupScreenModel).GetField("m_plateProtocolModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(run[0].PlateSetupScreenModel,
                new DyeList(run[0].PlateSetupScreenModel.PlateProtocol).GetTransparentProxy());

            // The table's subscriptions run on the thread of an aggregator made where no UI context is set.
            var locator = new Locator();
            locator.Services.Add(typeof(IEventAggregator), TestSetup.PublisherThreadEvents());
            locator.Services.Add(typeof(IExperimentService), new Service().GetTransparentProxy());
            locator.Services.Add(typeof(IExperimentsContainer), new ExperimentsContainer());
            ServiceLocator.SetLocatorProvider(() => locator);
            locator.GetInstance<IExperimentsContainer>().AddNewExperiment("E1", run);
            var table = new ResultDataViewModel(locator.GetInstance<IEventAggregator>(), locator.GetInstance<IExperimentService>(), locator.GetInstance<IExperimentsContainer>());
            var rows = new List<IResultDataRowItem>
            {
                new AnalysisResultDataRowItem(run, 0, 0, 0, AnalysisMode.Experiment, AnalysisTerm.dR, false),
                new AnalysisResultDataRowItem(run, 0, 1, 0, AnalysisMode.Experiment, AnalysisTerm.dR, false)
            };
            table.ResultDataRowItems = rows;

            ApplicationConfigurations.EnableHRMFeature = true;
            try
            {
                rows[0].IsChecked = true;
                new ChartContextMenuViewModel().SelectAlleleCommand.Execute("Allele A");

                Assert.Equal("Allele A", run[0].PlateSetupScreenModel.PlateProtocol[0][0].HRMManualCall);
                Assert.NotEqual("Allele A", run[0].PlateSetupScreenModel.PlateProtocol[1][0].HRMManualCall);
                // The called well is unchecked, so the table's items that act on checked wells are disabled.
                Assert.False(rows[0].IsChecked);
                Assert.False(table.EnableClearCheckedItems);
            }
            finally
            {
                ApplicationConfigurations.EnableHRMFeature = false;
            }
        }
    }
}
