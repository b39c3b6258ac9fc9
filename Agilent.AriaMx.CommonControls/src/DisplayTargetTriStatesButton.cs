using System.Windows.Controls.Primitives;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// The toggle button of the well type and target filters.
    /// </summary>
    public class DisplayTargetTriStatesButton : ToggleButton
    {
    }
}
