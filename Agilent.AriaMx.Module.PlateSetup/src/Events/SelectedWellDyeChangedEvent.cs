using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup.Events
{
    /// <summary>
    /// Represents the event that occurs after the selected well's dye has changed.
    /// </summary>
    public class SelectedWellDyeChangedEvent : CompositePresentationEvent<KeyValuePair<string, DyeSettingInfo>>
    {
    }
}
