    /*
     * WellData entries keyed by integer, with IsRamp marking ramp rather than plateau data.
     */
    using System.Collections.Generic;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    interface IPlateauData
    {
        IDictionary<int, WellData> WellDataList { get; }

        bool IsRamp { get; }
    }
}
