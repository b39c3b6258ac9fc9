// A stand-in for the extended WPF toolkit (Microsoft.Windows.Controls), written for this project:
// only the members the code calls.
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// A text box that the views name as a watermarked text box; here a plain text box.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
    }
}
