using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.AriaMx.Math
{
    /// <summary>
    /// Readable double vector
    /// </summary>
    public interface IReadableDoubleVector : IEnumerable
    {
        //  Number of elements in the vector.
        int Length { get; }

        //  Return the value of the component at index.
        double this[int index] { get; }

        /// <summary>
        /// checks whether if DoubleVector will have data at specified index
        /// </summary>
        /// <param name="index">index of double vector</param>
        /// <returns>return true if data exist at specified index else return false</returns>
        bool HaveDataAt(int index);

        /// <summary>
        /// convert the double vector to string
        /// </summary>
        /// <returns>retrun the doublevector string</returns>
        string ToString();

        /// <summary>
        /// Convert the vectors to a printable string.
        ///</summary>
        /// <param name="scanlineStride">scan line stride</param>
        /// <param name="delimiter">each double value separated by this delimiter </param>
        /// <returns>string value with specified delimiter</returns>
        string ToString(int scanlineStride, string delimiter);
    }
}
