using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.Module.Reports;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The analysis jobs on a new or converted experiment: the analysis the program makes for a protocol (part 025)
    /// with its results (parts 027/023), and a result table row (part 011). The plate, its run data and the analysis
    /// run are made by the helpers of AnalysisTests (reached by reflection), whose constructor sets the service locator.
    /// </summary>
    public class AnalysisJobTests
    {
        private const string FAM = "FAM";
        private const string HEX = "HEX";

        /// <summary>
        /// The plate layout of AnalysisTests, also answering which well types it holds (as the program asks on a new analysis).
        /// </summary>
        private class WellTypes : RealProxy
        {
            private readonly IPlateProtocolModel m_layout;
            private readonly List<IPlateProtocolWell> m_wells;

            public WellTypes(List<IPlateProtocolWell> wells) : base(typeof(IPlateProtocolModel))
            {
                m_wells = wells;
                m_layout = (IPlateProtocolModel)Call("Layout", wells);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = call.MethodName == "GetUniqueWellTypes" ? new HashSet<IWellType>(m_wells.Select(w => w.WellType))
                    : call.MethodBase.Invoke(m_layout, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        public AnalysisJobTests()
        {
            new AnalysisTests();
        }

        private static object Call(string name, params object[] args)
        {
            return typeof(AnalysisTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private static IPlateProtocolWell Well(QpcrWellType type, double quantity, params string[] targets)
        {
            return (IPlateProtocolWell)Call("Well", type, quantity, targets);
        }

        private static Func<int, double> Rising(int rise)
        {
            return (Func<int, double>)Call("Rising", rise);
        }

        /// <summary>
        /// A melt ramp's readings in well A1, path 0, as the run files them: one step each 0.5 degrees from 65 to 95, the
        /// fluorescence falling along a logistic centred at 80.25, steepest between 80.0 and 80.5.
        /// </summary>
        private static SegmentElementData MeltRamp()
        {
            var path = new OpticPathData();
            for (int step = 0; step <= 60; step++)
            {
                double temperature = 65 + 0.5 * step;
                path.RampMeltStepData[step] = new StepData();
                path.RampMeltStepData[step].FluorescentStepData[0] = new FluorescentData { Temperature = temperature, FluorescentValue = (ushort)Math.Round(1000 + 20000 / (1 + Math.Exp(temperature - 80.25))) };
            }
            var element = new SegmentElementData();
            element.WellData[0] = new WellData();
            element.WellData[0].PathData[0] = path;
            return element;
        }

        /// <summary>
        /// A plate of the given wells with 40 cycles of data (curves[well][path]), analysed with the analysis made by create.
        /// </summary>
        private static T Analyse<T>(ProtocolType protocol, List<IPlateProtocolWell> wells, Func<MultiPlateRunScreenSetModel, IPlateAnalysis> create,
            AnalysisResultType type, Func<int, double>[][] curves, Action<MultiPlateRunScreenSetModel> setUp)
        {
            var run = (MultiPlateRunScreenSetModel)Call("Run", protocol, wells, curves);
            Call("FixBaseline", run, wells.Count);
            setUp(run);
            return (T)typeof(AnalysisTests).GetMethod("Analyse", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(T))
                .Invoke(null, new object[] { run, create, type });
        }

        [Fact]
        public void ANewDnaBindingDyeOrHrmExperimentGivesTheTmOfItsMeltRamp()
        {
            foreach (ProtocolType type in new[] { ProtocolType.QPCRdsDNABindingDye, ProtocolType.HRM })
            {
                var layout = (IPlateProtocolModel)new WellTypes(new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) }).GetTransparentProxy();
                var plate = new SinglePlateRunScreenSetModel(new PlateSetupScreenModel(layout),
                    new ThermalProfileSetupScreenModel(ModelGenerator.DefaultThermalProfileScreenModel(type)),
                    new PlateRunInstrumentData(), new AnalysisSettings(), null) { CurrentProtocolType = type };

                // The melt marker as the analysis screen sets it (MainAnalysis.UpdateSelectedDataMarker): the ramp into
                // the melt's last plateau.
                var marker = Agilent.AriaMx.Module.ThermalProfile.MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                    plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol, Agilent.AriaMx.Module.ThermalProfile.DataMarkerSelectionType.First, true);
                Assert.Equal(new object[] { 2, 2, SegmentElement.Ramp }, new object[] { marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType });
                plate.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType);

                // The run files the ramp's readings under its element, one step each 0.5 degrees from 65 to 95: the
                // fluorescence falls along a logistic centred at 80.25, steepest between 80.0 and 80.5.
                plate.PlateRunInstrumentData.SegmentDataList[2] = new SegmentData();
                plate.PlateRunInstrumentData.SegmentDataList[2].SegmentElementData[2] = MeltRamp();

                IPlateAnalysis analysis = PlateAnalysisGenerator.GetPlateAnalysis(type, new MultiPlateRunScreenSetModel(plate));
                var melt = (MeltCurveAnalysisResult)analysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult];
                melt.ApplySmoothing = false;
                melt.ComputeAnalysisResult(false);

                Assert.Equal(80.5, melt.RDash.GetTmProducts(0, 0, 0)[0]);
            }
        }

        [Fact]
        public void TheAmplificationTableOfADnaDyeRunShowsTheMeltTmAndTheMeltTableTheCq()
        {
            // One well rising at cycle 18, then its melt ramp (segment 1): the fluorescence falls along a logistic centred
            // at 80.25, read each 0.5 degrees from 65 to 95.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            var melt = Analyse<MeltCurveAnalysisResult>(ProtocolType.QPCRdsDNABindingDye, wells, r => new DsDnaBindingDyeAnalysis(r),
                AnalysisResultType.MeltCurveAnalysisResult, new[] { new[] { Rising(18) } }, r =>
                {
                    run = r;
                    r[0].PlateRunInstrumentData.SegmentDataList[1] = new SegmentData();
                    r[0].PlateRunInstrumentData.SegmentDataList[1].SegmentElementData[0] = MeltRamp();
                    r[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(1, 0, SegmentElement.Ramp);
                });
            melt.ApplySmoothing = false;
            melt.ComputeAnalysisResult(false);

            // Each table's rows take the term of its plot, as the analysis screen makes them.
            var helper = new Agilent.AriaMx.Module.Analysis.Services.AnalysisResultsHelper(run, 0, AnalysisMode.Experiment);
            var amplification = new AnalysisResultDataRowItem(run, 0, 0, 0, AnalysisMode.Experiment,
                helper.GetCurrentTermSetting(ResultDataDisplayMode.AnaysisResult, Plots.AmpPlots), false);
            var meltRow = new AnalysisResultDataRowItem(run, 0, 0, 0, AnalysisMode.Experiment,
                helper.GetCurrentTermSetting(ResultDataDisplayMode.AnaysisResult, Plots.Melt_DerivativeCurve), false);

            Assert.Equal(80.5, amplification.Tm1);
            var threshold = (ThresholdAnalysisResult)run.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
            Assert.Equal(threshold.ThresholdCycleResults[AnalysisTerm.dR][0, 0, 0] + 1, meltRow.Ct, 9);
            Assert.False(double.IsNaN(meltRow.Ct));
        }

        [Fact]
        public void ComparativeQuantitationTakesTheDyeEfficienciesOfItsTargets()
        {
            // No efficiency is set by hand: each target gets the default 100 % when the analysis is made. The unknown
            // rises two cycles before the calibrator at the same normalizer Ct, so it holds 2^2 times as much.
            const string REF = "REF";
            var calibrator = Well(QpcrWellType.CALIBRATOR, double.NaN, FAM, REF);
            var unknown = Well(QpcrWellType.UNKNOWN, double.NaN, FAM, REF);
            calibrator.NormalizerDyesIndexes[1] = 1;
            unknown.NormalizerDyesIndexes[1] = 1;

            var quantities = Analyse<RelativeQuantityAnalysisResult>(ProtocolType.ComparativeQuantitation, new List<IPlateProtocolWell> { calibrator, unknown },
                r => new ComparativeQuantitationAnalysis(r), AnalysisResultType.RelativeQuantityAnalysisResult,
                new[] { new[] { Rising(20), Rising(17) }, new[] { Rising(18), Rising(17) } },
                r => r[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, REF) { ThresholdValue = 100, IsLocked = true }));

            Assert.Equal(4.0, quantities.RelativeQuantityResults[AnalysisTerm.dR][ResultType.RQC][0, 1, 0].RQC, 9);
        }

        [Fact]
        public void AnAnalysedPlateGivesTheAmplificationPlotACurveForEachAssignedDyeOfEachTypedWell()
        {
            // A1 holds FAM and HEX, A2 FAM.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            Analyse<ThresholdAnalysisResult>(ProtocolType.QPCRFluorescentProbe, wells, r => new FluorescentProbeAnalysis(r), AnalysisResultType.ThresholdAnalysisResult,
                new[] { new[] { Rising(18), Rising(20) }, new[] { Rising(22) } }, r => run = r);

            // The plot's data as its screen helper makes it (AmplificationPlotsScreenHelper, whose collection view is WPF).
            var plot = new AmplificationPlotsData(run, null);

            Assert.Equal(new[] { "0 FAM", "0 HEX", "1 FAM" }, plot.GraphData.Select(data => data.WellIndex + " " + data.DyeName));
        }

        [Fact]
        public void TheAlleleScatterPlotOfARealTimeAlleleExperimentHasAPointPerWell()
        {
            // Allele A on FAM, allele B on HEX, both in each well: one point per well at the last cycle's readings.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX) };

            var scatter = Analyse<ScatterPlotAnalysisResult>(ProtocolType.AlleleDiscriminationRealTime, wells,
                r => new AlleleDiscriminationAnalysis(r), AnalysisResultType.ScatterPlotAnalysisResult,
                new[] { new[] { Rising(18), Rising(40) }, new[] { Rising(40), Rising(19) } },
                r =>
                {
                    r[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = FAM;
                    r[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = HEX;
                });

            Assert.Equal(2, scatter.ScatterPlotResults[0].Count);
            Assert.True(scatter.ScatterPlotResults[0][0].XValue > scatter.ScatterPlotResults[0][0].YValue);
            Assert.True(scatter.ScatterPlotResults[0][1].XValue < scatter.ScatterPlotResults[0][1].YValue);
        }

        [Fact]
        public void TheResultTableGivesAnUnknownItsQuantityFromTheStandardCurve()
        {
            // Standards of 8000 and 125 rising at cycles 16 and 22 (doubling per cycle); the unknown rises at 19.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.STANDARD, 8000, FAM), Well(QpcrWellType.STANDARD, 125, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            Analyse<StandardCurveAnalysisResult>(ProtocolType.QPCRFluorescentProbe, wells, r => new FluorescentProbeAnalysis(r), AnalysisResultType.StandardCurveAnalysisResult,
                new[] { new[] { Rising(16) }, new[] { Rising(22) }, new[] { Rising(19) } }, r => run = r);

            var row = new AnalysisResultDataRowItem(run, 0, 2, 0, AnalysisMode.Experiment, AnalysisTerm.dR, false);

            Assert.Equal(1000, row.Quantity, 6);
            // The table of a probe plate offers the quantity and the curve's slope and efficiency.
            IEnumerable<string> columns = new ColumnHeaderDataProvider(run, 0).GetMainReportColumnHeaderList(ProtocolType.QPCRFluorescentProbe,
                ProtocolType.QPCRFluorescentProbe, AnalysisTerm.dR, false, typeof(AnalysisResultDataRowItem)).Select(c => c.PropertyField);
            Assert.Subset(new HashSet<string>(columns), new HashSet<string> { "Quantity", "Slope", "Efficiency" });
        }

        [Fact]
        public void TheResultTableWithATargetInfoColumnOrderIsTheTableOfTheAskedPlot()
        {
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.STANDARD, 8000, FAM), Well(QpcrWellType.STANDARD, 125, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            Analyse<StandardCurveAnalysisResult>(ProtocolType.QPCRFluorescentProbe, wells, r => new FluorescentProbeAnalysis(r), AnalysisResultType.StandardCurveAnalysisResult,
                new[] { new[] { Rising(16) }, new[] { Rising(22) }, new[] { Rising(19) } }, r => run = r);
            typeof(PlateSetupScreenModel).GetField("m_plateProtocolModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(run[0].PlateSetupScreenModel,
                new AlleleCallTests.DyeList(run[0].PlateSetupScreenModel.PlateProtocol).GetTransparentProxy());
            var helper = new Agilent.AriaMx.Module.Analysis.Services.AnalysisResultsHelper(run, 0, AnalysisMode.Experiment);

            object[,] table = helper.GetResultTableData(true, ResultDataDisplayMode.AnaysisResult, Plots.Melt_DerivativeCurve, new List<string> { "Target", "Slope" }, 0);

            Assert.Equal(helper.GetResultTableData(true, ResultDataDisplayMode.AnaysisResult, Plots.Melt_DerivativeCurve, 0), table);
        }

        [Fact]
        public void TheResultTableOfTheAmplificationPlotShowsTheCqOfANewExperimentsDefaultTerms()
        {
            // A new experiment views R on the amplification plot (the plot the analysis screen opens on) and keeps its
            // Cq under dR: the table of that plot reads the Cq, one above the threshold's cycle index.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            var threshold = Analyse<ThresholdAnalysisResult>(ProtocolType.QPCRFluorescentProbe, wells, r => new FluorescentProbeAnalysis(r),
                AnalysisResultType.ThresholdAnalysisResult, new[] { new[] { Rising(18) } }, r => run = r);
            Assert.Equal(AnalysisTerm.R, run.AnalysisModel.TermSettings.FluorescenceTerm);

            AnalysisTerm term = new Agilent.AriaMx.Module.Analysis.Services.AnalysisResultsHelper(run, 0, AnalysisMode.Experiment)
                .GetCurrentTermSetting(ResultDataDisplayMode.AnaysisResult, Plots.AmpPlots);
            var row = new AnalysisResultDataRowItem(run, 0, 0, 0, AnalysisMode.Experiment, term, false);

            Assert.Equal(threshold.ThresholdCycleResults[AnalysisTerm.dR][0, 0, 0] + 1, row.Ct, 9);
        }

        /// <summary>
        /// The plate's relative-quantity plot as the plots area makes it, holding the dR quantities of the given wells, each
        /// well's dyes in turn (path by path), as its screen helper gives them (RelativeQuantityPlotScreenHelper, whose
        /// collection view is WPF), and each point's label at its x position (1, 2, ...), its replicate number and dye, and
        /// its error bar, as PopulateGraph labels the points of a plate that uses replicates and adds their bars.
        /// </summary>
        private static RelativeQuantityPlotViewModel RelativeQuantityPlot(MultiPlateRunScreenSetModel run, RelativeQuantityAnalysisResult quantities,
            int[] wells, params string[] dyes)
        {
            var container = new ExperimentsContainer();
            container.AddNewExperiment("E1", run);
            TestSetup.CacheBrush("#FF2B79FE");
            var plot = new RelativeQuantityPlotViewModel("E1", TestSetup.PublisherThreadEvents(), (IExperimentService)new AlleleCallTests.Service().GetTransparentProxy(), container) { MultiPlateModel = run };
            var points = new List<RelativeQuantityPlotData>();
            foreach (int well in wells)
            {
                for (int path = 0; path < dyes.Length; path++)
                {
                    points.Add(new RelativeQuantityPlotData(new AnalysisWellData(run[0].PlateSetupScreenModel, well), run[0].AnalysisScreenModel, null)
                    {
                        DyeName = dyes[path], WellIndex = well, DRValue = quantities.RelativeQuantityResults[AnalysisTerm.dR][ResultType.RQC][0, well, path].RQC, ActiveFluorescenceTerm = AnalysisTerm.dR
                    });
                    plot.XAxisLabel.Add(new KeyValuePair<object, double>(string.Format("{0}-{1}", points.Last().Replicate, dyes[path]), points.Count));
                    typeof(RelativeQuantityPlotViewModel).GetMethod("PopulateErrorBarSeries", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plot, new object[] { 0, points.Last(), plot.HiLoSeries, points.Count });
                }
            }
            plot.QtyDataSeries.Tag = points;
            return plot;
        }

        [Fact]
        public void TheRelativeQuantityExportSeriesCarryTheDRThresholdOfTheirPlateAndDye()
        {
            // A calibrator and an unknown two cycles earlier, on FAM, whose dR threshold AnalysisTests sets at 100.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.CALIBRATOR, double.NaN, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            var quantities = Analyse<RelativeQuantityAnalysisResult>(ProtocolType.ComparativeQuantitation, wells, r => new ComparativeQuantitationAnalysis(r),
                AnalysisResultType.RelativeQuantityAnalysisResult, new[] { new[] { Rising(20) }, new[] { Rising(18) } }, r => run = r);

            // The plate's plot holding the unknown's FAM point; the export reads its data.
            var plot = RelativeQuantityPlot(run, quantities, new[] { 1 }, FAM);

            PlotDataSeries series = Assert.Single(plot.GetPlotsExportData(PageType.RelativeQuantityPlots).RelativePlotData.DataSeries);
            Assert.Equal(new object[] { FAM, 100.0 }, new object[] { series.Label, series.TFdRValue });
        }

        [Fact]
        public void EachRelativeQuantityCsvRowOfAPlateWithTwoDyesCarriesItsOwnPointsLabel()
        {
            // Replicate 1 a calibrator and replicate 2 an unknown, each with FAM and HEX: the plot's points are 1-FAM, 1-HEX,
            // 2-FAM, 2-HEX, and the export splits them into a FAM and a HEX series.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.CALIBRATOR, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX) };
            wells[0].ReplicateIndex = 1;
            wells[1].ReplicateIndex = 2;
            MultiPlateRunScreenSetModel run = null;
            var quantities = Analyse<RelativeQuantityAnalysisResult>(ProtocolType.ComparativeQuantitation, wells, r => new ComparativeQuantitationAnalysis(r),
                AnalysisResultType.RelativeQuantityAnalysisResult, new[] { new[] { Rising(20), Rising(20) }, new[] { Rising(18), Rising(19) } }, r =>
                {
                    run = r;
                    r[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates = true;
                    r[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, HEX) { ThresholdValue = 100, IsLocked = true });
                });
            var plot = RelativeQuantityPlot(run, quantities, new[] { 0, 1 }, FAM, HEX);

            string csv = new ExportManager().GetExportDataAsString(plot.GetPlotsExportData(PageType.RelativeQuantityPlots), ",", true);

            Assert.Equal(new[] { "FAM,,,", ",1-FAM,1,", ",2-FAM,4,", "", "HEX,,,", ",1-HEX,1,", ",2-HEX,2,", "", "" }, csv.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void TheTextExportOfAOneDyeRelativeQuantityPageWithErrorBarsTickedAndNoneComputedWritesItsRows()
        {
            // Replicate 1 a calibrator and replicate 2 an unknown two cycles earlier, on FAM only: the analysis computes
            // error bars only for a plate with two dyes, so the ticked bars are left empty.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.CALIBRATOR, double.NaN, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            wells[0].ReplicateIndex = 1;
            wells[1].ReplicateIndex = 2;
            MultiPlateRunScreenSetModel run = null;
            var quantities = Analyse<RelativeQuantityAnalysisResult>(ProtocolType.ComparativeQuantitation, wells, r => new ComparativeQuantitationAnalysis(r),
                AnalysisResultType.RelativeQuantityAnalysisResult, new[] { new[] { Rising(20) }, new[] { Rising(18) } }, r =>
                {
                    run = r;
                    r[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates = true;
                });
            var plot = RelativeQuantityPlot(run, quantities, new[] { 0, 1 }, FAM);
            plot.UpdateLegend(true);

            // The text the Text export writes to the page's file.
            string text = new ExportManager().GetExportDataAsString(plot.GetPlotsExportData(PageType.RelativeQuantityPlots), "\t", false);

            Assert.Equal(new[] { "FAM\t     \t \t", "   \t1-FAM\t1\t", "   \t2-FAM\t4\t", "", "" }, text.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        /// <summary>
        /// Replicate 1 a calibrator and replicate 2 two unknowns, each with FAM and HEX, analysed: replicate 2's FAM
        /// quantities 8 and 2 give it the mean 5 and the bars 12.5 (upper) and 2 (lower).
        /// </summary>
        private static RelativeQuantityAnalysisResult TwoDyeReplicates(out MultiPlateRunScreenSetModel run)
        {
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.CALIBRATOR, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX) };
            wells[0].ReplicateIndex = 1;
            wells[1].ReplicateIndex = 2;
            wells[2].ReplicateIndex = 2;
            MultiPlateRunScreenSetModel analysed = null;
            var quantities = Analyse<RelativeQuantityAnalysisResult>(ProtocolType.ComparativeQuantitation, wells, r => new ComparativeQuantitationAnalysis(r),
                AnalysisResultType.RelativeQuantityAnalysisResult, new[] { new[] { Rising(20), Rising(20) }, new[] { Rising(17), Rising(19) }, new[] { Rising(19), Rising(19) } }, r =>
                {
                    analysed = r;
                    r[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates = true;
                    r[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, HEX) { ThresholdValue = 100, IsLocked = true });
                });
            run = analysed;
            return quantities;
        }

        [Fact]
        public void TheLimsHorizontalErrorBarSectionsCarryEachPointsUpperAndLowerValuesUnderTheirOwnNames()
        {
            MultiPlateRunScreenSetModel run;
            var quantities = TwoDyeReplicates(out run);
            var plot = RelativeQuantityPlot(run, quantities, new[] { 0, 1 }, FAM, HEX);
            plot.UpdateLegend(true);

            // The LIMS export, set to horizontal, opens the file's writer, then has the page written into it.
            var export = new ExportConfigurationViewModel(new EventAggregator(), null, null, null);
            export.LIMSDataExportSettings.PlotTabularFormatV = false;
            var file = new MemoryStream();
            var writer = new StreamWriter(file);
            typeof(ExportConfigurationViewModel).GetField("m_streamWriter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(export, writer);
            typeof(ExportConfigurationViewModel).GetMethod("ExportRelativePlotDataAsLimsDataStrings", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(export, new object[] { plot.GetPlotsExportData(PageType.RelativeQuantityPlots), null });
            writer.Flush();

            Assert.Equal(new[] { "[FAM, " + LocalizationManager.TFdRThresholdValue + ":100]", "_1-FAM_,_2-FAM_,", "1,5,", "", "[,, " + LocalizationManager.UpperErrorBars + "]",
                "_1-FAM_UpperErrorBars,_2-FAM_UpperErrorBars,", "1,12.5,", "", "[,, " + LocalizationManager.LowerErrorBars + "]", "_1-FAM_LowerErrorBars,_2-FAM_LowerErrorBars,", "1,2,", "" },
                Encoding.UTF8.GetString(file.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None).Take(12));
        }

        /// <summary>
        /// A calibrator and an unknown two cycles earlier, on FAM: the plate's plot, holding the unknown's point, with its
        /// chart as its view sets it up (RelativeQuantityPlotView.InitializeCurrentScreen), both axes fixed, and the
        /// fluorescence term the threshold term, as the plot sets it when it becomes active.
        /// </summary>
        private static RelativeQuantityPlotViewModel FixedAxesPlotOfAnUnknownTwoCyclesEarlier()
        {
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.CALIBRATOR, double.NaN, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = null;
            var quantities = Analyse<RelativeQuantityAnalysisResult>(ProtocolType.ComparativeQuantitation, wells, r => new ComparativeQuantitationAnalysis(r),
                AnalysisResultType.RelativeQuantityAnalysisResult, new[] { new[] { Rising(20) }, new[] { Rising(18) } }, r => run = r);
            var plot = RelativeQuantityPlot(run, quantities, new[] { 1 }, FAM);
            run.AnalysisModel.TermSettings.FluorescenceTerm = AnalysisTerm.dR;
            plot.RqScreenHelper = new RelativeQuantityPlotScreenHelper(0, run);
            plot.VMCurrentChartSetting = run.AnalysisModel.ChartSettings[ChartSettingKey.RelativeChart, 0];
            plot.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit = false;
            plot.VMCurrentChartSetting.AxisSettings[1].IsAutoLimit = false;
            return plot;
        }

        [Fact]
        public void ARefreshOfTheRelativeQuantityChartWithBothAxesFixedAndNoFoldChangeKeepsThePointsLabels()
        {
            var plot = FixedAxesPlotOfAnUnknownTwoCyclesEarlier();
            var labels = plot.XAxisLabel.ToList();

            plot.PopulateGraph();

            // The kept point keeps its label, and the export of the page writes its row.
            string csv = new ExportManager().GetExportDataAsString(plot.GetPlotsExportData(PageType.RelativeQuantityPlots), ",", true);
            Assert.Equal(new[] { "FAM,,,", "," + labels.Single().Key + ",4,", "", "" }, csv.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void ANewRelativeQuantityChartWithBothAxesFixedGetsItsPointsAndDropsTheFoldChangeOnesWhenFoldChangeIsSwitchedOff()
        {
            MultiPlateRunScreenSetModel run;
            TwoDyeReplicates(out run);

            // A new chart of a plate whose chart setting holds both axes fixed and its saved legend, set up as its view
            // does it, with fold change off and error bars shown.
            var plot = RelativeQuantityPlot(run, null, new int[0]);
            run.AnalysisModel.TermSettings.FluorescenceTerm = AnalysisTerm.dR;
            plot.RqScreenHelper = new RelativeQuantityPlotScreenHelper(0, run);
            plot.VMCurrentChartSetting = run.AnalysisModel.ChartSettings[ChartSettingKey.RelativeChart, 0];
            plot.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit = false;
            plot.VMCurrentChartSetting.AxisSettings[1].IsAutoLimit = false;
            foreach (string target in new[] { FAM, HEX, LocalizationManager.GetLocalizedString("ErrorBar") })
            {
                plot.VMCurrentChartSetting.LegendList.Add(new LegendListInfo { SeriesInfo = new SeriesInfo { Target = target }, DataSeriesColor = "#FF2B79FE" });
            }
            plot.UpdateLegend(true);
            plot.PopulateGraph();
            string csv = new ExportManager().GetExportDataAsString(plot.GetPlotsExportData(PageType.RelativeQuantityPlots), ",", true);
            Assert.Equal(new[] { "FAM,,RelativeQuantity (∆R),UpperErrorBars,LowerErrorBars,", ",1-FAM,1,1,1,", ",2-FAM,5,12.5,2,", "" },
                csv.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Take(4));

            // Fold change on, then off again, each refreshing the chart as the view does.
            plot.ShowFoldChange = true;
            plot.PopulateGraph();
            plot.ShowFoldChange = false;
            plot.PopulateGraph();
            Assert.Equal(csv, new ExportManager().GetExportDataAsString(plot.GetPlotsExportData(PageType.RelativeQuantityPlots), ",", true));
        }

        [Fact]
        public void TheMeltSettingsShowAndKeepTheSavedTemperatureRangeOfANewExperimentModelLyingWhollyAboveTheShownOne()
        {
            // Two DNA dye runs with their melt ramp, whose saved melt temperature ranges are 65 to 75 and 80 to 90.
            var runs = new List<MultiPlateRunScreenSetModel>();
            foreach (double lower in new[] { 65.0, 80.0 })
            {
                var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
                Analyse<MeltCurveAnalysisResult>(ProtocolType.QPCRdsDNABindingDye, wells, r => new DsDnaBindingDyeAnalysis(r),
                    AnalysisResultType.MeltCurveAnalysisResult, new[] { new[] { Rising(18) } }, r =>
                    {
                        runs.Add(r);
                        r[0].PlateRunInstrumentData.SegmentDataList[1] = new SegmentData();
                        r[0].PlateRunInstrumentData.SegmentDataList[1].SegmentElementData[0] = MeltRamp();
                        r[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(1, 0, SegmentElement.Ramp);
                        new Agilent.AriaMx.Model.Analysis.Results.Model.MeltCurveAnalysisSettingData(r.AnalysisModel.ScreenSettings) { MinTempRangeValue = lower, MaxTempRangeValue = lower + 10 };
                    });
            }

            // The melt settings of experiment "E1" open on the first run, then take the second as their new model.
            var locator = new AlleleCallTests.Locator();
            locator.Services.Add(typeof(IEventAggregator), TestSetup.PublisherThreadEvents());
            locator.Services.Add(typeof(IExperimentService), new AlleleCallTests.Service().GetTransparentProxy());
            locator.Services.Add(typeof(IAnalysisTermSettingManager), null);
            Microsoft.Practices.ServiceLocation.ServiceLocator.SetLocatorProvider(() => locator);
            var container = new ExperimentsContainer();
            container.AddNewExperiment("E1", runs[0]);
            var settings = new MeltCurveSettingsViewModel(locator.GetInstance<IEventAggregator>(), locator.GetInstance<IExperimentService>(), container);
            Assert.Equal(new[] { 65.0, 75.0 }, new[] { settings.MinTemperatureRangeValue, settings.MaxTemperatureRangeValue });

            settings.MultiPlateRunScreenSetModel = runs[1];

            Assert.Equal(new[] { 80.0, 90.0 }, new[] { settings.MinTemperatureRangeValue, settings.MaxTemperatureRangeValue });
            Assert.Equal(80.0, new Agilent.AriaMx.Model.Analysis.Results.Model.MeltCurveAnalysisSettingData(runs[1].AnalysisModel.ScreenSettings).MinTempRangeValue);
        }

        [Fact]
        public void HighlightingAPointOfTheRelativeQuantityChartTakesTheHighlightOffThePointHighlightedBefore()
        {
            var plot = FixedAxesPlotOfAnUnknownTwoCyclesEarlier();

            // The last point is highlighted, then the first, as a highlight from the result table reaches the chart.
            foreach (RelativeQuantityPlotData point in plot.RqScreenHelper.PlotDataSet.AsEnumerable().Reverse().ToList())
            {
                plot.UpdateHighlightedGraphData(new HighlightedResultData
                {
                    IsHighlighted = true,
                    CurrentPlot = Plots.RelativeQuantity,
                    ResultData = new SelectedResultData { PlateIndex = 0, WellIndex = point.WellIndex, Well = point.WellIdentifier, Replicate = point.Replicate, Target = point.DyeName }
                });
            }

            Assert.Equal(new[] { true, false }, plot.RqScreenHelper.PlotDataSet.Select(p => p.IsHighlighted));
        }
    }
}
