using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to Enable or disable.
    /// </summary>
    /// <status>@Not Registered</status>
     public class UndoRedoTriggeredEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
