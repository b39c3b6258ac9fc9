using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.PlateSetup.Models;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Represents the event that update the display plate.
    /// </summary>
    public class UpdateDisplayPlateEvent : CompositePresentationEvent<KeyValuePair<string, ZoomModeSettingInfo>>
    {
    }
}
