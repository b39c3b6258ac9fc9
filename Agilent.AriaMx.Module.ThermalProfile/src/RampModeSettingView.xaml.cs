using System.Windows;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    
    /// <summary>
    /// Interaction logic for RampModeSettingView.xaml
    /// </summary>
    public partial class RampModeSettingView
    {

        public RampModeSettingView()
        {
            InitializeComponent();
        }
        #region Private Properties

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets RampModeSettingViewModel
        /// </summary>
        public RampModeSettingViewModel RampModeSettingViewModel
        {
            get { return DataContext as RampModeSettingViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Gets or sets whether user accept the ramp mode change or not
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
            // The wait cursor is set and cleared straight away, so no busy cursor stays shown
            // after the dialog closes.
            Mouse.OverrideCursor = Cursors.Wait;
            Mouse.OverrideCursor = null;
            // Result must be set before Close, as the caller reads it once the dialog returns; no
            // input check is made here, unlike the touchdown dialog.
            Result = true;
            Close();
        }

        /// <summary>
        /// Cancel button Clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">routed event arguments</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Result is set to false explicitly so a reused window never reports an earlier
            // acceptance.
            Result = false;
            Close();
        }

        #endregion 
       
    }
}
