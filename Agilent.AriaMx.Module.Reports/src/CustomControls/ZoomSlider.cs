using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Reports.CustomControls
{
    /// <summary>
    /// Slider that chooses the report layout; it snaps to whole ticks so that its value is
    /// always one of the layout stops.
    /// </summary>
    public class ZoomSlider : Slider
    {
        public ZoomSlider()
        {
            IsSnapToTickEnabled = true;
        }
    }
}
