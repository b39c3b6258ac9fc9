/*
 * Builds a one-page A4 portrait Telerik report with four stacked text boxes: header, description,
 * results header and results content. Callers replace each box's designer placeholder text through
 * write-only properties before rendering.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;

namespace Agilent.AriaMx.Module.Qualification
{
    public class InstrumentQualificationTestReport : Telerik.Reporting.Report
    {
        /// <summary>
        /// These report items are created in InitializeComponent, so the property setters depend on
        /// both constructors calling it first.
        /// </summary>
        DetailSection m_detail;
        TextBox m_headerTextBox;
        TextBox m_descriptionTextBox;
        TextBox m_resultsHeaderTextBox;
        TextBox m_resultsContentTextBox;
        IContainer components;

        public InstrumentQualificationTestReport()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Adding the report to the container lets the container dispose it along with its other
        /// components.
        /// </summary>
        public InstrumentQualificationTestReport(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Write-only; until it is set, the box shows its designer default title.
        /// </summary>
        public string Header
        {
            set
            {
                m_headerTextBox.Value = value;
            }
        }

        public string Description
        {
            set
            {
                m_descriptionTextBox.Value = value;
            }
        }

        public string ResultsHeader
        {
            set
            {
                m_resultsHeaderTextBox.Value = value;
            }
        }

        /// <summary>
        /// Content box height is fixed in the designer at about 0.2 inch.
        /// </summary>
        public string ResultsContent
        {
            set
            {
                m_resultsContentTextBox.Value = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for telerik Reporting designer support - 
        /// do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Style.Font.Name = "Arial Unicode MS";
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();

            // m_detail
            m_detail = new Telerik.Reporting.DetailSection();
            m_detail.Height = Unit.Inch(2.499999761581421);

            // m_headerTextBox
            m_headerTextBox = new Telerik.Reporting.TextBox();
            m_headerTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left | Telerik.Reporting.AnchoringStyles.Top;
            m_headerTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.09999998658895493D));
            m_headerTextBox.Name = "m_headerTextBox";
            m_headerTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267677307128906D), Telerik.Reporting.Drawing.Unit.Inch(0.30000004172325134D));
            m_headerTextBox.Style.Font.Bold = true;
            m_headerTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(14D);
            m_headerTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            m_headerTextBox.Value = "Test Specifications - Instrument Qualification Test";

            // m_descriptionTextBox
            m_descriptionTextBox = new Telerik.Reporting.TextBox();
            m_descriptionTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left | Telerik.Reporting.AnchoringStyles.Top;
            m_descriptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.973643103449831E-08D), Telerik.Reporting.Drawing.Unit.Inch(0.6000000834465027D));
            m_descriptionTextBox.Name = "ResultTextBox";
            m_descriptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267637729644775D), Telerik.Reporting.Drawing.Unit.Inch(0.19999991357326508D));
            m_descriptionTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            m_descriptionTextBox.Value = "DescriptionTextBox";

            // m_resultsHeaderTextBox
            m_resultsHeaderTextBox = new Telerik.Reporting.TextBox();
            m_resultsHeaderTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left | Telerik.Reporting.AnchoringStyles.Top;
            m_resultsHeaderTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.973643103449831E-08D), Telerik.Reporting.Drawing.Unit.Inch(1.2000001668930054D));
            m_resultsHeaderTextBox.Name = "DirectoryVerificationHeaderTextBox";
            m_resultsHeaderTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267677307128906D), Telerik.Reporting.Drawing.Unit.Inch(0.20000028610229492D));
            m_resultsHeaderTextBox.Style.Font.Bold = true;
            m_resultsHeaderTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            m_resultsHeaderTextBox.Value = "ResultsHeaderTextBox";

            // m_resultsContentTextBox
            m_resultsContentTextBox = new Telerik.Reporting.TextBox();
            m_resultsContentTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left | Telerik.Reporting.AnchoringStyles.Top;
            m_resultsContentTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(1.4000002145767212D));
            m_resultsContentTextBox.Name = "DirectoryVerificationContentTextBox";
            m_resultsContentTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267677307128906D), Telerik.Reporting.Drawing.Unit.Inch(0.20000028610229492D));
            m_resultsContentTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            m_resultsContentTextBox.Value = "ResultsContentTextBox";

            // Detail section
            m_detail.Items.AddRange(new ReportItemBase[] { m_headerTextBox, m_descriptionTextBox, m_resultsHeaderTextBox, m_resultsContentTextBox });
            m_detail.Name = "detail";           
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            m_detail});
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Left = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Right = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Top = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Style.BackgroundColor = System.Drawing.Color.White;
            this.Width = Telerik.Reporting.Drawing.Unit.Inch(7.267677307128906D);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion
    }
}
