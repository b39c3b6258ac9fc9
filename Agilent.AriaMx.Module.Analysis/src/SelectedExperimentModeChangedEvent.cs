/*
 * Prism event carrying a string key paired with a boolean flag.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class SelectedExperimentModeChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
