using System;

namespace Agilent.AriaMx.Math.Math
{
    public static class Beta
    {
        /// <summary>
        /// Caculates the Log of the Beta function Beta(m, n) using the Gamma function
        /// Beta function B(m, n) = ( (m-1)! * (n-1)!) / ( (m+n-1)! )
        ///
        /// </summary>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        private static double LnBeta(double m, double n)
        {

            // Beta(m, n) = Gamma(m) * Gamma(n) / Gamma(m + n), taken in logs.
            return Gamma.LogGamma(m)
                + Gamma.LogGamma(n) - Gamma.LogGamma(m + n);
        }


        private static double GetBeta(double m, double n)
        {
            return System.Math.Exp(LnBeta(m, n));
        }
        /// <summary>
        /// This function and its dependent functions computes the incomplete beta
        /// function using continued fractions.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private static double IncompleteBetaContinuedFraction(double a, double b, double x)
        {
            // The continued fraction is cut at a fixed depth of 100 terms and is evaluated with no
            // convergence test.
            int iter = 100;
            double[] cf = new double[iter];
            cf[0] = 1;

            for (int i = 1; i < iter; i++)
            {
                // Odd terms are d(2k+1) = -(a+k)(a+b+k)x / ((a+2k)(a+2k+1)) with k = (i-1)/2; for
                // example i = 1 gives -(a+b)x/(a+1).
                if (i % 2 != 0) // odd
                {
                    double holder = (i - 1) / 2.0;
                    cf[i] = (-1) * x * ((a + holder) * (a + b + holder)) /

                        ((a + 2 * holder) * (a + 2 * holder + 1));
                }
                else //even
                {
                    // Even terms are d(2k) = k(b-k)x / ((a+2k-1)(a+2k)) with k = i/2.
                    double m = i / 2.0;
                    cf[i] = x * (m * (b - m)) / ((a + 2 * m - 1) * (a + 2 * m));
                }
            }

            double sum = 0;

            // Folds the fraction from the deepest term back to cf[0] = 1, so the result is
            // 1/(1+d1/(1+d2/...)).
            for (int i = iter - 1; i >= 0; i--)
            {
                sum = cf[i] / (1 + sum);
            }
            return sum;
        }

        public static double IncompleteBeta(double a, double b, double x)
        {
            double incBeta = 0;
            // constraints for x, a, b.
            if (a > 0 && b > 0 && x >= 0 && x <= 1)
            {
                // The fraction converges quickly below (a+1)/(a+b+2); above it the symmetry
                // I_x(a,b) = 1 - I_(1-x)(b,a) is used with the arguments swapped.
                double bt = (a + 1) / (a + b + 2);
                double beta = GetBeta(a, b);
                double cur = (System.Math.Pow(x, a) * System.Math.Pow((1 - x), b)) / beta;


                if (x <= bt) //check to see if x is less than bt.
                {
                    double cf = IncompleteBetaContinuedFraction(a, b, x);

                    incBeta = (cur / a) * cf;
                }
                else //switch to alt equation, check to see if x was greater than bt
                {
                    double cf = IncompleteBetaContinuedFraction(b, a, (1 - x));
                    incBeta = 1 - (cur / b) * cf;
                }
            }
            return incBeta;
        }

    }
}
