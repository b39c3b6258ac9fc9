/*
 * Keeps a tree of nodes together with one flat, ordered list of row wrappers that shows the
 * currently displayable nodes in depth-first order. Only a root owns the list; every other node
 * reaches it through its parent chain, so a whole tree shares one ObservableCollection. Each node
 * gets its own FlatDataInfo link in the constructor. Changes to expansion, visibility, checking or
 * parentage insert or remove those links in place rather than rebuilding the list. Checking
 * propagates down to descendants and back up to ancestors as a true, false or mixed state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Infrastructure
{
    public class HierarchicalDataInfo<T>
    {
        private T m_data;
        private HierarchicalDataInfo<T> m_parent;
        /// <summary>
        /// Set only for roots; other nodes use the root's list through FlatList.
        /// </summary>
        private ObservableCollection<FlatDataInfo<T>> m_flatList;
        private List<HierarchicalDataInfo<T>> m_children = new List<HierarchicalDataInfo<T>>();
        private FlatDataInfo<T> m_link;
        private bool m_isExpanded;
        /// <summary>
        /// Number of ancestors, recomputed when the parent is assigned.
        /// </summary>
        private int m_level;
        private bool? m_isChecked;
        private bool m_isVisible = true;

        /// <summary>
        /// The order of steps matters. Parent is assigned first so the node joins its parent's
        /// Children and FlatList resolves to the root's list, and the link is created before it is
        /// added. The link is appended at the end rather than positioned, so building parents
        /// before children, in sibling order, gives depth-first order.
        /// </summary>
        public HierarchicalDataInfo(HierarchicalDataInfo<T> parent, T data, bool isExpanded, bool isChecked)
        {
            m_data = data;

            Parent = parent;

            m_isExpanded = isExpanded;
            m_isChecked = isChecked;

            m_isVisible = true;

            m_link = new FlatDataInfo<T>(this);
            if (m_parent == null)
            {
                m_flatList = new ObservableCollection<FlatDataInfo<T>>();
            }

            FastAddThisToFlatList();
        }

        public T Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public HierarchicalDataInfo<T> Parent
        {
            get { return m_parent; }
            private set
            {
                // Assigning a parent appends this node to the end of that parent's Children; null
                // only removes it from the current parent's Children.
                if (value != null)
                {
                    m_parent = value;
                    m_parent.Children.Add(this);
                }
                else if (m_parent != null)
                {
                    m_parent.Children.Remove(this);
                }

                // Only this node's Level is recomputed, not its descendants'.
                UpdateLevel();
            }
        }

        public List<HierarchicalDataInfo<T>> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }

        public ObservableCollection<FlatDataInfo<T>> FlatList
        {
            // Walks up to the root, so every node in one tree returns the same list, and setting
            // it on any node replaces the root's list.
            get { return Parent == null ? m_flatList : Parent.FlatList; }
            set
            {
                if (Parent == null)
                {
                    m_flatList = value;
                }
                else
                {
                    Parent.FlatList = value;
                }
            }
        }

        public FlatDataInfo<T> Link
        {
            get { return m_link; }
            set { m_link = value; }
        }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                if (m_isExpanded == value)
                {
                    return;
                }

                m_isExpanded = value;
                // Expanding inserts the shown descendants right after this row; collapsing removes
                // all descendant rows.
                UpdateChildrenInFlatList();
            }
        }

        public int Level
        {
            get { return m_level; }
            private set { m_level = value; }
        }

        public bool? IsChecked
        {
            get { return m_isChecked; }
            // Any value, even an unchanged one, is pushed to every descendant, and then each
            // ancestor is recomputed from nearest to root. Example: a parent with children true
            // and false becomes true once the false child is set to true.
            set
            {
                m_isChecked = value;
                RaiseIsCheckedChanged();
                UpdateIsCheckedForChildren();
                for (HierarchicalDataInfo<T> ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    ancestor.UpdateIsCheckedFromChildren();
                }
            }
        }

        public bool IsVisible
        {
            get { return m_isVisible; }
            // The new visibility is pushed to all descendants. Showing reinserts this row at its
            // ordered position and then its expanded children; hiding removes this row and its
            // whole subtree.
            set
            {
                if (m_isVisible == value)
                {
                    return;
                }

                m_isVisible = value;
                RaiseIsVisibleChanged();
                UpdateIsVisibleForChildren();

                if (value)
                {
                    UpdateThisInFlatList();
                    UpdateChildrenInFlatList();
                }
                else
                {
                    FastRemoveFromFlatList();
                }
            }
        }

        /// <summary>
        /// A root has no ancestors, so the loop does not run and the root counts as shown.
        /// </summary>
        private bool IsVisibleInFlatList()
        {
            bool retVal = true;
            for (HierarchicalDataInfo<T> current = Parent; current != null; current = current.Parent)
            {
                // m_isVisible is this node's own flag checked each step, so a hidden node is never
                // in the list; each ancestor's visibility is read too.
                if (current.IsExpanded == false || current.IsVisible == false || m_isVisible == false)
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }

        private void RaiseIsCheckedChanged()
        {
            Link.RaiseIsCheckedChanged();
        }

        /// <summary>
        /// All-true children give true, all-false children give false, and any mix or null gives
        /// null; for example, [true, null] stops at the second child with null. With no children
        /// both flags stay set and the result is true. The field is written directly so the value
        /// is not pushed back down.
        /// </summary>
        private void UpdateIsCheckedFromChildren()
        {
            bool allTrue = true;
            bool allFalse = true;

            bool? finalResult;

            foreach (HierarchicalDataInfo<T> child in Children)
            {
                if (child.IsChecked == true)
                {
                    allFalse = false;
                }
                else if (child.IsChecked == false)
                {
                    allTrue = false;
                }
                else
                {
                    allTrue = false;
                    allFalse = false;
                }

                if ((allTrue == false) && (allFalse == false))
                {
                    break;
                }
            }

            if (allTrue)
                finalResult = true;
            else if (allFalse)
                finalResult = false;
            else
                finalResult = null;

            m_isChecked = finalResult;

            RaiseIsCheckedChanged();
        }

        /// <summary>
        /// Writes child fields directly so no child re-runs the upward recomputation; a null state
        /// is pushed down as well.
        /// </summary>
        private void UpdateIsCheckedForChildren()
        {
            foreach (HierarchicalDataInfo<T> child in Children)
            {
                child.m_isChecked = IsChecked;
                child.UpdateIsCheckedForChildren();
                child.RaiseIsCheckedChanged();
            }
        }

        private void RaiseIsVisibleChanged()
        {
            Link.RaiseIsVisibleChanged();
        }

        /// <summary>
        /// Sets child fields directly, so the children's own IsVisible setters and their list edits
        /// do not run; the calling setter handles the list for the whole subtree.
        /// </summary>
        private void UpdateIsVisibleForChildren()
        {
            foreach (HierarchicalDataInfo<T> child in Children)
            {
                child.m_isVisible = IsVisible;
                child.UpdateIsVisibleForChildren();
                child.RaiseIsVisibleChanged();
            }
        }

        /// <summary>
        /// Appends without searching for a position and is used only during construction.
        /// </summary>
        private void FastAddThisToFlatList()
        {
            bool currentVisible = IsVisibleInFlatList();
            if (currentVisible)
            {
                FlatList.Add(Link);
            }
        }

        /// <summary>
        /// Removes this link and, recursively, every descendant link; Remove does nothing for links
        /// that are already absent.
        /// </summary>
        private void FastRemoveFromFlatList()
        {
            FlatList.Remove(Link);

            foreach (HierarchicalDataInfo<T> item in Children)
            {
                item.FastRemoveFromFlatList();
            }
        }

        /// <summary>
        /// Places this link where depth-first order puts it. The first child goes right after its
        /// parent. Later children go after the end of the nearest earlier sibling's shown subtree,
        /// or after the parent when no earlier sibling is shown. Example: parent at 3, earlier
        /// sibling at 4 with one shown child at 5, so this link goes to 6.
        /// </summary>
        private void UpdateThisInFlatList()
        {
            bool currentVisible = IsVisibleInFlatList();
            if (currentVisible)
            {
                // An already present link is left alone, so repeated calls add no duplicate row.
                if (FlatList.Contains(Link) == false)
                {
                    if (Parent == null)
                    {
                        FlatList.Add(Link);
                    }
                    else
                    {
                        int siblingIndex = Parent.Children.IndexOf(this);
                        if (siblingIndex == 0)
                        {
                            int parentIndex = FlatList.IndexOf(Parent.Link);
                            FlatList.Insert(++parentIndex, Link);
                        }
                        else
                        {
                            int previousIndex = siblingIndex - 1;
                            int foundIndex = -1;
                            HierarchicalDataInfo<T> foundHierarchicalDataInfo = null;
                            // Scans backwards for the closest earlier sibling that currently has a
                            // row.
                            for (int i = previousIndex; i >= 0; i--)
                            {
                                foundIndex = FlatList.IndexOf(Parent.Children[i].Link);
                                if (foundIndex != -1)
                                {
                                    foundHierarchicalDataInfo = Parent.Children[i];
                                    break;
                                }
                            }

                            if (foundIndex != -1)
                            {
                                int lastIndex;
                                FindLastIndexInFlatList(foundHierarchicalDataInfo, out lastIndex);
                                FlatList.Insert(++lastIndex, Link);
                            }
                            else
                            {
                                int parentIndex = FlatList.IndexOf(Parent.Link);
                                FlatList.Insert(++parentIndex, Link);
                            }
                        }
                    }
                }
            }
            else
            {
                FlatList.Remove(Link);
            }
        }

        private void UpdateChildrenInFlatList()
        {
            // Every ancestor is checked for expansion and visibility.
            bool visibleAtThisLevel = IsVisibleInFlatList();
            // Insertion starts just after this row's index; otherwise every descendant link is
            // removed.
            if (visibleAtThisLevel && IsExpanded && IsVisible)
            {
                int startIndex = FlatList.IndexOf(Link);
                AddChildrenToFlatList(FlatList, this, ref startIndex);
            }
            else
            {
                RemoveChildrenFromFlatList(FlatList, this);
            }
        }

        private void UpdateLevel()
        {
            int level = 0;
            for (HierarchicalDataInfo<T> current = Parent; current != null; current = current.Parent)
            {
                level++;
            }

            Level = level;
        }

        /// <summary>
        /// Yields the index of the last row in root's shown subtree. It starts at root's own index
        /// and, when root is expanded, descends into each visible child in turn, so the last
        /// visible child's subtree sets the final value.
        /// </summary>
        private static void FindLastIndexInFlatList(HierarchicalDataInfo<T> root, out int lastIndex)
        {
            lastIndex = root.FlatList.IndexOf(root.Link);
            if (root.IsExpanded)
            {
                foreach (HierarchicalDataInfo<T> item in root.Children)
                {
                    if (item.IsVisible)
                    {
                        lastIndex = item.FlatList.IndexOf(item.Link);
                        FindLastIndexInFlatList(item, out lastIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds new FlatDataInfo wrappers rather than the nodes' own links, and adds the node
        /// itself even when hidden; children follow only when it is expanded and visible.
        /// </summary>
        private static void AddTreeToFlatList(ObservableCollection<FlatDataInfo<T>> flatList,
                                              HierarchicalDataInfo<T> data)
        {
            flatList.Add(new FlatDataInfo<T>(data));
            if (data.IsExpanded && data.IsVisible)
            {
                foreach (HierarchicalDataInfo<T> item in data.Children)
                {
                    AddTreeToFlatList(flatList, item);
                }
            }
        }

        /// <summary>
        /// Each insert advances index, so siblings and their descendants land in depth-first order
        /// after the starting row. Hidden children get no row, but their children are still
        /// visited.
        /// </summary>
        private static void AddChildrenToFlatList(ObservableCollection<FlatDataInfo<T>> flatList,
                                                  HierarchicalDataInfo<T> parent, ref int index)
        {
            if (parent.IsExpanded)
            {
                foreach (HierarchicalDataInfo<T> item in parent.Children)
                {
                    if (item.IsVisible)
                    {
                        flatList.Insert(++index, item.Link);
                    }

                    AddChildrenToFlatList(flatList, item, ref index);
                }
            }
        }

        /// <summary>
        /// Removes every descendant's link regardless of expansion or visibility.
        /// </summary>
        private static void RemoveChildrenFromFlatList(ObservableCollection<FlatDataInfo<T>> flatList,
                                                       HierarchicalDataInfo<T> parent)
        {
            foreach (HierarchicalDataInfo<T> item in parent.Children)
            {
                flatList.Remove(item.Link);
                RemoveChildrenFromFlatList(flatList, item);
            }
        }

        /// <summary>
        /// Clearing first and then re-adding puts the rows back in the current Children order.
        /// </summary>
        public void UpdateChildrenOrderInFlatList()
        {
            RemoveChildrenFromFlatList(FlatList, this);
            UpdateChildrenInFlatList();
        }

        /// <summary>
        /// Builds a separate list from this node downward, leaving the shared FlatList unchanged.
        /// </summary>
        public ObservableCollection<FlatDataInfo<T>> GetNewFlatList()
        {
            ObservableCollection<FlatDataInfo<T>> retVal = new ObservableCollection<FlatDataInfo<T>>();
            AddTreeToFlatList(retVal, this);

            return retVal;
        }

        /// <summary>
        /// T1 is independent of the class's T. Rows of root2's list are appended after root1's, and
        /// root2's tree is then pointed at root1's list, so both trees share one list afterwards.
        /// </summary>
        public static void MergeHierarchicalDataInfoFlatLists<T1>(HierarchicalDataInfo<T1> root1, HierarchicalDataInfo<T1> root2)
        {
            ObservableCollection<FlatDataInfo<T1>> flatlist1 = root1.FlatList;
            ObservableCollection<FlatDataInfo<T1>> flatlist2 = root2.FlatList;

            foreach (FlatDataInfo<T1> item in flatlist2)
            {
                flatlist1.Add(item);
            }

            root2.FlatList = flatlist1;
        }

        /// <summary>
        /// A child already attached here is left alone. A child with another parent is detached
        /// from it first, then appended to this node's Children, and this node's descendant rows
        /// are rebuilt.
        /// </summary>
        public void AddChild(HierarchicalDataInfo<T> child)
        {
            if (child.Parent == this && Children.Contains(child))
            {
                return;
            }

            if (child.Parent != null)
            {
                child.Parent.RemoveChild(child);
            }

            child.Parent = this;
            UpdateChildrenOrderInFlatList();
        }

        public void RemoveChild(HierarchicalDataInfo<T> child)
        {
            if (child.Parent != this)
            {
                return;
            }

            // The subtree is removed while Parent is still set, so FlatList still resolves to this
            // tree's shared list.
            child.FastRemoveFromFlatList();
            child.Parent = null;
            UpdateChildrenOrderInFlatList();
        }
    }
}
