using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Behavior for sorting member items in the ExperimentTreeListView control and setting column header 
    /// visuals for identifying sorted column.
    /// </summary>
    public class SortItemsSourceBehavior : Behavior<TreeListView>
    {
        #region Constants

        public const string NAME_COLUMN = "Name";
        public const string DATETIME_COLUMN = "LastSavedDate";

        #endregion

        #region Member Variables

        /// <summary>
        /// Together these hold the column and direction of the last sort, so a second click on the
        /// same column toggles the direction.
        /// </summary>
        private ListSortDirection? m_lastSortDirection = null;

        private GridViewColumn m_lastSortedColumn = null;

        #endregion

        #region Attached Properties

        /// <summary>
        /// Attached to each GridViewColumn to name the property handed to OwnerNode.SortItems. An
        /// unset column yields null.
        /// </summary>
        public static string GetSortPropertyName(GridViewColumn column)
        {
            return (string)column.GetValue(SortPropertyNameProperty);
        }

        public static void SetSortPropertyName(GridViewColumn obj, string value)
        {
            obj.SetValue(SortPropertyNameProperty, value);
        }

        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName", typeof(string), typeof(SortItemsSourceBehavior));

        #endregion

        #region Public Functions

        /// <summary>
        /// OnAttached override - gets called when behavior added to a sortable object
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            Init();
        }

        /// <summary>
        /// Detaches from attached sort control. 
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A new delegate for the same method and target matches the one added in Init, so
            // RemoveHandler removes it.
            this.AssociatedObject.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnGridViewColumnHeaderClicked));
        }

        #endregion

        #region Private Functions
        

        /// <summary>
        /// Initializes control for column header click event.
        /// </summary>
        private void Init()
        {
            // The tree or one of its ancestors must define "gridViewColCollection", or
            // FindResource throws.
            GridViewColumnCollection gridViewColumnCollection = (GridViewColumnCollection)this.AssociatedObject.FindResource("gridViewColCollection");

            // set initial sorted column
            if (gridViewColumnCollection != null && gridViewColumnCollection.Count > 0)
            {
                // The first column counts as already sorted ascending, so the first click on it
                // switches to descending. Case 1 below is reached only when the collection is
                // empty.
                m_lastSortedColumn = gridViewColumnCollection[0];
                m_lastSortDirection = ListSortDirection.Ascending;
            }

            // The handler sits on the tree, so it sees Click bubbling from every button inside it.
            // Clicks that do not come from a column header are dropped in the handler.
            this.AssociatedObject.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnGridViewColumnHeaderClicked));
        }

        /// <summary>
        /// Initial event handler when column header is clicked. Calls SetSortDirection.
        /// </summary>
        /// <param name="inSender">Clicked column header.</param>
        /// <param name="inEventArgs">Event args.</param>
        private void OnGridViewColumnHeaderClicked(object inSender, RoutedEventArgs inEventArgs)
        {
            // identify column that was clicked
            GridViewColumnHeader dataGridViewColumnHeader = inEventArgs.OriginalSource as GridViewColumnHeader;

            // set the sorting order
            if (dataGridViewColumnHeader != null)
            {
                SetSortDirection(dataGridViewColumnHeader);
            }
        }

        /// <summary>
        /// Changes the column header and calls SortItemsSource. There are 3 cases.
        /// Case 1: No column has been marked for sorting yet.
        /// Case 2: A column is marked for sorting but it was clicked with a different column.
        /// Case 3: The marked column is being clicked at another time and we should switch from ascending to descending.
        /// </summary>
        /// <param name="inDGColumnHeader">Currently clicked column header</param>
        private void SetSortDirection(GridViewColumnHeader inDGColumnHeader)
        {
            ListSortDirection sortDirection;

            GridViewColumn sortColumn = inDGColumnHeader.Column;

            // The filler header beyond the last column has no Column, so clicks on it are ignored.
            if (sortColumn != null)
            {
                // Case 1: 
                if (m_lastSortedColumn == null)
                {
                    // change header for clicked column to 'sorted' mode - ascending
                    sortColumn.HeaderTemplate = this.AssociatedObject.FindResource("HeaderTemplateArrowUp") as DataTemplate;
                    sortDirection = ListSortDirection.Ascending;
                    SortItemsSource(sortColumn, sortDirection);
                }
                // Case 3
                else if (sortColumn == m_lastSortedColumn)
                {
                    // A null direction is not equal to Ascending, so it falls through to
                    // ascending.
                    if (m_lastSortDirection == ListSortDirection.Ascending)
                    {
                        // was previously ascending, change to descending
                        sortColumn.HeaderTemplate = this.AssociatedObject.FindResource("HeaderTemplateArrowDown") as DataTemplate;
                        sortDirection = System.ComponentModel.ListSortDirection.Descending;
                        SortItemsSource(sortColumn, sortDirection);
                    }
                    else
                    {
                        // was previously descending, change to ascending
                        sortColumn.HeaderTemplate = this.AssociatedObject.FindResource("HeaderTemplateArrowUp") as DataTemplate;
                        sortDirection = ListSortDirection.Ascending;
                        SortItemsSource(sortColumn, sortDirection);

                    }
                }
                else
                {
                    // mark clicked column as 'sorted' mode - ascending sorting enabled, header in 'descent' mode
                    sortColumn.HeaderTemplate = this.AssociatedObject.FindResource("HeaderTemplateArrowUp") as DataTemplate;
                    sortDirection = ListSortDirection.Ascending;
                    SortItemsSource(sortColumn, sortDirection);

                    // change header for previously sorted column to 'sortable' mode
                    m_lastSortedColumn.HeaderTemplate = this.AssociatedObject.FindResource("HeaderTemplateNoArrow") as DataTemplate;
                }

                // Stored after sorting so that the next click on the same column toggles from this
                // state.
                m_lastSortedColumn = sortColumn;
                m_lastSortDirection = sortDirection;
            }
        }

        /// <summary>
        /// Sorts the TreeView based on the given column and direction. Iterates through traversing
        /// all visible top level the items in the tree, and sorting their children.
        /// </summary>
        /// <param name="sortColumn"></param>
        /// <param name="sortDirection"></param>
        private void SortItemsSource(GridViewColumn sortColumn, ListSortDirection sortDirection)
        {
            string sortPropertyName = GetSortPropertyName(sortColumn);

            // ItemsSource must be an ObservableCollection<OwnerNode>. Any other type gives null,
            // and the foreach throws. Each owner node sorts its own children; the order of the
            // top-level nodes never changes.
            ObservableCollection<OwnerNode> ownerNodeCollection = this.AssociatedObject.ItemsSource as ObservableCollection<OwnerNode>;
            foreach (OwnerNode eachOwnerNode in ownerNodeCollection)
            {
                eachOwnerNode.SortItems(sortPropertyName,sortDirection);
            }
        }

        #endregion
    }
}
