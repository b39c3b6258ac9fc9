/*
 * Prism aggregator event whose payload pairs a string key with an int.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ExportPageCountAvailableEvent : CompositePresentationEvent<KeyValuePair<string, int>>
    {

    }
}
