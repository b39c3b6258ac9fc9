using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the saving state of an experiment changes: the experiment key and the state.
    /// </summary>
    public class SavingStatusChangedEvent : CompositePresentationEvent<KeyValuePair<string, WaitingMode>>
    {
    }
}
