/*
 * Builds a minimal A4 portrait Telerik report whose one detail section shows a fixed, centred
 * "Stub Test Report" caption, with no properties to change it.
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
    /// Summary description for StubTestReport.
    /// </summary>
    public class StubTestReport : Telerik.Reporting.Report
    {
        private Telerik.Reporting.DetailSection detail;
        /// <summary>
        /// Is 3 inches wide and starts 2.1 inches from the left, so it lies near the middle of the
        /// 7.27-inch report width.
        /// </summary>
        private Telerik.Reporting.TextBox textBox1;

        public StubTestReport()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer region
        /// </summary>
        private void InitializeComponent()
        {
            this.Style.Font.Name = "Arial Unicode MS";
            detail = new Telerik.Reporting.DetailSection();
            textBox1 = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // detail
            // 
            detail.Height = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox1});
            detail.Name = "detail";
            // 
            // textBox1
            // 
            textBox1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(2.1000001430511475D), Telerik.Reporting.Drawing.Unit.Inch(0.09999998658895493D));
            textBox1.Name = "textBox1";
            textBox1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(3.000000238418579D), Telerik.Reporting.Drawing.Unit.Inch(0.2000001221895218D));
            textBox1.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            textBox1.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            textBox1.Value = "Stub Test Report";
            
            // 
            // StubTestReport
            // 
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            detail});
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
