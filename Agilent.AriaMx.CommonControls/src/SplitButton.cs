using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// A button that opens its ContextMenu (the choices) below itself when clicked.
    /// </summary>
    public class SplitButton : Button
    {
        /// <summary>
        /// Opens the context menu under the button, then raises Click.
        /// </summary>
        protected override void OnClick()
        {
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
            base.OnClick();
        }
    }
}
