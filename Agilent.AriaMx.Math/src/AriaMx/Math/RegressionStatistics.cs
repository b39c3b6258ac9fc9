using System;
using System.Linq;

namespace Agilent.AriaMx.Math
{
    /// <summary>
    /// This class calculate relevant statistics for data that must be fit to a line.
    /// This type of class is needed when data must be fit to a curve to extrapolate backwards
    /// to the threshold cycle.  This is especially desirable when the threshold cycle falls
    /// outside exponential growth region.
    /// </summary>
    public class RegressionStatistics
    {
        /// <summary>
        /// Unset statistics stay NaN so they propagate instead of reading as 0; Intercept and N are
        /// not reset and start at 0.
        /// </summary>
        public RegressionStatistics()
        {
            Slope = double.NaN;
            Rsq = double.NaN;
            SumX = double.NaN;
            SumXSquared = double.NaN;
            SumY = double.NaN;
            SumYSquared = double.NaN;
            SumXY = double.NaN;
            MeanX = double.NaN;
            MeanY = double.NaN;
            Sxx = double.NaN;
            Syy = double.NaN;
            Sxy = double.NaN;
            StandardError = double.NaN;
        }

        /// <summary>
        /// Slope of the line derived from simple linear regression.
        /// </summary>
        public double Slope { get; set; }

        /// <summary>
        /// Intercept of the line derived from simple linear regression.
        /// </summary>
        public double Intercept { get; set; }

        /// <summary>
        /// Coefficient of the regression function.
        /// </summary>
        public double Rsq { get; set; }

        /// <summary>
        /// Number of points used to derive the regression function.
        /// </summary>
        public int N { get; set; }

        /// <summary>
        /// Sum of the x values.
        /// </summary>
        public double SumX { get; set; }

        /// <summary>
        /// Sum of the x values squared.
        /// </summary>
        public double SumXSquared { get; set; }

        /// <summary>
        /// Sum of the Y values.
        /// </summary>
        public double SumY { get; set; }

        /// <summary>
        /// Sum of the Y values squared.
        /// </summary>
        public double SumYSquared { get; set; }

        /// <summary>
        /// Sum of the products of the X and Y values.
        /// </summary>
        public double SumXY { get; set; }

        /// <summary>
        /// MeanX  of the X values.
        /// </summary>
        public double MeanX { get; set; }

        /// <summary>
        /// MeanY of the Y values.
        /// </summary>
        public double MeanY { get; set; }

        /// <summary>
        /// The sum of X squared deviations.
        /// </summary>
        public double Sxx { get; set; }

        /// <summary>
        /// The sum of Y squared deviations.
        /// </summary>
        public double Syy { get; set; }

        /// <summary>
        /// The sum of the product of the deviations.
        /// </summary>
        public double Sxy { get; set; }

        /// <summary>
        /// The verticle distance(measured in the Y direction) that
        /// a data point is from the linear regression function. 
        /// </summary>
        public double StandardError { get; set; }

        //  The number of independent pieces of information that go into the estimate
        // of a parameter.
        public int DegreesOfFreedom
        {
            get
            {
                // This is calculated as N-2.  The -2 is because we are estimating two parameters
                // from the data.  In this case we need to estimate the slop and intercept.

                int degreesOfFreedom = this.N - 2;

                // With fewer than three points no residual freedom remains, so N of 0, 1 or 2
                // throws from this getter.
                if (degreesOfFreedom < 1)
                {
                    throw new ArgumentOutOfRangeException("Degree of Freedom must greater than 0.");
                }

                return degreesOfFreedom;
            }
        }

        /// <summary>
        /// Calculates the efficiency of the amplification.
        /// The computed value is a fraction and can  be multiplied by 100 to get a percentage.
        /// The value can be less than 0 or greater than 1 mathematically, but biologically it
        /// should be close to 1.
        ///</summary>
        public double Efficiency
        {
            get
            {
                try
                {
                    // A flat slope would give -1/0 and an infinite power; NaN is returned instead.
                    if (Slope == 0)
                    {
                        return double.NaN;
                    }

                    var arguments = Environment.GetCommandLineArgs();
                    // When the process was started with this switch, the slope is rounded to three
                    // decimals first, so results match a comparison run to that precision.
                    if (arguments.Contains("/MxProCompare", StringComparer.OrdinalIgnoreCase))
                    {
                        return System.Math.Pow(10, -1.0 / System.Math.Round(Slope, 3)) - 1;
                    }

                    // E = 10^(-1/slope) - 1; a slope of -3.3219 gives 10^0.30103 - 1, about 1.0,
                    // i.e. 100 % doubling per cycle.
                    return System.Math.Pow(10, -1.0 / Slope) - 1;
                }
                catch
                {
                    // Any failure, including reading the command line, is reported as NaN rather
                    // than thrown to the caller.
                    return double.NaN;
                }
            }
        }
    }
}
