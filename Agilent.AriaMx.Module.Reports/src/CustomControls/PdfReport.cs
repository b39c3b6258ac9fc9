/*
 * Builds a landscape Telerik report page with a header of up to six caption and value rows, a
 * detail section whose only item is Panel, and a footer with a page number and an optional
 * signature. The constructor calls InitializeComponent to create and style every item, then
 * replaces the designer captions with localized ones. Most text properties read and write item
 * values directly. The visibility properties toggle row panels and call AdjustHeaderLocations,
 * which restacks the visible rows and resizes the header. ShowHeaderFooterForFirstSlide and
 * PageNumber both write the page number expression, so whichever is assigned last takes effect.
 */
using System;
using System.Drawing;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Agilent.AriaMx.Infrastructure;


namespace Agilent.AriaMx.Module.Reports.CustomControls
{
    /// <summary>
    /// Landscape report page with experiment and instrument header and page number footer.
    /// </summary>
    public class PdfReport : Telerik.Reporting.Report
    {
        /// <summary>
        /// Sections and value boxes are public fields, so callers can change them directly without
        /// going through the properties, and the header layout does not run then.
        /// </summary>
        public Telerik.Reporting.PageHeaderSection HeaderSection;
        public Telerik.Reporting.DetailSection Detail;
        public Telerik.Reporting.PageFooterSection FooterSection;
        /// <summary>
        /// Holds a Telerik expression string rather than a number. ShowHeaderFooterForFirstSlide
        /// and PageNumber both overwrite it.
        /// </summary>
        private Telerik.Reporting.TextBox tbxPageNumber;
        public Telerik.Reporting.HtmlTextBox tbxInstrumentName;
        public Telerik.Reporting.HtmlTextBox tbxInstrumentType;
        public Telerik.Reporting.HtmlTextBox tbxDatabaseHost;
        public Telerik.Reporting.HtmlTextBox tbxExperimentName;
        private Telerik.Reporting.HtmlTextBox tbxRunDate;
        /// <summary>
        /// The only item in the detail section, sized to the report width of 768 px.
        /// </summary>
        public Telerik.Reporting.Panel Panel;
        private Telerik.Reporting.Shape topLine;
        public Telerik.Reporting.HtmlTextBox lblInstrumentName;
        public Telerik.Reporting.HtmlTextBox lblInstrumentType;
        public Telerik.Reporting.HtmlTextBox lblDatabaseHost;
        public Telerik.Reporting.HtmlTextBox lblExperimentName;
        public Telerik.Reporting.HtmlTextBox lblRunDate;
        /// <summary>
        /// Each row panel holds a caption and its value box. AdjustHeaderLocations moves whole
        /// panels, so a caption and its value always move together.
        /// </summary>
        private Telerik.Reporting.Panel pnlInstrumentName;
        private Telerik.Reporting.Panel pnlInstrumentType;
        private Telerik.Reporting.Panel pnlDatabaseHost;
        private Telerik.Reporting.Panel pnlExperimentName;
        private Telerik.Reporting.Panel pnlRunDate;
        private Telerik.Reporting.Panel pnlExperimentType;
        private Telerik.Reporting.HtmlTextBox tbxExperimentType;
        public Telerik.Reporting.HtmlTextBox lblExperimentType;
        /// <summary>
        /// Unlike the header rows, this item has no backing flag. Its own Visible state is the
        /// value that IsESignatureVisible reads and writes.
        /// </summary>
        private Telerik.Reporting.TextBox tbxESignature;

        /// <summary>
        /// All row flags start true, so every header row takes a slot in the layout until a caller
        /// hides it.
        /// </summary>
        private bool m_isExperimentNameVisible = true;
        private bool m_isRunDateVisible = true;
        private bool m_isExperimentTypeVisible = true;
        private bool m_isPageNumberVisible  = true;
        /// <summary>
        /// Defaults to false, which matches the designer settings of PrintOnFirstPage false and "=
        /// PageNumber-1".
        /// </summary>
        private bool m_showHeaderFooterForFirstSlide;
        private bool m_isInstrumentNameVisible = true;
        private bool m_isInstrumentTypeVisible = true;
        private bool m_isDatabaseHostVisible = true;

        public PdfReport()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();

