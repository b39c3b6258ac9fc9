/*
 * Finds the fractional cycle at which a fluorescence curve crosses a threshold. The vector
 * overload scans upward from the cycle after baselineEndCycle for the first rising crossing and,
 * if none is found, scans downward toward index 0. An exactly equal value returns its integer
 * index; otherwise the bracketing pair goes to the four-argument overload, which interpolates. NaN
 * means no crossing or invalid input, and exceptions are reported through ErrorManager instead of
 * being thrown.
 */
using Agilent.AriaMx.ExceptionHandling;
using System;

namespace Agilent.AriaMx.Math.Qpcr
{
  public static class ThresholdCycleCalculator
  {
    public static double ComputeCt(double thresholdFluorescence, IReadableDoubleVector fluorescenceValues, int baselineEndCycle)
    {
      double ct = double.NaN;

      try
      {
        if (baselineEndCycle < 0 || baselineEndCycle >= fluorescenceValues.Length || double.IsNaN(thresholdFluorescence))
        {
          return ct;
        }

        int i;
        for (i = baselineEndCycle + 1; i < fluorescenceValues.Length; ++i)
        {
          if (fluorescenceValues[i] == thresholdFluorescence)
            return i;
          else if (fluorescenceValues[i] > thresholdFluorescence && fluorescenceValues[i - 1] < thresholdFluorescence)
          {
            ct = ComputeCt(thresholdFluorescence, i - 1, fluorescenceValues[i - 1], fluorescenceValues[i]);
            break;
          }
        }

        // search down
        if (double.IsNaN(ct))
        {
          for (i = baselineEndCycle; i > 0; --i)
          {
            if (fluorescenceValues[i] == thresholdFluorescence)
              return i;
            else
            {
              // A negative value just below the current point ends the downward search with NaN.
              if (fluorescenceValues[i-1] < 0)
              {
                return ct;
              }
              if (fluorescenceValues[i] > thresholdFluorescence && fluorescenceValues[i - 1] < thresholdFluorescence)
              {
                ct = ComputeCt(thresholdFluorescence, i - 1, fluorescenceValues[i - 1], fluorescenceValues[i]);
                break;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }

      return ct;
    }

    public static double ComputeCt(double thresholdFluorescence, int cycleBeforeThreshold, double fluorescenceBefore, double fluorescenceAfter)
    {
      double ct = 0.0;

      try
      {
        double res1 = thresholdFluorescence / fluorescenceBefore;
        double res2 = fluorescenceAfter / fluorescenceBefore;

        double Ln_res1 = System.Math.Log(res1);
        double Ln_res2 = System.Math.Log(res2);

        // Log interpolation assumes exponential growth between the two cycles: before 100, after
        // 200 and threshold 150 give cycle + ln1.5/ln2 ≈ cycle + 0.585. When a ratio isn't
        // positive, linear interpolation is used instead, and if the two values are also equal, ct
        // stays 0.
        if (res1 > 0 && res2 > 0 && Ln_res2 != 0)
          ct = cycleBeforeThreshold + Ln_res1 / Ln_res2;
        else if (fluorescenceAfter != fluorescenceBefore)
          ct = cycleBeforeThreshold + (thresholdFluorescence - fluorescenceBefore) / (fluorescenceAfter - fluorescenceBefore);
      }
      catch (Exception ex)
      {
        ct = double.NaN;
        ErrorManager.ReportError(new ExceptionError(ex));
      }

      return ct;
    }
  }
}
