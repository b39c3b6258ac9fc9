using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <status>@Unreviewd</status>
    public class UpdateDyeColorEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
