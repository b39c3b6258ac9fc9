using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <status>@Reviewed</status>
    public class SelectedWellTypeChangedEvent : CompositePresentationEvent<KeyValuePair<string,QpcrWellType>>
    {
    }
}
