namespace Agilent.AriaMx.Module.ThermalProfile.DragDrop
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Small layout tests used while dragging segments.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// True when the panel holding the item container stacks its items vertically.
        /// </summary>
        public static bool HasVerticalOrientation(FrameworkElement itemContainer)
        {
            if (itemContainer == null)
            {
                return true;
            }
            StackPanel stackPanel = VisualTreeHelper.GetParent(itemContainer) as StackPanel;
            if (stackPanel != null)
            {
                return stackPanel.Orientation == Orientation.Vertical;
            }
            WrapPanel wrapPanel = VisualTreeHelper.GetParent(itemContainer) as WrapPanel;
            if (wrapPanel != null)
            {
                return wrapPanel.Orientation == Orientation.Vertical;
            }
            return true;
        }

        /// <summary>
        /// True when the point lies in the first half of the container along the orientation.
        /// </summary>
        public static bool IsInFirstHalf(FrameworkElement container, Point clickedPoint, bool hasVerticalOrientation)
        {
            if (hasVerticalOrientation)
            {
                return clickedPoint.Y < container.ActualHeight / 2;
            }
            return clickedPoint.X < container.ActualWidth / 2;
        }

        /// <summary>
        /// True when the mouse moved past the system drag distance.
        /// </summary>
        public static bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            return System.Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                System.Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }
    }
}
