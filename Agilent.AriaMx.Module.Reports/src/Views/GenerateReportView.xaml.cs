/*
 * Shows report settings beside a report grid and lets the view model drive progress text and
 * teardown through callbacks it receives when assigned. Composition imports supply the view model,
 * the configuration panel, the grid and the configuration view, the last kept inside the panel's
 * ItemsPanelControl, so the panel must be set before that view is read or written. The progress
 * bar is built lazily by a factory given to the progress wrapper, and its text is updated on its
 * dispatcher. Cleanup unhooks callbacks, cleans up child view models, clears each import in an
 * order that keeps the panel available while the configuration view is released, and removes the
 * view from its parent.
 */
namespace Agilent.AriaMx.Module.Reports.Views
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Module.Reports.CustomControls;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Interaction logic for GenerateReportView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "GenerateReportRegion")]
    public partial class GenerateReportView : UserControl
    {
        /// <summary>
        /// Report Grid
        /// </summary>
        private ReportGrid m_reportGrid;

        /// <summary>
        /// Backing Field for ReportConfigurationPanel
        /// </summary>
        private ResultsConfigurationPanel m_reportConfigurationPanel;

        /// <summary>
        /// Backing Field for ProgressBar
        /// </summary>
        private ExtProgressBar m_progressBar;

        /// <summary>
        /// Initializes a new instance of the GenerateReportView class.
        /// </summary>
        public GenerateReportView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the EventAggregator.
        /// </summary>
        [Import]
        private IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Gets or sets the DataContext for this view.
        /// </summary>
        [Import]
        public GenerateReportViewModel ViewModel
        {
            get
            {
                return this.DataContext as GenerateReportViewModel;
            }

            set
            {
                // The outgoing view model loses its callbacks first so it cannot call into this
                // view after being replaced or cleared.
                if (this.ViewModel != null)
                {
                    this.ViewModel.CleanupAction = null;
                    this.ViewModel.ShowProgressBarAction = null;
                }

                this.DataContext = value;

                if (this.ViewModel != null)
                {
                    this.ViewModel.CleanupAction = this.Cleanup;
                    this.ViewModel.ShowProgressBarAction = this.ShowProgressBar;
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference to the ReportConfigurationPanel.
        /// </summary>
        [Import]
        public ResultsConfigurationPanel ReportConfigurationPanel
        {
            get
            {
                return this.m_reportConfigurationPanel;
            }

            set
            {
                // Assigning null clears the hosted content, and the title is set only when both
                // the panel and its view model exist, which lets Cleanup pass null here.
                this.m_reportConfigurationPanel = value;
                this.ConfigurationPanel.Content = value;

                if (this.m_reportConfigurationPanel != null && this.m_reportConfigurationPanel.ViewModel != null)
                {
                    this.m_reportConfigurationPanel.ViewModel.SetConfigurationTitle(ResultsModule.ReportGeneration);
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference to the ReportGrid.
        /// </summary>
        [Import]
        public ReportGrid ReportGrid
        {
            get
            {
                return this.m_reportGrid;
            }

            set
            {
                // Setting null also empties ReportControl, which Cleanup relies on.
                this.ReportControl.Content = value;
                this.m_reportGrid = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the ReportConfigurationView.
        /// </summary>
        [Import]
        public ReportConfigurationView ReportConfigurationView
        {
            get
            {
                // Null when the panel's content is not a ReportConfigurationView; both accessors
                // need ReportConfigurationPanel to be set.
                return this.ReportConfigurationPanel.ItemsPanelControl.Content as ReportConfigurationView;
            }

            set
            {
                this.ReportConfigurationPanel.ItemsPanelControl.Content = value;
            }
        }

        /// <summary>
        /// Unsubscribes from all events.
        /// </summary>
        private void Cleanup()
        {
            // Going through the setter strips both callbacks before the data context is cleared,
            // and dropping the factory lets a later SetProgressControl install a new one.
            this.ViewModel = null;
            this.progressBarWrapper.CreateContent = null;

            // This view is released before the panel below, since its getter and setter reach
            // through ReportConfigurationPanel and would fail once that is null.
            if (this.ReportConfigurationView != null)
            {
                this.ReportConfigurationView.ViewModel.Cleanup();
                this.ReportConfigurationView = null;
            }

            if (this.ReportGrid != null)
            {
                this.ReportGrid.ViewModel.Cleanup();
                this.ReportGrid = null;
            }  
            
            // Clearing the panel's view model before the panel itself empties its data context;
            // with the panel null, its setter skips the title update.
            if (this.ReportConfigurationPanel != null)
            {
                this.ReportConfigurationPanel.ViewModel = null;
                this.ReportConfigurationPanel = null;
            }

            // Removing this view from a hosting ContentControl detaches it from the visual tree.
            if (this.Parent is ContentControl)
            {
                ((ContentControl)this.Parent).Content = null;
            }
        }

        /// <summary>
        /// Method to instantiate ProgressBar.
        /// </summary>
        /// <param name="progressMessage">ProgressBar dispaly message</param>
        private void ShowProgressBar(string progressMessage)
        {
            // m_progressBar exists only after the wrapper runs the factory, so before that the
            // message is dropped and the loading report text stays.
            this.SetProgressControl();

            if (this.m_progressBar != null)
            {
                // The text is queued on the progress bar's dispatcher, so the view model may
                // report progress from another thread without waiting.
                this.m_progressBar.Dispatcher.BeginInvoke(
                              new Action(() =>
                              {
                                  this.m_progressBar.Text = progressMessage;
                              }));
            }
        }

        /// <summary>
        /// This method will create progress control with necessary properties enabled.
        /// </summary>
        private void SetProgressControl()
        {
            // Installed once; repeat calls keep the existing factory and the progress bar it made.
            if (this.progressBarWrapper.CreateContent != null)
            {
                return;
            }

            this.progressBarWrapper.CreateContent = () =>
            {
                // Only the message text is visible: percentage and bar are collapsed, with a 30
                // unit right margin.
                this.m_progressBar = new ExtProgressBar
                {
                    ProgressPercentageVisibility = Visibility.Collapsed,
                    ProgressBarVisiblity = Visibility.Collapsed,
                    Margin = new Thickness(0, 0, 30, 0),
                    Text = LocalizationManager.LoadingReportMessage
                };
                return this.m_progressBar;
            };
        }
    }
}
