using System.Windows.Controls;

namespace Agilent.AriaMx.Localization
{
    /// <summary>
    /// Interaction logic for StringResources.xaml
    /// </summary>
    public partial class StringResources : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this control's markup and any resources declared there.
        /// </summary>
        public StringResources()
        {
            InitializeComponent();
        }
    }
}
