/*
 * Statistics, straight-line fitting, equality, formatting and test assertions over
 * IReadableDoubleVector, several of them written as extension methods. The statistics skip NaN
 * entries, so sums, means and deviations count only positions with data, and the array overloads
 * pool those counts across non-null vectors. The fitting methods add up paired sums over positions
 * where both vectors have data and restrict them to an index range through DoubleSubVector. They
 * can turn the resulting line back into a vector through LinearProvider and
 * AnalyticalDoubleVector.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Math.Math;
namespace Agilent.AriaMx.Math
{
	public static class IReadableDoubleVectorOps
	{
		public delegate double ComputeScalar(IReadableDoubleVector vector);

		/// <summary>
		/// A null vector, or one with no data, gives double.MaxValue.
		/// </summary>
		public static double GetMin(this IReadableDoubleVector vector)
		{

			if (vector == null)
			{
				return double.MaxValue;
			}

			double min = double.MaxValue;
			for (int i = 0; i < vector.Length; i++)
			{
				if (vector.HaveDataAt(i))
				{
					min = System.Math.Min(min, vector[i]);
				}
			}

			return min;
		}

		/// <summary>
		/// Mirrors GetMin: a null vector or one with no data gives double.MinValue.
		/// </summary>
		public static double GetMax(IReadableDoubleVector vector)
		{
			if (vector == null)
			{
				return double.MinValue;
			}

			double max = double.MinValue;
			for (int i = 0; i < vector.Length; i++)
			{
				if (vector.HaveDataAt(i))
				{
					max = System.Math.Max(max, vector[i]);
				}
			}

			return max;
		}
		/// <summary>
		/// count is set to the number of non-NaN entries, for callers that divide by it.
		/// </summary>
		public static double GetSum(IReadableDoubleVector vector, out int count)
		{
			count = 0;

			if (vector == null)
			{
				return 0;
			}

			double sum = 0;
			for (int i = 0; i < vector.Length; i++)
			{
				if (vector.HaveDataAt(i))
				{
					count++;
					sum += vector[i];
				}
			}

			return sum;
		}

		public static double GetSum(IReadableDoubleVector vector)
		{
			int count;
			return GetSum(vector, out count);
		}
		public static double GetMean(this IReadableDoubleVector vector)
		{
			int count;
			double sum = GetSum(vector, out count);
			// With no data this is 0 / 0, so the mean is NaN.
			return sum / count;
		}

		public static double GetVariance(this IReadableDoubleVector vector)
		{
			double variance = 0;
			double mean = GetMean(vector);
			// Divides by count - 1 over the entries with data: [1, 2, 3] has mean 2 and squared
			// deviations 1 + 0 + 1 = 2, so the variance is 1. Length 0 or 1 gives 0.
			if (vector.Length > 1)
			{
				int count;
				double sumSquaredDeviations = GetSumOfSquaredDeviations(vector, mean, out count);
				variance = sumSquaredDeviations / (count - 1);
			}

			return variance;
		}
		public static double GetSumOfSquaredDeviations(IReadableDoubleVector doubleVector, double mean, out int count)
		{
			count = 0;
			// A NaN mean returns NaN with count 0 before the null check, so a vector with no data
			// carries NaN on into the standard deviation.
			if (double.IsNaN(mean))
			{
				return double.NaN;
			}

			if (doubleVector == null)
			{
				return 0;
			}

			double sum = 0;
			for (int i = 0; i < doubleVector.Length; i++)
			{
				if (doubleVector.HaveDataAt(i))
				{
					double x = doubleVector[i];
					double xMinusMean = x - mean;
					double xMinusMeanSquared = xMinusMean * xMinusMean;
					count++;
					sum += xMinusMeanSquared;
				}
			}

			return sum;
		}
		/// <summary>
		/// Sample form: the square root of the sum over count - 1.
		/// </summary>
		public static double GetSampleStandardDeviation(int count, double mean, double sumOfSquaredDeviations)
		{
			return System.Math.Sqrt(sumOfSquaredDeviations / (count - 1));
		}
		public static double GetSampleStandardDeviation(this IReadableDoubleVector doubleVector)
		{
			if (IsEmpty(doubleVector))
			{
				return double.NaN;
			}

			// Length, not the count of entries with data, decides the one-element case.
			if (doubleVector.Length == 1)
			{
				return 0;
			}

			double mean = GetMean(doubleVector);
			int count;
			double sumOfSquaredDeviations = GetSumOfSquaredDeviations(doubleVector, mean, out count);
			return GetSampleStandardDeviation(count, mean, sumOfSquaredDeviations);
		}

		/// <summary>
		/// Pools across vectors: the sums and counts of non-NaN entries are added together, and
		/// null vectors are skipped.
		/// </summary>
		public static double GetSum(IReadableDoubleVector[] vectors, out int count)
		{
			count = 0;
			double sum = 0;
			for (int i = 0; i < vectors.Length; i++)
			{
				IReadableDoubleVector currentVector = vectors[i];
				if (currentVector == null)
				{
					continue;
				}

				int currentCount;
				double currentSum = GetSum(currentVector, out currentCount);
				count += currentCount;
				sum += currentSum;
			}

			return sum;
		}

		public static double GetMean(IReadableDoubleVector[] vectors)
		{
			int count;
			double sum = GetSum(vectors, out count);
			return sum / count;
		}
		public static double GetSumOfSquaredDeviations(IReadableDoubleVector[] vectors, double mean, out int count)
		{
			count = 0;
			if (vectors == null)
			{
				return double.NaN;
			}

			count = 0;
			double sum = 0;
			for (int i = 0; i < vectors.Length; i++)
			{
				IReadableDoubleVector currentVector = vectors[i];
				if (currentVector == null)
				{
					continue;
				}

				int currentCount;
				// The same pooled mean is used for every vector, so this gives deviations from the
				// overall mean, not from each vector's own mean.
				double currentSum = GetSumOfSquaredDeviations(currentVector, mean, out currentCount);
				count += currentCount;
				sum += currentSum;
			}

			return sum;
		}
		public static double GetSampleStandardDeviation(IReadableDoubleVector[] vectors)
		{
			if (IsEmpty(vectors))
			{
				return double.NaN;
			}

			double mean = GetMean(vectors);
			int count;
			double sumOfSquaredDeviations = GetSumOfSquaredDeviations(vectors, mean, out count);
			return GetSampleStandardDeviation(count, mean, sumOfSquaredDeviations);
		}
		public static bool IsEmpty(IReadableDoubleVector doubleVector)
		{
			return doubleVector == null || doubleVector.Length == 0;
		}

		public static bool IsEmpty(IReadableDoubleVector[] vectors)
		{
			if (vectors == null || vectors.Length == 0)
			{
				return true;
			}

			// True when every vector is null or of length 0; vectors holding only NaN still count
			// as non-empty.
			return vectors.All(v => IsEmpty(v));
		}
		/// <summary>
		/// True only when every vector is non-null, long enough and non-NaN at i; an empty array
		/// gives true.
		/// </summary>
		public static bool HaveDataAt(IReadableDoubleVector[] inputs, int i)
		{
			for (int j = 0; j < inputs.Length; j++)
			{
				IReadableDoubleVector inputVector = inputs[j];

				if (inputVector == null || i >= inputVector.Length || inputVector.HaveDataAt(i) == false)
				{
					return false;
				}
			}

			return true;
		}
		public static bool HaveDataAt(IReadableDoubleVector input, int i)
		{
			// Reads the value directly instead of calling the vector's own HaveDataAt. It returns
			// false for a null vector or an index past the end.
			return input != null && i < input.Length && double.IsNaN(input[i]) == false;
		}
		public static int GetMaxLength(IReadableDoubleVector[] inputs)
		{
			int maxLength = 0;

			for (int i = 0; i < inputs.Length; i++)
			{
				IReadableDoubleVector currentVector = inputs[i];

				// A null vector counts as length 0.
				int length = currentVector == null ? 0 : currentVector.Length;
				maxLength = System.Math.Max(maxLength, length);
			}

			return maxLength;
		}
		public static int GetMaxLength(IReadableDoubleVector doubleVector1, IReadableDoubleVector doubleVector2)
		{
			int doubleVector1Length = doubleVector1 == null ? 0 : doubleVector1.Length;

			int doubleVector2Length = doubleVector2 == null ? 0 : doubleVector2.Length;

			return System.Math.Max(doubleVector1Length, doubleVector2Length);
		}
		public static void CalculateSums(IReadableDoubleVector X,
		   IReadableDoubleVector Y,
		   out int count,
		   out double sumX,
		   out double sumXSquared,
		   out double sumY,
		   out double sumYSquared,
		   out double sumXY)
		{
			IReadableDoubleVector[] vectors = { X, Y };
			int maxLength = GetMaxLength(vectors);
			count = 0;
			sumX = 0;
			sumXSquared = 0;
			sumY = 0;
			sumYSquared = 0;
			sumXY = 0;

			for (int i = 0; i < maxLength; i++)
			{
				// Only index pairs where both values exist contribute, so count can be below
				// maxLength.
				if (HaveDataAt(vectors, i))
				{
					double currentX = X[i];
					double currentY = Y[i];

					count++;
					sumX += currentX;
					sumXSquared += (currentX * currentX);
					sumY += currentY;
					sumYSquared += (currentY * currentY);
					sumXY += (currentX * currentY);
				}
			}
		}

		public static void CalculateStraightLineFit(IReadableDoubleVector X, IReadableDoubleVector Y, out double slope, out double intercept)
		{
			int count;
			double sumX, sumXSquared, sumY, sumYSquared, sumXY;
			CalculateSums(X, Y, out count, out sumX, out sumXSquared, out sumY, out sumYSquared, out sumXY);

			// Least-squares fit: slope = (N·Σxy − Σx·Σy) / (N·Σx² − (Σx)²). For X = [0, 1, 2] and
			// Y = [1, 3, 5]: N = 3, Σx = 3, Σy = 9, Σxy = 13, Σx² = 5, so slope = (39 − 27) / (15
			// − 9) = 2 and intercept = 3 − 2·1 = 1. With no usable pairs every term is 0 / 0, and
			// both results are NaN.
			double N = count;

			double numerator = N * sumXY - sumX * sumY;
			double denominator = N * sumXSquared - sumX * sumX;
			slope = numerator / denominator;
			double meanX = sumX / N;
			double meanY = sumY / N;
			intercept = meanY - slope * meanX;
		}
		public static void CalculateStraightLineFitInRange(IReadableDoubleVector X,
		   IReadableDoubleVector Y,
		   int startIndex,
		   int endIndex,
		   out double slope,
		   out double intercept)
		{

			// A start past the longer vector gives NaN for both results without fitting.
			if (startIndex > GetMaxLength(X, Y))
			{
				slope = double.NaN;
				intercept = double.NaN;
				return;
			}

			// The range is inclusive; positions past a vector's end read NaN in the sub-vector and
			// drop out of the sums.
			IReadableDoubleVector X1 = new DoubleSubVector(X, startIndex, endIndex);
			IReadableDoubleVector Y1 = new DoubleSubVector(Y, startIndex, endIndex);

			CalculateStraightLineFit(X1, Y1, out slope, out intercept);
		}
		public static void CalculateStraightLineFitInRange(IReadableDoubleVector Y,
		   int startIndex,
		   int endIndex,
		   out double slope,
		   out double intercept)
		{
			// X is the index itself (0, 1, 2, ...). Because the sub-vector offsets reads by
			// startIndex, the fit uses absolute indices, so the intercept is the line's value at
			// index 0, not at startIndex.
			LinearProvider line = new LinearProvider(0, 1);
			AnalyticalDoubleVector X = new AnalyticalDoubleVector(line.GetAt, Y.Length);
			CalculateStraightLineFitInRange(X, Y, startIndex, endIndex, out slope, out intercept);
		}

		public static AnalyticalDoubleVector CalculateStraightLineFitVector(IReadableDoubleVector doubleVector, int startIndex, int endIndex)
		{
			double slope;
			double intercept;

			CalculateStraightLineFitInRange(doubleVector, startIndex, endIndex, out slope, out intercept);
			// This is checked before building a LinearProvider, whose constructor throws on NaN.
			if (double.IsNaN(slope) || double.IsNaN(intercept))
			{
				return null;
			}

			LinearProvider line = new LinearProvider(intercept, slope);
			// The line is evaluated at every index of the full vector, not only over the fitted
			// range.
			return new AnalyticalDoubleVector(line.GetAt, doubleVector.Length);
		}

		public static bool Equals(IReadableDoubleVector vector1, IReadableDoubleVector vector2)
		{
			if (vector1 == null && vector2 == null)
			{
				return true;
			}

			if (vector1 == null != (vector2 == null))
			{
				return false;
			}

			if (vector1.Length != vector2.Length)
			{
				return false;
			}

			int length = vector1.Length;
			if (vector1 != null && vector2 != null)
			{
				for (int i = 0; i < length; i++)
				{
					// Exact comparison: NaN never equals NaN, so two vectors with NaN at the same
					// position are unequal.
					if (vector1[i] != vector2[i])
					{
						return false;
					}
				}
			}

			return true;
		}

		public static string ToString(IReadableDoubleVector vector)
		{
			return ToString(vector, -1, ",");
		}

		public static string ToString(IReadableDoubleVector vector, int scanlineStride, string delimiter)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < vector.Length; i++)
			{
				// Values are formatted by StringBuilder.Append(double), which uses the current
				// culture; where delimiters and line breaks go is left to StringOps.
				sb.Append(vector[i]);

				if (StringOps.NeedDelimiter(i, vector.Length))
				{
					sb.Append(delimiter);
				}

				if (StringOps.NeedNewline(scanlineStride, delimiter, i))
				{
					sb.Append("\n");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Uses an absolute tolerance of 1E-06.
		/// </summary>
		public static void AssertEqualEa(IReadableDoubleVector expected, IReadableDoubleVector actual)
		{
			AssertEqualEa(expected, actual, 1E-06);
		}
		public static void AssertEqualEa(IReadableDoubleVector expected, IReadableDoubleVector actual, double delta)
		{
			if (expected == null != (actual == null))
			{
				throw new AssertException("null mismatch in AssertEqualEa(), expected = " + expected + ", actual = " + actual);
			}

			if (expected.Length != actual.Length)
			{
				throw new AssertException("length mismatch in AssertEqualEa(), expected = " + expected + ", actual = " + actual);
			}

			int length = expected.Length;
			if (expected != null && actual != null)
			{
				for (int i = 0; i < length; i++)
				{
					double ev = expected[i];
					double av = actual[i];
					// NaN must appear at the same positions. Two NaNs pass, because their
					// difference is NaN and NaN > delta is false.
					if (double.IsNaN(ev) != double.IsNaN(av))
					{
						throw new AssertException("NaN mismatch in AssertEqualEa(), i = " + i + ", expectedValue = " + ev + ", actualValue = " + av);
					}

					double diff = System.Math.Abs(ev - av);
					if (diff > delta)
					{
						throw new AssertException("i = " + i + ", expectedValue = " + ev + ", actualValue = " + av + ", delta = " + delta);
					}
				}
			}
		}
	}
}
