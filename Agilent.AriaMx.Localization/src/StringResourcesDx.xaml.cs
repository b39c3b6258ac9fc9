using System.Windows.Controls;

namespace Agilent.AriaMx.Localization
{
    /// <summary>
    /// Interaction logic for StringResourcesDx.xaml
    /// </summary>
    public partial class StringResourcesDx : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this control's markup and any resources declared there.
        /// </summary>
        public StringResourcesDx()
        {
            InitializeComponent();
        }
    }
}
