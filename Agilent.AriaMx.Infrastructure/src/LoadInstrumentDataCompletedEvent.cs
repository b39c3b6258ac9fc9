using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is to be publish when all call back done.
    /// </summary>
    public class LoadInstrumentDataCompletedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
