/*
 * Carries a finished RectangleElement resize: its size when the event was raised, the last drag
 * direction, and the size snapshotted when that direction was set.
 */
using System;
using System.Windows;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RectangleSizeChangedEventArgs : EventArgs
    { 
        public RectangleSizeChangedEventArgs(Size newSize, DragDirection dragDirection,Size oldSize)
        {
            NewSize = newSize;
            DragDirection = dragDirection;
            OldSize = oldSize;
        }
        public Size NewSize { get; set; }
        public DragDirection DragDirection { get; set; }
        public Size OldSize { get; set; }
    }
}
