using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// ELEMENT - A class that represents a contiguous sequential buffer of double count (data) values.  It has the flexibility
    /// for data counts to be built sequentially through use of the <c>Add</c> method, but also may have count values set in
    /// random access fashion as well.  When this object is serialized, it layout is also as a contiguous sequential
    /// buffer - see <c>Data</c>.
    /// <para>
    /// This class is serializable.
    /// </para>
    /// <para>
    /// This class is an <c>Element</c> so all its public properties are bindable, and it raises property changed
    /// events.
    /// </para>
    /// <para>
    /// This class is a <c>INotifyCollectionChanged</c>.
    /// </para>
    /// </summary>
    public class DataDoubleVector
        : ElementList<double>, IDataDoubleVector
    {
        /// <summary>
        /// Constructs an empty collection.
        /// </summary>
        public DataDoubleVector()
            : base()
        {
        }

        /// <summary>
        /// Constructs an empty collection.
        /// </summary>
        /// <param name="capacity">The capacity of the collection.</param>
        public DataDoubleVector(int capacity)
            : base(capacity)
        {
        }

        // ( BEGIN IDataDoubleVector Implementation )

        /// <summary>
        /// Gets a reference to the double list.
        /// </summary>
        public List<double> Data
        {
            get
            {
                // This is the backing list itself, not a copy, so writes through it change this
                // vector directly.
                return this.list;
            }
        }

        /// <summary>
        /// The length of the <c>Data</c> property is the same as the vector length, there are no unset values between
        /// value count 0 and <c>Length</c> - 1.
        /// <para>This is the number of values in the <c>Data</c> property.</para>
        /// </summary>
        public int Length
        {
            get
            {
                // Length counts NaN placeholders too, so it can exceed the number of positions
                // that hold data.
                return this.list.Count;
            }
        }

        /// <summary>
        /// Gets or sets the <c>double</c> at the specified index.
        /// </summary>
        /// <value>
        /// The <c>double</c>.
        /// </value>
        public double this[int index]
        {
            get
            {
                return this.list[index];
            }

            set
            {
                this.list[index] = value;
            }
        }

        /// <summary>
        /// Adds the specified value along the end of the <c>Data</c> property.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Add(double value)
        {
            this.list.Add(value);
        }

        // ( END IDataDoubleVector Implementation )

        // ( BEGIN IDoubleVector Implementation )

        public bool HaveDataAt(int index)
        {
            bool ret = false;
            int dataCount = this.list.Count;
            // An index at or past the end has no data. Inside the list, NaN marks an unset
            // position, matching the padding written by SetDataAt.
            if (dataCount > index)
            {
                ret = !double.IsNaN(this.list[index]);
            }
            return ret;
        }

        public virtual void SetDataAt(int index, double value)
        {
            int dataCount = this.list.Count;
            if (index >= dataCount)
            {
                // Gaps are filled with NaN so the list stays contiguous. For example, with count
                // 2, SetDataAt(5, v) adds NaN at 2, 3 and 4, then v at 5, giving count 6.
                for (int n = dataCount; n < index; n++)
                {
                    this.list.Add(double.NaN);
                }
                this.list.Add(value);
            }
            else
            {
                // An in-range write overwrites the value in place. Writing NaN makes HaveDataAt
                // report no data for that index.
                this.list[index] = value;
            }
        }

        // ( END IDoubleVector Implementation )

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Formatting is delegated to IReadableDoubleVectorOps, which reads this vector through
            // its interface.
            return IReadableDoubleVectorOps.ToString(this);
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <param name="scanlineStride">The scanline stride.</param>
        /// <param name="delimiter">The delimiter.</param>
        /// <returns></returns>
        public string ToString(int scanlineStride, string delimiter)
        {
            return IReadableDoubleVectorOps.ToString(this, scanlineStride, delimiter);
        }
    }
}
