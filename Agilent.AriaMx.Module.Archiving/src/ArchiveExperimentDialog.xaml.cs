/*
 * Provides the archive-experiments window, which gets its view model through a MEF import. The
 * ViewModel setter wires the view model's callbacks to this window's methods and then makes it the
 * DataContext. Text entered in the search box goes to the view model's SearchFiles. When the view
 * model reports per-item results, a new ArchivalResultDialog is shown modally, owned by this
 * window. When the view model asks to create an archive database, this window closes and the
 * create dialog opens, owned by the main window.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Microsoft.Practices.ServiceLocation;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Archiving {
    [Export(typeof(IArchiveExperimentDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ArchiveExperimentDialog:Window, IArchiveExperimentDialog {

        #region Constructors
        public ArchiveExperimentDialog() {
            InitializeComponent();
            // Marks the search event handled so it goes no further. The search runs only once the
            // view model has been imported.
            searchTxtBox.OnSearch += (s, e) => {
                SearchTextEventArgs searchTextEventArgs = e as SearchTextEventArgs;
                if (ViewModel != null) {
                    ViewModel.SearchFiles(searchTextEventArgs.Keyword);
                }
                e.Handled = true;
            };
        }

        #endregion SearchDialog

        #region Automatic Properties

        [Import]
        public ArchiveExperimentViewModel ViewModel {
            // Reads back whatever DataContext holds, cast to the view model type. It is null until
            // the import has run the setter.
            get { return ( ArchiveExperimentViewModel ) DataContext; }
            set {
                // The hooks are set before the bindings take the view model, since the close
                // command captures CloseDialogAction when it is first read.
                value.ShowMessageAction = this.ShowMessageBox;
                value.ShowArchiveOperationItemsStatusAction = ShowArchiveOperationItemsStatus;
                value.OpenCreateArchiveDatabaseDialog = OpenCreateArchiveDatabase;
                value.CloseDialogAction = Close;
                DataContext = value;
            }
        }
        #endregion

        #region Private Methods

        void OpenCreateArchiveDatabase() {
            var dialog = ServiceLocator.Current.GetInstance<CreateArchiveDatabaseDialog>();
            if (dialog != null)
            {
                // This window is closed before the new dialog is shown. The new dialog is
                // therefore owned by the main window rather than by a window that is closing.
                Close();
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// A null list shows nothing. An empty list still opens the result dialog with an empty
        /// grid.
        /// </summary>
        private void ShowArchiveOperationItemsStatus(string message, List<KeyValuePair<string, string>> list, MessageBoxCustomIcon messageIcon) {
            if (list != null) {
                // ArchivalResultDialog is exported as NonShared, so each call gets a fresh window.
                // That matters because a closed window cannot be shown again.
                var dialog = ServiceLocator.Current.GetInstance<ArchivalResultDialog>();              
                dialog.ItemsSource = list;
                dialog.MessageIcon=messageIcon;
                dialog.Message = message;
                dialog.Title = Localization.LocalizationManager.ArchiveTitle;
                dialog.Owner = this;
                dialog.ShowDialog();
            }

        }        
        #endregion

        #region Event Handlers
        private void DataGridRow_RequestBringIntoView( object sender, RequestBringIntoViewEventArgs e )
        {
            // Marking the request handled stops the grid from scrolling a row into view when that
            // row is selected or focused.
            e.Handled = true;
        }

        #endregion



    }

}
