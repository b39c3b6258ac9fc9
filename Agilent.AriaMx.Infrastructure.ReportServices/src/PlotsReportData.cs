using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Images and text of one plot for a report page.
    /// </summary>
    public class PlotsReportData
    {
        /// <summary>
        /// Key of the plot's result data
        /// </summary>
        public string ResultDataKey { get; set; }

        /// <summary>
        /// Plate index
        /// </summary>
        public int PlateIndex { get; set; }

        /// <summary>
        /// Page type
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Plot title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Plot image
        /// </summary>
        public ImageData PlotImage { get; set; }

        /// <summary>
        /// Legend image
        /// </summary>
        public ImageData LegendImage { get; set; }

        /// <summary>
        /// Analysis text
        /// </summary>
        public TextData AnalysisText { get; set; }
    }

    /// <summary>
    /// A request for the report data of the plots of a page.
    /// </summary>
    public class PlotReportInfo
    {
        /// <summary>
        /// Experiment key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Whether the page asks for the first time
        /// </summary>
        public bool IsFirstTime { get; set; }

        /// <summary>
        /// Page type
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Asking module
        /// </summary>
        public ResultsModule ResultsModule { get; set; }
    }

    /// <summary>
    /// The report data of the plots of a page, sent in answer to a PlotReportInfo.
    /// </summary>
    public class AvailablePlotsData
    {
        /// <summary>
        /// Experiment key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Page type
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Asking module
        /// </summary>
        public ResultsModule ResultsModule { get; set; }

        /// <summary>
        /// Data of each plot
        /// </summary>
        public List<PlotsReportData> PlotsReportDataList { get; set; }
    }
}
