namespace Agilent.AriaMx.Module.UserManagement
{
    using Agilent.AriaMx.CommonControls;
    using Microsoft.Practices.ServiceLocation;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel.Composition;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Configuration;
using Telerik.Reporting.Processing;
  using Telerik.Reporting;
using System.Windows.Markup;


   public partial class UserSettingsControl :UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>      
       public UserSettingsControl()
        {
            this.InitializeComponent();
            // The view model is resolved from the service locator rather than from the control's
            // import, so it is set as soon as the control is built.
            this.ViewModel = ServiceLocator.Current.GetInstance<UserSettingsViewModel>();
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        [Import]
        public UserSettingsViewModel ViewModel
        {
            get
            {
                return this.DataContext as UserSettingsViewModel;
            }
            private set
            {
                this.DataContext = value;
                // The view model calls these without a null check.
                value.Print = this.Print;
                value.SetFocusOnPasswordTextBox = this.SetFocusOnPasswordChangeBox;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.PropertyChanged += (s, e) =>
                {
                    // The view model empties the retyped password after a save, a cancel or a new
                    // selection; the password boxes follow. A new user starts as a plain user.
                    if (e.PropertyName == "ReTypePassword" && string.IsNullOrEmpty(value.ReTypePassword))
                    {
                        userPasswordEditBox.Clear();
                        RetypePasswordEditBox.Clear();
                        userPasswordBox.Clear();
                        retypePasswordBox.Clear();
                    }
                    else if (e.PropertyName == "NewUser")
                    {
                        userNewRadioButton.IsChecked = true;
                    }
                    else if (e.PropertyName == "SelectedUser")
                    {
                        ShowSelectedUserRole();
                    }
                };
                ShowSelectedUserRole();
            }
        }

        /// <summary>
        /// The edit section shows the role of the selected user; a role is given when the user is created.
        /// </summary>
        private void ShowSelectedUserRole()
        {
            bool isAdmin = ViewModel.SelectedUser != null && ViewModel.SelectedUser.Role == Infrastructure.Role.Admin;
            adminRadioButton.IsChecked = isAdmin;
            userRadioButton.IsChecked = ViewModel.SelectedUser != null && !isAdmin;
        }

        /// <summary>
        /// A password box cannot be bound, so typed text is handed to the view model; a box that
        /// the view model empties has no focus and writes nothing back.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            if (!passwordBox.IsKeyboardFocusWithin)
            {
                return;
            }
            if (passwordBox == userPasswordEditBox)
            {
                ViewModel.SelectedUser.PasswordHash = passwordBox.Password;
            }
            else if (passwordBox == userPasswordBox)
            {
                ViewModel.NewUser.PasswordHash = passwordBox.Password;
            }
            else
            {
                ViewModel.ReTypePassword = passwordBox.Password;
            }
        }

        /// <summary>
        /// The new user takes the role of the checked button.
        /// </summary>
        private void NewUserTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && ViewModel.NewUser != null)
            {
                ViewModel.NewUser.Role = sender == adminNewRadioButton ? Infrastructure.Role.Admin : Infrastructure.Role.User;
            }
        }

        /// <summary>
        /// Prints the user account summary
        /// </summary>
        private void Print()
        {
            try
            {
                // Every field is filled before printing; a failure anywhere is shown to the user
                // instead of thrown.
                UserSettingsPrintSchema report = new UserSettingsPrintSchema();
                report.MainHeader = LocalizationManager.Title;
                // The date uses a fixed en-US format such as "05 Mar 2024  14:07:09" whatever the
                // UI culture; two spaces separate date and time.
                report.Date = LocalizationManager.DateWithColon +  DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                report.DataBaseDetail = LocalizationManager.DataBaseWithColon + this.ViewModel.DatabaseDetailsString;
                report.UserSummaryHeader =LocalizationManager.UserAccntSummary;
                report.UserInformation = ViewModel.UserDetailTable;
                var reportProcessor = new ReportProcessor();

                // Passing null printer settings lets the report processor use its default printing
                // behaviour.
                reportProcessor.PrintReport(report, null);

            }
            catch (Exception ex)
            {
                this.ShowErrorMessageBox(ex.Message);
            }            
        }
        private void SetFocusOnPasswordChangeBox()
        { 
            
            // Moves keyboard focus into the password edit box of the edit user section.
            this.userPasswordEditBox.Focus();

        }
    }
}
