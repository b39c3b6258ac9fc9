/*
 * Hosts the restore view model in a window that MEF exports as a new instance per import. When MEF
 * sets the view model, the window gives it hooks for message boxes, for the per-item result dialog
 * and for closing, and then makes it the DataContext. The Loaded event and search-box searches go
 * to the view model, and are ignored while none is set.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Archiving
{
    [Export(typeof(Agilent.AriaMx.Infrastructure.IRestoreExperimentDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RestoreExperimentDialog : Window, Agilent.AriaMx.Infrastructure.IRestoreExperimentDialog
    {
        public RestoreExperimentDialog()
        {
            InitializeComponent();
            // This runs on Loaded rather than in the constructor because MEF sets the imported
            // view model only after construction.
            this.Loaded += (s, e) => { if (ViewModel != null) ViewModel.OnViewLoaded(); };
            searchTxtBox.OnSearch += (s, e) =>
            {
                SearchTextEventArgs args = e as SearchTextEventArgs;
                if (ViewModel != null) ViewModel.SearchFiles(args.Keyword);
                // Marking the search handled stops the event from travelling further.
                e.Handled = true;
            };
        }

        [Import]
        public RestoreExperimentViewModel ViewModel
        {
            get { return DataContext as RestoreExperimentViewModel; }
            set
            {
                // The hooks are set before the bindings take the view model, since the close
                // command captures CloseDialogAction when it is first read.
                value.ShowMessageAction = this.ShowMessageBox;
                value.ShowRestoreOperationItemsStatusAction = ShowRestoreOperationItemsStatus;
                value.CloseDialogAction = Close;
                DataContext = value;
            }
        }

        /// <summary>
        /// Opens dialog to show items succesfully and failed to restore
        /// </summary>
        /// <param name="list">KeyValuePair ExperimentFileName, Reason</param>
        private void ShowRestoreOperationItemsStatus(string message, List<KeyValuePair<string, string>> list, MessageBoxCustomIcon messageIcon)
        {
            // A null list shows nothing, but an empty list still opens the result dialog.
            if (list != null)
            {
                // The result dialog comes from the service locator and is owned by this window, so
                // ShowDialog blocks here until it closes.
                var archivalResultDialog = ServiceLocator.Current.GetInstance<ArchivalResultDialog>();
                archivalResultDialog.ItemsSource = list;
                archivalResultDialog.MessageIcon = messageIcon;
                archivalResultDialog.Message = message;
                archivalResultDialog.Title = LocalizationManager.RestoreTitle;
                archivalResultDialog.Owner = this;
                archivalResultDialog.ShowDialog();
            }
        }

        private void DataGridRow_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
        {
            // Handling the request stops the grid from scrolling when a row asks to be brought
            // into view.
            e.Handled = true;
        }
    }
}
