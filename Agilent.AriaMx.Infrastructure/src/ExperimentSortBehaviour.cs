/*
 * Replaces a DataGrid's built-in sorting with a custom sort of a hierarchical experiment list,
 * switched on per grid through an attached property. Setting the property to true subscribes
 * CustomSort to the grid's Sorting event. The handler reorders the direct children of every root
 * node by name or date for the matching column header, has each root rewrite the flat list the
 * grid shows, and then toggles the column's sort arrow itself. Every Sorting event is marked
 * handled, so columns other than the two named ones do not sort at all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public class ExperimentSortBehaviour
    {
        public static readonly DependencyProperty AddCustomExperimentSortProperty =
                                            DependencyProperty.RegisterAttached("AddCustomExperimentSort", typeof(bool), typeof(DataGrid), new UIPropertyMetadata(false, OnAddCustomSortChanged));

        public static bool GetAddCustomExperimentSort(DataGrid dataGrid)
        {
            return (bool)dataGrid.GetValue(AddCustomExperimentSortProperty);
        }

        public static void SetAddCustomExperimentSort(DataGrid dataGrid, bool value)
        {
            dataGrid.SetValue(AddCustomExperimentSortProperty, value);
        }

        static void OnAddCustomSortChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var grid = obj as DataGrid;
            if (grid == null)
                return;

            bool oldValue = (bool)e.OldValue;
            bool newValue = (bool)e.NewValue;

            // Only a false-to-true change subscribes; any other change unsubscribes. Removal works
            // with a fresh delegate because it equals the one added for the same static method.
            if (!oldValue && newValue)
            {
                grid.Sorting += new DataGridSortingEventHandler(CustomSort);
            }
            else
            {
                grid.Sorting -= new DataGridSortingEventHandler(CustomSort);
            }
        }

        static void CustomSort(object sender, DataGridSortingEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid == null)
                return;

            // Any other ItemsSource type gives null; both sort helpers then return at once, but
            // the event is still marked handled below.
            var experimnetList = dataGrid.ItemsSource as ObservableCollection<FlatDataInfo<ExperimentDataInfo>>;

            // Headers are matched as exact English strings, so a localized or non-string header
            // leads to no sort.
            string columnHeader = e.Column.Header as string;
            // This is the direction shown before the click. When it is null or Descending, the
            // children sort ascending and the arrow becomes Ascending; when it is Ascending, both
            // become Descending.
            var sortDirection = e.Column.SortDirection;

            if (columnHeader == "Experiment Name")
            {
                SortByExperimentName(experimnetList, sortDirection);
            }
            else if (columnHeader == "Date")
            {
                SortByDate(experimnetList, sortDirection);
            }
            e.Handled = true;


            if (sortDirection != ListSortDirection.Ascending || sortDirection == null)
            {
                e.Column.SortDirection = ListSortDirection.Ascending;
            }
            else
            {
                e.Column.SortDirection = ListSortDirection.Descending;
            }



        }

        public static void SortByExperimentName(ObservableCollection<FlatDataInfo<ExperimentDataInfo>> list, ListSortDirection? direction)
        {
            if (list == null)
                return;

            var rootNodes = list.Where(d => d.Link.Level == 0);
            var count = rootNodes.Count();

            // rootNodes is a deferred query, so Count and each ElementAt re-scan the list as it
            // stands after earlier roots have rewritten it.
            for (int i = 0; i < count; i++)
            {
                var rootNode = rootNodes.ElementAt(i).Link;
                var children = rootNode.Children;

                // Only each root's direct children are reordered here; the rows the grid shows
                // change only when UpdateChildrenOrderInFlatList runs.
                children.Sort(new Comparison<HierarchicalDataInfo<ExperimentDataInfo>>((d1, d2) =>
                {
                    // A previous direction that is not Ascending, including null, gives an
                    // ascending culture-aware name comparison; Ascending swaps the arguments to
                    // sort descending.
                    if (direction != ListSortDirection.Ascending || direction == null)
                    {
                        return StringComparer.CurrentCulture.Compare(d1.Data.Name, d2.Data.Name);
                    }
                    else
                    {
                        return StringComparer.CurrentCulture.Compare(d2.Data.Name, d1.Data.Name);
                    }
                }));

                // get the changed lists and update the grid
                rootNode.UpdateChildrenOrderInFlatList();
            }
        }

        public static void SortByDate(ObservableCollection<FlatDataInfo<ExperimentDataInfo>> list, ListSortDirection? direction)
        {
            if (list == null)
                return;

            var rootNodes = list.Where(d => d.Link.Level == 0);
            var count = rootNodes.Count();

            for (int i = 0; i < count; i++)
            {
                var rootNode = rootNodes.ElementAt(i).Link;
                var children = rootNode.Children;

                children.Sort(new Comparison<HierarchicalDataInfo<ExperimentDataInfo>>((d1, d2) =>
                {
                    var date1 = GetLatestDate(d1);
                    var date2 = GetLatestDate(d2);

                    if (direction != ListSortDirection.Ascending || direction == null)
                    {
                        // Children are ordered by ComplianceExperimentInfo.Date, using the same
                        // direction rule as the name sort.
                        return DateTime.Compare(d1.Data.ComplianceExperimentInfo.Date, d2.Data.ComplianceExperimentInfo.Date);
                    }
                    else
                    {
                        return DateTime.Compare(d2.Data.ComplianceExperimentInfo.Date, d1.Data.ComplianceExperimentInfo.Date);
                    }
                }));

                // get the changed lists and update the grid
                rootNode.UpdateChildrenOrderInFlatList();
            }
        }

        private static DateTime GetLatestDate(HierarchicalDataInfo<ExperimentDataInfo> data)
        {
            // With exactly one child, the node's own date is used. Otherwise the children's dates
            // are sorted ascending and the one at index 1, the second earliest, is returned; an
            // empty Children list throws because index 1 does not exist.
            if (data.Children.Count == 1) // No Children
            {
                return data.Data.Date;
            }
            else
            {
                DateTime latestDate;
                List<DateTime> dates = data.Children.Select(d => d.Data.Date).ToList();
                dates.Sort();
                latestDate = dates[1]; // Index 0 is reserved for Parent
                return latestDate;
            }
        }
    }
}
