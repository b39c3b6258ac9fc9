using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure.ReportServices
{
    /// <summary>
    /// Get Plot Image Event
    /// </summary>
    public class GetPlotImageEvent : 
        CompositePresentationEvent<KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>>
    {

    }

    /// <summary>
    /// Plot Image Availabe Event
    /// </summary>
    public class PlotImageAvailableEvent :
        CompositePresentationEvent<KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>>
    {
    }

    /// <summary>
    /// Text Note Available Event
    /// cover the case when screenshot is not available in the session folder
    /// </summary>
    public class TextNoteAvailableEvent :
        CompositePresentationEvent<string>
    {

    }
}
