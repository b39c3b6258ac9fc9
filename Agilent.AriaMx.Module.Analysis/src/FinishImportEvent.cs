using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the title of the plot whose image was taken.
    /// </summary>
    public class FinishImportEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
