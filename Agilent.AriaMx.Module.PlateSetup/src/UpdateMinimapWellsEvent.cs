using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Represents the event of updating minimap 
    /// </summary>
    public class UpdateMinimapWellsEvent : CompositePresentationEvent<string>
    {
    }
}
