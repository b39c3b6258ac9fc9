/*
 * Fits least-squares polynomials to evenly spaced samples and evaluates them.
 * CalculateFittedPolynomial treats the samples as y at x = 0, 1, 2, … and solves the normal
 * equations (XᵀX)⁻¹Xᵀy, returning coefficients lowest power first. CalculatePolynomialValue
 * evaluates such coefficients. GetPolynomialValue chains the two: it copies a window, shifts it so
 * its first sample is zero, fits it, evaluates the fit at an index relative to the window start,
 * and adds the shift back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Math.Qpcr
{
  public static class Utility
  {
    public static double[] CalculateFittedPolynomial(double[] y, int degree)
    {
      if (y == null)
        throw new ArgumentNullException("y");
      if (y.Length <= 0)
        throw new ArgumentException("Y coordinates has insufficient data.");
      if (degree <= 0)
        throw new ArgumentException("Polynomial equation degree is not valid.");

      // Rows are samples and columns are powers: for 3 samples and degree 1 the matrix is
      // [1,0],[1,1],[1,2].
      Matrix xMatrix = CreateXMatrix(y.Length, degree);
      Matrix yMatrix = CreateYMatrix(y);

      Matrix xMatrixTransposed = xMatrix.Transpose();

      Matrix result1 = xMatrixTransposed.Multiply(xMatrix);
      Matrix result2 = xMatrixTransposed.Multiply(yMatrix);

      Matrix result1Inverse = result1.Inverse();
      Matrix result3 = result1Inverse.Multiply(result2);

      int totalRows = result3.Rows;
      double[] polynomialCoefficients = new double[totalRows];
      // Coefficient i multiplies x^i, the same order CalculatePolynomialValue expects.
      for (int i = 0; i < totalRows; i++)
        polynomialCoefficients[i] = result3.Data[i, 0];
      return polynomialCoefficients;
    }

    private static Matrix CreateXMatrix(int length, int degree)
    {
      Matrix xMatrix = new Matrix(length, degree + 1);
      double[,] data = xMatrix.Data;
      for (int i = 0; i < length; i++)
      {
        for (int j = 0; j <= degree; j++)
        {
          // Math.Pow(0,0) is 1, so the first column is all ones, including row 0.
          data[i, j] = System.Math.Pow(i, j);
        }
      }
      return xMatrix;
    }

    private static Matrix CreateYMatrix(double[] yCoordinates)
    {
      int numberYCoordinates = yCoordinates.Length;
      Matrix yMatrix = new Matrix(numberYCoordinates, 1);
      double[,] data = yMatrix.Data;
      for (int i = 0; i < numberYCoordinates; ++i)
      {
        data[i, 0] = yCoordinates[i];
      }

      return yMatrix;
    }

    public static double CalculatePolynomialValue(double[] polynomailCoefficients, double x, int degree)
    {
      if (polynomailCoefficients == null)
        throw new ArgumentNullException("coefficients");
      // The coefficient count must be exactly degree+1, matching CalculateFittedPolynomial's
      // output for the same degree.
      if (polynomailCoefficients.Length == 0 || polynomailCoefficients.Length != (degree + 1))
        throw new ArgumentException("Coefficients are not sufficient to return the polynomial value.");
      if (double.IsNaN(x))
        throw new ArgumentNullException("x");
      double result = 0.0;
      for (int i = 0; i <= degree; i++)
      {
        result += polynomailCoefficients[i] * System.Math.Pow(x, i);
      }

      return result;
    }

    public static double[] GetPolynomialCoefficients(IDoubleVector values, int degree, int fitPoints, int startIndex, bool offsetStartPoint)
    {
      #region Parameter Checking
      if (values == null || values.Length <= 1)
        throw new ArgumentException("Values must have at least 2 data points.");

      int totalCount = values.Length;

      if (totalCount <= degree)
        throw new ArgumentOutOfRangeException("The data size must greater than degree in order to calculate the polynomial coefficients.");

      // E.g. startIndex 3 with fitPoints 4 uses indices 3..6 and needs at least 7 values.
      int endIndex = (startIndex + fitPoints) - 1;

      if (endIndex > (totalCount - 1))
        throw new IndexOutOfRangeException("The last index (startIndex + fitPoints) must less than data size.");
      #endregion
      double[] coordinates = new double[fitPoints];
      values.Data.CopyTo(startIndex, coordinates, 0, fitPoints);
      if(offsetStartPoint)
      {
        // Subtracting the window's first value makes the fitted curve start near zero;
        // GetPolynomialValue adds that value back.
        coordinates = coordinates.Select(n => n - values[startIndex]).ToArray();
      }
      return Utility.CalculateFittedPolynomial(coordinates, degree);
    }

    public static double GetPolynomialValue(IDoubleVector values, int degree, int fitPoints, int startIndex, int predictedIndex)
    {
      // For polynomial fitting, the first fluorescence value is considered as zero
      // Offset the start point to use 0.0 as start point for polynomial fitting

      double offset = values[startIndex];
      double[] coefficients = Utility.GetPolynomialCoefficients(values, degree, fitPoints, startIndex, true);
      // predictedIndex is measured from startIndex, so a negative value extrapolates before the
      // window and a value past fitPoints-1 extrapolates after it.
      double curveFitValue = Utility.CalculatePolynomialValue(coefficients, predictedIndex, degree);
      curveFitValue = curveFitValue + offset;
      return curveFitValue;
    }
  }
}
