using System;
using System.Linq;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;
using System.Globalization;

namespace Agilent.AriaMx.Math.Qpcr
{
  public static class FluorescenceCalculator
  {    
    /// <summary>
    /// These settings are read once, when the class is first used; a missing key falls back to the
    /// literal default, and a malformed value makes int.Parse or double.Parse throw during type
    /// initialisation.
    /// </summary>
    public static int MOVING_AVERAGE_FIT_POINTS = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("FluoreseceMovingAverageFitPoints") ?? "4");
    public static int MINIMUM_FLUORESCENCE_POINTS = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("MinFluorescencePoints") ?? "6");
    public static int DEFAULT_ENDCYCLE = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("DefaultEndCycle") ?? "14");
    /// <summary>
    /// Parsed with the invariant culture, so a decimal point is always read as '.', whatever the
    /// machine locale.
    /// </summary>
    public static double SIGMA_THRESHOLD = double.Parse(AriaMxConfigurationManager.Current.GetAppSetting("FluorescenceSigmaThreshold") ?? "1.5", CultureInfo.InvariantCulture);
    public static int OFFSET_FROM_ENDING_CYCLE = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("OffsetFromEndingCycle") ?? "4");
    public static int MAX_START_CYCLE = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("MaxStartCycle") ?? "6");
    public static int MIN_START_CYCLE = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("MinStartCycle") ?? "1");
    public static int MAX_REGRESSION_LINE_POINTS = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("MaxREgressionLinePoints") ?? "8");
    public static double BAD_ENDING_CYCLE_DETECTION_FACTOR = double.Parse(AriaMxConfigurationManager.Current.GetAppSetting("BadEndingCycleDetectionFactor") ?? "3.0", CultureInfo.InvariantCulture);
    public static int BAD_ENDING_CYCLE_DEFAULT_START_CYCLE = int.Parse(AriaMxConfigurationManager.Current.GetAppSetting("BadEndingCycleDefaultStartCycle") ?? "4");
    /* Description - 'Rn' is computed by dividing ROX values (reference dye values) from the reporting dye values.
     * Rn(n) = F(n) / ROX(n), where n is the cycle number and F(n) is fluorescence signal value at cycle number n.
     * 
     * Inputs 
     * fluorescenceValues - reporter dye fluorescence values at each cycle.
     * refDyeFluorescenceValues - reference/ROX dye fluorescence values at each cycle.
     * result - result of this algorithm.
     * 
     * The size of input arrays should be same.
     **/
    public static void ComputeRn(IDoubleVector fluorescenceValues, IDoubleVector refDyeFluorescenceValues, IDoubleVector result)
    {
      try
      {
        // The result is cleared first so that a reused vector never keeps values from an earlier
        // call.
        result.Data.Clear();
        // Only fluorescenceValues.Length drives the loop, so a shorter reference vector throws an
        // index error, which the catch below reports instead of rethrowing.
        for (int index = 0; index < fluorescenceValues.Length; index++) //Loop, two sets of data are of equal size
        {
          // A zero reference value gives Infinity or NaN here rather than an exception.
          result.Add(fluorescenceValues[index] / refDyeFluorescenceValues[index]);
        }
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }
    }

    /* Description - Calculate moving average
     * 
     * Inputs 
     * rawFluorescenceData - raw fluorescence data or raw Rn data.
     * movingPointAverage - the number of moving average points.
     * 
     * The size of the output array should be as the same as the input array.
     **/
    public static void CalculateMovingAverageWithCurveFitting(IDoubleVector rawFluorescenceData, int movingPointAverage)
    {
      int movingAverageStartIndex = 0;
      int movingAverageEndIndex = 0;
      int polynomialStartindex = 0;
      double curveFitValue = 0;
      int index;
      double indexValue = 0;
      // Integer division happens before the value is widened to double, so half is always a whole
      // number; for 5 points, half = 2.
      double half = movingPointAverage / 2;
      // The window always holds 2 * half + 1 values, so an even count is rounded up to the next
      // odd one: 4 points average over 5 values, indexes -2..+2.
      int denominator = movingPointAverage % 2 == 0 ? movingPointAverage + 1 : movingPointAverage;
      try
      {
        int preSortedArrayLength = rawFluorescenceData.Length;
        // This is the start of the last MOVING_AVERAGE_FIT_POINTS values, which are fitted to
        // extrapolate past the end of the data.
        int startOfLastPointsIndex = System.Math.Max(0, preSortedArrayLength - MOVING_AVERAGE_FIT_POINTS);
        // The data is smoothed in place, but every window and line fit reads an unsmoothed copy,
        // so earlier averages never feed into later ones.
        IDoubleVector originalData = new DoubleVector(preSortedArrayLength, 0.0);
        for (int copyIndex = 0; copyIndex < preSortedArrayLength; copyIndex++)
        {
          originalData[copyIndex] = rawFluorescenceData[copyIndex];
        }
        for (int outerLoop = 0; outerLoop < preSortedArrayLength; outerLoop++)
        {
          movingAverageStartIndex = outerLoop - (int)half;
          movingAverageEndIndex = outerLoop + (int)half;
          indexValue = 0;
          for (int innerLoop = movingAverageStartIndex; innerLoop <= movingAverageEndIndex; innerLoop++)
          {
            if (innerLoop < 0)
            {
              index = innerLoop;
              // A window reaching before index 0 takes its value from a straight line fitted to
              // the first MOVING_AVERAGE_FIT_POINTS values and evaluated at the negative index.
              curveFitValue = Utility.GetPolynomialValue(originalData, 1, MOVING_AVERAGE_FIT_POINTS, polynomialStartindex, index);
              indexValue += curveFitValue;
            }
            else if (innerLoop >= preSortedArrayLength)
            {
              // The index is made relative to the fitted block; with 40 values and 4 fit points,
              // index 41 becomes 41 - 36 = 5.
              index = innerLoop - startOfLastPointsIndex;
              curveFitValue = Utility.GetPolynomialValue(originalData, 1, MOVING_AVERAGE_FIT_POINTS, startOfLastPointsIndex, index);
              indexValue += curveFitValue;
            }
            else
            {
              indexValue += originalData[innerLoop];
            }
          }
          rawFluorescenceData[outerLoop] = indexValue / denominator;
        }
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }
    }

    /* Description - calculates adaptive starting cycle using 'sigma' algorithm.
    * 'Figure [a]' is graphical representation of following computation.
    * 
    * Assume 'endCycle' = 40 cycle, 'OFFSET_FROM_ENDING_CYCLE' = 5 and 'MAX_START_CYCLE' = 7.
    * baselineEndCycle - is an offset from ending cycle.
    * 
    * calculate baselineEndCycle = 'endCylce' - 'OFFSET_FROM_ENDING_CYCLE'.
    *   (e.g., calculate beginning start point, b = 40 - 5 = 35)
    * if calculated 'baselineEndCycle' is not less than 'MAX_START_CYCLE' then, (b = 35 >= 7)
    *   baselineEndCycle = MAX_START_CYCLE - 1 (b = 7 - 1 = 6) endif
    * while (baselineEndCycle >= MIN_START_CYCLE)
    * {
    * fit a regression line through the fluorescence values after baselineEndCycle, using at most
    * MAX_REGRESSION_LINE_POINTS points and none beyond endCycle.
    * sigmaMax = standard deviation of the residuals of that regression line.
    * 
    * for (int j = baselineEndCycle; j >= 1; j--) // loops goes down the to second point of fluorescence values. i.e., 6, ..., 1
    * Calculate sigma (difference between actual and regression line, divided by meanStandardDeviation)
    * If sigma is 0 or sigma < SIGMA_THRESHOLD, then break the loop.
    * 
    * if no sigma of any point is < SIGMA_THRESHOLD
    *   start adaptive cycle = baselineEndCycle + 1, or BAD_ENDING_CYCLE_DEFAULT_START_CYCLE when
    *   sigmaMax > BAD_ENDING_CYCLE_DETECTION_FACTOR * meanStandardDeviation; stop.
    * endif
    *   baselineEndCycle -= 1;
    * endwhile
    * if no start cycle was found, MIN_START_CYCLE is returned.
    **/
    public static int ComputeAdaptiveStartCycle(IDoubleVector fluorescenceValues, int endCycle, double meanStandardDeviation)
    {
      // A null input is the only case that throws; every other failure is reported and then falls
      // back to a default.
      if (fluorescenceValues == null)
      {
        throw new ArgumentNullException("Fluorescence values cannot be null");
      }

      // With too few points no regression is tried, and the earliest allowed start cycle is
      // returned.
      if (fluorescenceValues.Length < MINIMUM_FLUORESCENCE_POINTS)
      {
        return MIN_START_CYCLE;
      }

      
      int startIndex = MIN_START_CYCLE; // above and below variables are for loops described above.
      int baselineEndCycle  = endCycle - OFFSET_FROM_ENDING_CYCLE;
      int numberOfPoints = 0;
      int outerCount = 0;
      double[] yCoordinates = null;
      double[] polynomialCoefficients = null;
      double yTemp = 0.0;
      double sigmaMax = 0.0;
      bool sigmaBreakLoop = true;
      double polynoimalValueTemp = 0.0;
      double sigmaTemp = 0.0;
      IDoubleVector sigmaArray = null;

      try
      {
        // The search always starts at or below MAX_START_CYCLE - 1 and then walks downward.
        if (baselineEndCycle >= MAX_START_CYCLE)
        {
          baselineEndCycle = MAX_START_CYCLE - 1;
        }
        while (baselineEndCycle >= MIN_START_CYCLE)
        {
          numberOfPoints = 0;
          // The regression window is the points after baselineEndCycle, capped by
          // MAX_REGRESSION_LINE_POINTS and by endCycle; with endCycle = 14, b = 5 and 8 points, it
          // covers indexes 13 down to 6.
          outerCount = System.Math.Min(endCycle, baselineEndCycle + MAX_REGRESSION_LINE_POINTS);
          // If endCycle is not above baselineEndCycle the length is zero or negative; the fit then
          // throws, and the catch returns MIN_START_CYCLE.
          yCoordinates = new double[(outerCount - baselineEndCycle)];

          // The points are stored in reverse, so fit position 0 is outerCount and position k is
          // cycle outerCount - k.
          for (int j = outerCount; j > baselineEndCycle; j--) //Note: outer count is at most endCycle
          {
            yCoordinates[numberOfPoints++] = fluorescenceValues[j];
          }

          polynomialCoefficients = Utility.CalculateFittedPolynomial(yCoordinates, 1);
          sigmaArray = new DoubleVector(numberOfPoints, 0.0);
          for (int j = 0; j < numberOfPoints; j++)
          {
             
            yTemp = Utility.CalculatePolynomialValue(polynomialCoefficients, j, 1);
            sigmaArray.SetDataAt(j, yCoordinates[j] - yTemp);
          }

          // sigmaMax is the spread of the fit residuals and is used only to flag a poorly fitting
          // window below.
          sigmaMax = System.Math.Abs(IReadableDoubleVectorOps.GetSampleStandardDeviation(sigmaArray));

          sigmaBreakLoop = true;

          // These are the points before the window; they are mapped to fit positions outerCount -
          // j, so the line is extrapolated.
          for (int j = baselineEndCycle; j >= 1; j--)
          {
            double yOriginal = fluorescenceValues[j];

            polynoimalValueTemp = Utility.CalculatePolynomialValue(polynomialCoefficients, outerCount - j, 1);
            double yActual = yOriginal - polynoimalValueTemp;

            sigmaTemp = 0.0;
            // A non-positive meanStandardDeviation leaves sigma at 0, which always ends the scan
            // as a failed check.
            if (meanStandardDeviation > 0)
              sigmaTemp = System.Math.Abs(yActual / meanStandardDeviation);

            if (sigmaTemp == 0.0 || sigmaTemp < SIGMA_THRESHOLD)
            {
              sigmaBreakLoop = false;
              break;
            }
          }

          // Every earlier point deviates by at least SIGMA_THRESHOLD, so the baseline starts right
          // after this cycle.
          if (sigmaBreakLoop)
          {
            startIndex = baselineEndCycle + 1;
            // A window whose own residual spread is too large replaces the found cycle with the
            // configured fallback.
            if (sigmaMax > (BAD_ENDING_CYCLE_DETECTION_FACTOR * meanStandardDeviation))
            {
              startIndex = BAD_ENDING_CYCLE_DEFAULT_START_CYCLE;
            }
            break;
          }

          baselineEndCycle -= 1;
        }
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }
      return startIndex;
      //Figure [a].
      //  |
      //  |
      //  |  *         
      //  |   *        
      //  |     *      
      //  |       *    
      //  |        *   
      //  |__________*________
      // 0   3    y    7   40   (Cycle number)
    }

    /// <summary>
    /// Returns null when there are too few points, so callers must check for null before using the
    /// helper.
    /// </summary>
    public static DerivativeHelper GetDerivativeHelper(IDoubleVector fluorescenceValues)
    {
      if(fluorescenceValues == null || fluorescenceValues.Length < MINIMUM_FLUORESCENCE_POINTS)
      {
        return null;
      }
      return new DerivativeHelper(fluorescenceValues);
    }

    /// <summary>
    /// Description - Calculates adaptive ending cycle. 
    /// Algorithm - 1) If there are fewer than MINIMUM_FLUORESCENCE_POINTS values, the last cycle index is returned.
    /// 2) Calling DerivativeHelper.WeightedEndCycle to determine the index of (baseline) endcycle.
    /// 3) If that index lies before the last cycle and below MINIMUM_FLUORESCENCE_POINTS,
    /// it is not trusted and the last cycle index is used instead.
    /// 4) Otherwise, if it lies before the last cycle, it is refined with
    /// DerivativeHelper.CalculateBaselineEndCycleBySecondDerivativeThreshold.
    /// </summary>
    /// <param name="fluorescenceValues">fluorescence values at each cycle.</param>
    /// <param name="helper">derivative helper built from the fluorescence values.</param>
    /// <returns>index of the baseline end cycle.</returns>
    public static int ComputeAdaptiveEndCycle(IDoubleVector fluorescenceValues, DerivativeHelper helper)
    {
      // If an exception occurs after WeightedEndCycle, the last value assigned is returned, not
      // necessarily the default.
      int endCycle = DEFAULT_ENDCYCLE;
      try
      {
        // This holds the index of the last cycle, one less than the count.
        int fluorescenceLength = fluorescenceValues.Length - 1;
        if (fluorescenceValues.Length < MINIMUM_FLUORESCENCE_POINTS)
        {
          return fluorescenceLength;
        }
        
        endCycle = helper.WeightedEndCycle();

        if (endCycle < fluorescenceLength)
        {
          if (endCycle < MINIMUM_FLUORESCENCE_POINTS)
          {  // Below lower limit; not trustworthy.
            endCycle = fluorescenceLength;
          }
          else
          { // Force our algorithm to consider moderate values.
            // A negative refinement is clamped to 0 so that the result is always a usable index.
            endCycle = System.Math.Max(0, helper.CalculateBaselineEndCycleBySecondDerivativeThreshold(endCycle));
          }
        }
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }
      return endCycle;
    }

    /* Description - Calculate average of each R value in any number of inputs, up to number of dyes.
     * 
     * Inputs
     * inputs - any number of inputs, up to a number of dyes.
     * averageRValues - calculated average R values
     **/
    public static void ComputeAveragingValues(IDoubleVector[] inputs, IDoubleVector averageRValues)
    {
      try
      {
        // Every input is assumed to be at least as long as the first one; an empty array throws
        // and is only reported.
        int count = inputs[0].Length;
        IDoubleVector sumRn = new DoubleVector(count, 0.0);

        foreach (IDoubleVector rnValues in inputs)
        {
          for (int j = 0; j < count; j++)
          {
            sumRn[j] += rnValues[j];
          }
        }

        for (int j = 0; j < count; j++)
        {
          // The averages are appended, so averageRValues is expected to be empty when the method
          // is called.
          averageRValues.Add(sumRn[j] / inputs.Length);
        }
      }
      catch (Exception ex)
      {
        ErrorManager.ReportError(new ExceptionError(ex));
      }
    }


    /* Description - Trend line (using 'y = mx + c' equation, i.e., slope of ascending straight line) is drawn from start to end cycle 
     * point on the fluoresence curve, and all points are leveled (moved down to x axis horizontall) based on 
     * the trend line.
     * 
     * Inputs - fluorescenceValues - calcualted R values,
     * startCycle - index of starting cycle point,
     * endCycle - index of ending cycle point. Note: index = cycle number - 1.
     * delta -  calculated output (array) of delta fluorescence values.
    **/
    public static void ComputeDeltaFluorescenceValues(IDoubleVector fluorescenceValues, int startCycle, int endCycle, IDoubleVector delta)
    {
      // The assertion runs outside any try block, so a failure reaches the caller.
      AssertOps.IsTrue(startCycle <= endCycle, startCycle, endCycle);

      double constA, constB;
      ComputeBaselineConstants(fluorescenceValues, startCycle, endCycle, out constA, out constB);
      for (int index = 0; index < fluorescenceValues.Length; index++)
      {
        // Calculate trend line
        double tempUnNormalizedResult = fluorescenceValues[index] - (constA + (constB * index));
        delta.SetDataAt(index, tempUnNormalizedResult);
      }
    }

    /* Description - Calculates 'A' and 'B' constants based on 'linear least sqaure method'. 
    * 
    * Inputs - rValues - calculated fluorescence values or Rn values, cycleFrom - A start cycle number,
    * cycleTo - end cycle number.
    * 
    * note: n = number of cycles that are included in the calcualtion.
    * Compute:
    * sumX, cycle number from 'cycleFrom' to 'cycleTo'
    * sumY, sums fluorescence value iteratively from start to end cycle.
    * sumXSquared, sum of squared cycle numbers.
    * sumProductXY, sum of (cycle number * fluorescence value) iteratively from start to end cycle.
    * 
    * outputs - constA, constB, calcuated values.
    **/
    private static void ComputeBaselineConstants(IDoubleVector rValues, int cycleFrom, int cycleTo, out double constA, out double constB)
    {
      double sumX = 0.0;
      double sumY = 0.0;
      double sumXSquared = 0.0;
      double sumProductXY = 0.0;
      // n counts the cycles in the range and is assumed to lie within the data; indexes outside
      // the data are skipped in the sums but still counted in n.
      int n = cycleTo - cycleFrom + 1;

      constB = constA = 0;
      if (rValues.Length > 1)
      {
        for (int j = 0; j < rValues.Length; j++)
        {
          if (j >= cycleFrom && j <= cycleTo)
          {
            sumX += j;
            sumY += rValues[j];
            sumXSquared += System.Math.Pow(j, 2);
            sumProductXY += (j * rValues[j]);
          }
        }

        // When startCycle equals endCycle the denominator is 0, so constB becomes NaN or infinite.
        constB = (sumProductXY - (sumX * sumY / n)) / (sumXSquared - (sumX * sumX / n));
        constA = (sumY / n) - (constB * (sumX / n));
      }
    }
  }
}
