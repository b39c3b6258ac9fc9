using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with a flag; the plots go to floating arrange mode.
    /// </summary>
    public class ModeChangeToFloatingModeEventChanged : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
