/*
 * A growable list of ints behind IReadableIntegerVector that exposes its backing List through
 * Data, so callers can change it directly. Equality and text come from IReadableIntegerVectorOps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Agilent.AriaMx.Math
{
	public class IntegerVector:IReadableIntegerVector
	{
		private List<int> m_data;
        public IntegerVector()
        {
            m_data = new List<int>();
        }
        public IntegerVector(int capacity)
        {
            m_data = new List<int>(capacity);
        }
		/// <summary>
		/// Copies the array's elements into a new list sized to fit; a null array throws on
		/// data.Length.
		/// </summary>
		public IntegerVector(int [] data):this(data.Length)
		{
			m_data.AddRange(data);
		}

        public List<int> Data{ get { return m_data; } }

		public int Length { get { return m_data.Count; } }

		/// <summary>
		/// The setter only overwrites existing positions; Add is how this class grows the vector.
		/// </summary>
		public int this[int index] { get { return m_data[index]; } set { m_data[index] = value; } }

        public virtual void Add(int value)
        {
			m_data.Add(value);
        }

		/// <summary>
		/// Instances throw if used as Dictionary keys or in a HashSet.
		/// </summary>
		public override int GetHashCode()
		{
			throw new NotSupportedException();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// Only another IntegerVector can compare equal, not other IReadableIntegerVector
			// types.
			IntegerVector vector = obj as IntegerVector;

            if (vector == null)
            {
                return false;
            }

			return IReadableIntegerVectorOps.Equals(this, vector);
		}

        public IEnumerator GetEnumerator()
        {
            return m_data.GetEnumerator();
        }

		public override string ToString()
		{
			return IReadableIntegerVectorOps.ToString(this);
		}
		public string ToString(int scanlineStride, string delimiter)
		{
			return IReadableIntegerVectorOps.ToString(this, scanlineStride, delimiter);
		}

		public bool Contains(int i)
		{
			return m_data.Contains(i);
		}
	}
}
