/*
 * Provides attached properties that turn ItemsControls into drag sources and drop targets for
 * reordering segments. Setting IsDragSource or IsDropTarget wires handlers of one shared helper
 * instance, and that instance holds all state of the drag in progress. A mouse press records the
 * pressed item, and a large enough move starts DoDragDrop with adorners following the pointer.
 * DecideDropTarget computes an insertion index on each enter and over, and the drop calls
 * MoveSegment on the screen model attached to the source control. CleanUp clears the per-drag
 * references after a mouse release or once DoDragDrop returns.
 */
namespace Agilent.AriaMx.Module.ThermalProfile.DragDrop
{
    using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
    using System.Windows.Documents;
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class DragDropHelper
    {
        #region Fields

        /// <summary>
        /// Setting this to true on an ItemsControl subscribes the shared instance's mouse handlers,
        /// and setting it back to false removes them.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDropHelper),
               new UIPropertyMetadata(false, IsDragSourceChanged));

        /// <summary>
        /// Read from the source ItemsControl when a drop completes. The model it holds performs the
        /// segment move, so it must be set on every drag source.
        /// </summary>
        public static readonly DependencyProperty ThermalProfileSetupScreenModelProperty =
            DependencyProperty.RegisterAttached("ThermalProfileSetupScreenModel", typeof(ThermalProfileSetupScreenModel), typeof(DragDropHelper));

