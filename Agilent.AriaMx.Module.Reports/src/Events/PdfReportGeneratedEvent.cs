/*
 * Prism aggregator event whose payload pairs two strings: a key and a value.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class PdfReportGeneratedEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
