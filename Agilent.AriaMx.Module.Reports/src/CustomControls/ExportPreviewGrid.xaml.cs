/*
 * Shows report pages in a scrolling single-column panel, with a separator and a total-count line
 * below it and a centered message that takes their place when the panel is empty. The grid never
 * decides which pages to show itself: assigning the view model hands it three delegates, and the
 * view model calls them to add or remove a page, to scroll back to the top and to detach. Each add
 * or remove keeps pages sorted by PageIndex, then resizes every page to the viewport and toggles
 * which controls are visible. A change in render size triggers the same resize.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.CustomControls
{
    /// <summary>
    /// Grid that shows the report pages to be exported.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExportPreviewGrid : Grid
    {
        #region Data Members
        /// <summary>
        /// Status message format
        /// </summary>
        private readonly string m_txtStatusFormat;

        /// <summary>
        /// margin for each report page
        /// </summary>
        private const int MARGIN = 10;

        /// <summary>
        /// Panel holding the report pages
        /// </summary>
        private System.Windows.Controls.Primitives.UniformGrid m_wrapPanel = new System.Windows.Controls.Primitives.UniformGrid();

        /// <summary>
        /// control text box to status information
        /// </summary>
        private TextBox m_txtStatus = new TextBox();

        /// <summary>
        /// control to the scrolling
        /// </summary>
        private ScrollViewer m_scrollViewer = new ScrollViewer();

        /// <summary>
        /// control the seperator line between the text box and the preview grid
        /// </summary>
        private Separator m_seperator = new Separator();

        /// <summary>
        /// Message shown when there are no pages
        /// </summary>
        private TextBlock m_tblkSelectItemMessage = new TextBlock();
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportPreviewGrid"/> class.
        /// </summary>	
        public ExportPreviewGrid()
        {
            // The format must be set before InitializeComponent, which copies it into the status
            // box as its first text.
            m_txtStatusFormat = LocalizationManager.TotalItems + ":{0}";
            this.InitializeComponent();
        }
        #endregion

        #region Properties 
        /// <summary>
        /// Gets or sets view model.
        /// </summary>
        [Import]
        public ExportPreviewGridViewModel ViewModel
        {
            // Returns null whenever DataContext holds anything other than this view model type.
            get { return this.DataContext as ExportPreviewGridViewModel; }

            set
            {
                // Unhooks the previous view model first, so it can no longer call into this grid
                // once it is replaced.
                if (ViewModel != null)
                {
                    ViewModel.UpdateExportGrid = null;
                    ViewModel.CleanupAction = null;
                    ViewModel.ScrollToFirstPage = null;
                }
                // Setting null, as Cleanup does, leaves the grid detached with an empty
                // DataContext.
                DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.UpdateExportGrid = UpdateExportGrid;
                    ViewModel.CleanupAction = Cleanup;
                    ViewModel.ScrollToFirstPage = ScrollToHome;
                }
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// On render size change.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Page sizes are derived from the panel's and scroll viewer's actual sizes, so they
            // are recomputed after every resize.
            ArrangeExportPage();
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Initialize all controls
        /// </summary>
        private void InitializeComponent()
        {
            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());

            this.ColumnDefinitions[1].Width = new GridLength(160);
            this.ColumnDefinitions[2].Width = new GridLength(24);

            this.RowDefinitions.Add(new RowDefinition());
            this.RowDefinitions.Add(new RowDefinition());
            this.RowDefinitions.Add(new RowDefinition());

            this.RowDefinitions[1].Height = new GridLength(8);
            this.RowDefinitions[2].Height = new GridLength(24);

            m_scrollViewer.CanContentScroll = false;

            Grid.SetColumn(m_scrollViewer, 0);
            Grid.SetColumnSpan(m_scrollViewer, 3);
            this.Children.Add(m_scrollViewer);

            Grid.SetColumn(m_wrapPanel, 0);
            Grid.SetColumnSpan(m_wrapPanel, 3);

            m_scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_scrollViewer.Content = m_wrapPanel;
            m_scrollViewer.Margin = new Thickness(0, MARGIN, 0, MARGIN);
            
            this.Children.Add(m_seperator);

            Grid.SetRow(m_seperator, 1);
            Grid.SetColumnSpan(m_seperator, 3);

            m_txtStatus = new TextBox();
            m_txtStatus.BorderThickness = new Thickness(0);
            m_txtStatus.Text = m_txtStatusFormat;
            Grid.SetRow(m_txtStatus, 2);
            this.Children.Add(m_txtStatus);
            
            m_tblkSelectItemMessage.VerticalAlignment = VerticalAlignment.Center;
            m_tblkSelectItemMessage.HorizontalAlignment = HorizontalAlignment.Center;

            this.Children.Add(m_tblkSelectItemMessage);
            Grid.SetColumnSpan(m_tblkSelectItemMessage, 3);
            Grid.SetRowSpan(m_tblkSelectItemMessage, 3);

        }

        /// <summary>
        /// Update export view
        /// </summary>
        /// <param name="exportPage"></param>
        /// <param name="isAdd"></param>
        /// <param name="scrollToPage"></param>
        private void UpdateExportGrid(ReportPage exportPage, bool isAdd, bool scrollToPage)
        {
            if (isAdd)
            {
                // Removing a page that is already present lets a re-add move it to its sorted
                // place instead of showing it twice.
                if (m_wrapPanel.Children.Contains(exportPage))
                {
                    m_wrapPanel.Children.Remove(exportPage);
                }

                // Defaults to the end, used when no shown page has a higher PageIndex or the panel
                // is empty.
                int index = m_wrapPanel.Children.Count;

                // Takes the height of the first page as the row height for scrolling; it stays 0
                // on an empty panel, so the offset becomes 0.
                double height = 0;
                foreach (ReportPage item in m_wrapPanel.Children)
                {
                    if (height == 0)
                    {
                        height = item.ActualHeight;
                    }

                    // Inserts before the first page with a higher PageIndex, e.g. pages 1, 3 and 5
                    // with page 4 added give index 2.
                    if (item.PageIndex > exportPage.PageIndex)
                    {
                        index = m_wrapPanel.Children.IndexOf(item);
                        break;
                    }
                }
                m_wrapPanel.Children.Insert(index, exportPage);
                if (scrollToPage)
                {
                    // With index 2 and pages 200 high, this scrolls to offset 400, the top of the
                    // inserted page.
                    m_scrollViewer.ScrollToVerticalOffset((index) * height);
                }
            }
            else if (m_wrapPanel.Children.Contains(exportPage))
            {
                m_wrapPanel.Children.Remove(exportPage);
            }

            // Resizing runs on removal too, because going from two pages to one changes each
            // page's height.
            ArrangeExportPage();

            UpdateControlsVisiblity();
        }

        private void UpdateControlsVisiblity()
        {
            // With no pages, the message replaces the status line and separator.
            m_tblkSelectItemMessage.Visibility = m_wrapPanel.Children.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            m_txtStatus.Visibility = m_wrapPanel.Children.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            m_seperator.Visibility = m_wrapPanel.Children.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Arranges the report pages in a single column, two pages per view. 
        /// </summary>
        private void ArrangeExportPage()
        {
            // This replaces the text set up from the localized format.
            m_txtStatus.Text = string.Format("Total Items : {0}", m_wrapPanel.Children.Count); 

            Size sizeToArrange = new Size(m_wrapPanel.ActualWidth, m_scrollViewer.ActualHeight);
            // Before the first layout the widths are 0, and the zero checks keep them at 0 instead
            // of subtracting from nothing.
            if (sizeToArrange.Width != 0)
            {
                sizeToArrange.Width -= SystemParameters.VerticalScrollBarWidth;
            }

            // One column with one row per page stacks every page vertically; with no pages Rows is
            // 0.
            m_wrapPanel.Columns = 1;
            m_wrapPanel.Rows = m_wrapPanel.Children.Count;
            if (sizeToArrange.Height != 0)
            {
                // With MARGIN 10, this removes System.Math.Ceiling(5.0) = 5.
                sizeToArrange.Height -= System.Math.Ceiling(MARGIN * 0.5);
            }
            // The scroll bar width is taken off a second time, e.g. a 600-wide panel with 17-wide
            // bars leaves 566.
            if (sizeToArrange.Width != 0)
            {
                sizeToArrange.Width -= SystemParameters.VerticalScrollBarWidth;
            }

            // With a viewport of 805, one page gets 800, while two or more pages get 400 each, so
            // two fit in view.
            if (m_wrapPanel.Rows > 1)
            {
                sizeToArrange.Height /= 2;
            }

            foreach (ReportPage child in m_wrapPanel.Children)
            {
                child.Height = sizeToArrange.Height;
                child.Width = sizeToArrange.Width;
            }
        }

        /// <summary>
        /// Scroll to home page.
        /// </summary>
        public void ScrollToHome()
        {
            // Handed to the view model as ScrollToFirstPage.
            m_scrollViewer.ScrollToHome();
        }

        /// <summary>
        /// Cleanup action
        /// </summary>
        private void Cleanup()
        {
            // Goes through the setter, which clears all three delegates before dropping the view
            // model.
            this.ViewModel = null;
        }
        #endregion
    }
}
