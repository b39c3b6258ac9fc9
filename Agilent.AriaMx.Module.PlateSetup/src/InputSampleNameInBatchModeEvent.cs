using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Notify Event to complete Sample Name entry
    /// </summary>
    public class InputSampleNameInBatchModeEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
