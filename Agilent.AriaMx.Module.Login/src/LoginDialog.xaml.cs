/*
 * Modal login window that gets its view model by import and keeps it as DataContext. Once shown,
 * it moves to the foreground and focuses the user name box. The login and change password paths
 * hand the work to the view model. A posted check on closing brings the login back until access is
 * cleared, unless Exit shuts the application down.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Threading;
using Agilent.AriaMx.CommonControls;
using System.Windows.Controls;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    [Export(typeof(ILoginDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class LoginDialog : Window, ILoginDialog
    {
        #region Constructor

        public LoginDialog()
        {
            InitializeComponent();
            // The window handle exists only once the window is shown, so the close button removal
            // and the foreground calls wait for Loaded. A null view model skips the lock check
            // instead of failing.
            Loaded += (s, e) =>
            {
                if (LoginViewModel != null && LoginViewModel.IsLockEnabled == true)
                {
                    HideCloseButton();
                }
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                SetForegroundWindow(hWnd);
                SetActiveWindow(hWnd);
                Keyboard.Focus(usernameTextBox);
            };
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter gives the view model its callback for the change password screen before it
        /// becomes DataContext, so ChangePassword can reach back into this window.
        /// </summary>
        [Import(typeof(LoginViewModel))]
        public LoginViewModel LoginViewModel
        {
            get
            {
                return DataContext != null ? (LoginViewModel)DataContext : null;
            }
            set
            {
                value.ShowChangePasswordAction = ShowChangePasswordScreen;
                DataContext = value;
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// Logs in with the typed password and closes the dialog once access is granted.
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // The password box is read here rather than bound; a failed login leaves the dialog
            // open for another try.
            if (LoginViewModel.Login(passwordBox.Password))
            {
                Close();
            }
        }

        /// <summary>
        /// Shows the change password screen for the typed user name.
        /// </summary>
        private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            LoginViewModel.ChangePassword();
        }

        /// <summary>
        /// Shows the change password screen over this dialog; the password box is emptied for the new password.
        /// </summary>
        private void ShowChangePasswordScreen(ChangePasswordViewModel viewModel)
        {
            // Owner keeps the screen above this dialog. Only a true result, set when the password
            // change succeeds, empties the password typed here.
            var screen = new ChangePasswordScreen { Owner = this, ViewModel = viewModel };
            if (screen.ShowDialog() == true)
            {
                passwordBox.Clear();
            }
        }

        /// <summary>
        /// Leaving without a login ends the application.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 524288;

        private void HideCloseButton()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Clearing the WS_SYSMENU bit removes the system menu and with it the caption's close
            // button; the mask keeps every other style bit.
            int Style = GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU;
            SetWindowLong(hwnd, GWL_STYLE, Style);
        }
        [DllImport("user32.dll")]
        public static extern long SetForegroundWindow(IntPtr hwnd);
        [DllImport("user32.dll")]
        public static extern long SetActiveWindow(IntPtr hwnd);
        #endregion
        #region protected
        protected override void OnClosing(CancelEventArgs eventArgs)
        {
            base.OnClosing(eventArgs);
            // The check is posted so it runs after this close finishes. If access was not cleared,
            // an error is shown and a fresh login dialog, owned by the main window, is shown
            // modally in its place.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (!LoginViewModel.AccessCleared)
                {
                    this.ShowMessageBox(LocalizationManager.LoginToAccessApplication, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    var dialog = ServiceLocator.Current.GetInstance<ILoginDialog>();
                    ((Window)dialog).Owner = Application.Current.MainWindow;
                    ((Window)dialog).ShowDialog();
                }
            }));
        }
        #endregion
    }
}
