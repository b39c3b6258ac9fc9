/*
 * Prism aggregator event whose payload pairs a string key with a bool.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class DatabaseHostVisibilityChangeEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
