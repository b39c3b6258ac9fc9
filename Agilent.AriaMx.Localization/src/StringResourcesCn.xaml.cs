using System.Windows.Controls;

namespace Agilent.AriaMx.Localization
{
    /// <summary>
    /// Interaction logic for StringResourcesCn.xaml
    /// </summary>
    public partial class StringResourcesCn : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this control's markup and any resources declared there.
        /// </summary>
        public StringResourcesCn()
        {
            InitializeComponent();
        }
    }
}
