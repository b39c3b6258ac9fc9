/*
 * Element-wise operations that write into a caller's IDoubleVector: an average across vectors, a
 * centred moving average, and a binary operation applied by index, with NaN standing for missing
 * data throughout. Lengths come from IReadableDoubleVectorOps.GetMaxLength, and gaps are found
 * with its HaveDataAt helpers. Transpose turns a set of vectors into one row per index, and
 * ToStringTranspose prints those rows one per line.
 */
using Agilent.AriaMx.Math.Math;
using Agilent.AriaMx.Util;
using System;
using System.Linq;
using System.Text;
namespace Agilent.AriaMx.Math
{
	public class IDoubleVectorOps
	{
		/// <summary>
		/// Averages each index over the vectors that are non-null, long enough and non-NaN there.
		/// Inputs [1, NaN, 3] and [3, 5] give [2, 5, 3], and an index with no values gives NaN.
		/// </summary>
		public static void CalculateAverage(IReadableDoubleVector[] inputs, IDoubleVector output)
		{
			int maxLength = IReadableDoubleVectorOps.GetMaxLength(inputs);

			AssertOps.IsTrue(output.Length <= maxLength, output.Length, maxLength);

			// The output is rebuilt from empty and ends with maxLength entries.
			output.Data.Clear();

			int numVectors = inputs.Length;
			int numUsed = 0;
			double userSum = 0;

			for (int i = 0; i < maxLength; i++)
			{
				numUsed = 0;
				userSum = 0;
				for (int j = 0; j < numVectors; j++)
				{
					IReadableDoubleVector vector = inputs[j];
					if (vector == null)
					{
						continue;
					}

					if (i >= vector.Length)
					{
						continue;
					}

					double currentValue = vector[i];
					if (double.IsNaN(currentValue))
					{
						continue;
					}

					numUsed++;
					userSum += currentValue;
				}

				double avg = double.NaN;

				if (numUsed != 0)
				{
					avg = userSum / numUsed;
				}

				output.Add(avg);
			}
		}
		public static void CalculateMovingAverage(IReadableDoubleVector input, int windowSize, IDoubleVector output)
		{
			if (input == null)
			{
				return;
			}

			int length = input.Length;
			for (int j = 0; j < length; j++)
			{
				// The window spans j minus and plus half the size, clipped at both ends; size 3 at
				// j = 0 covers indices 0 and 1 only. A window with no data gives 0 / 0, which is
				// NaN.
				int halfWindowSize = windowSize / 2;
				int startIndex = System.Math.Max(0, j - halfWindowSize);
				int endIndex = System.Math.Min(length - 1, j + halfWindowSize);
				int numUsed = 0;
				double sum = 0;

				for (int i = startIndex; i <= endIndex; i++)
				{
					if (IReadableDoubleVectorOps.HaveDataAt(input, i) == false)
					{
						continue;
					}
					double currentValue = input[i];
					numUsed++;
					sum += currentValue;
				}

				double average = sum / numUsed;
				double currAverage = average;
				output.SetDataAt(j, currAverage);
			}
		}

		public delegate double BinaryFunction(double x, double y);

		public static double Subtract(double x, double y)
		{
			return x - y;
		}
		public static double Divide(double x, double y)
		{
			return x / y;
		}

		public static void Calculate(BinaryFunction binaryFunction, IReadableDoubleVector X, IReadableDoubleVector Y, IDoubleVector output)
		{
			if (output == null)
			{
				throw new ArgumentNullException("Output cannot be null.");
			}

			IReadableDoubleVector[] vectors = { X, Y };
			int maxLength = IReadableDoubleVectorOps.GetMaxLength(vectors);
			// The output is filled through SetDataAt only at indices below maxLength, so any entry
			// beyond that would be left unchanged.
			AssertOps.IsTrue(output.Length <= maxLength, output.Length, maxLength);

			for (int i = 0; i < maxLength; i++)
			{
				double value;
				if (IReadableDoubleVectorOps.HaveDataAt(vectors, i))
				{
					double currentX = X[i];
					double currentY = Y[i];
					value = binaryFunction(currentX, currentY);
				}
				else
				{
					value = double.NaN;
				}

				output.SetDataAt(i, value);
			}
		}

		public static void Subtract(IReadableDoubleVector X, IReadableDoubleVector Y, IDoubleVector output)
		{
			Calculate(new BinaryFunction(Subtract), X, Y, output);
		}
		public static void Divide(IReadableDoubleVector X, IReadableDoubleVector Y, IDoubleVector output)
		{
			Calculate(new BinaryFunction(Divide), X, Y, output);
		}

		public static IDoubleVector[] Transpose(IReadableDoubleVector[] inputs)
		{
			// The row count comes from the first vector alone.
			int maxItemCount = inputs.Length == 0 || inputs[0] == null ? 0 : inputs[0].Length;
			int numVectors = inputs.Length;

			int newArraySize = numVectors;

			int newVectorSize = maxItemCount;

			IDoubleVector[] output = new DoubleVector[newVectorSize];
			for (int i = 0; i < output.Length; i++)
			{
				output[i] = new DoubleVector(newArraySize);
				// Rows are prefilled with NaN because the indexer below can only overwrite
				// existing positions.
				for (int j = 0; j < newArraySize; j++)
				{
					output[i].Add(double.NaN);
				}
			}

			for (int i = 0; i < maxItemCount; i++)
			{
				for (int j = 0; j < numVectors; j++)
				{
					if (inputs[j] == null)
					{
						output[i][j] = double.NaN;
					}
					else
					{
						output[i][j] = inputs[j][i];
					}
				}
			}

			return output;
		}

		public static string ToStringTranspose(IReadableDoubleVector[] vectors, string delimiter)
		{
			StringBuilder sb = new StringBuilder();
			IDoubleVector[] transposedVectors = Transpose(vectors);
			for (int i = 0; i < transposedVectors.Length; i++)
			{
				// Each row is printed with stride -1 and the given delimiter.
				sb.AppendLine(transposedVectors[i].ToString(-1, delimiter));
			}
			return sb.ToString();
		}
	}
}
