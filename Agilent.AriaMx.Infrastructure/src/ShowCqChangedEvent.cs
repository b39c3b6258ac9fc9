using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the display of Cq values in the wells is turned on or off: the experiment key and the state.
    /// </summary>
    public class ShowCqChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
