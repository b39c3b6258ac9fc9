/*
 * Code-behind for a settings window whose DataContext serves as its view model. OK has the view
 * model apply its state through Update before closing, while Cancel closes without calling it.
 * HRMManualCallingData is a plain bag of settable properties.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    public partial class ManualCallSettingsDialog : Window
    {
        public ManualCallSettingsDialog()
        {
            InitializeComponent();
        }

        public ManualCallSettingDialogViewModel ViewModel
        {
            get { return DataContext as ManualCallSettingDialogViewModel; }
            set { DataContext = value; }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Update runs while the window is still open.
            ViewModel.Update();
            Close();
        }
    }

    public class HRMManualCallingData
    {
        public bool IsApplyToAllCheckedItems { get; set; }
        public string AlleleGroup { get; set; }
        public bool IsChecked { get; set; }
        public int PlateIndex { get; set; }
        public bool IsClearCall { get; set; }
    }
}
