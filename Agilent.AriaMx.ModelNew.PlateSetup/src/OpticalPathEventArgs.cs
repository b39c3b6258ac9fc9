/*
 * Empty abstract base that groups optical-path change arguments under ElementChangedEventArgs.
 */
namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public abstract class OpticalPathEventArgs : Agilent.AriaMx.ModelNew.Generic.GeneralNew.ElementChangedEventArgs
    {
    }
}
