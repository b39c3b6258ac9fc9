using System;
using System.Collections;
using System.Collections.Generic;
namespace Agilent.AriaMx.Math
{
    /// <summary>
    /// This class allows the user to set up an analytical function, and get access
    /// through an indexer.
    /// </summary>
    public class AnalyticalDoubleVector:IReadableDoubleVector
    {
        /// <summary>
        /// Called on every index read; nothing is cached, so the delegate must be cheap and give
        /// the same value for the same index.
        /// </summary>
        private GetAt m_getAt;

        public AnalyticalDoubleVector(GetAt getAt, int length)
        {
            m_getAt = getAt;
            Length = length;
			
        }

		public int Length { get; private set; }
		public double this[int index] { get { return m_getAt(index); } }

		public bool HaveDataAt(int index)
		{
			// A NaN from the function counts as a gap, the same convention the stored vectors use.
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
