/*
 * Prism aggregator event whose payload pairs a string key with a ResetMode.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis.Events
{
    public class ResetThresholdControlSettingsEvent : CompositePresentationEvent<KeyValuePair<string, ResetMode>>
    {
    }
}
