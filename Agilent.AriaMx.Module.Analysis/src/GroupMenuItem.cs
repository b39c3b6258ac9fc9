/*
 * Gives checkable WPF menu items radio-button behaviour through two attached properties. Setting a
 * non-empty GroupName registers the item in one static dictionary shared by every item and
 * subscribes it to its Checked event. When a registered item is checked, every other registered
 * item with the same group name is unchecked. Clearing the name or setting IsRemoveGrouping to
 * true unregisters the item and detaches the handler.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This is helper class is developed by prism and this is used to add attached property to menuitem.
    /// The description of class is clearly written on https://prismlibrary.codeplex.com/workitem/19978.
    /// GroupMenuItem is marked as public so that it can be used outside project.
    /// </summary>
    public class GroupMenuItem : DependencyObject
    {
        /// <summary>
        /// Static and shared process-wide, so items from separate menus that use the same group
        /// name end up in one group. MenuItemChecked scans the whole dictionary on each check.
        /// </summary>
        public static Dictionary<MenuItem, string> ElementToGroupNames = new Dictionary<MenuItem, string>();

        /// <summary>
        /// The default is string.Empty, so an item takes part in no group until a non-empty name is
        /// set.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.RegisterAttached(
                "GroupName", 
                typeof(string), 
                typeof(GroupMenuItem), 
                new PropertyMetadata(string.Empty, OnGroupNameChanged));

        public static readonly DependencyProperty IsRemoveGroupingProperty =
            DependencyProperty.RegisterAttached(
                "IsRemoveGrouping", 
                typeof(bool), 
                typeof(GroupMenuItem), 
                new PropertyMetadata(false, OnIsRemoveGroupingChanged));

        public static void SetIsRemoveGrouping(MenuItem element, bool value)
        {
            element.SetValue(IsRemoveGroupingProperty, value);
        }

        public static bool GetIsRemoveGrouping(MenuItem element)
        {
            return (bool)element.GetValue(IsRemoveGroupingProperty);
        }

        public static void SetGroupName(MenuItem element, string value)
        {
            element.SetValue(GroupNameProperty, value);
        }

        public static string GetGroupName(MenuItem element)
        {
            return element.GetValue(GroupNameProperty).ToString();
        }

        private static void OnIsRemoveGroupingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem menuItem = d as MenuItem;
            // Only a change to true unregisters the item; setting it back to false does not
            // register it again.
            if (menuItem != null && (bool)e.NewValue)
            {
                RemoveCheckboxFromGrouping(menuItem);
            }
        }

        private static void OnGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem menuItem = d as MenuItem;
            if (menuItem != null)
            {
                string newName = e.NewValue as string;
                string oldName = e.OldValue as string;
                if (string.IsNullOrEmpty(newName))
                {
                    RemoveCheckboxFromGrouping(menuItem);
                    return;
                }

                if (newName != oldName)
                {
                    // The old entry must go first, because Dictionary.Add throws on a key that is
                    // already present, and the Checked handler would otherwise be attached twice.
                    if (!string.IsNullOrEmpty(oldName))
                    {
                        RemoveCheckboxFromGrouping(menuItem);
                    }

                    ElementToGroupNames.Add(menuItem, e.NewValue.ToString());
                    menuItem.Checked += MenuItemChecked;
                }
            }
        }

        private static void MenuItemChecked(object sender, RoutedEventArgs e)
        {
            MenuItem selectedControl = e.OriginalSource as MenuItem;
            foreach (KeyValuePair<MenuItem, string> keyValue in ElementToGroupNames)
            {
                // Example: if A and B are in "Scale" and C is in "View", checking A unchecks B and
                // leaves C alone. Setting IsChecked to false raises Unchecked rather than Checked,
                // so this loop does not re-enter itself.
                if (keyValue.Key != selectedControl && keyValue.Value == GetGroupName(selectedControl))
                {
                    keyValue.Key.IsChecked = false;
                }
            }
        }

        private static void RemoveCheckboxFromGrouping(MenuItem menuItem)
        {
            // Remove returns false without throwing when the item is absent, and detaching a
            // handler that was never attached does nothing, so this call is harmless on items that
            // are not registered.
            ElementToGroupNames.Remove(menuItem);
            menuItem.Checked -= MenuItemChecked;
            menuItem = null;
        }
    }
}