            // These runs after InitializeComponent, so the localized captions replace the designer
            // literals such as "Experiment Name:".
            lblExperimentName.Value = Localization.LocalizationManager.ExperimentNameColon;
            lblExperimentType.Value = Localization.LocalizationManager.ExperimentTypeColon;
            lblRunDate.Value = Localization.LocalizationManager.RunDateColon;
            lblInstrumentName.Value = Localization.LocalizationManager.InstrumentNameColon;
            lblInstrumentType.Value = Localization.LocalizationManager.InstrumentTypeColon;
            // The database host label is filled only in compliance mode. InitializeComponent adds
            // the host label and box to their panel only in the same mode.
            if (ApplicationConfigurations.InComplianceMode)
                lblDatabaseHost.Value = Localization.LocalizationManager.DatabaseHostColon;
            else
                lblDatabaseHost.Value = null;
        }

        /// <summary>
        /// Each visibility setter shows or hides the row's panel and then re-runs the header
        /// layout. Setting several in a row lays out the header once per call, and the last call
        /// wins.
        /// </summary>
        public bool IsExperimentNameVisible
        {
            get { return m_isExperimentNameVisible; }
            set
            {
                // The flag is stored first because AdjustHeaderLocations reads the flags through
                // the getters, not the panels' Visible state.
                m_isExperimentNameVisible = value;
                pnlExperimentName.Visible = IsExperimentNameVisible;
                AdjustHeaderLocations();
            }
        }

        /// <summary>
        /// Reads and writes the footer item directly with no backing field. The designer starts it
        /// hidden.
        /// </summary>
        public bool IsESignatureVisible
        {
            get { return tbxESignature.Visible; }
            set { tbxESignature.Visible = value; }
        }

        public bool IsRunDateVisible
        {
            get { return m_isRunDateVisible; }
            set
            {
                m_isRunDateVisible = value;
                pnlRunDate.Visible = IsRunDateVisible;
                AdjustHeaderLocations();
            }
        }

        public bool IsExperimentTypeVisible
        {
            get { return m_isExperimentTypeVisible; }
            set
            {
                m_isExperimentTypeVisible = value;
                pnlExperimentType.Visible = IsExperimentTypeVisible;
                AdjustHeaderLocations();
            }
        }
        
        /// <summary>
        /// Only the footer page number is affected. The header layout and its height do not change.
        /// </summary>
        public bool IsPageNumberVisible
        {
            get { return m_isPageNumberVisible; }
            // Unlike the header setters, this one does not call AdjustHeaderLocations.
            set { m_isPageNumberVisible = value; 
                tbxPageNumber.Visible = IsPageNumberVisible;
            }
        }

        public bool IsDatabaseHostVisible
        {
            get { return m_isDatabaseHostVisible; }
            set
            {
                m_isDatabaseHostVisible = value;
                pnlDatabaseHost.Visible = IsDatabaseHostVisible;
                AdjustHeaderLocations();
            }
        }

        public bool IsInstrumentNameVisible
        {
            get { return m_isInstrumentNameVisible; }
            set
            {
                m_isInstrumentNameVisible = value;
                pnlInstrumentName.Visible = IsInstrumentNameVisible;
                AdjustHeaderLocations();
            }
        }

        public bool IsInstrumentTypeVisible
        {
            get { return m_isInstrumentTypeVisible; }
            set
            {
                m_isInstrumentTypeVisible = value;
                pnlInstrumentType.Visible = IsInstrumentTypeVisible;
                AdjustHeaderLocations();
            }
        }

        /// <summary>
        /// When false, the header and footer are left off the first page and the page number counts
        /// from the second page. So the second printed page shows 1.
        /// </summary>
        public bool ShowHeaderFooterForFirstSlide
        {
            get { return m_showHeaderFooterForFirstSlide; }
            set
            {
                m_showHeaderFooterForFirstSlide = value;
                // Both sections follow the same flag, so the first page never has only a header or
                // only a footer. With PageNumberingStyle set to ResetNumberingAndCount, numbering
                // restarts for each report.
                HeaderSection.PrintOnFirstPage = m_showHeaderFooterForFirstSlide;
                FooterSection.PrintOnFirstPage = m_showHeaderFooterForFirstSlide;

                // Replaces any value set through PageNumber. If a custom PageNumber is set before
                // this property, it is lost.
                if (m_showHeaderFooterForFirstSlide)
                    tbxPageNumber.Value = "= PageNumber";
                else
                    tbxPageNumber.Value = "= PageNumber-1";
            }
        }

