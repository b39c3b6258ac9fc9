/*
 * Smooths a sampled curve, or estimates its first derivative, with Savitzky–Golay convolution. It
 * uses fixed integer weight tables for 5-, 7-, 9- and 11-point windows. Smooth picks the tables
 * for the requested filter through GetConstantsStorageIndex and then walks every sample. Interior
 * samples use a symmetric window of center weights, while the first and last half-window samples
 * reuse the first or last full window with edge weights chosen by distance from the end. Each
 * weighted sum is divided by a normalizer, and derivative results are further scaled by
 * differentialValue/deltaTemperature. GetLinearizedData is separate: it evaluates a straight-line
 * fit at each x.
 */
using System;
using System.Linq;

namespace Agilent.AriaMx.Math.Math
{
  public class SavitskyGolaySmoothing
  {
    /// <summary>
    /// Edge weights for smoothing, indexed [window][row][position]; a window of width w has w/2
    /// rows of w weights. Each row is divided by its own sum in Smooth, so a constant signal passes
    /// through unchanged; e.g. both 5-point rows and the 5-point center row sum to 35.
    /// </summary>
    private double[][][] m_offsetCoefficients = new[]
                                                {
                                                  new[]{new[]{ 9.0d, 13.0d, 12.0d, 6.0d, -5.0d},
                                                        new[]{ 31.0d, 9.0d, -3.0d, -5.0d, 3.0d}},
                                                  new[]{new[]{ 1.0d, 3.0d, 4.0d, 4.0d, 3.0d, 1.0d, -2.0d},
                                                      new[]{ 5.0d, 4.0d, 3.0d, 2.0d, 1.0d, 0.0d, -1.0d},
                                                      new[]{ 32.0d, 15.0d, 3.0d, -4.0d, -6.0d, -3.0d, 5.0d}},
                                                  new[]{new[]{ 42.0d, 819.0d, 1341.0d, 1608.0d, 1620.0d, 1377.0d, 879.0d, 126, -882.0d},
                                                      new[]{ 1134.0d, 1323.0d, 1392.0d, 1341.0d, 1170.0d, 879.0d, 468.0d, -63.0d, -714.0d},
                                                      new[]{ 2646.0d, 1932.0d, 1323.0d, 819.0d, 420.0d, 126.0d, -63.0d, -147.0d, -126.0d},
                                                      new[]{ 2289.0d, 1323.0d, 567.0d, 21.0d, -315.0d, -441.0d, -357.0d, -63.0d, 441.0d}},
                                                  new[]{new[]{ -15.0d, 46, 92.0d, 123.0d, 139.0d, 140.0d, 126.0d, 97.0d, 53.0d, -6.0d, -80.0d},
                                                      new[]{ 55.0d, 87.0d, 109.0d, 121.0d, 123.0d, 115.0d, 97.0d, 69.0d, 31.0d, -17.0d, -75.0d},
                                                      new[]{ 450.0d, 414.0d, 373.0d, 327.0d, 276.0d, 220.0d, 159.0d, 93.0d, 22.0d, -54.0d, -135.0d},
                                                      new[]{ 270.0d, 199.0d, 138.0d, 87.0d, 46.0d, 15.0d, -6.0d, -17.0d, -18.0d, -9.0d, 10.0d},
                                                      new[]{ 83.0d, 54.0d, 30.0d, 11.0d, -3.0d, -12.0d, -16.0d, -15.0d, -9.0d, 2.0d, 18.0d}}
                                                };

    /// <summary>
    /// Edge weights for the derivative, with the same shape as m_offsetCoefficients; they are
    /// divided by the matching entry of m_derivativeNormalizationEndPointsConstants rather than by
    /// their own sum.
    /// </summary>
    private double[][][] m_offsetDerivativeCoefficients = new[]
                                                {                                                  
                                                  new[]{new[]{ -34.0d, 3.0d, 20.0d, 17.0d, -6.0d},
                                                        new[]{ -54.0d, 13.0d, 40.0d, 27.0d, -26.0d}},
                                                  new[]{new[]{ -19.0d, -6.0d, 3.0d, 8.0d, 9.0d, 6.0d, -1.0d},
                                                      new[]{ -29.0d, -6.0d, 9.0d, 16.0d, 15.0d, 6.0d, -11.0d},
                                                      new[]{ -13.0d, -2.0d, 5.0d, 8.0d, 7.0d, 2.0d, -7.0d}},
                                                  new[]{new[]{ -588.0d, -301.0d, -74.0d, 93.0d, 200.0d, 247.0d, 234.0d, 161, 28.0d},
                                                      new[]{ -868.0d, -371.0d, 6.0d, 263.0d, 400.0d, 417.0d, 314.0d, 91.0d, -252.0d},
                                                      new[]{ -1148.0d, -441.0d, 86.0d, 433.0d, 600.0d, 587.0d, 394.0d, 21.0d, -532.0d},
                                                      new[]{ -1428.0d, -511.0d, 166.0d, 603.0d, 800.0d, 757.0d, 474.0d, -49.0d, -812.0d}},
                                                  new[]{new[]{ -345.0d, -216.0d, -107.0d, -18.0d, 51.0d, 100.0d, 129.0d, 138.0d, 127.0d, 96.0d, 45.0d},
                                                      new[]{ -495.0d, -276.0d, -97.0d, 42.0d, 141.0d, 200.0d, 219.0d, 198.0d, 137.0d, 36.0d, -105.0d},
                                                      new[]{ -215.0d, -112.0d, -29.0d, 34.0d, 77.0d, 100.0d, 103.0d, 86.0d, 49.0d, -8.0d, -85.0d},
                                                      new[]{ -795.0d, -396.0d, -77.0d, 162.0d, 321.0d, 400.0d, 399.0d, 318.0d, 157.0d, -84.0d, -405.0d},
                                                      new[]{ -945.0d, -456.0d, -67.0d, 222.0d, 411.0d, 500.0d, 489.0d, 378.0d, 167.0d, -144.0d, -555.0d}}
                                                };

