/*
 * Prism aggregator event whose payload pairs a string key with an RdmlSection and a bool.
 */
using Agilent.AriaMx.Module.Reports.Enum;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class RdmlSectionValidationStateChangedEvent : CompositePresentationEvent<KeyValuePair<string, KeyValuePair<RdmlSection, bool>>>
    {
    }
}
