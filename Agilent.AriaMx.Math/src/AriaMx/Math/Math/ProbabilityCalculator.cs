/*
 * Runs a pooled-variance two-sample t test on two vectors and returns the value
 * Beta.IncompleteBeta gives for the t statistic, or returns 1 or 0 directly when the pooled
 * variance is not positive.
 */
using System;

namespace Agilent.AriaMx.Math.Math
{
    public class ProbabilityCalculator
    {
        public static double GetProbability(IDoubleVector firstSample, IDoubleVector secondSample)
        {
            if (firstSample == null || secondSample == null || firstSample.Length == 0 || secondSample.Length == 0)
            {
                throw new ArgumentNullException("The sample needs to have valid data.");
            }

            // Each sample needs at least two values, since one value gives no n − 1 term; null or
            // empty input throws ArgumentNullException instead.
            if (firstSample.Length == 1 || secondSample.Length == 1)
            {
                throw new ArgumentOutOfRangeException("The sample needs to have at least data in order to calculate the probability.");
            }

            double tTestProbability = 0.0d;
            int firstSampleLength = firstSample.Length;
            int secondSampleLength = secondSample.Length;
            int degreesOfFreedom = firstSampleLength + secondSampleLength - 2;

            double firstSampleMean = firstSample.GetMean();
            double firstSampleVariance = firstSample.GetVariance();
            double secondSampleMean = secondSample.GetMean();
            double secondSampleVariance = secondSample.GetVariance();

            // Each variance is weighted by its own n − 1: variances 2 and 1 with lengths 3 and 4
            // give (2·2 + 1·3) / 5 = 1.4.
            double poolVariance = (firstSampleVariance * (firstSampleLength - 1) + secondSampleVariance * (secondSampleLength - 1)) / (degreesOfFreedom);
            double difference = firstSampleMean - secondSampleMean;

            if(poolVariance <= 0.0d)
            {
                // With no spread, identical means give 1 and any difference gives 0.
                tTestProbability = (difference == 0) ? 1 : 0;
            }
            else
            {
                double temp = System.Math.Sqrt(poolVariance * (1.0d / firstSampleLength + 1.0d / secondSampleLength));
                double t = difference / temp;

                double a = 0.5 * degreesOfFreedom;
                double b = 0.5;
                // t enters only as t², so swapping the two samples gives the same result.
                double z = degreesOfFreedom / (degreesOfFreedom + System.Math.Pow(t, 2));

                tTestProbability = Beta.IncompleteBeta(a, b, z);
            }
            
            return tTestProbability;
        }
    }
}
