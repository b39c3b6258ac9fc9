/*
 * Builds a multi-page PDF report from report page data using a Telerik ReportBook. A caller opens
 * a run with CreateNewInstance, announces the expected page total through ReportImageQuantity, and
 * then passes pages one at a time to SendToPdfPage. Each page is laid out by its page type or
 * contents as a cover, text, table or plot page, and is added to the book as one PdfReport. When
 * the book holds as many reports as were announced, GeneratePdfReportFile renders it, writes the
 * file, publishes the result, and opens the file. It then disposes the images, the book and the
 * page data, and closes the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Events;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Panel = Telerik.Reporting.Panel;
using Color = System.Drawing.Color;
using FontFamily = System.Windows.Media.FontFamily;
using FontStyle = System.Windows.FontStyle;
using Brushes = System.Windows.Media.Brushes;

namespace Agilent.AriaMx.Module.Reports
{

    /// <summary>
    /// MEF exports a single shared IPdf instance, so these fields carry state from one report run
    /// to the next. They are reset only by CreateNewInstance, ResetImageAmount and the cleanup at
    /// the end of GeneratePdfReportFile.
    /// </summary>
    [Export(typeof(IPdf))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PdfManager : IPdf
    {
        #region private constants

        /// <summary>
        /// Used as the font of every text box and of the text measurement that sizes table columns,
        /// so layout and measured widths use the same face.
        /// </summary>
        private const string ARIAL_UNICODE_MS = "Arial Unicode MS";
        private const string SAVE_PATH = "Agilent AriaMx\\Reports";

        #endregion

        #region Members

        /// <summary>
        /// Holds one PdfReport per sent page, in send order. It is created by CreateNewInstance,
        /// and it is disposed and set to null after each render.
        /// </summary>
        private ReportBook m_reportBook;
        /// <summary>
        /// Gate for SendToPdfPage. It is true from CreateNewInstance until GeneratePdfReportFile
        /// finishes, and pages sent while it is false are dropped.
        /// </summary>
        private bool m_isPdfCreated;
        /// <summary>
        /// Expected page total, summed by ReportImageQuantity. Rendering starts when the book's
        /// report count equals this value, and it is also the "of N" figure printed in page
        /// numbers.
        /// </summary>
        private int m_imagesCount;
        private int m_consolidatedImagesCount;     
        /// <summary>
        /// Backing list for ListOfPagesWithoutHeaderFooter. It is emptied after every render.
        /// </summary>
        private List<int> m_ListOfSlidesWithoutHeaderFooter;
        /// <summary>
        /// Images placed in picture boxes during layout. They stay alive while the book references
        /// them and are disposed only after rendering in GeneratePdfReportFile.
        /// </summary>
        private List<Image> m_imageToExport = new List<Image>();
        /// <summary>
        /// Pages already laid out whose data items are disposed by CleanupReportPageData. This
        /// happens after the render, or at the next CreateNewInstance if a run never rendered.
        /// </summary>
        private List<ReportPageData> m_reportPageToDispose = new List<ReportPageData>();
        /// <summary>
        /// Number stamped on the next page. It is set to 1 by CreateNewInstance and
        /// post-incremented by each layout method, so pages are numbered in send order.
        /// </summary>
        private int m_pageNumber;
        #endregion

        #region Public Properties

        /// <summary>
        /// Supplied by MEF and used only to publish PdfReportGeneratedEvent once the file is
        /// written.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator { get; set; }
        #endregion
        /// <summary>
        /// Passed to every page, whether or not headers and footers are shown there.
        /// </summary>
        public string ESignature { get; set; }
        /// <summary>
        /// When set, GetPdfReportPage forces the footer visible even on pages without header and
        /// footer.
        /// </summary>
        public bool IsShowESignature { get; set; }

        /// <summary>
        /// Sent together with FileSavePath as the key of the published PdfReportGeneratedEvent
        /// payload.
        /// </summary>
        public string ExperimentKey { get; set; }
        /// <summary>
        /// Each of these flags is combined with the per-page header and footer choice in
        /// GetPdfReportPage, so cover pages show none of these fields.
        /// </summary>
        public bool IsShowPageNumber { get; set; }
        public bool IsShowExperimentName { get; set; }
        public bool IsShowExperimentType { get; set; }
        public bool IsShowRunDate { get; set; }
        public bool IsShowInstrumentName { get; set; }
        public bool IsShowInstrumentType { get; set; }
        /// <summary>
        /// Takes effect only when ApplicationConfigurations.InComplianceMode is true; otherwise the
        /// host is blanked.
        /// </summary>
        public bool IsShowDatabaseHost { get; set; }

        public string ExperimentName { get; set; }
        public string ExperimentType { get; set; }
        public string InstrumentName { get; set; }
        public string InstrumentType { get; set; }
        public string DatabaseHost { get; set; }

        /// <summary>
        /// Target of a FileStream opened with FileMode.Create, so an existing file at this path is
        /// overwritten.
        /// </summary>
        public string FileSavePath { get; set; }
        public bool AddConsolidatedPage { get; set; }
        public TemplateOption SlideTemplate { get; set; }
        public TemplateOption ConsolidatedSlideTemplate { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Copied onto each page as its RunDate, with DateHeader as its label.
        /// </summary>
        public string Date { get; set; }
        public string DateHeader { get; set; }
        public string ExperimentNameHeader { get; set; }
        public string InstrumentNameHeader { get; set; }
        public string InstrumentTypeHeader { get; set; }
        public string DatabaseHostHeader { get; set; }

        /// <summary>
        /// The setter stores the caller's list by reference. The Clear in GeneratePdfReportFile
        /// therefore empties the caller's own list too.
        /// </summary>
        public List<int> ListOfPagesWithoutHeaderFooter
        {
            get
            {
                return m_ListOfSlidesWithoutHeaderFooter;
            }
            set
            {
                if (m_ListOfSlidesWithoutHeaderFooter == value)
                {
                    return;
                }

                m_ListOfSlidesWithoutHeaderFooter = value;
            }
        }

        #region Public Methods

        /// <summary>
        /// Lays out one page and adds it to the book, then renders once the announced count is
        /// reached. For example, after ReportImageQuantity(3, false), the third accepted call
        /// brings Reports.Count to 3 and writes the file. Each layout branch adds exactly one
        /// report.
        /// </summary>
        public void SendToPdfPage(ReportPageData reportPageData)
        {
            // Pages sent before CreateNewInstance, or after a render has closed the run, are
            // ignored. Null pages are ignored as well.
            if (!m_isPdfCreated || reportPageData == null)
            {
                return;
            }

            // Known page types are routed explicitly. Every plot-like type shares
            // SendPlotPageToPDF, which picks its images by tag.
            switch (reportPageData.PageType)
            {
                case PageType.CoverPage:
                    SendCoverPageToPdf(reportPageData);
                    break;
                case PageType.PlotPage:
                case PageType.MeltingPlotPage:
                case PageType.IntegrationPlotPage:
                case PageType.RegressionPlotPage:
                case PageType.QuantitationPlotPage:
                case PageType.ComparativeQuantitationPlotPage:
                case PageType.SnpPlotPage:
                case PageType.ThermalCyclingPlotPage:
                case PageType.FriTPlotPage:
                case PageType.KMPlotPage:
                case PageType.SingleWellDataPage:
                case PageType.ThermalImagesSinglePage:
                    SendPlotPageToPDF(reportPageData);
                    break;
                case PageType.TablePage:
                    SendTableDataToPdf(reportPageData);
                    break;
                case PageType.ExperimentNotesPage:
                case PageType.AnalysisSettingsPage:
                case PageType.InstrumentErrorsPage:
                    SendTextToReportPage(reportPageData);
                    break;
                default:
                    // The report pages name many other page types; they are laid out by what they
                    // hold: a table, a notes or errors text, or else plot images.
                    if (reportPageData.ReportDataCollection.Exists(data => data is TableData))
                    {
                        SendTableDataToPdf(reportPageData);
                    }
                    else if (reportPageData.ReportDataCollection.Exists(data => data.Tag == "ExperimentNotes" || data.Tag == "InstrumentErrors"))
                    {
                        SendTextToReportPage(reportPageData);
                    }
                    else
                    {
                        SendPlotPageToPDF(reportPageData);
                    }
                    break;
            }

            // Recorded only after layout, because the page's images are still referenced by the
            // book. Its data is disposed after rendering.
            m_reportPageToDispose.Add(reportPageData);

            // The count is checked after adding, so the render happens on the call that adds the
            // last expected page. Because rendering clears m_isPdfCreated, extra pages sent
            // afterwards are ignored.
            if (m_imagesCount != m_reportBook.Reports.Count)
            {
                return;
            }

            GeneratePdfReportFile();
        }

        /// <summary>
        /// Starts a run. It disposes any book left from an unfinished run, releases that run's page
        /// data, and opens an empty book with numbering at 1. It does not reset the page total,
        /// which is the job of ResetImageAmount. The total should be reported before pages are
        /// sent, because each page's "of N" text is fixed when the page is created.
        /// </summary>
        public void CreateNewInstance()
        {
            if (m_reportBook != null)
            {
                m_reportBook.Dispose();
            }

            CleanupReportPageData();

            m_reportBook = new ReportBook();

            m_isPdfCreated = true;

            m_pageNumber = 1;
        }

        /// <summary>
        /// Adds to the running page total, so quantities of 2 and then 3 make SendToPdfPage wait
        /// for 5 pages. The consolidated count is also increased when the pages belong to the
        /// consolidated slide.
        /// </summary>
        public void ReportImageQuantity(int quantity, bool addedInConsolidatedSlide)
        {
            m_imagesCount += quantity;

            if (addedInConsolidatedSlide)
            {
                m_consolidatedImagesCount += quantity;
            }
        }

        /// <summary>
        /// The instance is shared and rendering does not reset these counts, so this must run
        /// before counting a new report. Otherwise the new total adds to the old one.
        /// </summary>
        public void ResetImageAmount()
        {
            m_imagesCount = 0;
            m_consolidatedImagesCount = 0;
        }

        #endregion

        #region private methods
        /// <summary>
        /// The cover page gets no header or footer and zero page margins, so its panel covers the
        /// whole page. The panel is 8 px wider than the page, and its height is a fixed fraction of
        /// that width. For example, a 1000 px page gives a panel of 1008 x about 755.6 px.
        /// </summary>
        private void SendCoverPageToPdf(ReportPageData reportPageData)
        {
            var pdfReportPage = GetPdfReportPage(false, m_pageNumber++);
            // The sections are removed from the item list rather than just hidden.
            pdfReportPage.Items.Remove(pdfReportPage.HeaderSection);
            pdfReportPage.Items.Remove(pdfReportPage.FooterSection);

            // Report with textbox zero margined
            pdfReportPage.PageSettings.Margins.Left = new Unit(0, UnitType.Pixel);
            pdfReportPage.PageSettings.Margins.Top = new Unit(0, UnitType.Pixel);
            pdfReportPage.PageSettings.Margins.Right = new Unit(0, UnitType.Pixel);
            pdfReportPage.PageSettings.Margins.Bottom = new Unit(0, UnitType.Pixel);

            pdfReportPage.Panel.Left = new Unit(0, UnitType.Pixel);
            pdfReportPage.Panel.Top = new Unit(0, UnitType.Pixel);
            pdfReportPage.Panel.Width = pdfReportPage.Width + new Unit(8, UnitType.Pixel);
            pdfReportPage.Panel.Height = (pdfReportPage.Panel.Width * 0.7496296296296296);

            // Check if there is an a image to use as the background Image
            ImageData backgroundImage = null;
            // If several items carry this tag, the last one wins. A tagged item that is not
            // ImageData leaves the background null through the as cast.
            foreach (var reportData in reportPageData.ReportDataCollection)
            {
                if (reportData.Tag == "CoverPageBackgroundImage")
                {
                    backgroundImage = reportData as ImageData;
                }
            }

            // Element takes all available space 
            var availableSpace = pdfReportPage.Panel.Size;
            pdfReportPage.Panel.Style.BackgroundColor = Color.White;



            // Create image box if there is a background image to include
            PictureBox imageBox = null;
            // The image is scaled to fit the panel with its aspect ratio kept, then centred on
            // both axes. For example, a 2000x1000 image in 1008x756 gives ratios of 0.504 and
            // 0.756. The smaller ratio yields 1008x504, placed at x 0 and y 126.
            if (backgroundImage != null)
            {
                imageBox = GetImageControl(backgroundImage.Image, availableSpace, false);
                imageBox.Style.BorderStyle.Default = BorderType.Solid;
                var x = (availableSpace.Width - imageBox.Width) / 2;
                // Center the image on the vertical as well
                var y = (availableSpace.Height - imageBox.Height) / 2;
                imageBox.Location = new PointU(x, y);
                pdfReportPage.Panel.Items.Add(imageBox);
                // Registered so the image is disposed after rendering, not before.
                m_imageToExport.Add(backgroundImage.Image);
            }


            m_reportBook.Reports.Add(pdfReportPage);
        }

        /// <summary>
        /// Lays out a notes or errors page: an optional title at the top, then one bordered text
        /// box filling the rest of the panel.
        /// </summary>
        private void SendTextToReportPage(ReportPageData reportPageData)
        {
            var pdfReportPage = GetPdfReportPage(true, m_pageNumber++);

            var availableSpace = pdfReportPage.Panel.Size;

            var currentLocation = new Unit(0, UnitType.Pixel);

            if (!string.IsNullOrEmpty(reportPageData.Title))
            {
                var reportTitle = GetTextBoxImageTitle(reportPageData.Title);
                reportTitle.Width = availableSpace.Width;
                // Twice the title height, 60 px for the 30 px title, is taken off the available
                // height. The text box then starts 10 px below the title.
                availableSpace.Height = availableSpace.Height - 2 * reportTitle.Height;
                reportTitle.Location = new PointU(new Unit(0, UnitType.Pixel), currentLocation);
                currentLocation = reportTitle.Bottom + new Unit(10, UnitType.Pixel);
                pdfReportPage.Panel.Items.Add(reportTitle);
            }

            // get the text data from all the text data
            TextData textData = null;
            // The last item tagged as notes or errors supplies the text. Without one, only the
            // title is placed.
            foreach (var data in reportPageData.ReportDataCollection)
            {
                if (data.Tag == "ExperimentNotes" || data.Tag == "InstrumentErrors")
                {
                    textData = data as TextData;
                }
            }
            if (textData != null)
            {
                var textElement = new TextBox();
                const int textWithBorderMarginInPixel = 20;
                // Both dimensions shrink by 20 px. With the box placed at x 10, this leaves a 10
                // px margin on each side horizontally.
                availableSpace.Height -= Unit.Pixel(textWithBorderMarginInPixel);

                availableSpace.Width -= Unit.Pixel(textWithBorderMarginInPixel);
                textElement.Size = availableSpace;

                textElement.Style.Font.Name = ARIAL_UNICODE_MS;
                textElement.Style.Font.Size = new Unit(textData.FontSize);
                textElement.Value = textData.TextValue;
                const int marginInPixel = 10;
                // Add border

                textElement.Style.BorderStyle.Default = BorderType.Double;
                textElement.Style.BorderColor.Default = Color.Gray;
                textElement.Style.BorderWidth.Default = (Unit.Pixel(0.5));

                textElement.Location = new PointU(Unit.Pixel(marginInPixel), currentLocation);
                pdfReportPage.Panel.Items.Add(textElement);
            }

            m_reportBook.Reports.Add(pdfReportPage);
        }

        /// <summary>
        /// Lays out a table page. An optional title is followed by one panel holding up to two
        /// subreports: the target information table docked to the top at 100 px, and the tabular
        /// result table filling the space left.
        /// </summary>
        private void SendTableDataToPdf(ReportPageData reportPageData)
        {
            var pdfReportPage = GetPdfReportPage(true, m_pageNumber++);

            var availableSpace = pdfReportPage.Panel.Size;
            var currentLocation = new Unit(0, UnitType.Pixel);

            if (!string.IsNullOrEmpty(reportPageData.Title))
            {
                var reportTitle = GetTextBoxImageTitle(reportPageData.Title);
                reportTitle.Width = availableSpace.Width;
                availableSpace.Height = availableSpace.Height - 2 * reportTitle.Height;
                reportTitle.Location = new PointU(new Unit(0, UnitType.Pixel), currentLocation);
                currentLocation = reportTitle.Bottom + new Unit(5, UnitType.Pixel);
                pdfReportPage.Panel.Items.Add(reportTitle);
            }
            // Create a panel to contain the two subrepors
            var panel = new Panel();
            // The panel takes the space left after the title. Docking inside it decides where each
            // subreport goes.
            panel.Size = availableSpace;
            panel.Location = new PointU(new Unit(0, UnitType.Pixel), currentLocation);

            // get the table data
            TableData defaultTable = null;
            TableData tabularTable = null;
            // Tables are found by tag. If a tag repeats, the last item wins.
            foreach (var reportData in reportPageData.ReportDataCollection)
            {
                if (reportData.Tag == "ShowTargetInformationTable")
                {
                    defaultTable = reportData as TableData;
                }
                else if (reportData.Tag == "TabularResultTable")
                {
                    tabularTable = reportData as TableData;
                }
            }

            SubReport default_table_item = null; 
            // The target information table is optional. When it is absent, the result table alone
            // fills the panel.
            if (defaultTable != null)
            {
                default_table_item = new SubReport();
                var subReport1 = GetReportWithTable(defaultTable.DataTable);
                default_table_item.ReportSource = subReport1;
                currentLocation += new Unit(30, UnitType.Pixel);

                default_table_item.Width = availableSpace.Width;
                default_table_item.Height = Unit.Pixel(100);
                // Top docking gives this subreport its fixed 100 px height at the top of the
                // panel, above the Fill-docked result table.
                default_table_item.Docking = DockingStyle.Top;
                panel.Items.Add(default_table_item);
            }

            {
                // Sub Report 2
                var subReport2 = new SubReport();
                // The result table is needed on every table page; its DataTable is read here
                // without the optional check used for the target table.
                var tabularTable_report = GetReportWithTable(tabularTable.DataTable);
                subReport2.ReportSource = tabularTable_report;
                subReport2.Width = availableSpace.Width;
                subReport2.Height = Unit.Pixel(200);
                subReport2.Docking = DockingStyle.Fill;
                panel.Items.Add(subReport2);
            }

     
            pdfReportPage.Panel.Items.Add(panel);


            m_reportBook.Reports.Add(pdfReportPage);
        }

        /// <summary>
        /// Lays out a plot page by stacking, from the top, the title, the plot image scaled to fit,
        /// the legend at its own size and the analysis settings line. The heights of the legend,
        /// the analysis line and the title are reserved first, so the plot gets only what is left.
        /// </summary>
        private void SendPlotPageToPDF(ReportPageData reportPageData)
        {
            TextData analysisSettingsText = null;
            TextData thermalProfileNotesText = null;
            var pdfReportPage = GetPdfReportPage(true, m_pageNumber++);
            var availableSpace = pdfReportPage.Panel.Size;
            ImageData legendImageData = null;
            ImageData plot_imageData = null;
            TextBox analysisTextControl = null;
            var currentLocation = new Unit(0, UnitType.Pixel);
            var legend_halfwayPoint = new Unit(0, UnitType.Pixel);
            // Each part is found by its tag. If a tag repeats, the last item wins.
            foreach (var reportData in reportPageData.ReportDataCollection)
            {
                if (reportData.Tag == "LegendImage")
                {
                    legendImageData = reportData as ImageData;
                }
                else if (reportData.Tag == "PlotImage")
                {
                    plot_imageData = reportData as ImageData;
                }
                else if (reportData.Tag == "analysis settings")
                {
                    analysisSettingsText = reportData as TextData;
                }
                else if (reportData.Tag == "ThermalProfileNotes")
                {
                    thermalProfileNotesText = reportData as TextData;
                }
            }

            {
                // Set the Text Contrl for analysis settim
                if (thermalProfileNotesText != null)
                {
                    TextBox titleControl = GetTextBoxImageTitle(reportPageData.Title);
                    titleControl.Width = (pdfReportPage.Panel.Size.Width);
                    pdfReportPage.Panel.Items.Add(titleControl);

                    var thermalProfileTextControl = GetThermalProfileTextBox(thermalProfileNotesText.TextValue);
                    thermalProfileTextControl.Width = (pdfReportPage.Panel.Size.Width);
                    pdfReportPage.Panel.Items.Add(thermalProfileTextControl);

                }
                if (analysisSettingsText != null)
                {
                    // Now get the text box 
                    analysisTextControl = GetTextBoxImageAnalysisSettings(analysisSettingsText.TextValue);

                    analysisTextControl.Width = pdfReportPage.Panel.Size.Width;
                    // The 30 px analysis line is reserved before the legend and plot are sized.
                    availableSpace.Height = availableSpace.Height - analysisTextControl.Height;
                    pdfReportPage.Panel.Items.Add(analysisTextControl);
                }
                // Set the legend image if there is one
                PictureBox legendImageBox = null;
                if (legendImageData != null)
                {
                    // The legend keeps its native pixel size and is not fitted. Its full height is
                    // then reserved below the plot.
                    legendImageBox = GetImageControl(legendImageData.Image, availableSpace, true);
                    legendImageBox.Sizing = ImageSizeMode.Stretch;

                    availableSpace.Height = availableSpace.Height - legendImageBox.Height;
                    if (legendImageBox != null)
                    {
                        // Centring offset computed against the available width. For example, a 400
                        // px legend on a 1000 px panel is placed at x 300.
                        legend_halfwayPoint = (availableSpace.Width - legendImageBox.Width) / 2;
                        // Add to page
                        pdfReportPage.Panel.Items.Add(legendImageBox);
                        m_imageToExport.Add(legendImageData.Image);
                    }
                }

                // Positions are set only when a title and a plot image are both present. This
                // branch also places the legend and analysis line below the plot.
                if (!string.IsNullOrEmpty(reportPageData.Title) && plot_imageData != null && plot_imageData.Image != null)
                {
                    // resize the available area to fit the Plot Image
                    var reportTitle = GetTextBoxImageTitle(reportPageData.Title);
                    reportTitle.Width = availableSpace.Width;
                    // The title's 30 px plus a 10 px gap is reserved before fitting. For example,
                    // 830 px minus 30 for analysis, 80 for legend and 40 for title leaves 680 px.
                    // A 1600x1200 plot in 1000x680 then scales by 0.5667 to 907x680, centred at x
                    // 46.5.
                    availableSpace.Height = availableSpace.Height - reportTitle.Height - new Unit(10, UnitType.Pixel);

                    var imageControl = GetImageControl(plot_imageData.Image, availableSpace, false);
                    var imageHalfwayPoint = (availableSpace.Width - imageControl.Width) / 2;
                    pdfReportPage.Panel.Items.Add(imageControl);
                    m_imageToExport.Add(plot_imageData.Image);

                    // Title, plot, legend and analysis text are placed in that order. Each item
                    // starts 5 px below the bottom of the one above it.
                    pdfReportPage.Panel.Items.Add(reportTitle);
                    reportTitle.Location = new PointU(new Unit(0, UnitType.Pixel), currentLocation);
                    currentLocation = reportTitle.Bottom + new Unit(5, UnitType.Pixel);

                    imageControl.Location = new PointU(imageHalfwayPoint, currentLocation);
                    currentLocation = imageControl.Bottom + new Unit(5, UnitType.Pixel);

                    if (legendImageData != null)
                    {
                        legendImageBox.Location = new PointU(legend_halfwayPoint, currentLocation);
                        currentLocation = legendImageBox.Bottom + new Unit(5, UnitType.Pixel);
                    }
                    if (analysisSettingsText != null)
                    {
                        analysisTextControl.Location = new PointU(new Unit(0, UnitType.Pixel), currentLocation);
                    }
                }

                m_reportBook.Reports.Add(pdfReportPage);
            }
        }

        /// <summary>
        /// Builds a white-backed picture box for an image. A legend keeps the image's pixel size,
        /// while any other image is scaled by CalculateResizeToFit to fit the given area without
        /// distortion.
        /// </summary>
        private PictureBox GetImageControl(Image image, SizeU availableArea, bool isLegendImage)
        {
            // Image box to contain the plot image
            var imageControl = new PictureBox();
            SizeF imageSize;
            var containerSize = availableArea;

            if (isLegendImage)
            {
                imageSize = new SizeF(image.Width, image.Height);
            }
            else
            {
                // The image's pixel width and height are compared directly with the container's
                // values, so the fit assumes the container is measured in pixels.
                imageSize = CalculateResizeToFit(new SizeF(image.Width, image.Height), new SizeF((float)containerSize.Width.Value, (float)containerSize.Height.Value));
            }

            imageControl.Size = new SizeU(new Unit(imageSize.Width, UnitType.Pixel), new Unit(imageSize.Height, UnitType.Pixel));
            imageControl.Sizing = ImageSizeMode.ScaleProportional;
            imageControl.Value = image;
            imageControl.Style.BackgroundColor = Color.White;
            return imageControl;
        }

        /// <summary>
        /// Creates one page and fills its header and footer fields from this instance's properties.
        /// Every visibility flag is combined with showHeaderFooter, so a false argument hides them
        /// all. Database host fields are filled only in compliance mode. The page number text is
        /// fixed here from the current page total.
        /// </summary>
        private PdfReport GetPdfReportPage(bool showHeaderFooter, int pageNumber)
        {
            var pdfReport = new PdfReport
            {
                Name = ExperimentName,
                DocumentName = ExperimentName,

                ExperimentName = ExperimentName,
                ExperimentType = ExperimentType,
                InstrumentName = InstrumentName,
                InstrumentType = InstrumentType,
                RunDate = Date,

                RunDateHeader = DateHeader,
                ExperimentNameHeader = ExperimentNameHeader,
                InstrumentNameHeader = InstrumentNameHeader,
                InstrumentTypeHeader = InstrumentTypeHeader,

                IsExperimentNameVisible = IsShowExperimentName && showHeaderFooter,
                IsExperimentTypeVisible = IsShowExperimentType && showHeaderFooter,
                IsPageNumberVisible = IsShowPageNumber && showHeaderFooter,
                IsRunDateVisible = IsShowRunDate && showHeaderFooter,
                IsInstrumentNameVisible = IsShowInstrumentName && showHeaderFooter,
                IsInstrumentTypeVisible = IsShowInstrumentType && showHeaderFooter,

            };

            if (ApplicationConfigurations.InComplianceMode)
            {
                pdfReport.DatabaseHost = DatabaseHost;
                pdfReport.DatabaseHostHeader = DatabaseHostHeader;
                pdfReport.IsDatabaseHostVisible = IsShowDatabaseHost && showHeaderFooter;
            }
            else
            {
                pdfReport.DatabaseHost = string.Empty;
                pdfReport.DatabaseHostHeader = string.Empty;
                pdfReport.IsDatabaseHostVisible = false;
            }

            pdfReport.ShowHeaderFooterForFirstSlide = true;

            pdfReport.HeaderSection.Visible = showHeaderFooter;

            pdfReport.FooterSection.Visible = showHeaderFooter;

            pdfReport.IsESignatureVisible = IsShowESignature;
            pdfReport.ESignature = ESignature;


            // For example, page 2 of a 5-page total gives the localized "Page" and "Of" words
            // around 2 and 5. A total reported late leaves earlier pages with the old figure.
            pdfReport.PageNumber = $"{LocalizationManager.Page} {pageNumber} {LocalizationManager.Of} {m_imagesCount}";

            if (IsShowESignature)
            {
                // the only scenario it might be invisible is showHeaderFooter is false as per current logic
                pdfReport.FooterSection.Visible = true;
            }

            return pdfReport;
        }

        /// <summary>
        /// Builds a report bound to the data table. Each column gets one header text box and one
        /// detail text box, placed side by side. Every column is as wide as its widest measured
        /// text plus 20 px. Detail rows with an even row number get an AliceBlue background, and
        /// the report width is the sum of the column widths.
        /// </summary>
        private Telerik.Reporting.Report GetReportWithTable(DataTable dataTable)
        {
            var report = new Telerik.Reporting.Report();
            // Link datasource
            report.DataSource = dataTable;

            var cols_Count = dataTable.Columns.Count;

            Unit textboxLocationX = Unit.Inch(0);
            Unit textboxLocationY = Unit.Inch(0);
            var defaultSize = new SizeU(Unit.Cm(2), Unit.Inch(0.2));

            ReportItemBase[] headerItems = new ReportItem[cols_Count];
            ReportItemBase[] detailsItems = new ReportItem[cols_Count];

            for (int col_i = 0; col_i < cols_Count; col_i++)
            {
                var column_name = dataTable.Columns[col_i].ColumnName;
                var HeaderTextBox = CreateTxtHeader(column_name);
                HeaderTextBox.Location = new PointU(textboxLocationX, textboxLocationY);

                // The header text is measured with the same face and size used for the cells, so
                // header and cell widths compare directly.
                var textWidthPx = MeasureTextSize(column_name, new FontFamily(ARIAL_UNICODE_MS), FontStyles.Normal, FontWeights.Medium, default(FontStretch), 9.0).Width;
                for (int row_i = 0; row_i < dataTable.Rows.Count - 1; row_i++)
                {
                    var cell_content_str = dataTable.Rows[row_i][col_i].ToString();
                    var textwidth_in_one_cell = MeasureTextSize(cell_content_str, new FontFamily(ARIAL_UNICODE_MS), FontStyles.Normal, FontWeights.Medium, default(FontStretch), 9.0).Width;
                    if(textwidth_in_one_cell > textWidthPx)
                    {
                        // use that size
                        textWidthPx = textwidth_in_one_cell;
                    }
                }

                // The 20 px is padding. For example, widest text of 84 px gives a 104 px column,
                // and the next column starts at x 104.
                HeaderTextBox.Size = new SizeU(Unit.Pixel(textWidthPx+20), Unit.Pixel(20)); 
               
               HeaderTextBox.Style.Font.Name = ARIAL_UNICODE_MS;
                HeaderTextBox.Style.VerticalAlign = VerticalAlign.Middle;

                HeaderTextBox.Style.Font.Size = new Unit(9);
                headerItems[col_i] = HeaderTextBox;


                // Detail items
                var detailsTextBox = CreateTxtDetail(column_name);
                detailsTextBox.Location = new PointU(textboxLocationX, textboxLocationY);
                // Detail boxes copy the header size and x position, so each data column lines up
                // under its header.
                detailsTextBox.Size = HeaderTextBox.Size; 
               
                detailsTextBox.Style.Font.Name = ARIAL_UNICODE_MS;
                detailsTextBox.Style.VerticalAlign = VerticalAlign.Middle;

                detailsTextBox.Style.Font.Size = new Unit(9);
                detailsItems[col_i] = detailsTextBox;

                // Moving x by each column's width gives the left-to-right layout. The final x is
                // the total report width set below.
                textboxLocationX += HeaderTextBox.Width;
            }

            // Create a band that is horizontal in order to contain the two textbox fields aka header band

            // header band
            var reportBand = new ReportHeaderSection();
            reportBand.Height = new Unit(30, UnitType.Pixel);
            reportBand.Style.BackgroundColor = Color.Gainsboro;
            reportBand.Items.AddRange(headerItems);

            // Details Band
            var detailsBand = new DetailSection();
            detailsBand.Height = new Unit(20, UnitType.Pixel);
            detailsBand.Items.AddRange(detailsItems);

            // The filter evaluates RowNumber() modulo 2 for each detail row. Rows where it equals
            // 0 take the AliceBlue background, which gives alternating row shading.
            var rule = new FormattingRule();
            rule.Filters.AddRange(
                new[]
                {
                    new Telerik.Reporting.Data.Filter(
                        "= RowNumber() % 2",
                        Telerik.Reporting.Data.FilterOperator.Equal,
                        "=0"
                        )
                }
                );
            rule.Style.BackgroundColor = Color.AliceBlue;
            detailsBand.ConditionalFormatting.AddRange(new[] { rule });

            report.Items.Add(reportBand);
            report.Items.Add(detailsBand);
            report.Width = textboxLocationX;

            return report;
        }

        /// <summary>
        /// Measures text with WPF FormattedText, using the current culture and left-to-right flow.
        /// It returns width and height in WPF device-independent units.
        /// </summary>
        private static System.Windows.Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                fontSize,
                Brushes.Black);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// The header shows the column name as literal text.
        /// </summary>
        private TextBox CreateTxtHeader(string FieldName)
        {
            var txt = new TextBox
            {
                Value = FieldName
            };

            return txt;
        }

        /// <summary>
        /// The detail value is a Telerik field expression of the form =[Name], so each row shows
        /// that column's value from the bound table.
        /// </summary>
        private TextBox CreateTxtDetail(string FieldName)
        {
            return new TextBox
            {
                Value = "=[" + FieldName + "]"
            };
        }


        /// <summary>
        /// Renders the whole book to PDF bytes, writes them to FileSavePath, publishes the
        /// experiment key and path, and opens the file. The finally block ends the run whether or
        /// not rendering succeeds: images and the book are disposed, the lists are cleared, the
        /// gate is closed, and the page data is released.
        /// </summary>
        private void GeneratePdfReportFile()
        {
            var reportProcessor = new Telerik.Reporting.Processing.ReportProcessor();
            m_reportBook.DocumentName = ExperimentName;
            try
            {
                var deviceInfo = new Hashtable();
                // The "PDF" string selects the Telerik PDF rendering extension. An empty device
                // info table leaves the rendering settings at their defaults.
                var result = reportProcessor.RenderReport("PDF", m_reportBook, deviceInfo);
                using (var fs = new FileStream(FileSavePath, FileMode.Create))
                {
                    fs.Write(result.DocumentBytes, 0, result.DocumentBytes.Length);
                }

                EventAggregator.GetEvent<PdfReportGeneratedEvent>().Publish(new KeyValuePair<string, string>(ExperimentKey, FileSavePath));

                // The file is opened only if it is actually on disk at the saved path.
                if (FileSavePath != null && File.Exists(FileSavePath))
                {
                    OpenFileWithDefaultApplication(FileSavePath);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                throw new UnauthorizedAccessException(e.Message);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new DirectoryNotFoundException(FileSavePath, e);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                // Images are disposed only here, after rendering, because the picture boxes in the
                // book reference them until then.
                foreach (var image in m_imageToExport)
                {
                    image.Dispose();
                }

                m_reportBook.Dispose();
                m_reportBook = null;

                m_ListOfSlidesWithoutHeaderFooter.Clear();
                m_imageToExport.Clear();
                m_isPdfCreated = false;

                CleanupReportPageData();
            }
        }

        /// <summary>
        /// Creates the single-line analysis settings box: 30 px high, 12-size Arial Unicode MS,
        /// centred. The caller sets its width and position.
        /// </summary>
        private static TextBox GetTextBoxImageAnalysisSettings(string text)
        {
            // Create a text Box for the analysis settings
            var textBox = new TextBox();

            textBox.Height = new Unit(30, UnitType.Pixel);
            textBox.Style.Font.Name = ARIAL_UNICODE_MS;
            textBox.Style.VerticalAlign = VerticalAlign.Middle;

            textBox.Style.Font.Size = new Unit(12);

            textBox.Style.TextAlign = HorizontalAlign.Center;

            textBox.Value = text;

            return textBox;
        }

        /// <summary>
        /// Same style as the analysis box, but 100 px high to hold the thermal profile notes.
        /// </summary>
        private static TextBox GetThermalProfileTextBox(string text)
        {
            var textBox = new TextBox();

            textBox.Height = new Unit(100, UnitType.Pixel);
            textBox.Style.Font.Name = ARIAL_UNICODE_MS;
            textBox.Style.VerticalAlign = VerticalAlign.Middle;

            textBox.Style.Font.Size = new Unit(12);

            textBox.Style.TextAlign = HorizontalAlign.Center;

            textBox.Value = text;

            return textBox;
        }

        /// <summary>
        /// Page title style used by the text, table and plot pages: 30 px high, 16-size, italic,
        /// underlined and centred. Callers subtract this height when reserving space.
        /// </summary>
        private static TextBox GetTextBoxImageTitle(string text)
        {
            // Check if there is a textual title
            var title = new TextBox();
            title.Height = new Unit(30, UnitType.Pixel);
            title.Style.Font.Name = ARIAL_UNICODE_MS;
            title.Style.VerticalAlign = VerticalAlign.Middle;

            title.Style.Font.Size = new Unit(16);
            title.Style.Font.Italic = true;
            title.Style.Font.Underline = true;
            title.Style.TextAlign = HorizontalAlign.Center;

            title.Value = text;
            return title;
        }

        #endregion

        #region calculations

        /// <summary>
        /// Scales content by the smaller of the width and height ratios, so it fits inside the
        /// container without distortion. For example, 800x600 in 400x400 gives ratios of 0.5 and
        /// 0.667. Using 0.5 yields 400x300, and each side is rounded to a whole number.
        /// </summary>
        private static SizeF CalculateResizeToFit(SizeF contentSize, SizeF containerSize)
        {
            var ratioX = (double)containerSize.Width / (double)contentSize.Width;
            var ratioY = (double)containerSize.Height / (double)contentSize.Height;
            var ratio = System.Math.Min(ratioX, ratioY);

            return new SizeF(
                width: (int)System.Math.Round(contentSize.Width * ratio),
                height: (int)System.Math.Round(contentSize.Height * ratio)
                );
        }

        #endregion

        /// <summary>
        /// Opens the file with its registered application when its extension is registered.
        /// Otherwise it shows the Windows "Open With" dialog through rundll32. If the shell cannot
        /// start or cannot find the file, a modal error box owned by the main window is shown
        /// instead of throwing.
        /// </summary>
        private static void OpenFileWithDefaultApplication(string fileName)
        {
            try
            {
                // open the file with the default externl application
                if (IsFileExtensionAssociated(Path.GetExtension(fileName)))
                {
                    System.Diagnostics.Process.Start(fileName);
                }
                else
                {
                    System.Diagnostics.Process.Start("rundll32.exe", $"shell32.dll,OpenAs_RunDLL {fileName}");
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                var messageBox = new MessageBoxCustom(
                    LocalizationManager.FailedToOpenPDFFile,
                    LocalizationManager.GetLocalizedString("Error"),
                    MessageBoxCustomButton.OK,
                    MessageBoxCustomIcon.Error);
                messageBox.Dialog.Owner = Application.Current.MainWindow;
                messageBox.ShowDialog();
            }
            catch (FileNotFoundException)
            {
                var messageBox = new MessageBoxCustom(
                    string.Format(LocalizationManager.GetLocalizedString("FileNotFoundError"), fileName),
                    LocalizationManager.GetLocalizedString("Error"),
                    MessageBoxCustomButton.OK,
                    MessageBoxCustomIcon.Error);
                messageBox.Dialog.Owner = Application.Current.MainWindow;
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Checks if the specified <paramref name="extension"/> is linked to an application in the Windows Registry.
        /// </summary>
        /// <param name="extension">File extension to be checked</param>
        /// <returns><see langword="true"/> if an extension is linked to any application, <see langword="false"/> if not</returns>
        public static bool IsFileExtensionAssociated(string extension)
        {

            // Only the presence of the extension key under HKEY_CLASSES_ROOT is checked, not
            // whether it names a working handler.
            return !(Registry.ClassesRoot.OpenSubKey(extension, false) == null);

        }

        /// <summary>
        /// Disposes every data item of each tracked page and empties its collection, then forgets
        /// the pages. It is called both at run start and after rendering, so data from a run that
        /// never rendered is still released.
        /// </summary>
        private void CleanupReportPageData()
        {
            foreach (var reportPage in m_reportPageToDispose)
            {
                if (reportPage != null && reportPage.ReportDataCollection != null)
                {
                    foreach (var data in reportPage.ReportDataCollection)
                    {
                        data.Dispose();
                    }

                    reportPage.ReportDataCollection.Clear();
                }
            }

            m_reportPageToDispose?.Clear();
        }
    }
}
