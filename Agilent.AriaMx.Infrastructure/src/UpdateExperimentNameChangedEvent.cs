using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <status>@Reviewed</status>
    public class UpdateExperimentNameChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<string, bool>>>
    {
    }
}
