using System.Windows.Controls;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// The item of a thermal profile's segment strip (the run-status bar); it draws nothing of its own.
    /// </summary>
    public class TimeSegment : ContentControl
    {
    }
}
