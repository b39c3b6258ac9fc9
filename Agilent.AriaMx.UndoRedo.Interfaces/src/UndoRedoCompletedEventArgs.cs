/*
 * Event data telling handlers whether the finished operation was an undo (true) or a redo (false).
 */
using System;

namespace Agilent.AriaMx.UndoRedo
{
    public class UndoRedoCompletedEventArgs : EventArgs
    {
        public bool IsUndoOperation { get; set; }

        public UndoRedoCompletedEventArgs(bool isUndoOperation)
        {
            this.IsUndoOperation = isUndoOperation;
        }
    }
}
