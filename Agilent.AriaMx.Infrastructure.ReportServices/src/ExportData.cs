using System.Collections.Generic;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using C1.WPF.C1Chart;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The data of one exported page: plot series, or a table of column headers and rows.
    /// </summary>
    public class ExportData
    {
        /// <summary>
        /// Page type
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Page title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Key of the result data the page comes from
        /// </summary>
        public string ResultDataKey { get; set; }

        /// <summary>
        /// Series of an amplification, melt, allele or distribution plot
        /// </summary>
        public ExportPlotData ExportPlotData { get; set; }

        /// <summary>
        /// Series of a relative quantity plot
        /// </summary>
        public RelativePlotData RelativePlotData { get; set; }

        /// <summary>
        /// Series of a standard curve plot
        /// </summary>
        public StandardPlotData StandardPlotData { get; set; }

        /// <summary>
        /// Table columns
        /// </summary>
        public ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataCollection { get; set; }

        /// <summary>
        /// Result table rows
        /// </summary>
        public ObservableCollection<IResultDataRowItem> ResultDataRowCollection { get; set; }

        /// <summary>
        /// Thermal profile table rows
        /// </summary>
        public ObservableCollection<ThermalProfileExportData> ThermalProfileDataRowCollection { get; set; }

        /// <summary>
        /// Experiment notes table rows
        /// </summary>
        public ObservableCollection<ExperimentNotesData> ExperimentNotesDataRowCollection { get; set; }
    }

    /// <summary>
    /// Exported series of a plot with its axis labels.
    /// </summary>
    public class ExportPlotData
    {
        /// <summary>
        /// Series
        /// </summary>
        public ObservableCollection<PlotDataSeries> DataSeriesInfo { get; set; }

        /// <summary>
        /// X axis label
        /// </summary>
        public string XLabel { get; set; }

        /// <summary>
        /// Y axis label
        /// </summary>
        public string YLabel { get; set; }

        /// <summary>
        /// Whether the X axis is logarithmic
        /// </summary>
        public bool IsXLogarithmic { get; set; }

        /// <summary>
        /// Whether the Y axis is logarithmic
        /// </summary>
        public bool IsYLogarithmic { get; set; }
    }

    /// <summary>
    /// Exported series of a standard curve plot.
    /// </summary>
    public class StandardPlotData
    {
        /// <summary>
        /// Series
        /// </summary>
        public ObservableCollection<PlotDataSeries> DataSeries { get; set; }

        /// <summary>
        /// X axis label
        /// </summary>
        public string XLabel { get; set; }

        /// <summary>
        /// Y axis label
        /// </summary>
        public string YLabel { get; set; }
    }

    /// <summary>
    /// Exported series of a relative quantity plot, with its bar labels and error bars.
    /// </summary>
    public class RelativePlotData
    {
        /// <summary>
        /// Analysis term the quantities come from
        /// </summary>
        public AnalysisTerm AnalysisTerm { get; set; }

        /// <summary>
        /// Series
        /// </summary>
        public ObservableCollection<PlotDataSeries> DataSeries { get; set; }

        /// <summary>
        /// The chart's high-low series of the error bars, or null when they are hidden
        /// </summary>
        public HighLowSeries HiLoSeries { get; set; }

        /// <summary>
        /// X axis label
        /// </summary>
        public string XLabel { get; set; }

        /// <summary>
        /// Y axis label
        /// </summary>
        public string YLabel { get; set; }

        /// <summary>
        /// Label of each bar
        /// </summary>
        public List<string> XLabels { get; set; }
    }

    /// <summary>
    /// One exported row of experiment notes.
    /// </summary>
    public class ExperimentNotesData
    {
        /// <summary>
        /// Date line(s) of the note
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Note text
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Index of the note
        /// </summary>
        public int PathIndex { get; set; }

        /// <summary>
        /// Plate the note belongs to
        /// </summary>
        public string PlateName { get; set; }

        /// <summary>
        /// Gets the text of the property named by a column's field.
        /// </summary>
        /// <param name="fieldName">Property name</param>
        /// <param name="displayValue">The text, empty for a null value</param>
        /// <returns>True</returns>
        public bool GetDisplayValue(string fieldName, ref string displayValue)
        {
            var value = GetType().GetProperty(fieldName).GetValue(this, null);
            displayValue = value != null ? value.ToString().TrimEnd() : string.Empty;
            return true;
        }
    }
}
