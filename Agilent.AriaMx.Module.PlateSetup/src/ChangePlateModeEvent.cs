using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Represents the event of changing the plate mode.
    /// </summary>
    public class ChangePlateModeEvent : CompositePresentationEvent<string>
    {
    }
}
