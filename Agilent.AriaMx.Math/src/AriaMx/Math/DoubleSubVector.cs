/*
 * Presents an inclusive index range of another readable vector as a vector of its own. It reads
 * through to the backing vector on every access, so later changes to it show through. Positions
 * past the backing vector's end read as NaN and count as having no data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Agilent.AriaMx.Math
{
	public class DoubleSubVector:IReadableDoubleVector
	{
		private IReadableDoubleVector m_backingVector;
		private int m_startIndex;
		private int m_endIndex;


		public DoubleSubVector(IReadableDoubleVector backingVector, int startIndex, int endIndex)
		{
			if (startIndex < 0 || endIndex < 0)
			{
				throw new ArgumentOutOfRangeException("Start or end index must greater than zero.");
			}
			if (startIndex > endIndex)
			{
				throw new ArgumentOutOfRangeException("End index must greater than start index.");
			}
			m_backingVector = backingVector;
			m_startIndex = startIndex;
			m_endIndex = endIndex;
		}

		/// <summary>
		/// Both ends count, so a range from 2 to 4 has length 3.
		/// </summary>
		public int Length { get { return m_endIndex - m_startIndex + 1; } }


		public double this[int index] 
		{
			get
			{
				int retrieveIndex = m_startIndex + index;
				// An index past the backing end gives NaN instead of an exception, which lets a
				// range reach beyond shorter data.
				if (retrieveIndex >= m_backingVector.Length)
				{
					return double.NaN;
				}

				return m_backingVector[retrieveIndex];
			}
		}

		public bool HaveDataAt(int index)
		{
			return !double.IsNaN(this[index]);
		}

		public IEnumerator GetEnumerator()
		{
			return new ReadableDoubleVectorEnumerator(this);
		}
		
		public override string ToString()
		{
			return IReadableDoubleVectorOps.ToString(this);
		}
		public string ToString(int scanlineStride, string delimiter)
		{
			return IReadableDoubleVectorOps.ToString(this, scanlineStride, delimiter);
		}
	}
}