    /// <summary>
    /// Interior smoothing weights, one symmetric row per window width, each divided by its own sum
    /// in Smooth.
    /// </summary>
    private double[][] m_SGPointCoefficients = new[]
                                               {
                                                 new[]{-3.0d, 12.0d, 17.0d, 12.0d, -3.0d}, // 5 points Sav-Gol smoothing coefficient 
                                                 new[]{-2.0d, 3.0d, 6.0d, 7.0d, 6.0d, 3.0d, -2.0d}, // 7 points Sav-Gol smoothing coefficient 
                                                 new[]{-21.0d, 14.0d, 39.0d, 54.0d, 59.0d, 54.0d, 39.0d, 14.0d, -21.0d}, // 9 points Sav-Gol smoothing coefficient 
                                                 new[]{-36.0d, 9.0d, 44.0d, 69.0d, 84.0d, 89.0d, 84.0d, 69.0d, 44.0d, 9.0d, -36.0d}, // 11 points Sav-Gol smoothing coefficient 
                                               };

    /// <summary>
    /// Interior derivative weights form a ramp from -w/2 to w/2, so the weighted sum is a centered
    /// slope estimate in units of samples.
    /// </summary>
    private double[][] m_SGDerivatePointCoefficients = new[]
                                                       {
                                                         new[]{-2.0d, -1.0d, 0.0d, 1.0d, 2.0d}, // 5 points Sav-Gol direvative smoothing coefficient 
                                                         new[]{-3.0d, -2.0d, -1.0d, 0.0d, 1.0d, 2.0d, 3.0d}, // 7 points Sav-Gol direvative smoothing coefficient 
                                                         new[]{-4.0d, -3.0d, -2.0d, -1.0d, 0.0d, 1.0d, 2.0d, 3.0d, 4.0d}, // 9 points Sav-Gol direvative smoothing coefficient 
                                                         new[]{-5.0d, -4.0d, -3.0d, -2.0d, -1.0d, 0.0d, 1.0d, 2.0d, 3.0d, 4.0d, 5.0d}, // 11 points Sav-Gol direvative smoothing coefficient 
                                                       };

    /// <summary>
    /// Per-row divisors for the edge derivative weights, indexed like the edge tables' rows; Smooth
    /// negates them at the end of the data because that window is read in reverse.
    /// </summary>
    private double[][] m_derivativeNormalizationEndPointsConstants = new[]
                                                                     {
                                                                       new double[]{70, 70},
                                                                       new double[]{84, 84, 28},
                                                                       new double[]{4620, 4620, 4620, 4620},
                                                                       new double[]{4290, 4290, 1430,4290, 4290}
                                                                     };

    /// <summary>
    /// Interior derivative divisors, each the sum of squares of the matching ramp: 5-point gives
    /// 4+1+0+1+4 = 10, and 7-point gives 9+4+1+0+1+4+9 = 28.
    /// </summary>
    private double[] m_derivativeNormalizationConstants = new[] { 10.0d, 28.0d, 60.0d, 110.0d };

    /// <summary>
    /// Fits one least-squares straight line to the x/y pairs and returns the line's value at every
    /// x, in x order, so the result has xValues.Length entries.
    /// </summary>
    public IDoubleVector GetLinearizedData(IDoubleVector xValues, IDoubleVector yValues)
    {
      double slope = 0.0;
      double intercept = 0.0;

      DoubleVector linearizedData = new DoubleVector(xValues.Length);

      IReadableDoubleVectorOps.CalculateStraightLineFit(xValues, yValues, out slope, out intercept);
      int index = 0;
      foreach (double x in xValues)
      {
        linearizedData.SetDataAt(index++, (slope * x) + intercept);
      }

      return linearizedData;
    }

