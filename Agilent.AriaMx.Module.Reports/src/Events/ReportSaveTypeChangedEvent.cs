/*
 * Prism aggregator event whose payload pairs a string key with a ReportSaveType value.
 */
using System.Collections.Generic;
using Agilent.AriaMx.Module.Reports.Enum;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ReportSaveTypeChangedEvent : CompositePresentationEvent<KeyValuePair<string, ReportSaveType>>
    { 
    }
}
