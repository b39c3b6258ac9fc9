using System.Windows;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// Print preview window of the experiment file; it is shown modal over the main window.
    /// </summary>
    public class PrintPreviewDialog : Window
    {
    }
}
