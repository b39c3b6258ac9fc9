/*
 * Prism aggregator event whose payload is a single PageUpdateInfo object.
 */
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class UpdateResultPages : CompositePresentationEvent<PageUpdateInfo>
    {
    }
}
