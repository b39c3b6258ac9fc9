using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure.ReportServices
{
    /// <summary>
    /// Asks the screen of the experiment (key) for the print data of a page; the screen answers
    /// through the action.
    /// </summary>
    public class GetPrintDataEvent :
        CompositePresentationEvent<KeyValuePair<string, KeyValuePair<PageType, Action<ReportPageData>>>>
    {
    }

    /// <summary>
    /// Asks the screens of the experiment (key) whether they can print; each answers through the
    /// action.
    /// </summary>
    public class GetPrintPageAvailabilityEvent :
        CompositePresentationEvent<KeyValuePair<string, Action<bool, bool, PageType>>>
    {
    }

    /// <summary>
    /// Export data of a page is available for the experiment (key).
    /// </summary>
    public class ExportDataAvailableEvent :
        CompositePresentationEvent<KeyValuePair<string, ExportData>>
    {
    }

    /// <summary>
    /// Asks the plots for the report data of a page.
    /// </summary>
    public class GetPlotsReportDataEvent : CompositePresentationEvent<PlotReportInfo>
    {
    }

    /// <summary>
    /// The plots' report data of a page is available.
    /// </summary>
    public class ReportPlotDataAvailableEvent : CompositePresentationEvent<AvailablePlotsData>
    {
    }

    /// <summary>
    /// Asks the plots of the experiment (key) to fill in which plot pages are shown.
    /// </summary>
    public class GetPlotsVisibilityEvent :
        CompositePresentationEvent<KeyValuePair<string, List<PlotVisibilityState>>>
    {
    }

    /// <summary>
    /// Opens the edit dialog of a page of a module for the experiment (key).
    /// </summary>
    public class OpenEditDialogEvent :
        CompositePresentationEvent<KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>>
    {
    }

    /// <summary>
    /// The text of a page (notes) of the experiment (key) was modified.
    /// </summary>
    public class TextDataModifiedEvent : CompositePresentationEvent<KeyValuePair<string, PageType>>
    {
    }

    /// <summary>
    /// The RDML documentation details of the experiment (key) are available to the editor.
    /// </summary>
    public class DocumentationDetailsAvailableEvent :
        CompositePresentationEvent<KeyValuePair<string, DocumentationDetails>>
    {
    }

    /// <summary>
    /// Asks the documentation editor of the experiment (key) for its details.
    /// </summary>
    public class GetDocumentationDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The edited RDML documentation details of the experiment (key).
    /// </summary>
    public class ModifiedDocumentationDetailsAvailableEvent :
        CompositePresentationEvent<KeyValuePair<string, DocumentationDetails>>
    {
    }

    /// <summary>
    /// Shows the progress bar of a results module (report, export) of the experiment (key) with a text.
    /// </summary>
    public class ShowProgressBarEvent : CompositePresentationEvent<KeyValuePair<string, ReprtingProgressData>>
    {
    }

    /// <summary>
    /// Which results module shows its progress bar, and the text shown.
    /// </summary>
    public class ReprtingProgressData
    {
        public ResultsModule ResultModule { get; set; }

        public string Text { get; set; }
    }
}

namespace Agilent.AriaMx.Module.Reports.Events
{
    using System.Collections.Generic;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Asks the pages of the experiment (key) for the export data of a page type.
    /// </summary>
    public class ExportDataEvent : CompositePresentationEvent<KeyValuePair<string, PageType>>
    {
    }
}
