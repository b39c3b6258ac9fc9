/*
 * Empty abstract base grouping well change arguments under ElementChangedEventArgs.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public abstract class PlateProtocolWellEventArgs : ElementChangedEventArgs
    {
    }
}
