using System;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is to be used to import plate setup experiment.
    /// </summary>
    public class ImportPlateSetupEvent : CompositePresentationEvent<Tuple<string,string>>
    {
    }

}
