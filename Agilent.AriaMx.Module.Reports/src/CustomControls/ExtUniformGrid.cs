using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.Reports.CustomControls
{
    /// <summary>
    /// Uniform grid whose children the user can rearrange: while AllowRearrange is set, a child
    /// pressed and released over another child moves to that child's place.
    /// </summary>
    public class ExtUniformGrid : UniformGrid
    {
        private UIElement m_draggedChild;

        /// <summary>
        /// Raised with the moved child as sender and its old and new index.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> IndexChanged;

        /// <summary>
        /// Gets or sets whether the children can be rearranged.
        /// </summary>
        public bool AllowRearrange { get; set; }

        /// <summary>
        /// Removes the handlers this grid attached to its children.
        /// </summary>
        public void DetachAllEventHandlersForChildren()
        {
            foreach (UIElement child in Children)
            {
                child.PreviewMouseLeftButtonDown -= Child_PreviewMouseLeftButtonDown;
                child.PreviewMouseLeftButtonUp -= Child_PreviewMouseLeftButtonUp;
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            UIElement added = visualAdded as UIElement;
            if (added != null)
            {
                added.PreviewMouseLeftButtonDown += Child_PreviewMouseLeftButtonDown;
                added.PreviewMouseLeftButtonUp += Child_PreviewMouseLeftButtonUp;
            }
            UIElement removed = visualRemoved as UIElement;
            if (removed != null)
            {
                removed.PreviewMouseLeftButtonDown -= Child_PreviewMouseLeftButtonDown;
                removed.PreviewMouseLeftButtonUp -= Child_PreviewMouseLeftButtonUp;
            }
        }

        private void Child_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_draggedChild = AllowRearrange ? sender as UIElement : null;
        }

        private void Child_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIElement target = sender as UIElement;
            UIElement dragged = m_draggedChild;
            m_draggedChild = null;
            if (!AllowRearrange || dragged == null || target == null || target == dragged)
            {
                return;
            }
            int oldIndex = Children.IndexOf(dragged);
            int newIndex = Children.IndexOf(target);
            Children.RemoveAt(oldIndex);
            Children.Insert(newIndex, dragged);
            if (IndexChanged != null)
            {
                IndexChanged(dragged, new RoutedPropertyChangedEventArgs<int>(oldIndex, newIndex));
            }
        }
    }
}
