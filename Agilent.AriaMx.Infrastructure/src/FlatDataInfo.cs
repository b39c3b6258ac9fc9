/*
 * Represents one row of a flattened tree for list binding by wrapping a HierarchicalDataInfo node.
 * Expansion, check and visibility states are read from and written to the linked node. The node
 * calls RaiseIsCheckedChanged and RaiseIsVisibleChanged on this wrapper, so the row refreshes when
 * those states change elsewhere in the tree.
 */
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure
{
    public class FlatDataInfo<T> : NotificationObject
    {
        private HierarchicalDataInfo<T> m_link;

        public FlatDataInfo(HierarchicalDataInfo<T> link)
        {
            Link = link;
        }

        public HierarchicalDataInfo<T> Link
        {
            get { return m_link; }
            private set
            {
                m_link = value;
                RaisePropertyChanged("Link");
            }
        }

        public bool HasChildren
        {
            get
            {
                // Requires Link to be set and counts direct children only.
                return Link.Children.Count > 0;
            }
        }

        public Visibility ExpanderVisibility
        {
            get
            {
                Visibility retVal;
                if (HasChildren)
                {
                    retVal = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the expander's layout space, so rows
                    // without children stay aligned.
                    retVal = Visibility.Hidden;
                }
                return retVal;
            }
        }

        public bool IsExpanded
        {
            get { return m_link.IsExpanded; }
            set
            {
                // The node's setter edits the shared flat list, adding or removing descendant
                // rows.
                m_link.IsExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public bool? IsChecked
        {
            get { return Link.IsChecked; }
            set
            {
                Link.IsChecked = value;
                RaiseIsCheckedChanged();
            }
        }

        public bool IsVisible
        {
            get { return Link.IsVisible; }
            set
            {
                Link.IsVisible = value;
                RaiseIsVisibleChanged();
            }
        }

        public string SnapshotCount
        {
            get
            {
                int count = Link.Children.Count;
                // Zero and one both use the singular form, so 0 gives "[0 Item]" and 2 gives "[2
                // Items]".
                if (count > 1)
                {
                    return string.Format("[{0} Items]", count);
                }
                else
                {
                    return string.Format("[{0} Item]", count);
                }
            }
        }

        public T Data
        {
            get { return m_link.Data; }
        }

        public void RaiseIsCheckedChanged()
        {
            RaisePropertyChanged("IsChecked");
        }

        public void RaiseIsVisibleChanged()
        {
            RaisePropertyChanged("IsVisible");
        }
    }
}
