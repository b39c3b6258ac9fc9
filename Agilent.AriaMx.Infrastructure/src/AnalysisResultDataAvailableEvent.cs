using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the result data of an experiment's analysis is available: the experiment key and the data.
    /// </summary>
    public class AnalysisResultDataAvailableEvent : CompositePresentationEvent<KeyValuePair<string, AnalysisResultData>>
    {
    }
}
