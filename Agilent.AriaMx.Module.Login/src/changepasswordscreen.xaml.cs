/*
 * Modal screen that takes the old, new and confirmation passwords and hands them to
 * ChangePasswordViewModel. The view model closes the screen through CloseDialog, which makes
 * ShowDialog return true. Cancel returns false instead.
 */
using System.Windows;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Interaction logic for ChangePasswordScreen.xaml
    /// </summary>
    public partial class ChangePasswordScreen : Window
    {
        public ChangePasswordScreen()
        {
            InitializeComponent();
        }

        public ChangePasswordViewModel ViewModel
        {
            get
            {
                return DataContext as ChangePasswordViewModel;
            }
            set
            {
                DataContext = value;
                // A close action already set on the view model is kept; only an empty one is wired
                // to this screen.
                if (value.CloseChangePasswordDialog == null)
                {
                    ViewModel.CloseChangePasswordDialog = CloseDialog;
                }
            }
        }

        public void CloseDialog()
        {
            // The screen is shown with ShowDialog, so the caller sees true here; LoginDialog
            // clears its password box only in that case.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Hands the typed passwords to the view model, which closes the screen once the password is changed.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ChangePassword(oldPasswordBox.Password, newPasswordBox.Password, confirmPasswordBox.Password);
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
