/*
 * Declares a Prism event that publishes RelativeQuantityAnalysisSettingData under a string key.
 */
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RelativeQuantityAnalysisDataCreateEvent : CompositePresentationEvent<KeyValuePair<string, RelativeQuantityAnalysisSettingData>>
    {
    }
}
