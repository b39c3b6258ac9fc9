using System;


namespace Agilent.AriaMx.Math.Math
{
    public static class Gamma
    {
        /// <summary>
        /// Must equal the number of entries in PreComputedFactorials; if they differ, GetGamma
        /// returns 0 for every input.
        /// </summary>
        private const double NUM_PRECOMPUTED_FACTORIALS = 30.0;
        /// <summary>
        /// The g parameter of the Lanczos approximation; it goes with the coefficients in
        /// GetGammaSeries.
        /// </summary>
        private const double G = 5.0;

        /// <summary>
        /// computes the Lanczos approximation to the series term of Gamma function.
        /// source: http://mathworld.wolfram.com/GammaFunction.html
        /// </summary>
        /// <param name="Z"></param>
        /// <returns></returns>
        private static double GetGammaSeries(double Z)
        {
            return (1.000000000178 + 76.180091729406 / Z - 86.505320327112 / (Z + 1) + 24.01409822223 / (Z + 2) - 1.23173951614 / (Z + 3) + 0.00120858003 / (Z + 4) - 0.00000536382 / (Z + 5));

        }

        private static void ValidateZValue(double z)
        {
            if (z == 0 || IsNegativeInteger(z))
            {
                throw new ArgumentOutOfRangeException("Z value cannot be 0 or negative integer number.");
            }
        }

        private static bool IsInteger(double x)
        {
            // The cast truncates toward zero, so 3.0 and -2.0 count as integers and 2.5 does not.
            return (x == (int)x);
        }

        private static bool IsNegativeInteger(double x)
        {
            return (IsInteger(x) && x < 0);
        }

        /// <summary>
        /// Calculates the Gamma function of the value z.
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double GetGamma(double z)
        {            
            ValidateZValue(z);

			double gammaFactor = 0;

			if (PreComputedFactorials.Length == NUM_PRECOMPUTED_FACTORIALS)
			{
				// Uses Gamma(z) = Gamma(z+1)/z to bring z up to at least 1; for z = 0.5 this is
				// Gamma(1.5)/0.5.
				if (z < 1.0)
				{
					return GetGamma(z + 1.0) / z;
				}
				else if (IsInteger(z) && (z >= 1.0 && z <= NUM_PRECOMPUTED_FACTORIALS))
				{
					// Gamma(n) = (n-1)!, so entry n-1 is used; z = 5 returns 24.
					return PreComputedFactorials[((int)z) - 1];
				}
				else
				{
					// Lanczos form sqrt(2*pi) * (z+g-0.5)^(z-0.5) * e^-(z+g-0.5) times the series,
					// for non-integers and for integers above 30.
					gammaFactor = System.Math.Sqrt(2 * System.Math.PI) * System.Math.Pow(z + G - 0.5, z - 0.5) / System.Math.Exp(z + G - 0.5);
					gammaFactor *= GetGammaSeries(z);
				}
			}
            return gammaFactor;
        }

        /// <summary>
        /// Calculates the Log Gamma function of the value z.
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double LogGamma(double z)
        {
            // Past the table the Lanczos form is taken in logs, as the full value overflows from z
            // of about 143 on.
            if (z > NUM_PRECOMPUTED_FACTORIALS)
            {
                return System.Math.Log(System.Math.Sqrt(2 * System.Math.PI)) + (z - 0.5) * System.Math.Log(z + G - 0.5) - (z + G - 0.5) + System.Math.Log(GetGammaSeries(z));
            }

            return System.Math.Log(GetGamma(z));
        }

        /// <summary>
        /// Calculates the log10 Gamma function of the value z.
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double Log10Gamma(double z)
        {
            return System.Math.Log10(GetGamma(z));
        }

		/// <summary>
		/// Entry k holds k!, for k from 0 to 29.
		/// </summary>
		private static double[] PreComputedFactorials = new double[] { 1.0,
        1.0,
        2.0,
        6.0,
        24.0,
        120.0,
        720.0,
        5040.0,
        40320.0,
        362880.0,
        3628800.0,
        39916800.0,
        479001600.0,
        6227020800.0,
        87178291200.0,
        1307674368000.0,
        20922789888000.0,
        355687428096000.0,
        6402373705728000.0,
        121645100408832000.0,
        2432902008176640000.0,
        51090942171709440000.0,
        1124000727777607680000.0,
        25852016738884976640000.0,
        620448401733239439360000.0,
        15511210043330985984000000.0,
        403291461126605635584000000.0,
        10888869450418352160768000000.0,
        304888344611713860501504000000.0,
        8841761993739701954543616000000.0};
    }
}
