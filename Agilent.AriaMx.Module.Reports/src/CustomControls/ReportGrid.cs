/*
 * Builds a WPF grid in code that shows report pages in a scrolling ExtUniformGrid, with a status
 * text, a rearrange toggle and a zoom slider in the bottom row. The injected view model drives it
 * through delegates that the ViewModel setter assigns: pages are inserted or removed and then
 * renumbered, the layout is refreshed, the view scrolls to the top, and Cleanup tears it down.
 * Each PanelMode change, resize or page change runs ArrangeReportPage. That method sets the grid's
 * rows and columns and scales every page to fit its cell. ResultPagesStackPanel stacks up to four
 * children as tilted, offset cards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.Report;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.CustomControls
{
    /// <summary>
    /// NonShared makes MEF create a new ReportGrid for every import instead of sharing one
    /// instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReportGrid : Grid
    {
        #region private variables
        /// <summary>
        /// Used as the scroll viewer's top and bottom margin; ArrangeReportPage also subtracts
        /// Ceiling(10 / 2.0) = 5 from the usable height.
        /// </summary>
        private const int MARGIN = 10;
        /// <summary>
        /// Built once in the constructor and shown in the status box until its binding supplies
        /// text.
        /// </summary>
        private readonly string m_txtStatusFormat;

        private ReportGridViewModel m_viewModel;
        private ZoomSlider m_zoomSlider;
        /// <summary>
        /// Created only on the first AllowRearrange change, then shown or hidden for each later
        /// change.
        /// </summary>
        private Grid m_rearrangeGrid;
        /// <summary>
        /// Holds the PanelMode in force before rearrange mode, so that leaving rearrange restores
        /// it.
        /// </summary>
        private PanelMode m_oldPanelMode;
        /// <summary>
        /// Flipped on every toggle click; picks the toggle's label and tooltip.
        /// </summary>
        private bool m_rearrangeMode;
        #endregion

        #region Private Components

        /// <summary>
        /// Holds the report pages; every loop here casts each child to ReportPage, so it must hold
        /// nothing else.
        /// </summary>
        private ExtUniformGrid m_wrapPanel = new ExtUniformGrid();
        private TextBox m_txtStatus = new TextBox();
        private TextBlock m_tblkSelectItemMessage = new TextBlock();
        private ScrollViewer m_scrollViewer = new ScrollViewer();
        private Separator m_seperator = new Separator();
        private ToggleButton m_tbtnRearrange = new ToggleButton();

        public ReportGrid()
        {
            // The doubled braces survive String.Format as literal {0} and {1}, giving "label:{0} |
            // label:{1}" with the two localized labels filled in.
            m_txtStatusFormat = String.Format("{0}:{{0}} | {1}:{{1}}",
                LocalizationManager.TotalItems,
                LocalizationManager.TotalPages);
            // Runs after the format string is built because it copies that string into the status
            // box.
            InitializeComponent();
        }
        #endregion

        #region PanelMode Attached Property to allow user to rearrange the reports per page

        /// <summary>
        /// Registered with owner type UIElement and default Single; the PanelMode wrapper below
        /// reads and writes it on this control.
        /// </summary>
        public static readonly DependencyProperty PanelModeProperty =
            DependencyProperty.RegisterAttached("PanelMode",
            typeof(PanelMode),
            typeof(UIElement),
            new PropertyMetadata(PanelMode.Single));

        /// <summary>
        /// Getter and setter of the PanelMode property
        /// </summary>
        public PanelMode PanelMode
        {
            get { return (PanelMode)GetValue(PanelModeProperty); }
            set
            {
                // Only this setter triggers a relayout; a value set straight through SetValue does
                // not rearrange the pages.
                SetValue(PanelModeProperty, value);
                ArrangeReportPage();
            }
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// ViewModel
        /// </summary>
        [Import]
        public ReportGridViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
            set
            {
                // Assigning the same instance does nothing, so handlers are never attached twice.
                if (ViewModel != value)
                {
                    // Unhooks the old view model's event and clears its delegates so it stops
                    // calling into this control.
                    if (ViewModel != null)
                    {
                        ViewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                        m_viewModel.UpdateReportGrid = null;
                        m_viewModel.RefreshReportGrid = null;
                        m_viewModel.ScrollToCoverPage = null;
                        m_viewModel.CleanupAction = null;
                    }

                    m_viewModel = value;
                    // Bindings without an explicit Source, AllowRearrange on the toggle and
                    // CloseRearrangeCommand on the close button, resolve through this DataContext.
                    DataContext = value;
                    if (ViewModel != null)
                    {
                        // The view model calls back through these delegates to add or remove
                        // pages, refresh the layout, scroll to the top and clean up.
                        m_viewModel.UpdateReportGrid = UpdateReportGrid;
                        m_viewModel.RefreshReportGrid = RefreshReportGrid;
                        m_viewModel.ScrollToCoverPage = ScrollToHome;
                        m_viewModel.CleanupAction = Cleanup;
                        ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                    }
                }
            }
        }
        #endregion

        #region Protected Members
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Page sizes depend on the actual widths and heights, so the pages are resized after
            // every size change.
            ArrangeReportPage();

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Publishes PageIndexChangedEvent with the view model's Key and the page type plus new
        /// index; it does nothing without a view model, an aggregator, or an IReportPage sender.
        /// </summary>
        private void WrapPanel_IndexChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            if (ViewModel != null && ViewModel.EventAggrigator != null)
            {
                var page = sender as IReportPage;
                if (page != null)
                {
                    ViewModel.EventAggrigator.GetEvent<PageIndexChangedEvent>().
                        Publish(new KeyValuePair<string, KeyValuePair<PageType, int>>(ViewModel.Key,
                            new KeyValuePair<PageType, int>(page.PageType, e.NewValue)));
                }
            }
        }

        /// <summary>
        /// Maps slider positions to modes: 1 gives Four, 2 gives Two, 3 gives Single; other values
        /// change nothing. The view model is updated first, then the control's setter relayouts.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = (Slider)sender;
            var value = slider.Value;

            if (value == 1)
            {
                ViewModel.PanelMode = PanelMode.Four;
                this.PanelMode = PanelMode.Four;
            }
            if (value == 2)
            {
                ViewModel.PanelMode = PanelMode.Two;
                this.PanelMode = PanelMode.Two;
            }
            if (value == 3)
            {
                ViewModel.PanelMode = PanelMode.Single;
                this.PanelMode = PanelMode.Single;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Entering rearrange hides the zoom slider and shows the drag-and-drop header; leaving
            // does the reverse.
            if (e.PropertyName == "AllowRearrange")
            {
                if (m_rearrangeGrid == null)
                {
                    CreateRearrangePanel();
                }
                m_rearrangeGrid.Visibility = ViewModel.AllowRearrange ? Visibility.Visible : Visibility.Collapsed;
                m_zoomSlider.Visibility = ViewModel.AllowRearrange ? Visibility.Collapsed : Visibility.Visible;
                if (ViewModel.AllowRearrange)
                {
                    // For example, Two switches to Rearrange and later returns to Two.
                    m_oldPanelMode = ViewModel.PanelMode;
                    ViewModel.PanelMode = PanelMode.Rearrange;
                    this.PanelMode = PanelMode.Rearrange;
                }
                else
                {
                    ViewModel.PanelMode = m_oldPanelMode;
                    this.PanelMode = m_oldPanelMode;
                }
                // Passes the flag on so the panel itself allows or blocks rearranging its
                // children.
                m_wrapPanel.AllowRearrange = ViewModel.AllowRearrange;
            }
        }
        private void RearrageButton_Click(object sender, RoutedEventArgs e)
        {
            // The labels are chosen from the value before the flip: false shows the exit texts and
            // true shows the rearrange texts.
            m_tbtnRearrange.Content = m_rearrangeMode ? LocalizationManager.Rearrange : LocalizationManager.ExitRearrange;
            m_tbtnRearrange.ToolTip = m_rearrangeMode ? LocalizationManager.RearrangeButtonTooltip : LocalizationManager.ExitRearrangeButtonTooltip;
            m_rearrangeMode = !m_rearrangeMode;
        }

        public void ScrollToEnd()
        {
            m_scrollViewer.ScrollToEnd();
        }

        public void ScrollToHome()
        {
            m_scrollViewer.ScrollToHome();
        }

        /// <summary>
        /// Clearing ViewModel first removes the view model's delegates and the DataContext. After
        /// handlers, children and bindings are removed, every field is null, so no other method
        /// here may run afterwards.
        /// </summary>
        private void Cleanup()
        {
            ViewModel = null;
            m_wrapPanel.IndexChanged -= new RoutedPropertyChangedEventHandler<int>(WrapPanel_IndexChanged);
            m_zoomSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
            m_wrapPanel.DetachAllEventHandlersForChildren();
            m_tbtnRearrange.Click -= new RoutedEventHandler(RearrageButton_Click);
            Children.Clear();
            BindingOperations.ClearBinding(m_txtStatus, TextBlock.TextProperty);
            BindingOperations.ClearBinding(m_tbtnRearrange, ToggleButton.IsCheckedProperty);

            m_wrapPanel = null;
            m_txtStatus = null;
            m_tblkSelectItemMessage = null;
            m_scrollViewer = null;
            m_seperator = null;
            m_tbtnRearrange = null;
            m_zoomSlider = null;
            m_rearrangeGrid = null;
        }

        /// <summary>
        /// Builds the header in row 0 across all three columns: a centered drag-and-drop message, a
        /// separator at the bottom and an X button on the right, bound to CloseRearrangeCommand
        /// through the DataContext.
        /// </summary>
        private void CreateRearrangePanel()
        {
            m_rearrangeGrid = new Grid();
            Children.Add(m_rearrangeGrid);
            SetRow(m_rearrangeGrid, 0);
            SetColumn(m_rearrangeGrid, 0);
            SetColumnSpan(m_rearrangeGrid, 3);

            TextBlock textBlock = new TextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.Margin = new Thickness(0, 5, 0, 5);
            textBlock.Text = LocalizationManager.DragDropMessage;
            textBlock.FontFamily = new FontFamily("Trebuchet MS");
            m_rearrangeGrid.Children.Add(textBlock);

            Separator separator = new Separator();
            separator.VerticalAlignment = VerticalAlignment.Bottom;
            separator.Background = Brushes.DarkGray;
            m_rearrangeGrid.Children.Add(separator);

            Button closeResultsButton = new Button();
            closeResultsButton.Style = null;
            closeResultsButton.Margin = new Thickness(0, 5, 5, 5);
            closeResultsButton.BorderBrush = Brushes.Transparent;
            closeResultsButton.Background = Brushes.Transparent;
            closeResultsButton.Content = "X";
            closeResultsButton.Width = 25;
            closeResultsButton.Foreground = Brushes.Gray;
            Binding binding1 = new Binding();
            binding1.Path = new PropertyPath("CloseRearrangeCommand");
            BindingOperations.SetBinding(closeResultsButton, Button.CommandProperty, binding1);
            closeResultsButton.HorizontalAlignment = HorizontalAlignment.Right;
            m_rearrangeGrid.Children.Add(closeResultsButton);
        }

        /// <summary>
        /// Columns are Auto, Star and Auto; rows are Auto for the rearrange header, Star for the
        /// scrolling pages, Auto for the separator and a fixed 24 for status, toggle and slider.
        /// The slider starts at 3 before its handler is attached, so the start does not fire a mode
        /// change and matches the Single default. The select-items message spans every row and
        /// column.
        /// </summary>
        private void InitializeComponent()
        {
            #region Main Definitions
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
            ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Auto);

            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);
            RowDefinitions[3].Height = new GridLength(24);

            #endregion

            #region Main Component Settings

            m_scrollViewer.CanContentScroll = false;

            SetColumn(m_scrollViewer, 0);
            SetRow(m_scrollViewer, 1);
            SetColumnSpan(m_scrollViewer, 3);
            Children.Add(m_scrollViewer);

            m_scrollViewer.Content = m_wrapPanel;
            m_scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_scrollViewer.Margin = new Thickness(0, MARGIN, 0, MARGIN);

            m_wrapPanel.IndexChanged += new RoutedPropertyChangedEventHandler<int>(WrapPanel_IndexChanged);

            Children.Add(m_seperator);
            SetRow(m_seperator, 2);
            SetColumnSpan(m_seperator, 3);

            m_txtStatus = new TextBox();
            m_txtStatus.BorderThickness = new Thickness(0);
            m_txtStatus.Text = m_txtStatusFormat;
            m_txtStatus.IsReadOnly = true;
            var binding1 = new Binding();
            binding1.Path = new PropertyPath("ReportStatus");
            binding1.Source = ViewModel;
            BindingOperations.SetBinding(m_txtStatus, TextBlock.TextProperty, binding1);

            SetRow(m_txtStatus, 3);
            Children.Add(m_txtStatus);

            Style pulseStyle = this.TryFindResource("ToggleButtonPulsatingWhenChecked") as Style;
            if (pulseStyle != null)
            {
                m_tbtnRearrange.Style = pulseStyle;
            }
            m_tbtnRearrange.Content = LocalizationManager.Rearrange;
            m_tbtnRearrange.ToolTip = LocalizationManager.RearrangeButtonTooltip;
            m_tbtnRearrange.Cursor = Cursors.Hand;
            m_tbtnRearrange.Click += new RoutedEventHandler(RearrageButton_Click);
            var binding2 = new Binding();
            binding2.Path = new PropertyPath("AllowRearrange");
            BindingOperations.SetBinding(m_tbtnRearrange, ToggleButton.IsCheckedProperty, binding2);
            m_tbtnRearrange.Margin = new Thickness(0, 2, 10, 2);
            SetColumn(m_tbtnRearrange, 1);
            SetRow(m_tbtnRearrange, 3);
            m_tbtnRearrange.HorizontalAlignment = HorizontalAlignment.Right;
            Children.Add(m_tbtnRearrange);

            m_zoomSlider = new ZoomSlider();
            m_zoomSlider.Minimum = 1;
            m_zoomSlider.Maximum = 3;
            m_zoomSlider.Height = 23;
            m_zoomSlider.LargeChange = 1;
            m_zoomSlider.SmallChange = 1;
            m_zoomSlider.Width = 100;
            m_zoomSlider.TickFrequency = 1;
            m_zoomSlider.Value = 3;
            m_zoomSlider.Margin = new Thickness(0, 0, 10, 0);
            SetColumn(m_zoomSlider, 2);
            SetRow(m_zoomSlider, 3);
            Children.Add(m_zoomSlider);
            m_zoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);

            m_tblkSelectItemMessage.VerticalAlignment = VerticalAlignment.Center;
            m_tblkSelectItemMessage.HorizontalAlignment = HorizontalAlignment.Center;
            m_tblkSelectItemMessage.Text = LocalizationManager.SelectItemsToIncludeInReport;
            Children.Add(m_tblkSelectItemMessage);
            SetColumnSpan(m_tblkSelectItemMessage, 3);
            SetRowSpan(m_tblkSelectItemMessage, 4);

            m_wrapPanel.Background = Brushes.Transparent;

            #endregion
        }

        /// <summary>
        /// Inserts in PageIndex order, before the first existing page with a larger PageIndex, and
        /// appends if there is none. For example, with indices 0, 2 and 5, a page with index 3 goes
        /// to position 2. Both adding and removing renumber the pages afterwards.
        /// </summary>
        private void UpdateReportGrid(ReportPage reportPage, bool isAdd, bool scrollToPage)
        {
            if (isAdd)
            {
                Int32 io = m_wrapPanel.Children.Count;
                Int32 index = io;

                Double itemActualHeight = 0;
                // The same page instance is never added twice; a repeat add only renumbers and
                // relayouts.
                if (!m_wrapPanel.Children.Contains(reportPage))
                {
                    foreach (ReportPage page in m_wrapPanel.Children)
                    {
                        if (itemActualHeight == 0)
                        {
                            itemActualHeight = page.ActualHeight;
                        }
                        if (page.PageIndex > reportPage.PageIndex)
                        {
                            index = m_wrapPanel.Children.IndexOf(page);
                            break;
                        }
                    }

                    m_wrapPanel.Children.Insert(index, reportPage);
                    if (scrollToPage)
                    {
                        // Estimates the offset from the first non-zero page height found before
                        // the insert point, assuming pages of equal height; if no height was found
                        // the offset is 0.
                        this.m_scrollViewer.ScrollToVerticalOffset(index * (itemActualHeight));
                    }
                }
            }
            else
            {
                m_wrapPanel.Children.Remove(reportPage);
            }

            // Each child past the first in the tabular results stack panel counts as an extra
            // page. For example, with a wrap panel of cover, tabular and chart and three stack
            // children, the total is 5: the cover has no label but uses number 1, the tabular page
            // is "2 of 5" and the chart is "5 of 5".
            Int32 pageNumber = 1;
            Int32 tabularResultNumber =0;
            if(m_viewModel.m_tabularResultsView.StackPanel.Children.Count > 1)
            {
                tabularResultNumber = m_viewModel.m_tabularResultsView.StackPanel.Children.Count - 1;
            }
            foreach (ReportPage page in m_wrapPanel.Children)
            {
                if (!(page is CoverPageReportView))
                {
                    page.PageNumber = LocalizationManager.Page + " " + pageNumber + " " +
                                        LocalizationManager.Of + " " + (m_wrapPanel.Children.Count+ tabularResultNumber);
                }
                pageNumber++;
                if(page.PageType == PageType.TabularResults)
                {
                    pageNumber = pageNumber+ tabularResultNumber;
                }
            }
            
            // Pages must be sized for the new count before the controls' visibility is updated
            // from that count.
            ArrangeReportPage();
            UpdateControlsVisiblity();
        }// end of UpdateReportGrid

        /// <summary>
        /// This method is called to update UI contols
        /// </summary>
        private void UpdateControlsVisiblity()
        {
            // With no pages only the select-items message shows; the toggle needs at least two
            // pages, and the slider also needs a view model outside rearrange mode.
            m_tblkSelectItemMessage.Visibility =
                m_wrapPanel.Children.Count == 0 ?
                Visibility.Visible : Visibility.Collapsed;

            m_zoomSlider.Visibility =
                m_wrapPanel.Children.Count > 1 && ViewModel != null && !ViewModel.AllowRearrange ?
                Visibility.Visible : Visibility.Collapsed;

            m_tbtnRearrange.Visibility =
                m_wrapPanel.Children.Count > 1 ?
                Visibility.Visible : Visibility.Collapsed;

            m_txtStatus.Visibility =
                m_wrapPanel.Children.Count == 0 ?
                Visibility.Collapsed : Visibility.Visible;

            m_seperator.Visibility =
                m_wrapPanel.Children.Count == 0 ?
                Visibility.Collapsed : Visibility.Visible;
        }// end of UpdateControlsVisiblity()

        /// <summary>
        /// Forces a synchronous measure and layout so the changes take effect at once.
        /// </summary>
        private void RefreshReportGrid()
        {
            m_wrapPanel.InvalidateMeasure();
            m_wrapPanel.UpdateLayout();
        }

        /// <summary>
        /// The usable size is the wrap panel's width by the scroll viewer's height, minus 5 when
        /// the height is non-zero; each mode then sets rows and columns and shrinks that size to
        /// one cell.
        /// </summary>
        private void ArrangeReportPage()
        {
            m_txtStatus.Text = ViewModel.ReportStatus;
            Size availableSize = new Size(this.m_wrapPanel.ActualWidth, this.m_scrollViewer.ActualHeight);
            if (availableSize.Height != 0)
            {
                availableSize.Height -= System.Math.Ceiling(MARGIN / 2.0);
            }
            switch (PanelMode)
            {
                case PanelMode.Single:
                    m_wrapPanel.Columns = 1;
                    m_wrapPanel.Rows = m_wrapPanel.Children.Count;
                    break;
                // One column, and each page gets half the viewport height so two fit on screen,
                // unless only one page exists.
                case PanelMode.Two:
                    m_wrapPanel.Columns = 1;
                    m_wrapPanel.Rows = m_wrapPanel.Children.Count;
                    if (m_wrapPanel.Children.Count != 1)
                    {
                        availableSize.Height /= 2.0;
                    }
                    break;
                case PanelMode.Four:
                    // Both branches give two columns; rows are ceil(n/2), so five pages need three
                    // rows. One page gets one full-size column, two pages are half width, and more
                    // are half width and half height.
                    m_wrapPanel.Columns = m_wrapPanel.Children.Count < 4 ? 2 : 2;
                    m_wrapPanel.Rows = (int)System.Math.Ceiling(m_wrapPanel.Children.Count / 2.0);
                    switch (m_wrapPanel.Children.Count)
                    {
                        case 1:
                            m_wrapPanel.Columns = 1;
                            break;
                        case 2:
                            availableSize.Width /= 2.0;
                            break;
                        default:
                            availableSize.Width /= 2.0;
                            availableSize.Height /= 2.0;
                            break;
                    }
                    break;
                // Finds the smallest i from 1 to n-1 with i*i >= n. With five pages i is 3 and
                // rows are 3 - 4/3 = 2 (integer division), a 3x2 grid. With two pages or fewer
                // nothing matches and the previous Columns and Rows stay; 30 is then taken off
                // each cell's height.
                case PanelMode.Rearrange:
                    Int32 numberOfItems = m_wrapPanel.Children.Count;
                    for (int i = 1; i < numberOfItems; i++)
                    {
                        if (i * i >= numberOfItems)
                        {
                            m_wrapPanel.Columns = i;
                            m_wrapPanel.Rows = i - System.Math.Abs(numberOfItems - i * i) / i;
                            break;
                        }
                    }
                    availableSize.Width /= m_wrapPanel.Columns;
                    availableSize.Height /= m_wrapPanel.Rows;
                    availableSize.Height -= 30;
                    break;
            }
            // Every page is scaled from its default size to fit one cell; rearrange mode aligns
            // pages to the top, other modes center them.
            foreach (ReportPage page in m_wrapPanel.Children)
            {
                Size maxSize = CalculateResizeToFit(new Size(page.DefaultWidth, page.DefaultHeight), availableSize);

                page.VerticalAlignment = PanelMode == PanelMode.Rearrange ? VerticalAlignment.Top : VerticalAlignment.Center;
                page.Height = maxSize.Height;
                page.Width = maxSize.Width;
            }
            // Rearrange mode forces the wrap panel and the scroll viewer to lay out at once with
            // the new sizes.
            if (PanelMode == PanelMode.Rearrange)
            {
                m_wrapPanel.InvalidateMeasure();
                m_wrapPanel.UpdateLayout();
                m_scrollViewer.InvalidateMeasure();
                m_scrollViewer.UpdateLayout();
            }
        }

        /// <summary>
        /// Scales uniformly by the smaller ratio and rounds. For example, 800x600 placed in 400x400
        /// gives ratios 0.5 and 0.667, so the result is 400x300.
        /// </summary>
        private static Size CalculateResizeToFit(Size contentSize, Size containerSize)
        {
            double xRatio = containerSize.Width / contentSize.Width;
            double yRatio = containerSize.Height / contentSize.Height;

            double ratio = System.Math.Min(xRatio, yRatio);

            return new Size((int)System.Math.Round(contentSize.Width * ratio),
                            (int)System.Math.Round(contentSize.Height * ratio));
        }
        #endregion
    }

    /// <summary>
    /// Shows at most four children as a fanned stack and collapses the rest to empty rectangles; a
    /// lone child fills the whole panel with no transform.
    /// </summary>
    public class ResultPagesStackPanel : Panel
    {
        const Double ANGLE = -3;
        const int MAX_ITEM_TO_SHOW = 4;
        const Double PAGE_WIDTH = 800;
        const Double PAGE_HEIGHT = 590;

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Start offset of the first card; each later card moves 3 right and 3 down.
            Double x = 10;
            Double y = 25;
            Double angle = ANGLE;
            int idx = 0;

            foreach (UIElement child in Children)
            {
                if (idx >= MAX_ITEM_TO_SHOW)
                {
                    // We must call Arrange on every child in the collection, 
                    // but we'll arrange the unused ones at (0,0,0,0)
                    child.Arrange(new Rect(0, 0, 0, 0));
                    continue;
                }

                if (Children.Count == 1)
                {
                    child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                }
                else
                {
                    child.Arrange(new Rect(x, y, finalSize.Width, finalSize.Height));
                    x += System.Math.Abs(ANGLE);
                    y += System.Math.Abs(ANGLE);
                    // Rotations are clockwise, with a rotation center 
                    // in the center of each child
                    TransformGroup tg = new TransformGroup();
                    // Rotations run -3, 0, 3 and 6 degrees around each card's center; shrinking to
                    // 0.95 by 0.89 keeps the shifted, tilted cards mostly inside the panel.
                    tg.Children.Add(new ScaleTransform(0.95, 0.89));
                    tg.Children.Add(new RotateTransform(
                      angle,
                      finalSize.Width / 2.0,
                      finalSize.Height / 2.0));
                    child.RenderTransform = tg;
                }
                angle = angle + System.Math.Abs(ANGLE);
                idx++;
            }

            // The panel takes the full size it was given.
            return finalSize;
        }

        /// <summary>
        /// When children are created, we need to set a few properties
        /// </summary>
        protected override void OnVisualChildrenChanged(
          DependencyObject visualAdded,
          DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Rotation and width will be applied every time
            // an item is added to or removed from the Children
            // collection.
            UIElement removedChild = visualRemoved as UIElement;
            // The stack transform is removed from a leaving child so it is not left tilted.
            if (removedChild != null)
                removedChild.RenderTransform = null;

            FrameworkElement addedChild = visualAdded as FrameworkElement;
            if (addedChild != null)
            {
                // Every added child is forced to the fixed 800x590 card size.
                addedChild.Width = PAGE_WIDTH;
                addedChild.Height = PAGE_HEIGHT;
            }
        }
    }
}
