using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup.Events
{
    /// <summary>
    /// Represents the event that handling the context menu for the wells.
    /// </summary>
    public class PlateSetupContextMenuItemSelectedEvent : CompositePresentationEvent<KeyValuePair<string, PlateSetupWellContextMenuItems>>
    {
    }
}
