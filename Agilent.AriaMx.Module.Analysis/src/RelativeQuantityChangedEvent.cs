/*
 * Declares a Prism event that carries a RelativeQuantitySettingsProperty under a string key.
 */
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RelativeQuantityChangedEvent : CompositePresentationEvent<KeyValuePair<string, RelativeQuantitySettingsProperty>>
    {
    }
}
