/*
 * Shows the instrument connection window and ends it with a true dialog result when its button is
 * clicked.
 */
using System.Windows;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Interaction logic for InstrumentConnectionView.xaml
    /// </summary>
    public partial class InstrumentConnectionView : Window
    {
        public InstrumentConnectionView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
