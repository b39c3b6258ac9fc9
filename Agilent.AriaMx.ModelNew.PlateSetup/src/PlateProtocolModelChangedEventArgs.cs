/*
 * Empty abstract base grouping plate-protocol model change arguments under
 * ElementChangedEventArgs.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public abstract class PlateProtocolModelChangedEventArgs : ElementChangedEventArgs
    {
    }
}
