using System.ComponentModel.Composition;
using System.Windows;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.Archiving
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(Agilent.AriaMx.Infrastructure.ITransactionLogDialog))]
    public partial class TransactionDialog : Window, Agilent.AriaMx.Infrastructure.ITransactionLogDialog
    {
        /// <summary>
        /// Unlike the restore dialog, this window does not call the view model when it loads.
        /// </summary>
        public TransactionDialog()
        {
            InitializeComponent();
            searchTxtBox.OnSearch += (s, e) =>
            {
                SearchTextEventArgs args = e as SearchTextEventArgs;
                if (ViewModel != null) ViewModel.SearchFiles(args.Keyword);
                e.Handled = true;
            };
        }

        /// <summary>
        /// Gets Transaction view model
        /// </summary>
        [Import(typeof(TransactionViewModel))]
        public TransactionViewModel ViewModel
        {
            get { return DataContext as TransactionViewModel; }
            set
            {
                value.ShowMessageAction = this.ShowMessageBox;
                value.UpdateTransactionLogColumnsAction = UpdateTransactionLogColumns;
                DataContext = value;
                // The view model calls the hook only on a change, so the opening columns are set here.
                UpdateTransactionLogColumns();
            }
        }

        /// <summary>
        /// Shows the logs of the primary or the archive databases; the first check, while the
        /// XAML loads, finds no view model yet.
        /// </summary>
        private void DatabaseTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.DatabaseType = sender == archiveDatabaseRadioButton ? Agilent.AriaMx.Infrastructure.DatabaseType.Archive : Agilent.AriaMx.Infrastructure.DatabaseType.Primary;
            }
        }

        /// <summary>
        /// To Update columns in Transaction Log Dialog
        /// </summary>
        private void UpdateTransactionLogColumns()
        {
            // Columns are only changed once a view model exists, so until then the XAML defaults
            // apply and every column is visible.
            if (ViewModel != null)
            {
                // Archive Log dialog visible
                if (ViewModel.IsArchiveLogVisible)
                {
                    // The archive log shows source and restore columns, while the other view shows
                    // only the destination; the archive date column is never changed.
                    archiveFromDbColumn.Visibility = Visibility.Visible;
                    archiveToDbColumn.Visibility = Visibility.Collapsed;
                    restoreDateColumn.Visibility = Visibility.Visible;
                    restoreDbColumn.Visibility = Visibility.Visible;
                }
                else
                {
                    archiveFromDbColumn.Visibility = Visibility.Collapsed;
                    archiveToDbColumn.Visibility = Visibility.Visible;
                    restoreDateColumn.Visibility = Visibility.Collapsed;
                    restoreDbColumn.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
