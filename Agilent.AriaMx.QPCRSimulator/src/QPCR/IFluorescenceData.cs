    /*
     * Exposes fluorescence results as SegmentData entries keyed by integer, with no setter.
     */
    using System.Collections.Generic;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   interface IFluorescenceData
   {
      IDictionary<int, SegmentData> SegmentDataList { get; }
   }
}
