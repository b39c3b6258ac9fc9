using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the read-only state of an experiment changes: the experiment key and the new state.
    /// </summary>
    public class ExperimentReadOnlyStateChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
