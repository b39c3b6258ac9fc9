/*
 * Fits a straight line of Y against the base-10 logarithm of X and keeps the sums, means, standard
 * error and R² in a RegressionStatistics object. The constructor converts X to log10 and then runs
 * Calculate, so every statistic is ready once the object exists and nothing recomputes it later.
 * ComputeY evaluates the fitted line. ComputeConfidenceIntervalPlotValues combines the stored
 * slope, means, Sxx and standard error with ComputeK and ComputeTDistribution to build lower and
 * upper curves mapped back to linear X. GetTwoTailProbability turns a percent confidence level
 * into the two-tailed probability those helpers take.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Math
{
    public class LinearRegression
    {
        public LinearRegression(IDoubleVector xSeries, IDoubleVector ySeries)
        {
            // Equal lengths are required because later loops index the log X values and the Y
            // values by the same position.
            AssertOps.AssertEqual(xSeries.Length, ySeries.Length);
            Statistics = new RegressionStatistics();
            XValues = xSeries;
            YValues = ySeries;
            XValuesLog10 = new DoubleVector();
            // Each X goes through Math.Log10, so zero becomes negative infinity and a negative
            // value becomes NaN; XValues itself is not changed.
            foreach (double t in XValues)
            {
                XValuesLog10.Add(System.Math.Log10(t));
            }

            Calculate();
        }

        public RegressionStatistics Statistics { get; private set; }

        public IDoubleVector XValues { get; private set; }

        private IDoubleVector XValuesLog10 { get; set; }

        public IDoubleVector YValues { get; private set; }

        private void Calculate()
        {
            double slope;
            double intercept;
            // Both the fit and the sums use log10 X, so the slope is the change in Y per tenfold
            // change in X.
            IReadableDoubleVectorOps.CalculateStraightLineFit(XValuesLog10, YValues, out slope, out intercept);

            int n;
            double sumx;
            double sumx2;
            double sumy;
            double sumy2;
            double sumxy;

            IReadableDoubleVectorOps.CalculateSums(XValuesLog10, YValues, out n, out sumx, out sumx2, out sumy, out sumy2, out sumxy);

            Statistics.Slope = slope;
            Statistics.Intercept = intercept;
            Statistics.N = n;
            Statistics.SumX = sumx;
            Statistics.SumXSquared = sumx2;
            Statistics.SumY = sumy;
            Statistics.SumYSquared = sumy2;
            Statistics.SumXY = sumxy;

            double fN = n;

            // With no counted points, the sums and the fit are stored but the means, S terms,
            // standard error and R² are left as they were.
            if (n <= 0)
            {
                return;
            }

            Statistics.MeanX = sumx / n;
            Statistics.MeanY = sumy / n;
            // Sxx, Syy and Sxy are the corrected sums of squares and products; for log X values 1,
            // 2 and 3, SumX is 6 and SumXSquared is 14, so Sxx = 14 − 36/3 = 2.
            Statistics.Sxx = Statistics.SumXSquared - Statistics.SumX * Statistics.SumX / fN;
            Statistics.Syy = Statistics.SumYSquared - Statistics.SumY * Statistics.SumY / fN;
            Statistics.Sxy = Statistics.SumXY - Statistics.SumX * Statistics.SumY / fN;
            // Standard error needs more than two points and a positive Sxx, otherwise it is NaN,
            // and that NaN carries into any confidence curve built from it.
            Statistics.StandardError = ((n > 2) && (Statistics.Sxx > 0))
                ? System.Math.Sqrt((Statistics.Syy - Statistics.Sxy * Statistics.Sxy / Statistics.Sxx) / Statistics.DegreesOfFreedom)
                : double.NaN;
            Statistics.Rsq = ComputeRSquared();
        }

        private double ComputeRSquared()
        {
            double rsq;
            // r comes from the raw sums scaled by N, not from the corrected S terms; with one
            // point, or with all X or all Y equal, a denominator is zero and R² is NaN.
            if (Statistics.N > 1)
            {
                double num = Statistics.N * Statistics.SumXY - Statistics.SumX * Statistics.SumY;
                double den1 = Statistics.N * Statistics.SumXSquared - Statistics.SumX * Statistics.SumX;
                double den2 = Statistics.N * Statistics.SumYSquared - Statistics.SumY * Statistics.SumY;
                if (den1 * den2 > 0)
                {
                    double den = System.Math.Sqrt(den1 * den2);
                    double r = num / den;
                    rsq = r * r;
                }
                else
                {
                    rsq = double.NaN;
                }
            }
            else
            {
                rsq = double.NaN;
            }
            return rsq;
        }

        /// <summary>
        /// The line was fitted against log10 X, so x must already be a log10 value; with slope −3.3
        /// and intercept 40, x = 2 gives 33.4.
        /// </summary>
        public double ComputeY(double x)
        {
            try
            {
                return Statistics.Intercept + (Statistics.Slope * x);
            }
            catch
            {
                return double.NaN;
            }
        }

        private const int MAX_INTERMEDIATE_POINTS = 50;

        public void ComputeConfidenceIntervalPlotValues(double confidenceLevel, ref List<PointF> lowerConfidence, ref List<PointF> upperConfidence)
        {
            // Both lists are reset to null first, so callers get null rather than an empty list
            // when there are three or fewer points.
            lowerConfidence = null;
            upperConfidence = null;

            double n = Statistics.N;
            if (n <= 3)
            {
                return;
            }

            lowerConfidence = new List<PointF>();
            upperConfidence = new List<PointF>();

            double minx = double.MinValue;
            double maxx = 0;

            List<double> temp = new List<double>();

            // Only positions where neither Y nor log X is NaN set the X range; if none remain, Min
            // throws InvalidOperationException.
            for (int k = 0; k < YValues.Data.Count; k++)
            {
                if ((!double.IsNaN(YValues[k])) && (!double.IsNaN(XValuesLog10[k])))
                {
                    temp.Add(XValuesLog10[k]);
                }
            }

            minx = temp.Min();
            maxx = temp.Max();

            double k1 = ComputeK(confidenceLevel);
            double tt = ComputeTDistribution(GetTwoTailProbability(confidenceLevel), Statistics.DegreesOfFreedom);
            // Fifty points are spaced evenly over 49 steps, so the last point lands on maxx.
            double deltaX = (maxx - minx) / (MAX_INTERMEDIATE_POINTS - 1);

            double tempx = minx;

            double b = Statistics.Intercept;
            double m = Statistics.Slope;
            double xbar = Statistics.MeanX;
            double ybar = Statistics.MeanY;
            double sxx = Statistics.Sxx;
            double sYx = Statistics.StandardError;

            for (int kp = 0; kp < MAX_INTERMEDIATE_POINTS; kp++)
            {
                double y_hat = b + m * tempx;
                // Each step evaluates the line at tempx and then solves back for a log X centre
                // and a half-width e from k1, t and the standard error; 10 raised to centre ∓ e
                // gives the linear-X lower and upper points, each paired with y_hat + 1 as Y.
                double int_val = xbar + m * (y_hat - ybar) / k1;

                double temp1 = tt / k1 * sYx;
                double temp2 = System.Math.Sqrt((System.Math.Pow((y_hat - ybar), 2) / sxx) + k1 * (1 + (1 / n)));
                double e = temp1 * temp2;

                lowerConfidence.Add(new PointF((float)(System.Math.Pow(10, int_val - e)), (float)y_hat + 1));
                upperConfidence.Add(new PointF((float)(System.Math.Pow(10, int_val + e)), (float)y_hat + 1));
                tempx += deltaX;
            }
        }

        // Compute K1
        private double ComputeK(double confidenceLevel)
        {
            try
            {
                // k1 is the slope squared minus (t × standard error)² / Sxx; it is 0 when degrees
                // of freedom are not positive or when the computation throws, and a zero k1 makes
                // the divisions in the curve loop infinite or NaN.
                int dof = Statistics.DegreesOfFreedom;
                if (dof <= 0)
                {
                    return 0;
                }
                double m = Statistics.Slope;
                double sYx = Statistics.StandardError;
                double tDistribVal = ComputeTDistribution(GetTwoTailProbability(confidenceLevel), dof);
                return System.Math.Pow(m, 2) - System.Math.Pow(tDistribVal * sYx, 2) / (Statistics.Sxx);
            }
            catch
            {
                return 0;
            }
        }

        public static double ComputeTDistribution(double twoTailedInterval, int degreesOfFreedom)
        {
            // A non-positive probability or non-positive degrees of freedom returns 0 instead of a
            // t value.
            if ((twoTailedInterval <= 0) || (degreesOfFreedom <= 0))
            {
                return 0;
            }

            double n = degreesOfFreedom;
            double p = twoTailedInterval / 2;

            // At 95% confidence the probability is 0.05 and p is 0.025, so t = sqrt(ln(1/p²)) ≈
            // 2.716, and the rational expression below brings z to about 1.96.
            double t = System.Math.Sqrt(System.Math.Log(1 / System.Math.Pow(p, 2)));
            double a = 2.515517 + (0.802853 * t) + (0.010328 * System.Math.Pow(t, 2));
            double b = 1 + (1.432788 * t) + (0.189269 * System.Math.Pow(t, 2)) + (0.001308 * System.Math.Pow(t, 3));

            double z = t - (a / b);

            // g1 to g4 shift the normal quantile z toward the t quantile by a series in 1/n, so
            // the shift shrinks as degrees of freedom grow.
            double g1 = 0.25 * (System.Math.Pow(z, 3) + z);
            double g2 = (1.0 / 96.0) * ((5 * System.Math.Pow(z, 5)) + (16 * System.Math.Pow(z, 3)) + (3 * z));
            double g3 = (1.0 / 384.0) * ((3 * System.Math.Pow(z, 7)) + (19 * System.Math.Pow(z, 5)) + (17 * System.Math.Pow(z, 3)) - (15 * z));
            double g4 = (1.0 / 92160.0) * ((79 * System.Math.Pow(z, 9)) + (776 * System.Math.Pow(z, 7)) + (1482 * System.Math.Pow(z, 5)) - (1920 * System.Math.Pow(z, 3)) - (945 * z));

            return z + (g1 / n) + (g2 / System.Math.Pow(n, 2)) + (g3 / System.Math.Pow(n, 3)) + (g4 / System.Math.Pow(n, 4));
        }

        private static double GetTwoTailProbability(double confidenceLevel)
        {
            // Confidence is given as a percent: 95 gives 0.05 and 99 gives 0.01.
            return 1.0 - confidenceLevel / 100.0;
        }
    }
}
