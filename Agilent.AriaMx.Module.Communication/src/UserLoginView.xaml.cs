using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;


namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Interaction logic for UserLoginView.xaml
    /// </summary>
    public partial class UserLoginView : Window
    {
        /// <summary>
        /// Builds the dialog with its own view model, which gets the message box and the close
        /// callback it calls.
        /// </summary>
        public UserLoginView()
        {
            InitializeComponent();
            ViewModel = new UserLoginViewModel();
            ViewModel.ShowMessageBox = (message, caption, button, icon) => this.ShowMessageBox(message, caption, button, icon);
            ViewModel.CloseUserLogin = CloseDialog;
        }

        #region Properties

        public UserLoginViewModel ViewModel
        {
            get { return DataContext as UserLoginViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Callbacks from UserLoginViewModel

        /// <summary>
        /// Called back by the view model after a successful login; it closes the dialog with a true
        /// result and always returns null.
        /// </summary>
        public string CloseDialog()
        {
            DialogResult = true;
            Close();

            return null;
        }
        #endregion

        #region Event Handlers

        private void CancelLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return in the password box starts the login directly, without using the
            // Login button.
            if (e.Key == Key.Return)
            {
                ViewModel.Login();

                // Focus then moves to the Login button, taking it away from the password box.
                loginBtn.Focus();
            }
        }

        /// <summary>
        /// The password box cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = ((PasswordBox)sender).Password;
        }

        #endregion
    }
}
