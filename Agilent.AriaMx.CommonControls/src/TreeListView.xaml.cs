/*
 * Makes the tree wrap its items in TreeListViewItem rows, so each row can report its Level.
 */
using System.Windows.Controls;
using System.Windows;

namespace Agilent.AriaMx.CommonControls
{
    public class TreeListView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        /// <summary>
        /// Items that are already TreeListViewItem are used as their own rows.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TreeListViewItem);
        }
    }
}
