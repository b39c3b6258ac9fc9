using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis.Events
{
    /// <summary>
    /// Applies the threshold control settings of one plate (payload: view key, plate index and its
    /// settings) to the other plates of the same view.
    /// </summary>
    public class SynchronizeThresholdControlSettingsEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<int, ThresholdControlSettings>>>
    {
    }
}
