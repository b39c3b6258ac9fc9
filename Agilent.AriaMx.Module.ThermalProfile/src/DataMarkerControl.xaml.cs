/*
 * Code-behind for a data marker view that handles left clicks on its canvas and forwards them to
 * the DataMarkerViewModel in its DataContext.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class DataMarkerControl : UserControl
    {
        #region Constructors

        public DataMarkerControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// In mini mode, a click on a marker that is neither grayed out nor already selected
        /// selects it and raises the selection-changed notification. Separately, every click on a
        /// marker that is not read-only raises the enabled-changed notification.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataMarkerViewModel = DataContext as DataMarkerViewModel;
            if (dataMarkerViewModel.IsMiniMode && !dataMarkerViewModel.IsGrayOut && !dataMarkerViewModel.IsSelected)
            {
                dataMarkerViewModel.IsSelected = true;
                dataMarkerViewModel.OnDataMarkerSelectionChanged();
            }

            if (!dataMarkerViewModel.IsReadOnly)
            {
                dataMarkerViewModel.OnDataMarkerEnabledChanged();
            }          
        }

#endregion Methods
    }
}
