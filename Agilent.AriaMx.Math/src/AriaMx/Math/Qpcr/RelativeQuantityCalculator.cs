/*
 * Computes relative quantities for qPCR. ComputeRelativeQuantity returns
 * (1+normalizerEfficiency)^normalizerCt divided by (1+GOIEfficiency)^GOICt, or just the numerator
 * when that divisor isn't positive. The other two methods are plain ratios.
 */
using System;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ExceptionHandling;

namespace Agilent.AriaMx.Math.Qpcr
{
  public static class RelativeQuantityCalculator
  {
    public static double ComputeRelativeQuantity(double GOICt, double GOIEfficiency, double normalizerCt, double normalizerEfficiency)
    {
      double numerator = System.Math.Pow((1 + normalizerEfficiency), normalizerCt);
      double denominator = System.Math.Pow((1 + GOIEfficiency), GOICt);

      double k = denominator;
      if (denominator > 0)
        k = numerator / denominator;
      else
        k = numerator;
      
      return k;
    }

    public static double ComputeRelativeQuantityCV(double average, double standardDeviation)
    {
      // E.g. an average of 50 with a deviation of 5 gives 10, as a percentage.
      return standardDeviation / average * 100.0;
    }

    public static double ComputeFoldInductionValue(double normalizerValue, double normalizerCalibratorValue)
    {
      return normalizerValue / normalizerCalibratorValue;
    }
  }
}
