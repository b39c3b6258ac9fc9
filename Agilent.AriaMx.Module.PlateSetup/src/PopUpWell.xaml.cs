using System.Windows.Controls;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Interaction logic for PopUpWell.xaml
    /// </summary>
    public partial class PopUpWell : UserControl
    {
        /// <summary>
        /// The constructor only loads the XAML; this view has no logic of its own.
        /// </summary>
        public PopUpWell()
        {
            this.InitializeComponent();
        }
    }
}
