/*
 * Hosts the dialog for adding an instrument: the constructor makes its view model the data context
 * and hands it a callback that closes the window. Pressing Return in the address box asks the view
 * model to add the instrument. Closing the window any other way disposes the view model, which a
 * close through the callback skips.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;


namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Interaction logic for AddInstrumentView.xaml
    /// </summary>
    public partial class AddInstrumentView : Window, ICleanable
    {
        /// <summary>
        /// Set only by the view model's close callback, so Window_Closing can tell a close it drove
        /// from the user closing the window.
        /// </summary>
        private bool m_isTriggerToClose;

        public AddInstrumentView()
        {
            InitializeComponent();
            m_isTriggerToClose = false;
            ViewModel = new AddInstrumentViewModel();
            ViewModel.CloseAddInstrumentDialog = CloseAddInstrumentDialog;
        }

        public AddInstrumentViewModel ViewModel
        {
            get { return DataContext as AddInstrumentViewModel; }
            set { DataContext = value; }
        }

        private string CloseAddInstrumentDialog()
        {
            m_isTriggerToClose = true;
            ipAddressWatermarkTextBox.KeyDown -= ipAddressWatermarkTextBox_KeyDown;
            Close();
            return null;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m_isTriggerToClose)
            {
                ViewModel.DisposeViewModel();
            }
        }

        private void ipAddressWatermarkTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ViewModel.AddInstrument();
                AddBtn.Focus();
            }
        }

        public void CleanUp()
        {
            this.Closing -= Window_Closing;
            ipAddressWatermarkTextBox.KeyDown -= ipAddressWatermarkTextBox_KeyDown;
            ViewModel.CleanUp();
            ViewModel = null;
        }
    }
}
