/*
 * Prism aggregator event whose payload pairs a string key with a PageType and an int.
 */
using Agilent.AriaMx.Infrastructure.ReportServices;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class PageIndexChangedEvent : CompositePresentationEvent<KeyValuePair<string, KeyValuePair<PageType, int>>>
    {
    }
}
