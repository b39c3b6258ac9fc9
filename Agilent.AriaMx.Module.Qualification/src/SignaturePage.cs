using Telerik.Reporting;
using Telerik.Reporting.Drawing;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Block at the end of a qualification report where the tester and the reviewer sign and date.
    /// </summary>
    public class SignaturePage : Telerik.Reporting.Report
    {
        private Telerik.Reporting.DetailSection detail;

        /// <summary>
        /// Lays out two signature lines, one for the tester and one for the reviewer.
        /// </summary>
        public SignaturePage()
        {
            this.Style.Font.Name = "Arial Unicode MS";
            detail = new Telerik.Reporting.DetailSection();
            detail.Height = Unit.Inch(1D);
            detail.Name = "detail";
            detail.Items.AddRange(new ReportItemBase[] { CreateLine("Performed by: ____________________   Signature: ____________________   Date: ____________", 0.2D), CreateLine("Reviewed by: ____________________   Signature: ____________________   Date: ____________", 0.6D) });
            this.Items.AddRange(new ReportItemBase[] { detail });
            this.Width = Unit.Inch(7.267677307128906D);
        }

        /// <summary>
        /// Makes a full-width text line at the given distance from the top.
        /// </summary>
        private static Telerik.Reporting.TextBox CreateLine(string text, double top)
        {
            Telerik.Reporting.TextBox textBox = new Telerik.Reporting.TextBox();
            textBox.Location = new PointU(Unit.Inch(0D), Unit.Inch(top));
            textBox.Size = new SizeU(Unit.Inch(7.267677307128906D), Unit.Inch(0.2D));
            textBox.Style.Font.Size = Unit.Point(8D);
            textBox.Value = text;
            return textBox;
        }
    }
}
