/*
 * Code-behind for a modal export window whose imported view model supplies the data and the logic.
 * The window passes its own closing, a folder browser and a message box into that view model, and
 * sends search-box keywords and grid checkbox clicks to it. Closing through CloseDialog reports
 * true, while the cancel button reports false.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;


using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// Interaction logic for DatabaseFileExportDialog.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class DatabaseFileExportDialog : Window
    {
        /// <summary>
        /// The setter stores the imported view model as DataContext and hands it this dialog's
        /// close and message box.
        /// </summary>
        [Import]
        public DatabaseFileExportViewModel ViewModel
        {
            get
            {
                return DataContext as DatabaseFileExportViewModel;
            }
            set
            {
                // DataContext is the only storage, so the getter returns null until this setter
                // has run.
                DataContext = value;
                // The view model calls these delegates to close this window, pick a folder and
                // prompt the user. Each delegate is bound to this instance, so each dialog's view
                // model acts on its own window.
                value.CloseDialog = CloseDialog;
                value.OpenBrowseFolderDialog = MainMenuView.ShowBrowseFolderDialog;
                value.ShowMessageBoxFunc = (message, caption, button, icon) => this.ShowMessageBox(message, caption, button, icon);
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseFileExportDialog"/> class.
        /// </summary>
        public DatabaseFileExportDialog()
        {
            InitializeComponent();
            // The search box raises OnSearch with SearchTextEventArgs carrying the keyword. The
            // handler marks the event handled so no outer handler processes it again.
            this.searchTxtBox.OnSearch += (s, e) =>
            {
                SearchTextEventArgs eventArgs = e as SearchTextEventArgs;
                ViewModel.SearchFiles(eventArgs.Keyword);
                e.Handled = true;
            };
          
        }
        #endregion Constructors

        #region Class Interface Methods

        public void CloseDialog()
        {
            // Setting DialogResult to true makes ShowDialog return true for the caller, and the
            // explicit Close follows.
            this.DialogResult = true;
            this.Close();
        }

        #endregion Class Interface Methods
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, assigning DialogResult on a window opened with ShowDialog also closes it, so
            // no Close call is needed here.
            this.DialogResult = false;
        }

       private void HierarchicalExperimentDataGrid_CheckBoxClicked(object sender, RoutedEventArgs e)
        {
            // Each checkbox click in the grid asks the view model to re-evaluate which experiments
            // are selected.
            ViewModel.ExperimentSelectionChanged();
        }
    }
}
