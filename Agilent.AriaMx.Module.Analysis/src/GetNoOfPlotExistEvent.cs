using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the number of plots shown.
    /// </summary>
    public class GetNoOfPlotExistEvent : CompositePresentationEvent<KeyValuePair<string, int>>
    {
    }
}
