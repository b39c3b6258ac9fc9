using System;
using System.Collections.Generic;
using System.Data;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// One item of a report page: an image, a text or a table, found on the page by its tag.
    /// </summary>
    public class ReportData : IDisposable
    {
        /// <summary>
        /// Title shown with the item
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Tag that tells the item's role on the page (see ReportElementName)
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Releases what the item holds; the report calls it once the page is rendered.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// An image of a plot, legend or page for reports and slides.
    /// </summary>
    public class ImageData : ReportData
    {
        /// <summary>
        /// The image
        /// </summary>
        public System.Drawing.Image Image { get; set; }

        /// <summary>
        /// Page the image belongs to
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Whether the image is a legend
        /// </summary>
        public bool IsLegend { get; set; }

        /// <summary>
        /// Position of the image among the images sent
        /// </summary>
        public int ImageIndex { get; set; }

        /// <summary>
        /// Whether the image also goes to the consolidated slide
        /// </summary>
        public bool AddedInConsolidatedSlide { get; set; }

        /// <summary>
        /// Position of the image on the consolidated slide
        /// </summary>
        public int ConsolidatedSlideImageIndex { get; set; }

        /// <summary>
        /// Disposes the image; a second call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
        }
    }

    /// <summary>
    /// A text (notes, errors, analysis text) for reports and slides.
    /// </summary>
    public class TextData : ReportData
    {
        /// <summary>
        /// The text
        /// </summary>
        public string TextValue { get; set; }

        /// <summary>
        /// Font size of the text
        /// </summary>
        public int FontSize { get; set; }
    }

    /// <summary>
    /// A table for reports.
    /// </summary>
    public class TableData : ReportData
    {
        /// <summary>
        /// The table
        /// </summary>
        public DataTable DataTable { get; set; }
    }

    /// <summary>
    /// One report page (or slide) with its items.
    /// </summary>
    public class ReportPageData
    {
        private readonly List<ReportData> m_reportDataCollection = new List<ReportData>();

        /// <summary>
        /// Page type
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Page title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Page index
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Images, texts and tables of the page
        /// </summary>
        public List<ReportData> ReportDataCollection
        {
            get
            {
                return m_reportDataCollection;
            }
        }
    }

    /// <summary>
    /// Data of one Excel worksheet.
    /// </summary>
    public class WorkSheetData
    {
        /// <summary>
        /// Worksheet title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// One-based worksheet index
        /// </summary>
        public int WorkSheetIndex { get; set; }

        /// <summary>
        /// Cell values, rows by columns
        /// </summary>
        public object[,] Data { get; set; }
    }

    /// <summary>
    /// Whether a plot page is shown.
    /// </summary>
    public class PlotVisibilityState
    {
        /// <summary>
        /// Page type of the plot
        /// </summary>
        public PageType PageType { get; set; }

        /// <summary>
        /// Whether the plot is shown
        /// </summary>
        public bool Visibility { get; set; }
    }
}
