using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Interaction logic for TouchdownSettingsView.xaml
    /// </summary>
    public partial class TouchdownSettingsView
    {
        public TouchdownSettingsView()
        {
            InitializeComponent();
        }

        #region Private Properties

        #endregion 

        #region Public Properties

        /// <summary>
        /// Gets or sets TouchdownSettingsViewModel
        /// </summary>
        public TouchdownSettingsViewModel TouchdownSettingsViewModel
        {
            get { return DataContext as TouchdownSettingsViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Gets or sets whether user accept the touchdown settings change or not
        /// </summary>
        public bool Result { get; set; }
        #endregion 

        #region Private Methods

        #endregion

        #region Event Handlers

        /// <summary>
        /// OK button clicked event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">routed event argument</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog only closes with Result true once the view model accepts both values;
            // otherwise it stays open and keeps the user's entries.
            if (TouchdownSettingsViewModel.ValidateInput())
            {
                // Result must be set before Close, because the caller reads it after the dialog
                // returns.
                Result = true;
                Close();
            }
            else
            {
                var dialog = new MessageBoxCustom(LocalizationManager.TouchdownSettingsNotInTheValidRange
                            , LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                // The message box is owned by the main window rather than this dialog, so it
                // centres and stays on top there.
                dialog.Dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Cancel button Clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">routed event arguments</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Result is set to false explicitly so a caller that reuses the window never sees an
            // earlier true.
            Result = false;
            Close();
        }

        #endregion
    }
}
