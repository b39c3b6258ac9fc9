/*
 * Builds a TabControl's tabs in code from a bound collection, one TabItem per item, each holding
 * its own new Experiment view, so a view lives as long as its item and is not rebuilt by a
 * template on every selection change. Setting ItemsSource clears the tabs, adds one per item and,
 * for an observable collection, keeps following later adds and removes. SelectedItem is kept in
 * step both ways: a tab the user picks writes its item back, and setting the property selects the
 * matching tab.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Fills a TabControl with one kept tab per experiment (an Experiment view whose data context is the
    /// item), so a tab's view is not rebuilt when the selection changes, and keeps the selection in step.
    /// </summary>
    public static class PersistTabBehavior
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached(
            "ItemsSource", typeof(IEnumerable), typeof(PersistTabBehavior), new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding on SelectedItem receive the user's tab choice
        /// without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached(
            "SelectedItem", typeof(object), typeof(PersistTabBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static IEnumerable GetItemsSource(DependencyObject d)
        {
            return (IEnumerable)d.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject d, IEnumerable value)
        {
            d.SetValue(ItemsSourceProperty, value);
        }

        public static object GetSelectedItem(DependencyObject d)
        {
            return d.GetValue(SelectedItemProperty);
        }

        /// <summary>
        /// The null check lets callers pass any DependencyObject reference without guarding it
        /// first.
        /// </summary>
        public static void SetSelectedItem(DependencyObject d, object value)
        {
            if (d != null)
            {
                d.SetValue(SelectedItemProperty, value);
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = (TabControl)d;
            // Existing tabs are removed first, so reassigning ItemsSource replaces the tabs rather
            // than appending; a null or non-enumerable value leaves the control empty.
            tabControl.Items.Clear();
            AddTabs(tabControl, e.NewValue as IEnumerable);
            var collection = e.NewValue as INotifyCollectionChanged;
            if (collection != null)
            {
                collection.CollectionChanged += (sender, args) =>
                {
                    if (args.OldItems != null)
                    {
                        // Tabs are matched by their DataContext, so every tab of a removed item
                        // goes; ToList snapshots the matches because removing from Items while
                        // enumerating it would fail.
                        foreach (var tab in tabControl.Items.OfType<TabItem>().Where(t => args.OldItems.Contains(t.DataContext)).ToList())
                        {
                            tabControl.Items.Remove(tab);
                        }
                    }
                    AddTabs(tabControl, args.NewItems);
                    // A Reset carries no NewItems, so AddTabs adds nothing and this clears every
                    // tab.
                    if (args.Action == NotifyCollectionChangedAction.Reset)
                    {
                        tabControl.Items.Clear();
                    }
                };
            }
            tabControl.SelectionChanged += (sender, args) =>
            {
                var tab = tabControl.SelectedItem as TabItem;
                // SelectionChanged is a routed event that also bubbles up from selectors inside
                // the Experiment views; the OriginalSource check keeps only the tab control's own
                // selection changes.
                if (args.OriginalSource == tabControl && tab != null)
                {
                    SetSelectedItem(tabControl, tab.DataContext);
                }
            };
        }

        private static void AddTabs(TabControl tabControl, IEnumerable items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                // The item is the DataContext of both the tab and its view; the tab's copy serves
                // the header binding and the lookups by item.
                var tab = new TabItem { DataContext = item, Content = new Experiment { DataContext = item } };
                // The header binds to DisplayName on the item, so a renamed item updates its tab
                // title.
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("DisplayName"));
                tabControl.Items.Add(tab);
            }
            // Reapplies the current SelectedItem after adding, so a selection set before its
            // item's tab existed takes effect once that tab arrives.
            OnSelectedItemChanged(tabControl, new DependencyPropertyChangedEventArgs(SelectedItemProperty, null, GetSelectedItem(tabControl)));
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = d as TabControl;
            if (tabControl == null)
            {
                return;
            }

            // The object == operator compares references, so only the very same instance matches;
            // when no tab matches, the current selection is left as it is.
            var tab = tabControl.Items.OfType<TabItem>().FirstOrDefault(t => t.DataContext == e.NewValue);
            if (tab != null)
            {
                tabControl.SelectedItem = tab;
            }
        }
    }
}