    public IDoubleVector Smooth(IDoubleVector values, SmoothingDataType smoothingDataType, SavitskyGolayFilter filterType, double differentialValue, double deltaTemperature)
    {
      #region Parameter Checking
      if (values == null)
        throw new System.ArgumentNullException("The data cannot be null.");

      if (filterType == SavitskyGolayFilter.None)
        return values;

      // The filter enum's numeric value is used directly as the window width, and the loops below
      // read that many weights from each table row.
      int numberOfPointPointFilter = Convert.ToInt32(filterType);

      if (values.Length < numberOfPointPointFilter)
        throw new ArgumentOutOfRangeException("The data points are not enough to perform Savitsky-Golay smoothing.");
      #endregion

      IDoubleVector linearizedData = new DoubleVector(values.Length);
      // Half-width: 5 gives 2, so for 10 values, samples 0-1 and 8-9 take the edge paths and
      // samples 2-7 take the interior path.
      int moveIndex = numberOfPointPointFilter / 2;
      int endIndex = values.Length - moveIndex;

      double[] filterCoefficients = GetFilterCoefficients(filterType, smoothingDataType);
      double[][] offSetCoefficients = GetOffSetCoefficients(filterType, smoothingDataType);
      for (int index = 0; index < values.Length;index++)
      {
        int countForRegularCoefficient = -1;
        double numerator = 0.0f, denominator = 0;
        if (index < moveIndex)
        {
          // The first sample takes the last row: with 5 points, index 0 uses row 1 and index 1
          // uses row 0, and both read values[0..4].
          int offsetIndex = moveIndex - (index + 1);
          denominator = (smoothingDataType == SmoothingDataType.Fluorescence) ? offSetCoefficients[offsetIndex].Sum() : m_derivativeNormalizationEndPointsConstants[GetConstantsStorageIndex(filterType)][offsetIndex];
          for (int i = 0; i < numberOfPointPointFilter; i++)
          {
            numerator += values[i] * offSetCoefficients[offsetIndex][i];
          }
        }
        else if (index >= endIndex)
        {
          int counterForEnd = 0;
          // Rows run forward at the end: with 5 points and 10 values, index 8 uses row 0 and index
          // 9 uses row 1.
          int offsetIndex = index - endIndex;
          // The derivative divisor is negated because the window below is read last-to-first,
          // which flips the sign of a slope.
          denominator = (smoothingDataType == SmoothingDataType.Fluorescence) ? offSetCoefficients[offsetIndex].Sum() : -m_derivativeNormalizationEndPointsConstants[GetConstantsStorageIndex(filterType)][offsetIndex];
          // Walks the final w values backwards so that weight 0 lands on the last sample,
          // mirroring the start edge.
          for (int i = values.Length-1; i > values.Length-1 - numberOfPointPointFilter  ; i--)
          {
            numerator += values[i] * offSetCoefficients[offsetIndex][counterForEnd++];
          }
        }
        else
        {
          denominator = (smoothingDataType == SmoothingDataType.Fluorescence) ? filterCoefficients.Sum() : m_derivativeNormalizationConstants[GetConstantsStorageIndex(filterType)];
          // Centered window: for index 5 with 5 points it reads values[3..7] against weights 0..4.
          for (int i = index - moveIndex; i <= (index + moveIndex); i++)
          {
            numerator += values[i] * filterCoefficients[++countForRegularCoefficient];
          }
        }

        // Derivative example: for values rising by m per sample, the 5-point interior sum is 10m.
        // Dividing by 10 gives m, which is then multiplied by differentialValue/deltaTemperature.
        linearizedData.SetDataAt(index, (smoothingDataType == SmoothingDataType.Fluorescence) ? (numerator / denominator) : (numerator*(differentialValue/denominator/deltaTemperature)));
      }

      return linearizedData;
    }

    /// <summary>
    /// Chooses the interior weight row for the filter; any data type other than Fluorescence gets
    /// the derivative ramp.
    /// </summary>
    private double[] GetFilterCoefficients(SavitskyGolayFilter filterPoint, SmoothingDataType dataType)
    {
      double[][] coefs = (dataType == SmoothingDataType.Fluorescence) ? m_SGPointCoefficients : m_SGDerivatePointCoefficients;
      return (coefs[GetConstantsStorageIndex(filterPoint)]);
    }

    /// <summary>
    /// Makes the same choice for the edge tables, returning every row for the window.
    /// </summary>
    private double[][] GetOffSetCoefficients(SavitskyGolayFilter filterPoint, SmoothingDataType dataType)
    {
      double[][][] coefs = (dataType == SmoothingDataType.Fluorescence) ? m_offsetCoefficients : m_offsetDerivativeCoefficients;
      return (coefs[GetConstantsStorageIndex(filterPoint)]);
    }

    /// <summary>
    /// Maps a filter to the row index shared by every coefficient and constant table; any other
    /// filter value yields -1.
    /// </summary>
    private int GetConstantsStorageIndex(SavitskyGolayFilter filter)
    {
      switch(filter)
      {
        case (SavitskyGolayFilter.FivePoints) :
          return 0;
        case (SavitskyGolayFilter.SevenPoints):
          return 1;
        case (SavitskyGolayFilter.NinePoints):
          return 2;
        case (SavitskyGolayFilter.ElevenPoints):
          return 3;
        default:
          return -1;
      }
    }
  }
}
