/*
 * Prism aggregator event whose payload pairs a string key with a PageData item.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ExportDataItemSelectionEvent : CompositePresentationEvent<KeyValuePair<String, PageData>> { }
}
