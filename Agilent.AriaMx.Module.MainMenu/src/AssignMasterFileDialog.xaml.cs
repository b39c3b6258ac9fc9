/*
 * Window that binds a new view model through DataContext and returns true from ShowDialog when OK
 * is clicked.
 */
using System.Windows;
using Agilent.AriaMx.Module.MainMenu.ViewModels;


namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// Interaction logic for AssignMasterFileDialog.xaml
    /// </summary>
    public partial class AssignMasterFileDialog : Window
    {
        public AssignMasterFileDialog()
        {
            InitializeComponent();
            ViewModel = new AssignMasterFileViewModel();
            // Must follow the assignment above, because the getter reads back DataContext and
            // would return null before it is set.
            ViewModel.OpenBrowseFolderDialog = MainMenuView.ShowBrowseFolderDialog;
        }

        public AssignMasterFileViewModel ViewModel
        {
            get { return DataContext as AssignMasterFileViewModel; }
            set { DataContext = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window.
            DialogResult = true;
        }
    }
}
