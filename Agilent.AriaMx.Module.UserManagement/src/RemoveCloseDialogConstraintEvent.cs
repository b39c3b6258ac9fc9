using Microsoft.Practices.Prism.Events;
using System.Linq;

namespace Agilent.AriaMx.Module.UserManagement
{
    /// <summary>
    /// Remove constraint from corresponding dialog which is added by AddCloseDialogConstraintEvent.
    /// </summary>
    public class RemoveCloseDialogConstraintEvent : CompositePresentationEvent<string>
    {
    }
}
