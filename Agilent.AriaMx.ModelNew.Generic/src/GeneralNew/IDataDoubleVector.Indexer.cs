/*
 * As part of a partial interface, declares a read-write double indexer that hides the indexers
 * inherited from the base interfaces.
 */
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public partial interface IDataDoubleVector : IElementList<double>, IDoubleVector, IReadableDoubleVector
    {
        new double this[int index] { get; set; }
    }
}
