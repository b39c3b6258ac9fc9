using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is to be publish when singled header file is has been import to exisiting experiment.
    /// </summary>
    public class LoadImportInstrumentDataChangedEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
