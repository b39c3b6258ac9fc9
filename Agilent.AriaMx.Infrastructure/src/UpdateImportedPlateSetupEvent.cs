using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is to be used to update  import plate setup experiment in modules.
    /// </summary>
    public class UpdateImportedPlateSetupEvent : CompositePresentationEvent<string>
    {
    }

}
