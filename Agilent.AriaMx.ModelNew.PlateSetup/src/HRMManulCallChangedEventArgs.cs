/*
 * An OpticalPathEventArgs whose manual call text and checked flag stay publicly settable.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class HRMManulCallChangedEventArgs : OpticalPathEventArgs
    {
        public string ManualCall { get; set; }
        public bool IsChecked { get; set; }

    }
}
