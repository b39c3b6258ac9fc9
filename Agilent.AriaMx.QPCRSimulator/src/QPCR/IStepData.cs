    /*
     * Holds CycleData entries keyed by integer, read-only through this interface.
     */
    using System.Collections.Generic;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    interface IStepData
    {
        IDictionary<int, CycleData> FluorescentStepData { get; }
    }
}