        /// <summary>
        /// Setting this to true turns on AllowDrop and the drag handlers on an ItemsControl, and
        /// setting it to false reverses both.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDropHelper),
               new UIPropertyMetadata(false, IsDropTargetChanged));

        /// <summary>
        /// Holds the template used to render the dragged copy; it is read from the source
        /// ItemsControl when the dragged adorner is created.
        /// </summary>
        public static readonly DependencyProperty DragDropTemplateProperty =
            DependencyProperty.RegisterAttached("DragDropTemplate", typeof(DataTemplate), typeof(DragDropHelper),
                new UIPropertyMetadata(null));
        #endregion Fields

        #region Constructors

        public DragDropHelper()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Created lazily on first use and shared by every control, so only one drag state exists
        /// at a time. Because every control uses this one instance, the -= calls detach the same
        /// handlers that the += calls attached.
        /// </summary>
        private static DragDropHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DragDropHelper();
                }

                return instance;
            }
        }

        #endregion Properties

        #region Methods

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }

        public static ThermalProfileSetupScreenModel GetThermalProfileSetupScreenModel(DependencyObject obj)
        {
            return (ThermalProfileSetupScreenModel)(obj.GetValue(ThermalProfileSetupScreenModelProperty));
        }

        public static void SetThermalProfileSetupScreenModel(DependencyObject obj, ThermalProfileSetupScreenModel value)
        {
            obj.SetValue(ThermalProfileSetupScreenModelProperty, value);
        }

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }

        public static DataTemplate GetDragDropTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(DragDropTemplateProperty);
        }

        public static void SetDragDropTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DragDropTemplateProperty, value);
        }

        /// <summary>
        /// Only ItemsControl targets are handled; the property has no effect on other elements.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as ItemsControl;
            if (control != null)
            {
                if (Equals(e.NewValue, true))
                {
                    control.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
                    control.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    control.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
                }
                else
                {
                    control.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
                    control.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    control.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
                }
            }
        }

        private static void IsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as ItemsControl;
            if (control != null)
            {
                if (Equals(e.NewValue, true))
                {
                    control.AllowDrop = true;
                    control.PreviewDrop += Instance.DropTarget_PreviewDrop;
                    control.PreviewDragEnter += Instance.DropTarget_PreviewDragEnter;
                    control.PreviewDragOver += Instance.DropTarget_PreviewDragOver;
                    control.PreviewDragLeave += Instance.DropTarget_PreviewDragLeave;
                }
                else
                {
                    control.AllowDrop = false;
                    control.PreviewDrop -= Instance.DropTarget_PreviewDrop;
                    control.PreviewDragEnter -= Instance.DropTarget_PreviewDragEnter;
                    control.PreviewDragOver -= Instance.DropTarget_PreviewDragOver;
                    control.PreviewDragLeave -= Instance.DropTarget_PreviewDragLeave;
                }
            }
        }

        /// <summary>
        /// Records the source control, its window and the press position in window coordinates,
        /// then finds the item container under the pressed element. The item's DataContext is cast
        /// to SegmentViewModel, so items of any other type throw here.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_sourceItemsControl = (ItemsControl)sender;
            var visual = e.OriginalSource as Visual;

            m_topWindow = Window.GetWindow(m_sourceItemsControl);
            m_initialMousePosition = e.GetPosition(m_topWindow);

            // identify the source data item here using the HitTest method
            m_sourceItemContainer = m_sourceItemsControl.ContainerFromElement(visual) as FrameworkElement;

            // The item should not be movable in certain cases:
            // - if the item is a New Segment
            // - If any of the Plateaus are being dragged
            // - A spinner for one of the inputs is active
            if (m_sourceItemContainer != null)
            {
                this.m_draggedData = m_sourceItemContainer.DataContext;
                SegmentViewModel draggedSegment = (SegmentViewModel)m_draggedData;
                foreach (PlateauViewModel plateau in draggedSegment.Plateaus)
                {
                    // no dragging if one of the plateaus 
                    if (plateau.IsPlateauDragged || plateau.IsSpinnerFocused)
                    {
                        // Clearing m_draggedData is what blocks the drag, because the move handler
                        // starts a drag only while that field is set. The loop keeps running after
                        // this call, but the outcome is the same.
                        this.CleanUp();
                    }
                }

                // no drag and drop anymore if having MiniMode,ReadOnly,NewSegment
                if (draggedSegment.IsSpinnerFocused || draggedSegment.IsHRMSubtitleFocused || draggedSegment.IsMiniMode || draggedSegment.IsReadOnly || draggedSegment.IsNewSegment || (!draggedSegment.IsEnabled))
                {
                    this.CleanUp();
                }
            }
        }

        /// <summary>
        /// Clears only the per-drag references. The window, positions, insertion index and adorners
        /// are left for the next drag to overwrite.
        /// </summary>
        private void CleanUp()
        {
            // Just clean up 
            this.m_draggedData = null;
            this.m_sourceItemContainer = null;
            this.m_targetItemContainer = null;
            this.m_sourceItemsControl = null;
            this.m_targetItemsControl = null;
        }

        /// <summary>
        /// A drag starts only if the press left m_draggedData set and the pointer has moved far
        /// enough from the press point. Example: a press at (120,40) on a container whose top-left
        /// is at (100,30) in the window gives an offset of (20,10).
        /// </summary>
        private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.m_draggedData != null && Utilities.IsMovementBigEnough(this.m_initialMousePosition, e.GetPosition(this.m_topWindow)))
            {
                this.m_initialMouseOffset = this.m_initialMousePosition - this.m_sourceItemContainer.TranslatePoint(new Point(0, 0), this.m_topWindow);
                // The data is packed under the helper's own format name, so the drop handlers
                // recognize only data placed here.
                DataObject dragData = new DataObject(this.m_format.Name, this.m_draggedData);

                bool prevAllowedDrop = this.m_topWindow.AllowDrop;
                this.m_topWindow.AllowDrop = true;

                // Adding events to the window to make sure dragged adorner comes up when mouse is not over a drop target.
                this.m_topWindow.DragEnter += this.TopWindow_DragEnter;
                this.m_topWindow.DragOver += this.TopWindow_DragOver;
                this.m_topWindow.DragLeave += this.TopWindow_DragLeave;

                // DoDragDrop blocks until the drop or cancellation, so the lines after it run once
                // per drag. They remove the adorner, restore the window's AllowDrop and unhook the
                // window handlers.
                DragDrop.DoDragDrop(sender as DependencyObject, dragData, DragDropEffects.Move);

                this.RemoveDraggedAdorner();
                this.m_topWindow.AllowDrop = prevAllowedDrop;

                this.m_topWindow.DragEnter -= this.TopWindow_DragEnter;
                this.m_topWindow.DragOver -= this.TopWindow_DragOver;
                this.m_topWindow.DragLeave -= this.TopWindow_DragLeave;

                this.CleanUp();
            }
        }

        /// <summary>
        /// Releasing the button without a qualifying move clears the pressed item, so a later move
        /// does not start a drag.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CleanUp();
        }

        /// <summary>
        /// DecideDropTarget must run first, because CreateInsertionAdorner uses the container,
        /// orientation and half that it sets.
        /// </summary>
        private void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            this.m_targetItemsControl = (ItemsControl)sender;
            object data = e.Data.GetData(this.m_format.Name);

            this.DecideDropTarget(e);

            if (data != null)
            {
                this.ShowDraggedAdorner(e.GetPosition(this.m_topWindow));
                this.CreateInsertionAdorner();
            }

            e.Handled = true;
        }

        /// <summary>
        /// The insertion index and half are recomputed on every move. The existing insertion
        /// adorner only gets its half flag refreshed and is then redrawn.
        /// </summary>
        private void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(this.m_format.Name);

            this.DecideDropTarget(e);

            if (data != null)
            {
                this.ShowDraggedAdorner(e.GetPosition(this.m_topWindow));
                this.UpdateInsertionAdornerPosition();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Example: within one list, moving the item at index 1 to insertion index 4 lowers the
        /// index to 3, because removing the source first shifts later items down by one. No move
        /// happens when the index is unchanged, when the item is a new segment, or when the index
        /// is not below the protocol's SegmentCount.
        /// </summary>
        private void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            SegmentViewModel data = (SegmentViewModel)e.Data.GetData(this.m_format.Name);
            int dataIndex = -1;
            if (data != null)
            {
                if ((e.Effects & DragDropEffects.Move) != 0)
                {
                    dataIndex = this.m_sourceItemsControl.Items.IndexOf(data);
                }

                if (dataIndex != -1 && this.m_sourceItemsControl == this.m_targetItemsControl && dataIndex < this.m_insertionIndex)
                {
                    this.m_insertionIndex--;
                }

                this.RemoveDraggedAdorner();
                this.RemoveInsertionAdorner();

                // The screen model comes from the source control's attached property, not from the
                // target's.
                var thermalProfileSetupScreenModel = GetThermalProfileSetupScreenModel(m_sourceItemsControl);
                if (dataIndex != this.m_insertionIndex && !data.IsNewSegment && this.m_insertionIndex < thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount)
                {
                    thermalProfileSetupScreenModel.MoveSegment(dataIndex, this.m_insertionIndex);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Only the insertion marker is removed; the dragged adorner keeps following the pointer
        /// through the window handlers.
        /// </summary>
        private void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData(this.m_format.Name);

            if (data != null)
            {
                this.RemoveInsertionAdorner();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Sets m_targetItemContainer, m_isInFirstHalf and m_insertionIndex, which the drop and the
        /// insertion adorner use. Example: over the lower half of the item at index 2, the index
        /// becomes 3. Past the last of 4 items it becomes 4, an empty list gives 0, and a refused
        /// item gives -1 with no drop effect.
        /// </summary>
        private void DecideDropTarget(DragEventArgs e)
        {
            int itemsControlCount = this.m_targetItemsControl.Items.Count;
            object draggedItem = e.Data.GetData(this.m_format.Name);

            if (this.IsDropDataTypeAllowed(draggedItem))
            {
                // Case 1, Target List is Not Empty
                if (itemsControlCount > 0)
                {
                    // Specify index for scenario 1 here:
                    this.m_hasVerticalOrientation = Utilities.HasVerticalOrientation(this.m_targetItemsControl.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement);

                    // Find the data behind the visual item, as the drop target of the dragging movement (HitTest logic...)
                    // Target Item Container can be null if there are no items in the list until we enter the drag...
                    this.m_targetItemContainer = this.m_targetItemsControl.ContainerFromElement(e.OriginalSource as DependencyObject) as FrameworkElement;

                    // This will never be null if we drag over the target (required AllowDrop on the ListView)...
                    if (this.m_targetItemContainer != null)
                    {
                        Point positionRelativeToItem = e.GetPosition(this.m_targetItemContainer);

                        // Case 1.2, found the container to drop
                        this.m_isInFirstHalf = Utilities.IsInFirstHalf(this.m_targetItemContainer, positionRelativeToItem, this.m_hasVerticalOrientation);
                        // IndexFromContainer gives the hovered item's position, and a pointer in
                        // the second half moves the insertion point after that item.
                        this.m_insertionIndex = this.m_targetItemsControl.ItemContainerGenerator.IndexFromContainer(this.m_targetItemContainer);

                        if (!this.m_isInFirstHalf)
                        {
                            this.m_insertionIndex += 1;
                        }
                    }
                    else // Case 1.1, to drop to the end of the list
                    {
                        // We're moving down the list and mouse is enter the region where the
                        // ScrollViewer isn't filled
                        this.m_targetItemContainer =
                            this.m_targetItemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControlCount - 1) as FrameworkElement;
                        // The last container is used so the insertion marker is drawn after the
                        // final item.
                        this.m_isInFirstHalf = false;
                        this.m_insertionIndex = itemsControlCount;
                    }
                }
                else // Case 2, Empty List
                {
                    this.m_targetItemContainer = null;
                    this.m_insertionIndex = 0;
                }
            }
            else
            {
                this.m_targetItemContainer = null;
                this.m_insertionIndex = -1;
                // Effects None shows the no-drop cursor and reports no move back to the drag
                // source.
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Checks the dragged object's type against the element type of the target's ItemsSource.
        /// Example: an ObservableCollection&lt;SegmentViewModel&gt; source exposes IList`1 of
        /// SegmentViewModel, so a SegmentViewModel is accepted. A non-generic IList accepts
        /// anything, other collections accept nothing, a control without ItemsSource accepts
        /// anything, and null data is refused.
        /// </summary>
        private bool IsDropDataTypeAllowed(object draggedItem)
        {
            bool isDropAllowed;
            var itemsSourceCollection = this.m_targetItemsControl.ItemsSource;

            if (draggedItem != null)
            {
                if (itemsSourceCollection != null)
                {
                    var draggedType = draggedItem.GetType();
                    var targetType = itemsSourceCollection.GetType();
                    var targetListInterface = targetType.GetInterface("IList`1");
                    if (targetListInterface != null)
                    {
                        var targetListElementTypes = targetListInterface.GetGenericArguments();
                        // Only the first generic argument is checked, since IList`1 has exactly
                        // one.
                        isDropAllowed = targetListElementTypes[0].IsAssignableFrom(draggedType);
                    }
                    else if (typeof(IList).IsAssignableFrom(targetType))
                    {
                        isDropAllowed = true;
                    }
                    else
                    {
                        isDropAllowed = false;
                    }
                }
                else
                {
                    isDropAllowed = true;
                }
            }
            else
            {
                isDropAllowed = false;
            }

            return isDropAllowed;
        }

        /// <summary>
        /// Outside drop targets, the window keeps the dragged adorner moving but reports no allowed
        /// effect.
        /// </summary>
        private void TopWindow_DragEnter(object sender, DragEventArgs e)
        {
            this.ShowDraggedAdorner(e.GetPosition(this.m_topWindow));
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void TopWindow_DragOver(object sender, DragEventArgs e)
        {
            this.ShowDraggedAdorner(e.GetPosition(this.m_topWindow));
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Leaving the window hides the dragged copy; it is recreated on the next enter.
        /// </summary>
        private void TopWindow_DragLeave(object sender, DragEventArgs e)
        {
            this.RemoveDraggedAdorner();
            e.Handled = true;
        }

        /// <summary>
        /// The adorner is created on the first call and attached to the source control's adorner
        /// layer. Example: with a press at (120,40), an offset of (20,10) and the pointer now at
        /// (150,80), the position is 150 - 120 + 20 = 50 and 80 - 40 + 10 = 50, before
        /// DraggedAdorner's own correction.
        /// </summary>
        private void ShowDraggedAdorner(Point currentPosition)
        {
            if (this.m_draggedAdorner == null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(this.m_sourceItemsControl);
                this.m_draggedAdorner = new DraggedAdorner(
                    this.m_draggedData, DragDropHelper.GetDragDropTemplate(this.m_sourceItemsControl), this.m_sourceItemContainer, adornerLayer);
            }

            this.m_draggedAdorner.SetPosition(
                currentPosition.X - this.m_initialMousePosition.X + this.m_initialMouseOffset.X,
                currentPosition.Y - this.m_initialMousePosition.Y + this.m_initialMouseOffset.Y);
        }

        private void RemoveDraggedAdorner()
        {
            if (this.m_draggedAdorner != null)
            {
                this.m_draggedAdorner.Detach();
                this.m_draggedAdorner = null;
            }
        }

        /// <summary>
        /// No insertion adorner is created when there is no target container, as with an empty list
        /// or a refused item. The update and remove methods then do nothing.
        /// </summary>
        private void CreateInsertionAdorner()
        {
            if (this.m_targetItemContainer != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(this.m_targetItemContainer);
                this.m_insertionAdorner = new InsertionAdorner(this.m_hasVerticalOrientation, this.m_isInFirstHalf, this.m_targetItemContainer, adornerLayer);
            }
        }

        private void UpdateInsertionAdornerPosition()
        {
            if (this.m_insertionAdorner != null)
            {
                this.m_insertionAdorner.IsInFirstHalf = this.m_isInFirstHalf;
                this.m_insertionAdorner.InvalidateVisual();
            }
        }

        private void RemoveInsertionAdorner()
        {
            if (this.m_insertionAdorner != null)
            {
                this.m_insertionAdorner.Detach();
                this.m_insertionAdorner = null;
            }
        }

        #endregion Methods

        #region Other

        /// <summary>
        /// Custom format name used both when packing the drag data and when reading it back.
        /// </summary>
        private DataFormat m_format = DataFormats.GetDataFormat("DragDropItemsControl");
        /// <summary>
        /// Press position in the coordinates of m_topWindow, compared with later positions to
        /// decide when a drag begins.
        /// </summary>
        private Point m_initialMousePosition;
        private Vector m_initialMouseOffset;
        private object m_draggedData;
        private DraggedAdorner m_draggedAdorner;
        private InsertionAdorner m_insertionAdorner;
        private Window m_topWindow;
        private ItemsControl m_sourceItemsControl;
        private FrameworkElement m_sourceItemContainer;
        private ItemsControl m_targetItemsControl;
        private FrameworkElement m_targetItemContainer;

        private bool m_hasVerticalOrientation;
        /// <summary>
        /// Index in the target's Items where the dragged item would land, or -1 when the item is
        /// refused.
        /// </summary>
        private int m_insertionIndex;
        private bool m_isInFirstHalf;
        private static DragDropHelper instance;

        #endregion
    }
}
