using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <status>@Reviewed</status>
    public class SelectedNewExperimentTypeChangedEvent : CompositePresentationEvent<KeyValuePair<string, NewExperimentOptions>>
    {
    }
}
