using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the analysis screen of an experiment is selected: the experiment key and whether it is.
    /// </summary>
    public class GetIsAnalysisSelectedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