        /// <summary>
        /// The value goes into an HtmlTextBox, so any markup in it is rendered rather than printed
        /// literally.
        /// </summary>
        public string ExperimentName
        {
            set
            {
                tbxExperimentName.Value = value;
            }

            get { return tbxExperimentName.Value; }
        }
        /// <summary>
        /// Prints only while IsESignatureVisible is true. The text box starts hidden with an empty
        /// value.
        /// </summary>
        public string ESignature
        {
            set { tbxESignature.Value = value; }
            get { return tbxESignature.Value; }
        }
        /// <summary>
        /// Takes an already formatted string, and the value is printed as given.
        /// </summary>
        public string RunDate
        {
            set
            {
                tbxRunDate.Value = value;
            }

            get { return tbxRunDate.Value; }
        }

        /// <summary>
        /// Prints only in compliance mode, because the value box is added to its panel only there.
        /// Outside that mode, the value can be stored but does not appear.
        /// </summary>
        public string DatabaseHost
        {
            get { return tbxDatabaseHost.Value; }
            set { tbxDatabaseHost.Value = value; }
        }

        public string InstrumentName
        {
            get { return tbxInstrumentName.Value; }
            set { tbxInstrumentName.Value = value; }
        }

        public string InstrumentType
        {
            get { return tbxInstrumentType.Value; }
            set { tbxInstrumentType.Value = value; }
        }

        /// <summary>
        /// Overrides the localized caption set in the constructor. Assign it after construction.
        /// </summary>
        public string RunDateHeader
        {
            set { lblRunDate.Value = value; }
            get { return lblRunDate.Value; }
        }
      

        /// <summary>
        /// Like RunDateHeader, an assignment made before the constructor finishes would be replaced
        /// by the localized caption.
        /// </summary>
        public string ExperimentNameHeader
        {
            set { lblExperimentName.Value = value; }
            get { return lblExperimentName.Value; }
        }

        /// <summary>
        /// Setting this outside compliance mode gives the label a value, but the label is never
        /// added to its panel there.
        /// </summary>
        public string DatabaseHostHeader
        {
            set { lblDatabaseHost.Value = value; }
            get { return lblDatabaseHost.Value; }
        }

        public string InstrumentNameHeader
        {
            set { lblInstrumentName.Value = value; }
            get { return lblInstrumentName.Value; }
        }

        /// <summary>
        /// Replaces the localized caption set in the constructor for the instrument type row.
        /// </summary>
        public string InstrumentTypeHeader
        {
            set { lblInstrumentType.Value = value; }
            get { return lblInstrumentType.Value; }
        }

        /// <summary>
        /// Assigning here overwrites the expression chosen by ShowHeaderFooterForFirstSlide. A
        /// plain string prints literally on every page.
        /// </summary>
        public string PageNumber
        {
            set { tbxPageNumber.Value = value; }
            get { return tbxPageNumber.Value; }
        }

        /// <summary>
        /// The caption for this row comes from lblExperimentType, which has no header property here
        /// and is reached through the public field.
        /// </summary>
        public string ExperimentType
        {
            set { tbxExperimentType.Value = value; }
            get { return tbxExperimentType.Value; }
        }

