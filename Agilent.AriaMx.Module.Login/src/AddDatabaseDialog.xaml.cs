using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;
namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Interaction logic for AddDatabaseDialog.xaml
    /// </summary>
    [Export(typeof(IAddDatabaseDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AddDatabaseDialog : Window, IAddDatabaseDialog
    {
        public AddDatabaseDialog()
        {
            InitializeComponent();
            // Calling FetchNetworkDatabaseServersCommand is taking some time to get the Database count,Hence to stop from DB connection failed form coming,ase we have added asynchronous call 
            Loaded += (s, e) => Dispatcher.BeginInvoke((Action)(() => { ViewModel.FetchNetworkDatabaseServersCommand.Execute(); }), DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Gets or sets the imported view model, kept as DataContext.
        /// </summary>
        [Import(typeof(AddDatabaseViewModel))]
        public AddDatabaseViewModel ViewModel
        {
            get
            {
                return (AddDatabaseViewModel)DataContext;
            }
            set
            {
                // Set before the bindings read the close command, which captures CloseDialogAction.
                value.ShowMessageAction = this.ShowMessageBox;
                value.CloseDialogAction = Close;
                // The view model empties the password when the server changes; the box follows.
                value.PropertyChanged += (s, e) => { if (e.PropertyName == "Password" && string.IsNullOrEmpty(value.Password)) userPasswordBox.Clear(); };
                DataContext = value;
            }
        }

        /// <summary>
        /// A password box cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void UserPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = userPasswordBox.Password;
        }

        /// <summary>
        /// Shows the primary or the archive databases of the server; the first check, while the
        /// XAML loads, finds no view model yet.
        /// </summary>
        private void DatabaseTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.DatabaseType = sender == archiveDatabaseRadioButton ? DatabaseType.Archive : DatabaseType.Primary;
            }
        }
    }
}
