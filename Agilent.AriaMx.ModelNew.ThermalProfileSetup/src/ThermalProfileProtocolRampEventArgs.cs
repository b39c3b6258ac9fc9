/*
 * Empty abstract base whose protected constructor lets only subclasses create instances.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    public abstract class ThermalProfileProtocolRampEventArgs
    {
        protected ThermalProfileProtocolRampEventArgs() {}
    }
}
