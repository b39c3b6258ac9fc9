/*
 * Code-behind for the plots configuration panel; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for PlotsConfigurationPanel.xaml
    /// </summary>
    public partial class PlotsConfigurationPanel : UserControl
    {
        public PlotsConfigurationPanel()
        {
            InitializeComponent();
        }
    }
}
