/*
 * WPF view for the raw data plots, created anew for each MEF import. Its imported view model
 * becomes the DataContext and receives delegates back into the view, so the view model can trigger
 * border resizing, image capture, print data and thermal-profile scrolling. The imported filter
 * panels and details plot are set up and placed into content controls. When an
 * UnsubscribeEventAggregatorEvents event carries this view model's key, the view drops its
 * subscription and clears those delegates. Report capture hides the selection grid, renders the
 * whole view to PNG and then shows the grid again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.ModelNew.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// Interaction logic for RawDataPlotsView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RawDataPlotsView : UserControl
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and then no subscription is made.
        /// </summary>
        private IEventAggregator m_eventAggregator = null;
        /// <summary>
        /// Held so the subscription can be removed; set back to null after removal.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventAggregatorToken = null;

        public RawDataPlotsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF builds the view through this constructor; chaining to this() loads the XAML before
        /// the subscription is made.
        /// </summary>
        [ImportingConstructor]
        public RawDataPlotsView(IEventAggregator eventAggregator,
                                    IExperimentService service, IExperimentsContainer container)
            : this()
        {
            m_eventAggregator = eventAggregator;
            // The subscription's filter reads ViewModel.Key at publish time, so the ViewModel
            // import must be set before a matching event arrives.
            InitializeEventsAggregator();
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        [Import()]
        public RawDataPlotsViewModel ViewModel
        {
            get
            {
                return this.DataContext as RawDataPlotsViewModel;
            }
            set
            {
                // The setter writes to members of value, so it expects a non-null view model.
                this.DataContext = value;
                value.UpdateBorderWidth = UpdateBorderWidth;
                value.SendImage = SendImage;
                value.GetDataForPrint = GetDataForPrint;
                value.WheelScrollThermalProfileAction = WheelScrollThermalProfile;
            }
        }

        [Import()]
        public FilterPanel TargetFilterPanel
        {
            // Sets this panel up to filter by dye on the raw data plots page, then shows it in the
            // target filter area.
            set
            {
                FilterPanel panel = value;
                panel.FilterType = Agilent.AriaMx.Model.Analysis.FilterType.Dye;
                panel.FilterPanelPage = Pages.RawDataPlotsPage;
                this.TargetFilterContentControl.Content = panel;
            }
        }

        [Import()]
        public FilterPanel WellTypeFilterPanel
        {
            // Same setup as TargetFilterPanel, but filtering by well type and shown in the well
            // type filter area.
            set
            {
                FilterPanel panel = value;
                panel.FilterType = Agilent.AriaMx.Model.Analysis.FilterType.Well;
                panel.FilterPanelPage = Pages.RawDataPlotsPage;
                this.WellTypeFilterContentControl.Content = panel;
            }
        }

        [Import()]
        public SelectedRawDataDetailsPlots SelectedRawDataPlot
        {
            set
            {
                SelectedRawDataDetailsPlots selectedRawDataPlot = value;
                this.SelectedRawDataPlotsContentControl.Content = selectedRawDataPlot;
            }
        }

        private void InitializeEventsAggregator()
        {
            if (m_eventAggregator == null) return;

            // The true argument keeps a strong reference to the handler, so the view stays
            // reachable until it unsubscribes. The filter lets only events whose payload equals
            // this view model's key through, and the handler runs on the publisher's thread.
            m_unsubscribeEventAggregatorToken =
                m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                (n) => UnsubscribeEventAggregatorEvents(),
                ThreadOption.PublisherThread,
                true,
                (n) => n == ViewModel.Key);
        }

        /// <summary>
        /// Clearing the delegates removes the view model's references to this view's methods.
        /// </summary>
        private void DisposeActionAndFunctionsInViewModel()
        {
            if (ViewModel != null)
            {
                ViewModel.UpdateBorderWidth = null;
                ViewModel.SendImage = null;
                ViewModel.GetDataForPrint = null;
                ViewModel.WheelScrollThermalProfileAction = null;
            }
        }

        private void UnsubscribeEventAggregatorEvents()
        {
            if (m_eventAggregator == null) return;

            // The token is cleared after unsubscribing, so a repeated event does not unsubscribe a
            // second time.
            if (m_unsubscribeEventAggregatorToken != null)
            {
                m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                m_unsubscribeEventAggregatorToken = null;
            }

            DisposeActionAndFunctionsInViewModel();
        }

        # region report

        /// <summary>
        /// Gets the data for print.
        /// </summary>
        /// <returns></returns>
        private ReportPageData GetDataForPrint()
        {
            // Nothing is produced when the details plot is missing or has not changed since the
            // last report capture; this method does not reset IsModified_Report, unlike SendImage.
            var graph = this.SelectedRawDataPlotsContentControl.Content as SelectedRawDataDetailsPlots;
            if (graph == null || graph.ViewModel == null || !graph.ViewModel.IsModified_Report)
                return null;

            // Collapsing the selection grid keeps it out of the rendered image; it is made visible
            // again after the capture.
            SelectionGrid.Visibility = System.Windows.Visibility.Collapsed;

            ReportPageData reportPageData = new ReportPageData();
            reportPageData.PageType = Infrastructure.ReportServices.PageType.RawDataPlots;
            reportPageData.Title = LocalizationManager.RawDataPlots;

            ImageData img = new ImageData()
            {
                Image = ImageHelper.GenerateImage(this, ImageType.Png),
                Title = Infrastructure.ReportServices.PageType.RawDataPlots.ToString(),

                AddedInConsolidatedSlide = false,
                PageType = Infrastructure.ReportServices.PageType.RawDataPlots,
                Tag = "PlotImage",
                IsLegend = false,
            };
            reportPageData.ReportDataCollection.Add(img);

            SelectionGrid.Visibility = System.Windows.Visibility.Visible;

            return reportPageData;
        }

        /// <summary>
        /// Sends the image.
        /// </summary>
        private void SendImage(ResultsModule resultsModule)
        {
            var graph = this.SelectedRawDataPlotsContentControl.Content as SelectedRawDataDetailsPlots;
            if (graph == null || graph.ViewModel == null || !graph.ViewModel.IsModified_Report)
                return;

            // Cleared before capture, so the same plot is not sent again until it is marked
            // modified.
            graph.ViewModel.IsModified_Report = false;

            // A zero size means the plot has not been laid out yet. After refreshing its series,
            // an empty Invoke at Loaded priority blocks until the queued higher-priority work,
            // such as layout and rendering, has run. This gives the capture a drawn plot.
            if (graph.ActualHeight == 0 || graph.ActualWidth == 0)
            {
                graph.RefreshDataSeries();
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, (Action)(() => { }));
            }

            SelectionGrid.Visibility = System.Windows.Visibility.Collapsed;

            ImageData img = new ImageData()
            {
                Image = ImageHelper.GenerateImage(this, ImageType.Png),
                Title = Infrastructure.ReportServices.PageType.RawDataPlots.ToString(),

                AddedInConsolidatedSlide = false,
                PageType = Infrastructure.ReportServices.PageType.RawDataPlots,
                Tag = ModelNew.Generic.ChartSetting.Plots.RDP.ToString(),
                IsLegend = false,
            };

            SelectionGrid.Visibility = System.Windows.Visibility.Visible;

            // The image is published paired with the results module and keyed by this view model's
            // key, so listeners can tell which view sent it.
            m_eventAggregator.GetEvent<PlotImageAvailableEvent>().Publish
                                            (new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>
                                            (ViewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, img)));
        }

        # endregion 

        private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes the wheel event to the action held by the mini thermal profile view model.
            this.ViewModel.MiniThermalProfileViewModel.WheelScrollThermalProfileAction(e);
        }

        private void selectTargetsPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the popup clears the stay-open flag and disposes the view model's timer.
            // Leaving afterwards then turns off target colour customising, unless the flag has
            // been set again in the meantime.
            this.ViewModel.TargetFilterPanelStayOpen = false;
            this.ViewModel.DisposeTimer();
        }

        private void selectTargetsPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.ViewModel.TargetFilterPanelStayOpen)
                this.ViewModel.IsCustomizeTargetColor = false;
        }

        private void UpdateBorderWidth(bool update)
        {
            // Reached through the delegate assigned in the ViewModel setter; it copies
            // GraphWidth's width to RawDataPlotWidth so the two match.
            RawDataPlotWidth.Width = GraphWidth.Width;
        }

        private void WheelScrollThermalProfile(MouseWheelEventArgs e)
        {
            // Reached through WheelScrollThermalProfileAction; it hands the wheel event to the
            // mini thermal profile control on this view.
            MiniThermalProfileControl.WheelScrollThermalProfile(e);
        }

    }
}
