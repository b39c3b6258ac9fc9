/*
 * Shows export settings beside a preview area that switches between a tabular export grid and an
 * RDML preview, depending on the save type the view model reports. Composition imports supply the
 * view model, the configuration panel, both previews and the configuration view, which is held
 * inside the panel. Assigning the view model hands it three callbacks, so it can swap the preview,
 * show progress text and start teardown. The configuration view accessors read through
 * ExportConfigurationPanel, so the panel must be set before them and before any preview switch.
 * Cleanup unhooks the callbacks, cleans up the child view models and removes the view from its
 * parent.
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
    using Agilent.AriaMx.Module.Reports.Enum;
    using Agilent.AriaMx.Module.Reports.Rdml;

    /// <summary>
    /// Interaction logic for ExportDataView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "ExportDataRegion")]
    public partial class ExportDataView : UserControl
    {
        /// <summary>
        /// Export Grid
        /// </summary>
        private ExportPreviewGrid m_exportGrid;

        /// <summary>
        /// Backing Field for RdmlExportPreview
        /// </summary>
        private RdmlExportPreview m_rdmlExportPreview;

        /// <summary>
        /// Backing Field for ExportConfigurationPanel
        /// </summary>
        private ResultsConfigurationPanel m_exportConfigurationPanel;

        /// <summary>
        /// Backing Field for ProgressBar
        /// </summary>
        private ExtProgressBar m_progressBar;

        /// <summary>
        /// Initializes a new instance of the ExportDataView class.
        /// </summary>
        public ExportDataView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This sets the DataContext of the view.
        /// </summary>
        [Import]
        public ExportDataViewModel ViewModel
        {
            get
            {
                return this.DataContext as ExportDataViewModel;
            }

            set
            {
                // Callbacks are taken off the outgoing view model first, so a replaced or cleared
                // view model can no longer reach into this view.
                if (this.ViewModel != null)
                {
                    this.ViewModel.UpdateExportPreview = null;
                    this.ViewModel.CleanupAction = null;
                    this.ViewModel.ShowProgressBarAction = null;
                }

                this.DataContext = value;

                // Reading back through the getter means a null value leaves no callbacks wired,
                // which is how Cleanup disconnects.
                if (this.ViewModel != null)
                {
                    this.ViewModel.UpdateExportPreview = this.UpdatePreview;
                    this.ViewModel.CleanupAction = this.Cleanup;
                    this.ViewModel.ShowProgressBarAction = this.ShowProgressBar;
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference to the ExportConfigurationPanel.
        /// </summary>
        [Import]
        public ResultsConfigurationPanel ExportConfigurationPanel
        {
            get
            {
                return this.m_exportConfigurationPanel;
            }

            set
            {
                this.m_exportConfigurationPanel = value;
                this.ConfigurationPanel.Content = value;

                // The incoming panel must already carry its view model, because its title is
                // switched to the export variant right away.
                this.m_exportConfigurationPanel.ViewModel.SetConfigurationTitle(ResultsModule.Export);
            }
        }

        /// <summary>
        /// Gets or sets the reference to the ExportPreviewGrid.
        /// </summary>
        [Import]
        public ExportPreviewGrid ExportPreviewGrid
        {
            get
            {
                return this.m_exportGrid;
            }

            set
            {
                // Both preview setters write the same ExportPreviewControl, so whichever is
                // assigned last is displayed until UpdatePreview picks one for the save type.
                this.ExportPreviewControl.Content = value;
                this.m_exportGrid = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference to the RdmlExportPreview.
        /// </summary>
        [Import]
        public RdmlExportPreview RdmlExportPreview
        {
            get
            {
                return this.m_rdmlExportPreview;
            }

            set
            {
                this.ExportPreviewControl.Content = value;
                this.m_rdmlExportPreview = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the ExportConfigurationView.
        /// </summary>
        [Import]
        public ExportConfigurationView ExportConfigurationView
        {
            get
            {
                // Both accessors go through the panel's ItemsPanelControl, so
                // ExportConfigurationPanel must be set first; the getter gives null if that
                // content is not an ExportConfigurationView.
                return this.ExportConfigurationPanel.ItemsPanelControl.Content as ExportConfigurationView;
            }

            set
            {
                this.ExportConfigurationPanel.ItemsPanelControl.Content = value;
            }
        }

        /// <summary>
        /// Determines the Export Grid to display.
        /// </summary>
        /// <param name="saveType">Selected save type</param>
        private void UpdatePreview(ExportSaveType saveType)
        {
            // Example: moving from Rdml to CSV finds the RDML preview shown, so the grid replaces
            // it, RDML items and header collapse, export header and items appear, and LIMS
            // settings collapse; moving on from CSV to LIMS skips the swap and only shows LIMS
            // settings. A value outside these five cases changes nothing.
            switch (saveType)
            {
                case ExportSaveType.Excel:
                case ExportSaveType.CSV:
                case ExportSaveType.Text:
                case ExportSaveType.LIMS:

                    // The reference comparison skips the visibility reset when moving between
                    // tabular types, since the grid and its sections are already showing.
                    if (this.ExportPreviewControl.Content != this.ExportPreviewGrid)
                    {
                        this.ExportPreviewControl.Content = this.ExportPreviewGrid;
                        this.ExportConfigurationView.RdmlItems.Visibility = Visibility.Collapsed;
                        this.ExportConfigurationView.RdmlHeader.Visibility = Visibility.Collapsed;
                        this.ExportConfigurationView.ExportHeader.Visibility = Visibility.Visible;
                        this.ExportConfigurationView.ExportItems.Visibility = Visibility.Visible;
                    }

                    // Unlike the swap above, LIMS settings are set on every tabular selection, so
                    // they follow the exact type even when the grid stays.
                    if (saveType == ExportSaveType.LIMS)
                    {
                        this.ExportConfigurationView.LimsDataExportSettings.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.ExportConfigurationView.LimsDataExportSettings.Visibility = Visibility.Collapsed;
                    }
 
                    break;
                case ExportSaveType.Rdml:
                    // Choosing Rdml while the RDML preview is already shown leaves every section
                    // as it is.
                    if (this.ExportPreviewControl.Content != this.RdmlExportPreview)
                    {
                        this.ExportPreviewControl.Content = this.RdmlExportPreview;
                        this.ExportConfigurationView.RdmlItems.Visibility = Visibility.Visible;
                        this.ExportConfigurationView.RdmlHeader.Visibility = Visibility.Visible;
                        this.ExportConfigurationView.ExportHeader.Visibility = Visibility.Collapsed;
                        this.ExportConfigurationView.ExportItems.Visibility = Visibility.Collapsed;
                        this.ExportConfigurationView.LimsDataExportSettings.Visibility = Visibility.Collapsed;
                    }

                    break;
            }
        }

        /// <summary>
        /// Unsubscribes from all events.
        /// </summary>
        private void Cleanup()
        {
            // Progress is hidden while the view model is still reachable, because once the next
            // line runs the getter returns null.
            if (this.ViewModel != null)
            {
                this.ViewModel.ShowProgressBar = false;
            }

            // Going through the setter removes the three callbacks from the view model before the
            // data context is cleared.
            this.ViewModel = null;
            // Dropping the factory also lets a later SetProgressControl call install a fresh one.
            this.progressBarWrapper.CreateContent = null;

            // Each of the three children and its view model must still be present here, since all
            // are cleaned up directly.
            this.ExportConfigurationView.ViewModel.Cleanup();
            this.RdmlExportPreview.ViewModel.Cleanup();
            this.ExportPreviewGrid.ViewModel.Cleanup();

            // Clearing the parent's content detaches this view from the visual tree when it is
            // hosted in a ContentControl.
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
            // m_progressBar is assigned only when the wrapper runs the factory, so until then the
            // null check skips the update and the default loading text stays.
            this.SetProgressControl();

            if (this.m_progressBar != null)
            {
                // The text change is queued on the progress bar's own dispatcher, so callers on
                // another thread can pass messages; BeginInvoke returns without waiting.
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
            // The factory is installed once; later calls keep it and the progress bar it created.
            if (this.progressBarWrapper.CreateContent != null)
            {
                return;
            }

            this.progressBarWrapper.CreateContent = () =>
            {
                // Percentage and bar are collapsed, so only the message text shows, with a 30 unit
                // right margin.
                this.m_progressBar = new ExtProgressBar
                {
                    ProgressPercentageVisibility = Visibility.Collapsed,
                    ProgressBarVisiblity = Visibility.Collapsed,
                    Margin = new Thickness(0, 0, 30, 0),
                    Text = LocalizationManager.LoadingExportMessage
                };
                return this.m_progressBar;
            };
        }
    }
}
