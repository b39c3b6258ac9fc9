/*
 * Shows a dialog backed by a new AssignAlleleDyeDialogViewModel. Its button sets the view model's
 * ConvertStatus to true and then closes, so a caller can read ConvertStatus through ViewModel
 * after the dialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for AssignAlleleDyeDialog.xaml
    /// </summary>
    public partial class AssignAlleleDyeDialog : Window
    {
        public AssignAlleleDyeDialog()
        {
            InitializeComponent();
            ViewModel = new AssignAlleleDyeDialogViewModel();
        }

        public AssignAlleleDyeDialogViewModel ViewModel
        {
            get { return this.DataContext as AssignAlleleDyeDialogViewModel; }
            set { this.DataContext = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ConvertStatus = true;
            Close();
        }

    }
}
