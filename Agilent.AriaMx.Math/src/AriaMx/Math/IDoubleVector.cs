using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Math
{
    ///<summary>
    /// Gets the double value at the specified index
    ///</summary>
    public delegate double GetAt(int index);

    /// <summary>
    /// This is Doublevector interface
    /// </summary>
    public interface IDoubleVector : IReadableDoubleVector
    {
        //  Set the value of the element at 'index' to value.
        new double this[int index] { get; set; }

        /// <summary>
        /// Appends a value, extending the vector by one element.
        /// </summary>
        void Add(double value);

        /// <summary>
        /// Sets the element at index to value.
        /// </summary>
        void SetDataAt(int index, double value);

        /// <summary>
        /// Data of the double vector
        /// </summary>
        List<double> Data { get; }
    }
}
