/*
 * A growable vector of doubles held in a List, where NaN marks a position with no data. Values
 * come in by appending, through the indexer on existing positions, or through SetDataAt, which
 * pads any gap with NaN. Equality compares element by element with another DoubleVector through
 * IReadableDoubleVectorOps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Agilent.AriaMx.Math
{
    public class DoubleVector:IDoubleVector
    {
        public DoubleVector()
        {
            Data = new List<double>();
        }
        /// <summary>
        /// This only reserves room; Length stays 0 until values are added.
        /// </summary>
        public DoubleVector(int capacity)
        {
            Data = new List<double>(capacity);
        }
        /// <summary>
        /// Unlike the capacity-only constructor, this fills every position, so Length equals
        /// capacity.
        /// </summary>
        public DoubleVector(int capacity, double initialValue) : this(capacity)
        {
            for (int i = 0; i < capacity; i++)
            {
                SetDataAt(i, initialValue);
            }
        }

        public List<double> Data { get; private set; }

        public int Length { get { return Data.Count; } }

        public virtual double this[int index] { get { return Data[index]; } set { Data[index] = value; } }

        /// <summary>
        /// Stores the caller's list itself, so later changes on either side affect both.
        /// </summary>
        public void Initialize(List<double> list)
        {
            Data = list;
        }

        public bool HaveDataAt(int index)
        {
            return !double.IsNaN(Data[index]);
        }

        public virtual void Add(double value)
        {
            Data.Add(value);
        }

        public virtual void SetDataAt(int index, double value)
        {
            int currentLength = Length;

            // Writing past the end pads with NaN: on length 2, SetDataAt(5, x) adds NaN at 2, 3
            // and 4, then x at 5, giving length 6.
            if (index >= currentLength)
            {
                for (int i = currentLength; i < index; i++)
                {
                    Data.Add(double.NaN);
                }
                Data.Add(value);
            }
            else
            {
                Data[index] = value;
            }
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

            DoubleVector vector = obj as DoubleVector;

            if (vector == null)
            {
                return false;
            }

            return IReadableDoubleVectorOps.Equals(this, vector);
        }

        public IEnumerator GetEnumerator()
        {
            return Data.GetEnumerator();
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
