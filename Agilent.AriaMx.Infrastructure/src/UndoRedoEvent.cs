using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to Enable or disable the Undo/Redo control in the Ribbon.
    /// </summary>
    /// <status>@Reviewed</status>
    public class UndoRedoEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
