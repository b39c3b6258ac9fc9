using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure.Events
{
    /// <summary>
    /// Occurs when user request switch from test to existing experiment mode and vice-vera.
    /// </summary>
    /// <status>@Reviewed</status>
    public class ToggleSelectedExperimentModeEvent :
        CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
