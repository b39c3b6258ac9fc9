using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when the ramp mode setting of its thermal profile changes.
    /// </summary>
    public class RampModeSettingChangedEvent : CompositePresentationEvent<string>
    {
    }
}
