/*
 * Tree row container that creates the same container type for its children and works out its
 * nesting depth from its parent chain on first use.
 */
using System.Windows.Controls;
using System.Windows;

namespace Agilent.AriaMx.CommonControls
{
    public class TreeListViewItem : TreeViewItem
    {
        public int Level
        {
            get
            {
                // -1 means not yet computed; the result is then cached and never recomputed.
                if (m_level == -1)
                {
                    TreeListViewItem parent = ItemsControl.ItemsControlFromItemContainer(this) as TreeListViewItem;
                    // Root rows, whose owner is the TreeListView rather than a TreeListViewItem,
                    // get 0; a grandchild gets 2.
                    m_level = (parent != null) ? parent.Level + 1 : 0;
                }
                return m_level;
            }
        }
        private int m_level = -1;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TreeListViewItem);
        }
    }
}
