using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the well name label to show changes: the experiment key and the label.
    /// </summary>
    public class ChangeWellNameEvent : CompositePresentationEvent<KeyValuePair<string, WellNameDisplayLabel>>
    {
    }
}
