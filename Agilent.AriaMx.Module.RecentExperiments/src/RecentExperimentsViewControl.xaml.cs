/*
 * A WPF user control that lists recently opened experiments in a data grid and re-raises a grid
 * double-click as a bubbling routed event whose source is the element actually clicked. The
 * constructor attaches one width handler to the ActualWidth changes of four named columns and to
 * the grid's SizeChanged, so a filler column takes up whatever width is left over. A flag keeps
 * subscribing and unsubscribing paired. RefreshListView queues a re-sort of the grid's default
 * collection view, newest date first.
 */
namespace Agilent.AriaMx.Module.RecentExperiments
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for RecentExperimentsViewControl.xaml
    /// </summary>
    public partial class RecentExperimentsViewControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Bubble routing lets any ancestor element handle the double-click without holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent ExperimentDoubleClickedEvent = EventManager.RegisterRoutedEvent(
            "ExperimentDoubleClicked",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(RecentExperimentsViewControl));

        public event RoutedEventHandler ExperimentDoubleClicked
        {
            add
            {
                AddHandler(ExperimentDoubleClickedEvent, value);
            }

            remove
            {
                RemoveHandler(ExperimentDoubleClickedEvent, value);
            }
        }

        /// <summary>
        /// AddOwner shares ItemsControl's existing ItemsSource identifier instead of registering a
        /// new property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(RecentExperimentsViewControl));

        public static readonly DependencyProperty RecentExperimentViewHeaderProperty = DependencyProperty.Register("RecentExperimentViewHeader", typeof(string), typeof(RecentExperimentsViewControl));

        public static readonly DependencyProperty SelectedExperimentProperty = DependencyProperty.Register("SelectedExperiment", typeof(object), typeof(RecentExperimentsViewControl));

        /// <summary>
        /// The same descriptor instance serves both AddValueChanged and RemoveValueChanged, so
        /// removal targets the handlers that were added.
        /// </summary>
        private DependencyPropertyDescriptor m_dependencyPropertyDescriptor;
        
        /// <summary>
        /// Set after subscribing and cleared after unsubscribing, so repeated calls to either
        /// method do nothing.
        /// </summary>
        private bool m_isDataGridWidthChangeEventsSubscribed;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentExperimentsViewControl"/> class. 
        /// </summary>
        public RecentExperimentsViewControl()
        {
            this.InitializeComponent();
            m_dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridTextColumn));
            // Must follow InitializeComponent, which assigns the named grid and column fields this
            // method uses.
            SubscribeDataGridWidthChangeEvents();
        }

        #endregion

        #region Public Properties

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string RecentExperimentViewHeader
        {
            get { return (string)GetValue(RecentExperimentViewHeaderProperty); }
            set { SetValue(RecentExperimentViewHeaderProperty, value); }
        }

        public object SelectedExperiment
        {
            get { return GetValue(SelectedExperimentProperty); }
            set { SetValue(SelectedExperimentProperty, value); }
        }

        #endregion

        #region Methods

        private void RaiseTemplateDoubleClickedEvent(MouseButtonEventArgs eventArgs)
        {
            // OriginalSource is the innermost element that was clicked, such as a cell's text,
            // rather than the grid, so handlers can find the row from it.
            var newEventArgs = new RoutedEventArgs(RecentExperimentsViewControl.ExperimentDoubleClickedEvent, eventArgs.OriginalSource);
            RaiseEvent(newEventArgs);
        }
        
        private void recentlyOpenedDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RaiseTemplateDoubleClickedEvent(e);
        }

        private void recentlyOpenedDataGrid_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled keeps the grid and its rows from processing a
            // right button press.
            e.Handled = true;
        }

        private void DataGrid_WidthChanged(object sender, EventArgs e)
        {
            //set the width of empty column width based on other column width
            double widthUsed = experimentTypeColumn.ActualWidth + filenameColumn.ActualWidth +
                experimentSubTypeColumn.ActualWidth + dateColumn.ActualWidth;
            // Example: a grid 800 wide with columns of 150, 250, 100 and 120 (620 in total) gives
            // the filler 800 - 620 - 4 = 176. If the grid shrinks to 600, the result is -24, so
            // the filler's MinWidth is used instead.
            double dummyColWidth = Math.Max(recentlyOpenedDataGrid.ActualWidth - widthUsed - 4, dummyColumn.MinWidth);
            dummyColumn.Width = dummyColWidth;
        }

        private void SubscribeDataGridWidthChangeEvents()
        {
            if (m_isDataGridWidthChangeEventsSubscribed == false)
            {
                m_dependencyPropertyDescriptor.AddValueChanged(experimentTypeColumn, DataGrid_WidthChanged);
                m_dependencyPropertyDescriptor.AddValueChanged(filenameColumn, DataGrid_WidthChanged);
                m_dependencyPropertyDescriptor.AddValueChanged(experimentSubTypeColumn, DataGrid_WidthChanged);
                m_dependencyPropertyDescriptor.AddValueChanged(dateColumn, DataGrid_WidthChanged);
                recentlyOpenedDataGrid.SizeChanged += DataGrid_WidthChanged;
                m_isDataGridWidthChangeEventsSubscribed = true;
            }
        }
        
        /// <summary>
        /// Value-changed handlers added through the descriptor keep this control referenced until
        /// they are removed, so owners should call this when the control is discarded.
        /// </summary>
        internal void UnsubscribeDataGridWidthChangeEvents()
        {
            if (m_isDataGridWidthChangeEventsSubscribed)
            {
                m_dependencyPropertyDescriptor.RemoveValueChanged(experimentTypeColumn, DataGrid_WidthChanged);
                m_dependencyPropertyDescriptor.RemoveValueChanged(filenameColumn, DataGrid_WidthChanged);
                m_dependencyPropertyDescriptor.RemoveValueChanged(experimentSubTypeColumn, DataGrid_WidthChanged);
                m_dependencyPropertyDescriptor.RemoveValueChanged(dateColumn, DataGrid_WidthChanged);
                recentlyOpenedDataGrid.SizeChanged -= DataGrid_WidthChanged;
                m_isDataGridWidthChangeEventsSubscribed = false;
            }
        }

        internal void RefreshListView()
        {
            // BeginInvoke queues the work on the UI thread and returns at once, so the sort runs
            // after pending dispatcher work and may be requested from any thread.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                        {
                            // The default view is shared by everything bound to the same source
                            // collection, so the new order shows there too.
                            var defaultView = CollectionViewSource.GetDefaultView(recentlyOpenedDataGrid.ItemsSource);
                            // Clearing first stops repeated refreshes from stacking duplicate sort
                            // descriptions.
                            defaultView.SortDescriptions.Clear();
                            // The sort key is a property name taken from LocalizationManager.Date,
                            // so it must match a property on the item objects.
                            defaultView.SortDescriptions.Add(new SortDescription(Agilent.AriaMx.Localization.LocalizationManager.Date, ListSortDirection.Descending));
                            defaultView.Refresh();
                        }));
        }
        #endregion
    }

    public enum ViewMode
    {
        Both,
        Database,
        FileSystem
    }
}
