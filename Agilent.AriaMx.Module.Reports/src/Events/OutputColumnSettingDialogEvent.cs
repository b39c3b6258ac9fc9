/*
 * Prism aggregator event with a nested payload: a string key, paired with a ResultsModule that is
 * itself paired with its PageData.
 */
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class OutputColumnSettingDialogEvent : CompositePresentationEvent<KeyValuePair<string, KeyValuePair<ResultsModule, PageData>>>
    {
    }
}
