using System;
using System.Collections;

namespace Agilent.AriaMx.Math
{
    /// <summary>
    /// IReadableIntegerVector
    /// </summary>
    public interface IReadableIntegerVector : IEnumerable
    {
        //  Number of elements in the vector.
        int Length { get; }

        //  Return the value of the component at index.
        int this[int index] { get; }

        /// <summary>
        /// This method convert the int vector to string format.
        /// </summary>
        /// <returns>returns the int vector string</returns>
        string ToString();

        /// <summary>
        /// Convert the vectors to a printable string.
        /// </summary>
        /// <param name="scanlineStride">scan line stride</param>
        /// <param name="delimiter">each int value separated by this delimiter </param>
        /// <returns>string value with specified delimiter</returns>
        string ToString(int scanlineStride, string delimiter);

        /// <summary>
        /// method to check if the rows contains i
        /// </summary>
        /// <param name="i">int value to check</param>
        /// <returns>returns true if rows contains i else returns false</returns>
        bool Contains(int i);
    }
}
