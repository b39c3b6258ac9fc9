/*
 * Evaluates the normal density and finds where two normal densities cross, by solving the
 * quadratic that comes from setting them equal.
 */
using System;

namespace Agilent.AriaMx.Math
{
    public class NormalDistribution
    {
        public static double NormDistribution(double x, double sigma, double mean)
        {
            return 1 / System.Math.Sqrt(2 * System.Math.PI * System.Math.Pow(sigma, 2)) *
                System.Math.Exp((-1) * System.Math.Pow(x - mean, 2) / (2 * System.Math.Pow(sigma, 2)));
        }

        public static double[] IntersectionPointX(double mean1, double mean2, double sigma1, double sigma2)
        {
            double[] intersectionX = new double[2];

            double sigsqd1 = System.Math.Pow(sigma1, 2);
            double sigsqd2 = System.Math.Pow(sigma2, 2);

            double F = sigsqd1 * mean2 - sigsqd2 * mean1;
            double R = System.Math.Sqrt(sigsqd1 * sigsqd2 *
                (System.Math.Pow(mean2 - mean1, 2) - (2 * (sigsqd1 - sigsqd2) * System.Math.Log(sigma2 / sigma1))));
            double S = sigsqd1 - sigsqd2;

            // Both roots are returned; equal sigmas make S zero so both roots are infinite or NaN,
            // and a negative value under the square root gives NaN.
            intersectionX[0] = (F + R) / S;
            intersectionX[1] = (F - R) / S;

            return intersectionX;
        }
    }
}
