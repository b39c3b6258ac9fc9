using System;

namespace Agilent.AriaMx.Math
{
    /// <summary>
    /// This class calculate standard deviation
    /// </summary>
    public class StandardDeviation
    {
        /// <summary>
        /// This method calculate standard deviation
        /// </summary>
        /// <param name="data">data for standard deviation calculation</param>
        /// <returns>return standard deviation</returns>
        public double Sigma(double[] data)
        {
            // A null array throws here; an empty one yields 0 rather than NaN.
            var n = data.Length;

            if (n == 0)
            {
                return 0;
            }

            var sigma = 0.0;
            var average = Average(data);

            for (var i = 0; i < n; i++)
            {
                sigma += System.Math.Pow((data[i] - average), 2);
            }

            // Sample form with n - 1; a single reading divides by zero, which SafeDivide turns
            // into 0, so sigma is 0 for one value.
            return System.Math.Sqrt(SafeDivide(sigma, (n - 1)));
        }

        /// <summary>
        /// This method calculate average from data
        /// </summary>
        /// <param name="data">data for average calculation</param>
        /// <returns>return average </returns>
        public double Average(double[] data)
        {
            var sum = 0.0;
            var length = data.Length;

            for (int i = 0; i < length; i++)
            {
                sum += data[i];
            }

            return SafeDivide(sum, length);
        }

        /// <summary>
        /// This method calculate average from integer data
        /// </summary>
        /// <param name="data">integer data for average calculation.</param>
        /// <returns>return average </returns>
        public int Average(int[] data)
        {
            var sum = 0;
            var length = data.Length;

            for (int i = 0; i < length; i++)
            {
                sum += data[i];
            }

            // Integer division truncates toward zero, so {1, 2} averages to 1 and {-1, -2} to -1.
            return SafeDivide(sum, length);
        }

        // Devide by 0 returns 0 
        ///<summary>
        /// This function provides a safe way to do a divide operation where a '0' component may make the resulting
        /// value undefinable.  If either component is '0' the result will be '0' instead of undefinable.
        ///</summary>
        /// <param name="value1">value for numerator </param>
        /// <param name="value2">value for denominator</param>
        /// <returns>return devidedBy value</returns>
        public double SafeDivide(double value1, double value2)
        {
            // A zero numerator also short-circuits; with a nonzero value over 0 the result is 0
            // instead of infinity, so callers cannot tell a zero denominator from a zero result.
            if ((value1 == 0) || (value2 == 0))
            {
                return 0.0;
            }

            return value1 / value2;
        }

        /// <summary>
        /// SafeDivide
        /// </summary>
        /// <param name="value1">value for numerator </param>
        /// <param name="value2">value for denominator</param>
        /// <returns>return devidedBy value</returns>
        public int SafeDivide(int value1, int value2)
        {
            // Without the zero-denominator check integer division would throw
            // DivideByZeroException.
            if ((value1 == 0) || (value2 == 0))
            {
                return 0;
            }

            return value1 / value2;
        }


        /// <summary>
        /// This method returns the lowest double value in doubleCollection.
        /// </summary>
        /// <param name="doubleCollection">The double collection.</param>
        /// <returns>returns the lowest double value</returns>
        public double GetMin(double[] doubleCollection)
        {
            // An empty array returns double.MaxValue; NaN items never compare less, so they are
            // ignored.
            var result = double.MaxValue;

            foreach (double item in doubleCollection)
            {
                double eachdata = item;
                if (eachdata < result)
                {
                    result = eachdata;
                }
            }

            return result;
        }

        /// <summary>
        /// This method returns the highest double value in doubleCollection.
        /// </summary>
        /// <param name="doubleCollection">The double collection.</param>
        /// <returns>returns the highest double value</returns>
        public double GetMax(double[] doubleCollection)
        {
            // double.MinValue is the most negative double, so any reading replaces it; an empty
            // array returns it unchanged.
            var result = double.MinValue;

            foreach (double item in doubleCollection)
            {
                var eachdata = item;
                if (eachdata > result)
                {
                    result = eachdata;
                }
            }

            return result;
        }
    }
}
