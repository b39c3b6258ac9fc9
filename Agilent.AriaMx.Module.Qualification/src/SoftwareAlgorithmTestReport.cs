/*
 * Builds a fixed A4 portrait Telerik report whose single detail section holds four stacked text
 * boxes: a bold 14-point header, a description, a bold results heading and the results body.
 * Callers set the four write-only properties after construction, and each setter replaces the
 * designer placeholder in its text box. Both constructors run InitializeComponent, so the text
 * boxes exist before any setter can be called. The container constructor also adds the report to
 * the given container.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Summary description for SoftwareAlgorithmTestReport.
    /// </summary>
    public class SoftwareAlgorithmTestReport : Telerik.Reporting.Report
    {
        // Variables
        private Telerik.Reporting.DetailSection m_detail;
        /// <summary>
        /// The four text boxes sit top to bottom at 0.1, 0.6, 1.2 and 1.4 inches in the detail
        /// section, and each is filled by the matching setter below.
        /// </summary>
        private Telerik.Reporting.TextBox m_headerTextBox;
        private Telerik.Reporting.TextBox m_descriptionTextBox;
        private Telerik.Reporting.TextBox m_resultsHeaderTextBox;
        private Telerik.Reporting.TextBox m_resultsContentTextBox;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates the report.
        /// </summary>
        public SoftwareAlgorithmTestReport()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();
        }

        public SoftwareAlgorithmTestReport(System.ComponentModel.IContainer container)
        {
            //
            // Required for telerik Reporting designer support
            //
            container.Add(this);

            // Called after the report is added to the container, and it must run before any
            // property setter because it creates the text boxes those setters write to.
            InitializeComponent();
        }

        #region Properties

        public string Header
        {
            set
            {
                // Replaces the default heading, which otherwise reads "Test Specifications -
                // Software Algorithm Test".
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

        public string ResultsContent
        {
            set
            {
                m_resultsContentTextBox.Value = value;
            }
        }

        #endregion Properties

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on explicit disposal, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs in both cases so the base report releases its own resources.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer region
        /// </summary> 
        private void InitializeComponent()
        {
            this.Style.Font.Name = "Arial Unicode MS";

            this.m_detail = new Telerik.Reporting.DetailSection();
            this.m_headerTextBox = new Telerik.Reporting.TextBox();
            this.m_descriptionTextBox = new Telerik.Reporting.TextBox();

            this.m_resultsHeaderTextBox = new Telerik.Reporting.TextBox();
            this.m_resultsContentTextBox = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // m_detail
            // 
            this.m_detail.Height = Telerik.Reporting.Drawing.Unit.Inch(2.499999761581421);
            this.m_detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.m_headerTextBox,
            this.m_descriptionTextBox,
            this.m_resultsHeaderTextBox,
            this.m_resultsContentTextBox});
            this.m_detail.Name = "detail";
            // 
            // m_headerTextBox
            // 
            this.m_headerTextBox.Anchoring = AnchoringStyles.Left | AnchoringStyles.Right;
            this.m_headerTextBox.Location = new Telerik.Reporting.Drawing.PointU(Unit.Inch(0D), Unit.Inch(0.09999998658895493D));
            this.m_headerTextBox.Name = "m_headerTextBox";
            this.m_headerTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Unit.Inch(7.267677307128906D), Unit.Inch(0.30000004172325134D));
            this.m_headerTextBox.Style.Font.Bold = true;
            this.m_headerTextBox.Style.Font.Size = Unit.Point(14d);
            this.m_headerTextBox.Style.TextAlign = HorizontalAlign.Left;
            this.m_headerTextBox.Value = "Test Specifications - Software Algorithm Test";
            
            
            // 
            // m_descriptionTextBox
            // 
            this.m_descriptionTextBox.Anchoring = AnchoringStyles.Left | AnchoringStyles.Right;
            this.m_descriptionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Unit.Inch(3.973643103449831E-08D), Unit.Inch(0.6000000834465027D));
            this.m_descriptionTextBox.Name = "ResultTextBox";
            this.m_descriptionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Unit.Inch(7.267637729644775D), Unit.Inch(0.19999991357326508D));
            this.m_descriptionTextBox.Style.Font.Size = Unit.Point(8d);
            this.m_descriptionTextBox.Value = "DescriptionTextBox";
            // 
            // m_resultsHeaderTextBox
            // 
            this.m_resultsHeaderTextBox.Anchoring = AnchoringStyles.Left | AnchoringStyles.Right;
            this.m_resultsHeaderTextBox.Location = new Telerik.Reporting.Drawing.PointU(Unit.Inch(3.973643103449831E-08D), Unit.Inch(1.2000001668930054D));
            this.m_resultsHeaderTextBox.Name = "DirectoryVerificationHeaderTextBox";
            this.m_resultsHeaderTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Unit.Inch(7.267677307128906D), Unit.Inch(0.20000028610229492D));
            this.m_resultsHeaderTextBox.Style.Font.Bold = true;
            this.m_resultsHeaderTextBox.Style.Font.Size = Unit.Point(10d);
            this.m_resultsHeaderTextBox.Value = "ResultsHeaderTextBox";
            // 
            // m_resultsContentTextBox
            // 
            this.m_resultsContentTextBox.Anchoring = AnchoringStyles.Left | AnchoringStyles.Right;
            this.m_resultsContentTextBox.Location = new Telerik.Reporting.Drawing.PointU(Unit.Inch(0D), Unit.Inch(1.4000002145767212D));
            this.m_resultsContentTextBox.Name = "DirectoryVerificationContentTextBox";
            this.m_resultsContentTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Unit.Inch(7.267677307128906D), Unit.Inch(0.20000028610229492D));
            this.m_resultsContentTextBox.Style.Font.Size = Unit.Point(8d);
            this.m_resultsContentTextBox.Value = "ResultsContentTextBox";
            // 
            // SoftwareAlgorithmTestReport
            // 
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.m_detail});
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = Unit.Inch(0.5D);
            this.PageSettings.Margins.Left = Unit.Inch(0.5D);
            this.PageSettings.Margins.Right = Unit.Inch(0.5D);
            this.PageSettings.Margins.Top = Unit.Inch(0.5D);
            this.PageSettings.PaperKind = PaperKind.A4;
            this.Style.BackgroundColor = Color.White;
            this.Width = Unit.Inch(7.267677307128906D);

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }
        #endregion

    }
}
