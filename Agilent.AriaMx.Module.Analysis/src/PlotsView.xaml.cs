/*
 * Shows the plots region with an imported filter panel and an arrange-mode popup attached to a
 * toggle button. The imported view model is the DataContext. A toggle button handler publishes
 * SelectedExperimentModeChangedEvent with the view model's key and the button's checked state.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for PlotsView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "PlotsRegion")]
    public partial class PlotsView : UserControl
    {
        public PlotsView()
        {
            InitializeComponent();
            // The popup is positioned by the callback below rather than by a built-in placement
            // mode.
            arrangeModePopup.CustomPopupPlacementCallback = PlaceArrangeModePopup;
        }

        #region MEFTwoWay Binding Properties
        [Import]
        public PlotsViewModel ViewModel
        {
            get { return DataContext as PlotsViewModel; }
            set { this.DataContext = value; }
        }

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public AnalysisFilterPanel AnalysisFilterPanel
        {
            private get { return analysisFilterPanelContentControl.Content as AnalysisFilterPanel; }
            set
            {
                // Tags the imported panel as the plot view's filter panel before showing it. The
                // getter is private, so outside code can only assign it.
                value.AnalysisFilterPanelType = AnalysisFilterPanelType.PlotView;
                analysisFilterPanelContentControl.Content = value;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Offsets are relative to the target's top-left corner. With a 200x100 popup and a 40-wide
        /// target, the point is (-170, -120): the popup's right edge sits 10 pixels left of the
        /// target's right edge, and its bottom sits 20 pixels above the target's top.
        /// </summary>
        private CustomPopupPlacement[] PlaceArrangeModePopup(Size popupSize, Size targetSize, Point offset)
        {
            var placement1 = new CustomPopupPlacement(
              new Point(-popupSize.Width + targetSize.Width - 10, -popupSize.Height - 20),
              PopupPrimaryAxis.Vertical);

            return new[] { placement1 };
        }
        #endregion

        #region Event Handler
        private void ArrangeModePopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the mouse out of the popup unchecks the toggle button that controls it.
            arrangeModeToggleButton.IsChecked = false;
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton tbtn = sender as ToggleButton;
            // An indeterminate (null) IsChecked is published as false.
            if (tbtn != null)
                EventAggregator.GetEvent<SelectedExperimentModeChangedEvent>().Publish(new KeyValuePair<string, bool>(ViewModel.Key, tbtn.IsChecked ?? false));
        }
        #endregion

    }
}
