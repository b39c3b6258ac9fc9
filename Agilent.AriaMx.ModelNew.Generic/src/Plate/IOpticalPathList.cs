/*
 * Declares a typed element list whose count is also exposed as OpticalPathCount, with a matching
 * SetOpticalPathCount.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.Generic.Plate
{
    public interface IOpticalPathList<TOpticalPath> : IElementList<TOpticalPath>
    {
        int OpticalPathCount { get; set; }
        void SetOpticalPathCount(int newCount);
    }

}
