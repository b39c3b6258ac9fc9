/*
 * These tests exercise the qPCR analysis math: the threshold from control-well noise, Ct where a
 * baseline-corrected curve crosses it, adaptive baseline limits, moving averages, relative
 * quantity, standard-curve regression, a Savitzky-Golay melt derivative, t-test probability and
 * standard deviation. Curve builds per-cycle vectors from index 0, usually a drifting line plus
 * the logistic Sigmoid. WithAnalysisSettings swaps the global AriaMxConfigurationManager for one
 * holding the baseline settings. ErrorCollector gathers errors reported through ErrorManager. Both
 * the settings swap and the error logging are undone in finally blocks, so other tests see the
 * state unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Math.Math;
using Agilent.AriaMx.Math.Qpcr;
using Xunit;

namespace Program.Tests
{
    public class MathTests
    {
        /// <summary>
        /// Plateau 1000 reached around cycle index c0 with slope s: crosses the level T at
        /// c0 - s * ln(1000 / T - 1).
        /// </summary>
        private static double Sigmoid(int c, double c0, double s)
        {
            // Worked value: with c0 25 and s 1.5, c = 25 gives 500 and c = 28 gives 1000 / (1 +
            // e^-2), about 880.8.
            return 1000.0 / (1.0 + Math.Exp(-(c - c0) / s));
        }

        private static DoubleVector Curve(int length, Func<int, double> value)
        {
            // Index c is the zero-based cycle index, and the vector ends up with exactly length
            // values.
            var vector = new DoubleVector();
            for (int c = 0; c < length; c++)
            {
                vector.Add(value(c));
            }
            return vector;
        }

        /// <summary>
        /// Runs the action with AriaMxConfigurationManager.Current on a temporary .config holding
        /// the analysis settings at their usual values, and restores the manager afterwards.
        /// </summary>
        private static void WithAnalysisSettings(System.Action action)
        {
            // A fresh random name per call keeps separate runs from sharing one file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            // MinFluorescencePoints 6 and MinStartCycle 1 also fix the expected results of the
            // too-few-points test.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"MinFluorescencePoints\" value=\"6\" /><add key=\"MinStartCycle\" value=\"1\" />" +
                "<add key=\"SecondDerivativeThreshold\" value=\"0.22\" /></appSettings></configuration>");
            // Saved first so the finally block can put it back; otherwise later tests would read
            // settings from a deleted file.
            AriaMxConfigurationManager saved = AriaMxConfigurationManager.Current;
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            try
            {
                action();
            }
            finally
            {
                AriaMxConfigurationManager.Current = saved;
                File.Delete(path);
            }
        }

        private class ErrorCollector : IAnalysisErrorHandler
        {
            /// <summary>
            /// Errors are appended in the order they are reported.
            /// </summary>
            public readonly List<IApplicationError> Errors = new List<IApplicationError>();

            public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
            {
                Errors.Add(e.Error);
            }
        }

        [Fact]
        public void ThresholdFromControlWellsAndCtOfABaselineCorrectedCurve()
        {
            // Control wells: +-10 around zero over cycles 3..12, so sigma = 10 * sqrt(20 / 19).
            var controls = new IDoubleVector[]
            {
                Curve(40, c => c >= 2 && c <= 11 ? (c % 2 == 0 ? 10.0 : -10.0) : 0.0),
                Curve(40, c => c >= 2 && c <= 11 ? (c % 2 == 0 ? -10.0 : 10.0) : 0.0)
            };
            // Cycles 3 to 12 are indexes 2 to 11, so each well has ten readings of plus or minus
            // 10. Pooled, those are 20 values with sample variance 2000 / 19, and 10 times that
            // sigma is about 102.6.
            double threshold = ThresholdFluorescenceCalculator.CalculateThresholdFluorescence(controls, 3, 12, 10.0);
            Assert.Equal(100.0 * Math.Sqrt(20.0 / 19.0), threshold, 1e-4);

            // Sample well: a drifting baseline 500 + 3c under the sigmoid, removed from cycles 2..11.
            DoubleVector raw = Curve(40, c => 500 + 3 * c + Sigmoid(c, 25, 1.5));
            var deltaR = new DoubleVector();
            // The baseline fit over cycles 2 to 11 takes out the 500 + 3c drift. The sigmoid is
            // under 0.1 there, so deltaR is close to the bare sigmoid.
            FluorescenceCalculator.ComputeDeltaFluorescenceValues(raw, 2, 11, deltaR);

            // With threshold 102.6 the crossing is 25 - 1.5 ln(8.75), about 21.75. The 0.02
            // tolerance leaves room for interpolating between cycles.
            double ct = ThresholdCycleCalculator.ComputeCt(threshold, deltaR, 11);
            Assert.Equal(25 - 1.5 * Math.Log(1000.0 / threshold - 1), ct, 0.02);
        }

        [Fact]
        public void CtIsNaNWhenTheCurveNeverCrossesOrIsShorterThanTheBaseline()
        {
            DoubleVector flat = Curve(40, c => 5.0);
            // A flat 5 never reaches 100.
            Assert.True(double.IsNaN(ThresholdCycleCalculator.ComputeCt(100.0, flat, 11)));

            DoubleVector shortCurve = Curve(8, c => Sigmoid(c, 4, 1));
            // This curve does pass 100 between indexes 1 (47) and 2 (119), yet NaN is expected
            // because its 8 points are fewer than the 11 given.
            Assert.True(double.IsNaN(ThresholdCycleCalculator.ComputeCt(100.0, shortCurve, 11)));
        }

        [Fact]
        public void ThresholdOverCyclesPastTheCurveIsReportedAndGivesNaN()
        {
            var controls = new IDoubleVector[] { Curve(40, c => c % 2 == 0 ? 1.0 : -1.0) };
            var collector = new ErrorCollector();
            // The finally block stops logging, so a failed assertion never leaves the collector
            // registered.
            ErrorManager.StartLogging(collector);
            try
            {
                // End cycle 45 lies past the 40-point curve.
                Assert.True(double.IsNaN(ThresholdFluorescenceCalculator.CalculateThresholdFluorescence(controls, 3, 45, 10.0)));
            }
            finally
            {
                ErrorManager.StopLogging(collector);
            }

            // Exactly one error is expected, and it names the endCycle argument.
            ArgumentError error = Assert.IsType<ArgumentError>(Assert.Single(collector.Errors));
            Assert.Equal("endCycle", error.ArgumentName);
        }

        [Fact]
        public void AdaptiveBaselineEndsWhereTheCurveStartsToBend()
        {
            WithAnalysisSettings(() =>
            {
                // The curvature of the sigmoid (c0 25, slope 3) falls to 22 % of its peak at
                // about 25 - 3.77 * 3 = 13.7, so the baseline ends at cycle index 13.
                DoubleVector raw = Curve(40, c => 500 + 3 * c + Sigmoid(c, 25, 3));
                // The helper is null when the curve has too few points; see the five-point test.
                DerivativeHelper helper = FluorescenceCalculator.GetDerivativeHelper(raw);
                Assert.NotNull(helper);

                int endCycle = FluorescenceCalculator.ComputeAdaptiveEndCycle(raw, helper);
                Assert.Equal(13, endCycle);
            });
        }

        [Fact]
        public void MovingAverageTakesEveryWindowFromTheUnsmoothedValues()
        {
            // One spike of 9 at cycle index 6: a 3-point average spreads it as 3 over indexes 5 to 7 only.
            DoubleVector data = Curve(12, c => c == 6 ? 9.0 : 0.0);
            // Smoothing is in place, yet each window must read the original values. If index 5's
            // smoothed 3 were reused, index 6 would become (3 + 9 + 0) / 3 = 4 instead of 3.
            FluorescenceCalculator.CalculateMovingAverageWithCurveFitting(data, 3);

            // Rounding to 9 places absorbs floating-point error in the averages.
            Assert.Equal(new[] { 0.0, 0, 0, 0, 0, 3, 3, 3, 0, 0, 0, 0 }, data.Data.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void TooFewPointsGiveNoDerivativesAndTheDefaultBaseline()
        {
            WithAnalysisSettings(() =>
            {
                // Five points are one fewer than MinFluorescencePoints (6).
                DoubleVector raw = Curve(5, c => 500 + 3 * c);
                Assert.Null(FluorescenceCalculator.GetDerivativeHelper(raw));
                // With no helper the expected end is 4, here the last index of the five points.
                Assert.Equal(4, FluorescenceCalculator.ComputeAdaptiveEndCycle(raw, null));
                // The expected start of 1 equals the MinStartCycle setting.
                Assert.Equal(1, FluorescenceCalculator.ComputeAdaptiveStartCycle(raw, 4, 1.0));
            });
        }

        [Fact]
        public void RelativeQuantityFollowsTheCtDifference()
        {
            // Efficiency 0.9: each cycle multiplies by 1.9, and the gene of interest comes 3.5
            // cycles after the normalizer.
            double rq = RelativeQuantityCalculator.ComputeRelativeQuantity(24.5, 0.9, 21.0, 0.9);
            // 1.9^3.5 is about 9.45, so rq is about 0.106.
            Assert.Equal(Math.Pow(1.9, -3.5), rq, 10);
        }

        [Fact]
        public void StandardCurveOfPerfectDoublingHasEfficiencyOne()
        {
            var quantities = new DoubleVector();
            var cts = new DoubleVector();
            foreach (double q in new[] { 10.0, 100.0, 1000.0, 10000.0, 100000.0 })
            {
                quantities.Add(q);
                // Each tenfold step in quantity lowers Ct by log2 10, about 3.32.
                cts.Add(38.0 - Math.Log(q, 2));
            }

            // Raw quantities go in, but the expected slope of -1 / log10 2 shows the fit is
            // against log10 of the quantity. The intercept 38 is at quantity 1, and the efficiency
            // is 10^(-1/slope) - 1 = 2 - 1 = 1.
            RegressionStatistics statistics = new LinearRegression(quantities, cts).Statistics;
            Assert.Equal(-1.0 / Math.Log10(2), statistics.Slope, 9);
            Assert.Equal(38.0, statistics.Intercept, 9);
            Assert.Equal(1.0, statistics.Rsq, 9);
            Assert.Equal(1.0, statistics.Efficiency, 9);
        }

        [Fact]
        public void MeltCurveDerivativeOfAQuadraticIsExactToTheEnds()
        {
            // F(T) = 1000 - 2 (T - 70)^2 at T = 60, 60.5, ...; the melt curve shows -dF/dT = 4 (T - 70).
            DoubleVector fluorescence = Curve(30, i => 1000 - 2 * Math.Pow(60 + 0.5 * i - 70, 2));
            // A seven-point filter fits a quadratic exactly, so every point must match, including
            // the three at each end. For example, index 0 (T 60) gives -40 and index 29 (T 74.5)
            // gives 18.
            IDoubleVector derivative = new SavitskyGolaySmoothing().Smooth(fluorescence, SmoothingDataType.Derivative,
                SavitskyGolayFilter.SevenPoints, -1, 0.5);

            Assert.Equal(30, derivative.Length);
            for (int i = 0; i < 30; i++)
            {
                Assert.Equal(4 * (60 + 0.5 * i - 70), derivative[i], 9);
            }
        }

        [Fact]
        public void TwoSampleTTestGivesTheTwoTailedProbability()
        {
            // Means 3 and 5, pooled variance 2.5: t = -2 with 8 degrees of freedom, p = 0.080516.
            double p = ProbabilityCalculator.GetProbability(Curve(5, i => i + 1), Curve(5, i => i + 3));
            Assert.Equal(0.080516, p, 5);

            // 150 values each, means 75.5 and 85.5: t = -1.9934 with 298 degrees of freedom.
            p = ProbabilityCalculator.GetProbability(Curve(150, i => i + 1), Curve(150, i => i + 11));
            Assert.Equal(0.047133, p, 5);
        }

        [Fact]
        public void StandardDeviationKeepsFractionsOfTheReadings()
        {
            var standardDeviation = new StandardDeviation();
            // The 0.4 readings must come back as 0.4 to ten places, not rounded to whole numbers.
            Assert.Equal(0.4, standardDeviation.Average(new[] { 0.4, 0.4, 0.4 }), 10);
            // Mean 1.5, squared deviations summing to 0.5, divided by n - 1 = 1, so sigma is
            // sqrt(0.5).
            Assert.Equal(Math.Sqrt(0.5), standardDeviation.Sigma(new[] { 1.0, 2.0 }), 10);
        }
    }
}
