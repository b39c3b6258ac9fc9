/*
 * Declares an action source that raises NotifyAction events and can register or unregister itself.
 */
using System;

namespace Agilent.AriaMx.UndoRedo
{
    public interface INotifyAction
    {
        event EventHandler<NotifyActionEventArgs> NotifyAction;

        void Register();

        void Unregister();
    }
}
