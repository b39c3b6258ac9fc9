using System;
using System.Reflection;
using System.Windows;
using System.ComponentModel.Composition;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.Archiving
{
    /// <summary>
    /// Interaction logic for CreateArchiveDatabaseDialog.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CreateArchiveDatabaseDialog : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CreateArchiveDatabaseDialog()
        {
            // Builds the elements declared in the XAML; the named fields such as
            // serverNameComboBox stay null until this has run.
            InitializeComponent();

            // Once loaded, populate the list of available servers at background priority
            Loaded += (s, e) => Dispatcher.Invoke(new Action(() => ViewModel.FetchNetworkDatabaseServersCommand.Execute()), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// ViewModel instance for this dialog
        /// </summary>
        [Import(typeof(CreateArchiveDatabaseViewModel))]
        public CreateArchiveDatabaseViewModel ViewModel
        {
            get { return (CreateArchiveDatabaseViewModel)DataContext; }
            set
            {
                // Set before the bindings read the close command, which captures CloseDialogAction.
                value.ShowMessageAction = this.ShowMessageBox;
                value.CloseDialogAction = CloseDialog;
                // The view model empties the password when the server changes; the box follows.
                value.PropertyChanged += (s, e) => { if (e.PropertyName == "Password" && string.IsNullOrEmpty(value.Password)) usernamePasswordBox.Clear(); };
                DataContext = value;
            }
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        private void CloseDialog()
        {
            // Close raises the Closing event, and a handler there can cancel it, so the window may
            // stay open after this call.
            Close();
        }

        /// <summary>
        /// A password box cannot be bound, so each change is handed to the view model.
        /// </summary>
        private void UsernamePasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = usernamePasswordBox.Password;
        }
    }
}
