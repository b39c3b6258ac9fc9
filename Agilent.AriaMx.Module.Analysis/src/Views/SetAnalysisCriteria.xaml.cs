using Agilent.AriaMx.Infrastructure;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using C1.WPF.C1Chart;
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.PlateSetup;

namespace Agilent.AriaMx.Module.Analysis.Views
{
    /// <summary>
    /// Interaction logic for SetAnalysisCriteria.xaml
    /// </summary>
    [ViewExport(RegionName = RegionNames.ANALYSIS_CRITERIA_REGION)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SetAnalysisCriteria : UserControl
    {
        public SetAnalysisCriteria()
        {
            InitializeComponent();

            //Custom Callback - Since I was unable to get this to work from the XAML I did it via code-behind.
            arrangeModePopup.CustomPopupPlacementCallback += PlaceArrangeModePopup;
        }

        #region Properties

        //Main view model
        [Import]
        public SetAnalysisCriteriaViewModel ViewModel { private get { return DataContext as SetAnalysisCriteriaViewModel; } set { DataContext = value; } }

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public AnalysisFilterPanel AnalysisFilterPanel
        {
            private get { return analysisFilterPanelContentControl.Content as AnalysisFilterPanel; }
            // The panel is tagged as the SetAnalysisCriteria variant before it is shown in this
            // view.
            set
            {
                value.AnalysisFilterPanelType = AnalysisFilterPanelType.SetAnalysisCriteria;
                analysisFilterPanelContentControl.Content = value;
            }
        }

        /// <summary>
        /// Callback desired placement of the Pop-up
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private CustomPopupPlacement[] PlaceArrangeModePopup(Size popupSize, Size targetSize, Point offset)
        {
            //While there are many more options for placement, the examples are all that was needed.
            //More info: https://msdn.microsoft.com/en-us/library/ms753260.aspx, https://msdn.microsoft.com/en-us/library/system.windows.controls.primitives.popupprimaryaxis.aspx

            // stack overflow: http://stackoverflow.com/questions/4600216/popup-placement-on-wpf

            CustomPopupPlacement myPopup = new CustomPopupPlacement(new Point(-popupSize.Width + targetSize.Width + -14, -popupSize.Height + -20), PopupPrimaryAxis.Vertical);

            //Make a list of the placements in the order they should try positions - only the one entry, since it will often set the top of the popup off screen 
            return new CustomPopupPlacement[] {
            myPopup};
        }

        #endregion Properties

        #region Methods
        private void PlateGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the grid width less 4 to the view model, e.g. 804 becomes 800.
            ViewModel.UpdateContainerWidth(e.NewSize.Width - 4);
        }

        private void ScrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //default scroll behavior is to automatically scroll selected grid into view, which is nice, but also scrolls pop-ups into view too
            //since there is no way to disable automatic scroll, use the trick of declaring handled to the RequestBringIntoView event
            e.Handled = true;
        }

        /// <summary>
        /// Handles both Checked and Unchecked, so the published flag follows the toggle's current
        /// state and a null IsChecked counts as false.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            if (null != tb)
            {
                EventAggregator.GetEvent<SelectedExperimentModeChangedEvent>()
                                   .Publish(new KeyValuePair<string, bool>(ViewModel.Key, tb.IsChecked.GetValueOrDefault() && tb.IsChecked.HasValue));
            }
        }

        private void ArrangeModePopup_MouseLeave(object sender, MouseEventArgs e)
        {
            arrangeModeToggleButton.IsChecked = false;
        }
        #endregion Methods
    }
}
