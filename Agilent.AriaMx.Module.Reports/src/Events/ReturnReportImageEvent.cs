/*
 * Prism aggregator event whose payload pairs a string key with a ReportPageData object, published
 * and subscribed through the event aggregator.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    #region ReturnReportImageEvent
    public class ReturnReportImageEvent : CompositePresentationEvent<KeyValuePair<String, ReportPageData>> { }// end of ReturnReportImageEvent
    #endregion ReturnReportImageEvent
}
