using System;
using System.Collections.Generic;
using System.Windows;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// PowerPoint interface
    /// </summary>
    public interface IPowerPoint
    {
        /// <summary>
        /// Add consolidated slide
        /// </summary>
        bool AddConsolidatedSlide { get; set; }

        /// <summary>
        /// Report title
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Experiment type
        /// </summary>
        string ExperimentType { get; set; }

        /// <summary>
        /// E-Signature
        /// </summary>
        string ESignature { get; set; }

        /// <summary>
        /// Date
        /// </summary>
        string Date { get; set; }

        /// <summary>
        /// Instrument Name
        /// </summary>
        string InstrumentName { get; set; }

        /// <summary>
        /// Instrument Type
        /// </summary>
        string InstrumentType { get; set; }

        /// <summary>
        /// Database Host
        /// </summary>
        string DatabaseHost { get; set; }

        /// <summary>
        /// Show page number
        /// </summary>
        bool ShowPageNumber { get; set; }

        /// <summary>
        /// Slide Template option
        /// </summary>
        TemplateOption SlideTemplate { get; set; }

        /// <summary>
        /// Show top line
        /// </summary>
        bool IsShowHeaderLine { get; set; }

        /// <summary>
        /// List of slides to exclude header and footer
        /// </summary>
        List<int> ListOfSlidesWithoutHeaderFooter { get; set; }

        /// <summary>
        /// consolidated Slide Template
        /// </summary>
        [Obsolete("No implementation. Reserved for future enhancement.")]
        TemplateOption ConsolidatedSlideTemplate { get; set; }

        /// <summary>
        /// Create new instance
        /// </summary>
        void CreateNewInstance();

        /// <summary>
        /// Send a image to a slide
        /// </summary>
        /// <param name="imageData">Image data</param> 
        void SendToSlide(ImageData imageData);

        /// <summary>
        /// Send a report page to a slide
        /// </summary>
        /// <param name="reportPageData">Report page data</param>
        void SendToSlide(ReportPageData reportPageData);

        /// <summary>
        /// Report image quantity
        /// </summary>
        /// <param name="quantity">Quantity</param>
        /// <param name="addedInConsolidatedSlide">Added in consolidated slide</param>
        void ReportImageQuantity(int quantity, bool addedInConsolidatedSlide);

        /// <summary>
        /// Reset image amount
        /// </summary>
        void ResetImageAmount();
    }
}
