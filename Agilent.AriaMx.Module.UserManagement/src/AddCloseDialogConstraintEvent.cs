using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.UserManagement
{
    /// <summary>
    /// Add constraint to prevent close dialog by pressing [X] on correspoding dialog
    /// </summary>
    public class AddCloseDialogConstraintEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<string, bool>>>
    {
    }
}
