    /*
     * Holds a segment's PlateauData entries keyed by integer, with no setter.
     */
    using System.Collections.Generic;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    interface ISegmentData
    {
        IDictionary<int, PlateauData> PlateauDataList { get; }
    }
}
