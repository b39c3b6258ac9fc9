// A stand-in for the report engine (Telerik.Reporting), written for this project from its callers: a report and a
// book of reports, kept as plain data. It draws nothing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using Telerik.Reporting.Drawing;

namespace Telerik.Reporting
{
    /// <summary>
    /// How page numbers run across the reports of a book.
    /// </summary>
    public enum PageNumberingStyle
    {
        /// <summary>Each report starts its page number and page count afresh.</summary>
        ResetNumberingAndCount
    }

    /// <summary>
    /// A report: its sections, page settings and data.
    /// </summary>
    public class Report : ReportItemBase, ISupportInitialize
    {
        /// <summary>
        /// Makes an empty report.
        /// </summary>
        public Report()
        {
            PageSettings = new ReportPageSettings();
        }

        /// <summary>Paper and margins.</summary>
        public ReportPageSettings PageSettings { get; private set; }

        /// <summary>The width of the report body.</summary>
        public Unit Width { get; set; }

        /// <summary>The data the report shows.</summary>
        public object DataSource { get; set; }

        /// <summary>The name of the rendered document.</summary>
        public string DocumentName { get; set; }

        /// <summary>How page numbers run.</summary>
        public PageNumberingStyle PageNumberingStyle { get; set; }

        /// <summary>The unit the designer works in.</summary>
        public UnitType UnitOfMeasure { get; set; }

        /// <summary>Starts a batch of designer settings.</summary>
        void ISupportInitialize.BeginInit()
        {
        }

        /// <summary>Ends a batch of designer settings.</summary>
        void ISupportInitialize.EndInit()
        {
        }
    }

    /// <summary>
    /// Paper and margins of a report.
    /// </summary>
    public class ReportPageSettings
    {
        /// <summary>
        /// Makes settings with no margins.
        /// </summary>
        public ReportPageSettings()
        {
            Margins = new MarginsU();
        }

        /// <summary>Whether the paper is turned sideways.</summary>
        public bool Landscape { get; set; }

        /// <summary>The margins.</summary>
        public MarginsU Margins { get; private set; }

        /// <summary>The kind of paper.</summary>
        public PaperKind PaperKind { get; set; }

        /// <summary>The paper size, for custom paper.</summary>
        public SizeU PaperSize { get; set; }
    }

    /// <summary>
    /// Reports rendered one after another as one document.
    /// </summary>
    public class ReportBook : Component
    {
        /// <summary>
        /// Makes an empty book.
        /// </summary>
        public ReportBook()
        {
            Reports = new List<Report>();
        }

        /// <summary>The reports, in order.</summary>
        public List<Report> Reports { get; private set; }

        /// <summary>The name of the rendered document.</summary>
        public string DocumentName { get; set; }
    }
}
