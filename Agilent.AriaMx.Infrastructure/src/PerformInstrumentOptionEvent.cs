using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to perform instrument option set earlier
    /// </summary>
    public class PerformInstrumentOptionEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<string, InstrumentOptions>>>
    {
    }
}