        /// <summary>
        /// Lays the header out as two stacked columns: instrument rows (name, type, database host)
        /// on the left from row1Pos and experiment rows (name, type, run date) on the right from
        /// row2Pos. Each visible row takes 0.2 in and hidden rows leave no gap.
        /// </summary>
        private void AdjustHeaderLocations()
        {
            // The separator line is hidden only when every header row is hidden. The positions
            // below are still computed, so the header keeps its minimum height of 0.3 in.
            topLine.Visible = IsInstrumentNameVisible || IsExperimentNameVisible || IsRunDateVisible || IsExperimentTypeVisible || IsDatabaseHostVisible || IsInstrumentTypeVisible;
            // Both columns start 0.1 in below the header top. With all three rows visible in a
            // column, it ends at 0.1 + 3 × 0.2 = 0.7 in.
            Unit row1Pos = new Unit(0.1, UnitType.Inch);
            Unit row2Pos = new Unit(0.1, UnitType.Inch);
            // The left column stacks rows in a fixed order: instrument name, then type, then
            // database host. Hiding one moves the rows below it up by 0.2 in.
            if (IsInstrumentNameVisible)
            {
                // Only visible panels get a new Top. A hidden panel keeps its previous position,
                // but it takes no slot.
                pnlInstrumentName.Top = row1Pos;
                // Reassigned because Add returns the sum. The cursor now points at the next free
                // slot.
                row1Pos = row1Pos.Add(Unit.Inch(0.2));
            }
            if (IsInstrumentTypeVisible)
            {
                pnlInstrumentType.Top = row1Pos;
                row1Pos = row1Pos.Add(Unit.Inch(0.2));
            }
            // Outside compliance mode pnlDatabaseHost holds no items but still takes a 0.2 in slot
            // while IsDatabaseHostVisible is true, which is the default.
            if (IsDatabaseHostVisible)
            {
                pnlDatabaseHost.Top = row1Pos;
                row1Pos = row1Pos.Add(Unit.Inch(0.2));
            }
            // The right column uses its own cursor, so it lines up with the left column from the
            // same 0.1 in start.
            if (IsExperimentNameVisible)
            {
                pnlExperimentName.Top = row2Pos;
                row2Pos = row2Pos.Add(Unit.Inch(0.2));
            }
            if (IsExperimentTypeVisible)
            {
                pnlExperimentType.Top = row2Pos;
                row2Pos = row2Pos.Add(Unit.Inch(0.2));
            }
            if (IsRunDateVisible)
            {
                pnlRunDate.Top = row2Pos;
                row2Pos = row2Pos.Add(Unit.Inch(0.2));
            }
            // The taller column decides where the line goes. The line sits 0.1 in below that
            // column and the header ends 0.1 in below the line. With all six rows visible, the
            // line is at 0.8 in and the height is 0.9 in. With only instrument name and experiment
            // name visible, they are 0.4 in and 0.5 in.
            if (row1Pos > row2Pos)
            {
                // Example: instrument name and type are visible and only the run date is shown on
                // the right, so row1Pos is 0.5 and row2Pos is 0.3. The line goes to 0.6 in and the
                // header to 0.7 in.
                row1Pos = row1Pos.Add(Unit.Inch(0.1));
                topLine.Top = row1Pos;
                HeaderSection.Height = row1Pos.Add(Unit.Inch(0.1));
            }
            else if (row2Pos > row1Pos)
            {
                // Example: only the three experiment rows are visible, so row2Pos is 0.7 and
                // row1Pos is 0.1. The line goes to 0.8 in and the header to 0.9 in.
                row2Pos = row2Pos.Add(Unit.Inch(0.1));
                topLine.Top = row2Pos;
                HeaderSection.Height = row2Pos.Add(Unit.Inch(0.1));
            }
            else
            {
                // Equal columns, including all rows hidden with both cursors at 0.1. In that case
                // the hidden line sits at 0.2 in and the header is 0.3 in tall.
                row1Pos = row1Pos.Add(Unit.Inch(0.1));
                topLine.Top = row1Pos;
                HeaderSection.Height = row1Pos.Add(Unit.Inch(0.1));
            }
        }

