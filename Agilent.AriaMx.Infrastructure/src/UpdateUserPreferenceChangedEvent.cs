using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// An event used to publish a change in user prefernces has been made: the key of the experiment
    /// the preferences dialog was opened from, and the preferences saved.
    /// </summary>
    public class UpdateUserPreferenceChangedEvent : CompositePresentationEvent<KeyValuePair<string, UserPreferenceConfiguration>>
    {
    }
}
