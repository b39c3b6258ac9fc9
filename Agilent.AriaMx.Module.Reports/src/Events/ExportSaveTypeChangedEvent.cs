/*
 * Prism aggregator event whose payload pairs a string key with an ExportSaveType value.
 */
using Agilent.AriaMx.Module.Reports.Enum;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ExportSaveTypeChangedEvent : CompositePresentationEvent<KeyValuePair<string, ExportSaveType>>
    {
    }
}
