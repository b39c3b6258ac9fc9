using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Interaction logic for HierarchicalExperimentDataGrid.xaml
    /// </summary>
    public partial class HierarchicalExperimentDataGrid : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// SearchResultMessage Dependency Property
        /// </summary>
        public static readonly DependencyProperty SearchResultMessageProperty = DependencyProperty.Register("SearchResultMessage", typeof(string), 
            typeof(HierarchicalExperimentDataGrid), new UIPropertyMetadata(String.Empty));

        /// <summary>
        /// Gets or sets the SearchResultMessage property. This dependency property 
        /// indicates message indicates the results of a search filter.
        /// </summary>
        public string SearchResultMessage
        {
            // Defaults to an empty string rather than null.
            get { return (string)GetValue(SearchResultMessageProperty); }
            set { SetValue(SearchResultMessageProperty, value); }
        }

        /// <summary>
        /// ShowZeroSearchResultMessage Dependency Property
        /// </summary>
        public static readonly DependencyProperty ShowZeroSearchResultMessageProperty = DependencyProperty.Register("ShowZeroSearchResultMessage", typeof(bool),
            typeof(HierarchicalExperimentDataGrid));

        /// <summary>
        /// Gets or sets the ShowZeroSearchResultMessage property. This dependency property 
        /// indicates the decision whether show the search result message when search result count is zero.
        /// </summary>
        public bool ShowZeroSearchResultMessage
        {
            // Registered without metadata, so it defaults to false.
            get { return (bool)GetValue(ShowZeroSearchResultMessageProperty); }
            set { SetValue(ShowZeroSearchResultMessageProperty, value); }
        }

        /// <summary>
        /// CheckBoxVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register("CheckBoxVisibility", typeof(bool),
            typeof(HierarchicalExperimentDataGrid));

        /// <summary>
        /// Gets or sets the CheckBoxVisibility property. This dependency property 
        /// indicates the decision whether show the CheckBox.
        /// </summary>
        public bool CheckBoxVisibility
        {
            // Defaults to false, so the BooleanToVisibilityConverter keeps the check boxes
            // collapsed until this is set to true.
            get { return (bool)GetValue(CheckBoxVisibilityProperty); }
            set { SetValue(CheckBoxVisibilityProperty, value); }
        }

        #endregion

        #region events
        /// <summary>
        /// ItemDoubleClicked RoutedEvent
        /// </summary>
        public static readonly RoutedEvent ItemDoubleClickedEvent = EventManager.RegisterRoutedEvent("ItemDoubleClicked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HierarchicalExperimentDataGrid));

        /// <summary>
        /// Gets or sets the selected experiment in the data grid.
        /// </summary>
        public object SelectedExperiment
        {
            // This property is written from the grid's selection; no callback is registered, so
            // setting it from outside does not select a row.
            get { return GetValue(SelectedExperimentProperty); }
            set { SetValue(SelectedExperimentProperty, value); }
        }

        /// <summary>
        /// SelectedExperiment Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectedExperimentProperty =
            DependencyProperty.Register("SelectedExperiment", typeof(object), typeof(HierarchicalExperimentDataGrid),
                new UIPropertyMetadata(null));

        // Provide CLR accessors for the event
        public event RoutedEventHandler ItemDoubleClicked
        {
            add { AddHandler(ItemDoubleClickedEvent, value); }
            remove { RemoveHandler(ItemDoubleClickedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the ItemsSource property. This dependency property 
        /// indicates items source of the DataGrid.
        /// </summary>
        public IEnumerable ItemsSource
        {
            // The inner DataGrid binds to this property by finding this UserControl as its
            // ancestor.
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemsSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(HierarchicalExperimentDataGrid), new UIPropertyMetadata(null));

        /// <summary>
        /// CheckBoxClicked RoutedEvent
        /// </summary>
        public static readonly RoutedEvent CheckBoxClickedEvent = EventManager.RegisterRoutedEvent("CheckBoxClicked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HierarchicalExperimentDataGrid));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CheckBoxClicked
        {
            add { AddHandler(CheckBoxClickedEvent, value); }
            remove { RemoveHandler(CheckBoxClickedEvent, value); }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public HierarchicalExperimentDataGrid()
        {
            // Must run before any use of hierarchicalDataGrid, which is created here from the
            // XAML.
            InitializeComponent();
        }

        #region operations

        /// <summary>
        /// Raises the ItemDoubleClicked event.
        /// </summary>
        void RaiseItemDoubleClickedEvent()
        {
            // RaiseEvent sets this control as the Source, so handlers cannot tell which row was
            // clicked and must read SelectedExperiment instead.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ItemDoubleClickedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Raises the CheckBoxClicked event.
        /// </summary>
        void RaiseCheckBoxClickedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CheckBoxClickedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// The default sorting of the experiments: by experiment name, descending.
        /// </summary>
        public void ApplyDefaultSort()
        {
            // The inner grid takes its ItemsSource from this control's ItemsSource through the
            // XAML binding, so this is null until a source is set, and the method then leaves the
            // order untouched.
            if (hierarchicalDataGrid.ItemsSource == null)
            {
                return;
            }

            // The as cast yields null for any source that is not an ObservableCollection of
            // FlatDataInfo<ExperimentDataInfo>; sorting applies only to that collection type.
            ObservableCollection<FlatDataInfo<ExperimentDataInfo>> list = hierarchicalDataGrid.ItemsSource
                as ObservableCollection<FlatDataInfo<ExperimentDataInfo>>;

            //the sorting icon is shown on the first column
            hierarchicalDataGrid.Columns[0].SortDirection = System.ComponentModel.ListSortDirection.Ascending;

            //sort by experiment name
            ExperimentSortBehaviour.SortByExperimentName(list, System.ComponentModel.ListSortDirection.Descending);
        }

        #endregion
        
        #region event handlers
        /// <summary>
        /// Raise the double click
        /// </summary>
        private void RowItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //run or open an experiment if a user double clicks a specified row in the data grid
            if (e.ClickCount != 2)
            {
                // ClickCount is 1 on the first press of a double click and 3 on a triple click, so
                // only the second press of a double click raises the event.
                return;
            }

            RaiseItemDoubleClickedEvent();
        }

        #endregion   
        
        /// <summary>
        /// Selection changed event handler.
        /// </summary>
        private void HierarchicalDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection SelectedItem is null; with several rows selected it is the first
            // one.
            this.SelectedExperiment = hierarchicalDataGrid.SelectedItem;
        }

        /// <summary>
        /// Check box clicked event handler.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The event carries no row or tick state; listeners get only this control as the
            // source.
            RaiseCheckBoxClickedEvent();
        }


    }

    /// <summary>
    /// The class holds data for message box button.
    /// </summary>
    public class MessaveBoxButtonDataInfo : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        /// <summary>
        /// The button content.
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// The command executed by btn click.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; set; }
        /// <summary>
        /// Indicates whether the button is default.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
