using System;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Math.Qpcr
{
  public static class ThresholdFluorescenceCalculator
  {
    /// <summary>
    /// The threshold is capped at the 16-bit maximum, 65535.
    /// </summary>
    public const double MAX_THRESHOLD_FLUORESCENCE = ushort.MaxValue;
    public static double CalculateThresholdFluorescence(IDoubleVector[] fluorescenceValues, int startCycle, int endCycle, double thresholdComputationConstant)
    {
      double thresholdFluorescence = double.NaN;

      try
      {
        int numberCycles = 0, numberData = fluorescenceValues.Length;
        #region Parameter checking
        if (numberData > 0)
        {
          foreach (IDoubleVector fluorescence in fluorescenceValues)
          {
            if (fluorescence != null)
            {
              // The cycle count is taken from the first non-null curve, and all others are assumed
              // to be at least that long.
              numberCycles = fluorescence.Length;
              break;
            }
          }
        }

        // startCycle and endCycle are 1-based cycle numbers; the loops below subtract 1 to get
        // indexes.
        if (startCycle > endCycle || startCycle <= 0 || startCycle > numberCycles)
        {
          ErrorManager.ReportError(new ArgumentError("CalculateThresholdFluorescence", "startCycle", "Out of Range"));
          return double.NaN;
        }

        if (endCycle > numberCycles)
        {
          ErrorManager.ReportError(new ArgumentError("CalculateThresholdFluorescence", "endCycle", "Out of Range"));
          return double.NaN;
        }

        if (double.IsNaN(thresholdComputationConstant))
        {
          ErrorManager.ReportError(new ArgumentError("CalculateThresholdFluorescence", "thresholdComputationConstant", "The value of thresholdComputationConstant is not valid."));
          return double.NaN;
        }
        #endregion

        double sum = 0.0;        
        double sampleStandardDeviationMean = CalculateStandardDeviationMean(fluorescenceValues, startCycle, endCycle);
        // Step 1: Compute sum (Xi - Xbar)2 where Xi = fluorescence value at ith cycle, Xbar = mean value.
        for (int i = 0; i < numberData; i++)
        {
          if (fluorescenceValues[i] != null)
          {
            for (int j = startCycle - 1; j < endCycle; j++)
            {
              if (!double.IsNaN(fluorescenceValues[i][j]))
              {
                // NaN values are skipped here but still counted in the divisor below, as they are
                // in the mean.
                sum += System.Math.Pow(fluorescenceValues[i][j] - sampleStandardDeviationMean, 2);
              }
            }
          }
        }
        int totalVariables = (endCycle - startCycle + 1);
        // Step 2: Compute Square Root of (Sum of squared values / (n * v - 1)) = sigma value of fluorescence, where n = number of fluorescence value, 
        // v = number of cycles in for a given range.
        double dResult = System.Math.Sqrt((float)(sum / ((numberData) * totalVariables - 1)));
        // Step 3: Determine Threshold value = sigma * thresholdComputationConstant.
        thresholdFluorescence = dResult * thresholdComputationConstant;
        //Set to default '65535' value if the result of dResult * thresholdComputationConstant is greater than '65535'.
        thresholdFluorescence = thresholdFluorescence > MAX_THRESHOLD_FLUORESCENCE ? MAX_THRESHOLD_FLUORESCENCE : thresholdFluorescence;
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }

      return thresholdFluorescence;
    }

    private static double CalculateStandardDeviationMean(IDoubleVector[] fluorescenceValues, int startCycle, int endCycle)
    {
      // Step 1: Calculate sum of fluorescence data between given start cycle and end cycle.
      double totalSum = 0.0;
      for (int i = 0; i < fluorescenceValues.Length; i++)
      {
        if (fluorescenceValues[i] != null)
        {
          for (int j = startCycle - 1; j < endCycle; j++)
          {
            if (!double.IsNaN(fluorescenceValues[i][j]))
            {
              totalSum += fluorescenceValues[i][j];
            }
          }
        }
      }
      // Step 2: Calcualte totalSum / total elements; which is 'mean', where totalN = number of fluorescence x cycles, n = cycles.
      int v = (endCycle - startCycle + 1); // n
      // Null curves and NaN values are still counted in the divisor, which pulls the mean toward
      // zero.
      return totalSum / (fluorescenceValues.Length * v);
    }
  }
}