        /// <summary>
        /// Creates every item, sets its geometry and style, and attaches the items to their
        /// sections and to the report between BeginInit and EndInit. The header and footer start
        /// off the first page, the page number starts as "= PageNumber-1", and the signature starts
        /// hidden. The row panel positions set here are replaced only when a visibility setter runs
        /// AdjustHeaderLocations, which the constructor does not call. The page is a custom 7.5 by
        /// 10 in paper in landscape with 1 mm margins.
        /// </summary>
        private void InitializeComponent()
        {
            HeaderSection = new Telerik.Reporting.PageHeaderSection();
            topLine = new Telerik.Reporting.Shape();
            pnlInstrumentName = new Telerik.Reporting.Panel();
            pnlInstrumentType = new Telerik.Reporting.Panel();
            pnlDatabaseHost = new Telerik.Reporting.Panel();
            pnlExperimentName = new Telerik.Reporting.Panel();
            lblInstrumentName = new Telerik.Reporting.HtmlTextBox();
            lblInstrumentType = new Telerik.Reporting.HtmlTextBox();
            lblDatabaseHost = new Telerik.Reporting.HtmlTextBox();
            lblExperimentName = new Telerik.Reporting.HtmlTextBox();
            tbxInstrumentName = new Telerik.Reporting.HtmlTextBox();
            tbxInstrumentType = new Telerik.Reporting.HtmlTextBox();
            tbxDatabaseHost = new Telerik.Reporting.HtmlTextBox();
            tbxExperimentName = new Telerik.Reporting.HtmlTextBox();
            pnlRunDate = new Telerik.Reporting.Panel();
            tbxRunDate = new Telerik.Reporting.HtmlTextBox();
            lblRunDate = new Telerik.Reporting.HtmlTextBox();
            pnlExperimentType = new Telerik.Reporting.Panel();
            tbxExperimentType = new Telerik.Reporting.HtmlTextBox();
            lblExperimentType = new Telerik.Reporting.HtmlTextBox();
            Detail = new Telerik.Reporting.DetailSection();
            Panel = new Telerik.Reporting.Panel();
            FooterSection = new Telerik.Reporting.PageFooterSection();
            tbxPageNumber = new Telerik.Reporting.TextBox();
            tbxESignature = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            //
            // HeaderSection
            //
            HeaderSection.Height = Unit.Inch(0.8020833134651184);
            HeaderSection.Items.AddRange(new ReportItemBase[] { topLine, pnlInstrumentName, pnlInstrumentType, pnlDatabaseHost, pnlExperimentName, pnlRunDate, pnlExperimentType });
            HeaderSection.Name = "HeaderSection";
            HeaderSection.PrintOnFirstPage = false;
            HeaderSection.PrintOnLastPage = true;
            //
            // topLine
            //
            topLine.Anchoring = AnchoringStyles.Bottom;
            topLine.Location = new PointU(Unit.Inch(1D), Unit.Inch(0.75));
            topLine.Name = "topLine";
            topLine.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            topLine.Size = new SizeU(Unit.Pixel(768D), Unit.Mm(1.3229166269302368));
            topLine.Stretch = true;
            topLine.Style.Color = Color.DimGray;
            //
            // pnlDatabaseHost
            //
            if (ApplicationConfigurations.InComplianceMode)
            {
                pnlDatabaseHost.Items.AddRange(new ReportItemBase[] { lblDatabaseHost, tbxDatabaseHost });
                pnlDatabaseHost.Location = new PointU(Unit.Inch(1.0000001192092896), Unit.Inch(0.10000000894069672));
                pnlDatabaseHost.Name = "pnlDatabaseHost";
                pnlDatabaseHost.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.18753941357135773));
                lblDatabaseHost.Location = new PointU(Unit.Mm(0.0010012307902798057), Unit.Mm(0.0010012307902798057));
                lblDatabaseHost.Name = "lblDatabaseHost";
                lblDatabaseHost.Size = new SizeU(Unit.Mm(27.804704666137695), Unit.Mm(4.496917247772217));
                lblDatabaseHost.Style.Color = Color.DimGray;
                lblDatabaseHost.Style.Font.Bold = false;
                lblDatabaseHost.Style.Font.Name = "Arial Unicode MS";
                lblDatabaseHost.Style.Font.Size = Unit.Point(9D);
                lblDatabaseHost.Value = "DatabaseHost:";
                tbxDatabaseHost.Location = new PointU(Unit.Mm(29.610000610351562), Unit.Mm(0.0010012307902798057));
                tbxDatabaseHost.Name = "tbxDatabaseHost";
                tbxDatabaseHost.Size = new SizeU(Unit.Mm(172.3800048828125), Unit.Mm(4.496917247772217));
                tbxDatabaseHost.Style.Color = Color.DimGray;
                tbxDatabaseHost.Style.Font.Bold = true;
                tbxDatabaseHost.Style.Font.Name = "Arial Unicode MS";
                tbxDatabaseHost.Style.Font.Size = Unit.Point(9D);
                tbxDatabaseHost.Value = "";
            }
            //
            // pnlInstrumentName
            //
            pnlInstrumentName.Items.AddRange(new ReportItemBase[] { lblInstrumentName, tbxInstrumentName });
            pnlInstrumentName.Location = new PointU(Unit.Inch(1.0000001192092896), Unit.Inch(0.10000000894069672));
            pnlInstrumentName.Name = "pnlInstrumentName";
            pnlInstrumentName.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.18753941357135773));
            //
            // lblInstrumentName
            //
            lblInstrumentName.Location = new PointU(Unit.Mm(0.0010012307902798057), Unit.Mm(0.0010012307902798057));
            lblInstrumentName.Name = "lblInstrumentName";
            lblInstrumentName.Size = new SizeU(Unit.Mm(27.804704666137695), Unit.Mm(4.496917247772217));
            lblInstrumentName.Style.Color = Color.DimGray;
            lblInstrumentName.Style.Font.Bold = false;
            lblInstrumentName.Style.Font.Name = "Arial Unicode MS";
            lblInstrumentName.Style.Font.Size = Unit.Point(9D);
            lblInstrumentName.Value = Localization.LocalizationManager.InstrumentNameColon;
            //
            // tbxInstrumentName
            //
            tbxInstrumentName.Location = new PointU(Unit.Mm(29.610000610351562), Unit.Mm(0.0010012307902798057));
            tbxInstrumentName.Name = "tbxInstrumentName";
            tbxInstrumentName.Size = new SizeU(Unit.Mm(172.3800048828125), Unit.Mm(4.496917247772217));
            tbxInstrumentName.Style.Color = Color.DimGray;
            tbxInstrumentName.Style.Font.Bold = true;
            tbxInstrumentName.Style.Font.Name = "Arial Unicode MS";
            tbxInstrumentName.Style.Font.Size = Unit.Point(9D);
            tbxInstrumentName.Value = "";
            //
            // pnlInstrumentType
            //
            pnlInstrumentType.Items.AddRange(new ReportItemBase[] { lblInstrumentType, tbxInstrumentType });
            pnlInstrumentType.Location = new PointU(Unit.Inch(1.0000001192092896), Unit.Inch(0.10000000894069672));
            pnlInstrumentType.Name = "pnlInstrumentType";
            pnlInstrumentType.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.18753941357135773));
            //
            // lblInstrumentType
            //
            lblInstrumentType.Location = new PointU(Unit.Mm(0.0010012307902798057), Unit.Mm(0.0010012307902798057));
            lblInstrumentType.Name = "lblInstrumentType";
            lblInstrumentType.Size = new SizeU(Unit.Mm(27.804704666137695), Unit.Mm(4.496917247772217));
            lblInstrumentType.Style.Color = Color.DimGray;
            lblInstrumentType.Style.Font.Bold = false;
            lblInstrumentType.Style.Font.Name = "Arial Unicode MS";
            lblInstrumentType.Style.Font.Size = Unit.Point(9D);
            lblInstrumentType.Value = Localization.LocalizationManager.InstrumentTypeColon;
            //
            // tbxInstrumentType
            //
            tbxInstrumentType.Location = new PointU(Unit.Mm(29.610000610351562), Unit.Mm(0.0010012307902798057));
            tbxInstrumentType.Name = "tbxInstrumentType";
            tbxInstrumentType.Size = new SizeU(Unit.Mm(172.3800048828125), Unit.Mm(4.496917247772217));
            tbxInstrumentType.Style.Color = Color.DimGray;
            tbxInstrumentType.Style.Font.Bold = true;
            tbxInstrumentType.Style.Font.Name = "Arial Unicode MS";
            tbxInstrumentType.Style.Font.Size = Unit.Point(9D);
            tbxInstrumentType.Value = "";
            //
            // pnlExperimentName
            //
            pnlExperimentName.Anchoring = AnchoringStyles.Right;
            pnlExperimentName.Items.AddRange(new ReportItemBase[] { lblExperimentName, tbxExperimentName });
            pnlExperimentName.Location = new PointU(Unit.Inch(5.0000001192092896), Unit.Inch(4.100000008940697));
            pnlExperimentName.Name = "pnlExperimentName";
            pnlExperimentName.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.18753941357135773));
            //
            // lblExperimentName
            //
            lblExperimentName.Location = new PointU(Unit.Mm(0.0010012307902798057), Unit.Mm(0.0010012307902798057));
            lblExperimentName.Name = "lblExperimentName";
            lblExperimentName.Size = new SizeU(Unit.Mm(27.804704666137695), Unit.Mm(4.496917247772217));
            lblExperimentName.Style.Color = Color.DimGray;
            lblExperimentName.Style.Font.Bold = false;
            lblExperimentName.Style.Font.Name = "Arial Unicode MS";
            lblExperimentName.Style.Font.Size = Unit.Point(9D);
            lblExperimentName.Value = "Experiment Name:";
            //
            // tbxExperimentName
            //
            tbxExperimentName.Location = new PointU(Unit.Mm(29.610000610351562), Unit.Mm(0.0010012307902798057));
            tbxExperimentName.Name = "tbxExperimentName";
            tbxExperimentName.Size = new SizeU(Unit.Mm(172.3800048828125), Unit.Mm(4.496917247772217));
            tbxExperimentName.Style.Color = Color.DimGray;
            tbxExperimentName.Style.Font.Bold = true;
            tbxExperimentName.Style.Font.Name = "Arial Unicode MS";
            tbxExperimentName.Style.Font.Size = Unit.Point(9D);
            tbxExperimentName.Value = "";
            //
            // pnlRunDate
            //
            pnlRunDate.Items.AddRange(new ReportItemBase[] { tbxRunDate, lblRunDate });
            pnlRunDate.Location = new PointU(Unit.Inch(5.0000001192092896), Unit.Inch(4.545833349227905));
            pnlRunDate.Name = "pnlRunDate";
            pnlRunDate.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.1875));
            //
            // tbxRunDate
            //
            tbxRunDate.Location = new PointU(Unit.Mm(29.610000610351562), Unit.Mm(0D));
            tbxRunDate.Name = "tbxRunDate";
            tbxRunDate.Size = new SizeU(Unit.Mm(172.37600708007812), Unit.Mm(4.496917247772217));
            tbxRunDate.Style.Color = Color.DimGray;
            tbxRunDate.Style.Font.Bold = true;
            tbxRunDate.Style.Font.Name = "Arial Unicode MS";
            tbxRunDate.Style.Font.Size = Unit.Point(9D);
            tbxRunDate.Value = "";
            //
            // lblRunDate
            //
            lblRunDate.Location = new PointU(Unit.Mm(0D), Unit.Mm(0D));
            lblRunDate.Name = "lblRunDate";
            lblRunDate.Size = new SizeU(Unit.Mm(27.799999237060547), Unit.Mm(4.496917247772217));
            lblRunDate.Style.Color = Color.DimGray;
            lblRunDate.Style.Font.Bold = false;
            lblRunDate.Style.Font.Name = "Arial Unicode MS";
            lblRunDate.Style.Font.Size = Unit.Point(9D);
            lblRunDate.Value = "Run Date:";
            //
            // pnlExperimentType
            //
            pnlExperimentType.Items.AddRange(new ReportItemBase[] { tbxExperimentType, lblExperimentType });
            pnlExperimentType.Location = new PointU(Unit.Inch(5D), Unit.Inch(4.322916656732559));
            pnlExperimentType.Name = "pnlExperimentType";
            pnlExperimentType.Size = new SizeU(Unit.Inch(8D), Unit.Inch(0.1875));
            //
            // tbxExperimentType
            //
            tbxExperimentType.Location = new PointU(Unit.Mm(29.60688018798828), Unit.Mm(0D));
            tbxExperimentType.Name = "tbxExperimentType";
            tbxExperimentType.Size = new SizeU(Unit.Mm(172.3800048828125), Unit.Mm(4.496917247772217));
            tbxExperimentType.Style.Color = Color.DimGray;
            tbxExperimentType.Style.Font.Bold = true;
            tbxExperimentType.Style.Font.Name = "Arial Unicode MS";
            tbxExperimentType.Style.Font.Size = Unit.Point(9D);
            tbxExperimentType.Value = "";
            //
            // lblExperimentType
            //
            lblExperimentType.Location = new PointU(Unit.Mm(0D), Unit.Mm(0D));
            lblExperimentType.Name = "lblExperimentType";
            lblExperimentType.Size = new SizeU(Unit.Mm(27.799999237060547), Unit.Mm(4.496917247772217));
            lblExperimentType.Style.Color = Color.DimGray;
            lblExperimentType.Style.Font.Bold = false;
            lblExperimentType.Style.Font.Name = "Arial Unicode MS";
            lblExperimentType.Style.Font.Size = Unit.Point(9D);
            lblExperimentType.Value = "Experiment Type:";
            //
            // Detail
            //
            Detail.Height = Unit.Pixel(595.188720703125);
            Detail.Items.AddRange(new ReportItemBase[] { Panel });
            Detail.Name = "Detail";
            //
            // Panel
            //
            Panel.Anchoring = AnchoringStyles.Bottom;
            Panel.Location = new PointU(Unit.Pixel(96.00001525878906), Unit.Pixel(9.400005340576172));
            Panel.Name = "Panel";
            Panel.Size = new SizeU(Unit.Pixel(768D), Unit.Pixel(585.7887573242188));
            Panel.Style.Padding.Bottom = Unit.Inch(0D);
            Panel.Style.Padding.Left = Unit.Inch(0D);
            Panel.Style.Padding.Right = Unit.Inch(0D);
            Panel.Style.Padding.Top = Unit.Inch(0D);
            //
            // FooterSection
            //
            FooterSection.Height = Unit.Inch(0.30216121673583984);
            FooterSection.Items.AddRange(new ReportItemBase[] { tbxPageNumber, tbxESignature });
            FooterSection.Name = "FooterSection";
            FooterSection.PrintOnFirstPage = false;
            FooterSection.PrintOnLastPage = true;
            //
            // tbxPageNumber
            //
            tbxPageNumber.Anchoring = AnchoringStyles.Right;
            tbxPageNumber.CanShrink = true;
            tbxPageNumber.Location = new PointU(Unit.Inch(7.0229172706604), Unit.Mm(0.7957282066345215));
            tbxPageNumber.Name = "tbxPageNumber";
            tbxPageNumber.Size = new SizeU(Unit.Mm(50.2179069519043), Unit.Mm(6.085416316986084));
            tbxPageNumber.Style.Color = Color.DimGray;
            tbxPageNumber.Style.Font.Name = "Arial Unicode MS";
            tbxPageNumber.Style.Font.Size = Unit.Point(9D);
            tbxPageNumber.Style.TextAlign = HorizontalAlign.Right;
            tbxPageNumber.Value = "= PageNumber-1";
            //
            // tbxESignature
            //
            tbxESignature.Anchoring = AnchoringStyles.Right;
            tbxESignature.CanShrink = true;
            tbxESignature.Location = new PointU(Unit.Inch(1D), Unit.Mm(0.800000011920929));
            tbxESignature.Name = "tbxESignature";
            tbxESignature.Size = new SizeU(Unit.Mm(151.02415466308594), Unit.Mm(6.085416316986084));
            tbxESignature.Style.Color = Color.DimGray;
            tbxESignature.Style.Font.Name = "Arial Unicode MS";
            tbxESignature.Style.Font.Size = Unit.Point(9D);
            tbxESignature.Style.Visible = false;
            tbxESignature.Value = "";
            //
            // PdfReport
            //
            DocumentName = "Report Page";
            Items.AddRange(new ReportItemBase[] { HeaderSection, Detail, FooterSection });
            PageNumberingStyle = Telerik.Reporting.PageNumberingStyle.ResetNumberingAndCount;
            PageSettings.Landscape = true;
            PageSettings.Margins.Bottom = Unit.Mm(1D);
            PageSettings.Margins.Left = Unit.Mm(1D);
            PageSettings.Margins.Right = Unit.Mm(1D);
            PageSettings.Margins.Top = Unit.Mm(1D);
            PageSettings.PaperKind = System.Drawing.Printing.PaperKind.Custom;
            PageSettings.PaperSize = new SizeU(Unit.Inch(7.5), Unit.Inch(10D));
            Style.BackgroundColor = Color.White;
            UnitOfMeasure = UnitType.Pixel;
            Width = Unit.Pixel(952.44091796875);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }
    }
}
