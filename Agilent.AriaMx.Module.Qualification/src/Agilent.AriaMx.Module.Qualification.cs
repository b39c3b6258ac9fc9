using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows.Media;
using System.Xml.Serialization;
using Microsoft.Practices.ServiceLocation;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;


namespace Agilent.AriaMx.Module.Qualification
{
    public class FileDialogEventArgs : InputRequiredEventArgs
    {
        /// <summary>
        /// Carries the filename-typed object attached to this input request; nothing here sets it.
        /// </summary>
        public IFilename TestInstance { get; set; }
      
        public FileDialogEventArgs()
            : base()
        { }

    }
}


namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Summary description for MasterPage.
    /// </summary>
    public class MasterPage : Telerik.Reporting.Report
    {
        public Telerik.Reporting.DetailSection detail;
        public Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        public Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.Shape shape1;
        /// <summary>
        /// Public so callers can set Value; it starts as an empty string.
        /// </summary>
        public Telerik.Reporting.TextBox fileNameTextBox;
        public Telerik.Reporting.TextBox validationStateTextBox;
        public Telerik.Reporting.TextBox softwareVersionTextBox;
        public Telerik.Reporting.TextBox printedDateTextBox;
        public Telerik.Reporting.TextBox copyrightTextBox;
        public Telerik.Reporting.Shape shape2;
        /// <summary>
        /// Private because its Value is a Telerik expression, so "Page 2 of 5" is computed at
        /// render time.
        /// </summary>
        private Telerik.Reporting.TextBox pageNumberTextBox;
        public Telerik.Reporting.TextBox createdDateTextBox;
        public Telerik.Reporting.ReportFooterSection reportFooterSection;

        /// <summary>
        /// Every section and item field stays null until InitializeComponent runs here.
        /// </summary>
        public MasterPage()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for telerik Reporting designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Style.Font.Name = "Arial Unicode MS";

            this.pageHeaderSection1 = new Telerik.Reporting.PageHeaderSection();
            this.fileNameTextBox = new Telerik.Reporting.TextBox();
            this.pageNumberTextBox = new Telerik.Reporting.TextBox();
            this.shape1 = new Telerik.Reporting.Shape();
            this.validationStateTextBox = new Telerik.Reporting.TextBox();
            this.createdDateTextBox = new Telerik.Reporting.TextBox();
            this.detail = new Telerik.Reporting.DetailSection();
            this.pageFooterSection1 = new Telerik.Reporting.PageFooterSection();
            this.shape2 = new Telerik.Reporting.Shape();
            this.softwareVersionTextBox = new Telerik.Reporting.TextBox();
            this.copyrightTextBox = new Telerik.Reporting.TextBox();
            this.printedDateTextBox = new Telerik.Reporting.TextBox();
            this.reportFooterSection = new Telerik.Reporting.ReportFooterSection();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // pageHeaderSection1
            // 
            this.pageHeaderSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.70000010728836061d);
            this.pageHeaderSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.fileNameTextBox,
            this.pageNumberTextBox,
            this.shape1,
            this.validationStateTextBox,
            this.createdDateTextBox});
            this.pageHeaderSection1.Name = "pageHeaderSection1";
            // 
            // fileNameTextBox
            // 
            this.fileNameTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left;
            this.fileNameTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(3.3113691788599906E-09D));
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(5.9999213218688965d), Telerik.Reporting.Drawing.Unit.Inch(0.20000012218952179d));
            this.fileNameTextBox.Style.Font.Name = "Arial Unicode MS";
            this.fileNameTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.fileNameTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.fileNameTextBox.Value = "";
            // 
            // pageNumberTextBox
            // 
            this.pageNumberTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Right;
            this.pageNumberTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(6D), Telerik.Reporting.Drawing.Unit.Inch(2.3179584474064541E-08D));
            this.pageNumberTextBox.Name = "pageNumberTextBox";
            this.pageNumberTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.2676769495010376d), Telerik.Reporting.Drawing.Unit.Inch(0.2000000476837158d));
            this.pageNumberTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.pageNumberTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            this.pageNumberTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.pageNumberTextBox.Value = "= \"Page \" + PageNumber + \" of \" + PageCount";
            // 
            // shape1
            // 
            this.shape1.Anchoring = ((Telerik.Reporting.AnchoringStyles)((Telerik.Reporting.AnchoringStyles.Left | Telerik.Reporting.AnchoringStyles.Right)));
            this.shape1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.20007883012294769d));
            this.shape1.Name = "shape1";
            this.shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            this.shape1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.2675986289978027d), Telerik.Reporting.Drawing.Unit.Inch(0.099921189248561859d));
            this.shape1.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            // 
            // validationStateTextBox
            // 
            this.validationStateTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left;
            this.validationStateTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.30007871985435486d));
            this.validationStateTextBox.Name = "validationStateTextBox";
            this.validationStateTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.0000004768371582d), Telerik.Reporting.Drawing.Unit.Inch(0.2000000476837158d));
            this.validationStateTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.validationStateTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.validationStateTextBox.Value = "";
            // 
            // createdDateTextBox
            // 
            this.createdDateTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Right;
            this.createdDateTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(4.0002360343933105d), Telerik.Reporting.Drawing.Unit.Inch(0.30007871985435486d));
            this.createdDateTextBox.Name = "createdDateTextBox";
            this.createdDateTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(3.2675192356109619d), Telerik.Reporting.Drawing.Unit.Inch(0.2000000476837158d));
            this.createdDateTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.createdDateTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            this.createdDateTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.createdDateTextBox.Value = "";
            // 
            // detail
            // 
            this.detail.Height = Telerik.Reporting.Drawing.Unit.Inch(0.79999989271163941d);
            this.detail.KeepTogether = false;
            this.detail.Name = "detail";
            // 
            // pageFooterSection1
            // 
            this.pageFooterSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.60000014305114746d);
            this.pageFooterSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.shape2,
            this.softwareVersionTextBox,
            this.copyrightTextBox,
            this.printedDateTextBox});
            this.pageFooterSection1.Name = "pageFooterSection1";
            // 
            // shape2
            // 
            this.shape2.Anchoring = Telerik.Reporting.AnchoringStyles.Right;
            this.shape2.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.19996087253093719d));
            this.shape2.Name = "shape2";
            this.shape2.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            this.shape2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.2675590515136719d), Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985d));
            // 
            // softwareVersionTextBox
            // 
            this.softwareVersionTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Left;
            this.softwareVersionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.40003967285156249d));
            this.softwareVersionTextBox.Name = "softwareVersionTextBox";
            this.softwareVersionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.9999605417251587d), Telerik.Reporting.Drawing.Unit.Inch(0.19992107152938843d));
            this.softwareVersionTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.softwareVersionTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.softwareVersionTextBox.Value = "";
            // 
            // copyrightTextBox
            // 
            this.copyrightTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(2.0000789165496826d), Telerik.Reporting.Drawing.Unit.Inch(0.40003967285156249d));
            this.copyrightTextBox.Name = "copyrightTextBox";
            this.copyrightTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.999842643737793d), Telerik.Reporting.Drawing.Unit.Inch(0.19992108643054962d));
            this.copyrightTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.copyrightTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            this.copyrightTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.copyrightTextBox.Value = "Copyright Text";
            // 
            // printedDateTextBox
            // 
            this.printedDateTextBox.Anchoring = Telerik.Reporting.AnchoringStyles.Right;
            this.printedDateTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(5D), Telerik.Reporting.Drawing.Unit.Inch(0.40003967285156249d));
            this.printedDateTextBox.Name = "printedDateTextBox";
            this.printedDateTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.2677552700042725d), Telerik.Reporting.Drawing.Unit.Inch(0.19992107152938843d));
            this.printedDateTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.printedDateTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            this.printedDateTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.printedDateTextBox.Value = "";
            // 
            // reportFooterSection
            // 
            this.reportFooterSection.Height = Telerik.Reporting.Drawing.Unit.Inch(0.20000012218952179d);
            this.reportFooterSection.Name = "reportFooterSection";
            // 
            // MasterPage
            // 
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.pageHeaderSection1,
            this.detail,
            this.pageFooterSection1,
            this.reportFooterSection});
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Left = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Right = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Top = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Style.BackgroundColor = System.Drawing.Color.White;
            this.Width = Telerik.Reporting.Drawing.Unit.Inch(7.2676773071289062d);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }
        #endregion
    }
}
