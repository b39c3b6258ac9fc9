using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup.Events
{
    /// <summary>
    /// Represents the event of change mouse cursor.
    /// </summary>
    public class ChangeMouseCursorEvent : CompositePresentationEvent<KeyValuePair<string, ReplicatesSettingInfo>>
    {
    }
}
