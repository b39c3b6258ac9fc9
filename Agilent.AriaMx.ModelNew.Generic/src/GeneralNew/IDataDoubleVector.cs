using System.Collections.Generic;

using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// An interface (try not to implement it) for an object that represents a contiguous sequential buffer of double count (data) values.
    /// It has the flexibility for data counts to be built sequentially through use of the <c>Add</c> method, but also may have count values
    /// set in random access fashion as well.  When this object is serialized, it layout is also as a contiguous sequential
    /// buffer - see <c>Data</c>.
    /// <para>
    /// NOTE WELL: Usages of this interface should not require a deep knowledge of how the <c>DataDoubleVector</c> supplied by this
    /// repository is serialized.  That is, since object serializers are responsible for walking the objects data fields when serializing,
    /// they would otherwise have to at minimum unwrap any <c>DataDoubleVector</c> if its serialized layout is otherwise different then a
    /// contiguous buffer of doubles.
    /// </para>
    /// </summary>
    public partial interface IDataDoubleVector
        : IDoubleVector
    {
        /// <summary>
        /// Gets a reference to the double counts list.
        /// </summary>
        List<double> Data { get; }
        /// <summary>
        /// The length of the <c>Data</c> property is the same as the vector length, there are no unset values between value count 0 and <c>Length</c> - 1.
        /// <para>This is the number of values in the <c>Data</c> property.</para>
        /// </summary>
        int Length { get; }
        /// <summary>
        /// Adds the specified value along the end of the <c>Data</c> property.
        /// </summary>
        /// <param name="value">The value.</param>
        void Add(double value);
    }
}
