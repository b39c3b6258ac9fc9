using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when target colour customizing is turned on or off: the experiment key, the page and the state.
    /// </summary>
    public class CustomizeTargetColorEvent : CompositePresentationEvent<KeyValuePair<string, KeyValuePair<Pages, bool>>>
    {
    }
}
