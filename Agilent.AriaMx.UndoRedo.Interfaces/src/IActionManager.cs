/*
 * Declares an undo/redo manager: INotifyAction sources are registered or unregistered, undo and
 * redo run on request, and UndoRedoCompleted reports which one finished.
 */
using System;

namespace Agilent.AriaMx.UndoRedo
{
    public interface IActionManager
    {
        event EventHandler<UndoRedoCompletedEventArgs> UndoRedoCompleted;

        bool CanExecuteRedo { get; }

        bool CanExecuteUndo { get; }

        bool IsChanged { get; set; }

        bool IsExecutingUndoRedo { get; }

        void Clear();

        void StartAction();

        void EndAction();

        void ExecuteRedo();

        void ExecuteUndo();

        void Register(INotifyAction target);

        void Unregister(INotifyAction target);
    }
}
