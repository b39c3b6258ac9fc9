using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call while do the updateUI.
    /// </summary>
    /// <status>@Reviewed</status>
    public class UpdateUIOnUndoRedoEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
