using System.Collections.Generic;
using System.IO;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// PDF interface
    /// </summary>
    public interface IPdf
    {
        /// <summary>
        /// Extra page for containing image data
        /// </summary>
        bool AddConsolidatedPage {get;set;}

        /// <summary>
        /// Report title
        /// </summary>
        string Title {get;set;}

        /// <summary>
        /// Name of this experiement
        /// </summary>
        string ExperimentKey {get;set;}

        /// <summary>
        /// Name of this experiement
        /// </summary>
        string ExperimentName { get; set; }

        /// <summary>
        /// Report date
        /// </summary>
        string DateHeader {get;set;}

        /// <summary>
        /// Experiment name header
        /// </summary>
        string ExperimentNameHeader { get; set; }

        /// <summary>
        /// Instrument name header
        /// </summary>
        string InstrumentNameHeader { get; set; }

        /// <summary>
        /// Instrument type header
        /// </summary>
        string InstrumentTypeHeader { get; set; }

        /// <summary>
        /// Database host header
        /// </summary>
        string DatabaseHostHeader { get; set; }

        /// <summary>
        /// Experiment type
        /// </summary>
        string ExperimentType { get; set; }

        /// <summary>
        /// Instrument name
        /// </summary>
        string InstrumentName { get; set; }

        /// <summary>
        /// Instrument type
        /// </summary>
        string InstrumentType { get; set; }

        /// <summary>
        /// Database host
        /// </summary>
        string DatabaseHost { get; set; }

        /// <summary>
        /// File save path
        /// </summary>
        string FileSavePath { get; set; }

        /// <summary>
        /// Date
        /// </summary>
        string Date {get;set;}

        /// <summary>
        /// E-Signature
        /// </summary>
        string ESignature {get;set;}

        /// <summary>
        /// Is show E-Signature
        /// </summary>
        bool IsShowESignature { get; set; }

        /// <summary>
        /// Is show page number
        /// </summary>
        bool IsShowPageNumber { get; set; }

        /// <summary>
        /// Is show experiement name
        /// </summary>
        bool IsShowExperimentName { get; set; }

        /// <summary>
        /// Is show experiment type
        /// </summary>
        bool IsShowExperimentType { get; set; }

        /// <summary>
        /// Is show run date
        /// </summary>
        bool IsShowRunDate { get; set; }

        /// <summary>
        /// Is show instrument name
        /// </summary>
        bool IsShowInstrumentName { get; set; }

        /// <summary>
        /// Is show instrument type
        /// </summary>
        bool IsShowInstrumentType { get; set; }

        /// <summary>
        /// Is show database host
        /// </summary>
        bool IsShowDatabaseHost { get; set; }

        /// <summary>
        /// List of pages to exclude header and footer
        /// </summary>
        List<int> ListOfPagesWithoutHeaderFooter { get; set; }

        /// <summary>
        /// Create new instance
        /// </summary>
        void CreateNewInstance();

        /// <summary>
        /// Send data to PDF page
        /// </summary>
        /// <param name="reportPageData">Report page data</param>
        void SendToPdfPage(ReportPageData reportPageData);

        /// <summary>
        /// Report image quantity
        /// </summary>
        /// <param name="quantity">Quantity</param>
        /// <param name="addedInConsolidatedPage">Added in consolidated page</param>
        void ReportImageQuantity(int quantity, bool addedInConsolidatedPage);

        /// <summary>
        /// Reset image amount
        /// </summary>
        void ResetImageAmount();
    }
}
