    /*
     * Keeps plateau and ramp readings apart, each as StepData keyed by integer.
     */
    using System.Collections.Generic;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    interface IOpticPathData
    {
        IDictionary<int, StepData> PlateauCycleDataList { get; }

        IDictionary<int, StepData> RampCycleDataList { get; }
    }
}
