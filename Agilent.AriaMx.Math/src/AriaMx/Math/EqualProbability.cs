using System;

namespace Agilent.AriaMx.Math
{
	public class EqualProbability
	{
		//Provides the Complimentary Error Function
        public double ComplimentaryErrorFunction(double x)
        {
            //probability distribution numbers
            const double a1 = 0.254829592;
            const double a2 = -0.284496736;
            const double a3 = 1.421413741;
            const double a4 = -1.453152027;
            const double a5 = 1.061405429;


            // With a1 to a5 this is a fixed polynomial approximation in t; t is formed from
            // the absolute value of x, and negative x uses erfc(x) = 2 - erfc(-x).
            double t = 1.0 / (1.0 + 0.3275911 * System.Math.Abs(x));

            double result = (a1 * t + a2 * System.Math.Pow(t, 2) + a3 * System.Math.Pow(t, 3) + a4 * System.Math.Pow(t, 4) + a5 * System.Math.Pow(t, 5)) * System.Math.Exp(-System.Math.Pow(x, 2));
            return x < 0 ? 2 - result : result;
        }

        public double ErrorFunctionABC(double equalProbability, double mean1, double sigma1)
        {
            // The minus sign gives the upper tail from the first distribution, while
            // ErrorFunctionFGH below gives the lower tail from the second; both round to 5
            // decimals.
            double z = -(equalProbability - mean1) / sigma1 / System.Math.Sqrt(2);
            return System.Math.Round(0.5 * this.ComplimentaryErrorFunction(z), 5);
        }

        public double ErrorFunctionFGH(double equalProbability, double mean2, double sigma2)
        {
            double z = (equalProbability - mean2) / sigma2 / System.Math.Sqrt(2);
            return System.Math.Round(0.5 * this.ComplimentaryErrorFunction(z), 5);
        }

        public double PercentDistinct(double number1, double number2)
        {
            double z = number1 + number2;
            // For z = 0.2 this returns 1 - 0.2/1.8 = 0.8889; z = 2 divides by zero.
            return 1 - z / (2 - z);
        }				
	}
}
