using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Represents the event occurring after updating the reference list.
    /// </summary>
    public class UpdateReferenceListEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
