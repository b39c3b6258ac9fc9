using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Templates
{
    /// <summary>
    /// Carries the user preferences, keyed by experiment key, when they change, so the suggested
    /// experiment name can be rebuilt.
    /// </summary>
    public class GetUserPreferenceChangedEvent : CompositePresentationEvent<KeyValuePair<string, UserPreferenceConfiguration>>
    {
    }
}
