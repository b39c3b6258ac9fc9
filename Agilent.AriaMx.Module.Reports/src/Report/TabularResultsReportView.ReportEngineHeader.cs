/*
 * Exposes the header values of one printed tabular results page as string properties. The run
 * date, instrument name, instrument type, experiment name, title experiment type and database host
 * read and write text boxes inside the processed Telerik report. The remaining title strings and
 * the ViewModel are only stored here. Each text-box accessor looks its element up on
 * reportProcessorForPages on every call, then walks to a fixed row and cell of the
 * FormattedDateHeaderTable, or finds a text box by name, and uses the first chunk of that box's
 * first paragraph. TabularResultsItemViewModel fills these properties when it creates a page and
 * again whenever a header value changes.
 */
namespace Agilent.AriaMx.Module.Reports.Report
{
    using System.Windows;
    using System.Windows.Controls;

    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Model.Preferences;
    using Agilent.AriaMx.Module.Analysis;
    using Agilent.AriaMx.Module.Reports.Models;
    using Agilent.AriaMx.Module.Reports.ViewModels;

    using Telerik.Reporting.Processing;

    using DataUnit = Agilent.AriaMx.ModelNew.Configuration.ApplicationPreferencesModel.DataUnit;
    using TextBox = Telerik.Reporting.Processing.TextBox;

    /// <summary>
    /// A tabular result report view
    /// </summary>
    public partial class TabularResultsReportView : ReportBase<PageData>
    {
        /// <summary>
        /// set Date on report page
        /// </summary>
        public string RunDate
        {
            get
            {
                // The header table is found by element name on every access, not cached. The
                // direct cast throws InvalidCastException if the element with that name is of
                // another type.
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                // The indexes are zero-based, so the run date value sits in the third row, fifth
                // cell. Any change to the header table layout must keep this position or change
                // this index.
                TextBox runDateSelectedTextbox = (TextBox)dataHeadersTable.Rows[2].Cells[4].ChildElements[0];

                // The "as string" conversion returns null, rather than throwing, when the chunk
                // holds a value that is not a string.
                return runDateSelectedTextbox.Paragraphs[0].Chunks[0].Value as string;
            }
            set
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                TextBox runDateSelectedTextbox = (TextBox)dataHeadersTable.Rows[2].Cells[4].ChildElements[0];
                // Only the first chunk of the first paragraph is replaced. Any other chunks in
                // that text box keep their content.
                runDateSelectedTextbox.Paragraphs[0].Chunks[0].Value = value;
            }
        }

        /// <summary>
        /// set InstrumentName on report page
        /// </summary>
        public string InstrumentName
        {
            get
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                // The instrument name is in the second row, second cell of the header table.
                TextBox InstrumentNameSelectedTextbox = (TextBox)dataHeadersTable.Rows[1].Cells[1].ChildElements[0];

                return InstrumentNameSelectedTextbox.Paragraphs[0].Chunks[0].Value as string;
            }
            set
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                TextBox InstrumentNameSelectedTextbox = (TextBox)dataHeadersTable.Rows[1].Cells[1].ChildElements[0];
                InstrumentNameSelectedTextbox.Paragraphs[0].Chunks[0].Value = value;
            }
        }

        /// <summary>
        /// set InstrumentType on report page
        /// </summary>
        public string InstrumentType
        {
            get
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                // The instrument type is in the second row, fifth cell, the same column as the run
                // date one row below.
                TextBox instrumentTypeSelectedTextbox = (TextBox)dataHeadersTable.Rows[1].Cells[4].ChildElements[0];

                return instrumentTypeSelectedTextbox.Paragraphs[0].Chunks[0].Value as string;
            }
            set
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                TextBox instrumentTypeSelectedTextbox = (TextBox)dataHeadersTable.Rows[1].Cells[4].ChildElements[0];
                instrumentTypeSelectedTextbox.Paragraphs[0].Chunks[0].Value = value;
            }
        }

        /// <summary>
        /// set ExperimentName on report page
        /// </summary>
        public string ExperimentName
        {
            get
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                // The experiment name is in the first row, second cell.
                TextBox experimentNameSelectedTextbox = (TextBox)dataHeadersTable.Rows[0].Cells[1].ChildElements[0];

                return experimentNameSelectedTextbox.Paragraphs[0].Chunks[0].Value as string;
            }
            set
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                TextBox experimentNameSelectedTextbox = (TextBox)dataHeadersTable.Rows[0].Cells[1].ChildElements[0];
                experimentNameSelectedTextbox.Paragraphs[0].Chunks[0].Value = value;
            }
        }

        /// <summary>
        /// set TitleExperimentType on report page
        /// </summary>
        public string TitleExperimentTypeHeader
        {
            get
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                // The experiment type shown in the title is in the first row, fourth cell.
                TextBox titleExperimentTypeHeaderTextbox = (TextBox)dataHeadersTable.Rows[0].Cells[3].ChildElements[0];

                return titleExperimentTypeHeaderTextbox.Paragraphs[0].Chunks[0].Value as string;
            }
            set
            {
                FormattedDateHeaderTable dataHeadersTable = (FormattedDateHeaderTable)reportProcessorForPages.GetElementByName("FormattedDateHeaderTable");
                TextBox titleExperimentTypeHeaderTextbox = (TextBox)dataHeadersTable.Rows[0].Cells[3].ChildElements[0];
                titleExperimentTypeHeaderTextbox.Paragraphs[0].Chunks[0].Value = value;
            }
        }

        /// <summary>
        /// Sets TitleInstrumentName on report page
        /// </summary>
        public string TitleInstrumentNameHeader
        {
            // This is a plain auto-property. Unlike the properties above, it writes nothing into
            // the report, and the page only holds the value.
            get;
            set;
        }

        /// <summary>
        /// Sets TitleInstrumentType on report page
        /// </summary>
        public string TitleInstrumentTypeHeader
        {
            get;
            set;
        }

        /// <summary>
        /// set TitleExperiment on report page
        /// </summary>
        public string TitleExperimentHeader
        {
            get;
            set;
        }

        /// <summary>
        /// set titleRunDate on report page
        /// </summary>
        public string TitleRunDateHeader
        {
            get;
            set;
        }

        /// <summary>
        /// set databaseHost on report page
        /// </summary>
        public string DatabaseHost
        {
            get
            {
                // The database host text box is found directly by its element name, not through
                // the header table. The cast to TextBox throws if that element is of another type.
                TextBox sourceItemsSelectedTextbox = (TextBox)reportProcessorForPages.GetElementByName("DatabaseHostSelectedValue");

                return sourceItemsSelectedTextbox.Paragraphs[0].Chunks[0].Value as string;
            }
            set
            {
                TextBox sourceItemsSelectedTextbox = (TextBox)reportProcessorForPages.GetElementByName("DatabaseHostSelectedValue");
                // The setter writes into the same first chunk that the getter reads, so a value
                // set here is returned by the next get.
                sourceItemsSelectedTextbox.Paragraphs[0].Chunks[0].Value = value;
            }
        }

        /// <summary>
        /// Sets DatabaseHostHeader
        /// </summary>
        public string TitleDatabaseHostHeader { get; set; }

        /// <summary>
        /// Gets or sets ViewModel
        /// </summary>
        public TabularResultsReportViewModel ViewModel { get; set; }
    }
}
