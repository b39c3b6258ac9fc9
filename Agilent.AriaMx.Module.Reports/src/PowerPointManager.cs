/*
 * Drives PowerPoint through COM interop to build a presentation slide by slide. CreateNewInstance
 * must run first; until then both SendToSlide overloads return without doing anything. Each
 * SendToSlide call lays out one slide through AddSlide, AddImage, AddText and AddTable, then
 * counts itself in ItemReceived. ReportImageQuantity sets how many items to expect, and when that
 * many have arrived the PowerPoint window is activated. The consolidated slide and the three
 * counters are state shared across calls, and images reach PowerPoint through temporary PNG files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing.Imaging;
using System.IO;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// Builds a PowerPoint presentation from report pages and plot images: one slide per page or
    /// image (images marked for it share one consolidated slide), with the header, footer and page
    /// number the settings ask for. MEF shares one instance, so the importer that sets the header
    /// and the one that sends the slides work on the same presentation.
    /// </summary>
    [Export(typeof(IPowerPoint))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PowerPointManager : IPowerPoint
    {
        #region Constants

        private const string POWERPOINT_PROG_ID = "PowerPoint.Application";
        /// <summary>
        /// Layout sizes in points, the unit of PageSetup and of shape positions. The content area
        /// runs from 70 points down to 30 points above the slide's bottom edge.
        /// </summary>
        private const float MARGIN = 20f;
        private const float HEADER_HEIGHT = 40f;
        private const float FOOTER_HEIGHT = 30f;
        private const float TITLE_HEIGHT = 30f;
        /// <summary>
        /// Share of the content width given to a legend image, which is the right quarter.
        /// </summary>
        private const float LEGEND_WIDTH_RATIO = 0.25f;

        #endregion

        #region Members

        private PowerPoint._Application m_application;
        private PowerPoint.Presentation m_presentation;
        /// <summary>
        /// Created by the first consolidated image to arrive and cleared by CreateNewInstance;
        /// every later consolidated image is placed on it.
        /// </summary>
        private PowerPoint.Slide m_consolidatedSlide;
        /// <summary>
        /// Expected item counts add up across ReportImageQuantity calls and are cleared only by
        /// ResetImageAmount, not by CreateNewInstance.
        /// </summary>
        private int m_imagesCount;
        private int m_consolidatedImagesCount;
        private int m_receivedCount;

        #endregion

        #region Properties

        public bool AddConsolidatedSlide { get; set; }
        public string Title { get; set; }
        public string ExperimentType { get; set; }
        public string ESignature { get; set; }
        public string Date { get; set; }
        public string InstrumentName { get; set; }
        public string InstrumentType { get; set; }
        public string DatabaseHost { get; set; }
        public bool ShowPageNumber { get; set; }
        public TemplateOption SlideTemplate { get; set; }
        public bool IsShowHeaderLine { get; set; }
        /// <summary>
        /// Holds zero-based slide positions, which is why AddSlide compares against slideIndex - 1.
        /// </summary>
        public List<int> ListOfSlidesWithoutHeaderFooter { get; set; }
        public TemplateOption ConsolidatedSlideTemplate { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts PowerPoint, shown, with a new presentation.
        /// </summary>
        public void CreateNewInstance()
        {
            // Because throwOnError is true, this throws if PowerPoint is not registered instead of
            // returning null.
            m_application = (PowerPoint._Application)Activator.CreateInstance(Type.GetTypeFromProgID(POWERPOINT_PROG_ID, true));
            m_application.Visible = MsoTriState.msoTrue;
            m_presentation = m_application.Presentations.Add(MsoTriState.msoTrue);
            m_consolidatedSlide = null;
            // Only the received count is reset here; the expected counts stay as
            // ReportImageQuantity left them.
            m_receivedCount = 0;
        }

        /// <summary>
        /// Adds an image on a slide of its own, or on the consolidated slide when it is marked for it.
        /// </summary>
        public void SendToSlide(ImageData imageData)
        {
            // These early returns skip ItemReceived, so the calls they reject are not counted
            // toward activation.
            if (m_presentation == null || imageData == null || imageData.Image == null)
            {
                return;
            }
            if (AddConsolidatedSlide && imageData.AddedInConsolidatedSlide)
            {
                if (m_consolidatedSlide == null)
                {
                    // The consolidated slide takes the title of whichever marked image arrives
                    // first.
                    m_consolidatedSlide = AddSlide(imageData.Title);
                }
                // Two images a row, in the order of their index.
                int slot = System.Math.Max(imageData.ConsolidatedSlideImageIndex, 1) - 1;
                // Rows come from the reported consolidated count, raised if this image's slot
                // needs more, and are never below 1. For example, 3 expected images give (3 + 1) /
                // 2 = 2 rows, but index 5 (slot 4) forces 3 rows.
                int rows = System.Math.Max((m_consolidatedImagesCount + 1) / 2, (slot / 2) + 1);
                float width = (SlideWidth - (2 * MARGIN)) / 2;
                float height = (ContentBottom - ContentTop) / rows;
                // Slot 3 lands in column 1 (the right half) of row 1, so left = MARGIN + width and
                // top = ContentTop + height.
                AddImage(m_consolidatedSlide, imageData.Image, MARGIN + ((slot % 2) * width), ContentTop + ((slot / 2) * height), width, height);
            }
            else
            {
                // This path is used when consolidation is off or the image is not marked for it;
                // the image gets the whole content area.
                PowerPoint.Slide slide = AddSlide(imageData.Title);
                AddImage(slide, imageData.Image, MARGIN, ContentTop, SlideWidth - (2 * MARGIN), ContentBottom - ContentTop);
            }
            ItemReceived();
        }

        /// <summary>
        /// Adds a report page on a slide of its own: its plot and legend images, its tables and its texts.
        /// </summary>
        public void SendToSlide(ReportPageData reportPageData)
        {
            if (m_presentation == null || reportPageData == null)
            {
                return;
            }
            PowerPoint.Slide slide = AddSlide(reportPageData.Title);
            float width = SlideWidth - (2 * MARGIN);
            float top = ContentTop;
            float height = ContentBottom - top;
            // These flags scan the whole collection before anything is placed, so the split
            // between plot, legend and text does not depend on item order.
            bool hasLegend = reportPageData.ReportDataCollection.Exists(data => data is ImageData && ((ImageData)data).IsLegend);
            bool hasText = reportPageData.ReportDataCollection.Exists(data => data is TextData);
            bool hasImage = reportPageData.ReportDataCollection.Exists(data => data is ImageData);
            // With images and text, the text takes the lower third of the slide.
            float imageHeight = hasText && hasImage ? height * 2 / 3 : height;
            foreach (ReportData data in reportPageData.ReportDataCollection)
            {
                ImageData imageData = data as ImageData;
                TextData textData = data as TextData;
                TableData tableData = data as TableData;
                if (imageData != null && imageData.Image != null)
                {
                    if (imageData.IsLegend)
                    {
                        // With a content width of 680, the legend box starts at MARGIN + 510 and
                        // is 170 wide.
                        AddImage(slide, imageData.Image, MARGIN + (width * (1 - LEGEND_WIDTH_RATIO)), top, width * LEGEND_WIDTH_RATIO, imageHeight);
                    }
                    else
                    {
                        AddImage(slide, imageData.Image, MARGIN, top, hasLegend ? width * (1 - LEGEND_WIDTH_RATIO) : width, imageHeight);
                    }
                }
                else if (textData != null)
                {
                    // Text starts below the image band whenever the page has any image, and runs
                    // down to the footer.
                    float textTop = hasImage ? top + imageHeight : top;
                    AddText(slide, textData.TextValue, MARGIN, textTop, width, ContentBottom - textTop, PowerPoint.PpParagraphAlignment.ppAlignLeft);
                }
                else if (tableData != null && tableData.DataTable != null && tableData.DataTable.Columns.Count > 0)
                {
                    // Tables with no columns are skipped. Each table moves top down by an estimate
                    // of 20 points per row plus one for the header, so 3 rows move it 80 points.
                    // Items later in the collection start lower by that amount.
                    AddTable(slide, tableData, MARGIN, top, width);
                    top += (tableData.DataTable.Rows.Count + 1) * 20f;
                }
            }
            // A page counts as one received item, whatever it contains.
            ItemReceived();
        }

        /// <summary>
        /// Adds to the number of slides or images expected before the presentation is brought forward.
        /// </summary>
        public void ReportImageQuantity(int quantity, bool addedInConsolidatedSlide)
        {
            // Consolidated images are counted in both totals. The total drives activation, and the
            // consolidated count sizes the grid.
            m_imagesCount += quantity;
            if (addedInConsolidatedSlide)
            {
                m_consolidatedImagesCount += quantity;
            }
        }

        /// <summary>
        /// The received count is left alone here; CreateNewInstance resets it.
        /// </summary>
        public void ResetImageAmount()
        {
            m_imagesCount = 0;
            m_consolidatedImagesCount = 0;
        }

        #endregion

        #region Private Methods

        private float SlideWidth
        {
            get { return m_presentation.PageSetup.SlideWidth; }
        }

        private float SlideHeight
        {
            get { return m_presentation.PageSetup.SlideHeight; }
        }

        /// <summary>
        /// This is the header band plus the title row, 70 points from the top.
        /// </summary>
        private float ContentTop
        {
            get { return HEADER_HEIGHT + TITLE_HEIGHT; }
        }

        private float ContentBottom
        {
            // The content area ends above the footer band, so on a 540-point slide it ends at 510.
            get { return SlideHeight - FOOTER_HEIGHT; }
        }

        /// <summary>
        /// Brings the presentation forward once every expected slide or image has arrived.
        /// </summary>
        private void ItemReceived()
        {
            m_receivedCount++;
            // Activation needs an exact match. Extra items beyond the expected count do not
            // trigger it again, and when nothing was reported the count of at least 1 never
            // matches 0.
            if (m_receivedCount == m_imagesCount)
            {
                m_application.Activate();
            }
        }

        /// <summary>
        /// Adds a blank slide at the end with its title and, unless the slide is listed without
        /// them, the header, the footer and the page number.
        /// </summary>
        private PowerPoint.Slide AddSlide(string title)
        {
            PowerPoint.Slides slides = m_presentation.Slides;
            // The new slide goes last, and its one-based index is also the page number it prints.
            int slideIndex = slides.Count + 1;
            PowerPoint.Slide slide = slides.Add(slideIndex, PowerPoint.PpSlideLayout.ppLayoutBlank);
            float width = SlideWidth - (2 * MARGIN);
            // A null list means every slide gets a header and footer. The title below is added
            // either way.
            if (ListOfSlidesWithoutHeaderFooter == null || !ListOfSlidesWithoutHeaderFooter.Contains(slideIndex - 1))
            {
                // The header needs both the flag and a template other than WithoutHeaderLine.
                if (IsShowHeaderLine && SlideTemplate != TemplateOption.WithoutHeaderLine)
                {
                    // The report Title fills the left half of the header and the Date the right
                    // half, with a rule drawn at HEADER_HEIGHT.
                    AddText(slide, Title, MARGIN, MARGIN / 2, width / 2, HEADER_HEIGHT - MARGIN, PowerPoint.PpParagraphAlignment.ppAlignLeft);
                    AddText(slide, Date, MARGIN + (width / 2), MARGIN / 2, width / 2, HEADER_HEIGHT - MARGIN, PowerPoint.PpParagraphAlignment.ppAlignRight);
                    slide.Shapes.AddLine(MARGIN, HEADER_HEIGHT, SlideWidth - MARGIN, HEADER_HEIGHT).Line.Weight = 1f;
                }
                // Only non-empty parts are joined, three spaces apart. If all parts are empty, the
                // result is an empty string and AddText adds no footer box.
                string footer = string.Join("   ", new List<string> { ExperimentType, InstrumentName, InstrumentType, DatabaseHost, ESignature }.FindAll(text => !string.IsNullOrEmpty(text)));
                AddText(slide, footer, MARGIN, SlideHeight - FOOTER_HEIGHT, width * 0.85f, FOOTER_HEIGHT, PowerPoint.PpParagraphAlignment.ppAlignLeft);
                if (ShowPageNumber)
                {
                    // The page number sits in the right 15% of the footer band, beside the footer
                    // text's 85%.
                    AddText(slide, slideIndex.ToString(), MARGIN + (width * 0.85f), SlideHeight - FOOTER_HEIGHT, width * 0.15f, FOOTER_HEIGHT, PowerPoint.PpParagraphAlignment.ppAlignRight);
                }
            }
            AddText(slide, title, MARGIN, HEADER_HEIGHT, width, TITLE_HEIGHT, PowerPoint.PpParagraphAlignment.ppAlignCenter);
            return slide;
        }

        private static void AddText(PowerPoint.Slide slide, string text, float left, float top, float width, float height, PowerPoint.PpParagraphAlignment alignment)
        {
            // Null or empty text creates no shape at all.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            PowerPoint.TextRange textRange = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, left, top, width, height).TextFrame.TextRange;
            textRange.Text = text;
            textRange.ParagraphFormat.Alignment = alignment;
        }

        /// <summary>
        /// Places the image in the box, as large as it fits with its aspect ratio kept, centred.
        /// </summary>
        private static void AddImage(PowerPoint.Slide slide, System.Drawing.Image image, float left, float top, float width, float height)
        {
            // Fit example: a 680 × 400 box and a 1000 × 500 image give scale min(0.68, 0.8) =
            // 0.68, so the picture is 680 × 340 and shifted down 30 points to centre it.
            float scale = System.Math.Min(width / image.Width, height / image.Height);
            float imageWidth = image.Width * scale;
            float imageHeight = image.Height * scale;
            // AddPicture takes a file path, so the image goes through a uniquely named temporary
            // PNG. It is embedded (LinkToFile false, SaveWithDocument true) and then deleted in
            // finally, even when insertion throws.
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
            try
            {
                image.Save(fileName, ImageFormat.Png);
                slide.Shapes.AddPicture(fileName, MsoTriState.msoFalse, MsoTriState.msoTrue,
                    left + ((width - imageWidth) / 2), top + ((height - imageHeight) / 2), imageWidth, imageHeight);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Adds the table with a header row of its column names.
        /// </summary>
        private static void AddTable(PowerPoint.Slide slide, TableData tableData, float left, float top, float width)
        {
            System.Data.DataTable dataTable = tableData.DataTable;
            // One extra row holds the column names. Table cells are one-based, so data row r goes
            // to table row r + 2, and the height is left to PowerPoint.
            PowerPoint.Table table = slide.Shapes.AddTable(dataTable.Rows.Count + 1, dataTable.Columns.Count, left, top, width).Table;
            for (int column = 0; column < dataTable.Columns.Count; column++)
            {
                table.Cell(1, column + 1).Shape.TextFrame.TextRange.Text = dataTable.Columns[column].ColumnName;
                for (int row = 0; row < dataTable.Rows.Count; row++)
                {
                    // Convert.ToString turns DBNull into an empty string, so missing values show
                    // as blank cells.
                    table.Cell(row + 2, column + 1).Shape.TextFrame.TextRange.Text = Convert.ToString(dataTable.Rows[row][column]);
                }
            }
        }

        #endregion
    }
}
