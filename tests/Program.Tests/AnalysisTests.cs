using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The analysis results of part 023 as the analyses of part 027 make them (the program picks the analysis by
    /// protocol in part 025): plate run data in, results out. Under Mono two things differ from the program:
    /// the plate layout (PlateProtocolModel) loads dyes holding WPF brushes, so it is a proxy here around real
    /// wells, which also gives no dye list, so crosstalk correction finds no filter sets; and the well analysis
    /// starts with System.Windows.Application.Current, which cannot load, so the test calls the method that the
    /// program runs on the calling thread when there is no WPF application (ComputeFluorescenceResults).
    /// </summary>
    public class AnalysisTests
    {
        private const string FAM = "FAM";

        private class Stand : RealProxy
        {
            private readonly Func<IMethodCallMessage, Type, object> m_answer;

            public Stand(Type type, Func<IMethodCallMessage, Type, object> answer) : base(type)
            {
                m_answer = answer;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = m_answer(call, type);
                if (result == null && type.IsValueType && type != typeof(void))
                {
                    result = Activator.CreateInstance(type);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Locator : IServiceLocator
        {
            public object Service;

            public TService GetInstance<TService>()
            {
                return (TService)Service;
            }
        }

        public AnalysisTests()
        {
            IActionManager undoRedo = new ActionManager<INotifyActionModel>();
            var service = new Stand(typeof(IExperimentService), (call, type) => type == typeof(IActionManager) ? undoRedo : null);
            var locator = new Locator { Service = service.GetTransparentProxy() };
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>
        /// A plate of the given wells in one row, answering what the analysis asks of a plate layout.
        /// </summary>
        private static IPlateProtocolModel Layout(List<IPlateProtocolWell> wells)
        {
            var noDyes = new Stand(typeof(IList<DyeInfo>), (call, type) => null);
            return (IPlateProtocolModel)new Stand(typeof(IPlateProtocolModel), (call, type) =>
            {
                switch (call.MethodName)
                {
                    case "get_Item":
                        return wells[(int)call.InArgs[0]];
                    case "get_WellCount":
                    case "get_ElementCount":
                    case "get_Width":
                        return wells.Count;
                    case "get_Height":
                        return 1;
                    case "get_OpticalPathCount":
                        return wells[0].ElementCount;
                    case "get_ReferenceDyeIndex":
                        return -1;
                    case "get_DefaultOpticalPathList":
                        return noDyes.GetTransparentProxy();
                    case "GetUniqueAssignedDyeNames":
                        return new HashSet<string>(wells.SelectMany(w => Enumerable.Range(0, w.ElementCount).Select(p => w[p].AssignedDyeName)).Where(d => d != null));
                    case "GetReplicateInfo":
                        var info = new ReplicateInfo();
                        for (int i = 0; i < wells.Count; i++)
                        {
                            if (!info.ContainsKey(wells[i].ReplicateIndex))
                            {
                                info.Add(wells[i].ReplicateIndex, new IntegerVector());
                            }
                            info[wells[i].ReplicateIndex].Add(i);
                        }
                        return info;
                }
                return null;
            }).GetTransparentProxy();
        }

        private static IPlateProtocolWell Well(QpcrWellType type, double quantity, params string[] targets)
        {
            IPlateProtocolWell well = PlateProtocolWell.DefaultGenerateAction();
            well.WellType = type;
            for (int path = 0; path < targets.Length; path++)
            {
                well[path].AssignedDyeName = targets[path];
            }
            well[0].InitialQuantity = quantity;
            return well;
        }

        /// <summary>
        /// Fluorescence 1000 plus 2^(cycle - rise) from the rise cycle on (capped below the 16-bit range).
        /// </summary>
        private static Func<int, double> Rising(int rise)
        {
            return cycle => 1000 + (cycle >= rise ? Math.Min(Math.Pow(2, cycle - rise), 60000) : 0);
        }

        /// <summary>
        /// One plate with a 40-cycle amplification segment (segment 0, plateau 1), every well selected, smoothing
        /// off and the analysis' threshold for FAM set by the user at 100; curves[well][path] is null for no data.
        /// </summary>
        private static MultiPlateRunScreenSetModel Run(ProtocolType protocol, List<IPlateProtocolWell> wells, params Func<int, double>[][] curves)
        {
            var plate = new SinglePlateRunScreenSetModel(new PlateSetupScreenModel(Layout(wells)), new ThermalProfileSetupScreenModel(),
                new PlateRunInstrumentData(), new AnalysisSettings(), null) { Name = "Plate 1" };
            plate.CurrentProtocolType = protocol;
            var amplification = new ThermalProfileProtocolSegment("Amplification", 40) { SegmentType = SegmentType.Amplification };
            amplification.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(30, 60.0, CollectionType.All));
            plate.ThermalProfileSetupScreenModel.AddSegment(0, amplification);
            IAnalysisCriteria criteria = plate.AnalysisScreenModel.AnalysisCriteria;
            criteria.UseSmoothing = false;
            criteria.SetSegmentData(0, 1, SegmentElement.Plateau);
            plate.AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, FAM) { ThresholdValue = 100, IsLocked = true });

            var element = new SegmentElementData();
            for (int w = 0; w < wells.Count; w++)
            {
                plate.PlateSetupScreenModel.ShallowPlateSelection[w] = true;
                var data = new WellData();
                for (int path = 0; path < curves[w].Length; path++)
                {
                    if (curves[w][path] == null)
                    {
                        continue;
                    }
                    var step = new StepData();
                    for (int cycle = 0; cycle < 40; cycle++)
                    {
                        step.FluorescentStepData[cycle] = new FluorescentData { FluorescentValue = (ushort)Math.Round(curves[w][path](cycle)) };
                    }
                    data.PathData[path] = new OpticPathData();
                    data.PathData[path].PlateauStepData[0] = step;
                }
                element.WellData[w] = data;
            }
            plate.PlateRunInstrumentData.SegmentDataList[0] = new SegmentData();
            plate.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData[1] = element;
            return new MultiPlateRunScreenSetModel(plate);
        }

        /// <summary>
        /// Keeps the user's baseline cycles 2 to 14 for every well and path instead of the adaptive ones.
        /// </summary>
        private static void FixBaseline(MultiPlateRunScreenSetModel run, int wellCount)
        {
            for (int w = 0; w < wellCount; w++)
            {
                for (int path = 0; path < 6; path++)
                {
                    run[0].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[w][path].IsFromAnalysisTemplate = true;
                }
            }
        }

        /// <summary>
        /// Makes the analysis as the program does for the plate's protocol, runs the well analysis and returns one result.
        /// </summary>
        private static T Analyse<T>(MultiPlateRunScreenSetModel run, Func<MultiPlateRunScreenSetModel, IPlateAnalysis> create, AnalysisResultType type)
        {
            IPlateAnalysis analysis = create(run);
            run.AnalysisModel.PlateAnalysis = analysis;
            typeof(WellAnalysisResult).GetMethod("ComputeFluorescenceResults", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult], null);
            return (T)analysis.AnalysisResults[type];
        }

        /// <summary>
        /// dR doubles each cycle from the rise (1, 2, 4 ...) and passes 100 between 64 and 128, so
        /// Ct = rise + 6 + log2(100 / 64) (a cycle index; the program shows it one higher).
        /// </summary>
        private static double Ct(int rise)
        {
            return rise + 6 + Math.Log(100.0 / 64, 2);
        }

        [Fact]
        public void AmplificationWithAThresholdGivesEachWellsCt()
        {
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, wells, new[] { Rising(18) }, new[] { Rising(21) });
            FixBaseline(run, 2);

            var threshold = Analyse<ThresholdAnalysisResult>(run, r => new FluorescentProbeAnalysis(r), AnalysisResultType.ThresholdAnalysisResult);

            Assert.Equal(Ct(18), threshold.ThresholdCycleResults[AnalysisTerm.dR][0, 0, 0], 6);
            Assert.Equal(Ct(21), threshold.ThresholdCycleResults[AnalysisTerm.dR][0, 1, 0], 6);
        }

        [Fact]
        public void StandardCurveGivesSlopeEfficiencyAndRSquared()
        {
            // Eight times the template rises three cycles earlier: a perfect doubling per cycle.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.STANDARD, 8000, FAM), Well(QpcrWellType.STANDARD, 1000, FAM), Well(QpcrWellType.STANDARD, 125, FAM) };
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, wells, new[] { Rising(16) }, new[] { Rising(19) }, new[] { Rising(22) });
            FixBaseline(run, 3);

            var standardCurve = Analyse<StandardCurveAnalysisResult>(run, r => new FluorescentProbeAnalysis(r), AnalysisResultType.StandardCurveAnalysisResult);

            StandardCurveResultData fit = standardCurve.StandardCurveResults.Values.SelectMany(l => l).First(r => r.ThresholdType == AnalysisTerm.dR).ResultData;
            Assert.Equal(-1 / Math.Log10(2), fit.Slope, 6);
            Assert.Equal(Ct(16) + Math.Log10(8000) / Math.Log10(2), fit.Intercept, 6);
            Assert.Equal(1.0, fit.Efficiency, 6);
            Assert.Equal(1.0, fit.Rsq, 6);
        }

        [Fact]
        public void ComparativeQuantitationGivesRelativeQuantities()
        {
            // Path 1 carries the normalizer REF. The unknown's target rises two cycles earlier than the calibrator's
            // at the same normalizer Ct: ddCt = -2, so with 100 % efficiency its quantity is 2^2 relative to it.
            const string REF = "REF";
            var calibrator = Well(QpcrWellType.CALIBRATOR, double.NaN, FAM, REF);
            var unknown = Well(QpcrWellType.UNKNOWN, double.NaN, FAM, REF);
            calibrator.NormalizerDyesIndexes[1] = 1;
            unknown.NormalizerDyesIndexes[1] = 1;
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, new List<IPlateProtocolWell> { calibrator, unknown },
                new[] { Rising(20), Rising(17) }, new[] { Rising(18), Rising(17) });
            FixBaseline(run, 2);
            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, REF) { ThresholdValue = 100, IsLocked = true });
            run[0].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies[FAM].Efficiency = 1;
            run[0].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies[REF].Efficiency = 1;

            var quantities = Analyse<RelativeQuantityAnalysisResult>(run, r => new ComparativeQuantitationAnalysis(r), AnalysisResultType.RelativeQuantityAnalysisResult);

            PlateDataSet<RQData> rq = quantities.RelativeQuantityResults[AnalysisTerm.dR][ResultType.RQC];
            Assert.Equal(1.0, rq[0, 0, 0].RQC, 9);
            Assert.Equal(4.0, rq[0, 1, 0].RQC, 9);
        }

        [Fact]
        public void AlleleDiscriminationCallsTheAllelesThatRise()
        {
            // Allele A on FAM, allele B on HEX: a well with both, one with A only, one with neither. An allele
            // discrimination plate calls each allele whose Ct lies before the last cycle.
            const string HEX = "HEX";
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX), Well(QpcrWellType.UNKNOWN, double.NaN, FAM, HEX) };
            Func<int, double> flat = Rising(40);
            MultiPlateRunScreenSetModel run = Run(ProtocolType.AlleleDiscrimination, wells, new[] { Rising(18), Rising(20) }, new[] { Rising(19), flat }, new[] { flat, flat });
            FixBaseline(run, 3);
            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, HEX) { ThresholdValue = 100, IsLocked = true });

            var calls = Analyse<FinalCallAnalysisResult>(run, r => new AlleleDiscriminationAnalysis(r), AnalysisResultType.FinalCallAnalysisResult);

            PlateDataSet<FinalCallResult> call = calls.FinalCallResults[AnalysisTerm.dR];
            Assert.Equal(new[] { FinalCallResult.Called, FinalCallResult.Called, FinalCallResult.Called, FinalCallResult.NotCalled, FinalCallResult.NotCalled, FinalCallResult.NotCalled },
                new[] { call[0, 0, 0], call[0, 0, 1], call[0, 1, 0], call[0, 1, 1], call[0, 2, 0], call[0, 2, 1] });
        }

        [Fact]
        public void MeltCurveGivesTheTmPeak()
        {
            // Fluorescence falls along a logistic centred at 75.25 °C, read every 0.5 °C from 60 °C. The steepest
            // fall is between 75.0 and 75.5; -dF/dT is placed at the upper temperature of each step.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, wells, new Func<int, double>[0]);
            var path = new OpticPathData();
            for (int i = 0; i < 60; i++)
            {
                double temperature = 60 + 0.5 * i;
                path.RampMeltStepData[i] = new StepData();
                path.RampMeltStepData[i].FluorescentStepData[0] = new FluorescentData { Temperature = temperature, FluorescentValue = (ushort)Math.Round(1000 + 20000 / (1 + Math.Exp(temperature - 75.25))) };
            }
            var element = new SegmentElementData();
            element.WellData[0] = new WellData();
            element.WellData[0].PathData[0] = path;
            run[0].PlateRunInstrumentData.SegmentDataList[1] = new SegmentData();
            run[0].PlateRunInstrumentData.SegmentDataList[1].SegmentElementData[0] = element;
            run[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(1, 0, SegmentElement.Ramp);

            var melt = Analyse<MeltCurveAnalysisResult>(run, r => new DsDnaBindingDyeAnalysis(r), AnalysisResultType.MeltCurveAnalysisResult);
            melt.ApplySmoothing = false;
            melt.ComputeAnalysisResult(false);

            // Products come tallest first; the rounding of the flat tail may add small ones after it.
            Assert.Equal(75.5, melt.RDash.GetTmProducts(0, 0, 0)[0]);
        }

        [Fact]
        public void BaselineCorrectionTakesTheFittedLineOff()
        {
            // A drift of 5 per cycle under the signal: the line fitted over cycles 2 to 14 is taken off every cycle.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, wells, new Func<int, double>[] { c => Rising(18)(c) + 5 * c });
            FixBaseline(run, 1);

            var well = Analyse<WellAnalysisResult>(run, r => new FluorescentProbeAnalysis(r), AnalysisResultType.WellAnalysisResult);

            Assert.Equal(Enumerable.Range(0, 40).Select(c => Rising(18)(c) - 1000), well.DRValues[0, 0, 0].Data.Data.Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void TheAdaptiveBaselineOfAWellThatDoesNotRiseRunsToTheLastCycle()
        {
            // Without user cycles the baseline follows the adaptive one; a curve with noise but no rise has no end
            // before the last cycle.
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, wells, new Func<int, double>[] { c => 1000 + (c * 7919) % 11 });

            Analyse<WellAnalysisResult>(run, r => new FluorescentProbeAnalysis(r), AnalysisResultType.WellAnalysisResult);

            BaselineCorrectionData baseline = (BaselineCorrectionData)run[0].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[0][0];
            Assert.Equal(39, baseline.AdaptiveEndCycle);
            Assert.Equal(new[] { baseline.AdaptiveStartCycle, 39 }, new[] { baseline.StartCycle, baseline.EndCycle });
        }

        [Fact]
        public void AWellWithoutACurveHasNoCt()
        {
            var wells = new List<IPlateProtocolWell> { Well(QpcrWellType.UNKNOWN, double.NaN, FAM), Well(QpcrWellType.UNKNOWN, double.NaN, FAM) };
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, wells, new[] { Rising(18) }, new Func<int, double>[] { null });
            FixBaseline(run, 2);

            var threshold = Analyse<ThresholdAnalysisResult>(run, r => new FluorescentProbeAnalysis(r), AnalysisResultType.ThresholdAnalysisResult);

            Assert.Null(((WellAnalysisResult)run.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult]).RValues[0, 1, 0]);
            Assert.True(double.IsNaN(threshold.ThresholdCycleResults[AnalysisTerm.dR][0, 1, 0]));
        }

        [Fact]
        public void TheReplicateCtBoundsComeFromItsSelectedWellsWhenItsFirstWellIsDeselected()
        {
            // The unknowns A2 and A3 form one replicate; A2 is taken out of the analysis. With replicate averaging on,
            // the replicate's mean plus and minus sigma Ct come from A3 alone: its own Ct (shown one higher).
            const string REF = "REF";
            var calibrator = Well(QpcrWellType.CALIBRATOR, double.NaN, FAM, REF);
            var first = Well(QpcrWellType.UNKNOWN, double.NaN, FAM, REF);
            var second = Well(QpcrWellType.UNKNOWN, double.NaN, FAM, REF);
            foreach (IPlateProtocolWell well in new[] { calibrator, first, second })
            {
                well.NormalizerDyesIndexes[1] = 1;
            }
            first.ReplicateIndex = 1;
            second.ReplicateIndex = 1;
            MultiPlateRunScreenSetModel run = Run(ProtocolType.ComparativeQuantitation, new List<IPlateProtocolWell> { calibrator, first, second },
                new[] { Rising(20), Rising(17) }, new[] { Rising(18), Rising(17) }, new[] { Rising(18), Rising(17) });
            FixBaseline(run, 3);
            run[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, REF) { ThresholdValue = 100, IsLocked = true });
            run[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates = true;
            run[0].PlateSetupScreenModel.ShallowPlateSelection[1] = false;

            var quantities = Analyse<RelativeQuantityAnalysisResult>(run, r => new ComparativeQuantitationAnalysis(r), AnalysisResultType.RelativeQuantityAnalysisResult);

            Assert.Equal(Ct(18) + 1, quantities.MeanPlusSigmaCtValues[0][AnalysisTerm.dR][FAM][1], 6);
            Assert.Equal(Ct(18) + 1, quantities.MeanMinusSigmaCtValues[0][AnalysisTerm.dR][FAM][1], 6);
        }

        [Fact]
        public void PeakInterpolatedTmsStayWithTheirPlateWhenTwoPlatesShareAWell()
        {
            // Well A1, path 0 on two plates: the melt derivative 10 - (T - Tm)^2 read every 0.5 degrees from 70, with
            // Tm 75.3 on plate 1 and 76.3 on plate 2. Peak interpolation finds each vertex from its own plate's curve.
            var curves = new MeltCurveAnalysisResultDataCollection();
            var tms = new[] { 75.3, 76.3 };
            for (int plate = 0; plate < tms.Length; plate++)
            {
                var points = new Dictionary<int, CycleDataPoint>();
                for (int i = 0; i < 20; i++)
                {
                    double temperature = 70 + 0.5 * i;
                    points[i] = new CycleDataPoint { Temperature = temperature, Fluorescence = 10 - (temperature - tms[plate]) * (temperature - tms[plate]) };
                }
                curves.Set(new DissociationPlotsAnalysisData { AssignedDyeName = FAM, PlateIndex = plate, WellIndex = 0, PathIndex = 0, CycleData = points });
            }

            curves.ComputeMeltingTemperatures(0, 0, 0, true);

            Assert.Equal(75.3, curves.GetTmProducts(0, 0, 0)[0], 9);
            Assert.Equal(76.3, curves.GetTmProducts(1, 0, 0)[0], 9);
        }
    }
}
