using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Interaction logic for RemoveDatabaseDialog.xaml
    /// </summary>
    [Export(typeof(IRemoveDatabaseDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RemoveDatabaseDialog : Window, IRemoveDatabaseDialog
    {
        #region Constructor
        public RemoveDatabaseDialog()
        {
            InitializeComponent();
            // Unlike the add dialog, this is a synchronous Invoke, so Loaded waits until the
            // attached databases are fetched.
            Loaded += (s, e) => Dispatcher.Invoke((Action)(() => { ViewModel.FetchAttachedDatabasesCommand.Execute(); }), DispatcherPriority.Background, null);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the imported view model, kept as DataContext.
        /// </summary>
        [Import(typeof(RemoveDatabaseViewModel))]
        public RemoveDatabaseViewModel ViewModel
        {
            get
            {
                return (RemoveDatabaseViewModel)DataContext;
            }
            set
            {
                value.ShowMessageAction = this.ShowMessageBox;
                value.CloseDialogAction = Close;
                DataContext = value;
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// Lists the primary or the archive databases; the first check, while the XAML loads, finds no view
        /// model yet.
        /// </summary>
        private void DatabaseTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.DatabaseType = sender == archiveDatabaseRadioButton ? DatabaseType.Archive : DatabaseType.Primary;
            }
        }
        #endregion
    }
}
